using System;

namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Текущие значения БУН.
    /// </summary>
    public class CurrentValuePCUL
    {
        public DateTime Dtime;
        /// <summary>Состояние БУН (бит 0 - работает).</summary>
        public uint status;
        /// <summary>Давления датчиков 1-5.</summary>
        public float[] P = new float[5];
        /// <summary>Насосы (бит 0 - насос 1 включен, бит 1 - насос 2).</summary>
        public uint pumps;
        /// <summary>Маска активных НС.</summary>
        public uint ns;
        public float Tchip;
        /// <summary>Связь с БУН (бит 0 - есть).</summary>
        public uint flag;
    }
}
