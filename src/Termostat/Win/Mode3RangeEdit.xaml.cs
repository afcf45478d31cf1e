/*
 * A dialog for editing a date range held in the model's Value, with the model's _base as the state
 * to roll back to. OK validates and accepts the edits; Cancel and closing through the window frame
 * both restore Value from _base with ECopy. On each path that closes the dialog, the has-value
 * flag is set to false if Begin or End has DateTime.MinValue's year, and to true otherwise.
 * IsNonCloseButtonClicked tells Window_Closing whether a button has already handled the close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Termostat.Win.models;
using Termostat.Common.Interfaces;
using Unversal.Interfaces;
using Termostat.units;
using Termostat.Unit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Win
{
    /// <summary>
    /// Логика взаимодействия для Mode3RangeEdit.xaml
    /// </summary>
    public partial class Mode3RangeEdit : Window
    {
        /// <summary>
        /// The setter also makes the model the DataContext, so the bindings follow a replaced
        /// model.
        /// </summary>
        public Mode3RangeEditModel Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this._model = value;
                this.DataContext = this._model;
            }
        }
        private Mode3RangeEditModel _model;
        
        /// <summary>
        /// Both buttons set this before closing, so Window_Closing skips its rollback. It stays
        /// false when the window is closed any other way.
        /// </summary>
        private bool IsNonCloseButtonClicked;
        public Mode3RangeEdit()
        {
            InitializeComponent();
            IsNonCloseButtonClicked = false;
            Model = new Mode3RangeEditModel();
        }
        public Mode3RangeEdit(EconomyTHRande range)
        {
            InitializeComponent();
            IsNonCloseButtonClicked = false;
            Model = new Mode3RangeEditModel(range);
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IsNonCloseButtonClicked = true;
            // With field errors, only the warning is shown and the dialog stays open.
            if (Model.Value.HasError)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Поля содержат ошибки", "", MsgType.Warning);
            }
            else
            {
                // A date in DateTime.MinValue's year counts as unset, so the dialog is accepted
                // but marked as having no value.
                if (Model.Value.Begin.Year == DateTime.MinValue.Year || Model.Value.End.Year == DateTime.MinValue.Year)
                {
                    this.DialogResult = true;
                    this.Close();
                    Model.Value.SetItHasValue(false);
                    return;
                }

                // For reversed dates, confirming the question swaps them, e.g. Begin 10th and End
                // 5th become Begin 5th and End 10th. Either way the dialog stays open until OK is
                // pressed again.
                if (Model.Value.Begin > Model.Value.End)
                {
                    if (Singleton<AppContext>.Instance.ErrorReportMSG("Дата окончания меньше даты начала.\nПоменять местами","", MsgType.Question))
                    {
                        DateTime _tmp = Model.Value.Begin;
                        Model.Value.Begin = Model.Value.End;
                        Model.Value.End = _tmp;
                    }
                    return;
                }

                Model.Value.SetItHasValue(true);
                this.DialogResult = true;
                this.Close();
            }
        }
        /// <summary>
        /// Кнопка "Отмена"
        /// </summary>
        private void CanselButton_Click(object sender, RoutedEventArgs e)
        {
            IsNonCloseButtonClicked = true;
            // Discards the edits by copying the _base state back into Value.
            Model.Value.ECopy(Model._base);
            if (Model.Value.Begin.Year == DateTime.MinValue.Year || Model.Value.End.Year == DateTime.MinValue.Year)
            {
                Model.Value.SetItHasValue(false);
            }
            else
            {
                Model.Value.SetItHasValue(true);
            }
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// AltF4 если нет кнопок
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs only when the window is closed without a button, such as with Alt+F4.
            if (!IsNonCloseButtonClicked)
            {
                /// откатываем если что то поменяли
                Model.Value.ECopy(Model._base);
                if (Model.Value.Begin.Year == DateTime.MinValue.Year || Model.Value.End.Year == DateTime.MinValue.Year)
                {
                    Model.Value.SetItHasValue(false);
                }
                else
                {
                    Model.Value.SetItHasValue(true);
                }

                // The close is not cancelled; a false DialogResult tells the caller the edit was
                // abandoned.
                this.DialogResult = false;
            }
        }
    }
}
