// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// Type of the graphs' DataSource property (LineGraph / MarkerPointsGraph, bound to
    /// ObservableDataSource&lt;GraphPoint&gt; in the views). Gives the points in chart coordinates.
    /// </summary>
    public interface IPointDataSource
    {
        /// <summary>The source's items with its X/Y mapping applied.</summary>
        IEnumerable<Point> GetPoints();
    }
}
