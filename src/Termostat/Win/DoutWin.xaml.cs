/*
 * A dialog that shows a DoutModel built from the output mask and the is24 flag, set as its
 * DataContext. The OK button closes it with a true DialogResult.
 */
using System.Windows;
using Termostat.Win.models;


namespace Termostat.Win
{
    /// <summary>
    /// Interaction logic for DoutWin.xaml
    /// </summary>
    public partial class DoutWin
    {
        private DoutModel _model;
        public DoutModel Model
        {
            get { return _model; }
            // A replaced model rebinds the whole window.
            set { _model = value; this.DataContext = _model; }
        }

        public DoutWin(uint __mask_ns_outi, bool is24)
        {
            InitializeComponent();
            Model = new DoutModel(__mask_ns_outi, is24);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
