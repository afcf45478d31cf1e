using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers.PCU.Drivers;
using Termostat.Interfaces;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// DriverPCU на приборе по ModBus RTU: стенд-ин прибора на паре псевдотерминалов, драйверы как в программе.
    /// </summary>
    public class DriverPCUDeviceTests
    {
        /// <summary>
        /// Автономный БУН, подключенный и скопированный в рабочий файл.
        /// </summary>
        private static DriverPCU Pcu(StandIn device)
        {
            PcuImages.NewHome();
            DriverPCU driver = new DriverPCU(true);
            driver.SetProtocol(ConnectionType.DevPCU, device.Dev());
            Assert.Equal(ConnectionType.DevPCU, driver.InOutProtocol.Device.CT);
            // `CopyTo` is run once after connecting. `ReadSettings` runs it again before each
            // settings read.
            PcuImages.Run(driver, driver.CopyTo);
            return driver;
        }

        private static AllSettingsPCUL ReadSettings(DriverPCU driver)
        {
            PcuImages.Run(driver, driver.CopyTo);
            PcuImages.Run(driver, driver.GetSettings);
            return driver.DevSettingsBuffer;
        }

        /// <summary>
        /// Задание, работающее на открытом порту (как страница открывает его вокруг заданий).
        /// </summary>
        private static WorkProc_Type RunOpen(DriverPCU driver, Action start)
        {
            // The port is closed in the finally block even if the job throws.
            driver.Iopen();
            try { return PcuImages.Run(driver, start); }
            finally { driver.IClose(); }
        }

        private static byte[] DefaultConfig()
        {
            byte[] image = new byte[188];
            AllSettingsPCUL.toArrayDefault(ref image, 0);
            // The default image is built in 188 bytes. The first 8 are dropped so it lines up with
            // the 180 bytes `Config` produces.
            return image[8..];
        }

        private static byte[] Config(AllSettingsPCUL s)
        {
            byte[] cfg = new byte[180];
            s.toArray(ref cfg);
            return cfg;
        }

        [Fact]
        public void IdentifiesPcuAndTm710AndReadsSettingsWithTheDeviceCrc()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                AllSettingsPCUL settings = ReadSettings(driver);
                Assert.Equal("10050001", settings.sn);
                Assert.Equal(DefaultConfig(), Config(settings));

                RunOpen(driver, driver.GetID_Info);
                Assert.Equal("10050001", driver.DevIDBuffer.SerNum);
                // The identification data must carry the same CRC text as the settings read just
                // before.
                Assert.Equal(settings.strCRC, driver.DevIDBuffer.CRCMH);
                Assert.Equal("1.2.0.0", driver.DevIDBuffer.versDevPO);
            }
            using (StandIn device = StandIn.Start("710_24"))
            {
                PcuImages.NewHome();
                // The second constructor form with index 1 must also accept a `Dev710_24`
                // connection.
                DriverPCU pcu2 = new DriverPCU(1, true, ConnectionType.noConnect_24);
                pcu2.SetProtocol(ConnectionType.Dev710_24, device.Dev());
                Assert.Equal(ConnectionType.Dev710_24, pcu2.InOutProtocol.Device.CT);
            }
        }

        [Fact]
        public void ChangedSettingsAreWrittenAndReadBack()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                AllSettingsPCUL settings = ReadSettings(driver);
                settings.time_pump = 77;
                settings.Sensors_Pmax[3] = 16.5f;
                // The 180-byte image is taken before writing. The device's stored CRC must equal
                // `Crc` computed over exactly these bytes.
                byte[] written = Config(settings);
                PcuImages.Run(driver, driver.SetSetting);

                AllSettingsPCUL back = ReadSettings(driver);
                Assert.Equal(77u, back.time_pump);
                Assert.Equal(16.5f, back.Sensors_Pmax[3]);
                Assert.Equal(PcuImages.Crc(written, 0, 180), back.CRC);
                RunOpen(driver, driver.GetID_Info);
                Assert.Equal(back.strCRC, driver.DevIDBuffer.CRCMH);
            }
        }

        [Fact]
        public void CurrentAndDiagnosticValues()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                RunOpen(driver, driver.GetCurrentValue);
                Assert.False(driver.work_haserro);
                // Bit 0 of `flag` must be set in the current values.
                Assert.True((driver.BufferCurrent.flag & 1) == 1);
                Assert.All(driver.BufferCurrent.P, p => Assert.InRange(p, 0.5f, 9.5f));

                RunOpen(driver, driver.GetFCurrentValue);
                Assert.Equal(1000u, driver.FSettings.K[0]);
                Assert.Equal("10050001", driver.FSettings.sn);
                Assert.All(driver.BufferCurrent_L.adc, a => Assert.InRange(a, 4000u, 20000u));
                Assert.Equal(32768u, driver.BufferCurrent_L.TimerK);
            }
        }

        [Fact]
        public void SerialNumberSetAndRead()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                // The page finds its driver by index 3 in the global `iConnection`, so the driver
                // is placed in slot 3 with nulls before it.
                AppContext.Instance.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = new IDriver[] { null, null, null, driver } });
                Termostat5.PCU.Models.DiagnosticsPCU page = new Termostat5.PCU.Models.DiagnosticsPCU(3) { NewSerNum = "БУН-77" };
                page.SerNumChanged();
                // The page updates `SerNum` asynchronously. The test polls for up to 500 × 10 ms =
                // 5 s, then confirms the value on the device itself.
                for (int i = 0; i < 500 && page.SerNum != "БУН-77"; i++) Thread.Sleep(10);
                Assert.Equal("БУН-77", page.SerNum);
                driver.Iopen();
                try { Assert.Equal("БУН-77", driver.ReadSerNum()); }
                finally { driver.IClose(); }
            }
        }

        [Fact]
        public void FactoryAndStandardSettingsRestoreDefaults()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                AllSettingsPCUL settings = ReadSettings(driver);
                settings.time_pump = 99;
                settings.Adress = 9;
                PcuImages.Run(driver, driver.SetSetting);
                // `SetStandartSettings21` must set `NeedsetCMD2` and return the configuration to
                // the default image despite the two edits.
                RunOpen(driver, driver.SetStandartSettings21);
                Assert.True(driver.NeedsetCMD2);
                Assert.Equal(DefaultConfig(), Config(ReadSettings(driver)));

                settings = ReadSettings(driver);
                settings.time_pump = 98;
                PcuImages.Run(driver, driver.SetSetting);
                RunOpen(driver, driver.SetStandartSettings);
                settings = ReadSettings(driver);
                Assert.Equal(DefaultConfig(), Config(settings));
                // After `SetStandartSettings` the configuration is again the default image, and
                // the address reads as 1 even though it was set to 9 earlier in this test.
                Assert.Equal(1u, settings.Adress);
            }
        }

        [Fact]
        public void TimerAndPointCalibration()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                driver.Iopen();
                try
                {
                    PcuImages.Run(driver, driver.CalibrateT);
                    // The timer value from before calibration is kept. The loop then polls up to
                    // 100 × 100 ms = 10 s for `getTimeK` to move away from 32768.
                    Assert.Equal(32768u, driver.TimeKBeforeCalibration);
                    for (int i = 0; i < 100 && driver.getTimeK() == 32768u; i++) Thread.Sleep(100);
                    Assert.InRange(driver.getTimeK(), 32000u, 33500u);
                    Assert.NotEqual(32768u, driver.getTimeK());

                    PcuImages.Run(driver, () => driver.CalibrateP(2, 12.0f));
                    PcuImages.Run(driver, driver.GetFCurrentValue);
                }
                finally { driver.IClose(); }
                // The current is adc × K + B divided by 1e6. For example, adc 12000, K 1000 and B
                // 0 give 12.0, inside the 11..13 band set by the `CalibrateP(2, 12.0f)` target.
                double current = (driver.BufferCurrent_L.adc[2] * (double)driver.FSettings.K[2] + driver.FSettings.B[2]) / 1e6;
                Assert.InRange(current, 11.0, 13.0);
                Assert.NotEqual(0, driver.FSettings.B[2]);
            }
        }

        /// <summary>
        /// Архив целиком (по времени), его диапазон по первой и последней записи, архив в диапазоне [from, to].
        /// </summary>
        internal static void AssertArchive<T>(BaseDriver driver, Action read, Action range, Func<List<T>> buffer, Func<T, DateTime> date,
            int count, int from, int to, Action<DateTime, DateTime> useRange, Func<(DateTime, DateTime)> getRange)
        {
            // The first read is unranged. Its dates must number `count` and already be in
            // ascending order.
            PcuImages.Run(driver, read);
            DateTime[] all = buffer().Select(date).ToArray();
            Assert.Equal(count, all.Length);
            Assert.Equal(all.OrderBy(d => d), all);
            PcuImages.Run(driver, range);
            // The range read must report the first and last dates of the whole archive.
            Assert.Equal((all.First(), all.Last()), getRange());
            useRange(all[from], all[to]);
            PcuImages.Run(driver, read);
            // The ranged read must return the slice from..to inclusive. For example, 100..149
            // gives 50 records.
            Assert.Equal(all[from..(to + 1)], buffer().Select(date));
        }

        [Fact]
        public void ArchivesAllAndByRange()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU d = Pcu(device);
                AssertArchive(d, d.GetHourArchiv, d.GetHourArchivRange, () => d.HourArhivBufferPCU, r => r.DateAndTime, 708, 100, 149,
                    (a, b) => { d.IsRangeUseHour = true; d.StartHour = a; d.StopHour = b; }, () => (d.StartHour, d.StopHour));
                AssertArchive(d, d.GetNSArchiv, d.GetNSArchivRange, () => d.NSArhivBuffer, r => r.DateAndTime, 60, 10, 19,
                    (a, b) => { d.IsRangeUseNS = true; d.StartNS = a; d.StopNS = b; }, () => (d.StartNS, d.StopNS));
                AssertArchive(d, d.GetJASArchiv, d.GetJASArchivRange, () => d.AdmEventsArhivBuffer, r => r.DateAndTime, 40, 5, 9,
                    (a, b) => { d.IsRangeUseJAS = true; d.StartJAS = a; d.StopJAS = b; }, () => (d.StartJAS, d.StopJAS));
                Assert.All(d.AdmEventsArhivBuffer, r => Assert.False(string.IsNullOrEmpty(r.Text)));
                using (Termostat.Drivers.MDev.MDevProtocolPCU closed = new Termostat.Drivers.MDev.MDevProtocolPCU(device.Dev()))
                    Assert.NotNull(closed.GetArhive(null, 2, 3));
            }
        }

        [Fact]
        public void ClearArchivesWithStatusFlag()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                DriverPCU driver = Pcu(device);
                PcuImages.Run(driver, driver.SetCMD2);
                Assert.True(driver.NeedsetCMD2);
                // Unlike the ТМ-710 erase, the flag number is set here by the test before polling.
                driver.FlagNum = 2;
                PcuImages.Run(driver, driver.StatusFlagValue);
                Assert.True(driver.FlagValue);
                Stopwatch wait = Stopwatch.StartNew();
                // Polls for up to 5 s until the clear flag drops.
                while (driver.FlagValue && wait.ElapsedMilliseconds < 5000)
                    PcuImages.Run(driver, driver.StatusFlagValue);
                Assert.False(driver.FlagValue);

                AppContextTests.Answer answer = new AppContextTests.Answer();
                AppContext.Instance._sysMsg = answer;
                try { PcuImages.Run(driver, driver.GetHourArchiv); }
                finally { AppContext.Instance._sysMsg = null; }
                // After the clear, the hour archive must be empty and its read must report
                // "Записей нет".
                Assert.Empty(driver.HourArhivBufferPCU);
                Assert.Contains(answer.Shown, m => m.Contains("Записей нет"));
            }
        }

        [Fact]
        public void PcuBehindTm710CurrentValuesAndSettings()
        {
            using (StandIn device = StandIn.Start("710"))
            {
                PcuImages.NewHome();
                for (int n = 0; n < 2; n++)
                {
                    DriverPCU driver = new DriverPCU(n, true, ConnectionType.noConnect_24);
                    driver.SetProtocol(ConnectionType.Dev710, device.Dev());
                    AllSettingsPCUL settings = ReadSettings(driver);
                    Assert.Equal("2001000" + (n + 1), settings.sn);
                    Assert.Equal(DefaultConfig(), Config(settings));
                    Assert.True(driver.ConnectionState);

                    RunOpen(driver, driver.GetCurrentValue);
                    Assert.False(driver.work_haserro);
                    Assert.True((driver.BufferCurrent.flag & 1) == 1);
                    Assert.InRange(driver.BufferCurrent.Dtime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                }
            }
        }

        [Fact]
        public void WrongAddressGivesTheTimeoutMessageInTime()
        {
            using (StandIn device = StandIn.Start("pcu"))
            {
                PcuImages.NewHome();
                AppContextTests.Answer answer = new AppContextTests.Answer();
                AppContext.Instance._sysMsg = answer;
                Stopwatch watch = Stopwatch.StartNew();
                try { new DriverPCU(true).SetProtocol(ConnectionType.DevPCU, device.Dev(5)); }
                finally { AppContext.Instance._sysMsg = null; }
                // The timeout message must come within 900..3000 ms and be the only message shown.
                Assert.InRange(watch.ElapsedMilliseconds, 900, 3000);
                Assert.Equal("Ошибка:Превышено время ожидания данных", Assert.Single(answer.Shown));
            }
        }
    }
}
