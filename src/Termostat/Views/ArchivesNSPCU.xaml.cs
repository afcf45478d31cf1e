/*
 * Code-behind for a WPF user control that passes button clicks to the NsArchModelPCU assigned as
 * its DataContext, calling GetArhives, GetRange or Print, and holds no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
    /// <summary>
    /// ArchivesNSPCU
    /// </summary>
    public partial class ArchivesNSPCU : UserControl
    {
        public ArchivesNSPCU()
        {
            // Loads the markup layout and wires up the handlers it names.
            InitializeComponent();
        }

        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchModelPCU)this.DataContext).GetArhives();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchModelPCU)this.DataContext).GetRange();
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Throws if DataContext is null or another type.
        /// </summary>
        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchModelPCU)this.DataContext).Print();
        }
    }
}
