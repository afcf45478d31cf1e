namespace Termostat5.PCU.Models
{
    /// <summary>
    /// Канал БУН на странице диагностики: код АЦП, калибровка, ток и давление.
    /// </summary>
    public class DiagChannelPCU
    {
        public int N { get; set; }
        public uint Adc { get; set; }
        public uint K { get; set; }
        public int B { get; set; }
        public string Current { get; set; }
        public string P { get; set; }
    }
}
