namespace Termostat.Common.DATA
{
    /// <summary>
    /// Заводские настройки ТМ-710 (регистры 0-43) и то, что диагностика читает с ними: тип СИЗ, время хода, режим.
    /// </summary>
    public class FactorySettings710
    {
        /// <summary>Смещения АЦП каналов.</summary>
        public float[] ads_ofs = new float[5];
        /// <summary>Опорные сопротивления каналов Т1-Т4.</summary>
        public float[] Rref = new float[4];
        /// <summary>Коэффициенты входа Kv / AI (A, B).</summary>
        public float k_K, k_B;
        /// <summary>Коэффициенты канала Т варианта _23 (AT, BT).</summary>
        public float k_KT, k_BT;
        public string SN;
        public bool btype_Siz;
        public int Tmax_hod;
        /// <summary>Режим прибора: 2 - доступ открыт (калибровка).</summary>
        public int Mode;
    }
}
