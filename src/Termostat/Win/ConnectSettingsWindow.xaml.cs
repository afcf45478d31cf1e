/*
 * A dialog for the connection settings of an IDev device. Each constructor wraps the device in a
 * ConnectSettingsModel, with or without a header, and the Model setter makes that model the
 * DataContext. Apply closes with a true result only when the model's SetValue returns true. Close
 * always ends with false.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat.units;
using Termostat.Drivers;
using Termostat.Interfaces;
using Termostat.Win.models;

namespace Termostat.Win
{
	/// <summary>
	/// Interaction logic for ConnectSettingsWindow.xaml
	/// </summary>
	public partial class ConnectSettingsWindow : Window
	{
        private ConnectSettingsModel _model;
        public ConnectSettingsModel Model 
        {
            get { return _model; }
            // Assigning a new model rebinds every control in the window to it.
            set { _model = value; this.DataContext = _model; }
        }
        public ConnectSettingsWindow(IDev Devmech)
        {
            InitializeComponent();
            Model = new ConnectSettingsModel(Devmech);
        }
        public ConnectSettingsWindow(IDev Devmech, string header)
        {
            InitializeComponent();
            Model = new ConnectSettingsModel(Devmech, header);
        }



        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // A false return keeps the dialog open with no DialogResult set.
            if (_model.SetValue()) 
            {
                DialogResult = true;
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
	}
}
