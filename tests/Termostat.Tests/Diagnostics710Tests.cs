/*
 * Drives the TM-710 diagnostics models Diagnostics and Diagnostics_23 against a device from
 * StandIn.Start, or against settings files, installed as the only driver of AppContext's
 * iConnection. Each test runs a model action through Await, which blocks until the driver's
 * BackgroundWorker WorkProc completes. It then checks the values the model parsed and the messages
 * the Yes slot collected. One test runs the model on a single-threaded UiThread context with
 * BaseDriver.DoEventsHandler redirected to it. The message slot and other shared hooks are
 * restored in finally.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers._710;
using Termostat.Drivers.FDEV;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Interfaces;
using Termostat.Unit;
using UEventPools;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// Страница диагностики ТМ-710: модели Diagnostics и Diagnostics_23 над drivers[0] на стенд-ине прибора.
    /// </summary>
    public class Diagnostics710Tests
    {
        /// <summary>
        /// Сообщения программы; на вопросы - "да".
        /// </summary>
        internal sealed class Yes : IsysMsg
        {
            /// <summary>
            /// Concurrent because messages can arrive from worker threads while the test thread
            /// spins over the queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();
            /// <summary>
            /// Answers true to everything, so confirmation questions such as the archive erase one
            /// go ahead.
            /// </summary>
            public bool ReportMsg(string text, string header, MsgType type) { Shown.Enqueue(header + ":" + text); return true; }
            public bool ReportMsg(string text, MsgType type) => ReportMsg(text, "", type);
            public bool ReportMsg(string text, string header, MsgType Type, string dest) => ReportMsg(text, header, Type);
        }

        /// <summary>
        /// Прибор variant на стенд-ине - drivers[0] программы; сообщения - в answer.
        /// </summary>
        private static Driver Connect(StandIn device, ConnectionType type, Yes answer)
        {
            PcuImages.NewHome();
            Driver driver = new Driver(true);
            driver.SetProtocol(type, device.Dev());
            // Replaces the iConnection global with a Connection whose only driver is this one,
            // making it drivers[0].
            AppContext.Instance.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = new IDriver[] { driver } });
            AppContext.Instance._sysMsg = answer;
            return driver;
        }

        /// <summary>
        /// Поток окна: посланное ему (и завершения BackgroundWorker, запущенных на нем) выполняется по одному; DoEvents на нем - одно.
        /// </summary>
        private sealed class UiThread : SynchronizationContext
        {
            /// <summary>
            /// Callbacks in arrival order, taken by the thread started in the constructor and by
            /// RunOne calls made on that thread.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public UiThread()
            {
                // The thread makes this context its current one, so a BackgroundWorker started
                // from a posted action posts its completion back to this queue. It then serves the
                // queue forever, and IsBackground lets the test process exit.
                new Thread(() => { SetSynchronizationContext(this); while (true) RunOne(Timeout.Infinite); }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state) { queue.Add(() => d(state)); }

            /// <summary>
            /// Blocks the caller until d has run on the ui thread, and the finally sets the event
            /// even if d throws. It must be called from another thread, since only the ui thread
            /// serves the queue.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            /// <summary>
            /// Runs at most one queued callback, waiting up to wait milliseconds for it. Exceptions
            /// are swallowed so that one failing callback does not end the thread's loop.
            /// </summary>
            public void RunOne(int wait)
            {
                if (queue.TryTake(out Action a, wait))
                    try { a(); } catch { }
            }
        }

        /// <summary>
        /// Страница, у которой видно, идет ли ее работа: пауза, ожидание флага, задание драйвера.
        /// </summary>
        private sealed class Page : Diagnostics_23
        {
            /// <summary>
            /// True while either page worker or the driver's WorkProc is running. The test reads it
            /// on the ui thread through Send.
            /// </summary>
            public bool Working { get { return _BWorker.IsBusy || _BWorker_2.IsBusy || driver.WorkProc.IsBusy; } }
        }

        /// <summary>
        /// Действие модели (на потоке ui, если он дан) и задание драйвера, которое оно запустило; подписка - после модели,
        /// так что ее разбор результата уже прошел.
        /// </summary>
        private static void Await(Driver driver, Action act, UiThread ui = null)
        {
            // done is set by the first WorkProc completion that follows act.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                RunWorkerCompletedEventHandler set = null;
                // The handler removes itself, so later jobs of the same driver do not touch the
                // event after it is disposed.
                set = (s, e) => { driver.WorkProc.RunWorkerCompleted -= set; done.Set(); };
                // Handlers of an event run in the order they were added. If act starts no job,
                // nothing completes and the 10-second wait below fails the test.
                Action start = () => { act(); driver.WorkProc.RunWorkerCompleted += set; };
                // When posted to the ui thread, the model starts its workers there and their
                // completions come back to that thread.
                if (ui == null) start(); else ui.Post(_ => start(), null);
                Assert.True(done.Wait(10000));
            }
        }

        [Fact]
        public void PollOf710_23GivesTheDeviceValuesAndQuartzLeavesOneResultPerPoll()
        {
            Yes answer = new Yes();
            ConcurrentQueue<string> status = new ConcurrentQueue<string>();
            // Collects the Value of each status bar event published through the event pool; it is
            // unsubscribed in finally.
            UEventPools.MulticastDelegate onStatus = (s, e) => status.Enqueue(Convert.ToString(((ElementEventArgs)e).Value));
            string tag = Termostat.Common.EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString();
            AppContext.Instance.Eventpool.Subscribe(tag, onStatus);
            using (StandIn device = StandIn.Start("710_23"))
                try
                {
                    Driver driver = Connect(device, ConnectionType.Dev710_23, answer);
                    Diagnostics_23 model = new Diagnostics_23();
                    // The first call on a new model runs a poll whose results fill the fields
                    // checked below.
                    Await(driver, model.InjectStopOnClick);
                    Assert.Equal(new[] { 1000f, 1000f, 1000f, 1000f }, model.Rref);
                    Assert.All(model.Ti, t => Assert.InRange(t, 15f, 40f));
                    // Tuples let one assertion compare several fields against the values the
                    // 710_23 device reports.
                    Assert.Equal((40f, 2, "71000001", 1f, 0f, 1f, 0f), (model.Kv, model.WorkMode, model.SerNum.Value, model.A, model.B, model.AT, model.BT));
                    Assert.Equal((32771u, 3u, false, "привода"), (model.Hz, model.offset_2, model.HzError, model.kalibratename));
                    Assert.InRange(model.CurrentDtime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                    // Quartz calibration ends by asking for a restart. The next poll then shows Hz
                    // 32768 instead of 32771 and posts exactly one status message.
                    Await(driver, model.Quartzcalibr);
                    Assert.Contains(":Перезагрузите прибор", answer.Shown);
                    // Cleared so only the status messages of the next poll are counted.
                    status.Clear();
                    Await(driver, model.InjectStopOnClick);
                    Assert.Equal(32768u, model.Hz);
                    Assert.Single(status, "Доступ открыт");
                }
                finally
                {
                    AppContext.Instance.Eventpool.UnSubscribe(tag, onStatus);
                    AppContext.Instance._sysMsg = null;
                }
        }

        [Fact]
        public void ChannelCalibrationOnlyWithAccessOpenAndItShowsTheNewCoefficient()
        {
            Yes answer = new Yes();
            using (StandIn device = StandIn.Start("710_23"))
                try
                {
                    Driver driver = Connect(device, ConnectionType.Dev710_23, answer);
                    Diagnostics_23 model = new Diagnostics_23();
                    // Called before any poll, while the device is in working mode. The model
                    // refuses with a message, and the call is not passed to Await.
                    model.CalibrateT(0);
                    Assert.Contains("Калибровка:Калибровка в рабочем режиме прибора не возможна.", answer.Shown);

                    Await(driver, model.InjectStopOnClick);
                    // The expected coefficient is 1000 scaled by R[0]/R_ch[0] from the poll; for
                    // example, R 101 and R_ch 100 give 1010. A 3% tolerance is allowed.
                    float expected = 1000 * model.R[0] / model.R_ch[0];
                    Await(driver, () => model.CalibrateT(0));
                    // The result message may come after the job Await waited for, so the test
                    // polls for it for up to 30 seconds.
                    Assert.True(SpinWait.SpinUntil(() => answer.Shown.Any(m => m.StartsWith("Калибровка:Канал 1")), 30000));
                    Assert.InRange(model.Rref[0], expected * 0.97f, expected * 1.03f);
                    // The message shows the coefficient as float's default ToString gives it.
                    Assert.Contains("Калибровка:Канал 1\nКоэффициент=" + model.Rref[0], answer.Shown);
                }
                finally
                {
                    AppContext.Instance._sysMsg = null;
                }
        }

        [Fact]
        public void ASecondCalibrationWithinThePauseAfterTheFirstDoesNotHangThePage()
        {
            Yes answer = new Yes();
            UiThread ui = new UiThread();
            // Saved so it can be restored in finally, and called for threads other than the ui
            // thread.
            Action doEvents = BaseDriver.DoEventsHandler;
            // On the ui thread, DoEvents runs one queued callback with a wait of up to 10 ms, so a
            // wait inside the model there still lets posted completions run.
            BaseDriver.DoEventsHandler = () => { if (SynchronizationContext.Current == ui) ui.RunOne(10); else doEvents(); };
            using (StandIn device = StandIn.Start("710_23"))
                try
                {
                    Driver driver = Connect(device, ConnectionType.Dev710_23, answer);
                    Page model = new Page();
                    Await(driver, model.InjectStopOnClick, ui);
                    // The second calibration starts as soon as the first job completes, inside the
                    // page's pause, and channel 2's result must still arrive.
                    Await(driver, () => model.CalibrateT(0), ui);
                    Await(driver, () => model.CalibrateT(1), ui);
                    Assert.True(SpinWait.SpinUntil(() => answer.Shown.Any(m => m.StartsWith("Калибровка:Канал 2")), 10000));

                    // Стоп, и страница заканчивает свою работу: после теста ничего из начатого ею не идет
                    Await(driver, model.InjectStopOnClick, ui);
                    // Written on the ui thread by the Send callback and read after Send returns,
                    // which waits for that callback.
                    bool working = true;
                    Assert.True(SpinWait.SpinUntil(() => { ui.Send(_ => working = model.Working, null); return !working; }, 10000));
                }
                finally
                {
                    // Restores the saved handler even if the test failed, because the handler is
                    // static and shared with later tests.
                    BaseDriver.DoEventsHandler = doEvents;
                    AppContext.Instance._sysMsg = null;
                }
        }

        [Fact]
        public void PollOf710AndArchiveEraseWaitsForTheFlag()
        {
            Yes answer = new Yes();
            using (StandIn device = StandIn.Start("710"))
                try
                {
                    Driver driver = Connect(device, ConnectionType.Dev710, answer);
                    Diagnostics model = new Diagnostics();
                    Await(driver, model.InjectStopOnClick);
                    // With plain 710, only Kv, mode, serial number and the fourth reference value
                    // are checked.
                    Assert.Equal((40f, 2, "71000001", 1000f), (model.Kv, model.WorkMode, model.SerNum.Value, model.Rref[3]));

                    // Not passed to Await; the test waits for the final message instead.
                    model.EraseArchive(0);
                    Assert.True(SpinWait.SpinUntil(() => answer.Shown.Contains(":Выполнено"), 10000));
                    // The whole list must be the question, answered yes by Yes, followed by the
                    // done message, with nothing in between.
                    Assert.Equal(new[] { "Архивы:Удалить архивы ТМ-710?", ":Выполнено" }, answer.Shown);
                }
                finally
                {
                    AppContext.Instance._sysMsg = null;
                }
        }

        [Fact]
        public void ArchiveEraseOnAFileShowsTheRefusalOnBothPages()
        {
            // A new home directory holding a TM-710 file built from Settings(1) and Settings(2),
            // and a TM-710 settings file.
            string home = PcuImages.NewHome();
            string tm710 = PcuImages.Tm710(home, PcuImages.Settings(1), PcuImages.Settings(2)), tm710_24 = PcuImages.Tm710Settings(home);
            Yes answer = new Yes();
            AppContext.Instance._sysMsg = answer;
            try
            {
                // Pairs each file with the page model that opens it: Diagnostics for the first and
                // Diagnostics_23 for the second.
                foreach ((string file, Func<Diagnostics> page) in new (string, Func<Diagnostics>)[] { (tm710, () => new Diagnostics()), (tm710_24, () => new Diagnostics_23()) })
                {
                    Driver driver = new Driver(true);
                    // FileWorkProtocolPCU.FileType reads the connection type from the file, and it
                    // is used for both the protocol and FileDev.CT.
                    driver.SetProtocol(FileWorkProtocolPCU.FileType(file), new FileDev(AppContext.Instance.iuniversalSettings) { Filename = file, CT = FileWorkProtocolPCU.FileType(file) });
                    AppContext.Instance.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = new IDriver[] { driver } });
                    // A new page for each file; Await requires that the refusal still completes a
                    // driver job.
                    Await(driver, () => page().EraseArchive(0));
                    // Only the newest message is checked, because the queue keeps the messages
                    // from the previous file.
                    Assert.Equal(":Команда выполняется только на приборе: подключитесь к прибору", answer.Shown.Last());
                }
            }
            finally
            {
                AppContext.Instance._sysMsg = null;
            }
        }
    }
}
