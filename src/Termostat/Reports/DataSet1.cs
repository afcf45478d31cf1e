// Typed report tables for the ТМ-710 settings passport (ReportSettings).
using System;
using System.Data;

namespace Termostat._710.Reports
{
    /// <summary>
    /// Набор данных паспорта настроек ТМ-710
    /// </summary>
    public partial class DataSet1 : DataSet
    {
        /// <summary>
        /// Таблица отчета: столбцы - пары имя, тип.
        /// </summary>
        public abstract class ReportTable : DataTable
        {
            /// <summary>
            /// Reads columns as alternating name and type pairs, e.g. ("Mode", typeof(string), "N",
            /// typeof(int)) makes two columns, Mode:string and N:int. An odd count throws
            /// IndexOutOfRangeException at columns[i + 1], and a value of the wrong kind at either
            /// position throws InvalidCastException.
            /// </summary>
            protected ReportTable(string name, params object[] columns)
            {
                TableName = name;
                // Column order is the order of the pairs, and AddRow fills columns by this same
                // position.
                for (int i = 0; i < columns.Length; i += 2)
                    Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }

            /// <summary>
            /// Values are matched to columns by position, so the caller must pass them in the order
            /// the constructor declared. Passing more values than there are columns makes the
            /// ItemArray assignment throw ArgumentException.
            /// </summary>
            protected DataRow AddRow(params object[] values)
            {
                // NewRow only gives a detached row with this table's schema, so it is not in the
                // table until Rows.Add.
                DataRow row = NewRow();
                row.ItemArray = values;
                Rows.Add(row);
                return row;
            }
        }

        /// <summary>
        /// Таблица "Economy": режим экономии строкой
        /// </summary>
        public class EconomyDataTable : ReportTable
        {
            /// <summary>
            /// Three columns: Mode and Text as strings, N as int.
            /// </summary>
            public EconomyDataTable() : base("Economy", "Mode", typeof(string), "Text", typeof(string), "N", typeof(int))
            {
            }

            /// <summary>
            /// Arguments go in column order Mode, Text, N.
            /// </summary>
            public DataRow AddEconomyRow(string mode, string text, int n)
            {
                return AddRow(mode, text, n);
            }
        }

        /// <summary>
        /// Таблица "Graph": параметры и точки отопительного графика
        /// </summary>
        public class GraphDataTable : ReportTable
        {
            /// <summary>
            /// Twenty-two int columns: Tmin, Tn, T11 and T21, then three numbered groups of six
            /// (Tnar1-6, Tpod1-6, Tobr1-6).
            /// </summary>
            public GraphDataTable() : base("Graph", "Tmin", typeof(int), "Tn", typeof(int), "T11", typeof(int), "T21", typeof(int),
                "Tnar1", typeof(int), "Tnar2", typeof(int), "Tnar3", typeof(int), "Tnar4", typeof(int), "Tnar5", typeof(int), "Tnar6", typeof(int),
                "Tpod1", typeof(int), "Tpod2", typeof(int), "Tpod3", typeof(int), "Tpod4", typeof(int), "Tpod5", typeof(int), "Tpod6", typeof(int),
                "Tobr1", typeof(int), "Tobr2", typeof(int), "Tobr3", typeof(int), "Tobr4", typeof(int), "Tobr5", typeof(int), "Tobr6", typeof(int))
            {
            }

            public DataRow AddGraphRow(int Tmin, int Tn, int T11, int T21, int Tnar1, int Tnar2, int Tnar3, int Tnar4, int Tnar5, int Tnar6,
                int Tpod1, int Tpod2, int Tpod3, int Tpod4, int Tpod5, int Tpod6, int Tobr1, int Tobr2, int Tobr3, int Tobr4, int Tobr5, int Tobr6)
            {
                // Every argument is an int, so swapping two of them still compiles but stores the
                // values under the wrong columns, which is why this order must stay the same as
                // the constructor's.
                return AddRow(Tmin, Tn, T11, T21, Tnar1, Tnar2, Tnar3, Tnar4, Tnar5, Tnar6, Tpod1, Tpod2, Tpod3, Tpod4, Tpod5, Tpod6,
                    Tobr1, Tobr2, Tobr3, Tobr4, Tobr5, Tobr6);
            }
        }

        /// <summary>
        /// Таблица "ValveService": обслуживание клапана
        /// </summary>
        public class ValveServiceDataTable : ReportTable
        {
            /// <summary>
            /// Seven columns: type_Siz, Kv_Siz and type_Kv as bool, and the rest as int.
            /// </summary>
            public ValveServiceDataTable() : base("ValveService", "type_Siz", typeof(bool), "Kv_Siz", typeof(bool), "time_Calib", typeof(int),
                "type_Kv", typeof(bool), "KvMax", typeof(int), "KvMin", typeof(int), "KvAv", typeof(int))
            {
            }

            public DataRow AddValveServiceRow(bool type_Siz, bool Kv_Siz, int time_Calib, bool type_Kv, int KvMax, int KvMin, int KvAv)
            {
                return AddRow(type_Siz, Kv_Siz, time_Calib, type_Kv, KvMax, KvMin, KvAv);
            }
        }

        /// <summary>
        /// Таблица "ValveControl": управление клапаном
        /// </summary>
        public class ValveControlDataTable : ReportTable
        {
            /// <summary>
            /// Six int columns, filled by AddValveControlRow in the same order.
            /// </summary>
            public ValveControlDataTable() : base("ValveControl", "Tmax_hod", typeof(int), "time_regul", typeof(int), "time_long", typeof(int),
                "time_short", typeof(int), "Tnch", typeof(int), "Trr", typeof(int))
            {
            }

            public DataRow AddValveControlRow(int Tmax_hod, int time_regul, int time_long, int time_short, int Tnch, int Trr)
            {
                return AddRow(Tmax_hod, time_regul, time_long, time_short, Tnch, Trr);
            }
        }

        /// <summary>
        /// Таблица "Shema": схема и датчик (строка на датчик)
        /// </summary>
        public class ShemaDataTable : ReportTable
        {
            /// <summary>
            /// Eighteen columns, one row per sensor. Kint, Kdif, dTnv and dTpm are float, header is
            /// a string, en and the four Has* columns are bool, and the rest are int.
            /// </summary>
            public ShemaDataTable() : base("Shema", "id", typeof(int), "en", typeof(bool), "min", typeof(int), "max", typeof(int),
                "header", typeof(string), "n", typeof(int), "type_TC", typeof(int), "Ch", typeof(int), "Cr", typeof(int), "Kint", typeof(float),
                "Kdif", typeof(float), "TC", typeof(int), "HasCh", typeof(bool), "HasCr", typeof(bool), "dTnv", typeof(float), "dTpm", typeof(float),
                "HasdTnv", typeof(bool), "HasdTpm", typeof(bool))
            {
            }

            public DataRow AddShemaRow(int id, bool en, int min, int max, string header, int n, int type_TC, int Ch, int Cr, float Kint,
                float Kdif, int TC, bool HasCh, bool HasCr, float dTnv, float dTpm, bool HasdTnv, bool HasdTpm)
            {
                // The float arguments go straight into the float columns; only an argument of a
                // different type would need ItemArray conversion.
                return AddRow(id, en, min, max, header, n, type_TC, Ch, Cr, Kint, Kdif, TC, HasCh, HasCr, dTnv, dTpm, HasdTnv, HasdTpm);
            }
        }

        /// <summary>
        /// Таблица "Base": связь и маска НС на дискретный выход
        /// </summary>
        public class BaseDataTable : ReportTable
        {
            /// <summary>
            /// Six columns. mask_ns_out1 is kept as a string and not as a number.
            /// </summary>
            public BaseDataTable() : base("Base", "Address", typeof(int), "BaudRate", typeof(int), "Address2", typeof(int),
                "RS485maste", typeof(bool), "TimeBreake", typeof(bool), "mask_ns_out1", typeof(string))
            {
            }

            public DataRow AddBaseRow(int Address, int BaudRate, int Address2, bool RS485maste, bool TimeBreake, string mask_ns_out1)
            {
                return AddRow(Address, BaudRate, Address2, RS485maste, TimeBreake, mask_ns_out1);
            }
        }
    }
}
