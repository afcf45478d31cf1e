/*
 * Code-behind for the command bar of the settings pages. Each button forwards to the
 * AllSettingsBase in DataContext. The NS-mask button edits the output mask of the basic settings
 * in a DoutWin dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Termostat.Common.Interfaces;
using Termostat.Unit;
using Termostat.Unit.Base;
using Termostat.Unit.Old;
using Termostat.Win;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Views
{
    /// <summary>
    /// Команды страниц настроек ТМ-710: прочитать, записать, сохранить как, новый, печать, маска НС на выход.
    /// </summary>
    public partial class SettingsCommands : UserControl
    {
        public SettingsCommands()
        {
            InitializeComponent();
        }

        private AllSettingsBase Model
        {
            get { return (AllSettingsBase)DataContext; }
        }

        /// <summary>
        /// Основные настройки модели ТМ-710 или старой прошивки.
        /// </summary>
        private BasisSettigsB Basis
        {
            // Any DataContext that is not AllSettings is taken as AllSettingsOld, and anything
            // else fails this cast.
            get { return DataContext is AllSettings model ? model.Base : ((AllSettingsOld)DataContext).Base; }
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            Model.Read();
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            Model.Write();
        }

        /// <summary>
        /// Имя файла - "Настройки ТМ-710 N.dat", N - заводской номер прибора.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            // A SerNum that does not parse as an integer leaves num at 0, and 0 is then passed to
            // SaveAS.
            int.TryParse(Basis.SerNum.Value, out int num);
            Model.SaveAS(num);
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            Model.CreateNew();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Model.Print();
        }

        private void Dout_Click(object sender, RoutedEventArgs e)
        {
            ConnectionType ct = AppContext.Instance.CT;
            // The 24 variant is used for the three connection types with the _24 suffix: device,
            // file and no connection.
            bool is24 = ct == ConnectionType.Dev710_24 || ct == ConnectionType.File710_24 || ct == ConnectionType.noConnect_24;
            DoutWin win = new DoutWin(Basis.mask_ns_out1i, is24) { Owner = Window.GetWindow(this) };
            // The edited mask is applied only when the dialog returns true; cancelling leaves the
            // mask unchanged.
            if (win.ShowDialog() == true)
                Basis.mask_ns(win.Model.mask_ns_out1i);
        }
    }
}
