/*
 * Keeps a duration as a total number of seconds and as a minute/second pair for pickers, where the
 * seconds can only be 0 or 30 and the duration runs from 0:30 to 30:00. Setting TotalSeconds
 * rounds it into the pair and then raises property-change notifications and eHAS_Changed. Setting
 * either half of the pair writes a new total back through Gettotal, which runs the rounding again.
 * When the minute changes, the seconds choice list changes with it: minute 0 allows only 30,
 * minute 30 allows only 0, and any other minute allows both.
 */
using Termostat.Common;
using System;
using System.Collections.Generic;
using UEventPools;

namespace Termostat.View.Components
{
    public class MinuteSecondModel : BaseModel
    {
        #region private data member
        /// <summary>
        /// The stored value is the unrounded total, so after the fields-only rounding in _setts it
        /// can differ from the displayed pair.
        /// </summary>
        protected int _TotalSeconds;
        #endregion
        TimeSpan ts;
        protected List<int> _Seconds;//Chi gom 2 phan tu co gia tri 0 va 30
        protected List<int> _tmpSeconds;//Khi min la 30
        protected List<int> _tmpSeconds_2;//khi min la 0
        protected List<int> _tmpSeconds_0;//khi min la khac 0 va 30

        protected int _CurentSeconds;
        /// <summary>
        /// Minute choices from 0 through 30, built in each constructor.
        /// </summary>
        protected List<int> _Minutes;
        /// <summary>
        /// Writing this public field directly skips the CurentMinutes setter, so the seconds list
        /// is not switched and the total is not recomputed.
        /// </summary>
        public int _CurentMinutes;
        public MinuteSecondModel()
        {
            //Init Data   
            _Seconds = new List<int>();
            _tmpSeconds = new List<int>();
            _tmpSeconds_2 = new List<int>();
            _tmpSeconds_0 = new List<int>();

            _Minutes = new List<int>();
            //Add init data              
            _Seconds.Add(0);
            _tmpSeconds.Add(0);
            _Seconds.Add(30);
            _tmpSeconds_2.Add(30);//khi min la 0
            _tmpSeconds_0.Add(0);
            _tmpSeconds_0.Add(30);
            
            for (int i = 0; i <= 30; i++)
            {
                _Minutes.Add(i);
            }
            // Zero is rounded up by _setts, so a default instance ends at a total of 30 seconds
            // (0:30).
            TotalSeconds = 0;
        }
        public MinuteSecondModel(int total)
        {
            //Init Data   
            _Seconds = new List<int>();
            _tmpSeconds = new List<int>();
            _tmpSeconds_2 = new List<int>();
            _tmpSeconds_0 = new List<int>();

            _Minutes = new List<int>();
            //Add init data              
            _Seconds.Add(0);
            _tmpSeconds.Add(0);
            _Seconds.Add(30);
            _tmpSeconds_2.Add(30);//khi min la 0
            _tmpSeconds_0.Add(0);
            _tmpSeconds_0.Add(30);

            for (int i = 0; i <= 30; i++)
            {
                _Minutes.Add(i);
            }

            TotalSeconds = total;
        }
        public int TotalSeconds
        {
            get { return _TotalSeconds; }
            set {
                _TotalSeconds = value;
                _setts();
                OnPropertyChanged(() => this.TotalSeconds);
                 
                if (eHAS_Changed!= null)
                {
                    eHAS_Changed(this, new ElementEventArgs(true));
                }
           
            }
        }
        /// <summary>
        /// Rounds the seconds part to the nearest half minute, in steps of 30 seconds. Example: 100
        /// s is 1:40, b is about 1.33, giving 1:30; 50 s gives b of about 1.67, which rolls over to
        /// 1:00. Only the minute component of the TimeSpan is used, so whole hours are dropped.
        /// </summary>
        public void _setts()
        {
            ts = TimeSpan.FromSeconds(TotalSeconds);
            float b = (float)ts.Seconds / 30f;
            // A total of zero goes through the property setters instead of the fields. This writes
            // a new total of 30, which re-enters this method.
            if (b == 0 && ts.Minutes == 0)
            {
                CurentSeconds = 30;
                CurentMinutes = 0;
               
            }
            else if (b >= 1.5f)
            {
                this._CurentSeconds = 0;
                this._CurentMinutes = ts.Minutes + 1;

            }
            else if (b >= 0.5f && b < 1.5f)
            {
                this._CurentSeconds = 30;
                this._CurentMinutes = ts.Minutes;

            }
            else if (b <= 0.5f)
            {
                this._CurentSeconds = 0;
                this._CurentMinutes = ts.Minutes;
            }

            OnPropertyChanged(() => this.CurentSeconds);

            OnPropertyChanged(() => this.CurentMinutes);

        }
        /// <summary>
        /// Uses the same rounding as _setts but goes through the property setters. Each assignment
        /// recomputes TotalSeconds, and a resulting minute of 0 or 30 forces the seconds.
        /// </summary>
        public void setts()
        {
            ts = TimeSpan.FromSeconds(TotalSeconds);
            float b = (float)ts.Seconds / 30f;
            if (b == 0 && ts.Minutes == 0)
            {
                CurentSeconds = 30;
                CurentMinutes = 0;

            }
            else if (b >= 1.5f)
            {
                this.CurentSeconds = 0;
                this.CurentMinutes = ts.Minutes + 1;

            }
            else if (b >= 0.5f && b < 1.5f)
            {
                this.CurentSeconds = 30;
                this.CurentMinutes = ts.Minutes;

            }
            else if (b <= 0.5f)
            {
                this.CurentSeconds = 0;
                this.CurentMinutes = ts.Minutes;
            }
        }
        internal void Gettotal()
        {
            // Feeding the total back through the setter rounds it again, which leaves a value that
            // is already aligned to 30 seconds unchanged.
            TotalSeconds = CurentSeconds + CurentMinutes * 60;
            
        }
        public List<int> Seconds
        {

            get { return _Seconds; }
            set
            {
                _Seconds = value;
                OnPropertyChanged(() => this.Seconds);

            }
        }
        public int CurentSeconds
        {
            get { return _CurentSeconds; }
            set
            {
                _CurentSeconds = value;
                Gettotal();
                OnPropertyChanged(() => this.CurentSeconds);

            }
        }
        public List<int> Minutes
        {
            get { return _Minutes; }
            set
            {
                _Minutes = value;
                OnPropertyChanged(() => this.Minutes);

            }
        }
        public int CurentMinutes
        {
            get { return _CurentMinutes; }
            set
            {
                _CurentMinutes = value;
                   
                    // Forces the seconds at the ends of the range, so the pair stays between 0:30
                    // and 30:00.
                    if (_CurentMinutes == 0)
                    {
                        this.Seconds = _tmpSeconds_2;
                        this.CurentSeconds = 30;
                    }
                    else
                        if (_CurentMinutes == 30)
                    {
                        this.Seconds = _tmpSeconds;
                        this.CurentSeconds = 0;
                    }
                    else
                    {
                        this.Seconds = _tmpSeconds_0;
                    }
                // Runs even when the seconds setter above already called Gettotal, so eHAS_Changed
                // can be raised twice.
                Gettotal();
                OnPropertyChanged(() => this.CurentMinutes);

            }
        }
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);
        public event ContentChangedHandler eHAS_Changed;
    }
}
