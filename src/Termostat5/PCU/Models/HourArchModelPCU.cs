/*
 * Holds the state behind an hourly archive view for one metering point: a requested time range,
 * the records read from the device or a file, five chart series and the flags that lock the UI
 * during a read. GetArhives and GetRange look up the point's driver in the shared connection,
 * attach WorkProc_RunWorkerCompleted to the driver's background worker and start the driver's
 * work. In the cases it handles, the handler detaches itself and then either loads the driver's
 * hour buffer into Result and the charts through Selected, or copies the detected range into Begin
 * and End. LoadArhiveNow and Isblocked are set when a read starts and reset when it ends, and
 * every change of LoadArhiveNow is announced on the application event pool. Print turns Result
 * into a report data set with one numbered row per record, in collection order.
 */
namespace Termostat5.PCU.Models
{
    using Microsoft.Research.DynamicDataDisplay.DataSources;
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
    using Termostat.Common.DATA.PCU.NS;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers;
    using Termostat.Drivers.PCU.Drivers;
    using Termostat.Interfaces;
    using Termostat.Unit;
    using Termostat.Win;
    using Unversal;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Базовая модель архива часов
    /// </summary>
    public class HourArchModelPCU : BaseModel
    {
        /// <summary>
        /// Backing fields of Begin and End. They are kept as a whole-minute span: Begin at second 0
        /// and End at second 59 of its minute.
        /// </summary>
        protected DateTime _Begin, _End;

        #region Props

        /// <summary>
        /// Драйвер
        /// </summary>
        protected BaseDriver driver;

        /// <summary>
        /// Код комады для запуска
        /// </summary>
        protected int comand;

        /// <summary>
        /// True while an archive read started by GetArhives is running. It is reset by Selected or
        /// by the error paths of the completion handler.
        /// </summary>
        protected bool _LoadArhiveNow;

        /// <summary>
        /// Точка учета
        /// </summary>
        public int point;

        /// <summary>
        /// Форма отчета
        /// </summary>
        protected PasportReport PR;
        #endregion Props

        /// <summary>
        /// __point is stored in point and later used as the index into the connection's DevDrivers
        /// when the driver is looked up.
        /// </summary>
        public HourArchModelPCU(int __point)
        {
            point = __point;
            // Isblocked starts as true, which is the same state the model returns to after every
            // finished or failed read.
            _Isblocked = true;
            this.IsRangeUse = false;

            TranslatorSUMPCU = new SumNsTranslatorPCU();

            // Replaces the collection created by the field initializer, so Result is never null
            // right after construction.
            _Result = new ObservableCollection<PCUArchive>();
            _Begin = DateTime.Now;
            // Truncates to the start of the current minute. Only the seconds are removed, so
            // milliseconds stay: for example, 14:25:37.412 becomes 14:25:00.412.
            _Begin = _Begin.AddSeconds(-1 * _Begin.Second);
            _End = DateTime.Now;
            _End = _End.AddSeconds(-1 * _End.Second);
            // End gets the same minute, pushed to second 59. For example, 14:25:37 becomes
            // 14:25:59, so the default range covers the current minute.
            _End = _End.AddSeconds(59);

            // Subscribes OnReconect to the application-wide ReConnect event through the event
            // pool, keyed by the enum name as a string.
            Singleton<AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.ReConnect.ToString(), OnReconect);
            _LoadArhiveNow = false;

            #region Graph
            // Pens and descriptions are built before the series, so the chart metadata exists as
            // soon as the model does.
            SetPens();
            SetDescriptions();

            // Creates five empty series, one for each of the record values P1 to P5. Clear and
            // SetGraphValue assume all five are non-null.
            Value1 = new ObservableDataSource<GraphPoint>();
            Value2 = new ObservableDataSource<GraphPoint>();
            Value3 = new ObservableDataSource<GraphPoint>();
            Value4 = new ObservableDataSource<GraphPoint>();
            Value5 = new ObservableDataSource<GraphPoint>();

            // All five series start as selected.
            P1 = true;
            P2 = true;
            P3 = true;
            P4 = true;
            P5 = true;
            #endregion Graph
        }

        /// <summary>
        /// Дата с
        /// </summary>
        public DateTime Begin
        {
            get
            {
                return _Begin;
            }
            set
            {
                this._Begin = value;
                // Raises a change notification on every assignment, even when the value is the
                // same. The completion handler relies on this when it assigns Begin several times
                // in a row.
                this.OnPropertyChanged(() => this.Begin);
            }
        }

        /// <summary>
        /// По
        /// </summary>
        public DateTime End
        {
            get
            {
                return _End;
            }
            set
            {
                this._End = value;
                // Like Begin, every set raises a notification. Normalising to second 59 is done by
                // the callers, not here.
                this.OnPropertyChanged(() => this.End);
            }
        }

        #region Event
        /// <summary>
        /// Событие по переподключению
        /// </summary>
        protected void OnReconect(object sender, EventArgs e)
        {
        }
        #endregion Event

        #region LoadArchv
        public bool LoadArhiveNow
        {
            get
            {
                return _LoadArhiveNow;
            }
            set
            {
                this._LoadArhiveNow = value;
                // Publishes the inverted flag on the onNSArchLoading event. Listeners receive true
                // when loading has stopped and false when it has started. The event fires on every
                // set, including repeated false values.
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onNSArchLoading.ToString(), new UEventPools.ElementEventArgs(!_LoadArhiveNow));
                this.OnPropertyChanged(() => this.LoadArhiveNow);
            }
        }

        /// <summary>
        /// получение драйвера
        /// </summary>
        private BaseDriver getDriver(int _point)
        {
            // Reads the shared connection from the global property store under the key
            // "iConnection". The cast assumes that value implements IConnection.
            IConnection connection = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            // Returns null when no driver is registered for the point. Callers other than the
            // catch block in the completion handler use the result without checking it.
            if (connection.DevDrivers[_point] != null)
            {
                return (BaseDriver)connection.DevDrivers[_point];
            }
            return null;
        }

        /// <summary>
        /// Воркер обработчик после чтения
        /// </summary>
        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Looks the driver up again rather than trusting the field, so the handler works
                // with whatever driver is currently registered for the point.
                driver = getDriver(point);
                // A null argument returns without detaching the handler and without changing any
                // flags.
                if (e == null)
                    return;

                if (e.Error != null)
                {
                    Singleton<AppContext>.Instance.ErrorReportMSG(e.Error.Message, "", Termostat.Common.Interfaces.MsgType.Error);
                    LoadArhiveNow = false;
                    Isblocked = true;
                    // Detaching is needed because GetArhives and GetRange attach the handler again
                    // on each call. If it stayed attached, later runs of the same worker would
                    // invoke it more than once.
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    return;
                }

                if (e.Cancelled == true)
                {
                    Singleton<AppContext>.Instance.ErrorReportMSG("Чтение прервано", "", Termostat.Common.Interfaces.MsgType.Error);
                    LoadArhiveNow = false;
                    Isblocked = true;
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    return;
                }

                // The worker's Result carries the kind of job that finished. Kinds not listed here
                // leave the handler attached and the flags unchanged.
                switch ((WorkProc_Type)e.Result)
                {
                    case WorkProc_Type.ReadHourArhivFromDev:
                    case WorkProc_Type.DevReadWithBorderHour:
                    case WorkProc_Type.DevReadHour:
                    case WorkProc_Type.FileReadHour:
                    case WorkProc_Type.FileReadWithBorderHour:
                        driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                        // work_haserro marks errors inside the read. The user is warned, but
                        // Selected still runs, so partial data is shown instead of being
                        // discarded.
                        if (((DriverPCU)driver).work_haserro)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("В процессе чтения возникли ошибки.\nВозможно, данные будут не полные.", "", Termostat.Common.Interfaces.MsgType.Error);
                        }
                        Selected();
                        break;

                    case WorkProc_Type.ReadHourDevRange:
                    case WorkProc_Type.ReadHourFileRange:
                        driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                        // Range detection: on error, the range falls back to the current minute;
                        // otherwise the driver's detected bounds are used. Unlike the read cases,
                        // this branch does not call Selected and does not touch LoadArhiveNow or
                        // Isblocked.
                        if (((DriverPCU)driver).work_haserro)
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("В процессе чтения возникли ошибки. Установленная дата может не быть не корректной..."));
                            Begin = DateTime.Now;
                            // The setter has already stored the new value in _Begin, so this
                            // truncates the just-assigned time. Each of these assignments raises
                            // its own notification.
                            Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                            End = DateTime.Now;
                            End = _End.AddSeconds(-1 * _End.Second);
                            End = _End.AddSeconds(59);
                        }
                        else
                        {
                            // Driver bounds are widened to whole minutes. For example, StartHour
                            // 08:00:12 becomes 08:00:00, and StopHour 10:59:30 becomes 10:59:00
                            // and then 10:59:59.
                            Begin = driver.StartHour;
                            Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                            End = driver.StopHour;
                            End = _End.AddSeconds(-1 * _End.Second);
                            End = _End.AddSeconds(59);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Диапазон определен..."));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing driver or an unexpected Result type
                // in the cast, is reported, and the UI is returned to its idle state.
                Singleton<AppContext>.Instance.ErrorReportMSG(ex.Message, "", Termostat.Common.Interfaces.MsgType.Error);
                LoadArhiveNow = false;
                Isblocked = true;
                // The driver may be null here when the lookup itself failed, so detaching is
                // guarded.
                if (driver != null) driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            }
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

                DateTime begin = this.Begin;
                // The report header prefers the timestamps of the first and last records over the
                // requested range. With an empty Result it falls back to Begin and End.
                if (Result.FirstOrDefault() != null)
                {
                    begin = Result.FirstOrDefault().DateAndTime;
                }

                DateTime end = this.End;
                if (Result.LastOrDefault() != null)
                {
                    end = Result.LastOrDefault().DateAndTime;
                }
                //вывод в отчёт данных
                rep.ReportParams.Setbykey("Archive", "Begin1", begin.ToString("dd.MM.yyyy HH:mm"));
                // Both bounds are written as day.month.year hour:minute under the "Archive"
                // section of the report parameters.
                rep.ReportParams.Setbykey("Archive", "End1", end.ToString("dd.MM.yyyy HH:mm"));

                String rep_name = "ArchivePCUReport.rdlc";
                // The report definition is looked up in the Reports folder under the application
                // domain's base directory.
                String dir = Path.GetFullPath(System.Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");
                rep.filename1 = dir + rep_name;
                PR = new PasportReport(rep);
                // The data set and the name in Names are paired by list position. The name matches
                // the DataSetName that CreateBaseDS assigns.
                PR.Ds = new List<DataSet>() { CreateBaseDS() };
                PR.Names = new List<String>() { "ArchivePCUDataSet" };
                PR.Load("Archive", true);
                PR.Show();
                // The close handler is attached after Show. PR_FormClosed detaches it and disposes
                // the form, so each printed report releases its own window.
                PR.FormClosed += PR_FormClosed;
            }
            catch (Exception tex)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + tex.Message, "Печать Архивов", Termostat.Common.Interfaces.MsgType.Error);
            }
        }

        protected virtual DataSet CreateBaseDS()
        {
            DataSet ds = new DataSet();
            ds.DataSetName = "ArchivePCUDataSet";
            //загрузка схемы данных для набора
            String dir = Path.GetFullPath(System.Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");
            // The schema is loaded from the Reports folder next to the report file. The tables it
            // defines are then dropped and replaced by the typed archive table.
            ds.ReadXmlSchema(dir + "ArchivePCUDataSet" + ".xsd");
            ds.Tables.Clear();
            Termostat._710.Reports.ArchivePCUDataSet.ArchiveDataTable table = new Termostat._710.Reports.ArchivePCUDataSet.ArchiveDataTable();
            // Row numbers are 1-based and follow the order of Result. For example, three records
            // produce rows numbered 1, 2 and 3.
            int num = 1;
            foreach (PCUArchive Arhive in this.Result)
            {
                // The arguments are positional, so their order must match the AddArchiveRow
                // signature of the typed table, not the field names. The ns code is reduced to a
                // flag that is true for any non-zero value.
                table.AddArchiveRow(Arhive.DateAndTime,
                    Arhive.PMinStr1,
                    Arhive.PStr1,
                    Arhive.PMaxStr1,
                    Arhive.PStr2,
                    Arhive.PMinStr2,
                    Arhive.PMaxStr2,
                    Arhive.PMinStr3,
                    Arhive.PStr3,
                    Arhive.PMaxStr3,
                    Arhive.PMinStr4,
                    Arhive.PStr4,
                    Arhive.PMaxStr4,
                    Arhive.ns != 0,
                    num,
                    Arhive.PStr5,
                    Arhive.PMinStr5,
                    Arhive.PMaxStr5);

                num++;
            }
            // Only the single archive table is added, so the data set has exactly one table.
            ds.Tables.Add(table);
            return ds;
        }
        /// <summary>
        /// Очиска ресурсов формы
        /// </summary>
        protected void PR_FormClosed(Object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            ((PasportReport)sender).FormClosed -= PR_FormClosed;
            ((PasportReport)sender).Dispose();
        }

        #endregion LoadArchv

        #region _
        /// <summary>
        /// Состояние поля с кнопками
        /// </summary>
        protected bool _Isblocked;
        /// <summary>
        /// Состояние поля с кнопками
        /// </summary>
        public bool Isblocked
        {
            get
            {
                return _Isblocked;
            }
            set
            {
                this._Isblocked = value;
                this.OnPropertyChanged(() => this.Isblocked);
            }
        }
        #endregion _

        #region Range
        /// <summary>
        /// Поле использования диапазонов
        /// </summary>
        protected bool _IsRangeUse;
        /// <summary>
        /// Поле использования диапазонов
        /// </summary>
        public bool IsRangeUse
        {
            get
            {
                return _IsRangeUse;
            }
            set
            {
                this._IsRangeUse = value;
                this.OnPropertyChanged(() => this.IsRangeUse);
            }
        }
        #endregion Range

        /// <summary>
        /// Архив 
        /// </summary>
        protected ObservableCollection<PCUArchive> _Result = new ObservableCollection<PCUArchive>();
        /// <summary>
        /// Архив 
        /// </summary>
        public ObservableCollection<PCUArchive> Result
        {
            get { return _Result; }
            set
            {
                // Assigning a new collection also moves the selection to its first record. If the
                // collection is empty or null, the selection becomes null.
                _Result = value;

                if (this._Result != null)
                {
                    this.SelectedRecored = this._Result.FirstOrDefault();
                }
                else
                {
                    this.SelectedRecored = null;
                }

                this.OnPropertyChanged(() => this.Result);
            }
        }

        /// <summary>
        /// Первичная точка
        /// </summary>
        protected ObservableDataSource<GraphPoint> _Value1;
        /// <summary>
        /// Первичная точка
        /// </summary>
        public ObservableDataSource<GraphPoint> Value1
        {
            get
            {
                return _Value1;
            }
            set
            {
                _Value1 = value;
                this.OnPropertyChanged(() => this.Value1);
            }
        }

        /// <summary>
        /// Вторичная точка
        /// </summary>
        protected ObservableDataSource<GraphPoint> _Value2;
        /// <summary>
        /// Вторичная точка
        /// </summary>
        public ObservableDataSource<GraphPoint> Value2
        {
            get
            {
                return _Value2;
            }
            set
            {
                _Value2 = value;
                this.OnPropertyChanged(() => this.Value2);
            }
        }

        /// <summary>
        /// Третичная точка
        /// </summary>
        protected ObservableDataSource<GraphPoint> _Value3;
        /// <summary>
        /// Третичная точка
        /// </summary>
        public ObservableDataSource<GraphPoint> Value3
        {
            get
            {
                return _Value3;
            }
            set
            {
                _Value3 = value;
                this.OnPropertyChanged(() => this.Value3);
            }
        }

        /// <summary>
        /// Четвертичная точка
        /// </summary>
        protected ObservableDataSource<GraphPoint> _Value4;
        /// <summary>
        /// Четвертичная точка
        /// </summary>
        public ObservableDataSource<GraphPoint> Value4
        {
            get
            {
                return _Value4;
            }
            set
            {
                _Value4 = value;
                this.OnPropertyChanged(() => this.Value4);
            }
        }

        /// <summary>
        /// Пятая точка
        /// </summary>
        protected ObservableDataSource<GraphPoint> _Value5;
        /// <summary>
        /// Пятая точка
        /// </summary>
        public ObservableDataSource<GraphPoint> Value5
        {
            get
            {
                return _Value5;
            }
            set
            {
                _Value5 = value;
                this.OnPropertyChanged(() => this.Value5);
            }
        }

        /// <summary>
        /// Устанавливает значения
        /// </summary>
        protected virtual void SetGraphValue()
        {
            // Existing points are removed first, so the charts show only the current Result and
            // are not appended to old data.
            this.Clear();

            List<GraphPoint> _value1 = new List<GraphPoint>();
            List<GraphPoint> _value2 = new List<GraphPoint>();
            List<GraphPoint> _value3 = new List<GraphPoint>();
            List<GraphPoint> _value4 = new List<GraphPoint>();
            List<GraphPoint> _value5 = new List<GraphPoint>();

            // Each record yields one point per series, with its timestamp as X and P1 to P5 as Y.
            // This keeps all five series the same length, which Clear depends on.
            for (int i = 0; i < _Result.Count; i++)
            {
                _value1.Add(new GraphPoint(this._Result[i].DateAndTime, this._Result[i].P1));
                _value2.Add(new GraphPoint(this._Result[i].DateAndTime, this._Result[i].P2));
                _value3.Add(new GraphPoint(this._Result[i].DateAndTime, this._Result[i].P3));
                _value4.Add(new GraphPoint(this._Result[i].DateAndTime, this._Result[i].P4));
                _value5.Add(new GraphPoint(this._Result[i].DateAndTime, this._Result[i].P5));
            }

            // Each series receives its whole list in a single AppendMany call, not point by point.
            Value1.AppendMany(_value1);
            Value2.AppendMany(_value2);
            Value3.AppendMany(_value3);
            Value4.AppendMany(_value4);
            Value5.AppendMany(_value5);

        }

        #region Graf
        public ReadOnlyObservableCollection<System.Windows.Media.Pen> Pens { get; set; }

        public ReadOnlyObservableCollection<string> Descriptions { get; set; }

        private void SetPens()
        {
            // Five pens, each 3 units wide, built from ARGB hex strings. They are listed in the
            // same order as the five entries of Descriptions.
            System.Windows.Media.Pen[] pens = new System.Windows.Media.Pen[]
	        {
		        new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString("#FFF34336")),3d),
		        new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString("#FF367BF3")),3d),
		        new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString("#FFF3AE36")),3d),
		        new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString("#FF3BC141")),3d),
		        new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString("#FF593BC1")),3d)
	        };

            // Stored as a read-only observable collection, so consumers cannot add or remove pens.
            Pens = pens.ToRObservableCollection<System.Windows.Media.Pen>();
        }

        protected virtual void SetDescriptions()
        {
            // Labels the five series in order, matching the five pens.
            Descriptions = (new string[]
	        {
		        "P1",
		        "P2",
		        "P3",
		        "P4",
                "P5"
	        }).ToRObservableCollection<string>();
        }

        #endregion Graf

        #region P
        protected bool _IsH;
        public bool IsH
        {
            get { return _IsH; }
            set
            {
                _IsH = value;
                this.OnPropertyChanged(() => IsH);
            }
        }

        /// <summary>
        /// Р1 выбрано
        /// </summary>
        protected bool _P1;
        /// <summary>
        /// Р1 выбрано
        /// </summary>
        public bool P1
        {
            get { return _P1; }
            set
            {
                _P1 = value;
                this.OnPropertyChanged(() => P1);
            }
        }

        /// <summary>
        /// Р2 выбрано
        /// </summary>
        protected bool _P2;
        /// <summary>
        /// Р2 выбрано
        /// </summary>
        public bool P2
        {
            get { return _P2; }
            set
            {
                _P2 = value;
                this.OnPropertyChanged(() => P2);
            }
        }

        /// <summary>
        /// Р3 выбрано
        /// </summary>
        protected bool _P3;
        /// <summary>
        /// Р3 выбрано
        /// </summary>
        public bool P3
        {
            get { return _P3; }
            set
            {
                _P3 = value;
                this.OnPropertyChanged(() => P3);
            }
        }

        /// <summary>
        /// Р4 выбрано
        /// </summary>
        protected bool _P4;
        /// <summary>
        /// Р4 выбрано
        /// </summary>
        public bool P4
        {
            get { return _P4; }
            set
            {
                _P4 = value;
                this.OnPropertyChanged(() => P4);
            }
        }

        /// <summary>
        /// Р5 выбрано
        /// </summary>
        protected bool _P5;
        /// <summary>
        /// Р5 выбрано
        /// </summary>
        public bool P5
        {
            get { return _P5; }
            set
            {
                _P5 = value;
                this.OnPropertyChanged(() => P5);
            }
        }
        #endregion P

        #region Grph
        /// <summary>
        /// Чистит данные
        /// </summary>
        public void Clear()
        {
            // The count is taken once, before the loop, because the collections shrink on each
            // pass. RemoveAt(0) is applied to all five series, which assumes each holds at least
            // as many points as Value1.
            int count = Value1.Collection.Count;
            for (int i = 0; i < count; i++)
            {
                Value1.Collection.RemoveAt(0);
                Value2.Collection.RemoveAt(0);
                Value3.Collection.RemoveAt(0);
                Value4.Collection.RemoveAt(0);
                Value5.Collection.RemoveAt(0);
            }
            OnPropertyChanging(() => this.Value1);
            OnPropertyChanging(() => this.Value2);
            OnPropertyChanging(() => this.Value3);
            OnPropertyChanging(() => this.Value4);
            OnPropertyChanging(() => this.Value5);
        }
        #endregion Grph

        #region Map
        public object Mapper { get; set; }
        #endregion Map

        protected virtual void Selected()
        {
            // The old collection is emptied before it is replaced, so anything still bound to it
            // sees no stale records.
            this._Result.Clear();
            try
            {
                driver = getDriver(point);
                // The driver's hour buffer becomes the new Result through the setter. This also
                // selects its first record and raises the change notification.
                Result = ((DriverPCU)driver).HourArhivBufferPCU.ToObservableCollection<PCUArchive>();

                if (_Result != null)
                {
                    // The charts are rebuilt only when a collection was produced.
                    SetGraphValue();
                }
            }
            catch (Exception ex)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка обработки архива\n" + ex.Message, "", Termostat.Common.Interfaces.MsgType.Error);
            }
            // These resets sit outside the try block, so the buttons unlock and loading ends even
            // when processing the buffer failed.
            Isblocked = true;
            LoadArhiveNow = false;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Обработка архива завершена"));
        }

        /// <summary>
        /// Функция чтения архивов
        /// </summary>
        public virtual void GetArhives()
        {
            // The driver must exist for the point; its worker and hour-read settings are used
            // directly.
            driver = getDriver(point);
            comand = 0;
            // The handler is attached and loading is flagged only when the worker is idle. The
            // read is requested below in either case.
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                LoadArhiveNow = true;
            }
            // Buttons are locked for the duration of the read. The completion handler or Selected
            // sets Isblocked back to true.
            Isblocked = false;

            // When a range is used, the driver receives Begin and End widened to whole minutes,
            // for example 09:14:40 to 09:14:00 and 12:30:05 to 12:30:59. Otherwise only the flag
            // is passed.
            driver.IsRangeUseHour = IsRangeUse;
            if (IsRangeUse)
            {
                driver.StartHour = this.Begin;
                driver.StopHour = this.End;
                driver.StartHour = driver.StartHour.AddSeconds(-1 * driver.StartHour.Second);
                driver.StopHour = driver.StopHour.AddSeconds(-1 * driver.StopHour.Second);
                driver.StopHour = driver.StopHour.AddSeconds(59);
            }
            // Starts the hour archive read. Its result arrives later in
            // WorkProc_RunWorkerCompleted.
            driver.GetHourArchiv();
        }

        #region NS
        /// <summary>
        /// Passed to the ns breakdown window together with the selected record's ns code.
        /// </summary>
        protected SumNsTranslatorPCU TranslatorSUMPCU;

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        protected PCUArchive _SelectedRecored;

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        public PCUArchive SelectedRecored
        {
            get
            {
                return _SelectedRecored;
            }
            set
            {
                _SelectedRecored = value;
                this.OnPropertyChanged(() => this.SelectedRecored);
            }
        }

        public void SelectedElementNS()
        {
            // Requires a selected record. It opens a modal window that breaks down that record's
            // ns code with the translator.
            new SumNSParsWindow(TranslatorSUMPCU, SelectedRecored.ns).ShowDialog();
        }
        #endregion NS

        /// <summary>
        /// Функция определения диапазона архива
        /// </summary>
        public virtual void GetRange()
        {
            driver = getDriver(point);
            // As in GetArhives, the handler is attached only to an idle worker. Range detection
            // does not change LoadArhiveNow or Isblocked.
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            }
            // Starts range detection. The handler copies the driver's detected StartHour and
            // StopHour into Begin and End when it finishes.
            driver.GetHourArchivRange();
        }
    }
}
