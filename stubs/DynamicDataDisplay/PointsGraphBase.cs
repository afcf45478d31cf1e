// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Common base of LineGraph and MarkerPointsGraph: the bindable DataSource
    /// (DataSource="{Binding Value1..5}" in every chart view). Draws nothing.
    /// </summary>
    public abstract class PointsGraphBase : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(IPointDataSource), typeof(PointsGraphBase), new PropertyMetadata(null));

        /// <summary>The plotted points' source (an ObservableDataSource&lt;T&gt; in the program).</summary>
        public IPointDataSource DataSource
        {
            get { return (IPointDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
    }
}
