// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// The chart (PlotterTest1 in CurrentData, HourlyArchives, CurentDataPCU, HourlyArchivesPCU,
    /// OldViews/CurrentDataOld, OldViews/HourlyArchivesOld). A Grid: the graphs given as XAML
    /// content are its Children (so they inherit DataContext and their bindings resolve) and are
    /// stacked in one cell. Grid.Row, Margin and MouseMove come from WPF. Draws nothing.
    /// </summary>
    public class ChartPlotter : Grid
    {
        static ChartPlotter()
        {
            // Transparent rather than null so that MouseMove reaches the view's handler over the whole plot.
            BackgroundProperty.OverrideMetadata(typeof(ChartPlotter), new FrameworkPropertyMetadata(
                Brushes.Transparent,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
        }

        private readonly Legend legend = new Legend();

        /// <summary>The legend (views set Legend.LegendLeft and Legend.Visibility).</summary>
        public Legend Legend
        {
            get { return legend; }
        }

        /// <summary>Whether the new-style legend is shown (views set false).</summary>
        public bool NewLegendVisible { get; set; } = true;

        /// <summary>The X axis (&lt;d3:ChartPlotter.MainHorizontalAxis&gt; in OldViews/HourlyArchivesOld.xaml).</summary>
        public HorizontalDateTimeAxis MainHorizontalAxis { get; set; }

        /// <summary>
        /// The same X axis under the name the other five views use (&lt;d3:ChartPlotter.HorizontalAxis&gt;).
        /// </summary>
        public HorizontalDateTimeAxis HorizontalAxis
        {
            get { return MainHorizontalAxis; }
            set { MainHorizontalAxis = value; }
        }
    }
}
