/*
 * Code-behind for a user control that initializes its XAML components and sets the trys counter to
 * -1; its Loaded handler returns immediately.
 */
using System.Windows;
using System.Windows.Controls;

namespace Termostat.Views
{
    /// <summary>
    /// Логика взаимодействия для Corector.xaml
    /// </summary>
    public partial class Corector : UserControl
    {
        private int trys;
        public Corector()
        {
            InitializeComponent();
            trys = -1;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            return;
        }
    }
}
