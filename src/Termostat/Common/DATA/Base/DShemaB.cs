using System.Collections.Generic;

namespace Termostat.Common.DATA.Base
{
    /// <summary>
    /// Описание схемы: назначение, что в ней настраивается, датчики ДТ1..ДТ4 (ключи 1..4).
    /// </summary>
    public class DShemaB : DlShemaB
    {
        public string ToolTipText { get; set; }
        public bool isitHeating { get; set; }
        public bool HasGraph { get; set; }
        public bool HasCorector { get; set; }
        public bool HasPID { get; set; }
        public bool HasCr { get; set; }
        public bool HasCh { get; set; }
        public bool HasTC { get; set; }
        public Dictionary<int, DIk> IKs { get; set; }
    }
}
