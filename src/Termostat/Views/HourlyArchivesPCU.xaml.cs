/*
 * Code-behind for an hourly archive view that casts its DataContext to HourArchModelPCU and
 * forwards the archive, period, print-settings and double-click actions to that model. On the
 * first Loaded event it hides the plotter legend and maps the five series Value1 to Value5 onto
 * dateAxis1, with each item's Date converted to X and its Value as Y. It also makes the coordinate
 * readout show X as a date-time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Termostat.Unit;
using System.Windows.Threading;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
	/// <summary>
	/// Логика взаимодействия для HourlyArchivesPCU.xaml
	/// </summary>
	public partial class HourlyArchivesPCU : UserControl
	{
        public HourlyArchivesPCU()
        {
            // Starting false lets the one-time chart setup in UserControl_Loaded run on the first
            // load.
            notfirst = false;
            this.InitializeComponent();
        }

        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((HourArchModelPCU)this.DataContext).GetArhives();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            ((HourArchModelPCU)this.DataContext).GetRange();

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
            // check for double clicking
            if (e.ClickCount == 2)
            {
                ((HourArchModelPCU)this.DataContext).SelectedElementNS();

            }
        }

        private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Guards the chart setup because Loaded can fire again each time the control re-enters the
        /// visual tree, and the setup must run only once.
        /// </summary>
        bool notfirst;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (notfirst)
                return;
            // The flag is set before the try, so setup that throws has its exception discarded and
            // is not retried on later loads.
            notfirst = true;
            try
            {
                HourArchModelPCU currData = (HourArchModelPCU)this.DataContext;

                PlotterTest1.Legend.LegendLeft = 60;

                PlotterTest1.NewLegendVisible = false;
                PlotterTest1.Legend.Visibility = Visibility.Hidden;

                // X comes from dateAxis1.ConvertToDouble so all series share the date axis scale,
                // while Y is the raw Value; the same mapping is applied to each of the five
                // series.
                currData.Value1.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value2.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value3.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value4.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value5.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));


                // Converts the cursor's X back to a DateTime and formats it as day.month.year with
                // 24-hour time and seconds.
                GraphCoordinate1.XTextMapping = x => (dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss"));
            }
            catch { }
        }

        private void PrintSettings_Click(object sender, RoutedEventArgs e)
        {
            ((HourArchModelPCU)this.DataContext).Print();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
