namespace Termostat5.PCU.Models
{
    /// <summary>
    /// Настройки датчика давления БУН (строка таблицы).
    /// </summary>
    public class SensorSettingsPCU
    {
        public int N { get; set; }
        public uint Type { get; set; }
        public uint Inp { get; set; }
        public float Pmin { get; set; }
        public float Pmax { get; set; }
        public float Pabs { get; set; }
    }
}
