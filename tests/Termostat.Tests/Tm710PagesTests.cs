/*
 * Tests the ТМ-710 data pages against driver 0, which talks to a StandIn device over a
 * pseudo-terminal. Connect builds the driver and publishes it as the "iConnection" global, so the
 * page models find it. Wait and WaitFor block until an action finishes, by property notification
 * or by polling. The tests cover the current-values page with its error path, the hour archive
 * with and without a date range, and the journal flags over an offline driver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.Drivers._710;
using Termostat.Interfaces;
using Termostat.Models;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// Страницы данных ТМ-710 над драйвером 0: текущие значения, часовой архив (строки MainTable, график, диапазон), фильтр журнала.
    /// </summary>
    public class Tm710PagesTests
    {
        /// <summary>
        /// Выполняет действие страницы и ждет, пока модель сообщит об изменении свойства property.
        /// </summary>
        private static void Wait(BaseModel model, string property, Action act)
        {
            // The handler is attached before act runs, so a notification raised at once is not
            // missed. The wait gives up after 60 seconds and then fails the assert.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                PropertyChangedEventHandler set = (sender, e) => { if (e.PropertyName == property) done.Set(); };
                model.PropertyChanged += set;
                act();
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
                model.PropertyChanged -= set;
            }
        }

        private static object[] Row(HourRecord710 r)
        {
            // One MainTable row has 23 cells: the date, two empty cells, Tmin, T and Tmax for each
            // of four channels, KvMin, Kv and KvMax, four empty cells, then ns.
            return new object[] { r.DateAndTime, DBNull.Value, DBNull.Value }
                .Concat(Enumerable.Range(0, 4).SelectMany(i => new object[] { r.Tmin[i], r.T[i], r.Tmax[i] }))
                .Concat(new object[] { r.KvMin, r.Kv, r.KvMax, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, r.ns }).ToArray();
        }

        /// <summary>
        /// Драйвер 0 программы на стенд-ине.
        /// </summary>
        private static Driver Connect(StandIn device, ConnectionType type)
        {
            // NewHome runs before the driver is created, and the Connection is stored only after
            // SetProtocol has bound the driver to the device.
            PcuImages.NewHome();
            Driver driver = new Driver(true);
            driver.SetProtocol(type, device.Dev());
            AppContext.Instance.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = new IDriver[] { driver } });
            return driver;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 1000 times at 10 ms, about 10 seconds, then asserts one final time.
            for (int i = 0; i < 1000 && !done(); i++)
                Thread.Sleep(10);
            Assert.True(done());
        }

        [Fact]
        public void CurrentValuesPageReadsOnceAndAfterAnErrorIsReadyAgain()
        {
            using (StandIn device = StandIn.Start("710_23"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710_23);
                CurrentElementsBaseModel page = new CurrentElementsBaseModel();
                // The first click reads once, which must give one table row and one point on the
                // third chart.
                page.InjectStopOnClick();
                WaitFor(() => page.Values.Rows.Count == 1 && page.Value3.Collection.Count == 1);
                CurrentValue710 c = driver.BufferCurrent;
                // The row must hold, in order, the device time, four temperatures, four channel
                // values, Kv, the valve timer, the text "Выкл." and an empty cell.
                Assert.Equal(new object[] { c.time_mk, c.T[0], c.T[1], c.T[2], c.T[3], c.R_ch[0], c.R_ch[1], c.R_ch[2], c.R_ch[3], c.Kv, c.vlv_timer, "Выкл.", DBNull.Value },
                    page.Values.Rows[0].ItemArray);
                Assert.Equal(c.T[2], page.Value3.Collection.Single().Value);

                // With the device gone, each click must end in exactly one message through the
                // substituted _sysMsg. The second message proves the page accepts a new click
                // after the first failure.
                device.Dispose();
                AppContextTests.Answer answer = new AppContextTests.Answer();
                AppContext.Instance._sysMsg = answer;
                try
                {
                    page.InjectStopOnClick();
                    WaitFor(() => answer.Shown.Count == 1);
                    page.InjectStopOnClick();
                    WaitFor(() => answer.Shown.Count == 2);
                }
                finally { AppContext.Instance._sysMsg = null; }
                // The failed reads must leave the one row already read.
                Assert.Equal(1, page.Values.Rows.Count);
            }
        }

        [Fact]
        public void HourArchivePageReadsTheRangeThenAllAndByRangeIntoMainTable()
        {
            using (StandIn device = StandIn.Start("710"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710);
                HourArchModel page = new HourArchModel();

                // GetRange is finished when End changes, and GetArhives when MainTable changes.
                Wait(page, nameof(page.End), page.GetRange);
                Wait(page, nameof(page.MainTable), page.GetArhives);
                List<HourRecord710> all = driver.HourArhivBuffer;
                Assert.Equal(900, page.MainTable.Rows.Count);
                // The whole archive has 900 records, and End is the last record's time plus 59
                // seconds.
                Assert.Equal((all[0].DateAndTime, all[899].DateAndTime.AddSeconds(59)), (page.Begin, page.End));
                Assert.Equal(all.Select(Row), page.MainTable.Rows.Cast<DataRow>().Select(r => r.ItemArray));
                // The fourth chart follows channel T[3] of every record.
                Assert.Equal(all.Select(r => (double)r.T[3]), page.Value4.Collection.Select(p => p.Value));

                // With the range on, records 100 to 149 inclusive must give 50 rows and 50 points
                // on the first chart.
                page.IsRangeUse = true;
                page.Begin = all[100].DateAndTime;
                page.End = all[149].DateAndTime;
                Wait(page, nameof(page.MainTable), page.GetArhives);
                Assert.Equal(all.Skip(100).Take(50).Select(r => r.DateAndTime), page.MainTable.Rows.Cast<DataRow>().Select(r => (DateTime)r["Date"]));
                Assert.Equal(50, page.Value1.Collection.Count);
            }
        }

        /// <summary>
        /// Журнал с записями заданных событий (драйвер - без связи).
        /// </summary>
        private class Journal : AdmJurnalModel
        {
            /// <summary>
            /// The driver never connects; it only holds the given records for the page to filter.
            /// </summary>
            public Journal(List<AdmEventsRecord> records)
            {
                driver = new Driver(true) { AdmEventsArhivBuffer = records };
            }

            public ushort CodeOf(int group)
            {
                // Returns the first code of a group's code table, so the test can build records
                // that belong to that group.
                return (ushort)code[group][0];
            }
        }

        [Fact]
        public void JournalFlagsShowTheEventsOfTheirGroups()
        {
            PcuImages.NewHome();
            // Code 100 is a record outside groups 4 to 15. Groups 4 to 15 each get one record at a
            // later hour.
            List<AdmEventsRecord> records = new List<AdmEventsRecord> { new AdmEventsRecord(PcuImages.Start, 100, 100, null, null) };
            Journal page = new Journal(records);
            for (int group = 4; group < 16; group++)
                records.Add(new AdmEventsRecord(PcuImages.Start.AddHours(group), 101, page.CodeOf(group), null, null));
            IEnumerable<ushort> shown() => page.Result.Select(r => r.Code);
            IEnumerable<ushort> codes(int from, int to) => Enumerable.Range(from, to - from + 1).Select(page.CodeOf);

            // Flag16 shows every record, and turning it off shows none.
            page.Flag16 = true;
            Assert.Equal(records.Select(r => r.Code), shown());
            page.Flag16 = false;
            Assert.Empty(shown());
            // Each flag from 4 to 15, set alone, must show only the record of its own group.
            for (int group = 4; group < 16; group++)
            {
                typeof(AdmJurnalModel).GetProperty("Flag" + group).SetValue(page, true);
                Assert.Equal(codes(group, group), shown());
                typeof(AdmJurnalModel).GetProperty("Flag" + group).SetValue(page, false);
            }
            // Flag2 covers groups 8 to 11 and Flag3 covers groups 12 to 15. Flag0 adds the
            // code-100 record.
            page.Flag2 = true;
            Assert.Equal(codes(8, 11), shown());
            page.Flag2 = false;
            page.Flag3 = true;
            Assert.Equal(codes(12, 15), shown());
            page.Flag0 = true;
            Assert.Equal(new ushort[] { 100 }.Concat(codes(12, 15)), shown());

            page.Flag16 = true;
            List<string> changed = new List<string>();
            page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Clearing Flag1 while Flag16 is on must clear Flag16 as well and raise its change.
            // Only the code-100 record from Flag0 stays.
            page.Flag1 = false;
            Assert.Equal(new ushort[] { 100 }, shown());
            Assert.Contains(nameof(page.Flag16), changed);
        }
    }
}
