/*
 * Shows the ТМ-710 abnormal-situation archive of driver 0 as a record list and builds a report
 * table from it. Read and ReadRange use BaseDriver members only. Records and HasErrors cast to
 * DriverBase710, so a model for another driver overrides them. After a job, Fill replaces Result
 * with Records, and printing numbers the shown records from 1.
 */
namespace Termostat.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using Termostat.Common;
    using Termostat.Common.DATA.PCU;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers;

    /// <summary>
    /// Модель архива нештатных ситуаций ТМ-710 (драйвер 0); БУН - NsArchModelPCU.
    /// </summary>
    public class NsArchBaseModel : ArchModel<BaseDriver>
    {
        private ObservableCollection<NSRecord> _Result = new ObservableCollection<NSRecord>();

        public NsArchBaseModel()
            : this(0)
        {
        }

        /// <summary>
        /// Lets a subclass use another driver index with the same read and range job types.
        /// </summary>
        protected NsArchBaseModel(int __point)
            : base(__point, WorkProc_Type.DevReadNS, WorkProc_Type.ReadNSDevRange)
        {
        }

        public ObservableCollection<NSRecord> Result
        {
            get { return _Result; }
            set { _Result = value; OnPropertyChanged(() => Result); }
        }

        /// <summary>
        /// Прочитанные записи драйвера.
        /// </summary>
        protected virtual List<NSRecord> Records
        {
            // The cast requires the driver to be a DriverBase710; other drivers need an override.
            get { return ((DriverBase710)driver).NSArhivBuffer; }
        }

        protected override bool HasErrors
        {
            get { return ((DriverBase710)driver).work_haserro; }
        }

        protected override void Read(BaseDriver d, DateTime from, DateTime to)
        {
            // The range flag and its bounds are set on the driver before GetNSArchiv starts.
            d.IsRangeUseNS = IsRangeUse;
            d.StartNS = from;
            d.StopNS = to;
            d.GetNSArchiv();
        }

        protected override void ReadRange(BaseDriver d)
        {
            d.GetNSArchivRange();
        }

        protected override DateTime[] Range()
        {
            // The bounds are the driver's StartNS and StopNS as they stand after a range query.
            return new[] { driver.StartNS, driver.StopNS };
        }

        protected override void Fill()
        {
            // A null buffer gives an empty list. A new collection is assigned, so the binding sees
            // the change.
            Result = (Records ?? new List<NSRecord>()).ToObservableCollection();
        }

        /// <summary>
        /// Таблица отчета: дата и тексты НС записей.
        /// </summary>
        public DataSet CreateBaseDS()
        {
            DataSet ds = new DataSet("ArchiveNS");
            DataTable table = ds.Tables.Add("ArchiveNS");
            table.Columns.Add("Num", typeof(int));
            table.Columns.Add("Date", typeof(string));
            table.Columns.Add("NS", typeof(string));
            // Num counts from 1 in list order.
            int num = 1;
            foreach (NSRecord record in Result)
                table.Rows.Add(num++, record.DateAndTime.ToString("dd.MM.yyyy HH:mm:ss"), record.Text);
            return ds;
        }

        /// <summary>
        /// Печать
        /// </summary>
        public void Print()
        {
            // With no records, both period bounds come out null through the ?. operator.
            ShowReport("ArchiveNS", "ArchiveNS", CreateBaseDS(), Result.FirstOrDefault()?.DateAndTime, Result.LastOrDefault()?.DateAndTime);
        }
    }
}
