/*
 * Code-behind for a WPF user control whose button handlers pass clicks to the AdmJurnalModelPCU
 * set as its DataContext, calling GetArhives, GetRange or Print; the control keeps no state
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
    /// <summary>
    /// AdminEventLogPCU
    /// </summary>
    public partial class AdminEventLogPCU : UserControl
    {
        public AdminEventLogPCU()
        {
            // Loads the markup layout and wires up the handlers it names.
            InitializeComponent();
        }

        /// <summary>
        /// Throws if DataContext is null or not an AdmJurnalModelPCU.
        /// </summary>
        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((AdmJurnalModelPCU)this.DataContext).GetArhives();
        }

        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((AdmJurnalModelPCU)this.DataContext).Print();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            ((AdmJurnalModelPCU)this.DataContext).GetRange();
        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }
    }
}
