/*
 * Forwards Read, Write and Save clicks to the SettingsModelPCU in DataContext, which must be of
 * that type or each cast throws.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
	/// <summary>
	/// Логика взаимодействия для PumpsControl.xaml
	/// </summary>
	public partial class PumpsControl : UserControl
	{
		public PumpsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// No order is enforced here: Write may be clicked before any Read.
		/// </summary>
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
