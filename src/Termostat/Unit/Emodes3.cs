/*
 * Holds the sixteen date ranges of economy mode 3 and the currently Selected range, which starts
 * as the first. HasChanged is set once any range reports a change and is never cleared here.
 * HasError is recomputed over all ranges on each error event.
 */
using System;
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit
{
    /// <summary>
    /// Режим экономии 3: 16 диапазонов дат.
    /// </summary>
    public class Emodes3 : ContentGroup
    {
        private EconomyTHRande _Selected;
        private bool _HasChanged;

        public Emodes3()
        {
            Ranges = new EconomyTHRande[16];
            for (int i = 0; i < Ranges.Length; i++)
            {
                Ranges[i] = new EconomyTHRande();
                Ranges[i].eHAS_Changed += Range_eHAS_Changed;
                Ranges[i].eHAS_Error += Range_eHAS_Error;
            }
            _Selected = Ranges[0];
        }

        public EconomyTHRande[] Ranges { get; }

        public EconomyTHRande Selected
        {
            get { return _Selected; }
            set { _Selected = value; OnPropertyChanged(() => Selected); }
        }

        public bool HasChanged
        {
            get { return _HasChanged; }
            set { _HasChanged = value; OnPropertyChanged(() => HasChanged); }
        }

        private void Range_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            // Range events carrying false, as sent after reading from the device, leave HasChanged
            // as it is.
            if (ElementEventArgs.GetBoolValueFromEventArg(eventArgs))
                HasChanged = true;
        }

        private void Range_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            HasError = Array.Exists(Ranges, r => r.HasError);
        }
    }
}
