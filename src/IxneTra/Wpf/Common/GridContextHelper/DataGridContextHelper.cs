/*
 * Makes DataGrid columns follow their grid's DataContext. The static constructor registers
 * DataContext on DataGridColumn and hooks a change callback into the DataGrid metadata, which
 * copies each new value onto the grid's current columns.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxneTra.Wpf.Common.GridContextHelper
{
    public class DataGridContextHelper
    {
        /// <summary>
        /// Runs once, on first use of this type, so the override has no effect until something
        /// touches the class.
        /// </summary>
        static DataGridContextHelper()
        {
            FrameworkElement.DataContextProperty.AddOwner(typeof(DataGridColumn));
            FrameworkElement.DataContextProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnDataContextChanged));
        }

        public static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DataGrid dataGrid)
            {
                foreach (DataGridColumn column in dataGrid.Columns)
                {
                    // Columns added later keep their old value until the DataContext changes
                    // again.
                    column.SetValue(FrameworkElement.DataContextProperty, e.NewValue);
                }
            }
        }
    }
}
