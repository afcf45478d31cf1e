// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Point-marker graph (Mgraph, Mgraph2..5). DataSource in every chart view; Marker
    /// (a CirclePointMarker) in HourlyArchives.xaml and OldViews/HourlyArchivesOld.xaml. Holds the values only.
    /// </summary>
    public class MarkerPointsGraph : PointsGraphBase
    {
        public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register(
            nameof(Marker), typeof(CirclePointMarker), typeof(MarkerPointsGraph), new PropertyMetadata(null));

        /// <summary>Marker drawn at each point (none given = nothing drawn, as in D3).</summary>
        public CirclePointMarker Marker
        {
            get { return (CirclePointMarker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }
    }
}
