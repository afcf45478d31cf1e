/*
 * Backs a view of the device's administrative event journal: it starts an archive read on the
 * first device driver, filters the driver's record buffer into Result by a tree of checkbox flags,
 * and prints the filtered list as an RDLC report. GetArhives or GetRange attach
 * WorkProc_RunWorkerCompleted to the driver's background worker. That handler detaches itself,
 * then either refilters through Selected or copies the journal's date range into Begin and End.
 * Each flag setter keeps the parent flags consistent with their children and then calls Selected.
 * Selected and the handler share the driver field, so a read must have set it first.
 */
using System;
using System.Collections.Generic;
using ReportsFrame=IxneTra.GUI.Forms;
using ElementFrame = IxneTra.GUI.UserControls.Element;

using System.Windows;

using System.Collections.ObjectModel;
using System.Linq;
using Unversal.Interfaces;

using Termostat.units;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Interfaces;
using AppContext = Termostat.units.AppContext;


namespace Termostat.Models
{
    public class AdmJurnalBaseModel : BaseModel
    {

        /// <summary>
        /// The report form from the latest Print call; PR_FormClosed unhooks and disposes it when
        /// the user closes it.
        /// </summary>
        protected ReportsFrame.PasportReport PR;
        public string reportName { get; set; }
        public string reportxsdName { get; set; }

        /// <summary>
        /// Maps flag indices 4 to 15 to the event codes each one admits; Selected reads only these
        /// keys.
        /// </summary>
        protected Dictionary<int, List<int>> code;
        /// <summary>
        /// Seventeen filter flags: 0 selects channel-100 records, 4 to 15 select code groups, 2 and
        /// 3 are the ANDs of 8–11 and 12–15, 1 is the AND of 4–15, and 16 is Flags[0] AND Flags[1].
        /// </summary>
        protected bool[] Flags;
        /// <summary>
        /// Backing fields for Begin and End; they are kept at whole-minute bounds, from second 0 of
        /// Begin's minute to second 59 of End's minute.
        /// </summary>
        protected DateTime _Begin;
        protected DateTime _End;
        /// <summary>
        /// Assigned only by GetArhives and GetRange; Selected and the completion handler read it.
        /// </summary>
        protected DriverBase710 driver;
        protected int comand;
        protected bool _LoadArhiveNow;
        protected bool _Isblocked;
        protected bool _IsRangeUse;
        /// <summary>
        /// Replaced by a new collection on each Selected, so bindings must follow Result rather
        /// than hold this instance.
        /// </summary>
        protected ObservableCollection<AdmEventsRecord> _Result;

        /// <summary>
        /// Starts blocked, with range use off and every flag set, so the first Selected passes all
        /// records through.
        /// </summary>
        public AdmJurnalBaseModel()
            : base()
        {
            _Isblocked = true;
            IsRangeUse = false;
            _Result = new ObservableCollection<AdmEventsRecord>();
            _Begin = DateTime.Now;
            // Zeroes the seconds but keeps the fractional second: at 14:23:41.500, Begin becomes
            // 14:23:00.500.
            _Begin = _Begin.AddSeconds(-1 * _Begin.Second);
            _End = DateTime.Now;
            _End = _End.AddSeconds(-1 * _End.Second);
            // End covers the rest of the current minute, for example 14:23:59.500 for the time
            // above.
            _End = _End.AddSeconds(59);

            // Subscribes for the life of the model; no code here unsubscribes it.
            Singleton<AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.ReConnect.ToString(), OnReconect);
            _LoadArhiveNow = false;


            // All 17 flags start true, which matches the derived rules: every child is true, so 1,
            // 2, 3 and 16 are true.
            Flags = new bool[17];
            for (int i = 0; i < 17; i++)
            { 
                Flags[i] = true; 
            }
            // Builds the code groups by flag index; the loops have exclusive upper bounds, so key
            // 5 gets codes 17–37, key 7 gets 6, 9–11, 52–56 and 134–136, and key 14 gets 70–133.
            code = new Dictionary<int, List<int>>();
            List<int> codes;

            code.Add(4, new List<int>() { 0, 1, 2, 3, 4, 5, 7, 8, 12, 139, 140, 141, 142, 300 });
            codes = new List<int>();
            for (int i = 17; i < 38; i++)
            {
                codes.Add(i);
            }
            code.Add(5, codes);
            code.Add(6, new List<int>() { 39, 48, 49, 50, 51, 137, 138 });
            codes = new List<int>() { 6, 9, 10, 11 };
            for (int i = 52; i < 57; i++)
            {
                codes.Add(i);
            }
            for (int i = 134; i < 137; i++)
            {
                codes.Add(i);
            }
            code.Add(7, codes);
            code.Add(8, new List<int>() { 13, 40, 44 });
            code.Add(9, new List<int>() { 14, 41, 45 });
            code.Add(10, new List<int>() { 15, 42, 46 });
            code.Add(11, new List<int>() { 16, 43, 47 });
            code.Add(12, new List<int>() { 57, 58, 59, 60, 61 });
            code.Add(13, new List<int>() { 62, 63, 64 });
            codes = new List<int>();
            for (int i = 70; i < 134; i++)
            {
                codes.Add(i);
            }
            code.Add(14, codes);
            code.Add(15, new List<int>() { 65, 66, 67, 68, 69 });

            // Both files are resolved under the application's Reports folder, in Print and in
            // CreateBaseDS.
            reportName = "AdmJurnalReport.rdlc";
            reportxsdName = "AdmJurnalDataSet1.xsd";
        }

        /// <summary>
        /// Shows the current Result as a report window; any failure while building or loading it is
        /// reported as an error message, and no report is shown.
        /// </summary>
        public virtual void Print()
        {
            try
            {
                // Определение параметров формы
                ElementFrame.Report_info report_info = new ElementFrame.Report_info();
                report_info.ReportParams = new Unversal.SectionSettings.UniversalSettings();

                // The printed period is the date of the first and last record in Result, taken in
                // collection order; an empty Result falls back to the Begin and End bounds.
                DateTime begin = Begin;
                AdmEventsRecord first = this.Result.FirstOrDefault();
                if (first != null)
                {
                    begin = first.DateAndTime;
                }
                DateTime end = End;
                AdmEventsRecord last = this.Result.LastOrDefault();
                if (last != null)
                {
                    end = last.DateAndTime;
                }

                // Minute precision, for example "05.03.2021 14:23", whereas each row in
                // CreateBaseDS also carries seconds.
                report_info.ReportParams.Setbykey("Jurnal", "Begin1", begin.ToString("dd.MM.yyyy HH:mm"));
                report_info.ReportParams.Setbykey("Jurnal", "End1", end.ToString("dd.MM.yyyy HH:mm"));


                // APPBASE is the application base directory; GetFullPath normalises the joined
                // path before the report file name is appended.
                string appBase = System.IO.Path.GetFullPath(System.AppDomain.CurrentDomain.GetData("APPBASE") + @"\Reports\");
                report_info.filename1 = appBase + reportName;

                PR = new ReportsFrame.PasportReport(report_info);


                // Ds and Names are parallel one-element lists that pair the built dataset with the
                // name "AdmJurnal".
                PR.Ds = new List<System.Data.DataSet> { CreateBaseDS() };
                PR.Names = new List<string> { "AdmJurnal" };

                PR.Load("Jurnal", true);
                PR.Show();
                // The handler is attached after Show; PR_FormClosed removes it again, so each form
                // holds it once.
                PR.FormClosed += PR_FormClosed;
            }
            catch (Exception e)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + e.Message, "Печать Архивов", MsgType.Error);
            }
        }

        /// <summary>
        /// A missing or invalid schema file throws here, and Print catches it.
        /// </summary>
        protected virtual System.Data.DataSet CreateBaseDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "AdmJurnal";
            string appBase = System.IO.Path.GetFullPath(System.AppDomain.CurrentDomain.GetData("APPBASE") + @"\Reports\");
            ds.ReadXmlSchema(appBase + reportxsdName);
            // The tables read from the schema are dropped, so the row layout comes only from the
            // typed AdmJurnalDataTable added below.
            ds.Tables.Clear();
            Termostat.Reports.AdmJurnalDataSet1.AdmJurnalDataTable tableadm = new Reports.AdmJurnalDataSet1.AdmJurnalDataTable();
            // Row numbers are 1-based and follow Result order: three records get 1, 2 and 3.
            int i = 1;
            foreach (AdmEventsRecord it in Result)
            {
                tableadm.AddAdmJurnalRow(it.DateAndTime.ToString("dd.MM.yyyy HH:mm:ss"), it.ChStrShort, it.Text, it.OldValueShort, it.NewValueShort, i);
                i++;
            }
            ds.Tables.Add(tableadm);
            return ds;
        }
        /// <summary>
        /// Works on the sender rather than PR, so an older form still gets unhooked and disposed
        /// after PR has been replaced.
        /// </summary>
        protected virtual void PR_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            ((ReportsFrame.PasportReport)sender).FormClosed -= PR_FormClosed;
            ((ReportsFrame.PasportReport)sender).Dispose();
        }

        #region Flags
        /// <summary>
        /// Master switch: setting it copies the value to Flag0 and, through the Flag1 setter, to
        /// flags 1–15. That setter also recomputes Flag16 and runs Selected, so this setter raises
        /// only the remaining notices.
        /// </summary>
        public bool Flag16
        {
            get
            {
                return Flags[16];
            }
            set
            {
                Flags[16] = value;
                Flags[0] = value;
                Flag1 = value;
                OnPropertyChanged(() => Flag16);
                OnPropertyChanged(() => Flag0);
            }
        }
        /// <summary>
        /// Clearing Flag0 makes Flag16 false, because Flag16 is Flags[0] AND Flags[1]; setting it
        /// true restores Flag16 only if Flag1 is also true.
        /// </summary>
        public bool Flag0
        {
            get
            {
                return Flags[0];
            }
            set
            {
                Flags[0] = value;
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag0);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }

        /// <summary>
        /// Sets flags 1 to 15 together, including the sub-masters 2 and 3, then derives Flag16 from
        /// Flag0 and the new value.
        /// </summary>
        public bool Flag1
        {
            get
            {
                return Flags[1];
            }
            set
            {
                for (int i = 1; i < 16; i++)
                    Flags[i] = value;
                Flags[16] = Culc16();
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
                OnPropertyChanged(() => Flag11);
                OnPropertyChanged(() => Flag12);
                OnPropertyChanged(() => Flag13);
                OnPropertyChanged(() => Flag14);
                OnPropertyChanged(() => Flag15);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        /// <summary>
        /// Sets its children 8–11 as a block; Flag1 is then recomputed from 4–15, which now
        /// reflects the new children.
        /// </summary>
        public bool Flag2
        {
            get
            {
                return Flags[2];
            }
            set
            {
                Flags[2] = value;
                for (int i = 8; i < 12; i++)
                    Flags[i] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag8);
                OnPropertyChanged(() => Flag9);
                OnPropertyChanged(() => Flag10);
                OnPropertyChanged(() => Flag11);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        /// <summary>
        /// Same as Flag2 but for children 12–15.
        /// </summary>
        public bool Flag3
        {
            get
            {
                return Flags[3];
            }
            set
            {
                Flags[3] = value;
                for (int i = 12; i < 16; i++)
                    Flags[i] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag12);
                OnPropertyChanged(() => Flag13);
                OnPropertyChanged(() => Flag14);
                OnPropertyChanged(() => Flag15);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        /// <summary>
        /// A single code group (code[4]); only the derived flags 1 and 16 change with it. Flag5,
        /// Flag6 and Flag7 behave the same way.
        /// </summary>
        public bool Flag4
        {
            get
            {
                return Flags[4];
            }
            set
            {
                Flags[4] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag4);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag5
        {
            get
            {
                return Flags[5];
            }
            set
            {
                Flags[5] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag5);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag6
        {
            get
            {
                return Flags[6];
            }
            set
            {
                Flags[6] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag6);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag7
        {
            get
            {
                return Flags[7];
            }
            set
            {
                Flags[7] = value;
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag7);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        /// <summary>
        /// A child of Flag2; Flags 5 to 11 follow the same pattern with their own parent.
        /// </summary>
        public bool Flag8
        {
            get
            {
                return Flags[8];
            }
            set
            {
                Flags[8] = value;
                // The order is required: Flag1 must be updated before Culc16 reads it. For
                // example, clearing Flag8 when everything is true gives Flag2 false, Flag1 false
                // and Flag16 false.
                Flags[2] = Culc2();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag8);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag9
        {
            get
            {
                return Flags[9];
            }
            set
            {
                Flags[9] = value;
                Flags[2] = Culc2();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag9);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag10
        {
            get
            {
                return Flags[10];
            }
            set
            {
                Flags[10] = value;
                Flags[2] = Culc2();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag10);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag11
        {
            get
            {
                return Flags[11];
            }
            set
            {
                Flags[11] = value;
                Flags[2] = Culc2();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag11);
                OnPropertyChanged(() => Flag2);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag12
        {
            get
            {
                return Flags[12];
            }
            set
            {
                Flags[12] = value;
                Flags[3] = Culc3();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag12);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag13
        {
            get
            {
                return Flags[13];
            }
            set
            {
                Flags[13] = value;
                Flags[3] = Culc3();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag13);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag14
        {
            get
            {
                return Flags[14];
            }
            set
            {
                Flags[14] = value;
                Flags[3] = Culc3();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag14);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }
        public bool Flag15
        {
            get
            {
                return Flags[15];
            }
            set
            {
                Flags[15] = value;
                Flags[3] = Culc3();
                Flags[1] = Culc1();
                Flags[16] = Culc16();
                OnPropertyChanged(() => Flag15);
                OnPropertyChanged(() => Flag3);
                OnPropertyChanged(() => Flag1);
                OnPropertyChanged(() => Flag16);
                Selected();
            }
        }

        /// <summary>
        /// AND of flag 0 and flag 1, so Flag16 is true only when channel 100 and every code group
        /// are selected.
        /// </summary>
        protected bool Culc16()
        {
            return Flags[0] & Flags[1];
        }

        /// <summary>
        /// Covers 4–15 only; flags 2 and 3 are left out because they are themselves ANDs of subsets
        /// of that range.
        /// </summary>
        protected bool Culc1()
        {
            bool val = true;
            for (int i = 4; i < 16; i++)
                val &= Flags[i];
            return val;
        }
        /// <summary>
        /// Culc2 and Culc3 AND their four children; any false child makes the parent false.
        /// </summary>
        protected bool Culc2()
        {
            bool val = true;
            for (int i = 8; i < 12; i++)
                val &= Flags[i];
            return val;
        }
        protected bool Culc3()
        {
            bool val = true;
            for (int i = 12; i < 16; i++)
                val &= Flags[i];
            return val;
        }
        #endregion

        /// <summary>
        /// Setting Begin or End only stores the value and notifies; the minute rounding is done by
        /// the callers.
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

        /// <summary>
        /// Runs on every ReConnect event from the application event pool; it does nothing here and
        /// is virtual so a subclass can react.
        /// </summary>
        protected virtual void OnReconect(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The event carries the negated value, so listeners receive true when loading stops and
        /// false when it starts.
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
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onNSArchLoading.ToString(), new UEventPools.ElementEventArgs(!_LoadArhiveNow));
                OnPropertyChanged(() => LoadArhiveNow);
            }
        }

        /// <summary>
        /// Runs when the driver's worker finishes. Every path that reaches a result detaches this
        /// handler, so the next GetArhives or GetRange attaches it exactly once. Any exception,
        /// including a result that is not a WorkProc_Type, is swallowed.
        /// </summary>
        protected virtual void WorkProc_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Error and cancel both clear LoadArhiveNow and detach before returning, so a
                // failed read neither leaves the busy state on nor refilters.
                if (e == null) return;

                if (e.Error != null)
                {
                    Singleton<AppContext>.Instance.ErrorReportMSG(e.Error.Message, "", MsgType.Error);
                    LoadArhiveNow = false;
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    return;
                }
                if (e.Cancelled)
                {
                    Singleton<AppContext>.Instance.ErrorReportMSG("Чтение прервано", "", MsgType.Error);
                    LoadArhiveNow = false;
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    return;
                }


                // The worker's result is the command it ran, and that command picks the branch
                // below.
                WorkProc_Type saved_comand = (WorkProc_Type)e.Result;
                // Archive reads, with or without date borders, refilter the freshly loaded buffer
                // through Selected, which also clears LoadArhiveNow. A partial read is only
                // reported; the data is still shown.
                if (saved_comand == WorkProc_Type.FileReadJAS
                    || saved_comand == WorkProc_Type.DevReadJAS
                    || saved_comand == WorkProc_Type.ReadJASArhivFromDev
                    || saved_comand == WorkProc_Type.FileReadWithBorderJAS
                    || saved_comand == WorkProc_Type.DevReadWithBorderJAS)
                {
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    if (driver.work_haserro)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG("В процессе чтения возникли ошибки.\nВозможно, данные будут не полные.", "", MsgType.Error);
                    }
                    Selected();
                }
                else if (saved_comand == WorkProc_Type.ReadJASDevRange
                    || saved_comand == WorkProc_Type.ReadJASFileRange)
                {
                    // Range reads update Begin and End instead of records; LoadArhiveNow is not
                    // changed in this branch.
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    if (driver.work_haserro)
                    {
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("В процессе чтения возникли ошибки. Установленная дата может не быть не корректной..."));
                        // On a read error the range falls back to the current minute, as in the
                        // constructor: seconds zeroed on Begin, and End moved to second 59.
                        Begin = DateTime.Now;
                        Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                        End = DateTime.Now;
                        End = _End.AddSeconds(-1 * _End.Second);
                        End = _End.AddSeconds(59);
                    }
                    else
                    {
                        // The driver's bounds are widened to whole minutes, for example a start at
                        // 10:05:17 becoming 10:05:00 and a stop at 18:40:03 becoming 18:40:59.
                        this.Begin = driver.StartJAS;
                        Begin = _Begin.AddSeconds(-1 * _Begin.Second);
                        End = driver.StopJAS;
                        End = _End.AddSeconds(-1 * _End.Second);
                        End = _End.AddSeconds(59);
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Диапазон определен..."));
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Starts true in the constructor; this class never reads it or changes it.
        /// </summary>
        public bool Isblocked
        {
            get
            {
                return _Isblocked;
            }
            set
            {
                _Isblocked = value;
                OnPropertyChanged(() => Isblocked);
            }
        }

        public bool IsRangeUse
        {
            get
            {
                return _IsRangeUse;
            }
            set
            {
                _IsRangeUse = value;
                OnPropertyChanged(() => IsRangeUse);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged, which is how Selected's new collection reaches the
        /// view.
        /// </summary>
        public ObservableCollection<AdmEventsRecord> Result
        {
            get
            {
                return _Result;
            }
            set
            {
                _Result = value;
                OnPropertyChanged(() => Result);
            }
        }

        /// <summary>
        /// Rebuilds Result from the driver's archive buffer using the flags, then clears
        /// LoadArhiveNow and posts a status message. These last two steps run even when filtering
        /// throws and the exception is swallowed, which leaves Result as the cleared collection.
        /// </summary>
        protected virtual void Selected()
        {
            // Clears the collection currently bound before the replacement is assigned below.
            _Result.Clear();
            try
            {
                List<AdmEventsRecord> records = driver.AdmEventsArhivBuffer;

                // With Flag16 set, the whole buffer is passed through unfiltered, including
                // channels below 100.
                if (!Flag16)
                {

                    // True if at least one code group from 4 to 15 is selected.
                    bool anyGroup = false;
                    for (int i = 4; i < 16; i++)
                    {
                        anyGroup = anyGroup | Flags[i];
                    }

                    if (anyGroup)
                    {
                        // A first pass that drops channels below 100 and, when Flag0 is off,
                        // channel 100 as well.
                        if (Flag0) records = records.Where(it => it.Ch == 100 || it.Ch > 100).ToList();
                        else records = records.Where(it => it.Ch > 100).ToList();

                        // Joins the codes of every selected group; a code listed under two groups
                        // appears twice, which does not change Contains.
                        List<int> content = new List<int>();
                        for (int i = 4; i < 16; i++)
                        {
                            if (Flags[i]) content.AddRange(code[i]);
                        }

                        // Channel-100 records are kept whatever their code, while channels above
                        // 100 must match a selected code. For example, with Flag0 on and only
                        // Flags[8] on, content is {13, 40, 44}: Ch 100 with code 5 is kept, Ch 101
                        // with code 40 is kept, and Ch 101 with code 5 is dropped.
                        if (Flag0) records = records.Where(it => it.Ch == 100 || (it.Ch > 100 && content.Contains(it.Code))).ToList();
                        else records = records.Where(it => it.Ch > 100 && content.Contains(it.Code)).ToList();
                    }
                    else
                    {
                        // With no group selected, only channel-100 records remain, and only if
                        // Flag0 is on; otherwise the result is empty.
                        records = records.Where(it => it.Ch == 100 && Flag0).ToList();
                    }
                }

                // A new collection is assigned through the Result setter so that the change notice
                // is raised.
                Result = records.ToObservableCollection();
            }
            catch { }
            // Lets listeners know loading has finished, which also covers the archive branch of
            // the completion handler.
            LoadArhiveNow = false;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Обработка журнала административных событий завершена"));
        }

        /// <summary>
        /// Looks up the connection in the global properties under "iConnection" and returns the
        /// driver at the given slot, or null when that slot is empty.
        /// </summary>
        private BaseDriver getDriver(int _point)
        {
            IConnection connect = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            if (connect.DevDrivers[_point] != null)
                return (BaseDriver)connect.DevDrivers[_point];
            return null;
        }

        /// <summary>
        /// Starts an archive read on the first driver. The completion handler is attached and the
        /// loading state set only when the worker is idle; the range settings and the read call are
        /// applied in either case.
        /// </summary>
        public virtual void GetArhives()
        {

            driver = (DriverBase710)getDriver(0);
            comand = 0;

            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                LoadArhiveNow = true;
            }

            // With a range, the driver's stop time is moved to second 59 of its minute, so the
            // last minute is fully included; Begin 09:00:30 and End 17:15:10 become 09:00:00 and
            // 17:15:59.
            driver.IsRangeUseJAS = this.IsRangeUse;
            if (IsRangeUse)
            {
                driver.StartJAS = Begin;
                driver.StopJAS = End;
                driver.StartJAS = driver.StartJAS.AddSeconds(-1 * driver.StartJAS.Second);
                driver.StopJAS = driver.StopJAS.AddSeconds(-1 * driver.StopJAS.Second);
                driver.StopJAS = driver.StopJAS.AddSeconds(59);
            }
            driver.GetJASArchiv();

        }

        /// <summary>
        /// Asks the driver for the journal's stored date range; the completion handler copies the
        /// result into Begin and End.
        /// </summary>
        public virtual void GetRange()
        {
            driver = (DriverBase710)getDriver(0);
            if (!driver.WorkProc.IsBusy)
            {
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            }
            driver.GetJASArchivRange();
        }

    }
}
