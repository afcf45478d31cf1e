/*
 * Reads current values from one device driver, either once per click or repeatedly, and turns each
 * reading into five chart series plus a newest-first list. A start click opens the driver chosen
 * by point from the global connection and asks it for a value. When the driver's WorkProc
 * finishes, WorkProc_RunWorkerCompleted stores the reading through Setvalue. If IsPeriod is set,
 * it then starts _BWorker, which only waits InterrogationPeriod seconds before its completion
 * handler asks for the next value. The loop ends when isreadingnow is cleared, a read fails or the
 * device reports no link; these paths close the driver, restore the isnblock, isnblockbutton and
 * LoadArhiveNow flags and fire onCurrentLoading with false.
 */
using System;
using System.Threading;
using System.ComponentModel;
using Unversal.Interfaces;
using UEventPools;

using Termostat.Common;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Termostat.ContentClasess;
using Termostat.units;
using Termostat.Unit;

using Termostat5.PCU.Unit;

using Termostat.Drivers.PCU.Drivers;

using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Linq;

using System.Collections.ObjectModel;

using Termostat.Win;
using Termostat.Common.DATA.PCU;
using System.Windows.Media;

namespace Termostat.PCU.Models
{
    public class CurrentElementsModelPCU : Termostat.Common.BaseModel
    {
        protected int indexarray;//для счета номера массива в извне сетевой конфигурации.
        /// <summary>
        /// Sizes both static flag arrays below.
        /// </summary>
        protected const int hCount = 2;
        /// <summary>
        /// Static, so all instances share these arrays, and every constructor call replaces them
        /// with fresh all-false arrays of hCount entries.
        /// </summary>
        public static Boolean[] HASError_CEM;
        public static Boolean[] HASChanged_CEM;
        /// <summary>
        /// When true, each successful read schedules the next one after the interrogation delay;
        /// when false, a start click performs a single read.
        /// </summary>
        protected Boolean _IsPeriod = false;
        protected Boolean _IsH = false;
        public int point;//номер любого прибора, к которому будут обращаться в драйвере
        protected string[] Descriptions;
        protected System.Windows.Media.Pen[] Pens;
        /// <summary>
        /// True from the start click until the cycle stops; cleared by a stop click, by the delay
        /// worker's cancellation branch or by StopReading. _BWorker's completion handler checks it
        /// to choose between the next read and shutdown.
        /// </summary>
        protected Boolean _isreadingnow;
        /// <summary>
        /// True while a read cycle runs and false once it ends; _isnblock moves the opposite way,
        /// false during reading and true when idle.
        /// </summary>
        protected Boolean _isnblockbutton;
        protected Boolean _isnblock;
        /// <summary>
        /// Set by OnExit and never reset; once true, getCurValue and InjectStopOnClick return
        /// without starting anything.
        /// </summary>
        protected Boolean isonexit;
        /// <summary>
        /// Setvalue points this at the newest reading; AllError reads its ns.
        /// </summary>
        private Termostat5.PCU.Unit.CurrentValuePCU _select;
        /// <summary>
        /// Handed to the summary window that AllError opens.
        /// </summary>
        Termostat.Common.DATA.PCU.StatusTranslator Translator = new Termostat.Common.DATA.PCU.StatusTranslator();
        /// <summary>
        /// Does no device I/O: it only sleeps through the interrogation period so that its
        /// completion can trigger the next read.
        /// </summary>
        protected BackgroundWorker _BWorker;
        /// <summary>
        /// Uses point 3, the one point value for which Setvalue skips its link-flag check.
        /// </summary>
        public CurrentElementsModelPCU()
        {
            point = 3;
            indexarray = 0;
            HASError_CEM = new Boolean[hCount];
            HASChanged_CEM = new Boolean[hCount];

            // All five series flags start true.
            P1 = true; P2 = true; P3 = true; P4 = true; P5 = true;

            // indexarray++ gives PointCount index 0 and InterrogationPeriod index 1; a change to
            // either value recomputes step through _eHAS_Changed.
            PointCount = new IntContent(50, "Количество точек", 50, 2000, indexarray++);
            PointCount.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(_eHAS_Changed);
            InterrogationPeriod = new IntContent(3, "Период чтения", 3, 1000, indexarray++);
            InterrogationPeriod.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(_eHAS_Changed);
            // Idle state: not reading, isnblock true, button flag false.
            isreadingnow = false;
            isnblock = true;
            isnblockbutton = false;
            // Assigning through the Values setter also sets select, which is null here because the
            // new collection is empty.
            Values = new ObservableCollection<CurrentValuePCU>();
            Value1 = new ObservableDataSource<GraphPoint>();
            Value2 = new ObservableDataSource<GraphPoint>();
            Value3 = new ObservableDataSource<GraphPoint>();
            Value4 = new ObservableDataSource<GraphPoint>();
            Value5 = new ObservableDataSource<GraphPoint>();
            IsReading = false;
            _BWorker = new BackgroundWorker();
            // Needed because OnExit and the stop click call CancelAsync, which throws
            // InvalidOperationException when the worker does not support cancellation.
            _BWorker.WorkerSupportsCancellation = true;
            _BWorker.DoWork += _BWorker_DoWork;
            _BWorker.RunWorkerCompleted += _BWorker_RunWorkerCompleted;

            // Going through LoadArhiveNow also sets IsReading and raises change notifications for
            // both names.
            LoadArhiveNow = false;

            // Registers OnExit with the application event pool so that shutdown blocks new reads
            // and cancels a pending wait.
            Singleton<Termostat.units.AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), new UEventPools.MulticastDelegate(OnExit));
            isonexit = false;


            // One pen of width 3 per series; D1Pen to D5Pen expose them by index.
            Pens = new Pen[5];
            Pens[0] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFF34336")), 3);
            Pens[1] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF367BF3")), 3);
            Pens[2] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFF3AE36")), 3);
            Pens[3] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF3BC141")), 3);
            Pens[4] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF593BC1")), 3);
            // Five slots, but SetDescriptions fills only the first four; slot 4 stays null and no
            // D property reads it.
            Descriptions = new string[5];

            IsH = false;

            SetDescriptions();
        }
        /// <summary>
        /// Read in WorkProc_RunWorkerCompleted after every successful read, so a change made
        /// mid-cycle decides what follows the next reading; Setvalue clears it when the link flag
        /// is missing.
        /// </summary>
        public Boolean IsPeriod
        {
            get { return _IsPeriod; }
            set
            {
                _IsPeriod = value;
                OnPropertyChanged(() => IsPeriod);
            }
        }
        public Boolean IsH
        {
            get { return _IsH; }
            set
            {
                _IsH = value;
                OnPropertyChanged(() => IsH);
            }
        }
        /// <summary>
        /// Same setup as the default constructor, but binds the model to the driver slot _point in
        /// the connection's DevDrivers.
        /// </summary>
        public CurrentElementsModelPCU(int _point)
        {
            point = _point;
            indexarray = 0;
            HASError_CEM = new Boolean[hCount];
            HASChanged_CEM = new Boolean[hCount];

            P1 = true; P2 = true; P3 = true; P4 = true; P5 = true;

            PointCount = new IntContent(50, "Количество точек", 50, 2000, indexarray++);
            PointCount.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(_eHAS_Changed);
            InterrogationPeriod = new IntContent(3, "Период чтения", 3, 1000, indexarray++);
            InterrogationPeriod.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(_eHAS_Changed);
            isreadingnow = false;
            isnblock = true;
            isnblockbutton = false;
            Values = new ObservableCollection<CurrentValuePCU>();
            Value1 = new ObservableDataSource<GraphPoint>();
            Value2 = new ObservableDataSource<GraphPoint>();
            Value3 = new ObservableDataSource<GraphPoint>();
            Value4 = new ObservableDataSource<GraphPoint>();
            Value5 = new ObservableDataSource<GraphPoint>();
            IsReading = false;
            _BWorker = new BackgroundWorker();
            _BWorker.WorkerSupportsCancellation = true;
            _BWorker.DoWork += _BWorker_DoWork;
            _BWorker.RunWorkerCompleted += _BWorker_RunWorkerCompleted;

            LoadArhiveNow = false;

            Singleton<Termostat.units.AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), new UEventPools.MulticastDelegate(OnExit));
            isonexit = false;


            Pens = new Pen[5];
            Pens[0] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFF34336")), 3);
            Pens[1] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF367BF3")), 3);
            Pens[2] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFF3AE36")), 3);
            Pens[3] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF3BC141")), 3);
            Pens[4] = new Pen(new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF593BC1")), 3);
            Descriptions = new string[5];

            IsH = false;

            SetDescriptions();
        }
        /// <summary>
        /// Overwrites the first four labels in place and raises a change under the name
        /// Descriptions. The D1D to D4D getters read this same array and return the new text, but
        /// their own change notifications are not raised here.
        /// </summary>
        protected void SetDescriptions()
        {
            Descriptions[0] = "T11";
            Descriptions[1] = "T21";
            Descriptions[2] = "Tпм";
            Descriptions[3] = "Tнв";
            OnPropertyChanged(() => Descriptions);
        }
        /// <summary>
        /// Alternative label set for the same four slots, raised under the same name.
        /// </summary>
        protected void SetDescriptions_2()
        {
            Descriptions[0] = "T3";
            Descriptions[1] = "T4";
            Descriptions[2] = "T1";
            Descriptions[3] = "T2";
            OnPropertyChanged(() => Descriptions);
        }


        /// <summary>
        /// Slot 0 of Descriptions, the same array that SetDescriptions and SetDescriptions_2
        /// rewrite.
        /// </summary>
        public string D1D
        {
            get { return Descriptions[0]; }
            set
            {
                Descriptions[0] = value;
                OnPropertyChanged(() => D1D);
            }
        }
        public string D2D
        {
            get { return Descriptions[1]; }
            set
            {
                Descriptions[1] = value;
                OnPropertyChanged(() => D2D);
            }
        }
        public string D3D
        {
            get { return Descriptions[2]; }
            set
            {
                Descriptions[2] = value;
                OnPropertyChanged(() => D3D);
            }
        }
        public string D4D
        {
            get { return Descriptions[3]; }
            set
            {
                Descriptions[3] = value;
                OnPropertyChanged(() => D4D);
            }
        }

        /// <summary>
        /// Pens[0], the pen for the first series; D2Pen to D5Pen map to indexes 1 to 4.
        /// </summary>
        public Pen D1Pen
        {
            get { return Pens[0]; }
            set
            {
                Pens[0] = value;
                OnPropertyChanged(() => D1Pen);
            }
        }
        public Pen D2Pen
        {
            get { return Pens[1]; }
            set
            {
                Pens[1] = value;
                OnPropertyChanged(() => D2Pen);
            }
        }
        public Pen D3Pen
        {
            get { return Pens[2]; }
            set
            {
                Pens[2] = value;
                OnPropertyChanged(() => D3Pen);
            }
        }
        public Pen D4Pen
        {
            get { return Pens[3]; }
            set
            {
                Pens[3] = value;
                OnPropertyChanged(() => D4Pen);
            }
        }
        public Pen D5Pen
        {
            get { return Pens[4]; }
            set
            {
                Pens[4] = value;
                OnPropertyChanged(() => D5Pen);
            }
        }
        /// <summary>
        /// Written both from the UI side and from _BWorker's DoWork thread.
        /// </summary>
        public Boolean isreadingnow
        {
            get { return _isreadingnow; }
            set
            {
                _isreadingnow = value;
                OnPropertyChanged(() => isreadingnow);
            }
        }
        public Boolean isnblockbutton
        {
            get { return _isnblockbutton; }
            set
            {
                _isnblockbutton = value;
                OnPropertyChanged(() => isnblockbutton);
            }
        }
        public Boolean isnblock
        {
            get { return _isnblock; }
            set
            {
                _isnblock = value;
                OnPropertyChanged(() => isnblock);
            }
        }
        /// <summary>
        /// Cancelling a pending wait makes DoWork take its cancel branch, which clears
        /// isreadingnow, so the completion handler closes the driver instead of reading again. A
        /// driver read that is already running is not cancelled here.
        /// </summary>
        protected virtual void OnExit(object sender, EventArgs e)
        {
            isonexit = true;

            if (_BWorker.IsBusy)
            {
                 _BWorker.CancelAsync();
            }
        }
        /// <summary>
        /// Waits InterrogationPeriod seconds in 50 ms sleeps and checks for cancellation before
        /// each sleep, so a stop takes effect within about one step. For example, a period of 3
        /// gives a timeout of 3000 ms, which is 60 sleeps. A timeout return leaves isreadingnow
        /// true, so the completion handler starts the next read; the cancel branch clears it, so
        /// the completion handler shuts down.
        /// </summary>
        protected virtual void _BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            isnblockbutton = true;

            int timeout = InterrogationPeriod.Value * 1000;
            int step = 50;
            // flag never changes, so the loop ends only through the two returns below.
            Boolean flag = true;
            int wait_time = 0;
            while (flag)
            {
                if (_BWorker.CancellationPending)
                {
                    isreadingnow = false;
                    return;
                }
                if (wait_time >= timeout)
                {
                    return;
                }
                Thread.Sleep(step);
                wait_time += step;

            }

        }
        public Termostat5.PCU.Unit.CurrentValuePCU select
        {
            get { return _select; }
            set
            {
                _select = value;
                OnPropertyChanged(() => select);
            }
        }
        /// <summary>
        /// Opens a modal window for the selected reading's ns; select is null until at least one
        /// reading has been stored.
        /// </summary>
        internal void AllError()
        {
            new SumNSParsWindow(Translator, select.ns).ShowDialog();
        }
        /// <summary>
        /// Empties the five series from the head and clears the reading list. It relies on all five
        /// series having equal length, which Setvalue and ReadValue keep by appending to and
        /// trimming all five together. Values.Clear bypasses the Values setter, so select keeps its
        /// previous reading. The notifications raised afterwards are PropertyChanging, not
        /// PropertyChanged.
        /// </summary>
        public virtual void Clear()
        {
            // The count is captured first because the collection shrinks inside the loop.
            int count = Value1.Collection.Count;
            for (int i = 0; i < count; i++)
            {
                Value1.Collection.RemoveAt(0);
                Value2.Collection.RemoveAt(0);
                Value3.Collection.RemoveAt(0);
                Value4.Collection.RemoveAt(0);
                Value5.Collection.RemoveAt(0);

            }
            Values.Clear();
            OnPropertyChanging(() => Value1);
            OnPropertyChanging(() => Value2);
            OnPropertyChanging(() => Value3);
            OnPropertyChanging(() => Value4);
            OnPropertyChanging(() => Value5);
            OnPropertyChanging(() => Values);
        }

        /// <summary>
        /// Starts one read: resolves the driver, attaches the completion handler, fires
        /// onCurrentLoading with true, opens the device and requests a value. The result arrives
        /// later in WorkProc_RunWorkerCompleted. Any exception, for example driver.WorkProc on a
        /// null driver from getdriver, is reported and ends the cycle through StopReading.
        /// </summary>
        protected void getCurValue()
        {
            try
            {
                if (isonexit)
                {
                    return;
                }
                var driver = (DriverPCU)getdriver();
                // Attached on every cycle; WorkProc_RunWorkerCompleted and StopReading detach it,
                // which keeps one subscription per read.
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
                Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent("onCurrentLoading", new ElementEventArgs(true));
                // Checked again after the loading event has fired, so a shutdown flagged in the
                // meantime skips opening the device.
                if (isonexit)
                {
                    return;
                }
                driver.Iopen();
                driver.GetCurrentValue();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG(ex.Message, "", MsgType.Error);
                // The driver is looked up again here; StopReading accepts null.
                StopReading((DriverPCU)getdriver());
            }

        }

        /// <summary>
        /// Runs after each delay. If isreadingnow is still true, it requests the next value;
        /// otherwise a stop click or cancellation happened, so it closes the driver, restores the
        /// idle flags and fires onCurrentLoading with false. The WorkProc handler was already
        /// detached before the delay started, so there is nothing to detach here.
        /// </summary>
        protected virtual void _BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var driver = (DriverPCU)getdriver();
            if (isreadingnow)
            {
                getCurValue();
            }
            else
            {
                driver.IClose();
                isnblockbutton = false;
                LoadArhiveNow = false;
                isnblock = true;
                Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent("onCurrentLoading", new ElementEventArgs(false));
            }
        }

        /// <summary>
        /// Остановка чтения после ошибки: страница снова готова к чтению.
        /// </summary>
        private void StopReading(DriverPCU driver)
        {
            // The ?. operators let a null driver from getdriver pass through; removing a handler
            // that is not attached leaves the event unchanged. The flags that follow return the
            // model to the same idle state the constructors set.
            driver?.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            driver?.IClose();
            LoadArhiveNow = false;
            isreadingnow = false;
            isnblock = true;
            isnblockbutton = false;
            Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent("onCurrentLoading", new ElementEventArgs(false));
        }

        /// <summary>
        /// Routes the driver's completion: an error or a cancellation is reported and stops the
        /// cycle, and a GetCurValue result is stored and either continued or finished. Any other
        /// result leaves the handler attached and the state unchanged. e.Result is unboxed to
        /// WorkProc_Type, so a null or another type throws into the catch below, which also stops
        /// the cycle.
        /// </summary>
        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var driver = (DriverPCU)getdriver();
            try
            {
                if (e == null) return;

                if (e.Error != null)
                {
                    Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG(e.Error.Message, "", MsgType.Error);
                    StopReading(driver);
                }
                else if (e.Cancelled)
                {
                    Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG("Чтение прервано", "", MsgType.Error);
                    StopReading(driver);
                }
                else if (WorkProc_Type.GetCurValue == (WorkProc_Type)e.Result)
                {
                    // Detached before the next cycle because getCurValue attaches the handler
                    // again; keeping it would make it run twice per read.
                    driver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
                    // A flag set on the driver side ends the cycle without storing a reading and
                    // without a message of its own.
                    if (driver.work_haserro)
                    {
                        StopReading(driver);
                        return;
                    }
                    // Setvalue can clear IsPeriod when the link is missing, so the check below
                    // then takes the single-read branch and closes the driver.
                    Setvalue();
                    if (IsPeriod)
                    {
                        // RunWorkerAsync throws if the worker is still busy; the catch below then
                        // stops reading.
                        _BWorker.RunWorkerAsync();
                    }
                    else
                    {
                        // Single-read finish: the same reset as StopReading, without detaching,
                        // since the handler is already detached above.
                        driver.IClose();
                        LoadArhiveNow = false;
                        isreadingnow = false;
                        isnblock = true;
                        isnblockbutton = false;
                        Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent("onCurrentLoading", new ElementEventArgs(false));
                    }




                }
            }
            catch (Exception ex)
            {
                Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG(ex.Message, "", MsgType.Error);
                StopReading(driver);
            }

        }
        /// <summary>
        /// Decodes driver.BufferCurrent into a reading. If bit 0 of its flag is clear and point is
        /// not 3, it reports the missing link, turns off IsPeriod, closes the driver and returns
        /// without storing anything. Otherwise it adds one point per series at Dtime from P[0] to
        /// P[4], so P must hold at least five values. It then puts the reading at the head of
        /// Values, selects it, trims the series and fires CurrentValueValidate.
        /// </summary>
        protected virtual void Setvalue()
        {
            var driver = (DriverPCU)getdriver();
            var curvalue = new CurrentValuePCU(driver.BufferCurrent);
            if (!BConverter.GetBit(curvalue.flag, 0) && point != 3)
            {
                Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG("Чтение прервано\nСвязь отсутствует", "Связь отсутствует", MsgType.Error);
                IsPeriod = false;
                driver.IClose();
                return;
            }

            try
            {
                // Points are queued through the main window's dispatcher; any exception in this
                // block is swallowed, so the list update below still runs.
                Value1.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[0]));
                Value2.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[1]));
                Value3.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[2]));
                Value4.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[3]));
                Value5.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[4]));
            }
            catch
            { }
            // Add followed by Move to index 0 keeps the list newest-first; readings A, B and C end
            // up as [C, B, A].
            Values.Add(curvalue);
            Values.Move(Values.IndexOf(curvalue), 0);

            select = Values.FirstOrDefault();
            // Drops one oldest point from every series when Value1 exceeds PointCount. If
            // PointCount is lowered, for example from 200 to 50, the series shrink by one point
            // per reading rather than all at once. Values itself is never trimmed here.
            if (Value1.Collection.Count > PointCount.Value)
            {
                Value1.Collection.RemoveAt(0);
                Value2.Collection.RemoveAt(0);
                Value3.Collection.RemoveAt(0);
                Value4.Collection.RemoveAt(0);
                Value5.Collection.RemoveAt(0);

                OnPropertyChanging(() => Value1);
                OnPropertyChanging(() => Value2);
                OnPropertyChanging(() => Value3);
                OnPropertyChanging(() => Value4);
                OnPropertyChanging(() => Value5);
            }
            Singleton<Termostat.units.AppContext>.Instance.Eventpool.FireEvent("CurrentValueValidate", new ElementEventArgs(0));
        }

        /// <summary>
        /// Both operands are int, so the quotient is truncated before it is stored in the double: a
        /// period of 1000 and a count of 50 give 20, and any period smaller than the count gives 0.
        /// </summary>
        protected void _eHAS_Changed(Object sender, UEventPools.ElementEventArgs eventArgs)
        {
            step = InterrogationPeriod.Value / PointCount.Value;
        }

        public ObservableDataSource<GraphPoint> Value1
        {
            get { return _Value1; }
            set
            {
                _Value1 = value;
                OnPropertyChanged(() => Value1);
            }
        }
        public ObservableDataSource<GraphPoint> Value2
        {
            get { return _Value2; }
            set
            {
                _Value2 = value;
                OnPropertyChanged(() => Value2);
            }
        }
        public ObservableDataSource<GraphPoint> Value3
        {
            get { return _Value3; }
            set
            {
                _Value3 = value;
                OnPropertyChanged(() => Value3);
            }
        }
        public ObservableDataSource<GraphPoint> Value4
        {
            get { return _Value4; }
            set
            {

                _Value4 = value;
                OnPropertyChanged(() => Value4);
            }
        }
        public ObservableDataSource<GraphPoint> Value5
        {
            get { return _Value5; }
            set
            {
                _Value5 = value;
                OnPropertyChanged(() => Value5);
            }
        }

        /// <summary>
        /// Looks up "iConnection" in the global properties and returns the driver in slot point. It
        /// returns null when there is no connection or the slot is empty; callers cast the result
        /// to DriverPCU.
        /// </summary>
        private IDriver getdriver()
        {
            var connection = (IConnection)Singleton<Termostat.units.AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            if (connection == null || connection.DevDrivers[point] == null)
            {
                return null;
            }
            else return connection.DevDrivers[point];
        }

        /// <summary>
        /// Stores a reading in the same way as Setvalue, but without the link-flag check, without
        /// updating select and without firing CurrentValueValidate.
        /// </summary>
        protected void ReadValue()
        {

            var curvalue = new CurrentValuePCU(((DriverPCU)getdriver()).BufferCurrent);
            try
            {
                Value1.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[0]));
                Value2.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[1]));
                Value3.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[2]));
                Value4.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[3]));
                Value5.AppendAsync(System.Windows.Application.Current.MainWindow.Dispatcher, new GraphPoint(curvalue.Dtime, curvalue.P[4]));
            }
            catch
            { }
            Values.Add(curvalue);
            Values.Move(Values.IndexOf(curvalue), 0);
            if (Value1.Collection.Count > PointCount.Value)
            {
                Value1.Collection.RemoveAt(0);
                Value2.Collection.RemoveAt(0);
                Value3.Collection.RemoveAt(0);
                Value4.Collection.RemoveAt(0);
                Value5.Collection.RemoveAt(0);
                OnPropertyChanging(() => Value1);
                OnPropertyChanging(() => Value2);
                OnPropertyChanging(() => Value3);
                OnPropertyChanging(() => Value4);
                OnPropertyChanging(() => Value5);
            }
        }
        /// <summary>
        /// Given in seconds; DoWork multiplies it by 1000 at the start of each wait, so a change
        /// applies from the next wait.
        /// </summary>
        public IntContent InterrogationPeriod
        {
            get { return _InterrogationPeriod; }
            set
            {
                _InterrogationPeriod = value;
                OnPropertyChanged(() => InterrogationPeriod);
            }
        }
        /// <summary>
        /// The series length cap that Setvalue and ReadValue enforce.
        /// </summary>
        public IntContent PointCount
        {
            get { return _PointCount; }
            set
            {
                _PointCount = value;
                OnPropertyChanged(() => PointCount);
            }
        }
        public Boolean P1
        {
            get { return _P1; }
            set
            {
                _P1 = value;
                OnPropertyChanged(() => P1);
            }
        }
        public Boolean P2
        {
            get { return _P2; }
            set
            {
                _P2 = value;
                OnPropertyChanged(() => P2);
            }
        }
        public Boolean P3
        {
            get { return _P3; }
            set
            {
                _P3 = value;
                OnPropertyChanged(() => P3);
            }
        }
        public Boolean P4
        {
            get { return _P4; }
            set
            {
                _P4 = value;
                OnPropertyChanged(() => P4);
            }
        }
        public Boolean P5
        {
            get { return _P5; }
            set
            {
                _P5 = value;
                OnPropertyChanged(() => P5);
            }
        }
        public object Mapper { get; set; }

        /// <summary>
        /// Replacing the collection moves select to its first item, or to null for an empty or null
        /// collection; in-place Add, Move and Clear do not touch select.
        /// </summary>
        public ObservableCollection<CurrentValuePCU> Values
        {
            get { return _Values; }
            set
            {
                _Values = value;
                if (_Values != null)
                {
                    select = _Values.FirstOrDefault();
                }
                else
                {
                    select = null;
                }
                OnPropertyChanged(() => Values);
            }
        }
        public Boolean IsReading { get; set; }
        /// <summary>
        /// An alias over IsReading that raises notifications for both names; setting IsReading
        /// directly raises none.
        /// </summary>
        public Boolean LoadArhiveNow
        {
            get { return IsReading; }
            set
            {
                IsReading = value;
                OnPropertyChanged(() => LoadArhiveNow);
                OnPropertyChanged(() => IsReading);
            }
        }

        /// <summary>
        /// One handler for both start and stop. When idle, it sets the reading flags and starts the
        /// first read. While a periodic cycle runs, it clears isreadingnow and cancels the delay.
        /// If a driver read is in flight at that moment, RunWorkerAsync later resets the pending
        /// cancellation, so the cycle ends only after that read plus one full wait, when _BWorker's
        /// completion handler sees isreadingnow false. During a single read the click does nothing,
        /// and the read finishes on its own.
        /// </summary>
        public void InjectStopOnClick()
        {
            if (isonexit)
            {
                return;
            }
            if (!isreadingnow)
            {
                LoadArhiveNow = true;
                isreadingnow = true;
                isnblock = false;
                isnblockbutton = true;
                getCurValue();
                return;
            }
            if (IsPeriod)
            {
                isreadingnow = false;
                _BWorker.CancelAsync();
            }
        }



        /// <summary>
        /// Written by _eHAS_Changed; DoWork uses its own local step of 50 ms instead.
        /// </summary>
        protected Double step;
        protected Double i;
        protected ObservableDataSource<GraphPoint> _Value1;
        protected ObservableDataSource<GraphPoint> _Value2;
        protected ObservableDataSource<GraphPoint> _Value3;
        protected ObservableDataSource<GraphPoint> _Value4;
        protected ObservableDataSource<GraphPoint> _Value5;
        protected Termostat.ContentClasess.IntContent _InterrogationPeriod;
        protected Termostat.ContentClasess.IntContent _PointCount;
        protected Boolean _P1;
        protected Boolean _P2;
        protected Boolean _P3;
        protected Boolean _P4;
        protected Boolean _P5;


        protected Double _trend;
        protected Double _trend_2;
        protected ObservableCollection<CurrentValuePCU> _Values;
    }


}
