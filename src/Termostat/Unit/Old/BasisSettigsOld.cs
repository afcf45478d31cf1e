using Validation.attributes;
using Unversal.validation.builders;
using Termostat.UIWorkLogic;
using Validation.attributes.commonCompare;
using Unversal.Validation.builders;
using Unversal.Validation;
using Unversal.Attributes.commonCompare;
using Termostat.ContentClasess.MemoryRanges;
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
