/*
 * Shared base for device drivers. Each driver owns a cancellable BackgroundWorker whose DoWork and
 * RunWorkerCompleted handlers are virtual no-ops that subclasses override. The public job methods
 * start the worker through RunJob with a WorkProc_Type argument. The base also holds the exchange
 * protocol, re-subscribing to its PropertyChanged when the protocol is replaced. It keeps progress
 * properties that notify the UI, archive date ranges, and helpers that read registers in chunks of
 * at most 120. Many virtual members are empty or return defaults, so they do nothing for a driver
 * that does not override them.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using UEventPools;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Drivers
{
    /// <summary>
    /// Общая часть драйверов: фоновый процесс заданий, протоколы, прогресс, диапазоны архивов.
    /// </summary>
    public class BaseDriver : BaseModel, IDriver
    {
        /// <summary>
        /// Обработка очереди сообщений потока интерфейса, пока драйвер ждет остановки задания (задается при запуске).
        /// </summary>
        public static Action DoEventsHandler = () => Thread.Sleep(10);

        /// <summary>
        /// Assigned through InOutProtocol so that the PropertyChanged subscription follows the
        /// current object.
        /// </summary>
        protected IProtocol _InOutProtocol;
        protected bool _NeedVisibleProgress;
        private double _Current;
        private double _Min;
        private double _Max;
        private int _iCount;

        public DevID DevIDBuffer;
        protected string defaultpath;
        protected string defaultfilename = "work.dat";
        protected byte[] CRCCur;
        protected byte[] CRCPrev;
        protected byte[] CRCNew;
        protected byte[] settingsarray;
        protected WorkProc_Type curjob;
        protected bool isexit;

        public BaseDriver()
        {
            // OnCreate is virtual and called from the constructor, so an override runs before the
            // derived class's constructor body.
            OnCreate(false);
        }

        public BaseDriver(bool __isitUse)
        {
            OnCreate(__isitUse);
        }

        public virtual void OnCreate(bool isituse)
        {
            isitUse = isituse;
            WorkProc = new BackgroundWorker();
            WorkProc.WorkerSupportsCancellation = true;
            WorkProc.DoWork += WorkProc_DoWork;
            WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
        }

        public BackgroundWorker WorkProc { get; set; }
        public bool isitUse { get; set; }
        public ConnectionType TypeOfConnetion { get; set; }
        public virtual IProtocol WorkProtocol { get; set; }
        public string WorkFileName { get; set; }

        public IProtocol InOutProtocol
        {
            get { return _InOutProtocol; }
            set
            {
                // Unsubscribing first stops a replaced protocol from calling into this driver.
                // Assigning the same object unsubscribes and then resubscribes, so the handler
                // stays attached once.
                if (_InOutProtocol != null) _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged;
                _InOutProtocol = value;
                if (_InOutProtocol != null) _InOutProtocol.PropertyChanged += _Protocol_PropertyChanged;
            }
        }

        protected virtual void _Protocol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region Прогресс

        /// <summary>
        /// Progress values for the status bar; every setter raises PropertyChanged so bound views
        /// update.
        /// </summary>
        public double Current
        {
            get { return _Current; }
            set { _Current = value; OnPropertyChanged(() => Current); }
        }

        public double Min
        {
            get { return _Min; }
            set { _Min = value; OnPropertyChanged(() => Min); }
        }

        public double Max
        {
            get { return _Max; }
            set { _Max = value; OnPropertyChanged(() => Max); }
        }

        public int iCount
        {
            get { return _iCount; }
            set { _iCount = value; OnPropertyChanged(() => iCount); }
        }

        public bool NeedVisibleProgress
        {
            get { return _NeedVisibleProgress; }
            set { _NeedVisibleProgress = value; OnPropertyChanged(() => NeedVisibleProgress); }
        }

        public bool NeedVisibleLabel { get; set; }
        public bool NeedVisibleProgressToolTip { get; set; }

        #endregion

        #region Диапазоны архивов

        public DateTime StartJAS { get; set; }
        public DateTime StopJAS { get; set; }
        public DateTime StartNS { get; set; }
        public DateTime StopNS { get; set; }
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
        public bool IsRangeUseJAS { get; set; }
        public bool IsRangeUseNS { get; set; }
        public bool IsRangeUseHour { get; set; }

        #endregion

        #region Задания

        /// <summary>
        /// Запускает задание фонового процесса, если он свободен.
        /// </summary>
        protected void RunJob(WorkProc_Type job)
        {
            // RunWorkerAsync throws on a busy worker. This check avoids that, but the request is
            // dropped without any notice to the caller.
            if (WorkProc.IsBusy) return;
            // The job becomes e.Argument inside WorkProc_DoWork.
            WorkProc.RunWorkerAsync(job);
        }

        public void StopSettinsRead() { RunJob(WorkProc_Type.SettingsLoad); }
        public void SetSetting() { RunJob(WorkProc_Type.SaveToDev); }
        public void GetID_Info() { RunJob(WorkProc_Type.GetID_Info); }
        public void GetCurrentValue() { RunJob(WorkProc_Type.GetCurValue); }
        public void GetFCurrentValue() { RunJob(WorkProc_Type.GetFCurValue); }
        public void StatusFlagValue() { RunJob(WorkProc_Type.GetFlag); }
        public void CreateFile() { RunJob(WorkProc_Type.SaveToFile); }

        public void Iopen()
        {
            InOutProtocol.Open();
        }

        public void IClose()
        {
            InOutProtocol.Close();
        }

        protected virtual void WorkProc_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected void StopSetting(object sender, DoWorkEventArgs e)
        {
            // Echoes the job as the result so the completion handler can tell which job finished.
            e.Result = (WorkProc_Type)e.Argument;
        }

        protected virtual void ReadSystemSettings(object sender, DoWorkEventArgs e)
        {
        }

        public virtual void SetProtocol(ConnectionType Connect, IDev _dev) { }
        public virtual void MSG(IProtocol result) { }
        public virtual void GetSettings() { }
        public virtual void LoadDefaultSettings() { }
        public virtual void SetConnectParamToDev() { }
        public virtual void CopyTo() { }
        public virtual void SetSerNum(string Value) { }
        public virtual string ReadSerNum() { return string.Empty; }
        public virtual string ReadSerNum(ref byte[] tmp, uint offset) { return string.Empty; }
        public virtual bool getCRC(ref byte[] value) { return false; }
        public virtual void GetHourArchivRange() { }
        public virtual void GetHourArchiv() { }
        public virtual void GetNSArchivRange() { }
        public virtual void GetNSArchiv() { }
        public virtual void GetJASArchivRange() { }
        public virtual void GetJASArchiv() { }

        #endregion

        #region Помощники

        protected void DoEvents()
        {
            // The handler is static, so one replacement serves every driver. By default it sleeps
            // 10 ms.
            DoEventsHandler();
        }

        /// <summary>
        /// Версия прибора из 4 байт с позиции index.
        /// </summary>
        protected string convrtarraytodevversion(byte[] value, int index)
        {
            return string.Format("{0}.{1}.{2}.{3}", value[index], value[index + 1], value[index + 2], value[index + 3]);
        }

        /// <summary>
        /// Читает registrs регистров с start в value с позиции offset; возвращает позицию за прочитанным.
        /// </summary>
        protected int readpartofsetting(ref byte[] value, int offset, ushort start, ushort registrs)
        {
            byte[] tmparr = InOutProtocol.ReadBytesMassive_not_reopen(start, registrs);
            // Whether an error stops the read depends on the MSG override. The base MSG does
            // nothing, so the returned bytes are copied anyway.
            if (InOutProtocol.HasError) MSG(InOutProtocol);
            tmparr.CopyTo(value, offset);
            // Each register takes two bytes: reading 10 registers at offset 4 returns 24.
            return offset + registrs * 2;
        }

        /// <summary>
        /// Читает count регистров с start частями (не больше 120 регистров за обмен); ошибка обмена - исключение MSG.
        /// </summary>
        protected byte[] ReadRegisters(ushort start, int count)
        {
            // For count 250, the loop reads 120 registers from start, 120 from start+120 and 10
            // from start+240, at byte offsets 0, 240 and 480. A count of 0 returns an empty array
            // with no exchange.
            byte[] value = new byte[count * 2];
            for (int done = 0; done < count; done += 120)
                readpartofsetting(ref value, done * 2, (ushort)(start + done), (ushort)Math.Min(120, count - done));
            return value;
        }

        /// <summary>
        /// Выполняет обмен, открыв протокол, если он закрыт (и закрыв его после); открытый вызывающим остается открытым.
        /// </summary>
        protected void WithOpen(Action exchange)
        {
            // Checking first lets a nested WithOpen inside an open exchange neither reopen nor
            // close the port.
            bool wasOpen = InOutProtocol.IsActive();
            if (!wasOpen) InOutProtocol.Open();
            // The finally block closes the port even when the exchange throws.
            try { exchange(); }
            finally { if (!wasOpen) InOutProtocol.Close(); }
        }

        /// <summary>
        /// Сообщение в строку состояния.
        /// </summary>
        protected void StatusBar(string text)
        {
            // Listeners of OnStatusBarMsgCame receive the text inside ElementEventArgs.
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(text));
        }

        /// <summary>
        /// Читает registrs регистров с start в начало value; возвращает число прочитанных байт.
        /// </summary>
        protected int readpartofsetting_notcopy(ref byte[] value, int offset, ushort start, ushort registrs)
        {
            // The offset argument is ignored: data always lands at position 0. The result is
            // registrs*2, because the base returns 0 + registrs*2.
            return readpartofsetting(ref value, 0, start, registrs);
        }

        #endregion
    }
}
