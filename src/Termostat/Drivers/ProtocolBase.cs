/*
 * Keeps the error state shared by exchange protocols: a numeric code, a status text and a flag.
 * Each setter raises a property change so bound views follow the state. Subclasses report through
 * SetError and SetOk rather than setting the three values one by one.
 */
using Termostat.Common;
using Termostat.Interfaces;

namespace Termostat.Drivers
{
    /// <summary>
    /// Общее состояние протоколов обмена: устройство, код и текст последней ошибки.
    /// </summary>
    public abstract class ProtocolBase : BaseModel
    {
        private int _ERRNO;
        private bool _HasError;
        private string _BusStatus;

        public IDev Device { get; set; }

        public int ERRNO
        {
            get { return _ERRNO; }
            set { _ERRNO = value; OnPropertyChanged(() => ERRNO); }
        }

        public bool HasError
        {
            get { return _HasError; }
            set { _HasError = value; OnPropertyChanged(() => HasError); }
        }

        public string BusStatus
        {
            get { return _BusStatus; }
            set { _BusStatus = value; OnPropertyChanged(() => BusStatus); }
        }

        protected virtual void SetError(int errno, string status)
        {
            ERRNO = errno;
            BusStatus = status;
            // The flag is set last, so a handler reacting to HasError already sees the new code
            // and text.
            HasError = true;
        }

        /// <summary>
        /// Clears the code and the flag but leaves BusStatus as it was, so the last status text
        /// stays after a successful exchange.
        /// </summary>
        protected void SetOk()
        {
            ERRNO = 0;
            HasError = false;
        }
    }
}
