/*
 * Holds one event as an observable record: a timestamp, channel and code numbers, two raw
 * four-byte values, and display strings for the channel, the values and a text. Each property
 * setter stores its value and then calls the base model's OnPropertyChanged with a lambda that
 * names the property. The default constructor fills in placeholder numbers and zeroed buffers. The
 * other two constructors cut the timestamp to whole seconds and copy the byte arrays into new
 * four-byte buffers, so the new record does not share arrays with its source.
 */
using System;
using System.Linq.Expressions;

namespace Termostat.Common.DATA
{
   public class AdmEventsRecord : BaseModel
   {
      protected DateTime _DateAndTime;      
      protected ushort _code;
      protected ushort _ch;
      private string _ChStr;
      private string _ChStrShort;
      protected string _OldValue;
      protected string _OldValueShort;
      protected string _NewValue;
      protected string _NewValueShort;
      private string _Text;

      public DateTime DateAndTime
      {
         get
         {
            return _DateAndTime;
         }
         set
         {
            _DateAndTime = value;
            OnPropertyChanged(() => DateAndTime);
         }
      }

      public ushort Code
      {
         get
         {
            return _code;
         }
         set
         {
            _code = value;
            OnPropertyChanged(() => Code);
         }
      }
      public ushort Ch
      {
         get
         {
            return _ch;
         }
         set
         {
            _ch = value;
            OnPropertyChanged(() => Ch);
         }
      }
      public string ChStr
      {
         get
         {
            return _ChStr;
         }
         set
         {
            _ChStr = value;
            OnPropertyChanged(() => ChStr);
         }
      }
      public string ChStrShort
      {
         get
         {
            return _ChStrShort;
         }
         set
         {
            _ChStrShort = value;
            OnPropertyChanged(() => ChStrShort);
         }
      }

      public string OldValue
      {
         get
         {
            return _OldValue;
         }
         set
         {
            _OldValue = value;
            OnPropertyChanged(() => OldValue);
         }
      }
      public string OldValueShort
      {
         get
         {
            return _OldValueShort;
         }
         set
         {
            _OldValueShort = value;
            OnPropertyChanged(() => OldValueShort);
         }
      }
      
      public string NewValue
      {
         get
         {
            return _NewValue;
         }
         set
         {
            _NewValue = value;
            OnPropertyChanged(() => NewValue);
         }
      }
      public string NewValueShort
      {
         get
         {
            return _NewValueShort;
         }
         set
         {
            _NewValueShort = value;
            OnPropertyChanged(() => NewValueShort);
         }
      }
      
      /// <summary>
      /// These are public fields, not properties, so assigning them raises no change notification,
      /// and nothing in this class keeps them in step with the OldValue and NewValue strings.
      /// </summary>
      public byte[] oldValue;
      public byte[] newValue;

      public AdmEventsRecord()
      {
         // The parameterless DateTime is DateTime.MinValue.
         DateAndTime = new DateTime();
         // Ch and Code start at 0xffff, the largest ushort (65535), instead of zero.
         Ch = 0xffff;
         Code = 0xffff;
         oldValue = new byte[4];
         newValue = new byte[4];
     }

      public AdmEventsRecord(DateTime __DT, ushort ch, ushort code, byte[] __oldValue, byte[] __newValue)
      {
         // Rebuilding from year through second drops any fraction of a second, so 12:30:45.678
         // becomes 12:30:45, and the result's Kind is always Unspecified.
         DateAndTime = new DateTime(__DT.Year,
            __DT.Month,
            __DT.Day,
            __DT.Hour,
            __DT.Minute,
            __DT.Second);
         Ch = ch;
         Code = code;
         // The buffers are always four bytes long. CopyTo throws ArgumentException for a longer
         // source, and a two-byte source fills only bytes 0 and 1, leaving bytes 2 and 3 as zero.
         oldValue = new byte[4];
         newValue = new byte[4];
         if (__oldValue != null)
         {
            __oldValue.CopyTo(oldValue, 0);
         }
         else
         {
            // A null source leaves the field null rather than zeroed, so readers of oldValue and
            // newValue must check for null.
            oldValue = null;
         }
         if (__newValue != null)
         {
            __newValue.CopyTo(newValue, 0);
         }
         else
         {
            newValue = null;
         }
      }
      /// <summary>
      /// A null _Copy throws NullReferenceException at the first member read.
      /// </summary>
      public AdmEventsRecord(AdmEventsRecord _Copy)
      {
         DateAndTime = new DateTime(_Copy.DateAndTime.Year,
            _Copy.DateAndTime.Month,
            _Copy.DateAndTime.Day,
            _Copy.DateAndTime.Hour,
            _Copy.DateAndTime.Minute,
            _Copy.DateAndTime.Second);
         Ch = _Copy.Ch;
         Code = _Copy.Code;
         oldValue = new byte[4];
         newValue = new byte[4];
         if (_Copy.oldValue != null)
         {
            _Copy.oldValue.CopyTo(oldValue, 0);
         }
         else
         {
            oldValue = null;
         }
         if (_Copy.newValue != null)
         {
            _Copy.newValue.CopyTo(newValue, 0);
         }
         else
         {
            newValue = null;
         }
         // The strings are assigned through their setters, so each one raises its own change
         // notification during construction.
         ChStr = _Copy.ChStr;
         ChStrShort = _Copy.ChStrShort;
         OldValue = _Copy.OldValue;
         NewValue = _Copy.NewValue;
         Text = _Copy.Text;
         OldValueShort = _Copy.OldValueShort;
         NewValueShort = _Copy.NewValueShort;
      }

      public string Text
      {
         get
         {
            return _Text;
         }
         set
         {
            _Text = value;
            OnPropertyChanged(() => Text);
         }
      }
   }
}
