/*
 * Code-behind for the PCU diagnostics panel that forwards each button click to the PCU diagnostics
 * model in DataContext and keeps no state. Every handler names the model type in full as
 * Termostat5.PCU.Models.DiagnosticsPCU, because inside this class the short name DiagnosticsPCU
 * resolves to the view itself.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat5.PCU.Models;

namespace Termostat.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticsPCU.xaml
    /// </summary>
    public partial class DiagnosticsPCU : UserControl
    {
        #region Constructors (1)

        public DiagnosticsPCU()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// CalibratePoint takes a zero-based point number: this handler sends 1 and the next one
        /// sends 0.
        /// </summary>
        private void CalibrateT1_1_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).CalibratePoint(1);
        }

        private void CalibrateT1_0_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).CalibratePoint(0);
        }

        private void ChSerNum_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).SerNumChanged();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).InjectStopOnClick();
        }

        #endregion Event Handlers

        private void Reset_button_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).SetStandartSettings();
        }

        /// <summary>
        /// This handler differs from Reset_button_Click only in calling SetStandartSettings21, a
        /// separate settings method on the model.
        /// </summary>
        private void Reset_button_21_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).SetStandartSettings21();
        }

        private void CalibrateTime1_0_Click(object sender, RoutedEventArgs e)
        {
            ((Termostat5.PCU.Models.DiagnosticsPCU)DataContext).CalibrateTime();
        }

    }
}
