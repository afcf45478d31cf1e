/*
 * Code-behind for a current-values view backed by CurrentElementsModelOld. The constructor
 * subscribes OnCurrentValueSet to the CurrentValueSet event in the Eventpool of the shared
 * units.AppContext instance. The start/stop and clear buttons forward to the model's
 * InjectStopOnClick and Clear. On the first Loaded event it hides the plotter legend, maps four
 * series onto dateAxis1 and shows the coordinate X as a date-time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Termostat.Models;
using Termostat.Unit;
using System.Windows.Threading;

namespace Termostat.Views.OldViews
{
	/// <summary>
	/// Логика взаимодействия для CurrentDataOld.xaml
	/// </summary>
	public partial class CurrentDataOld : UserControl
	{
        public CurrentDataOld()
        {
            notfirst = false;

            this.InitializeComponent();

            // The event key is the enum member's name as a string, so a publisher must raise it
            // under the same ToString() value for this handler to be called.
            Unversal.Interfaces.Singleton<units.AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.CurrentValueSet.ToString(), OnCurrentValueSet);
		}

        private void OnCurrentValueSet(object sender, EventArgs e)
        {
       }

        private void StartStop_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the DataContext is a CurrentElementsModelOld; any other type makes this cast
            // throw.
            Models.Old.CurrentElementsModelOld c = (Models.Old.CurrentElementsModelOld)this.DataContext;
            c.InjectStopOnClick();
        }

        private void SaveGraph_Click(object sender, RoutedEventArgs e)
        {

        }
        private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Ensures the chart setup below runs only on the first Loaded event, even if the control
        /// is loaded again.
        /// </summary>
        bool notfirst;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (notfirst)
                return;
            // The flag is set before the try, so setup that throws has its exception discarded and
            // is not attempted again.
            notfirst = true;
            try
            {
                Models.Old.CurrentElementsModelOld currData = (Models.Old.CurrentElementsModelOld)this.DataContext;

                PlotterTest1.Legend.LegendLeft = 60;

                PlotterTest1.NewLegendVisible = false;
                PlotterTest1.Legend.Visibility = Visibility.Hidden;


                // Each of Value1 to Value4 gets the same mapping: X is the Date converted by
                // dateAxis1, Y is the raw Value.
                currData.Value1.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value2.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value3.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
                currData.Value4.SetXYMapping(ci => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));

                // Turns the cursor's X back into a DateTime shown as day.month.year and 24-hour
                // time with seconds.
                GraphCoordinate1.XTextMapping = x => (dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss"));
            }
            catch { }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Models.Old.CurrentElementsModelOld c = (Models.Old.CurrentElementsModelOld)this.DataContext;
            c.Clear();
        }
    }
}
