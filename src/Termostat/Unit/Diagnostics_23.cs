/*
 * Runs the diagnostics view for one device model through the driver at connection slot 0. OnCreate
 * sets default values and subscribes to application events. getCurValue starts a read, and
 * Setvalue copies the driver's current buffer and settings into bindable properties. Calibration,
 * clock handling and reboot first attach WorkProc_RunWorkerCompleted to the driver's worker, then
 * send a command; that handler branches on the returned WorkProc_Type and on the shared command
 * field. The flags isreadingnow, isnblock, isnblockbutton, LoadArhiveNow, IsPeriod and NeedWait
 * are shared state that these paths set and clear together, so a change to one path usually needs
 * the matching reset in the others.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Termostat.TreeBuilder;
using Termostat.Common;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Unversal.Interfaces;
using Termostat.Drivers._710;
using Termostat.units;
using Termostat.Common.DATA;
using Termostat.ContentClasess;
using UEventPools;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Unit
{
    /// <summary>
    /// Диагностика тмп.
    /// </summary>
    public class Diagnostics_23 : Diagnostics
    {

        /// <summary>
        /// Backing field for AT; Setvalue fills it from the driver's k_KT setting on every read.
        /// </summary>
        protected float _AT;
        /// <summary>
        /// Shown with BT in the info dialog after a temperature calibration point completes
        /// (command 16 or 17); each assignment raises PropertyChanged so bound views refresh.
        /// </summary>
        public float AT
        {
            get { return _AT; }
            set
            {
                _AT = value;
                OnPropertyChanged(() => AT);
            }
        }

        /// <summary>
        /// Backing field for BT, filled from the driver's k_BT setting in Setvalue.
        /// </summary>
        protected float _BT;
        /// <summary>
        /// Paired with AT in the messages built for commands 16 and 17.
        /// </summary>
        public float BT
        {
            get { return _BT; }
            set
            {
                _BT = value;
                OnPropertyChanged(() => BT);
            }
        }

        /// <summary>
        /// Lower temperature calibration point; OnCreate creates it with value 1000.0, matching the
        /// firstT label.
        /// </summary>
        protected GraduationPoint _min1T;
        /// <summary>
        /// CalibrateT1(0) sends this point's value to the driver; after a CMD17 result with command
        /// 16, its WasSaveValid and SaveCount record whether the save succeeded.
        /// </summary>
        public GraduationPoint min1T
        {
            get { return _min1T; }
            set
            {
                _min1T = value;
                OnPropertyChanged(() => min1T);
            }
        }

        /// <summary>
        /// Upper temperature calibration point; OnCreate creates it with value 1573.30, matching
        /// the secondT label.
        /// </summary>
        protected GraduationPoint _max1T;
        /// <summary>
        /// Used by CalibrateT1 with any NUM other than 0; the CMD17 result with command 17 updates
        /// its WasSaveValid and SaveCount.
        /// </summary>
        public GraduationPoint max1T
        {
            get { return _max1T; }
            set
            {
                _max1T = value;
                OnPropertyChanged(() => max1T);
            }
        }

        /// <summary>
        /// Last Hz value copied from the driver's current buffer in Setvalue.
        /// </summary>
        private uint _Hz;
        /// <summary>
        /// Setting this does not recompute HzError; Setvalue assigns HzError right after Hz,
        /// through HzOutOfNorm.
        /// </summary>
        public uint Hz
        {
            get { return _Hz; }
            set
            {
                _Hz = value;
                OnPropertyChanged(() => Hz);
            }
        }


        /// <summary>
        /// True when the last Hz reading differs from the reference by more than the tolerance in
        /// HzOutOfNorm.
        /// </summary>
        private bool _HzError;
        public bool HzError
        {
            get { return _HzError; }
            set
            {
                _HzError = value;
                OnPropertyChanged(() => HzError);
            }
        }


        /// <summary>
        /// Copied unchanged from the driver's current buffer in Setvalue.
        /// </summary>
        private uint _offset_2;
        public uint offset_2
        {
            get { return _offset_2; }
            set
            {
                _offset_2 = value;
                OnPropertyChanged(() => offset_2);
            }
        }



        /// <summary>
        /// The do create.
        /// </summary>
        protected override void OnCreate()
        {
            // command selects what the completion handlers do next; 0 means no pending operation,
            // so OnCreate starts from a neutral state.
            command = 0;
            Kv = 0;
            _PrevKv = 0;
            Thod = 0;
            // Fixed list of selectable Kv step sizes, 23 values from 1 to 99.
            KvStaps = new ObservableCollection<int>
                {
                    1, 
                    2, 
                    3, 
                    4, 
                    5,
                    10,
                    15,
                    20,
                    25,
                    30,
                    35,
                    40,
                    45,
                    50,
                    55,
                    60,
                    70,
                    75,
                    80,
                    85,
                    90,
                    95,
                    99
                };
            // Default selected step; 10 is one of the entries in KvStaps.
            SelectedStap = 10;
            vlv_timer = 0;
            // Each IntContent gets an initial value, a label, a minimum, a maximum and an id; the
            // read period starts at 1 within 1..1000 and the mode timeout at 60 within 60..600.
            InterrogationPeriod = new IntContent(1, "Период чтения", 1, 1000, ContentID.PERIOD);
            TimeOut = new IntContent(60, "таймаут режима", 60, 600, ContentID.TIMEOUT);
            // Step is created with range 0..100, but the bounds are reassigned below from
            // _Tmax_hod.
            Step = new IntContent(0, "Kv", 0, 100, ContentID.VALUE06);
            SerNum = new StringContent("1", "Зав.номер", ContentID.VALUE07);
            isreadingnow = false;
            isnblock = true;
            isnblockbutton = false;
            IsReading = false;
            ManulControlWork = false;
            // Both workers support cancellation, which InjectStopOnClick and the WorkProc
            // completion cases rely on when they call CancelAsync.
            _BWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            _BWorker.DoWork += _BWorker_DoWork;
            _BWorker.RunWorkerCompleted += _BWorker_RunWorkerCompleted;
            // The second worker shares _BWorker_DoWork with the first but has its own completion
            // handler; the CMD2, CMD20 and GetFlag results restart it.
            _BWorker_2 = new BackgroundWorker {WorkerSupportsCancellation = true};
            _BWorker_2.DoWork += _BWorker_DoWork;
            _BWorker_2.RunWorkerCompleted += _BWorker_2_RunWorkerCompleted;
            LoadArhiveNow = false;
            // Both _Tmax_hod fields start at zero before Step's range is chosen from _Tmax_hod.
            _pTmax_hod = 0;
            _Tmax_hod = 0;
            // A zero _Tmax_hod gives Step a range of -50..50, and a nonzero one gives 0..100.
            // Upload is called only after both bounds are set.
            if (_Tmax_hod == 0)
            {
                Step.Min = -50;
                Step.Max = 50;
            }
            else
            {
                Step.Min = 0;
                Step.Max = 100;
            }
            Step.Upload();
            OnPropertyChanged(() => Tmax_hod);
            // Subscribes to the exit event and to two loading events by their enum names; the
            // handlers OnExit, Ontype_SizLoad and OnMaxTHodLoad are not defined in this class.
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.ontype_SizLoad.ToString(),Ontype_SizLoad);
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.onMaxTHodLoad.ToString(),OnMaxTHodLoad);
            // isonexit is checked before driver operations start, so that nothing new starts after
            // exit.
            isonexit = false;
            R_ch = new ObservableCollection<float>();
            Ti = new ObservableCollection<float>();
            Rref = new ObservableCollection<float>();
            ads_ofs = new ObservableCollection<float>();
            // R gets four equal starting values, one per channel.
            R = new float[4] { 692.55f, 692.55f, 692.55f, 692.55f };
            // Setvalue writes indexes 0..3 of these collections, so each must hold at least four
            // items before the first read.
            for (int i = 0; i < 4; i++)
            {
                R_ch.Add(0); Ti.Add(0); Rref.Add(0); ads_ofs.Add(0);
            }
            // ads_ofs gets a fifth element, so it holds five items, while R_ch, Ti and Rref hold
            // four; Setvalue updates only the first four.
            ads_ofs.Add(0);
            // Analog calibration points default to 4 and 20; the GetFCurValue result may later
            // change them to 0 and 10, depending on the tree code.
            min1 = new GraduationPoint(1, 4.0f, true);
            max1 = new GraduationPoint(1, 20.0f, false);
            min1T = new GraduationPoint(1, 1000.0f, true);
            max1T = new GraduationPoint(1, 1573.30f, false);
            _Vi = 0;
            _Kvi = 0;
            NeedWait = false;
            type_Siz = true;
            // Placeholder until the first read or clock query replaces it with the device time.
            CurrentDtime = DateTime.Now;
            // These labels describe the analog calibration range; the GetFCurValue result switches
            // them between the 4..20 mA set and the 0..10 set.
            kalibratename = "AI";
            first = "4";
            second = "20";
            firstT = "1000";
            secondT = "1573.3";
            dimension = "mA";
        }

        /// <summary>
        /// Runs when _BWorker finishes one cycle and decides whether polling continues or the
        /// session closes.
        /// </summary>
        protected override void _BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Refetches the driver from slot 0 before each decision, so a driver replaced in the
            // connection is picked up.
            driver = getDriver(0);
            // While reading is still flagged on, starting the next read keeps periodic polling
            // going.
            if (isreadingnow)
            {
                getCurValue(driver);
            }
            else
            {
                // Commands 2 to 7 are calibration operations whose result must be read back, so a
                // read is started and the period is reset to 1.
                if (command == 2 || command == 3 || command == 4 || command == 5 || command == 6 || command == 7)
                {
                    getCurValue(driver);
                    InterrogationPeriod.Value = 1;
                }
                else
                {
                    // Commands 16 and 17 are the temperature calibration points, handled the same
                    // way as 2 to 7.
                    if (command == 16 || command == 17)
                    {
                        getCurValue(driver);
                        InterrogationPeriod.Value = 1;
                    }
                    else
                    {
                        // With no reading flagged and no calibration pending, the session ends:
                        // the driver is closed, the UI flags are restored, and onDiagnostLoading
                        // is fired with false.
                        driver.IClose();
                        isnblockbutton = false;
                        LoadArhiveNow = false;
                        isnblock = true;
                        NeedWait = false;
                        AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onDiagnostLoading.ToString(),new ElementEventArgs(false));
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает интерфейс драйвера.
        /// </summary>
        /// <param name="_point">
        /// The _point.
        /// </param>
        /// <returns>
        /// Интерфейс драйвера.
        /// </returns>
        public override Termostat.Drivers._710.Driver getDriver(int _point)
        {
            // Looks up the connection object stored under the key iConnection in the global
            // properties and casts it to IConnection.
            IConnection connection = (IConnection)AppContext.Instance.GlobalProperty.GetValuebykey("iConnection");
            // Returns the driver in slot _point cast to the 710 Driver type, or null when the slot
            // is empty.
            if (connection.DevDrivers[_point] != null)
                return (Termostat.Drivers._710.Driver)connection.DevDrivers[_point];
            else
                return null;
        }

        /// <summary>
        /// Start/stop toggle: when idle it starts a single read, and when reading it clears the
        /// flag so the completion handler stops polling.
        /// </summary>
        public override void InjectStopOnClick()
        {
            // Clearing command and counter first makes the next _BWorker completion treat this as
            // plain reading, not as a calibration or manual-control step.
            command = 0;
            counter = 0;
            driver = getDriver(0);
            // After exit has begun, the toggle does nothing beyond the resets above.
            if (isonexit) { return; }
            if (!isreadingnow)
            {
                // Sets the UI to busy (isnblock false, isnblockbutton true) before the read
                // starts.
                LoadArhiveNow = true;
                isreadingnow = true;
                isnblock = false;
                isnblockbutton = true;
                getCurValue(driver);
                return;
            }
            // Clearing isreadingnow makes _BWorker_RunWorkerCompleted close the session;
            // CancelAsync is requested only during periodic reading.
            isreadingnow = false;
            if (IsPeriod) { _BWorker.CancelAsync(); }

        }

        /// <summary>
        /// Completion handler attached to the driver's WorkProc by the operations in this class;
        /// e.Result holds the WorkProc_Type of the finished operation, and most branches detach
        /// this handler so it fires once per operation.
        /// </summary>
        protected override void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                driver = getDriver(0);
                // A null argument gives nothing to inspect, so the handler leaves without touching
                // any state.
                if (e == null)
                    return;
                // An error or a cancellation is only reported; the result is not read and the
                // handler stays attached.
                if (e.Error != null)
                    AppContext.Instance.ErrorReportMSG(e.Error.Message,"", MsgType.Error);
                else
                    if (e.Cancelled)
                        AppContext.Instance.ErrorReportMSG("Чтение прервано", "", MsgType.Error);
                    else
                    {
                        WorkProc_Type res = (WorkProc_Type)e.Result;
                        switch (res)
                        {
                            // These result types need no action in this view.
                            case WorkProc_Type.SaveToFile:
                            case WorkProc_Type.CMD61:
                                break;
                            case WorkProc_Type.GetRCurValue:
                            case WorkProc_Type.GetCalibratePoint:
                            case WorkProc_Type.CreateParam:
                            case WorkProc_Type.SysSettigs_tmp:
                            case WorkProc_Type.CMD66:
                            case WorkProc_Type.TimePress:
                                break;
                            // After the CMD16 result the user is told to restart the device, and
                            // command is cleared so no calibration follow-up runs.
                            case WorkProc_Type.CMD16:
                            {
                                AppContext.Instance.ErrorReportMSG("Перезагрузите прибор","", MsgType.Warning);
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                command = 0;
                            }
                                break;
                            // A finished current-value read, and the point where polling and
                            // calibration follow-ups continue.
                            case WorkProc_Type.GetFCurValue:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                // For tree codes 46082, 1026 and -3 the analog range is 4..20 with
                                // unit mA and the reset-calibration option is enabled; any other
                                // code gives 0..10 with its own labels and no reset option.
                                if ((Buider.TREECode == 46082) || (Buider.TREECode == 1026) || (Buider.TREECode == -3))
                                {
                                    HasResetcalibr = true;
                                    kalibratename = "AI";
                                    min1.Value.SetValue_n(4);
                                    max1.Value.SetValue_n(20);
                                    first = "4";
                                    second = "20";
                                    dimension = "mA";
                                }
                                else
                                {
                                    HasResetcalibr = false;
                                    kalibratename = "привода";
                                    min1.Value.SetValue_n(0);
                                    max1.Value.SetValue_n(10);
                                    first = "0";
                                    second = "10";
                                    dimension = "B";
                                }
                                // Copies the driver buffers into the properties before the
                                // messages below use A, B, AT, BT or Rref.
                                Setvalue();
                                // In periodic mode the next cycle runs through _BWorker; otherwise
                                // the driver is closed and the UI is unblocked now.
                                if (IsPeriod) { _BWorker.RunWorkerAsync(); }
                                else 
                                { 
                                    driver.IClose(); 
                                    LoadArhiveNow = false;
                                    isreadingnow = false;
                                    isnblock = true;
                                    isnblockbutton = false;
                                }
                                // Command 1 is manual valve control; returning here keeps command
                                // at 1, so the next cycle still runs the counter and IsPeriod
                                // logic in Setvalue.
                                if (command == 1)
                                {
                                    return;
                                }
                                // Command 6 is the first analog point and asks for the second
                                // point; command 7 is the last one and only shows the final A and
                                // B.
                                if ((command == 6) || (command == 7))
                                {
                                    NeedWait = false;
                                    if (command == 6)
                                    {
                                        string str = string.Format("Необходимо провести калибровку\nво второй точке.\n\nТекущие коэффициенты\nA ={0}\nB={1}", A, B);
                                        AppContext.Instance.ErrorReportMSG(str, "Калибровка", MsgType.Info);
                                    }
                                    if (command == 7)
                                    {
                                        string str = string.Format("A ={0}\nB={1}", A, B);
                                        AppContext.Instance.ErrorReportMSG(str, "Калибровка", MsgType.Info);
                                    }

                                }
                                // Commands 2 to 5 map to channel indexes 0 to 3. For example,
                                // command 4 checks itsNewValueCoef(2) and reports channel 3 with
                                // Rref[2]; nothing is shown if the coefficient did not change.
                                if ((command == 2) || (command == 3) || (command == 4) || (command == 5))
                                {
                                    NeedWait = false;
                                    if (itsNewValueCoef(command - 2))
                                    {
                                        string str = string.Format("Канал {0}\nКоэффициент={1}", command - 2 + 1, Rref[command - 2]);
                                        AppContext.Instance.ErrorReportMSG(str,"Калибровка" ,MsgType.Info);
                                    }
                                }
                                // Same pattern as commands 6 and 7, but for the temperature pair
                                // AT and BT.
                                if ((command == 16) || (command == 17))
                                {
                                    NeedWait = false;
                                    if (command == 16)
                                    {
                                        string str = string.Format("Необходимо провести калибровку\nво второй точке.\n\nТекущие коэффициенты\nA ={0}\nB={1}", AT, BT);
                                        AppContext.Instance.ErrorReportMSG(str, "Калибровка", MsgType.Info);
                                    }
                                    if (command == 17)
                                    {
                                        string str = string.Format("A ={0}\nB={1}", AT, BT);
                                        AppContext.Instance.ErrorReportMSG(str, "Калибровка", MsgType.Info);
                                    }
                                }
                                // Any remaining command is cleared so later reads are plain reads.
                                command = 0;
                            }
                                break;
                            // CMD60 starts manual control: command 1 and IsPeriod true make
                            // Setvalue track the valve timer, and counter restarts at 0 for the
                            // 800-cycle limit.
                            case WorkProc_Type.CMD60:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                command = 1;
                                IsPeriod = true;
                                counter = 0;
                                if (isonexit) { return; }
                                // If idle, a read is started; otherwise the running periodic read
                                // is stopped through CancelAsync.
                                if (!isreadingnow)
                                {
                                    LoadArhiveNow = true;
                                    isreadingnow = true;
                                    isnblock = false;
                                    isnblockbutton = true;
                                    getCurValue(driver);
                                }
                                else
                                    if (IsPeriod)
                                    {
                                        isreadingnow = false;
                                        _BWorker.CancelAsync();
                                    }
                            }
                                break;
                            // A temperature point was written: polling is stopped and NeedWait is
                            // set, so the point's result is recorded and a fresh read cycle
                            // follows.
                            case WorkProc_Type.CMD17:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                IsPeriod = false;
                                isreadingnow = false;
                                NeedWait = true;
                                // command 16 marks min1T and command 17 marks max1T; SaveCount
                                // grows only on success, while a driver error only clears
                                // WasSaveValid.
                                if (!driver.work_haserro)
                                {
                                    switch (command)
                                    {
                                        case 16: min1T.WasSaveValid = true; min1T.SaveCount++; break;
                                        case 17: max1T.WasSaveValid = true; max1T.SaveCount++; break;
                                    }
                                }
                                else
                                    switch (command)
                                    {
                                        case 16: min1T.WasSaveValid = false;  break;
                                        case 17: max1T.WasSaveValid = false;  break;
                                    }
                                // The read period becomes 10 before the new cycle starts.
                                InterrogationPeriod.Value = 10;
                                if (NeedWait)
                                {
                                    // RunWorkerAsync throws if the worker is still busy, so any
                                    // running cycle is cancelled first and the UI thread pumps
                                    // messages until it stops.
                                    if (_BWorker.IsBusy) 
                                    { 
                                        _BWorker.CancelAsync(); 
                                        while (_BWorker.IsBusy) { DoEvents(); need_sleep = false; } 
                                    }
                                    _BWorker.RunWorkerAsync();
                                }
                            }
                                break;
                            // Same as CMD17 but for the analog points: command 6 updates min1, and
                            // any other command updates max1.
                            case WorkProc_Type.CMD18:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                IsPeriod = false;
                                isreadingnow = false;
                                NeedWait = true;
                                if (!driver.work_haserro)
                                {
                                    if (command == 6) { min1.WasSaveValid = true; min1.SaveCount++; }
                                    else { max1.WasSaveValid = true; max1.SaveCount++; }
                                }
                                else
                                    if (command == 6) { min1.WasSaveValid = false; }
                                    else { max1.WasSaveValid = false; }
                                InterrogationPeriod.Value = 10;
                                if (NeedWait)
                                {
                                    if (_BWorker.IsBusy) 
                                    {
                                        _BWorker.CancelAsync();
                                        while (_BWorker.IsBusy) { DoEvents(); need_sleep = false; }
                                    }
                                    _BWorker.RunWorkerAsync();
                                }
                            }
                                break;
                            // Stores the device clock from the driver's settings buffer, unblocks
                            // the UI and shows the time in the status bar.
                            case WorkProc_Type.GetCurTime:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                CurrentDtime = driver.DevSettingsBuffer.CurrentDtime;
                                LoadArhiveNow = false;
                                isreadingnow = false;
                                isnblock = true;
                                isnblockbutton = false;
                                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs("Текущее время прибора " + CurrentDtime.ToString()));
                            }
                                break;
                            // Clock sync finished: the UI is unblocked and a completion text goes
                            // to the status bar.
                            case WorkProc_Type.SyncCurTime:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                LoadArhiveNow = false;
                                isreadingnow = false;
                                isnblock = true;
                                isnblockbutton = false;
                                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs("Синхронизация завершена"));
                            }
                                break;
                            // After setting the clock, command becomes 8, and if the driver
                            // reports NeedsetCMD2 the user is told the archives will have to be
                            // deleted.
                            case WorkProc_Type.SetCurTime:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                command = 8;
                                if (driver.NeedsetCMD2)
                                {
                                    AppContext.Instance.ErrorReportMSG("Необходимо будет удалить архивы", "", MsgType.Info);
                                    AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                }
                                else
                                {
                                    isnblock = true;
                                    AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                }
                                LoadArhiveNow = false;
                                isreadingnow = false;
                                isnblock = true;
                                isnblockbutton = false;
                            }
                                break;
                            // CMD22 ends by advising the user to reread the settings; command,
                            // IsPeriod and counter are cleared first.
                            case WorkProc_Type.CMD22:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                command = 0;
                                IsPeriod = false;
                                counter = 0;
                                if (isonexit) { return; } 
                                AppContext.Instance.ErrorReportMSG("При продолжении работы с прибором\nрекомендуется считать заново настройки.", "", MsgType.Info);
                                // When idle, a single read is started and SerNum is marked
                                // unchanged, so the serial number shown no longer counts as
                                // edited.
                                if (!isreadingnow)
                                {
                                    LoadArhiveNow = true;
                                    isreadingnow = true;
                                    isnblock = false;
                                    isnblockbutton = true;
                                    getCurValue(driver);
                                    SerNum.Unchanged();
                                }
                                else
                                    if (IsPeriod)
                                    {
                                        isreadingnow = false;
                                        _BWorker.CancelAsync();
                                    }
                            }
                                break;
                            // NeedsetCMD2 decides whether the second worker runs; isreadingnow is
                            // set to true first so the view counts as busy during that work.
                            case WorkProc_Type.CMD2:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                NeedWait = driver.NeedsetCMD2;
                                isreadingnow = true;
                                if (NeedWait)
                                {
                                    if (_BWorker_2.IsBusy)
                                    { 
                                        _BWorker_2.CancelAsync(); 
                                        while (_BWorker_2.IsBusy) { DoEvents(); need_sleep = false; }
                                    }
                                    _BWorker_2.RunWorkerAsync();
                                }
                                else
                                    if (driver.InOutProtocol.HasError)
                                    {
                                        try
                                        {
                                            driver.MSG(driver.InOutProtocol);
                                        }
                                        catch (Exception err)
                                        {
                                            isnblock = true;
                                            isreadingnow = false;
                                            AppContext.Instance.ErrorReportMSG(err.Message, "", MsgType.Warning);
                                            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                        }
                                    }
                            }
                                break;
                            case WorkProc_Type.CMD33:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                AppContext.Instance.ErrorReportMSG("Комманда перзагрузки\nотправлена на прибор", "", MsgType.Info);
                            }
                                break;
                            // CMD2_ext and CMD20 share the CMD2 flow but also set command to 11
                            // before the second worker runs.
                            case WorkProc_Type.CMD2_ext:
                            case WorkProc_Type.CMD20:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                NeedWait = driver.NeedsetCMD2;
                                isreadingnow = true;
                                command = 11;
                                if (NeedWait)
                                {
                                    if (_BWorker_2.IsBusy) 
                                    { 
                                        _BWorker_2.CancelAsync();
                                        while (_BWorker_2.IsBusy) { DoEvents(); need_sleep = false; }
                                    }
                                    _BWorker_2.RunWorkerAsync();
                                }
                                else
                                    if (driver.InOutProtocol.HasError)
                                    {
                                        try
                                        {
                                            driver.MSG(driver.InOutProtocol);
                                        }
                                        catch (Exception err)
                                        {
                                            isnblock = true;
                                            isreadingnow = false;
                                            AppContext.Instance.ErrorReportMSG(err.Message, "", MsgType.Warning);
                                            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                        }
                                    }
                            }
                                break;
                            // The driver's FlagValue decides whether more work is queued on the
                            // second worker; the driver is closed in any case, and any error from
                            // closing is ignored.
                            case WorkProc_Type.GetFlag:
                            {
                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                NeedWait = driver.FlagValue;
                                isreadingnow = NeedWait;
                                try{
                                    driver.IClose();
                                }
                                catch {  }

                                if (NeedWait)
                                {
                                    if (_BWorker_2.IsBusy) { 
                                        _BWorker_2.CancelAsync(); 
                                        while (_BWorker_2.IsBusy) { DoEvents(); need_sleep = false; }
                                    }
                                    _BWorker_2.RunWorkerAsync();
                                }
                                else
                                    if (driver.InOutProtocol.HasError)
                                    {
                                        try
                                        {
                                            driver.MSG(driver.InOutProtocol);
                                        }
                                        catch (Exception err)
                                        {
                                            AppContext.Instance.ErrorReportMSG(err.Message, "", MsgType.Warning);
                                        }

                                    }
                                    else
                                    {
                                        driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                        if (command == 10)
                                        {

                                            try
                                            {
                                                driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;

                                            }
                                            catch { }
                                            isreadingnow = false;
                                            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                            AppContext.Instance.ErrorReportMSG("Выполнено", "", MsgType.Info);
                                            return;
                                        }
                                        else
                                        {
                                            driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                                            isreadingnow = false;
                                            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs(""));
                                            AppContext.Instance.ErrorReportMSG("Выполнено", "", MsgType.Info);
                                        }
                                    }
                            }
                                break;
                            // Result types not listed need no handling in this view.
                            default:
                                break;
                        }
                    }
            }
            catch (Exception err)
            {
                isnblock = true;
                isreadingnow = false;
                LoadArhiveNow = false;
                isnblockbutton = false;
                AppContext.Instance.ErrorReportMSG(err.Message, "", MsgType.Warning);
            }
        }

        /// <summary>
        /// True when value differs from the 32768 reference by more than 5. The decimal cast keeps
        /// the subtraction signed, where uint arithmetic would wrap around. For example, 32770
        /// gives 2 (in range) and 32760 gives 8 (out of range).
        /// </summary>
        private bool HzOutOfNorm(uint value)
        {
            uint referenc=32768;
            if (Math.Abs((decimal)referenc - value) > 5)
                return true;
            else
            return false;
        }

        /// <summary>
        /// Подстановка значений в свойства.
        /// </summary>
        protected override void Setvalue()
        {
            // Reads driver.FSettings and driver.BufferCurrent, so the driver field must already be
            // set by a prior getDriver call.
            type_Siz = driver.FSettings.btype_Siz;
            // Kv is rounded to a whole number, Vi to 3 decimals and Kvi to 2.
            Kv = (float)Math.Round(driver.BufferCurrent.Kv,0);
            Vi = (float)Math.Round(driver.BufferCurrent.Vi, 3);
            Kvi = (float)Math.Round(driver.BufferCurrent.Kvi, 2);
            CurrentDtime = driver.BufferCurrent.time_mk;
            WorkMode = driver.FSettings.Mode;
            // Only the first four channels are copied; R_ch and Ti are rounded to 3 decimals, and
            // Rref and ads_ofs are taken as they are.
            for (int i = 0; i < 4; i++)
            {
                R_ch[i] = (float)Math.Round(driver.BufferCurrent.R_ch[i], 3);
                Ti[i] = (float)Math.Round(driver.BufferCurrent.Ti[i], 3);
                Rref[i] = driver.FSettings.Rref[i];
                ads_ofs[i] = driver.FSettings.ads_ofs[i];
            }
            A = driver.FSettings.k_K;
            B = driver.FSettings.k_B;
            AT = driver.FSettings.k_KT;
            BT = driver.FSettings.k_BT;
            // Outside periodic reading, _PrevKv is set to Kv so the difference is 0 and Sign is 0.
            // In periodic mode, a previous Kv of 40 and a new one of 35 give a delta of 5 and a
            // Sign of 1.
            if (!IsPeriod) { _PrevKv = Kv; }
            _Delta = _PrevKv - _Kv;
            Sign = Math.Sign(_Delta);
            _PrevKv = Kv;
            vlv_timer = driver.BufferCurrent.vlv_timer;
            Thod = driver.BufferCurrent.Thod;
            Tmax_hod = driver.FSettings.Tmax_hod;
            // Bits 12 and 13 of st_vlv fill up and down; GetMCW derives the manual-control flag
            // from the same word.
            up = driver.BufferCurrent.st_vlv.GetBit(12);
            down = driver.BufferCurrent.st_vlv.GetBit(13);
            ManulControlWork = GetMCW(driver.BufferCurrent.st_vlv);
            SerNum.SetValue_n(driver.FSettings.SN);
            Hz = driver.BufferCurrent.Hz;
            HzError = HzOutOfNorm(Hz);
            offset_2 = driver.BufferCurrent.offset_2;
            // In manual control, IsPeriod stays on only while vlv_timer is nonzero. Counter starts
            // at 0 at CMD60 and is checked before it grows, so the error fires on the 802nd call,
            // when counter is 801.
            if (command == 1)
            {
                if (vlv_timer != 0) { IsPeriod = true; } else { IsPeriod = false; }
                if (counter > 800) 
                {
                    
                    IsPeriod = false; 
                    AppContext.Instance.ErrorReportMSG("Операция заняла больше времени чем ожидалось.", "Ручное Управление", MsgType.Error);
                    
                } 
                counter++;
            }
            // The status bar shows one text for WorkMode 2 and another for any other mode; the
            // calibration and quartz operations accept only mode 2.
            if (WorkMode == 2) { 
                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs("Доступ открыт")); 
            } else { 
                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),new ElementEventArgs("Доступ закрыт")); 
            }
            
        }

        /// <summary>
        /// Sends one temperature calibration point: NUM 0 uses min1T with command 16, and any other
        /// NUM uses max1T with command 17. With the defaults, NUM 0 sends 1000.0.
        /// </summary>
        public void CalibrateT1(int NUM)
        {
            if (WorkMode != 2)
            { AppContext.Instance.ErrorReportMSG("Калибровка канала температуры в режиме не возможна.", "Калибровка", MsgType.Warning); }
            else
            {
                // The dialog result is used as a yes/no answer; nothing is sent unless the user
                // confirms.
                if (AppContext.Instance.ErrorReportMSG("Выбранное действие повлияет на\nметрологические характеристики прибора\nПродолжить?", "Калибровка", MsgType.Question))
                {
                    // Turning off IsPeriod lets the running poll end; the loop pumps UI messages
                    // until isreadingnow is cleared.
                    if (isreadingnow) { IsPeriod = false; }
                    while (isreadingnow) { DoEvents(); }
                    if (NUM == 0) { command = 16; } else { command = 17; }
                    driver = getDriver(0);
                    if (isonexit) { return; }
                    // The handler must be attached before the command is sent so that the CMD17
                    // completion result reaches it; isonexit is checked around this step to stop
                    // once exit begins.
                    driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                    if (isonexit) { return; }
                    driver.Iopen();
                    if (NUM == 0) { driver.CalibrateT(-1, min1T.Value.Value); } else { driver.CalibrateT(-1, max1T.Value.Value); }
                }
            }
        }


        /// <summary>
        /// Sends the CMD16 command in mode 2 after confirmation; it needs a driver from an earlier
        /// read because it does not call getDriver itself.
        /// </summary>
        internal override void Quartzcalibr()
        {
            if (driver == null)
                AppContext.Instance.ErrorReportMSG("Предварительно необходимо обновить данные текущей вкладки\n Одиночное чтение данных - кнопка \"старт\".", "Журнал", MsgType.Warning);
            else
            {
                if (WorkMode != 2)
                { AppContext.Instance.ErrorReportMSG("Данная операция\nв рабочем режиме не возможена.", "", MsgType.Warning); }
                else
                {
                    if (AppContext.Instance.ErrorReportMSG("Отправить команду на прибор\nПродолжить?", "Калибровка", MsgType.Question))
                    {
                        if (isreadingnow)
                            IsPeriod = false; 
                            // command 16 is what the completion handler and
                            // _BWorker_RunWorkerCompleted check during the follow-up reads.
                            command = 16;
                            while (isreadingnow) { DoEvents(); }
                            if (isonexit) { return; }
                            // Attached before Iopen and SetCMD16; the CMD16 result detaches the
                            // handler and asks the user to restart the device.
                            driver.WorkProc.RunWorkerCompleted += this.WorkProc_RunWorkerCompleted;
                            if (isonexit) { return; }
                            driver.Iopen();
                            driver.SetCMD16();


                    }
                    else
                    { return; }
                }
            }
        }


        /// <summary>
        /// Sends the reboot command after confirmation; the CMD33 completion result shows an info
        /// message and detaches the handler.
        /// </summary>
        public override void Reboot()
        {
            if(AppContext.Instance.ErrorReportMSG("Перезагрузить прибор\nПродолжить?","Комманда",MsgType.Question))
            {
                // Waits, pumping UI messages, until no read is in progress, so the command does
                // not overlap a running read.
                while (isreadingnow) { DoEvents(); }
                if (isonexit) { return; }
                driver = getDriver(0);
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                driver.Iopen();
                driver.SetCMD33();
            }
        }
    }
}
