/*
 * Code-behind for a diagnostics panel that turns each button click into one call on the view model
 * held in DataContext and keeps no state of its own. Most handlers cast DataContext to
 * Diagnostics, while WritePoint_Click_10, WritePoint_Click_11 and Reboot_Click cast it to
 * Diagnostics_23, so each click works only if DataContext is of the type its handler expects.
 * Handlers that serve a family of buttons differ only by the index they pass, for example 0 to 3
 * for the four temperature calibrations. Setting the device time from the PC is the one action
 * gated by a confirmation dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Termostat.Common.Interfaces;
using Termostat.Unit;
using Unversal.Interfaces;
using Termostat.units;

namespace Termostat.Views
{
    /// <summary>
    /// Interaction logic for Diagnostics710.xaml
    /// </summary>
    public partial class Diagnostics710 : UserControl
    {
        #region Constructors

        public Diagnostics710()
        {
            // InitializeComponent loads the XAML markup and wires the named Click handlers below,
            // so it must run before any of them can fire.
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).InjectStopOnClick();
        }

        private void CloseVelv_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).SendComandClose();
        }

        private void StopVelv_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).SendComandStop();

        }


        /// <summary>
        /// CalibrateKv gets a zero-based point index, one handler per point: this one sends 0, the
        /// next sends 1.
        /// </summary>
        private void WritePoint_Click_0(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateKv(0);
        }

        private void WritePoint_Click_1(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateKv(1);
        }

        /// <summary>
        /// This handler and the next cast DataContext to Diagnostics_23. With any other DataContext
        /// type the explicit cast throws InvalidCastException.
        /// </summary>
        private void WritePoint_Click_10(object sender, RoutedEventArgs e)
        {
            ((Diagnostics_23)DataContext).CalibrateT1(0);
        }

        private void WritePoint_Click_11(object sender, RoutedEventArgs e)
        {
            ((Diagnostics_23)DataContext).CalibrateT1(1);
        }

        private void GetTimeButton1_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).OnGetTime();
        }

        private void SetTimeButton1_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).OnSetTimeButton();
        }

        private void SinchButton1_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).OnSycTimeButton();
        }

        /// <summary>
        /// The temperature calibration handlers pass zero-based channel indices, so the fourth
        /// button sends 3.
        /// </summary>
        private void CalibrateT1_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateT(0);
        }
        private void CalibrateT2_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateT(1);
        }
        private void CalibrateT3_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateT(2);
        }
        private void CalibrateT4_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).CalibrateT(3);
        }

        private void ChSerNum_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).SerNumChanged();
        }

        /// <summary>
        /// The archive and log erase handlers pass 0, 1 or 2 to pick the target, following the
        /// order of the three buttons in each group.
        /// </summary>
        private void EraseArchive710_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseArchive(0);
        }

        private void EraseArchivePCU1_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseArchive(1);
        }

        private void EraseArchivePCU2_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseArchive(2);
        }

        private void EraseLog710_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseLog(0);
        }

        private void EraseLogPCU_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseLog(1);
        }

        private void EraseLogPCU_2_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).EraseLog(2);
        }

        private void Resetcalibr_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).Resetcalibr();
        }

        private void Quartzcalibr_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics)DataContext).Quartzcalibr();
        }

        /// <summary>
        /// Like the WritePoint_Click_10 and WritePoint_Click_11 handlers, this one needs a
        /// Diagnostics_23 DataContext.
        /// </summary>
        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            ((Diagnostics_23)DataContext).Reboot();
        }

        private void SetDevPCTimeButton1_Click(object sender, RoutedEventArgs e)
        {
            // ErrorReportMSG shows the question as a dialog and returns false when the user
            // declines. The early return then leaves the device time untouched and raises no
            // status message.
            if (!Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG("Нажата кнопка установки времени с ПК." +
                       "\nПосле установки необходимо удалить архивы.\nПродолжить?", "", MsgType.Question))
                return;

            // The status bar notice is fired before the command is sent, so it still shows if
            // OnSetDevPCTimeButton then throws.
            Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                new UEventPools.ElementEventArgs("установка времени с ПК"));

            ((Diagnostics)DataContext).OnSetDevPCTimeButton();

        }
        #endregion


    }
}
