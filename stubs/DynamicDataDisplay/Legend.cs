// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// The plotter's legend (ChartPlotter.Legend). The views set LegendLeft = 60 and Visibility
    /// (Visibility comes from UIElement). Draws nothing.
    /// </summary>
    public class Legend : FrameworkElement
    {
        /// <summary>Legend's distance from the plotter's left edge.</summary>
        public double LegendLeft { get; set; }
    }
}
