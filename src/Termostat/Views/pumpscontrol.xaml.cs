using System.Windows.Controls;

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
	}
}
