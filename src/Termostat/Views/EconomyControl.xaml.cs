/*
 * Code-behind for the economy page. It draws a year calendar from the sixteen mode-3 ranges of the
 * AllSettingsBase in DataContext. It redraws the calendar when the model reports isnblock as true
 * and after a range has been edited in its dialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Termostat.Unit;
using Termostat.Unit.Base;
using Termostat.Win;
using YearClendar;

namespace Termostat.Views
{
    /// <summary>
    /// Режимы экономии: режимы 1, 2, 4, диапазоны режима 3 (правка в Mode3RangeEdit) и календарь диапазонов.
    /// </summary>
    public partial class EconomyControl : UserControl
    {
        private readonly YearsTabsModel _calendar = new YearsTabsModel();

        public EconomyControl()
        {
            InitializeComponent();
            // The calendar binds to its own YearsTabsModel, not to the settings model.
            Calendar.DataContext = _calendar;
        }

        private AllSettingsBase Model
        {
            get { return (AllSettingsBase)DataContext; }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes to model changes so that the calendar follows later loads.
            Model.PropertyChanged += Model_PropertyChanged;
            ShowCalendar();
        }

        /// <summary>
        /// Задание модели окончено (чтение, новый, запись): календарь заново.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws only when isnblock turns true; any other property change is ignored.
            if (e.PropertyName == nameof(AllSettings.isnblock) && Model.isnblock)
                ShowCalendar();
        }

        private void Ranges_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((DataGrid)sender).SelectedItem is not EconomyTHRande range) return;
            // The calendar is redrawn after the modal dialog closes, whatever its result.
            new Mode3RangeEdit(range) { Owner = Window.GetWindow(this) }.ShowDialog();
            ShowCalendar();
        }

        /// <summary>
        /// Календарь из заданных диапазонов режима 3 (номер диапазона - 1..16).
        /// </summary>
        private void ShowCalendar()
        {
            _calendar.ClearCollections();
            for (int i = 0; i < 16; i++)
            {
                EconomyTHRande r = Model.economy.Emodes3.Ranges[i];
                // A range is drawn only if both dates have a year other than that of
                // DateTime.MinValue (year 1), so unset ranges are skipped. For example, index 4
                // with both dates set appears as range 5.
                if (r.Begin.Year != DateTime.MinValue.Year && r.End.Year != DateTime.MinValue.Year)
                    _calendar.AddRange(new DRande(i + 1, r.Begin, r.End));
            }
        }
    }
}
