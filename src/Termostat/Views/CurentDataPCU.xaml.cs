/*
 * Code-behind for a WPF control that plots five value series from a CurrentElementsModelPCU held
 * in DataContext against a shared date axis, and forwards button and double-click actions to that
 * model. Plot setup runs once, from either OnLoad or the Loaded event, guarded by notfirst; if
 * setup throws, the guard is reset so a later call retries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Termostat.PCU.Models;
using Termostat.Unit;
using UEventPools;
using Unversal.Interfaces;

namespace Termostat.Views
{
	public partial class CurrentDataPCU : UserControl
	{
		/// <summary>
		/// Raised once plot setup has started; lowered again if that setup throws.
		/// </summary>
		private bool notfirst;

		public CurrentDataPCU()
		{
			notfirst = false;
			InitializeComponent();

			// Subscribes through the app-wide event pool singleton, keyed by the enum member's
			// name string.
			Singleton<Termostat.units.AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.CurrentValueSet.ToString(), OnCurrentValueSet);
		}

		private void OnCurrentValueSet(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A DataContext of another type makes this cast throw InvalidCastException.
		/// </summary>
		private void StartStop_Click(object sender, RoutedEventArgs e)
		{
			((CurrentElementsModelPCU)DataContext).InjectStopOnClick();
		}
		
		private void SaveGraph_Click(object sender, RoutedEventArgs e)
		{
		}

		private void PlotterTest1_MouseMove(object sender, MouseEventArgs e)
		{
		}
		public void OnLoad()
		{
			if (notfirst)
			{
				return;
			}
			// Raised before the work, so repeat calls return early; the catch lowers it again.
			notfirst = true;
			try
			{
				var _currentData = ((CurrentElementsModelPCU)DataContext);

				PlotterTest1.Legend.LegendLeft = 60;
				PlotterTest1.NewLegendVisible = false;

				PlotterTest1.Legend.Visibility = Visibility.Hidden;

				// Each sample's x comes from its Date converted by dateAxis1 and its y from its
				// Value, so all five series share one time axis.
				_currentData.Value1.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value2.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value3.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value4.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value5.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));

				// Converts a plot x back to a date for cursor labels, shown as day.month.year and
				// 24-hour time with seconds.
				GraphCoordinate1.XTextMapping = (x) => dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
			}
			catch
			{
				notfirst = false;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (notfirst)
			{
				return;
			}
			notfirst = true;
			try
			{
				// Same setup as OnLoad; whichever of the two runs first does the work.
				var _currentData = ((CurrentElementsModelPCU)DataContext);

				PlotterTest1.Legend.LegendLeft = 60;
				PlotterTest1.NewLegendVisible = false;

				PlotterTest1.Legend.Visibility = Visibility.Hidden;

				_currentData.Value1.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value2.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value3.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value4.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));
				_currentData.Value5.SetXYMapping((ci) => new Point(dateAxis1.ConvertToDouble(ci.Date), ci.Value));

				GraphCoordinate1.XTextMapping = (x) => dateAxis1.ConvertFromDouble(x).ToString("dd.MM.yyyy HH:mm:ss");
			}
			catch
			{
				notfirst = false;
			}
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		private void Clear_Click(object sender, RoutedEventArgs e)
		{
			((CurrentElementsModelPCU)DataContext).Clear();
		}

		private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a click with ClickCount of exactly 2 calls AllError.
			if (e.ClickCount == 2)
			{
				((CurrentElementsModelPCU)DataContext).AllError();
			}
		}
	}
}
