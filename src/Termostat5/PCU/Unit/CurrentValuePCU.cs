/*
 * Copies one BUN current-value record and formats it as a table row and graph point: time,
 * pressures joined with "; ", pump states and whether any NS is active.
 */
using System;
using System.Globalization;
using System.Linq;
using Termostat.Common.DATA.PCU;

namespace Termostat5.PCU.Unit
{
    /// <summary>
    /// Строка текущих значений БУН для таблицы и графика.
    /// </summary>
    public class CurrentValuePCU
    {
        public CurrentValuePCU(CurrentValuePCUL value)
        {
            Dtime = value.Dtime;
            // Cloning the array means later changes to the source record do not alter this row.
            P = (float[])value.P.Clone();
            flag = value.flag;
            ns = value.ns;
            pumps = value.pumps;
        }

        public DateTime Dtime { get; }
        public float[] P { get; }

        /// <summary>Связь с БУН (бит 0).</summary>
        public uint flag { get; }

        /// <summary>Маска активных НС.</summary>
        public uint ns { get; }

        /// <summary>Насосы (бит 0 - насос 1, бит 1 - насос 2).</summary>
        public uint pumps { get; }

        public string Time
        {
            get { return Dtime.ToString("dd.MM.yyyy HH:mm:ss"); }
        }

        public string Pressures
        {
            get { return string.Join("; ", P.Select(p => p.ToString("0.00", CultureInfo.CurrentCulture))); }
        }

        public string State
        {
            get
            {
                // Only bits 0 and 1 of pumps are read, and any nonzero ns counts as an NS. For
                // example, pumps 2 and ns 0 give pump 1 off, pump 2 on, no NS.
                return "Насос 1 " + ((pumps & 1) != 0 ? "вкл" : "выкл") + ", насос 2 " + ((pumps & 2) != 0 ? "вкл" : "выкл")
                    + (ns == 0 ? ", НС нет" : ", НС есть");
            }
        }

        public override string ToString()
        {
            return Time + "  P: " + Pressures + "  " + State;
        }
    }
}
