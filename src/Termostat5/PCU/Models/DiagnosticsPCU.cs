/*
 * Runs the BUN diagnostics page as a chain of driver jobs started through the base job model. Each
 * job's result arrives in Completed or Failed. Completed closes the port for every job except
 * identification, copies driver buffers into the bound properties, and picks the next step.
 * Polling goes identification, then a current-value read, then a background wait of Period
 * seconds, whose completion starts the next read. Clearing IsReading breaks the chain at its next
 * link; this happens on stop, before any one-shot command, on a failed job and on the exit event.
 */
namespace Termostat5.PCU.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;
    using Termostat.Common.DATA.PCU;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers.PCU.Drivers;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель диагностики БУН: опрос заводских и диагностических значений, заводской номер, сброс настроек,
    /// стандартные настройки, калибровка таймера и точек тока.
    /// </summary>
    public class DiagnosticsPCU : PcuJobModel
    {
        /// <summary>
        /// The worker only sleeps. It serves as a cancellable timer between polls, and the
        /// completion handler set in the constructor starts the next read.
        /// </summary>
        protected BackgroundWorker _BWorker;
        private bool _IsReading;
        private string _SerNum, _NewSerNum, _VersPO, _CRCPO, _CRCMH, _TimerK;
        private ObservableCollection<DiagChannelPCU> _Channels = new ObservableCollection<DiagChannelPCU>();

        public DiagnosticsPCU(int __point) : base(__point)
        {
            // Defaults are a 3-second poll period, channel 1, and calibration points of 4 and 20.
            Period = 3;
            Channel = 1;
            Point1 = 4;
            Point2 = 20;
            _BWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _BWorker.DoWork += _BWorker_DoWork;
            // RunWorkerCompleted also fires after a cancellation, so this IsReading check is what
            // keeps a stopped poll from reading once more.
            _BWorker.RunWorkerCompleted += (s, e) => { if (IsReading) Read(); };
            // On program exit the flag is cleared and the wait is cancelled, so no further read is
            // started.
            Singleton<AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
        }

        #region Props

        /// <summary>
        /// Идет опрос
        /// </summary>
        public bool IsReading
        {
            get { return _IsReading; }
            set { _IsReading = value; OnPropertyChanged(() => IsReading); }
        }

        /// <summary>
        /// Период опроса, с
        /// </summary>
        public int Period { get; set; }

        public string SerNum
        {
            get { return _SerNum; }
            set { _SerNum = value; OnPropertyChanged(() => SerNum); }
        }

        /// <summary>
        /// Новый заводской номер
        /// </summary>
        public string NewSerNum
        {
            get { return _NewSerNum; }
            set { _NewSerNum = value; OnPropertyChanged(() => NewSerNum); }
        }

        public string VersPO
        {
            get { return _VersPO; }
            set { _VersPO = value; OnPropertyChanged(() => VersPO); }
        }

        public string CRCPO
        {
            get { return _CRCPO; }
            set { _CRCPO = value; OnPropertyChanged(() => CRCPO); }
        }

        public string CRCMH
        {
            get { return _CRCMH; }
            set { _CRCMH = value; OnPropertyChanged(() => CRCMH); }
        }

        /// <summary>
        /// Константа таймера
        /// </summary>
        public string TimerK
        {
            get { return _TimerK; }
            set { _TimerK = value; OnPropertyChanged(() => TimerK); }
        }

        public ObservableCollection<DiagChannelPCU> Channels
        {
            get { return _Channels; }
            set { _Channels = value; OnPropertyChanged(() => Channels); }
        }

        /// <summary>
        /// Канал калибровки (1-5) и токи точек калибровки, мА
        /// </summary>
        public int Channel { get; set; }
        public float Point1 { get; set; }
        public float Point2 { get; set; }

        #endregion Props

        /// <summary>
        /// Запускает задание на открытом порту (идентификация открывает порт сама).
        /// </summary>
        protected bool StartOpen(WorkProc_Type job, Action<DriverPCU> start)
        {
            return Start(job, d =>
            {
                // A port opened here is closed again in Completed or Failed, which skip the close
                // for the same identification job.
                if (job != WorkProc_Type.GetID_Info) d.Iopen();
                start(d);
            });
        }

        protected void OnExit(object sender, EventArgs e)
        {
            IsReading = false;
            _BWorker.CancelAsync();
        }

        protected void _BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Sleeping in 50 ms steps lets a cancel take effect within about 50 ms; with Period 3
            // the loop runs up to 60 steps.
            for (int wait = 0; wait < Period * 1000 && !_BWorker.CancellationPending; wait += 50)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Старт и остановка опроса
        /// </summary>
        public void InjectStopOnClick()
        {
            if (IsReading)
            {
                IsReading = false;
                _BWorker.CancelAsync();
                return;
            }
            IsReading = true;
            // Polling begins with identification, and Completed then chains into Read. If Start
            // does not accept the job, the flag is reset so the page does not show a poll that
            // never runs.
            if (!StartOpen(WorkProc_Type.GetID_Info, d => d.GetID_Info())) IsReading = false;
        }

        protected void Read()
        {
            if (!StartOpen(WorkProc_Type.GetFCurValue, d => d.GetFCurrentValue())) IsReading = false;
        }

        /// <summary>
        /// Записать новый заводской номер
        /// </summary>
        public void SerNumChanged()
        {
            // The length is checked as the Windows-1251 byte count of the trimmed text, so 1 to 12
            // single-byte characters pass. Empty or whitespace-only input is rejected.
            if (string.IsNullOrWhiteSpace(NewSerNum) || System.Text.Encoding.GetEncoding(1251).GetByteCount(NewSerNum.Trim()) > 12)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Заводской номер - от 1 до 12 символов", "Заводской номер", MsgType.Warning);
                return;
            }
            // Stopping the poll first means a pending wait will not start a read after the
            // command.
            IsReading = false;
            StartOpen(WorkProc_Type.CMD22, d => d.SetSerNum(NewSerNum.Trim()));
        }

        /// <summary>
        /// Сброс на заводские настройки
        /// </summary>
        public void SetStandartSettings()
        {
            // The question yields true only on a yes answer. When no message handler is set,
            // ErrorReportMSG returns true and the reset goes ahead without asking.
            if (!Singleton<AppContext>.Instance.ErrorReportMSG("Сбросить настройки БУН на заводские?", "Сброс настроек", MsgType.Question)) return;
            IsReading = false;
            StartOpen(WorkProc_Type.CMD66, d => d.SetStandartSettings());
        }

        /// <summary>
        /// Стандартные настройки
        /// </summary>
        public void SetStandartSettings21()
        {
            if (!Singleton<AppContext>.Instance.ErrorReportMSG("Установить стандартные настройки БУН?", "Стандартные настройки", MsgType.Question)) return;
            IsReading = false;
            StartOpen(WorkProc_Type.CMD21, d => d.SetStandartSettings21());
        }

        /// <summary>
        /// Калибровка таймера
        /// </summary>
        public void CalibrateTime()
        {
            IsReading = false;
            StartOpen(WorkProc_Type.TimePress, d => d.CalibrateT());
        }

        /// <summary>
        /// Калибровка точки тока канала Channel: 0 - Point1, 1 - Point2
        /// </summary>
        public void CalibratePoint(int num)
        {
            if (Channel < 1 || Channel > 5)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Номер канала - от 1 до 5", "Калибровка", MsgType.Warning);
                return;
            }
            IsReading = false;
            // Any num other than 0 selects Point2, so CalibratePoint(1) with the defaults sends
            // 20. The channel is passed 0-based, so channel 1 becomes index 0.
            float current = num == 0 ? Point1 : Point2;
            StartOpen(WorkProc_Type.CMD18, d => d.CalibrateP(Channel - 1, current));
        }

        /// <summary>
        /// Значения из буферов драйвера
        /// </summary>
        protected void SetValues()
        {
            FactorySettingsPCU f = driver.FSettings;
            CurrentValuePCU_D v = driver.BufferCurrent_L;
            // Nothing is shown until both the factory settings and the current buffer have been
            // filled.
            if (f == null || v == null) return;
            SerNum = f.sn;
            TimerK = v.TimerK.ToString();
            ObservableCollection<DiagChannelPCU> channels = new ObservableCollection<DiagChannelPCU>();
            for (int i = 0; i < 5; i++)
            {
                // The current is (adc * K + B) / 1e6, computed in double so the product of two
                // uints cannot wrap. For example, adc 1000, K 12000 and B -2000000 give 10.000.
                double current = (v.adc[i] * (double)f.K[i] + f.B[i]) / 1e6;
                channels.Add(new DiagChannelPCU { N = i + 1, Adc = v.adc[i], K = f.K[i], B = f.B[i], Current = current.ToString("0.000"), P = v.Current.P[i].ToString("0.00") });
            }
            // The collection is replaced as a whole, so one change notification refreshes the
            // table.
            Channels = channels;
        }

        protected override void Failed(WorkProc_Type job)
        {
            IsReading = false;
            // The port is closed on failure just as on success, again except for identification.
            if (job != WorkProc_Type.GetID_Info) driver.IClose();
        }

        protected override void Completed(WorkProc_Type job)
        {
            if (job != WorkProc_Type.GetID_Info) driver.IClose();
            switch (job)
            {
                case WorkProc_Type.GetID_Info:
                    VersPO = driver.DevIDBuffer.versDevPO;
                    CRCPO = driver.DevIDBuffer.CRCPO;
                    CRCMH = driver.DevIDBuffer.CRCMH;
                    SerNum = driver.DevIDBuffer.SerNum;
                    // Identification leads into a value read only while polling. After a
                    // serial-number write or a reset, IsReading is already false, so only the
                    // identity fields refresh.
                    if (IsReading) Read();
                    break;
                case WorkProc_Type.GetFCurValue:
                    SetValues();
                    // The next read starts only after the Period wait completes.
                    if (IsReading) _BWorker.RunWorkerAsync();
                    break;
                case WorkProc_Type.CMD22:
                case WorkProc_Type.CMD66:
                    // Re-reading identification shows the serial number and checksums the device
                    // now reports.
                    StartOpen(WorkProc_Type.GetID_Info, d => d.GetID_Info());
                    break;
                case WorkProc_Type.CMD21:
                    // A true driver.NeedsetCMD2 is taken as success; anything else is reported as
                    // a failed send.
                    if (driver.NeedsetCMD2)
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Стандартные настройки установлены"));
                    else
                        Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка отправки команды на прибор", "Стандартные настройки", MsgType.Warning);
                    break;
                case WorkProc_Type.TimePress:
                    // The constant shown is the value from before calibration, marked as still in
                    // progress.
                    TimerK = driver.TimeKBeforeCalibration + " (идет калибровка)";
                    break;
            }
        }
    }
}
