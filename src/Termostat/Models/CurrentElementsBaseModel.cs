/*
 * Reads current ТМ-710 values through driver 0, either once or repeatedly, and adds each result as
 * a top table row and a point on four graph series. A read starts a driver job. Its completion
 * adds the data and, when periodic polling is on, starts a background worker that only waits out
 * the period before the next read. The isreadingnow flag holds the loop together: the start/stop
 * button, the exit and reconnect events, exchange errors and failed jobs all clear it to end the
 * cycle.
 */
namespace Termostat.Models
{
    using Microsoft.Research.DynamicDataDisplay.DataSources;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Threading;
    using Termostat.Common;
    using Termostat.Common.DATA;
    using Termostat.Common.Interfaces;
    using Termostat.ContentClasess;
    using Termostat.Drivers;
    using Termostat.Unit;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель текущих значений ТМ-710 (драйвер 0): одно чтение или опрос с периодом InterrogationPeriod, таблица Values
    /// (новые сверху), график T1-T4 (t11, t21, tнв, tпм).
    /// </summary>
    public class CurrentElementsBaseModel : JobModel<DriverBase710>
    {
        /// <summary>
        /// Точек на графике.
        /// </summary>
        protected const int PointCount = 50;

        /// <summary>
        /// Used only as a cancellable pause; its completion handler starts the next read.
        /// </summary>
        private readonly BackgroundWorker _BWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
        private bool _IsPeriod;
        private bool isreadingnow;

        public CurrentElementsBaseModel()
            : base(0)
        {
            InterrogationPeriod = new IntContent(3, "Период чтения", 3, 1000, 0);
            Values = new DataTable("Values");
            Values.Columns.Add("Time", typeof(DateTime));
            foreach (string column in new[] { "T1", "T2", "T3", "T4", "R1", "R2", "R3", "R4", "Kv" })
                Values.Columns.Add(column, typeof(float));
            Values.Columns.Add("Step", typeof(uint));
            Values.Columns.Add("Relay", typeof(string));
            Values.Columns.Add("P", typeof(float));
            // пауза между чтениями опроса
            _BWorker.DoWork += (sender, e) =>
            {
                // Waits in 50 ms steps so a cancel ends the pause within one step; a 3 s period is
                // 60 steps. The period is read again on each step, so a change applies to the
                // current wait.
                for (int wait = 0; wait < InterrogationPeriod.Value * 1000 && !_BWorker.CancellationPending; wait += 50)
                    Thread.Sleep(50);
            };
            // Runs after a full pause or a cancelled one alike. Read then checks isreadingnow, so
            // a cancelled wait starts no new read.
            _BWorker.RunWorkerCompleted += (sender, e) => Read();
            // Exit and reconnect stop polling through the same handler.
            Singleton<AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), new UEventPools.MulticastDelegate(OnExit));
            Singleton<AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.ReConnect.ToString(), new UEventPools.MulticastDelegate(OnExit));
        }

        public ObservableDataSource<GraphPoint> Value1 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value2 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value3 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value4 { get; } = new ObservableDataSource<GraphPoint>();

        /// <summary>
        /// Прочитанные значения: время, T1-T4, R1-R4, Kv, шаг клапана (vlv_timer), реле клапана (st_vlv),
        /// давление (в текущих значениях ТМ-710 его нет - пусто).
        /// </summary>
        public DataTable Values { get; }

        /// <summary>
        /// Период опроса, с.
        /// </summary>
        public IntContent InterrogationPeriod { get; }

        /// <summary>
        /// Опрос с периодом (иначе - одно чтение).
        /// </summary>
        public bool IsPeriod
        {
            get { return _IsPeriod; }
            set { _IsPeriod = value; OnPropertyChanged(() => IsPeriod); }
        }

        /// <summary>
        /// Старт / стоп: чтение (опрос) или его остановка.
        /// </summary>
        public void InjectStopOnClick()
        {
            // While reading, a click stops the loop: the flag is cleared and a pending pause is
            // cancelled. A driver job already running still completes but does not loop again. A
            // new start is refused while a cancelled pause is still finishing, so two loops never
            // run side by side.
            if (isreadingnow)
            {
                isreadingnow = false;
                _BWorker.CancelAsync();
            }
            else if (!_BWorker.IsBusy)
            {
                isreadingnow = true;
                Read();
            }
        }

        private void Read()
        {
            // A stopped loop, or a driver that Start finds busy, ends reading.
            if (!isreadingnow || !Start(WorkProc_Type.GetCurValue, d => d.GetCurrentValue()))
                isreadingnow = false;
        }

        /// <summary>
        /// Выход из программы или новое подключение (страница создается заново): опрос останавливается.
        /// </summary>
        protected virtual void OnExit(object sender, EventArgs e)
        {
            isreadingnow = false;
            _BWorker.CancelAsync();
        }

        protected override void Completed(WorkProc_Type job)
        {
            // On a driver exchange error, polling stops and the error is reported; the buffer is
            // not added.
            if (driver.work_haserro)
            {
                isreadingnow = false;
                Singleton<AppContext>.Instance.ErrorReportMSG("Чтение прервано\nОшибка обмена с прибором", "Текущие значения", MsgType.Error);
                return;
            }
            // The reading is added before deciding whether to continue, so the last read is shown
            // even when polling stops.
            Add(driver.BufferCurrent);
            // IsPeriod is checked after each read, so turning it off ends polling after the
            // current read.
            if (isreadingnow && IsPeriod)
                _BWorker.RunWorkerAsync();
            else
                isreadingnow = false;
        }

        protected override void Failed(WorkProc_Type job)
        {
            // JobModel already reports the error, so here polling only stops.
            isreadingnow = false;
        }

        /// <summary>
        /// Строка таблицы (сверху) и точки графика (не больше PointCount).
        /// </summary>
        protected void Add(CurrentValue710 c)
        {
            // Bit 12 of st_vlv means opening, otherwise bit 13 means closing, otherwise the relay
            // is off. Bit 12 wins when both bits are set.
            string relay = c.st_vlv.GetBit(12) ? "Открытие" : c.st_vlv.GetBit(13) ? "Закрытие" : "Выкл.";
            DataRow row = Values.NewRow();
            // The order must match the column order: Time, T1-T4, R1-R4, Kv, Step, Relay, P. P
            // gets no value.
            row.ItemArray = new object[] { c.time_mk, c.T[0], c.T[1], c.T[2], c.T[3], c.R_ch[0], c.R_ch[1], c.R_ch[2], c.R_ch[3], c.Kv, c.vlv_timer, relay, null };
            // Inserting at 0 keeps the newest reading on top; the table itself is never trimmed.
            Values.Rows.InsertAt(row, 0);
            ObservableDataSource<GraphPoint>[] values = { Value1, Value2, Value3, Value4 };
            for (int i = 0; i < 4; i++)
            {
                values[i].Collection.Add(new GraphPoint(c.time_mk, c.T[i]));
                // Each series keeps the last 50 points, so the 51st add removes the oldest.
                if (values[i].Collection.Count > PointCount)
                    values[i].Collection.RemoveAt(0);
            }
        }

        /// <summary>
        /// Очищает таблицу и график.
        /// </summary>
        public void Clear()
        {
            Values.Clear();
            foreach (ObservableDataSource<GraphPoint> value in new[] { Value1, Value2, Value3, Value4 })
                value.Collection.Clear();
        }
    }
}
