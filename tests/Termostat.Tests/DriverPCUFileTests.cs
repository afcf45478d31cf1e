/*
 * Tests DriverPCU against device files that PcuImages builds in a fresh temporary home. The inputs
 * are a combined image holding two PCU settings blocks and their archive rings, a standalone
 * 184-byte settings file, and a file the driver writes itself. Every driver job runs in a
 * background worker, so each call goes through PcuImages.Run, which waits for the job and returns
 * its type, or -1 when it ends in error. A typical test calls NewHome, then attaches a file device
 * with SetProtocol, and then runs CopyTo before reading anything. The last three tests cover
 * failures: a missing file on Connect, a refused write, and a settings read with no work file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Termostat.Common.DATA;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Drivers.FDEV;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Drivers.PCU.Drivers;
using Termostat.Interfaces;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// DriverPCU на файлах приборов: как в программе - драйверы БУН1/БУН2 за ТМ-710 и автономного БУН, SetProtocol, задание.
    /// </summary>
    public class DriverPCUFileTests
    {
        /// <summary>
        /// Compares only a chosen subset of fields. Sensors_inp, Sensors_Pmax and Sensors_Pabs are
        /// compared element by element as sequences. sn, Adress and CRC are checked separately by
        /// the tests that need them.
        /// </summary>
        private static void AssertSettings(AllSettingsPCUL expected, AllSettingsPCUL actual)
        {
            Assert.Equal(expected.time_pump, actual.time_pump);
            Assert.Equal(expected.sys_mng, actual.sys_mng);
            Assert.Equal(expected.Pump1_ctrl_start, actual.Pump1_ctrl_start);
            Assert.Equal(expected.Pump1_Р1, actual.Pump1_Р1);
            Assert.Equal(expected.Pump2_Tctrl, actual.Pump2_Tctrl);
            Assert.Equal(expected.Pump2_Р2, actual.Pump2_Р2);
            Assert.Equal(expected.Sensors_inp, actual.Sensors_inp);
            Assert.Equal(expected.Sensors_Pmax, actual.Sensors_Pmax);
            Assert.Equal(expected.Sensors_Pabs, actual.Sensors_Pabs);
        }

        /// <summary>
        /// Serializes the settings into a 180-byte configuration with toArray and returns the
        /// 2-byte CRC over all 180 bytes. Cfg uses the same span, so the result is the CRC the
        /// driver is expected to report.
        /// </summary>
        private static byte[] ConfigCrc(AllSettingsPCUL s)
        {
            byte[] cfg = new byte[180];
            s.toArray(ref cfg);
            return PcuImages.Crc(cfg, 0, 180);
        }

        /// <summary>
        /// SetProtocol alone is not enough for these tests. The CopyTo job must also finish with
        /// type Copy_To before any read. The same driver is returned so the call can be nested in
        /// an expression.
        /// </summary>
        private static DriverPCU Connected(DriverPCU driver, ConnectionType type, FDevBase dev)
        {
            driver.SetProtocol(type, dev);
            Assert.Equal(WorkProc_Type.Copy_To, PcuImages.Run(driver, driver.CopyTo));
            return driver;
        }

        /// <summary>
        /// FileDev takes its file name from the shared settings key FileDevSettings/FileName, so
        /// the key is set before the device is built. NewHome replaces the settings object, so it
        /// must run before this.
        /// </summary>
        private static FileDev Tm710Dev(string file)
        {
            AppContext.Instance.iuniversalSettings.Setbykey("FileDevSettings", "FileName", file);
            return new FileDev(AppContext.Instance.iuniversalSettings);
        }

        [Fact]
        public void Tm710ImageGivesEachPcuItsSettingsWithCrc()
        {
            string home = PcuImages.NewHome();
            AllSettingsPCUL pcu1 = PcuImages.Settings(1), pcu2 = PcuImages.Settings(2);
            string file = PcuImages.Tm710(home, pcu1, pcu2);
            // FileType recognizes the image from the header that Tm710 writes with
            // CreateHeader(File710).
            Assert.Equal(ConnectionType.File710, FileWorkProtocolPCU.FileType(file));

            // Drivers 0 and 1 attach to the same image file, and the index selects the block each
            // one reads. Index 0 must yield pcu1 and index 1 must yield pcu2.
            for (int n = 0; n < 2; n++)
            {
                DriverPCU driver = Connected(new DriverPCU(n, true, ConnectionType.noConnect_24), ConnectionType.File710, Tm710Dev(file));
                // The copy must produce 100.arh under Documents/Термостат_v5/БУН_n in the
                // temporary home, which exists only because NewHome pointed HOME there.
                Assert.True(File.Exists(Path.Combine(home, "Documents", "Термостат_v5", "БУН_" + n, "100.arh")));
                Assert.Equal(WorkProc_Type.SysSettigs, PcuImages.Run(driver, driver.GetSettings));

                AllSettingsPCUL expected = n == 0 ? pcu1 : pcu2;
                AssertSettings(expected, driver.DevSettingsBuffer);
                Assert.Equal(expected.sn, driver.DevSettingsBuffer.sn);
                Assert.Equal(expected.Adress, driver.DevSettingsBuffer.Adress);
                // The expected CRC is recomputed from the settings rather than taken from the
                // image.
                Assert.Equal(ConfigCrc(expected), driver.DevSettingsBuffer.CRC);
            }
        }

        [Fact]
        public void PcuSettingsFileGivesItsSettings()
        {
            string home = PcuImages.NewHome();
            AllSettingsPCUL expected = PcuImages.Settings(3);
            string file = PcuImages.Cfg(home, expected);
            Assert.Equal(ConnectionType.FilePCU, FileWorkProtocolPCU.FileType(file));

            // FileDevPCU gets its file name through the Filename property, not through the shared
            // settings key that Tm710Dev uses.
            FileDevPCU dev = new FileDevPCU(AppContext.Instance.iuniversalSettings) { Filename = file };
            DriverPCU driver = Connected(new DriverPCU(true), ConnectionType.FilePCU, dev);
            // The job type is not asserted here; only the buffer contents are.
            PcuImages.Run(driver, driver.GetSettings);

            AssertSettings(expected, driver.DevSettingsBuffer);
        }

        [Fact]
        public void SettingsSavedToFileReadBackTheSame()
        {
            string home = PcuImages.NewHome();
            AllSettingsPCUL expected = PcuImages.Settings(4);
            // This driver has no protocol attached. CreateFile writes whatever is in
            // DevSettingsBuffer to WorkFileName.
            DriverPCU driver = new DriverPCU(true);
            driver.DevSettingsBuffer.Copy(expected);
            driver.WorkFileName = Path.Combine(home, "saved.cfg");
            Assert.Equal(WorkProc_Type.SaveToFile, PcuImages.Run(driver, driver.CreateFile));

            // A second, separate driver reads the file back, so the round trip cannot pass by
            // reusing the first driver's buffer.
            DriverPCU reader = new DriverPCU(true);
            Assert.Equal(WorkProc_Type.SysSettigs_tmp, PcuImages.Run(reader, () => reader.ReadSystemSettings_tmp(driver.WorkFileName)));

            AssertSettings(expected, reader.DevSettingsBuffer);
            Assert.Equal(ConfigCrc(expected), reader.DevSettingsBuffer.CRC);
        }

        /// <summary>
        /// Архив целиком (старые записи первыми), его диапазон по первой и последней записи, архив в диапазоне.
        /// </summary>
        private static void AssertArchive<T>(Action<DriverPCU> read, Action<DriverPCU> range, Func<DriverPCU, List<T>> buffer,
            Func<T, DateTime> date, Func<int, DateTime> expected, IEnumerable<int> survivors,
            Action<DriverPCU, bool, DateTime, DateTime> setRange, Func<DriverPCU, (DateTime, DateTime)> getRange)
        {
            // Each archive check builds its own home and image and connects driver 1. Driver 1
            // reads the rings written with pcu = 2, which is why the journal dates below carry +2
            // minutes.
            string home = PcuImages.NewHome();
            string file = PcuImages.Tm710(home, PcuImages.Settings(1), PcuImages.Settings(2));
            DriverPCU driver = Connected(new DriverPCU(1, true, ConnectionType.noConnect_24), ConnectionType.File710, Tm710Dev(file));
            // Indices of the records still held in the ring, oldest first.
            int[] kept = survivors.ToArray();

            PcuImages.Run(driver, () => read(driver));
            // A read with no range must return every surviving record's date, in that order.
            Assert.Equal(kept.Select(expected), buffer(driver).Select(date));

            PcuImages.Run(driver, () => range(driver));
            // The range job must report the dates of the first and last survivors.
            Assert.Equal((expected(kept.First()), expected(kept.Last())), getRange(driver));

            // Survivors 10 through 20 inclusive form the range, so the filtered read must return
            // exactly 11 records. This needs at least 21 survivors.
            DateTime from = expected(kept[10]), to = expected(kept[20]);
            setRange(driver, true, from, to);
            PcuImages.Run(driver, () => read(driver));
            Assert.Equal(kept.Skip(10).Take(11).Select(expected), buffer(driver).Select(date));
        }

        [Fact]
        public void HourArchiveOfCopiedImageAllAndByRange()
        {
            // Hour ring: 384 pages of 128-byte records, 32 per block, 768 capacity. Of 900
            // written, 740 survive: k = 160..899, dated Start plus k hours.
            AssertArchive(d => d.GetHourArchiv(), d => d.GetHourArchivRange(), d => d.HourArhivBufferPCU, r => r.DateAndTime,
                k => PcuImages.Start.AddHours(k), PcuImages.Survivors(384, 128, PcuImages.HourCount),
                (d, use, a, b) => { d.IsRangeUseHour = use; d.StartHour = a; d.StopHour = b; }, d => (d.StartHour, d.StopHour));
        }

        [Fact]
        public void NSArchiveOfCopiedImageAllAndByRange()
        {
            // NS ring: 112 pages of 16-byte records, 256 per block, 1792 capacity. Of 1900
            // written, 1644 survive: k = 256..1899, dated Start plus 10k minutes.
            AssertArchive(d => d.GetNSArchiv(), d => d.GetNSArchivRange(), d => d.NSArhivBuffer, r => r.DateAndTime,
                k => PcuImages.Start.AddMinutes(10 * k), PcuImages.Survivors(112, 16, PcuImages.NSCount),
                (d, use, a, b) => { d.IsRangeUseNS = use; d.StartNS = a; d.StopNS = b; }, d => (d.StartNS, d.StopNS));
        }

        [Fact]
        public void JournalOfCopiedImageAllAndByRangeWithTexts()
        {
            // Journal ring: 112 pages of 32-byte records, 128 per block, 896 capacity. Of 1000
            // written, 872 survive: k = 128..999, dated Start plus 30k+2 minutes.
            AssertArchive(d => d.GetJASArchiv(), d => d.GetJASArchivRange(), d => d.AdmEventsArhivBuffer, r => r.DateAndTime,
                k => PcuImages.Start.AddMinutes(30 * k + 2), PcuImages.Survivors(112, 32, PcuImages.JASCount),
                (d, use, a, b) => { d.IsRangeUseJAS = use; d.StartJAS = a; d.StopJAS = b; }, d => (d.StartJAS, d.StopJAS));

            // This driver never calls SetProtocol. It runs in the same home right after
            // AssertArchive copied the image for driver 1.
            DriverPCU driver = new DriverPCU(1, true, ConnectionType.noConnect_24);
            PcuImages.Run(driver, driver.GetJASArchiv);
            AdmEventsRecord last = driver.AdmEventsArhivBuffer.Last();
            // The newest record is k = 999, encoding code 200 and word 16 going from 999 to 1000.
            // The expected texts format these values with "0.00", giving JASCount-1 and JASCount.
            Assert.Equal("Насос 1: давление Р1", last.Text);
            Assert.Equal("Настр.", last.ChStrShort);
            Assert.Equal((PcuImages.JASCount - 1).ToString("0.00"), last.OldValueShort);
            Assert.Equal(PcuImages.JASCount.ToString("0.00"), last.NewValueShort);
        }

        [Fact]
        public void MissingFileAfterAConnectionIsReportedOnceAndLeavesNoConnection()
        {
            string home = PcuImages.NewHome();
            // The connection holds four drivers: the 710 driver, PCU drivers 0 and 1, and a
            // standalone DriverPCU(true). The last assertion checks all four.
            Connection connection = new Connection { DevDrivers = new IDriver[] { new Termostat.Drivers._710.Driver(true), new DriverPCU(0, true, ConnectionType.noConnect_24), new DriverPCU(1, true, ConnectionType.noConnect_24), new DriverPCU(true) } };
            FileDevPCU dev = new FileDevPCU(AppContext.Instance.iuniversalSettings) { Filename = PcuImages.Cfg(home, PcuImages.Settings(3)) };
            // The first connect to a valid cfg file succeeds, so the failure below starts from a
            // connected state.
            Assert.True(connection.Connect(ConnectionType.FilePCU, dev));
            AppContextTests.Answer answer = new AppContextTests.Answer();
            // The Answer recorder replaces the system message sink. The finally block resets it to
            // null even if an assert fails.
            AppContext.Instance._sysMsg = answer;
            try
            {
                dev = new FileDevPCU(AppContext.Instance.iuniversalSettings) { Filename = "/нет/такого/файла.cfg" };
                Assert.False(connection.Connect(ConnectionType.FilePCU, dev));
            }
            finally
            {
                AppContext.Instance._sysMsg = null;
            }
            // Assert.Single fails unless exactly one message was shown.
            Assert.Equal("Ошибка:Файл /нет/такого/файла.cfg не найден", Assert.Single(answer.Shown));
            Assert.Equal(ConnectionType.noConnect_24, AppContext.Instance.CT);
            // After the failed connect, the application and every driver's device must report
            // noConnect_24, not the earlier FilePCU.
            Assert.All(connection.DevDrivers, d => Assert.Equal(ConnectionType.noConnect_24, d.InOutProtocol.Device.CT));
        }

        [Fact]
        public void WriteToAFileIsRefusedWithTheFileProtocolsOwnText()
        {
            string home = PcuImages.NewHome();
            // Connected to a cfg file without running CopyTo.
            DriverPCU driver = new DriverPCU(true);
            driver.SetProtocol(ConnectionType.FilePCU, new FileDevPCU(AppContext.Instance.iuniversalSettings) { Filename = PcuImages.Cfg(home, PcuImages.Settings(3)) });
            List<string> status = new List<string>();
            // Records the Value of each status-bar event as a string.
            UEventPools.MulticastDelegate onStatus = (s, e) => status.Add(Convert.ToString(((UEventPools.ElementEventArgs)e).Value));
            string tag = Termostat.Common.EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString();
            AppContext.Instance.Eventpool.Subscribe(tag, onStatus);
            // SetSetting over a file protocol must end in error, which Run reports as -1. The
            // handler is unsubscribed in finally so later tests do not feed this list.
            try { Assert.Equal((WorkProc_Type)(-1), PcuImages.Run(driver, driver.SetSetting)); }
            finally { AppContext.Instance.Eventpool.UnSubscribe(tag, onStatus); }
            // MSG on the driver's protocol throws with the refusal text. The last status-bar
            // message raised during SetSetting must be that same text with "Ошибка: " in front.
            Exception shown = Assert.ThrowsAny<Exception>(() => driver.MSG(driver.InOutProtocol));
            Assert.Equal("Запись в файл прибора не выполняется: подключитесь к прибору", shown.Message);
            Assert.Equal("Ошибка: " + shown.Message, status.Last());
        }

        [Fact]
        public void SettingsReadWithoutAWorkFileIsAnError()
        {
            // NewHome is called only for a clean home and settings. With WorkFileName never set,
            // GetSettings must end in error.
            PcuImages.NewHome();
            DriverPCU driver = new DriverPCU(true);
            Assert.Equal((WorkProc_Type)(-1), PcuImages.Run(driver, driver.GetSettings));
        }
    }
}
