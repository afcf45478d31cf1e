using System;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Текущие значения ТМ-710 (регистры 2000-2137; Hz и offset_2 - с заводскими, см. DriverBase710).
    /// </summary>
    public class CurrentValue710
    {
        /// <summary>Время прибора.</summary>
        public DateTime time_mk;
        /// <summary>Сопротивления и температуры каналов Т1-Т4.</summary>
        public float[] R_ch = new float[4];
        public float[] Ti = new float[4];
        /// <summary>Вход Kv / AI: положение (Kvi) и сигнал (Vi).</summary>
        public float Kvi, Vi;
        /// <summary>Состояние клапана: бит 12 - открывается, 13 - закрывается, 15 - ручное управление.</summary>
        public uint st_vlv;
        public uint status;
        public uint vlv_timer;
        public uint Thod;
        /// <summary>Температуры регулятора.</summary>
        public float[] T = new float[4];
        public float Kv;
        /// <summary>Слова НС: маска, последняя, установленные, снятые.</summary>
        public uint ns_mask, last_ns, set_ns, reset_ns;
        /// <summary>Частота кварца (номинал 32768) и поправка.</summary>
        public uint Hz, offset_2;
    }
}
