/*
 * Relays Read, Write and Save clicks to the SettingsModelPCU set as DataContext, the same model
 * type the pumps control drives; any other DataContext type makes the casts throw.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
	/// <summary>
	/// Логика взаимодействия для SensorsControl.xaml
	/// </summary>
	public partial class SensorsControl : UserControl
	{
		public SensorsControl()
		{
			InitializeComponent();
		}

		private void Read_Click(object sender, RoutedEventArgs e)
		{
			((SettingsModelPCU)DataContext).Read();
		}

		private void Write_Click(object sender, RoutedEventArgs e)
		{
			((SettingsModelPCU)DataContext).Write();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			((SettingsModelPCU)DataContext).SaveToFile();
		}
	}
}
