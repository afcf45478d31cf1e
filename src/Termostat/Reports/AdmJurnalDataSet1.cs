// Typed report table for the administrative journal report (AdmJurnalReport).
using System.Data;

namespace Termostat.Reports
{
    /// <summary>
    /// Набор данных отчета журнала администратора
    /// </summary>
    public partial class AdmJurnalDataSet1 : DataSet
    {
        public AdmJurnalDataSet1()
        {
            DataSetName = "AdmJurnal";
            Tables.Add(new AdmJurnalDataTable());
        }

        /// <summary>
        /// Таблица "AdmJurnal": событие журнала
        /// </summary>
        public class AdmJurnalDataTable : DataTable
        {
            public AdmJurnalDataTable()
            {
                TableName = "AdmJurnal";
                // Every column but N is a string, so values must already be formatted when added.
                Columns.Add("Date", typeof(string));
                Columns.Add("Ch", typeof(string));
                Columns.Add("Text", typeof(string));
                Columns.Add("OldValue", typeof(string));
                Columns.Add("NewValue", typeof(string));
                Columns.Add("N", typeof(int));
            }

            /// <summary>
            /// Добавляет строку; порядок аргументов - как в AdmJurnalModelPCU.CreateBaseDS
            /// </summary>
            public DataRow AddAdmJurnalRow(string date, string ch, string text, string oldValue, string newValue, int n)
            {
                DataRow row = NewRow();
                // The ItemArray order must match the column order added in the constructor: Date,
                // Ch, Text, OldValue, NewValue, N.
                row.ItemArray = new object[] { date, ch, text, oldValue, newValue, n };
                Rows.Add(row);
                return row;
            }
        }
    }
}
