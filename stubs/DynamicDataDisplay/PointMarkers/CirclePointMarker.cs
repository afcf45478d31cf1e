// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    /// <summary>
    /// Circle marker, given as MarkerPointsGraph.Marker with Size and Fill in
    /// HourlyArchives.xaml and OldViews/HourlyArchivesOld.xaml. Holds the values only.
    /// </summary>
    public class CirclePointMarker : DependencyObject
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size), typeof(double), typeof(CirclePointMarker), new PropertyMetadata(5.0));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(CirclePointMarker), new PropertyMetadata(null));

        /// <summary>Marker diameter.</summary>
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>Marker fill.</summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }
}
