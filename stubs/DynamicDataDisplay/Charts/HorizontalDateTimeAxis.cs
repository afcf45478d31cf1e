// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.Common;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>
    /// Date/time X axis (dateAxis1 in ChartPlotter.HorizontalAxis / MainHorizontalAxis of every chart view).
    /// The views call ConvertToDouble in their SetXYMapping lambdas and ConvertFromDouble in
    /// CursorCoordinateGraph.XTextMapping. As in D3 both are delegate-valued properties.
    /// </summary>
    public class HorizontalDateTimeAxis : FrameworkElement
    {
        private Func<DateTime, double> convertToDouble = DateTimeConversion.ToDouble;
        private Func<double, DateTime> convertFromDouble = DateTimeConversion.FromDouble;

        /// <summary>Maps a date to the chart's X coordinate.</summary>
        public Func<DateTime, double> ConvertToDouble
        {
            get { return convertToDouble; }
            set { convertToDouble = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        /// <summary>Maps a chart X coordinate back to a date (inverse of <see cref="ConvertToDouble"/>).</summary>
        public Func<double, DateTime> ConvertFromDouble
        {
            get { return convertFromDouble; }
            set { convertFromDouble = value ?? throw new ArgumentNullException(nameof(value)); }
        }
    }
}
