/*
 * Holds one weekly economy mode: three content items, the start and stop times, and a day-of-week
 * array derived from the type_Eco bitmask. Item change events keep Days in step with the mask and
 * raise HasChanged when the event reports a change; nothing here clears HasChanged. The Start and
 * Stop setters mark the mode changed, while SetStart, SetStop and the Prev setters store values
 * without doing so. getString formats the mode for the settings report.
 */
using System.Collections.Generic;
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit
{
    /// <summary>
    /// Режим экономии 1, 2 или 4: температура экономии, признак отопления, дни недели (маска type_Eco), начало и конец.
    /// </summary>
    /// <remarks>Начало и конец - время суток, упакованное как часы * 256 + минуты.</remarks>
    public class Emodes : ContentGroup
    {
        /// <summary>
        /// The index matches the mask bit: bit 0 is Monday and bit 6 is Sunday.
        /// </summary>
        private static readonly string[] DayNames = { "пн", "вт", "ср", "чт", "пт", "сб", "вс" };
        private uint _Start;
        private uint _Stop;
        private bool _HasChanged;

        public Emodes()
        {
            Teko = Add(new FloatContent(15, "Т экономии", 0, 95, "{0:#0}", 0));
            Heating = Add(new IntContent(0, "Отопление", 0, 1, 1));
            type_Eco = Add(new IntContent(0, "Дни недели", 0, 127, 2));
            Teko.eHAS_Changed += Item_eHAS_Changed;
            Heating.eHAS_Changed += Item_eHAS_Changed;
            type_Eco.eHAS_Changed += Item_eHAS_Changed;
            // All false until type_Eco raises a change event or SetDays is called.
            Days = new bool[7];
        }

        public FloatContent Teko { get; }
        public IntContent Heating { get; }
        public IntContent type_Eco { get; }

        /// <summary>
        /// Дни недели режима (пн..вс) по маске type_Eco.
        /// </summary>
        public bool[] Days { get; private set; }

        public bool HasChanged
        {
            get { return _HasChanged; }
            set { _HasChanged = value; OnPropertyChanged(() => HasChanged); }
        }

        public uint Start
        {
            get { return _Start; }
            set
            {
                // Assigning the same value is ignored, so it neither notifies nor marks the mode
                // changed.
                if (_Start == value) return;
                SetStart(value);
                HasChanged = true;
            }
        }

        public uint Stop
        {
            get { return _Stop; }
            set
            {
                if (_Stop == value) return;
                SetStop(value);
                HasChanged = true;
            }
        }

        /// <summary>
        /// Начало и конец, прочитанные из прибора.
        /// </summary>
        public uint StartPrev { get; private set; }
        public uint StopPrev { get; private set; }

        public void SetStart(uint value)
        {
            _Start = value;
            OnPropertyChanged(() => Start);
        }

        public void SetStop(uint value)
        {
            _Stop = value;
            OnPropertyChanged(() => Stop);
        }

        public void SetStartPrev(uint value)
        {
            StartPrev = value;
            OnPropertyChanged(() => StartPrev);
        }

        public void SetStopPrev(uint value)
        {
            StopPrev = value;
            OnPropertyChanged(() => StopPrev);
        }

        public void SetDays(int days)
        {
            bool[] d = new bool[7];
            for (int i = 0; i < 7; i++)
                d[i] = (days >> i & 1) != 0;
            Days = d;
            OnPropertyChanged(() => Days);
        }

        private void Item_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            // Days are refreshed on every type_Eco event, including ones whose value reports no
            // change.
            if (sender == type_Eco)
                SetDays(type_Eco.Value);
            if (ElementEventArgs.GetBoolValueFromEventArg(eventArgs))
                HasChanged = true;
        }

        private static string Time(uint value)
        {
            // The high byte is hours and the low byte minutes: 2070 (8 * 256 + 22) prints as
            // "08:22".
            return string.Format("{0:00}:{1:00}", value >> 8, value & 0xFF);
        }

        /// <summary>
        /// Режим строкой (паспорт настроек).
        /// </summary>
        public string getString()
        {
            List<string> days = new List<string>();
            for (int i = 0; i < 7; i++)
                if (Days[i]) days.Add(DayNames[i]);
            string text = string.Format("Тэк={0}, отопление: {1}, дни: {2}", Teko.Value, Heating.Value != 0 ? "да" : "нет", string.Join(" ", days));
            // Start and Stop both zero mean no time window, so the time part is left out.
            if (_Start != 0 || _Stop != 0)
                text += ", " + Time(_Start) + "-" + Time(_Stop);
            return text;
        }
    }
}
