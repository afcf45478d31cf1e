/*
 * Derives from BasisSettigsB without adding members; its empty constructor leaves all setup to the
 * base class.
 */
using Termostat.Unit.Base;
using Termostat.Common.Interfaces;
using Termostat.units;
using Unversal.Interfaces;

namespace Termostat.Unit.Old
{
    public class BasisSettigsOld: BasisSettigsB
    {
     

        public BasisSettigsOld()
        {

        }
    }
     
}
