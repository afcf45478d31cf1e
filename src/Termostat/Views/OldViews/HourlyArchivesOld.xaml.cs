/*
 * Code-behind for an hourly archive view: its buttons and a double-click pass work to the
 * HourArchModelOld in DataContext. On first load it maps the model's four value series onto the
 * date-axis plot and sets the cursor labels, and on grid load it writes the min/value/max column
 * headers.
 */
using Termostat.Models.Old;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;

namespace Termostat.Views.OldViews
{
    /// <summary>
    /// Логика взаимодействия для HourlyArchivesOld.xaml
    /// </summary>
    public partial class HourlyArchivesOld : UserControl
    {
        /// <summary>
        /// Set on the first Loaded so the plot setup runs once, since Loaded can fire again when
        /// the control is re-added to the visual tree.
        /// </summary>
        private bool notfirst;
        public HourlyArchivesOld()
        {
            notfirst = false;
            InitializeComponent();
        }

        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires DataContext to be an HourArchModelOld; any other object throws
            // InvalidCastException.
            var model = (HourArchModelOld)DataContext;
            model.GetArhives();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            var model = (HourArchModelOld)DataContext;
            model.GetRange();
        }

        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {

        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click selects; single clicks do nothing here.
            if (e.ClickCount == 2)
            {
                var model = (HourArchModelOld)DataContext;
                model.SelectedElementNS();
            }
        }

        private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Установка подписей координат курсора в пределах графика
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (notfirst == true) return;
            notfirst = true;
            try
            {
                var model = (HourArchModelOld)DataContext;
                this.PlotterTest1.Legend.LegendLeft = 60;
                this.PlotterTest1.NewLegendVisible = false;
                this.PlotterTest1.Legend.Visibility = System.Windows.Visibility.Hidden;
                // Each point's X is the record's Date converted by dateAxis1, so the series and
                // the axis share one scale; Y is the raw Value.
                model.Value1.SetXYMapping(ci => new System.Windows.Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value2.SetXYMapping(ci => new System.Windows.Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value3.SetXYMapping(ci => new System.Windows.Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value4.SetXYMapping(ci => new System.Windows.Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));

                // Converts the cursor's X back through dateAxis1, so the label shows day, month,
                // year and time to the second.
                GraphCoordinate1.XTextMapping = x => dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
            }
            catch { }
        }

        private void PrintSettings_Click(object sender, RoutedEventArgs e)
        {
            var model = (HourArchModelOld)DataContext;
            model.Print();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns 0–2 keep their headers; each of the four ДT groups takes three columns, so
            // i=1 fills 3–5 and i=4 fills 12–14, leaving n at 15 for the Kv triple in 15–17, so
            // the grid needs at least 18 columns.
            int n = 3;
            for (int i = 1; i < 5; i++)
            {
                myDataGrid.Columns[n].Header = $"ДT{i}Min,\n°C";
                myDataGrid.Columns[n + 1].Header = $"ДT{i},\n°C";
                myDataGrid.Columns[n + 2].Header = $"ДT{i}Max,\n°C";
                n += 3;
            }

            myDataGrid.Columns[n].Header = "KvMin,\n%";
            myDataGrid.Columns[n + 1].Header = "Kv,\n%";
            myDataGrid.Columns[n + 2].Header = "KvMax,\n%";
        }
    }
}
