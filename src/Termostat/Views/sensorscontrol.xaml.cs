using System.Windows.Controls;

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
	}
}
