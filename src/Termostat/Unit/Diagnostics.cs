/*
 * Every user action on the page goes through Take and Send, or through InjectStopOnClick and Poll,
 * and ends by subscribing WorkProc_RunWorkerCompleted to the driver's worker and starting one
 * driver job. When a job finishes, the handler removes its own subscription and switches on the
 * job type in e.Result. It uses the shared command field to decide what follows. A finished read
 * copies the driver buffers into the bound properties through Setvalue, and _BWorker may then
 * pause and read again. After a clear command, _BWorker_2 pauses and then rereads the device flag
 * until it is cleared. isreadingnow marks a read or flag wait in progress, and OnExit sets
 * isonexit and cancels both pauses so no new job starts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.ContentClasess;
using Termostat.Drivers;
using Termostat.Drivers._710;
using Termostat.Interfaces;
using Termostat.Unit.Base;
using UEventPools;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Unit
{
    /// <summary>
    /// Диагностика ТМ-710 (drivers[0]): опрос заводских и текущих значений, ручное управление клапаном, калибровка входа
    /// Kv / AI и каналов температуры, кварц, заводской номер, очистка архивов и журналов ТМ-710 и БУН, часы прибора.
    /// </summary>
    /// <remarks>
    /// Задание драйвера запускается с подпиской WorkProc_RunWorkerCompleted, результат снимает подписку. command - чего ждет
    /// результат: 1 - ручное управление клапаном, 2-5 - калибровка канала Т1-Т4, 6, 7 - точки входа Kv / AI, 10, 11 - очистка
    /// архива, журнала. После калибровки значения перечитываются через 10 с. Diagnostics_23 (710_23, 710_24) заменяет опрос
    /// и разбор результатов своими.
    /// </remarks>
    public class Diagnostics : DiagnosticsB
    {
        /// <summary>
        /// Indexed by the unit argument of EraseArchive and EraseLog: 0, 1 and 2. Any other index
        /// throws IndexOutOfRangeException while the question text is built, before anything is
        /// sent.
        /// </summary>
        private static readonly string[] Units = { "ТМ-710", "БУН1", "БУН2" };

        /// <summary>
        /// Set again from getDriver(0) by InjectStopOnClick, Take and _BWorker_RunWorkerCompleted.
        /// Ready and the completion handler act on whichever instance was stored last.
        /// </summary>
        protected Driver driver;
        /// <summary>
        /// _BWorker makes the pause between reads, and _BWorker_2 makes the pause before the clear
        /// flag is read again. Both run the same DoWork but have different completion handlers.
        /// </summary>
        protected BackgroundWorker _BWorker, _BWorker_2;
        /// <summary>
        /// command tells the completion handler what the current job is for (see remarks). counter
        /// counts reads made while command is 1.
        /// </summary>
        protected int command, counter, Sign, _Tmax_hod, _pTmax_hod;
        /// <summary>
        /// isreadingnow is true while a read or a clear-flag wait is running, and Take spins until
        /// it is false. isonexit is set only by OnExit and blocks any new job.
        /// </summary>
        protected bool isreadingnow, isnblock, isnblockbutton, IsReading, LoadArhiveNow, NeedWait, isonexit, need_sleep;
        protected float _Kv, _PrevKv, _Delta, _Vi, _Kvi;
        /// <summary>
        /// Коэффициент канала до калибровки (см. itsNewValueCoef).
        /// </summary>
        private float _PrevCoef;
        private float _A, _B;
        private uint _Thod, _vlv_timer;
        private int _WorkMode;
        private bool _IsPeriod, _ManulControlWork, _up, _down, _type_Siz, _HasResetcalibr;
        private string _kalibratename, _first, _second, _dimension;
        private DateTime _CurrentDtime;

        /// <summary>
        /// OnCreate is virtual and called here, so an override in a subclass runs before that
        /// subclass's own constructor body.
        /// </summary>
        public Diagnostics()
        {
            OnCreate();
        }

        #region Props

        /// <summary>
        /// Every property setter raises change notification, even when the new value equals the old
        /// one.
        /// </summary>
        public float Kv { get { return _Kv; } set { _Kv = value; OnPropertyChanged(() => Kv); } }
        /// <summary>
        /// Сигнал входа Kv / AI и положение по нему.
        /// </summary>
        public float Vi { get { return _Vi; } set { _Vi = value; OnPropertyChanged(() => Vi); } }
        /// <summary>
        /// Kvi is rounded to 2 decimals in Setvalue, Vi to 3 and Kv to a whole number.
        /// </summary>
        public float Kvi { get { return _Kvi; } set { _Kvi = value; OnPropertyChanged(() => Kvi); } }
        /// <summary>
        /// Коэффициенты входа Kv / AI.
        /// </summary>
        public float A { get { return _A; } set { _A = value; OnPropertyChanged(() => A); } }
        public float B { get { return _B; } set { _B = value; OnPropertyChanged(() => B); } }
        /// <summary>
        /// Thod and vlv_timer are refreshed from the current-value buffer on every read. While
        /// command is 1, a nonzero vlv_timer keeps periodic reading on.
        /// </summary>
        public uint Thod { get { return _Thod; } set { _Thod = value; OnPropertyChanged(() => Thod); } }
        public uint vlv_timer { get { return _vlv_timer; } set { _vlv_timer = value; OnPropertyChanged(() => vlv_timer); } }
        /// <summary>
        /// Set from the factory settings on every read, or from the OnMaxTHodLoad event.
        /// </summary>
        public int Tmax_hod { get { return _Tmax_hod; } set { _Tmax_hod = value; OnPropertyChanged(() => Tmax_hod); } }
        /// <summary>
        /// Режим прибора: 2 - доступ открыт (калибровка).
        /// </summary>
        public int WorkMode { get { return _WorkMode; } set { _WorkMode = value; OnPropertyChanged(() => WorkMode); } }
        /// <summary>
        /// Периодический опрос.
        /// </summary>
        public bool IsPeriod { get { return _IsPeriod; } set { _IsPeriod = value; OnPropertyChanged(() => IsPeriod); } }
        /// <summary>
        /// Bit 15 of the valve status word, through GetMCW.
        /// </summary>
        public bool ManulControlWork { get { return _ManulControlWork; } set { _ManulControlWork = value; OnPropertyChanged(() => ManulControlWork); } }
        /// <summary>
        /// Клапан открывается, закрывается.
        /// </summary>
        public bool up { get { return _up; } set { _up = value; OnPropertyChanged(() => up); } }
        /// <summary>
        /// up and down come from bits 12 and 13 of the same status word.
        /// </summary>
        public bool down { get { return _down; } set { _down = value; OnPropertyChanged(() => down); } }
        /// <summary>
        /// Starts true, then is replaced from the factory settings on every read or by
        /// Ontype_SizLoad.
        /// </summary>
        public bool type_Siz { get { return _type_Siz; } set { _type_Siz = value; OnPropertyChanged(() => type_Siz); } }
        /// <summary>
        /// Вход AI (4-20 мА): есть сброс калибровки.
        /// </summary>
        public bool HasResetcalibr { get { return _HasResetcalibr; } set { _HasResetcalibr = value; OnPropertyChanged(() => HasResetcalibr); } }
        /// <summary>
        /// These four labels describe the Kv / AI calibration points and start as AI, 4, 20 and mA,
        /// matching the 4.0 and 20.0 given to min1 and max1.
        /// </summary>
        public string kalibratename { get { return _kalibratename; } set { _kalibratename = value; OnPropertyChanged(() => kalibratename); } }
        public string first { get { return _first; } set { _first = value; OnPropertyChanged(() => first); } }
        public string second { get { return _second; } set { _second = value; OnPropertyChanged(() => second); } }
        public string dimension { get { return _dimension; } set { _dimension = value; OnPropertyChanged(() => dimension); } }
        /// <summary>
        /// Filled from the device clock on each read and by GetCurTime; OnSetTimeButton writes this
        /// value back to the device.
        /// </summary>
        public DateTime CurrentDtime { get { return _CurrentDtime; } set { _CurrentDtime = value; OnPropertyChanged(() => CurrentDtime); } }

        /// <summary>
        /// The steps that can be chosen for SelectedStap; the default of 10 is one of them.
        /// </summary>
        public ObservableCollection<int> KvStaps { get; set; }
        /// <summary>
        /// Шаг ручного управления клапаном, %.
        /// </summary>
        public int SelectedStap { get; set; }
        /// <summary>
        /// The number of seconds _BWorker_DoWork waits. It is set to 10 after a calibration write
        /// and back to 1 when the reread starts.
        /// </summary>
        public IntContent InterrogationPeriod { get; set; }
        public IntContent TimeOut { get; set; }
        public IntContent Step { get; set; }
        /// <summary>
        /// Overwritten from the factory settings on every read; SerNumChanged writes its current
        /// Value to the device.
        /// </summary>
        public StringContent SerNum { get; set; }
        /// <summary>
        /// Сопротивления, температуры и коэффициенты (опорные сопротивления) каналов Т1-Т4, смещения АЦП.
        /// </summary>
        public ObservableCollection<float> R_ch { get; set; }
        public ObservableCollection<float> Ti { get; set; }
        /// <summary>
        /// Copied from the factory settings on each read. CalibrateT keeps the old value in
        /// _PrevCoef so it can be compared after the reread.
        /// </summary>
        public ObservableCollection<float> Rref { get; set; }
        /// <summary>
        /// Has five entries, but Setvalue copies only indices 0-3, so index 4 keeps its initial
        /// zero here.
        /// </summary>
        public ObservableCollection<float> ads_ofs { get; set; }
        /// <summary>
        /// Сопротивления, подключенные к каналам Т1-Т4 для калибровки, Ом.
        /// </summary>
        public float[] R { get; set; }
        /// <summary>
        /// Точки калибровки входа Kv / AI.
        /// </summary>
        public GraduationPoint min1 { get; set; }
        public GraduationPoint max1 { get; set; }
        /// <summary>
        /// Точки калибровки канала Т варианта _23, Ом.
        /// </summary>
        public string firstT { get; set; }
        public string secondT { get; set; }

        /// <summary>
        /// Вариант _23 (710_23, 710_24): канал Т и перезагрузка на странице.
        /// </summary>
        public bool is23 { get { return this is Diagnostics_23; } }

        #endregion

        /// <summary>
        /// The collections are created with their full size so that Setvalue can assign indices 0-3
        /// without adding items. Each channel in R starts with the same resistance value.
        /// </summary>
        protected virtual void OnCreate()
        {
            KvStaps = new ObservableCollection<int> { 1, 2, 3, 4, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55, 60, 70, 75, 80, 85, 90, 95, 99 };
            SelectedStap = 10;
            InterrogationPeriod = new IntContent(1, "Период чтения", 1, 1000, ContentID.PERIOD);
            SerNum = new StringContent("1", "Зав.номер", ContentID.VALUE07);
            isnblock = true;
            // Both workers allow cancellation, so InjectStopOnClick and OnExit can cut a pause
            // short. DoWork checks for cancellation every 50 ms.
            _BWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _BWorker.DoWork += _BWorker_DoWork;
            _BWorker.RunWorkerCompleted += _BWorker_RunWorkerCompleted;
            _BWorker_2 = new BackgroundWorker { WorkerSupportsCancellation = true };
            _BWorker_2.DoWork += _BWorker_DoWork;
            _BWorker_2.RunWorkerCompleted += _BWorker_2_RunWorkerCompleted;
            // Subscribes OnExit to the application exit event so that pauses and polling stop
            // while the program closes.
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
            R_ch = new ObservableCollection<float>(new float[4]);
            Ti = new ObservableCollection<float>(new float[4]);
            Rref = new ObservableCollection<float>(new float[4]);
            ads_ofs = new ObservableCollection<float>(new float[5]);
            R = new float[4] { 692.55f, 692.55f, 692.55f, 692.55f };
            min1 = new GraduationPoint(1, 4.0f, true);
            max1 = new GraduationPoint(1, 20.0f, false);
            type_Siz = true;
            CurrentDtime = DateTime.Now;
            kalibratename = "AI";
            first = "4";
            second = "20";
            dimension = "mA";
        }

        /// <summary>
        /// Looks up the connection from the global property "iConnection" on every call and casts
        /// the entry at _point to Driver. A missing or wrong-type entry makes the cast throw. The
        /// method is virtual so a subclass can pick another driver.
        /// </summary>
        public virtual Driver getDriver(int _point)
        {
            IConnection connection = (IConnection)AppContext.Instance.GlobalProperty.GetValuebykey("iConnection");
            return (Driver)connection.DevDrivers[_point];
        }

        #region Опрос

        /// <summary>
        /// Старт и остановка опроса (одно чтение или, с IsPeriod, чтение через InterrogationPeriod с).
        /// </summary>
        public virtual void InjectStopOnClick()
        {
            // A press of the start/stop button drops any pending manual-control or calibration
            // follow-up.
            command = 0;
            counter = 0;
            driver = getDriver(0);
            if (isonexit) { return; }
            // When no read is running, a single or periodic read starts. Otherwise clearing
            // isreadingnow makes the next _BWorker completion call Ready instead of reading again,
            // and cancelling the pause makes that happen at once.
            if (!isreadingnow)
            {
                Poll();
                return;
            }
            isreadingnow = false;
            if (IsPeriod) { _BWorker.CancelAsync(); }
        }

        protected void Poll()
        {
            // The flags are set before the read starts, so Take and the button state see the page
            // as busy right away.
            LoadArhiveNow = true;
            isreadingnow = true;
            isnblock = false;
            isnblockbutton = true;
            getCurValue(driver);
        }

        /// <summary>
        /// Чтение заводских и текущих значений (GetFCurValue) на открытом порту.
        /// </summary>
        protected void getCurValue(Driver _driver)
        {
            // Subscribes before the job starts so the completion is not missed. The handler
            // unsubscribes first, so each subscription serves one job.
            _driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            // The port opened here is closed by Ready, or by the GetFlag path once the clear is
            // done.
            _driver.Iopen();
            _driver.GetFCurrentValue();
        }

        /// <summary>
        /// Опрос закончен: порт закрыт, страница свободна.
        /// </summary>
        protected void Ready()
        {
            driver.IClose();
            LoadArhiveNow = false;
            isreadingnow = false;
            isnblock = true;
            isnblockbutton = false;
        }

        /// <summary>
        /// Пауза опроса (и ожидания флага очистки): InterrogationPeriod с или до отмены.
        /// </summary>
        protected void _BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Waits in 50 ms steps. For example, InterrogationPeriod 10 gives up to 200 steps, or
            // 10 s. The loop ends early on cancellation or when need_sleep is cleared.
            BackgroundWorker worker = (BackgroundWorker)sender;
            need_sleep = true;
            for (int wait = 0; wait < InterrogationPeriod.Value * 1000 && need_sleep && !worker.CancellationPending; wait += 50)
                Thread.Sleep(50);
        }

        /// <summary>
        /// After the pause, a running poll reads again. If command 2-7 is waiting for its reread,
        /// the page reads once and restores a 1 s period. Otherwise the port is closed.
        /// </summary>
        protected virtual void _BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            driver = getDriver(0);
            if (isreadingnow)
                getCurValue(driver);
            else if (command >= 2 && command <= 7)
            {
                getCurValue(driver);
                InterrogationPeriod.Value = 1;
            }
            else
            {
                Ready();
                NeedWait = false;
            }
        }

        /// <summary>
        /// Пауза прошла - чтение флага команды очистки.
        /// </summary>
        protected void _BWorker_2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the program is closing, no flag read starts. Otherwise the flag read goes through
            // the same completion handler as the clear command.
            if (isonexit) { return; }
            driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            driver.Iopen();
            driver.StatusFlagValue();
        }

        protected virtual void Setvalue()
        {
            // f holds the factory settings and c holds the current values from the driver's last
            // read.
            FactorySettings710 f = driver.FSettings;
            CurrentValue710 c = driver.BufferCurrent;
            type_Siz = f.btype_Siz;
            Kv = (float)Math.Round(c.Kv, 0);
            Vi = (float)Math.Round(c.Vi, 3);
            Kvi = (float)Math.Round(c.Kvi, 2);
            CurrentDtime = c.time_mk;
            WorkMode = f.Mode;
            // Only channels T1-T4 are copied; this matches the four-element collections made in
            // OnCreate.
            for (int i = 0; i < 4; i++)
            {
                R_ch[i] = (float)Math.Round(c.R_ch[i], 3);
                Ti[i] = (float)Math.Round(c.Ti[i], 3);
                Rref[i] = f.Rref[i];
                ads_ofs[i] = f.ads_ofs[i];
            }
            A = f.k_K;
            B = f.k_B;
            vlv_timer = c.vlv_timer;
            Thod = c.Thod;
            Tmax_hod = f.Tmax_hod;
            up = c.st_vlv.GetBit(12);
            down = c.st_vlv.GetBit(13);
            ManulControlWork = GetMCW(c.st_vlv);
            SerNum.SetValue_n(f.SN);
            // Manual control: reading repeats while the valve timer runs. counter++ > 800 compares
            // the old value, so the 802nd read (old value 801) turns polling off and shows the
            // message once, because the handler then calls Ready and returns.
            if (command == 1)
            {
                IsPeriod = vlv_timer != 0;
                if (counter++ > 800)
                {
                    IsPeriod = false;
                    AppContext.Instance.ErrorReportMSG("Операция заняла больше времени чем ожидалось.", "Ручное Управление", MsgType.Error);
                }
            }
            // The status bar shows access open or closed from the WorkMode of this read.
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(),
                new ElementEventArgs(WorkMode == 2 ? "Доступ открыт" : "Доступ закрыт"));
        }

        /// <summary>
        /// Ручное управление клапаном (бит 15 состояния).
        /// </summary>
        protected bool GetMCW(uint st_vlv)
        {
            return st_vlv.GetBit(15);
        }

        #endregion

        #region Команды

        /// <summary>
        /// Останавливает опрос и берет драйвер; false - драйвер занят или программа закрывается.
        /// </summary>
        private bool Take()
        {
            // Turning IsPeriod off makes the completion handler call Ready instead of starting
            // another pause. The loop calls DoEvents until isreadingnow clears, and an already
            // running pause is not cancelled here.
            if (isreadingnow) { IsPeriod = false; }
            while (isreadingnow) { DoEvents(); }
            driver = getDriver(0);
            if (isonexit) { return false; }
            // If the driver's worker is still busy with a job, a warning is shown and no command
            // is sent.
            if (!driver.WorkProc.IsBusy) { return true; }
            AppContext.Instance.ErrorReportMSG("Источник данных занят повторите попытку позже", "", MsgType.Warning);
            return false;
        }

        /// <summary>
        /// Задание драйвера, результат которого разбирает WorkProc_RunWorkerCompleted.
        /// </summary>
        private void Send(int cmd, Action<Driver> job)
        {
            // The order matters: command is set before the handler is subscribed and the job
            // starts, so the completion is handled with this job's code.
            if (!Take()) { return; }
            command = cmd;
            driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            job(driver);
        }

        private static bool Ask(string text, string header)
        {
            return AppContext.Instance.ErrorReportMSG(text, header, MsgType.Question);
        }

        /// <summary>
        /// Калибровка - только при открытом доступе (режим 2) и с подтверждением.
        /// </summary>
        private bool Calibration()
        {
            // WorkMode comes from the last read. Before any read it is 0, so calibration is
            // refused.
            if (WorkMode == 2)
                return Ask("Выбранное действие повлияет на\nметрологические характеристики прибора\nПродолжить?", "Калибровка");
            AppContext.Instance.ErrorReportMSG("Калибровка в рабочем режиме прибора не возможна.", "Калибровка", MsgType.Warning);
            return false;
        }

        /// <summary>
        /// Ручное управление: закрыть клапан на шаг SelectedStap, %.
        /// </summary>
        public void SendComandClose()
        {
            // The step is copied before the lambda runs and sent as a negative percentage to close
            // the valve.
            int step = SelectedStap;
            Send(0, d => d.SetCMD60(-step));
        }

        /// <summary>
        /// Выход из ручного управления.
        /// </summary>
        public void SendComandStop()
        {
            // Sent without a completion subscription, so this page does not handle the result of
            // this command.
            if (Take()) { driver.SetCMD61(); }
        }

        /// <summary>
        /// Точка входа Kv / AI: num 0 - min1, 1 - max1.
        /// </summary>
        public void CalibrateKv(int num)
        {
            // num 0 uses command 6 and min1, and num 1 uses command 7 and max1. Each sends the
            // point's Value.Value.
            if (Calibration())
                Send(6 + num, d => d.CalibrateKv(num, (num == 0 ? min1 : max1).Value.Value));
        }

        /// <summary>
        /// Калибровка канала Т1-Т4 (ch 0-3) по сопротивлению R[ch].
        /// </summary>
        public void CalibrateT(int ch)
        {
            if (!Calibration()) { return; }
            // Stores the coefficient from the last read so the reread after calibration can be
            // compared with it. Channel ch uses command 2 + ch.
            _PrevCoef = Rref[ch];
            Send(2 + ch, d => d.CalibrateT(ch, R[ch]));
        }

        /// <summary>
        /// Новый ли коэффициент канала ch: прочитанный после калибровки не тот, что был до нее.
        /// </summary>
        protected bool itsNewValueCoef(int ch)
        {
            // The floats are compared exactly, so any change at all counts as a new coefficient.
            if (Rref[ch] != _PrevCoef) { return true; }
            AppContext.Instance.ErrorReportMSG(string.Format("Коэффициент канала {0} не изменился.", ch + 1), "Калибровка", MsgType.Warning);
            return false;
        }

        /// <summary>
        /// Сброс калибровки входа AI (команда 66).
        /// </summary>
        public void Resetcalibr()
        {
            // Needs both the access check and a free driver, and is sent without a completion
            // subscription.
            if (Calibration() && Take()) { driver.SetCMD66(); }
        }

        internal virtual void Quartzcalibr()
        {
            // Command 16; its completion clears command and asks for the device to be rebooted.
            if (Calibration()) { Send(16, d => d.SetCMD16()); }
        }

        public virtual void Reboot()
        {
            if (Ask("Перезагрузить прибор\nПродолжить?", "Комманда")) { Send(0, d => d.SetCMD33()); }
        }

        public void SerNumChanged()
        {
            // The serial number is captured before the question, so that exact value is both shown
            // and written.
            string sn = SerNum.Value;
            if (Ask("Записать в прибор заводской номер " + sn + "?", "Заводской номер")) { Send(0, d => d.SetSerNum(sn)); }
        }

        /// <summary>
        /// Очистка архивов ТМ-710 (unit 0), БУН1, БУН2.
        /// </summary>
        public void EraseArchive(int unit)
        {
            // Command 10; its completion starts waiting on the device clear flag.
            if (Ask("Удалить архивы " + Units[unit] + "?", "Архивы")) { Send(10, d => d.SetCMD2(unit)); }
        }

        /// <summary>
        /// Очистка журнала ТМ-710 (unit 0), БУН1, БУН2.
        /// </summary>
        public void EraseLog(int unit)
        {
            if (Ask("Удалить журнал " + Units[unit] + "?", "Журнал")) { Send(11, d => d.SetCMD20(unit)); }
        }

        public void OnGetTime()
        {
            Send(0, d => d.GetCurTime());
        }

        public void OnSycTimeButton()
        {
            Send(0, d => d.SyncCurTime());
        }

        /// <summary>
        /// Время прибора - CurrentDtime.
        /// </summary>
        public void OnSetTimeButton()
        {
            // The time is captured when the button is pressed, not when the job runs.
            DateTime time = CurrentDtime;
            Send(0, d => d.SetCurTime(time));
        }

        public void OnSetDevPCTimeButton()
        {
            Send(0, d => d.SetCurTime(DateTime.Now));
        }

        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unsubscribes first so that a later job, possibly started by another page, does not
            // reach this handler.
            driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            WorkProc_Type job = (WorkProc_Type)e.Result;
            try
            {
                switch (job)
                {
                    case WorkProc_Type.GetFCurValue:
                        // A protocol error is reported, but the values that were read are still
                        // applied.
                        if (driver.work_haserro) { driver.MSG(driver.InOutProtocol); }
                        Setvalue();
                        // With periodic reading on, the next pause is started; otherwise the port
                        // is closed. The follow-up messages below are shown in both cases.
                        if (IsPeriod) { Run(_BWorker); } else { Ready(); }
                        // Manual control leaves command at 1 so that later reads keep counting and
                        // checking the valve timer.
                        if (command == 1) { return; }
                        // Command 6 means the first Kv / AI point was written and asks for the
                        // second one. Command 7 shows only the coefficients.
                        if (command == 6 || command == 7)
                            Info((command == 6 ? "Необходимо провести калибровку\nво второй точке.\n\nТекущие коэффициенты\n" : "") + string.Format("A ={0}\nB={1}", A, B));
                        // For command 3, the check uses Rref[1] and the message says channel 2,
                        // because the index is command - 2 and the shown channel number is command
                        // - 1.
                        if (command >= 2 && command <= 5 && itsNewValueCoef(command - 2))
                            Info(string.Format("Канал {0}\nКоэффициент={1}", command - 1, Rref[command - 2]));
                        // Reset after reporting so later reads do not repeat the calibration
                        // messages.
                        command = 0;
                        break;
                    // CMD60 was accepted, so the page switches to manual-control mode with
                    // periodic reading and a counter reset to 0.
                    case WorkProc_Type.CMD60:
                        command = 1;
                        IsPeriod = true;
                        counter = 0;
                        Poll();
                        break;
                    case WorkProc_Type.CMD17:
                    case WorkProc_Type.CMD18:
                        // After a Kv / AI point write, the point records whether it was saved and
                        // counts each successful save.
                        if (command == 6 || command == 7)
                        {
                            GraduationPoint point = command == 6 ? min1 : max1;
                            point.WasSaveValid = !driver.work_haserro;
                            if (point.WasSaveValid) { point.SaveCount++; }
                        }
                        // With periodic reading off, a 10 s pause starts. Its completion sees
                        // command 2-7 and does one reread, and that read reports the new
                        // coefficients.
                        IsPeriod = false;
                        InterrogationPeriod.Value = 10;
                        Run(_BWorker);
                        break;
                    case WorkProc_Type.GetCurTime:
                        CurrentDtime = driver.DevSettingsBuffer.CurrentDtime;
                        StatusBar("Текущее время прибора " + CurrentDtime);
                        break;
                    case WorkProc_Type.SyncCurTime:
                        StatusBar("Синхронизация завершена");
                        break;
                    case WorkProc_Type.SetCurTime:
                        // After the clock is set, the driver's NeedsetCMD2 flag decides whether to
                        // warn that archives will have to be cleared.
                        if (driver.NeedsetCMD2) { Info("Необходимо будет удалить архивы"); }
                        break;
                    case WorkProc_Type.CMD22:
                        Info("При продолжении работы с прибором\nрекомендуется считать заново настройки.");
                        // Starts a fresh read right after the message.
                        Poll();
                        break;
                    case WorkProc_Type.CMD2:
                    case WorkProc_Type.CMD2_ext:
                    case WorkProc_Type.CMD20:
                    case WorkProc_Type.GetFlag:
                        // NeedWait comes from the device flag for GetFlag and from NeedsetCMD2 for
                        // the clear commands. While it is true, isreadingnow stays set and
                        // _BWorker_2 pauses before the flag is read again, repeating until the
                        // flag clears.
                        NeedWait = job == WorkProc_Type.GetFlag ? driver.FlagValue : driver.NeedsetCMD2;
                        isreadingnow = NeedWait;
                        if (NeedWait) { Run(_BWorker_2); }
                        else if (job != WorkProc_Type.GetFlag || driver.InOutProtocol.HasError) { driver.MSG(driver.InOutProtocol); }
                        else
                        {
                            // The flag read finished without error, so the port is closed and the
                            // user is told the job is done.
                            driver.IClose();
                            StatusBar("");
                            Info("Выполнено");
                        }
                        break;
                    case WorkProc_Type.CMD16:
                        command = 0;
                        AppContext.Instance.ErrorReportMSG("Перезагрузите прибор", "", MsgType.Warning);
                        break;
                    case WorkProc_Type.CMD33:
                        Info("Комманда перзагрузки\nотправлена на прибор");
                        break;
                    // The job is not one of this page's types, so the page is freed without
                    // applying values.
                    default:
                        // задание не этой страницы (драйвер был занят): опрос не начался
                        Ready();
                        break;
                }
            }
            catch (Exception err)
            {
                // Any exception while handling the result closes the port and clears the busy
                // flags before the message is shown.
                Ready();
                AppContext.Instance.ErrorReportMSG(err.Message, "", MsgType.Warning);
            }
        }

        private static void Run(BackgroundWorker worker)
        {
            // If the worker is already running a pause, this request is dropped and the current
            // pause continues.
            if (!worker.IsBusy) { worker.RunWorkerAsync(); }
        }

        private static void Info(string text)
        {
            AppContext.Instance.ErrorReportMSG(text, "", MsgType.Info);
        }

        private static void StatusBar(string text)
        {
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(text));
        }

        #endregion

        protected void DoEvents()
        {
            BaseDriver.DoEventsHandler();
        }

        protected void OnExit(object sender, EventArgs e)
        {
            // Flags are cleared before the cancels, so a pause that ends afterwards starts no new
            // read or flag check.
            isonexit = true;
            IsPeriod = false;
            isreadingnow = false;
            _BWorker.CancelAsync();
            _BWorker_2.CancelAsync();
        }

        protected void Ontype_SizLoad(object sender, EventArgs e)
        {
            // Sets type_Siz from the bool in the event argument.
            type_Siz = ElementEventArgs.GetBoolValueFromEventArg(e as ElementEventArgs);
        }

        protected void OnMaxTHodLoad(object sender, EventArgs e)
        {
            // Throws if the event argument is not an ElementEventArgs or its Value cannot be
            // converted to int.
            Tmax_hod = Convert.ToInt32(((ElementEventArgs)e).Value);
        }
    }
}
