/*
 * Holds one hourly archive record of the unit. It keeps the average, minimum and maximum pressure
 * of five sensors and the hour's emergency-situation mask, and exposes them as flat numbered
 * properties so that each sensor value can be bound on its own. The copy constructor clones the
 * three arrays, so a copy and its source keep separate pressure storage. Only DateAndTime raises a
 * change notification; the arrays and ns change without one.
 */
using System;
using System.Globalization;

namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Запись часового архива БУН: давления датчиков 1-5 (среднее, минимум, максимум) и НС за час.
    /// </summary>
    public class PCUArchive : BaseModel
    {
        protected DateTime _DateAndTime;

        public DateTime DateAndTime
        {
            get { return _DateAndTime; }
            set { _DateAndTime = value; OnPropertyChanged(() => DateAndTime); }
        }

        /// <summary>Маска НС за час.</summary>
        public uint ns;
        /// <summary>
        /// Slots 0..4 hold sensors 1..5. P1..P5 and every Str property index these slots directly,
        /// so each array must keep at least five elements.
        /// </summary>
        public float[] P = new float[5];
        public float[] PMin = new float[5];
        public float[] PMax = new float[5];

        public PCUArchive()
        {
        }

        public PCUArchive(PCUArchive _Copy)
        {
            DateAndTime = _Copy.DateAndTime;
            ns = _Copy.ns;
            // Clone gives a separate array, so later edits to one record's pressures do not appear
            // in the other.
            P = (float[])_Copy.P.Clone();
            PMin = (float[])_Copy.PMin.Clone();
            PMax = (float[])_Copy.PMax.Clone();
        }

        private static string Str(float value)
        {
            // Formats with two decimals in the user's current culture: 3.456f becomes "3.46", or
            // "3,46" under a comma-decimal culture.
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }

        /// <summary>НС за час: есть или нет.</summary>
        public string NSStr { get { return ns == 0 ? "нет" : "есть"; } }

        public float P1 { get { return P[0]; } }
        public float P2 { get { return P[1]; } }
        public float P3 { get { return P[2]; } }
        public float P4 { get { return P[3]; } }
        public float P5 { get { return P[4]; } }
        public string PStr1 { get { return Str(P[0]); } }
        public string PStr2 { get { return Str(P[1]); } }
        public string PStr3 { get { return Str(P[2]); } }
        public string PStr4 { get { return Str(P[3]); } }
        public string PStr5 { get { return Str(P[4]); } }
        public string PMinStr1 { get { return Str(PMin[0]); } }
        public string PMinStr2 { get { return Str(PMin[1]); } }
        public string PMinStr3 { get { return Str(PMin[2]); } }
        public string PMinStr4 { get { return Str(PMin[3]); } }
        public string PMinStr5 { get { return Str(PMin[4]); } }
        public string PMaxStr1 { get { return Str(PMax[0]); } }
        public string PMaxStr2 { get { return Str(PMax[1]); } }
        public string PMaxStr3 { get { return Str(PMax[2]); } }
        public string PMaxStr4 { get { return Str(PMax[3]); } }
        public string PMaxStr5 { get { return Str(PMax[4]); } }
    }
}
