/*
 * A dialog that edits a file name through a SetFileNameModel set as its DataContext. Apply closes
 * with a true DialogResult only when the model's SetValue returns true. Cancel closes with false,
 * and the find button passes file selection to the model's Select.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat.units;

namespace Termostat.Win
{
    /// <summary>
    /// Interaction logic for ConnectFileSettingsWindow.xaml
    /// </summary>
    public partial class ConnectFileSettingsWindow : Window
    {
        private models.SetFileNameModel _model;
        public models.SetFileNameModel Model
        {
            get { return _model; }
            // Setting the model also rebinds the window, so a replaced Model takes over every
            // binding at once.
            set { _model = value; this.DataContext = _model; }
        }
        public ConnectFileSettingsWindow()
        {
            InitializeComponent();
            Model = new models.SetFileNameModel();
        }
        public ConnectFileSettingsWindow(string Header)
        {
            InitializeComponent();
            Model = new models.SetFileNameModel(Header);
        }


        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // When SetValue returns false, the dialog stays open and DialogResult is not set.
            if (_model.SetValue())
            {
                DialogResult = true;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void FileFindButton_Click(object sender, RoutedEventArgs e)
        {
            _model.Select();
        }
        
    }
}
