/*
 * Passes the archive, period and print button clicks to the NsArchModel found in DataContext at
 * click time, so replacing DataContext retargets all three buttons without rebinding.
 */
using Termostat.Models;
using System.Windows.Controls;
using System.Windows;


namespace Termostat.Views.OldViews
{
    /// <summary>
    /// Логика взаимодействия для ArchivesNSOld.xaml
    /// </summary>
    public partial class ArchivesNSOld : UserControl
    {
        public ArchivesNSOld()
        {
            InitializeComponent();
        }

        private void ArchButton_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is read anew on each click rather than cached; a wrong type throws
            // InvalidCastException and a null one makes the call throw NullReferenceException.
            NsArchModel context = (NsArchModel)DataContext;
            context.GetArhives();

        }

        private void ArchPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            NsArchModel context = (NsArchModel)DataContext;
            context.GetRange();

        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            
        }

        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void PrintArchButton_Click(object sender, RoutedEventArgs e)
        {
            NsArchModel context = (NsArchModel)DataContext;
            context.Print();
        }
    }
}
