/*
 * Model for an archive page that runs two kinds of driver jobs: reading the archive for the period
 * Begin to End, and finding the date range the device holds. Subclasses supply the two job labels
 * and the Read, ReadRange, Range, HasErrors and Fill steps. GetArhives and GetRange pass those
 * labels to Start, and Completed tells the two jobs apart by label. After a range job, Begin and
 * End are set to the device's first and last record; after a read job, the page is filled and
 * LoadArhiveNow is cleared. ShowReport opens a printed report for the loaded tables.
 */
namespace Termostat.Models
{
    using IxneTra.GUI.Forms;
    using IxneTra.GUI.UserControls.Element;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель страницы архива прибора: весь архив или за период Begin - End (IsRangeUse), диапазон архива прибора, печать.
    /// </summary>
    public abstract class ArchModel<T> : JobModel<T> where T : BaseDriver
    {
        /// <summary>
        /// Job labels that Completed compares against; if both labels are equal, every finished job
        /// takes the range branch.
        /// </summary>
        private readonly WorkProc_Type _read, _range;
        private DateTime _Begin, _End;
        private bool _IsRangeUse, _LoadArhiveNow;

        /// <param name="read">метка задания чтения архива</param>
        /// <param name="range">метка задания определения диапазона</param>
        protected ArchModel(int __point, WorkProc_Type read, WorkProc_Type range)
            : base(__point)
        {
            _read = read;
            _range = range;
            // The starting period is the current minute: 10:15:42 gives Begin 10:15:00 and End
            // 10:15:59.
            _Begin = Minute(DateTime.Now);
            _End = _Begin.AddSeconds(59);
        }

        public DateTime Begin
        {
            get { return _Begin; }
            set { _Begin = value; OnPropertyChanged(() => Begin); }
        }

        public DateTime End
        {
            get { return _End; }
            set { _End = value; OnPropertyChanged(() => End); }
        }

        public bool IsRangeUse
        {
            get { return _IsRangeUse; }
            set { _IsRangeUse = value; OnPropertyChanged(() => IsRangeUse); }
        }

        public bool LoadArhiveNow
        {
            get { return _LoadArhiveNow; }
            set
            {
                _LoadArhiveNow = value;
                // Each set fires onNSArchLoading with the negated flag, so listeners get false
                // while loading and true when loading ends.
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onNSArchLoading.ToString(), new UEventPools.ElementEventArgs(!_LoadArhiveNow));
                OnPropertyChanged(() => LoadArhiveNow);
            }
        }

        protected static DateTime Minute(DateTime time)
        {
            // Only whole seconds are removed; fractions stay, so 10:15:42.300 becomes
            // 10:15:00.300.
            return time.AddSeconds(-time.Second);
        }

        /// <summary>
        /// Функция чтения архива
        /// </summary>
        public void GetArhives()
        {
            // LoadArhiveNow is set inside the job action, not at the call. The period is widened
            // to whole minutes, from the start of Begin's minute to second 59 of End's minute.
            Start(_read, d =>
            {
                LoadArhiveNow = true;
                Read(d, Minute(Begin), Minute(End).AddSeconds(59));
            });
        }

        /// <summary>
        /// Функция определения диапазона архива
        /// </summary>
        public void GetRange()
        {
            Start(_range, ReadRange);
        }

        /// <summary>
        /// Задает драйверу архив целиком или за период from - to (IsRangeUse) и запускает чтение.
        /// </summary>
        protected abstract void Read(T d, DateTime from, DateTime to);

        protected abstract void ReadRange(T d);

        /// <summary>
        /// Даты первой и последней записи после определения диапазона.
        /// </summary>
        protected abstract DateTime[] Range();

        /// <summary>
        /// Ошибки обмена в последнем задании драйвера.
        /// </summary>
        protected abstract bool HasErrors { get; }

        /// <summary>
        /// Заполняет страницу прочитанным архивом.
        /// </summary>
        protected abstract void Fill();

        protected override void Completed(WorkProc_Type job)
        {
            if (job == _range)
            {
                if (HasErrors)
                {
                    StatusBar("Диапазон архива не определен");
                    return;
                }
                // Range must return at least two dates: index 0 is the first record and index 1 is
                // the last.
                DateTime[] range = Range();
                Begin = Minute(range[0]);
                End = Minute(range[1]).AddSeconds(59);
                StatusBar("Диапазон определен...");
                return;
            }
            // Read errors do not stop the fill; whatever was read is still shown after the
            // warning.
            if (HasErrors)
                Singleton<AppContext>.Instance.ErrorReportMSG("В процессе чтения возникли ошибки.\nВозможно, данные будут не полные.", "", MsgType.Error);
            Fill();
            LoadArhiveNow = false;
            StatusBar("Обработка архива завершена");
        }

        protected override void Failed(WorkProc_Type job)
        {
            // A failed job of either kind only clears the loading flag, which fires the event
            // again; the status bar is not updated.
            LoadArhiveNow = false;
        }

        private static void StatusBar(string text)
        {
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs(text));
        }

        /// <summary>
        /// Окно отчета name с таблицами ds за период first - last (нет записей - Begin - End).
        /// </summary>
        protected void ShowReport(string section, string name, DataSet ds, DateTime? first, DateTime? last)
        {
            try
            {
                Report_info rep = new Report_info();
                rep.ReportParams = new Unversal.SectionSettings.UniversalSettings();
                // If there are no records (first or last is null), the page period is printed
                // instead, as dd.MM.yyyy HH:mm.
                rep.ReportParams.Setbykey(section, "Begin1", (first ?? Begin).ToString("dd.MM.yyyy HH:mm"));
                rep.ReportParams.Setbykey(section, "End1", (last ?? End).ToString("dd.MM.yyyy HH:mm"));
                // The template is looked up as Reports/<name>Report.rdlc under the application
                // base folder.
                rep.filename1 = Path.Combine(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")), "Reports", name + "Report.rdlc");
                PasportReport report = new PasportReport(rep);
                report.Ds = new List<DataSet>() { ds };
                report.Names = new List<string>() { name };
                report.Load(section, true);
                report.Show();
                // The report form disposes itself when closed, because nothing else holds it.
                report.FormClosed += (sender, e) => report.Dispose();
            }
            catch (Exception ex)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + ex.Message, "Печать Архивов", MsgType.Error);
            }
        }
    }
}
