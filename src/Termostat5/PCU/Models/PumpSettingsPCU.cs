/*
 * One pump row of the БУН settings table. SettingsModelPCU fills rows N = 1 and N = 2 from the
 * Pump1_ and Pump2_ fields of the driver buffer, and copies them back before writing or saving.
 */
namespace Termostat5.PCU.Models
{
    /// <summary>
    /// Настройки насоса БУН (строка таблицы).
    /// </summary>
    public class PumpSettingsPCU
    {
        public int N { get; set; }
        public uint Regim { get; set; }
        public uint RegAuto { get; set; }
        public ushort CtrlAlarm { get; set; }
        public ushort CtrlStart { get; set; }
        public uint Tctrl { get; set; }
        public uint Tstart { get; set; }
        public uint Tmsiz { get; set; }
        public float P1 { get; set; }
        public float P2 { get; set; }
    }
}
