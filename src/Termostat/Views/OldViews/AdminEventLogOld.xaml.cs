/*
 * Forwards each button click to the AdmJurnalModel held in DataContext, which does the work; the
 * control keeps no state of its own, so that model must be set before any click.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat.Models;

namespace Termostat.Views.OldViews
{
	/// <summary>
	/// Логика взаимодействия для AdminEventLogOld.xaml
	/// </summary>
	public partial class AdminEventLogOld : UserControl
	{
		public AdminEventLogOld()
		{
			InitializeComponent();

		}

		private void ArchButton_Click(object sender, RoutedEventArgs e)
		{
			// The direct cast throws InvalidCastException if DataContext holds another type; if it
			// is null, the call below throws NullReferenceException.
			AdmJurnalModel context = (AdmJurnalModel)DataContext;
			context.GetArhives();
		}

		private void PrintArchButton_Click(object sender, RoutedEventArgs e)
		{
			AdmJurnalModel context = (AdmJurnalModel)DataContext;
			context.Print();
		}

		private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
		{
			AdmJurnalModel context = (AdmJurnalModel)DataContext;
			context.GetRange();
		}

		private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			
		}

		private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{

			
		}
	}
}
