/*
 * Adds nothing to GraphzB; SettingsOld creates it in OnCreate, and AllSettingsOld reads and writes
 * its points.
 */
using Termostat.Unit.Base;
using Termostat.Common.Interfaces;
using Termostat.Common.DATA.Old;
using Termostat.units;
using Termostat.ContentClasess;

namespace Termostat.Unit.Old
{
    public class GraphzOld : GraphzB
    {
        public GraphzOld()
        {
        }
 
     
    }
}
