namespace Termostat5.PCU.Models
{
    using IxneTra.GUI.Forms;
    using IxneTra.GUI.UserControls.Element;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Termostat.Common;
    using Termostat.Common.DATA.PCU;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers.PCU.Drivers;
    using Termostat.Interfaces;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель архива нештатных ситуаций БУН
    /// </summary>
    public class NsArchModelPCU : BaseModel
    {
        protected DateTime _Begin, _End;
        protected bool _LoadArhiveNow;
        protected bool _Isblocked;
        protected bool _IsRangeUse;
        protected ObservableCollection<NSRecord> _Result = new ObservableCollection<NSRecord>();
        protected NSRecord _SelectedRecored;

        /// <summary>
        /// Драйвер
        /// </summary>
        protected DriverPCU driver;

        /// <summary>
        /// Точка учета
        /// </summary>
        public int point;

        /// <summary>
        /// Форма отчета
        /// </summary>
        protected PasportReport PR;

        public NsArchModelPCU(int __point)
        {
            point = __point;
            _Isblocked = true;
            IsRangeUse = false;
            _Begin = DateTime.Now;
            _Begin = _Begin.AddSeconds(-1 * _Begin.Second);
            _End = DateTime.Now;
            _End = _End.AddSeconds(-1 * _End.Second);
            _End = _End.AddSeconds(59);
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

        public bool LoadArhiveNow
        {
            get { return _LoadArhiveNow; }
            set
            {
                _LoadArhiveNow = value;
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onNSArchLoading.ToString(), new UEventPools.ElementEventArgs(!_LoadArhiveNow));
                OnPropertyChanged(() => LoadArhiveNow);
            }
        }

        public bool Isblocked
        {
            get { return _Isblocked; }
            set { _Isblocked = value; OnPropertyChanged(() => Isblocked); }
        }

        public bool IsRangeUse
        {
            get { return _IsRangeUse; }
            set { _IsRangeUse = value; OnPropertyChanged(() => IsRangeUse); }
        }

        public ObservableCollection<NSRecord> Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                SelectedRecored = _Result?.FirstOrDefault();
                OnPropertyChanged(() => Result);
            }
        }

        public NSRecord SelectedRecored
        {
            get { return _SelectedRecored; }
            set { _SelectedRecored = value; OnPropertyChanged(() => SelectedRecored); }
        }

        private DriverPCU getDriver(int _point)
        {
            IConnection connection = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            return (DriverPCU)connection.DevDrivers[_point];
        }

        /// <summary>
        /// Функция чтения архива
        /// </summary>
        public virtual void GetArhives()
        {
            driver = getDriver(point);
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                LoadArhiveNow = true;
                Isblocked = false;
            }
            driver.IsRangeUseNS = IsRangeUse;
            if (IsRangeUse)
            {
                driver.StartNS = Begin.AddSeconds(-1 * Begin.Second);
                driver.StopNS = End.AddSeconds(-1 * End.Second).AddSeconds(59);
            }
            driver.GetNSArchiv();
        }

        /// <summary>
        /// Функция определения диапазона архива
        /// </summary>
        public virtual void GetRange()
        {
            driver = getDriver(point);
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            }
            driver.GetNSArchivRange();
        }

        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            if (e.Error != null || e.Cancelled)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG(e.Error != null ? e.Error.Message : "Чтение прервано", "", MsgType.Error);
                LoadArhiveNow = false;
                Isblocked = true;
                return;
            }
            switch ((WorkProc_Type)e.Result)
            {
                case WorkProc_Type.DevReadNS:
                case WorkProc_Type.DevReadWithBorderNS:
                case WorkProc_Type.FileReadNS:
                case WorkProc_Type.FileReadWithBorderNS:
                    if (driver.work_haserro)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG("В процессе чтения возникли ошибки.\nВозможно, данные будут не полные.", "", MsgType.Error);
                    }
                    Result = (driver.NSArhivBuffer ?? new List<NSRecord>()).ToObservableCollection();
                    Isblocked = true;
                    LoadArhiveNow = false;
                    Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Обработка архива НС завершена"));
                    break;
                case WorkProc_Type.ReadNSDevRange:
                case WorkProc_Type.ReadNSFileRange:
                    if (driver.work_haserro)
                    {
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Диапазон архива НС не определен"));
                    }
                    else
                    {
                        Begin = driver.StartNS.AddSeconds(-1 * driver.StartNS.Second);
                        End = driver.StopNS.AddSeconds(-1 * driver.StopNS.Second).AddSeconds(59);
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Диапазон определен..."));
                    }
                    break;
            }
        }

        /// <summary>
        /// Таблица отчета: дата и тексты НС записей.
        /// </summary>
        public virtual DataSet CreateBaseDS()
        {
            DataSet ds = new DataSet("ArchiveNS");
            DataTable table = ds.Tables.Add("ArchiveNS");
            table.Columns.Add("Num", typeof(int));
            table.Columns.Add("Date", typeof(string));
            table.Columns.Add("NS", typeof(string));
            int num = 1;
            foreach (NSRecord record in Result)
                table.Rows.Add(num++, record.DateAndTime.ToString("dd.MM.yyyy HH:mm:ss"), record.Text);
            return ds;
        }

        /// <summary>
        /// Печать
        /// </summary>
        public virtual void Print()
        {
            try
            {
                Report_info rep = new Report_info();
                rep.ReportParams = new Unversal.SectionSettings.UniversalSettings();
                DateTime __B = Result.FirstOrDefault()?.DateAndTime ?? Begin;
                DateTime __E = Result.LastOrDefault()?.DateAndTime ?? End;
                rep.ReportParams.Setbykey("ArchiveNS", "Begin1", __B.ToString("dd.MM.yyyy HH:mm"));
                rep.ReportParams.Setbykey("ArchiveNS", "End1", __E.ToString("dd.MM.yyyy HH:mm"));
                rep.filename1 = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\") + "ArchiveNSReport.rdlc";
                PR = new PasportReport(rep);
                PR.Ds = new List<DataSet>() { CreateBaseDS() };
                PR.Names = new List<string>() { "ArchiveNS" };
                PR.Load("ArchiveNS", true);
                PR.Show();
                PR.FormClosed += PR_FormClosed;
            }
            catch (Exception tex)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + tex.Message, "Печать Архивов", MsgType.Error);
            }
        }

        protected void PR_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            PR.FormClosed -= PR_FormClosed;
            PR.Dispose();
        }
    }
}
