/*
 * Holds one sensor point of a scheme: a header built from Dpoint and Text, a lower and an upper
 * bound as FloatContent, and an enable flag as BoolContent. Each property raises a change
 * notification through BaseModel. Either constructor builds the three contents. SetValues, the
 * CopyValues overloads and Update then load a scheme's values and refresh the bound view. The
 * Dpoint and Text setters never rebuild Header, so callers set those first and then assign
 * CreatHeader().
 */
using Termostat.Common;
using Termostat.ContentClasess;
using System;

namespace Termostat.Unit
{
    public class IK : BaseModel
    {
        private string _Header;
        private int _Dpoint;
        private string _Text;
        private bool _coulditbedisabled;
        private BoolContent _IsEnabled;
        private FloatContent _Min;
        private FloatContent _Max;

        public IK()
        {
            // Dpoint and _Text are set before CreatHeader runs, so a new IK starts with the header
            // "ДТ0=", and IsEnabled is later named after it.
            Dpoint = 0;
            _Text = "";
            coulditbedisabled = false;
            Min = new FloatContent();
            // "{0:#0}" shows the bound as a whole number with at least one digit.
            Min.Format = "{0:#0}";
            Max = new FloatContent();
            Max.Format = "{0:#0}";
            Header = CreatHeader();
            IsEnabled = new BoolContent();
            IsEnabled.Value = false;
            IsEnabled.PrevValue = false;
            IsEnabled.Name = Header;
        }

        public IK(int _indexarray)
        {
            Dpoint = 0;
            _Text = "";
            coulditbedisabled = false;
            Header = CreatHeader();
            // The contents take consecutive indexes because the parameter is incremented inside
            // the argument list: with _indexarray 5, Min gets 5, Max 6 and IsEnabled 7.
            Min = new FloatContent(0, "Min", "{0:#0}", _indexarray);
            Max = new FloatContent(0, "Max", "{0:#0}", _indexarray=_indexarray+1);
            IsEnabled = new BoolContent(false, "", Header, "", _indexarray=_indexarray + 1);
        }

        public string Header
        {
            get { return _Header; }
            set
            {
                _Header = value;
                OnPropertyChanged(() => Header);
            }
        }

        /// <summary>
        /// Reads the current fields, so it must run after they change; Dpoint 2 and Text "abc" give
        /// "ДТ2=abc".
        /// </summary>
        public string CreatHeader()
        {
            return String.Format("ДТ{0}={1}", _Dpoint, _Text);
        }

        public int Dpoint
        {
            get { return _Dpoint; }
            set
            {
                _Dpoint = value;
                OnPropertyChanged(() => Dpoint);
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged(() => Text);
            }
        }

        public bool coulditbedisabled
        {
            get { return _coulditbedisabled; }
            set {
                    _coulditbedisabled = value; 
                    OnPropertyChanged(() => coulditbedisabled);
                }
        }

        public BoolContent IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        public FloatContent Min
        {
            get { return _Min; }
            set
            {
                _Min = value;
                OnPropertyChanged(() => Min);
            }
        }

        public FloatContent Max
        {
            get { return _Max; }
            set
            {
                _Max = value;
                OnPropertyChanged(() => Max);
            }
        }

        /// <summary>
        /// Replaces IsEnabled with a fresh BoolContent that keeps the old index, whereas CopyValues
        /// updates the existing contents in place through SetValue_n. _Text is written directly, so
        /// no Text notification is raised.
        /// </summary>
        internal void SetValues(int v, string text, bool __isEnabled,bool __coulditbedisabled)
        {
            Dpoint = v;
            _Text = text;
            coulditbedisabled = __coulditbedisabled;
            Header = CreatHeader();
            var enabled = new BoolContent(__isEnabled, "", Header, "", IsEnabled.indexarray);
            IsEnabled = new BoolContent(enabled);
            IsEnabled.Name = Header;
            IsEnabled.Content = Header;
        }
        internal void CopyValues(int v, string text, bool __isEnabled, bool __coulditbedisabled, float min, float max)
        {
            Dpoint = v;
            _Text = text;
            coulditbedisabled = __coulditbedisabled;
            Header = CreatHeader();
            // The same Min and Max objects are kept, so handlers attached to them stay attached.
            Min.SetValue_n(min);
            Max.SetValue_n(max);
            IsEnabled.SetValue_n(__isEnabled);
            IsEnabled.Name = Header;
            IsEnabled.Content = Header;
        }
        internal void CopyValues(int v, string text, bool __isEnabled, bool __coulditbedisabled)
        {
            Dpoint = v;
            _Text = text;
            coulditbedisabled = __coulditbedisabled;
            Header = CreatHeader();
            IsEnabled.SetValue_n(__isEnabled);
            IsEnabled.Name = Header;
            IsEnabled.Content = Header;
        }
        /// <summary>
        /// Этот метод нужно запускать на каждом селекте схемы, чтобы обновить данные
        /// </summary>
        internal void Update()
        {
            // Text is not among the properties notified here.
            OnPropertyChanged(() => Min);
            Min.Upload();
            OnPropertyChanged(() => IsEnabled);
            IsEnabled.Upload();
            Max.Upload();
            OnPropertyChanged(() => Max);
            OnPropertyChanged(() => Header);
            OnPropertyChanged(() => Dpoint);
            OnPropertyChanged(() => coulditbedisabled);
        }
    }
}
