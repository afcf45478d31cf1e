using System.Collections.Generic;
using Termostat.Common.DATA.Base;

namespace Termostat.Common.DATA.Old
{
    public class DShemaOld : DShemaB
    {
        public Dictionary<int, DIk> IKs { get; set; }

        public DlShemaB BackCopy(DShemaOld Copy)
        {
            return Copy;
        }

        public override DlShemaB BackCopy()
        {
            return this;
        }
    }
}
