// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System;

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>
    /// DateTime &lt;-&gt; chart double conversion behind HorizontalDateTimeAxis's default
    /// ConvertToDouble / ConvertFromDouble. It also keeps this namespace present, which
    /// CurrentData.xaml.cs, HourlyArchivesPCU.xaml.cs and OldViews/CurrentDataOld.xaml.cs import.
    /// </summary>
    public static class DateTimeConversion
    {
        // D3's scale: one chart unit = 10^10 ticks (about 16.7 minutes).
        private const double TicksPerUnit = 10000000000.0;

        public static double ToDouble(DateTime dateTime)
        {
            return dateTime.Ticks / TicksPerUnit;
        }

        public static DateTime FromDouble(double value)
        {
            if (double.IsNaN(value))
                throw new ArgumentOutOfRangeException(nameof(value), "NaN is not a date.");
            double ticks = Math.Round(value * TicksPerUnit);
            if (ticks <= DateTime.MinValue.Ticks)
                return DateTime.MinValue;
            if (ticks >= DateTime.MaxValue.Ticks)
                return DateTime.MaxValue;
            return new DateTime((long)ticks);
        }
    }
}
