/*
 * Adds no members; exists as the distinct type BackCopy returns.
 */
using Termostat.Common.DATA.Base;
using System.Xml.Serialization;

namespace Termostat.Common.DATA.Old
{
    public class DlShemaOld : DlShemaB
    {
    }
}
