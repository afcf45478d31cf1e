// Typed report table for the БУН hourly archive report (ArchivePCUReport).
using System;
using System.Data;

namespace Termostat._710.Reports
{
    /// <summary>
    /// Набор данных отчета часового архива БУН
    /// </summary>
    public partial class ArchivePCUDataSet : DataSet
    {
        /// <summary>
        /// The set holds one table, named "Archive", which the report reads by that name.
        /// </summary>
        public ArchivePCUDataSet()
        {
            DataSetName = "ArchivePCUDataSet";
            Tables.Add(new ArchiveDataTable());
        }

        /// <summary>
        /// Таблица "Archive": запись часового архива (значения каналов строками, как в таблице архива)
        /// </summary>
        public class ArchiveDataTable : DataTable
        {
            public ArchiveDataTable()
            {
                TableName = "Archive";
                // Only Date is typed as DateTime; the channel values are kept as ready-made
                // strings.
                Columns.Add("Date", typeof(DateTime));
                Columns.Add("P1Min", typeof(string));
                Columns.Add("P1", typeof(string));
                Columns.Add("P1Max", typeof(string));
                // Column order is not uniform: P1, P3 and P4 go Min, value, Max, while P2 and P5
                // go value, Min, Max.
                Columns.Add("P2", typeof(string));
                Columns.Add("P2Min", typeof(string));
                Columns.Add("P2Max", typeof(string));
                Columns.Add("P3Min", typeof(string));
                Columns.Add("P3", typeof(string));
                Columns.Add("P3Max", typeof(string));
                Columns.Add("P4Min", typeof(string));
                Columns.Add("P4", typeof(string));
                Columns.Add("P4Max", typeof(string));
                // NS and Num sit between P4 and P5, so P5 comes last.
                Columns.Add("NS", typeof(bool));
                Columns.Add("Num", typeof(int));
                Columns.Add("P5", typeof(string));
                Columns.Add("P5Min", typeof(string));
                Columns.Add("P5Max", typeof(string));
            }

            /// <summary>
            /// Добавляет строку; порядок аргументов - как в HourArchModelPCU.CreateBaseDS
            /// </summary>
            public DataRow AddArchiveRow(DateTime date,
                string p1Min, string p1, string p1Max,
                string p2, string p2Min, string p2Max,
                string p3Min, string p3, string p3Max,
                string p4Min, string p4, string p4Max,
                bool ns, int num,
                string p5, string p5Min, string p5Max)
            {
                DataRow row = NewRow();
                // ItemArray fills columns by position, so the argument order must match the
                // Columns.Add order exactly. Reordering either one shifts values into the wrong
                // columns, or throws when a value cannot be converted to the column type, such as
                // a string placed in NS.
                row.ItemArray = new object[] { date, p1Min, p1, p1Max, p2, p2Min, p2Max, p3Min, p3, p3Max, p4Min, p4, p4Max, ns, num, p5, p5Min, p5Max };
                Rows.Add(row);
                return row;
            }
        }
    }
}
