using System;
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit
{
    /// <summary>
    /// Диапазон дат режима экономии 3: начало, конец, температура экономии, признак отопления.
    /// </summary>
    /// <remarks>
    /// Даты в приборе (TBegin, TEnd) упакованы как год * 65536 + месяц * 256 + день; 0 - дата не задана
    /// (Begin/End = DateTime.MinValue). Диапазон задан, если заданы обе даты.
    /// </remarks>
    public class EconomyTHRande : ContentGroup
    {
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);

        /// <summary>
        /// Диапазон изменился (значение события - изменение настроек, false - прочитан из прибора).
        /// </summary>
        public event ContentChangedHandler eHAS_Changed;

        private uint _TBegin;
        private uint _TEnd;

        public EconomyTHRande()
        {
            Teco = Add(new FloatContent(15, "Т экономии", 0, 95, "{0:#0}", 0));
            H = Add(new IntContent(0, "Отопление", 0, 1, 1));
            Teco.eHAS_Changed += Item_eHAS_Changed;
            H.eHAS_Changed += Item_eHAS_Changed;
        }

        public FloatContent Teco { get; }
        public IntContent H { get; }

        /// <summary>
        /// Диапазон задан.
        /// </summary>
        public bool ItHasValue { get; private set; }

        public uint TBegin
        {
            get { return _TBegin; }
            set
            {
                if (_TBegin == value) return;
                _TBegin = value;
                OnPropertyChanged(() => Begin);
                eHAS_Changed?.Invoke(this, new ElementEventArgs(true));
            }
        }

        public uint TEnd
        {
            get { return _TEnd; }
            set
            {
                if (_TEnd == value) return;
                _TEnd = value;
                OnPropertyChanged(() => End);
                eHAS_Changed?.Invoke(this, new ElementEventArgs(true));
            }
        }

        public DateTime Begin
        {
            get { return Unpack(_TBegin); }
            set { TBegin = Pack(value); }
        }

        public DateTime End
        {
            get { return Unpack(_TEnd); }
            set { TEnd = Pack(value); }
        }

        private static DateTime Unpack(uint value)
        {
            return value == 0 ? DateTime.MinValue : new DateTime((int)(value >> 16), (int)(value >> 8 & 0xFF), (int)(value & 0xFF));
        }

        private static uint Pack(DateTime value)
        {
            return value.Year == DateTime.MinValue.Year ? 0 : (uint)(value.Year << 16 | value.Month << 8 | value.Day);
        }

        /// <summary>
        /// Задан ли диапазон; незаданный записывается нулями.
        /// </summary>
        public void SetItHasValue(bool value)
        {
            ItHasValue = value;
            if (!value)
            {
                TBegin = 0;
                TEnd = 0;
            }
            OnPropertyChanged(() => ItHasValue);
        }

        /// <summary>
        /// То же с событием изменения (загрузка значений пользователя).
        /// </summary>
        public void SetItHasValue_and_event(bool value)
        {
            SetItHasValue(value);
            eHAS_Changed?.Invoke(this, new ElementEventArgs(true));
        }

        /// <summary>
        /// То же после чтения из прибора: событие без изменения.
        /// </summary>
        public void SetItHasValue_and_event_n(bool value)
        {
            SetItHasValue(value);
            eHAS_Changed?.Invoke(this, new ElementEventArgs(false));
        }

        /// <summary>
        /// Копирует диапазон (отмена правки).
        /// </summary>
        public void ECopy(EconomyTHRande from)
        {
            TBegin = from.TBegin;
            TEnd = from.TEnd;
            Teco.Value = from.Teco.Value;
            H.Value = from.H.Value;
            ItHasValue = from.ItHasValue;
            OnPropertyChanged(() => ItHasValue);
        }

        private void Item_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            eHAS_Changed?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Диапазон строкой (паспорт настроек).
        /// </summary>
        public string getString()
        {
            if (!ItHasValue) return "не задан";
            return string.Format("{0:dd.MM.yyyy} - {1:dd.MM.yyyy}, Тэк={2}, отопление: {3}", Begin, End, Teco.Value, H.Value != 0 ? "да" : "нет");
        }
    }
}
