/*
 * Code-behind for a view that charts four measured series against time and shows current values in
 * a data grid. Chart setup runs once, through either OnLoad or the Loaded event, which share the
 * notfirst guard, and it needs the DataContext to be a CurrentElementsBaseModel. Button handlers
 * forward start/stop and clear to that model, and the grid handlers pass the DataContext to the
 * columns and set multi-line headers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Common;
using Termostat.Unit;
using Termostat.Models;
using IxneTra.Wpf.Common.GridContextHelper;

namespace Termostat.Views
{
    /// <summary>
    /// Логика взаимодействия для CurrentData.xaml
    /// </summary>
    public partial class CurrentData : UserControl
    {
        /// <summary>
        /// True once chart setup has succeeded; reset to false when setup throws so that a later
        /// call can retry.
        /// </summary>
        bool notfirst;

        public CurrentData()
        {
            notfirst = false;
            InitializeComponent();

            try
            {
                var view = new DataGridContextHelper();
             }
            catch
            { }
        }

        /// <summary>
        /// Relies on the DataContext being a CurrentElementsBaseModel; otherwise the as cast yields
        /// null and the call throws NullReferenceException.
        /// </summary>
        private void StartStop_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CurrentElementsBaseModel).InjectStopOnClick();
        }

        private void SaveGraph_Click(object sender, RoutedEventArgs e)
        {
         
        }

        private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
        {
           
        }

        /// <summary>
        /// Same one-time setup as UserControl_Loaded; whichever runs first does the work, and the
        /// other returns at the guard.
        /// </summary>
        public void OnLoad()
        {
            if (notfirst)
                return;
            notfirst = true;

            try
            {
                CurrentElementsBaseModel model = DataContext as CurrentElementsBaseModel;
                PlotterTest1.Legend.LegendLeft = 60;
                PlotterTest1.NewLegendVisible = false;
                PlotterTest1.Legend.Visibility = Visibility.Collapsed;
                // Each series maps an item to a point whose X is its Date converted by dateAxis1
                // and whose Y is its Value; if the DataContext is not the model, model is null
                // here and the resulting exception resets the guard.
                model.Value1.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value2.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value3.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value4.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                // Turns an X coordinate back into a date for the cursor readout, formatted as
                // day.month.year with 24-hour time and seconds.
                this.GraphCoordinate1.XTextMapping = (x) => dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
            }
            catch
            { notfirst = false; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (notfirst)
                return;
            notfirst = true;

            try
            {
                CurrentElementsBaseModel model = DataContext as CurrentElementsBaseModel;
                PlotterTest1.Legend.LegendLeft = 60;
                PlotterTest1.NewLegendVisible = false;
                PlotterTest1.Legend.Visibility = Visibility.Collapsed;
                model.Value1.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value2.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value3.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                model.Value4.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                this.GraphCoordinate1.XTextMapping = (x) => dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
            }
            catch
            { notfirst = false; }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CurrentElementsBaseModel).Clear();
        }

        private void DGCurrenValue_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataGrid columns are not in the visual tree and do not inherit the DataContext, so
            // it is copied to each column for column-level bindings.
            foreach (var column in (sender as DataGrid).Columns)
            {
                column.SetValue(DataContextProperty, e.NewValue);
            }
        }

        private void DGCurrenValue_Loaded(object sender, RoutedEventArgs e)
        {
            // Headers for columns 9 to 12 are set here to get two-line text with \n; the grid must
            // have at least 13 columns, or the indexing throws.
            DGCurrenValue.Columns[9].Header = "Кv,\n%";
            DGCurrenValue.Columns[10].Header = "Шаг,\nсек";
            DGCurrenValue.Columns[11].Header = "Сост.\nреле";
            DGCurrenValue.Columns[12].Header = "Давление,\nкгс/см\xB2";
        }
    }
}
