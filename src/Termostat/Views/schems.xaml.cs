using System.Windows.Controls;

namespace Termostat.Views
{
	/// <summary>
	/// Логика взаимодействия для Schems.xaml
	/// </summary>
	public partial class Schems : UserControl
	{
		public Schems()
		{
			// Only loads the XAML layout; this view has no code-behind logic.
			InitializeComponent();
		}
	}
}
