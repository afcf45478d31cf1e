/*
 * Code-behind for a WPF user control that relays button clicks to the NsArchBaseModel held in its
 * DataContext, invoking GetArhives, GetRange or Print; it keeps no state, so each click reads
 * DataContext afresh.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat.Models;

namespace Termostat.Views
{
    /// <summary>
    /// ArchivesNS
    /// </summary>
    public partial class ArchivesNS : UserControl
    {
        public ArchivesNS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws if DataContext is null or not an NsArchBaseModel.
        /// </summary>
        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchBaseModel)this.DataContext).GetArhives();
        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchBaseModel)this.DataContext).GetRange();
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
            ((NsArchBaseModel)this.DataContext).Print();
        }
    }
}
