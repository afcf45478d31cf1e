// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    /// <summary>
    /// Cursor coordinate read-out (GraphCoordinate1 in every chart view). The views only set
    /// <see cref="XTextMapping"/>; nothing is drawn.
    /// </summary>
    public class CursorCoordinateGraph : FrameworkElement
    {
        /// <summary>Formats the cursor's X coordinate (the views format it as a date).</summary>
        public Func<double, string> XTextMapping { get; set; }
    }
}
