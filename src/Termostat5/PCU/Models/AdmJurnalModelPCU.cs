/*
 * Loads the administrative event journal of one PCU device through its driver, filters it with a
 * tree of checkbox flags and exposes the result for display and printing. GetArhives or GetRange
 * looks up the driver for the point and attaches WorkProc_RunWorkerCompleted to the driver's
 * background worker when it is idle, then starts a read. On completion the handler detaches itself
 * and then either rebuilds Result through Selected or copies the range the driver found into Begin
 * and End. Every flag setter keeps the parent flags consistent and reruns Selected. Print turns
 * Result into a DataSet shaped by an xsd schema and shows it in a report window.
 */
using IxneTra.GUI.Forms;
using IxneTra.GUI.UserControls.Element;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Interfaces;
using Unversal.Interfaces;
using Unversal.SectionSettings;
using UEventPools;
using Termostat.Reports;
using Termostat.Drivers.PCU.Drivers;
using AppContext = Termostat.units.AppContext;

namespace Termostat5.PCU.Models
{
    public class AdmJurnalModelPCU : BaseModel
    {
        /// <summary>
        /// Report window from the latest Print; PR_FormClosed unhooks and disposes it when the user
        /// closes it.
        /// </summary>
        protected PasportReport PR;
        /// <summary>
        /// Maps a flag index to the event codes that Selected accepts while that flag is on: key 1
        /// goes with Flag1, and keys 4 to 10 go with Flags[4] to Flags[10].
        /// </summary>
        protected Dictionary<int, List<int>> code;

        /// <summary>
        /// Indices 0 to 10 back Flag0 to Flag10. Flags[0] is kept as the AND of Flags[1..3],
        /// Flags[2] as the AND of Flags[4..8] and Flags[3] as the AND of Flags[9..10].
        /// </summary>
        protected bool[] Flags;
        protected DateTime _Begin;
        protected DateTime _End;

        /// <summary>
        /// Null until GetArhives or GetRange runs; Selected and the completion handler read it.
        /// </summary>
        protected DriverPCU driver;
        protected int comand=0;
        protected bool _LoadArhiveNow;
        protected bool _Isblocked;
        protected bool _IsRangeUse;
        protected ObservableCollection<AdmEventsRecord> _Result;
        /// <summary>
        /// Index into the connection's DevDrivers list, used by getDriver.
        /// </summary>
        public int point;

        public AdmJurnalModelPCU(int __point)
        {
            point = __point;
            _Isblocked = true;
            IsRangeUse = false;
            _Result = new ObservableCollection<AdmEventsRecord>();           
            // Subtracting the seconds moves Begin to the start of the current minute, for example
            // 10:15:42 becomes 10:15:00; milliseconds are not removed.
            _Begin = DateTime.Now; _Begin = _Begin.AddSeconds(-1 * _Begin.Second);
            // End becomes the last second of the same minute, so 10:15:42 gives 10:15:59 and the
            // default range covers one minute.
            _End = DateTime.Now; _End = _End.AddSeconds(-1 * _End.Second);_End = _End.AddSeconds(59);

            // OnReconect is empty here; a derived class can override it to react to the pool's
            // ReConnect event.
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.ReConnect.ToString(), OnReconect);
            _LoadArhiveNow = false;
            Flags = new bool[17];
            // All flags start true, so Flag0 is true and Selected passes the driver's buffer
            // through without filtering.
            for (int n=0;n<12;n++)
            {
                Flags[n] = true;
            }

            code = new Dictionary<int, List<int>>();
            code.Add(1, new List<int> { 4,5, 6, 7, 8, 9,100,300 });
            code.Add(4,new List<int> {26,27,28,29,30 });
            code.Add(5,new List<int> {31,32,33,34,35 });
            code.Add(6,new List<int> {36,37,38,39,40});
            code.Add(7,new List<int> {41,42,43,44,45 });
            code.Add(8,new List<int> {46,47,48,49,50});
            code.Add(9, new List<int> { 10, 11, 12, 13, 14, 15, 16, 17 });
            code.Add(10, new List<int> { 18, 19, 20, 21, 22, 23, 24, 25 });

            // Both names are resolved against the Reports folder under the application base, in
            // Print and in CreateBaseDS.
            reportName = "AdmJurnalReport.rdlc";
            reportxsdName = "AdmJurnalDataSet1.xsd";
        }

        public string reportName { get; set; }
        public string reportxsdName { get; set; }

        public virtual void Print()
        {
            try
            {
                Report_info ri = new Report_info();
                ri.ReportParams = new UniversalSettings();

                // The report header takes the times of the first and last records, in collection
                // order; if Result is empty it falls back to the Begin and End filter values.
                DateTime begin = Begin;
                AdmEventsRecord first = Result.FirstOrDefault();
                if (first != null) begin = first.DateAndTime;
                DateTime end = End;
                AdmEventsRecord last = Result.LastOrDefault();
                if (last != null) end = last.DateAndTime;

                ri.ReportParams.Setbykey("Jurnal", "Begin1", begin.ToString("dd.MM.yyyy HH:mm"));
                ri.ReportParams.Setbykey("Jurnal", "End1", end.ToString("dd.MM.yyyy HH:mm"));
                // APPBASE is the application base directory of the current AppDomain, so the
                // report files are expected under its Reports subfolder.
                string reportDir = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");
                ri.filename1 = reportDir + reportName;

                PR = new PasportReport(ri);

                List<DataSet> Ds = new List<DataSet>();
                // The report gets exactly one data set and the single name "AdmJurnal" to go with
                // it.
                Ds.Add(CreateBaseDS());

                PR.Ds = Ds;

                List<string> names = new List<string>();
                names.Add("AdmJurnal");

                PR.Names = names;
                PR.Load("Jurnal", true);
                PR.Show();

                // The handler is attached after Show; PR_FormClosed later detaches it and disposes
                // the window.
                PR.FormClosed += new FormClosedEventHandler(PR_FormClosed);

            }
            catch (Exception ed)
            {
                // Any failure, such as a missing rdlc or xsd file, is reported as an error message
                // and no report is left open by this method.
                AppContext.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + ed.Message, "Печать Архивов", MsgType.Error);
            }
        }

        protected virtual DataSet CreateBaseDS()
        {
            DataSet ds = new DataSet();
            ds.DataSetName = "AdmJurnal";
            string reportDir = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");
            // Reading the schema fills in the set's schema, and the Clear below then drops the
            // tables it defined so the typed table added next is the only one.
            ds.ReadXmlSchema(reportDir + reportxsdName);
            ds.Tables.Clear();

            AdmJurnalDataSet1.AdmJurnalDataTable dt = new AdmJurnalDataSet1.AdmJurnalDataTable();
            // One-based row counter, so the first record in Result gets row number 1.
            int N = 1;
            foreach (AdmEventsRecord a in Result)
            {
                // Seconds are kept in the row's time text, unlike the minute precision of the
                // header dates.
                dt.AddAdmJurnalRow(a.DateAndTime.ToString("dd.MM.yyyy HH:mm:ss"), a.ChStrShort, a.Text, a.OldValueShort, a.NewValueShort, N);
                N++;
            }
            ds.Tables.Add(dt);
            return ds;
        }

        protected virtual void PR_FormClosed(object sender, FormClosedEventArgs e)
        {
            ((PasportReport)sender).FormClosed -= new FormClosedEventHandler(PR_FormClosed);
            ((PasportReport)sender).Dispose();
        }
        #region Flags
        /// <summary>
        /// True only if Flags[1], Flags[2] and Flags[3] are all set; the result becomes Flag0.
        /// </summary>
        private bool Culc0()
        {
            bool res = true;
            for (int i = 1; i < 4; i++)
            {
                res &= Flags[i];
            }
            return res;
        }

        /// <summary>
        /// AND of Flags[4] to Flags[8], the children of Flag2.
        /// </summary>
        private bool Culc2()
        {
            bool res = true;
            for (int i = 0; i < 5; i++)
            {
                res &= Flags[i + 4];
            }
            return res;
        }

        /// <summary>
        /// AND of Flags[9] and Flags[10], the children of Flag3.
        /// </summary>
        private bool Culc3()
        {
            bool res = true;
            for (int i = 0; i < 2; i++)
            {
                res &= Flags[i + 9];
            }
            return res;
        }

        public bool Flag0
        {
            get { return Flags[0]; }
            // Calling the Flag1 to Flag3 setters pushes the value down to every leaf, and each of
            // those setters runs Selected, so one change to Flag0 filters four times. Flags[0] is
            // assigned last, so it ends equal to value.
            set
            {
                Flag1 = value;
                Flag2 = value;
                Flag3 = value;
                Flags[0] = value;
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag3);
                Selected();
            }
        }

        public bool Flag1
        {
            get { return Flags[1]; }
            set
            {
                // Flag1 has no children. Flags[0] is recomputed from it, and notifications go out
                // for every flag.
                Flags[1] = value;
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag4);
                OnPropertyChanged(() => Flag5);
                OnPropertyChanged(() => Flag6);
                OnPropertyChanged(() => Flag7);
                OnPropertyChanged(() => Flag8);
                OnPropertyChanged(() => Flag9);
                OnPropertyChanged(() => Flag10);
                Selected();
            }
        }

        public bool Flag2
        {
            get { return Flags[2]; }
            set
            {                
                // Sets the children Flags[4..8] before the parent, then recomputes Flags[0]. For
                // example, false here clears Flags[2] and Flags[4..8] and makes Flag0 false.
                for (int i = 4; i < 9; i++) Flags[i] = value;                              
                Flags[2] = value;
                Flags[0] = Culc0();
               
                
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag4);
                OnPropertyChanged(() => Flag5);
                OnPropertyChanged(() => Flag6);
                OnPropertyChanged(() => Flag7);
                OnPropertyChanged(() => Flag8);
                Selected();
            }
        }

        public bool Flag3
        {
            get { return Flags[3]; }
            set
            {
                Flags[3] = value;
                for (int i = 9; i < 11;i++) Flags[i] = value;
                Flags[0] = Culc0();
               
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag9);
                OnPropertyChanged(() => Flag10);
                Selected();
            }
        }

        public bool Flag4
        {
            get { return Flags[4]; }
            set
            {

                // Flags[2] must be recomputed before Flags[0] because Culc0 reads Flags[2].
                // Example: clearing Flag4 makes Flags[2] false, and through it Flags[0] false.
                Flags[4] = value;               
                Flags[2] = Culc2();
                Flags[0] = Culc0();
             
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag4);
               
                Selected();
            }
        }

        public bool Flag5
        {
            get { return Flags[5]; }
            set
            {

                // Same order as Flag4: first the group parent Flags[2], then the root Flags[0].
                Flags[5] = value;
                Flags[2] = Culc2();
                Flags[0] = Culc0();
              
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag5);
               
                Selected();
            }
        }

        public bool Flag6
        {
            get { return Flags[6]; }
            set
            {

                // Same order as Flag4: first the group parent Flags[2], then the root Flags[0].
                Flags[6] = value;
                Flags[2] = Culc2();
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag6);
              
                Selected();
            }
        }

        public bool Flag7
        {
            get { return Flags[7]; }
            set
            {

                // Same order as Flag4: first the group parent Flags[2], then the root Flags[0].
                Flags[7] = value;
                Flags[2] = Culc2();
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag7);
               
                Selected();
            }
        }

        public bool Flag8
        {
            get { return Flags[8]; }
            set
            {

                // Same order as Flag4: first the group parent Flags[2], then the root Flags[0].
                Flags[8] = value;
                Flags[2] = Culc2();
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);                
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag8);
                
                Selected();
            }
        }

        public bool Flag9
        {
            get { return Flags[9]; }
            set
            {

                // Flags[3] is recomputed from Flags[9] and Flags[10] before Flags[0], because
                // Culc0 reads Flags[3].
                Flags[9] = value;
                Flags[3] = Culc3();
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag9);
               
                Selected();
            }
        }

        public bool Flag10
        {
            get { return Flags[10]; }
            set
            {
                // Same order as Flag9: first Flags[3], then Flags[0].
                Flags[10] = value;
                Flags[3] = Culc3();
                Flags[0] = Culc0();

                OnPropertyChanged(() => Flag0);                
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag10);
                
                Selected();
            }
        }
        #endregion


        #region Фильтры дат
        /// <summary>
        /// The setter stores the value as given; the callers truncate it to the minute.
        /// </summary>
        public DateTime Begin
        {
            get
            {
                return _Begin;
            }
            set
            {
                _Begin = value;
                OnPropertyChanged(() => Begin);
            }
        }

       
        public DateTime End
        {
            get
            {
                return _End;
            }
            set
            {
                _End = value;
                OnPropertyChanged(() => End);
            }
        }
        #endregion
        #region LoadArhiveComman


        protected virtual void OnReconect(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changing this fires onNSArchLoading with the inverted value, so true while loading sends
        /// false, and then raises the change notification.
        /// </summary>
        public bool LoadArhiveNow
        {
            get
            {
                return _LoadArhiveNow;
            }
            set
            {
                _LoadArhiveNow = value;
                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onNSArchLoading.ToString(), new ElementEventArgs(!_LoadArhiveNow));
                OnPropertyChanged(() => LoadArhiveNow);
            }
        }


        #endregion
        
        /// <summary>
        /// Runs on completion of the driver's worker. Every handled branch removes the handler, so
        /// repeated calls to GetArhives or GetRange do not stack subscriptions. A result type that
        /// no case matches leaves the handler attached and LoadArhiveNow unchanged.
        /// </summary>
        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null argument returns before any state is touched, and the handler stays
                // subscribed.
                if (e == null) return;

                if (e.Error != null)
                {
                    AppContext.Instance.ErrorReportMSG(e.Error.Message, "", MsgType.Error);
                    // On a worker error the loading flag is cleared and the handler is detached.
                    LoadArhiveNow = false; driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                }
                else if (e.Cancelled)
                {
                    AppContext.Instance.ErrorReportMSG("Чтение прервано", "", MsgType.Error);
                    LoadArhiveNow = false; driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                }
                else
                {
                    // The worker's Result tells which driver operation finished; a
                    // non-WorkProc_Type result throws here and goes to the catch below.
                    switch ((WorkProc_Type)e.Result)
                    {
                        // Every journal read, from the device or from a file, with or without
                        // borders, ends by rebuilding Result from the driver's buffer.
                        case WorkProc_Type.ReadJASArhivFromDev: case WorkProc_Type.DevReadJAS: case WorkProc_Type.DevReadWithBorderJAS:
                            case WorkProc_Type.FileReadJAS: case WorkProc_Type.FileReadWithBorderJAS:
                            driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                            // A read with errors still goes on to Selected, so a partial buffer is
                            // shown after the warning.
                            if (driver.work_haserro) AppContext.Instance.ErrorReportMSG("В процессе чтения возникли ошибки.\nВозможно, данные будут не полные.", "", MsgType.Error); 
                            Selected();
                            break;

                        case WorkProc_Type.ReadJASDevRange: 
                            driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                            if (driver.work_haserro) {
                                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                                       new ElementEventArgs("В процессе чтения возникли ошибки. Установленная дата может не быть не корректной...")); 
                                // The assignment through Begin stores into _Begin first, so the
                                // second statement can truncate the new value. Each step raises a
                                // change notification.
                                Begin = DateTime.Now; Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                                // On a failed range read the filter falls back to the current
                                // minute, the same default as the constructor.
                                End = DateTime.Now; End = _End.AddSeconds(-1 * _End.Second); End = _End.AddSeconds(59);
                            }
                            else
                            {
                                // Copies the range the device reported and snaps it to whole
                                // minutes. For example, a start of 08:03:27 becomes 08:03:00 and a
                                // stop of 17:40:05 becomes 17:40:59.
                                Begin = driver.StartJAS; Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                                End = driver.StopJAS; End = _End.AddSeconds(-1 * _End.Second); End = _End.AddSeconds(59);
                                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                                       new ElementEventArgs("Диапазон определен..."));
                            }
                            break;
                        case WorkProc_Type.ReadJASFileRange: 
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                if (driver.work_haserro) {
                                    AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                                        new ElementEventArgs("В процессе чтения возникли ошибки. Установленная дата может не быть не корректной..."));
                                    // The file range read falls back to the current minute on
                                    // errors, the same as the device range read.
                                    Begin = DateTime.Now; Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                                    End = DateTime.Now; End = _End.AddSeconds(-1 * _End.Second); End = _End.AddSeconds(59);
                                }
                                else
                                {
                                    // Snaps the range read from the file to whole minutes, the
                                    // same way as the device branch.
                                    Begin = driver.StartJAS; Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                                    End = driver.StopJAS; End = _End.AddSeconds(-1 * _End.Second); End = _End.AddSeconds(59);
                                    AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                                        new ElementEventArgs("Диапазон определен..."));
                                }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppContext.Instance.ErrorReportMSG(ex.Message, "", MsgType.Error);
                // The null check on driver avoids a second exception while the handler tries to
                // detach itself.
                LoadArhiveNow = false; if (driver != null) driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            }
        }
        #region NS_specific
        /// <summary>
        /// The setter only stores the value and raises a change notification; none of the shown
        /// methods read it.
        /// </summary>
        public bool Isblocked
        {
            get { return _Isblocked; }
            set { 
                _Isblocked = value;
                OnPropertyChanged(() => Isblocked);
            }
        }
        
        /// <summary>
        /// GetArhives copies this into the driver's IsRangeUseJAS and, when it is true, also sends
        /// Begin and End.
        /// </summary>
        public bool IsRangeUse
        {
            get { return _IsRangeUse; }
            set
            {
                _IsRangeUse = value;
                OnPropertyChanged(() => IsRangeUse);
            }
        }
        #endregion

       
        public ObservableCollection<AdmEventsRecord> Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                OnPropertyChanged(() => Result);
            }
        }
        /// <summary>
        /// Clears the bound collection at once, then replaces Result with a new filtered
        /// collection. The loading flag is always reset and a status message is always posted, even
        /// if filtering throws.
        /// </summary>
        protected virtual void Selected()
        {
            _Result.Clear();           
            try
            {
                List<AdmEventsRecord> src = driver.AdmEventsArhivBuffer;
                // With Flag0 true, every record in the buffer is shown unfiltered.
                if (!Flag0)
                {
                    // Keeps channel 200 records, and records with a channel below 200 only while
                    // Flag1 is on; records with a channel above 200 are dropped.
                    src = src.Where(it =>  it.Ch < 200 && Flag1 ||  it.Ch == 200).ToList();
                    List<int> content = new List<int>();
                    // Builds the union of allowed codes from every enabled flag from 4 to 10, plus
                    // the codes of key 1 when Flag1 is on.
                    for (int n = 4; n < 11 ; n++)
                    {
                        if (Flags[n]) content.AddRange(code[n]);
                    }
                    if (Flag1) content.AddRange(code[1]);
                    // Example: with only Flag4 on, content is 26 to 30, so only channel 200
                    // records with those codes remain. With Flag1 also on, records below channel
                    // 200 pass if their code is in content, which then includes code[1].
                    src = src.Where(it => it.Ch == 200 && content.Contains((int)it.Code) || it.Ch < 200 && Flag1 && content.Contains((int)it.Code)).ToList();
                }
                // Assigning Result raises the change notification, so bindings switch to the new
                // collection.
                Result = BConverter.ToObservableCollection(src);
                
            }
            catch { }
            LoadArhiveNow = false;
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
           new ElementEventArgs("Обработка журнала административных событий завершена"));
        }

        private BaseDriver getDriver(int _point)
        {
            // The connection comes from the global property "iConnection". The method returns the
            // driver at the given index, or null if that slot is empty.
            IConnection connection = (IConnection)AppContext.Instance.GlobalProperty.GetValuebykey("iConnection");
            if (connection.DevDrivers[_point] != null) return (BaseDriver)connection.DevDrivers[_point];
            return null;
        }

        public virtual void GetArhives()
        {
            // Throws if the slot holds a driver that is not a DriverPCU.
            driver = (DriverPCU)getDriver(point); comand = 0;
            // Hooks the completion handler and marks loading only when the worker is idle; the
            // read below is requested even if the worker is busy.
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkProc_RunWorkerCompleted);
                LoadArhiveNow = true;
            }
            // Tells the driver whether to read the whole journal or only the Begin to End range.
            driver.IsRangeUseJAS = IsRangeUse;
            if (IsRangeUse)
            {
                // The range sent to the driver covers whole minutes: from second 0 of Begin's
                // minute to second 59 of End's minute.
                driver.StartJAS = Begin; driver.StopJAS = End;
                driver.StartJAS = driver.StartJAS.AddSeconds(-1 * driver.StartJAS.Second);
                driver.StopJAS = driver.StopJAS.AddSeconds(-1 * driver.StopJAS.Second);
                driver.StopJAS = driver.StopJAS.AddSeconds(59);
            }
                driver.GetJASArchiv();
        }

        public virtual void GetRange()
        {
            // Unlike GetArhives, this does not set LoadArhiveNow. Its completion fills Begin and
            // End from the range the driver detected.
            driver = (DriverPCU)getDriver(point);
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkProc_RunWorkerCompleted);
            }
             driver.GetJASArchivRange();
        }
    }
}
