/*
 * Converts old-format schema entries into DlShemaOld objects carrying the same num and Text.
 */
using System.Collections.Generic;
using Termostat.Common.DATA.Base;

namespace Termostat.Common.DATA.Old
{
    public class DShemaOld : DShemaB
    {
        /// <summary>
        /// Ignores this instance and converts the passed entry.
        /// </summary>
        public DlShemaB BackCopy(DShemaOld Copy)
        {
            return Copy.BackCopy();
        }

        public override DlShemaB BackCopy()
        {
            return new DlShemaOld { num = num, Text = Text };
        }
    }
}
