using System;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Запись часового архива ТМ-710 (76 байт, как HourCurr регистров 2138-2175).
    /// </summary>
    public class HourRecord710
    {
        public DateTime DateAndTime { get; set; }
        /// <summary>Схема.</summary>
        public uint SR;
        /// <summary>Маска включенных датчиков.</summary>
        public uint sens_mask;
        /// <summary>Маска НС за час.</summary>
        public uint ns;
        /// <summary>Температуры Т1-Т4: средние, максимумы, минимумы за час.</summary>
        public float[] T = new float[4];
        public float[] Tmax = new float[4];
        public float[] Tmin = new float[4];
        /// <summary>Положение клапана за час: среднее, максимум, минимум.</summary>
        public float Kv, KvMax, KvMin;
    }
}
