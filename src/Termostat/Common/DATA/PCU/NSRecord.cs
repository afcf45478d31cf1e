using System;

namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Запись архива нештатных ситуаций БУН.
    /// </summary>
    public class NSRecord : BaseModel
    {
        protected DateTime _DateAndTime;
        protected uint _ns;

        public DateTime DateAndTime
        {
            get { return _DateAndTime; }
            set { _DateAndTime = value; OnPropertyChanged(() => DateAndTime); }
        }

        /// <summary>
        /// Маска НС, активных после события.
        /// </summary>
        public uint ns
        {
            get { return _ns; }
            set { _ns = value; OnPropertyChanged(() => ns); }
        }

        /// <summary>
        /// Тексты НС.
        /// </summary>
        public string Text { get; set; }

        public NSRecord()
        {
        }

        public NSRecord(NSRecord _Copy)
        {
            DateAndTime = _Copy.DateAndTime;
            ns = _Copy.ns;
            Text = _Copy.Text;
        }
    }
}
