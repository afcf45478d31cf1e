/*
 * Shows the ТМ-710 hourly archive of driver 0 as a table and four temperature graph series. Read
 * and ReadRange hand either a date range or a stored-range query to the driver. Range reports the
 * driver's bounds, and Fill rebuilds the series and replaces MainTable from the driver's hour
 * buffer. ToTable is static and builds the full column set even for an empty list.
 */
namespace Termostat.Models
{
    using Microsoft.Research.DynamicDataDisplay.DataSources;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Termostat.Common.DATA;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers;
    using Termostat.Unit;
    using Termostat.Win;

    /// <summary>
    /// Модель часового архива ТМ-710 (драйвер 0): таблица MainTable, график T1-T4, НС часа по двойному щелчку на дате.
    /// </summary>
    public class HourArchModel : ArchModel<DriverBase710>
    {
        /// <summary>
        /// Столбцы MainTable после даты (имена - как в привязках HourlyArchives.xaml) и маска НС часа.
        /// </summary>
        private static readonly string[] Columns = new[] { "Tnv", "Tpm" }
            .Concat(Enumerable.Range(1, 4).SelectMany(i => new[] { "DT" + i + "Min", "DT" + i, "DT" + i + "Max" }))
            .Concat(new[] { "KvMin", "Kv", "KvMax", "PMin", "P", "PMax", "MotoHours" }).ToArray();

        /// <summary>
        /// Starts as an empty table with every column, so bindings find their columns before the
        /// first read.
        /// </summary>
        private DataTable _MainTable = ToTable(new HourRecord710[0]);

        public HourArchModel()
            : base(0, WorkProc_Type.DevReadHour, WorkProc_Type.ReadHourDevRange)
        {
        }

        public DataTable MainTable
        {
            get { return _MainTable; }
            set { _MainTable = value; OnPropertyChanged(() => MainTable); }
        }

        /// <summary>
        /// Выбранная строка таблицы.
        /// </summary>
        public DataRowView SelectedRow { get; set; }

        /// <summary>
        /// Т1-Т4 (t11, t21, tнв, tпм) на графике.
        /// </summary>
        public ObservableDataSource<GraphPoint> Value1 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value2 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value3 { get; } = new ObservableDataSource<GraphPoint>();
        public ObservableDataSource<GraphPoint> Value4 { get; } = new ObservableDataSource<GraphPoint>();

        /// <summary>
        /// Строки таблицы из часовых записей: минимум, среднее и максимум каждого датчика и Kv, маска НС (NS).
        /// tнв, tпм, давления и моточасов в записи ТМ-710 нет - их ячейки пусты.
        /// </summary>
        public static DataTable ToTable(IEnumerable<HourRecord710> records)
        {
            // The columns are Date, then Tnv and Tpm, then DT1Min, DT1 and DT1Max through DT4 (12
            // columns), then KvMin, Kv, KvMax, PMin, P, PMax, MotoHours and finally NS. That makes
            // 23 columns in all.
            DataTable table = new DataTable("MainTable");
            table.Columns.Add("Date", typeof(DateTime));
            foreach (string column in Columns)
                table.Columns.Add(column, typeof(float));
            table.Columns.Add("NS", typeof(uint));
            foreach (HourRecord710 r in records)
            {
                DataRow row = table.NewRow();
                row["Date"] = r.DateAndTime;
                // Sensor i fills the DT(i+1) columns. For example, i = 0 writes Tmin[0], T[0] and
                // Tmax[0] to DT1Min, DT1 and DT1Max.
                for (int i = 0; i < 4; i++)
                {
                    row["DT" + (i + 1) + "Min"] = r.Tmin[i];
                    row["DT" + (i + 1)] = r.T[i];
                    row["DT" + (i + 1) + "Max"] = r.Tmax[i];
                }
                row["KvMin"] = r.KvMin;
                row["Kv"] = r.Kv;
                row["KvMax"] = r.KvMax;
                // The NS column is typed uint, so SelectedElementNS can unbox the value with a
                // direct cast.
                row["NS"] = r.ns;
                table.Rows.Add(row);
            }
            return table;
        }

        protected override bool HasErrors
        {
            get { return driver.work_haserro; }
        }

        protected override void Read(DriverBase710 d, DateTime from, DateTime to)
        {
            // The driver takes the range flag and its bounds as properties, so they are set before
            // GetHourArchiv starts.
            d.IsRangeUseHour = IsRangeUse;
            d.StartHour = from;
            d.StopHour = to;
            d.GetHourArchiv();
        }

        protected override void ReadRange(DriverBase710 d)
        {
            d.GetHourArchivRange();
        }

        protected override DateTime[] Range()
        {
            // The bounds are the driver's StartHour and StopHour as they stand after a range
            // query.
            return new[] { driver.StartHour, driver.StopHour };
        }

        protected override void Fill()
        {
            // A null buffer gives an empty table and empty series.
            List<HourRecord710> records = driver.HourArhivBuffer ?? new List<HourRecord710>();
            ObservableDataSource<GraphPoint>[] values = { Value1, Value2, Value3, Value4 };
            for (int i = 0; i < 4; i++)
            {
                // Series are cleared and refilled on each fill, so they show exactly the last
                // read, unlike the rolling current-values graph.
                values[i].Collection.Clear();
                values[i].AppendMany(records.Select(r => new GraphPoint(r.DateAndTime, r.T[i])));
            }
            // Assigning a new table raises the change notice, so the grid binds to it.
            MainTable = ToTable(records);
        }

        /// <summary>
        /// НС часа выбранной строки.
        /// </summary>
        public void SelectedElementNS()
        {
            new SumNSParsWindow(new SumNsTranslator710(), (uint)SelectedRow["NS"]).ShowDialog();
        }

        /// <summary>
        /// Печать
        /// </summary>
        public void Print()
        {
            DataSet ds = new DataSet("HourArchive");
            // The report gets a copy because a DataTable can belong to only one DataSet, which
            // leaves MainTable unattached.
            ds.Tables.Add(MainTable.Copy());
            // The first and last Date give the report period, in table order; with no rows, both
            // are null.
            List<DateTime?> dates = MainTable.Rows.Cast<DataRow>().Select(r => (DateTime?)r["Date"]).ToList();
            ShowReport("Archive", "HourArchive", ds, dates.FirstOrDefault(), dates.LastOrDefault());
        }
    }
}
