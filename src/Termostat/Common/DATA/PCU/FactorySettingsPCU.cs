namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Заводские настройки БУН: калибровка каналов (K, B), заводской номер, версия.
    /// </summary>
    public class FactorySettingsPCU
    {
        /// <summary>Коэффициент канала, мкА на код АЦП.</summary>
        public uint[] K = new uint[5];
        /// <summary>Смещение канала, мкА.</summary>
        public int[] B = new int[5];
        public string sn;
        public byte[] bvers;
    }
}
