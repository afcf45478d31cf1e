/*
 * Code-behind for a WPF view of hourly archive data, with a grid and a chart. Button and
 * double-click handlers cast the DataContext to Models.HourArchModel and forward the action to it,
 * so a model must be assigned before they fire. When the control loads, the four model series are
 * bound to the chart's date axis once, and the grid's column headers are filled in by position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Termostat.Views
{
    public partial class HourlyArchives
    {
        /// <summary>
        /// Set by the first Loaded run so that later Loaded events skip the chart setup.
        /// </summary>
        bool notfirst = false;

        public HourlyArchives()
        {
            InitializeComponent();
        }

        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((Models.HourArchModel)DataContext).GetArhives();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            ((Models.HourArchModel)DataContext).GetRange();
        }

        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
          
        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataGridColumn objects are not in the visual tree and do not inherit DataContext, so
            // the new context is copied to each column for its bindings to resolve.
            foreach (DataGridColumn col in (sender as DataGrid).Columns)
            {
                col.SetValue(FrameworkElement.DataContextProperty, e.NewValue);
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double-click reaches the model.
            if (e.ClickCount == 2)
                ((Models.HourArchModel)DataContext).SelectedElementNS();
        }

        private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (notfirst)
                return;
            notfirst = true;
            try
            {
                var model = (Models.HourArchModel)this.DataContext;

                PlotterTest1.Legend.LegendLeft = 60;
                PlotterTest1.NewLegendVisible = false;
                PlotterTest1.Legend.Visibility = System.Windows.Visibility.Hidden;

                // X comes from the record's date, converted by dateAxis1, and Y from its value;
                // all four series use the same axis, so their points line up in time.
                model.Value1.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value2.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value3.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value4.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));

                // The cursor's X coordinate is turned back into a date for its text.
                GraphCoordinate1.XTextMapping = x =>
                {
                    return dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
                };
            }
            catch
            {

            }
        }

        private void PrintSettings_Click(object sender, RoutedEventArgs e)
        {
            ((Models.HourArchModel)this.DataContext).Print();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Headers start at column 3; earlier columns keep their XAML headers.
            int colPos = 3;
                
            // Four groups of three columns: colPos is 3, 6, 9 and 12, covering columns 3 to 14.
            // For i = 2, columns 6, 7 and 8 are written.
            for (int i = 1; i < 5; i++)
            {
                myDataGrid.Columns[colPos].Header = string.Format("ДT{0}min,\n°C", i);
                myDataGrid.Columns[colPos+1].Header = string.Format("ДT{0},\n°C", i);
                myDataGrid.Columns[colPos+2].Header = string.Format("ДT{0}max,\n°C", i);
                colPos += 3;
            }

            // These seven headers fill columns 15 to 21, so the grid needs at least 22 columns or
            // indexing throws.
            myDataGrid.Columns[colPos++].Header = "Kvmin,\n%";
            myDataGrid.Columns[colPos++].Header = "Kv,\n%";
            myDataGrid.Columns[colPos++].Header = "Kvmax,\n%";
            myDataGrid.Columns[colPos++].Header = "Pmin,\nкгс/см²";
            myDataGrid.Columns[colPos++].Header = "P,\nкгс/см²";
            myDataGrid.Columns[colPos++].Header = "Pmax,\nкгс/см²";
            myDataGrid.Columns[colPos++].Header = "Моточасы,\nч";
        }
    }
}
