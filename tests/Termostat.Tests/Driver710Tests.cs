using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Common.ModBusBase;
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;
using Termostat.Common.DATA.Old;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers._710;
using Termostat.Drivers.FDEV;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Drivers.PCU.Drivers;
using Termostat.Interfaces;
using Termostat.Unit._710;
using Termostat.Unit.Base;
using Termostat.Unit.Old;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// Драйвер ТМ-710 (drivers[0] программы) на стенд-ине прибора и на файлах File710*.
    /// </summary>
    public class Driver710Tests
    {
        private static Driver Connect(StandIn device, ConnectionType type)
        {
            // `NewHome` is called before the driver is built, so each device test starts from its
            // own home folder.
            PcuImages.NewHome();
            Driver driver = new Driver(true);
            // `SetProtocol` is expected to identify the device. The assert checks that the
            // connection type really took effect, rather than falling back to `noConnect_24` as in
            // the wrong-address test.
            driver.SetProtocol(type, device.Dev());
            Assert.Equal(type, driver.InOutProtocol.Device.CT);
            return driver;
        }

        private static Driver Connect(string file, ConnectionType type)
        {
            Driver driver = new Driver(true);
            // The file connection takes its type from the file itself through `FileType`. The
            // assert then checks it against the type the test expects.
            driver.SetProtocol(type, new FileDev(AppContext.Instance.iuniversalSettings) { Filename = file, CT = FileWorkProtocolPCU.FileType(file) });
            Assert.Equal(type, driver.InOutProtocol.Device.CT);
            return driver;
        }

        /// <summary>
        /// Сообщения ErrorReportMSG за время действия.
        /// </summary>
        private static List<string> Messages(Action act)
        {
            // The answerer is installed for the action only and removed in the finally block.
            // Messages raised outside the action are therefore not counted.
            AppContextTests.Answer answer = new AppContextTests.Answer();
            AppContext.Instance._sysMsg = answer;
            try { act(); }
            finally { AppContext.Instance._sysMsg = null; }
            return answer.Shown;
        }

        [Theory]
        [InlineData("710", ConnectionType.Dev710, ModBusMap710b.data_2_crc16)]
        [InlineData("710_24", ConnectionType.Dev710_24, ModBusMap710b.data_5_crc16)]
        public void SettingsOfTheVariantAreReadWithTheDeviceCrc(string type, ConnectionType ct, ushort crcWord)
        {
            using (StandIn device = StandIn.Start(type))
            {
                Driver driver = Connect(device, ct);
                // The read must return `SysSettigs` and show no message at all; any error text
                // shown during the run fails the test.
                Assert.Empty(Messages(() => Assert.Equal(WorkProc_Type.SysSettigs, PcuImages.Run(driver, driver.GetSettings))));
                Assert.False(driver.work_haserro);
                AllSettingsBaseL s = driver.DevSettingsBuffer;
                // All expected fields are packed into one tuple, so a single assert reports every
                // mismatch together.
                Assert.Equal(("71000001", 1u, 19200u, 1u, 20f, 95f, 85f), (s.sn, s.Adress, s.speed, s.SR, s.Tzad, s.Tmax[3], s.Tpod[1]));
                Assert.Equal((1u, 19200u), (s.Prev_Adress, s.Prev_speed));
                // Variants use either `AllSettings710L` or `AllSettings710_2L`. The cast throws
                // for any other buffer type, which also fails the test.
                Assert.Equal(new uint[] { 2, 3 }, s is AllSettings710L l ? l.adr_BUN : ((AllSettings710_2L)s).adr_BUN);
                // Relay fields exist only on `AllSettings710_3L`, so they are checked only for
                // variants whose buffer has that type.
                if (s is AllSettings710_3L l3) Assert.Equal((1, 60, 10f), (l3.type_Relay, l3.Trelay, l3.Pmax));
                // Reads one register at `crcWord` straight from the device. Its two bytes must
                // equal the first two bytes of the CRC parsed into the settings buffer.
                Assert.Equal(s.CRC[..2], driver.InOutProtocol.ReadBytesMassive(crcWord, 1));
                // `strCRC` is the first two CRC bytes read as a little-endian UInt16 and printed
                // as four hex digits. For example, bytes 0x34, 0x12 give "0x1234".
                Assert.Equal("0x" + BitConverter.ToUInt16(s.CRC, 0).ToString("X4"), s.strCRC);
            }
        }

        /// <summary>
        /// Действие модели настроек над drivers[0] программы; ожидание - после разбора результата моделью.
        /// </summary>
        private static void RunModel(Driver driver, Action job)
        {
            // The model finds its driver through the global connection type and `iConnection`.
            // Both are set here before the job starts.
            AppContext.Instance.CT = driver.InOutProtocol.Device.CT;
            AppContext.Instance.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = new IDriver[] { driver } });
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                RunWorkerCompletedEventHandler set = (sender, e) => done.Set();
                job();
                driver.WorkProc.RunWorkerCompleted += set;
                // Waits at most 10 s for the worker to finish. The handler is removed afterwards,
                // so later runs of the same driver do not signal this disposed event.
                Assert.True(done.Wait(10000));
                driver.WorkProc.RunWorkerCompleted -= set;
            }
        }

        [Fact]
        public void SettingsModelOfTheNodeReadsAndWritesThroughDriver0()
        {
            using (StandIn device = StandIn.Start("710_24"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710_24);
                // `ForConnection` returns the model for the connection type. The cast to
                // `AllSettings710_3` fails if a different model comes back for `Dev710_24`.
                AllSettings710_3 model = (AllSettings710_3)AllSettings710.ForConnection(ConnectionType.Dev710_24);
                void run(Action job) => RunModel(driver, job);

                run(model.Read);
                Assert.Equal((2, 60, 10f), (((BasisSettigs710)model.Base).PCU1.Value, model.Relay.Trelay.Value, model.Relay.Pmax.Value));
                // Only `dTnv` is edited. A write and a second read must show that value both in
                // the driver buffer and in the model.
                model.ShSettings.SelectShema.dTnv.Value = 2.5f;
                run(model.Write);
                Assert.False(driver.work_haserro);
                run(model.Read);
                Assert.Equal(2.5f, ((AllSettings710_3L)driver.DevSettingsBuffer).dTnv);
                Assert.Equal(2.5f, model.ShSettings.SelectShema.dTnv.Value);
            }
        }

        [Theory]
        [InlineData("710_24", ConnectionType.Dev710_24)]
        [InlineData("710_old", ConnectionType.Dev710Old)]
        public void NewThenWriteGivesTheDeviceTheStandardSettingsWithItsOwnSerialNumber(string type, ConnectionType ct)
        {
            // The old-firmware connection uses `AllSettingsOld`; every other type gets its model
            // from `ForConnection`. This is a factory, so the standard block below is built from a
            // fresh, unused model.
            Func<AllSettingsBase> model = () => ct == ConnectionType.Dev710Old ? new AllSettingsOld() : AllSettings710.ForConnection(ct);
            // Serialises a settings buffer into a 612-byte array, so two buffers can be compared
            // byte for byte.
            byte[] block(AllSettingsBaseL s) { byte[] b = new byte[612]; s.toArray0(ref b); return b; }
            using (StandIn device = StandIn.Start(type))
            {
                Driver driver = Connect(device, ct);
                AllSettingsBase node = model();
                // The `Yes` answerer from `Diagnostics710Tests` stays installed for the whole
                // read, CreateNew, write, read sequence.
                AppContext.Instance._sysMsg = new Diagnostics710Tests.Yes();
                try
                {
                    RunModel(driver, node.Read);
                    RunModel(driver, node.CreateNew);
                    RunModel(driver, node.Write);
                    Assert.False(driver.work_haserro);
                    RunModel(driver, node.Read);
                }
                finally
                {
                    AppContext.Instance._sysMsg = null;
                }
                Assert.False(driver.work_haserro);
                // After CreateNew and Write, the device must still report its own serial number.
                Assert.Equal("71000001", driver.DevSettingsBuffer.sn);
                // The standard settings are what a fresh model makes from an all-zero factory
                // block.
                byte[] standard = block(model().toLigth(new byte[88]));
                Assert.Equal(standard, block(driver.DevSettingsBuffer));
                // Applying `toLigth` with the device's real factory block must give the same
                // settings bytes.
                Assert.Equal(standard, block(node.toLigth(driver.DevSettingsBuffer.Factory)));
            }
        }

        [Fact]
        public void FailedWriteToAFileKeepsTheEditAndItsMark()
        {
            Driver driver = Connect(PcuImages.Tm710Settings(PcuImages.NewHome()), ConnectionType.File710_24);
            AllSettings710_3 model = (AllSettings710_3)AllSettings710.ForConnection(ConnectionType.File710_24);
            RunModel(driver, model.Read);
            model.ShSettings.SelectShema.dTnv.Value = 2.5f;
            // A write on a file connection must show exactly this one message and nothing else.
            Assert.Equal("ТМ-710:Запись в файл прибора не выполняется: подключитесь к прибору", Assert.Single(Messages(() => RunModel(driver, model.Write))));
            // After the refused write, the edited value and its `HasChanged` mark are both kept.
            Assert.Equal((2.5f, true), (model.ShSettings.SelectShema.dTnv.Value, model.ShSettings.SelectShema.dTnv.HasChanged));
        }

        [Fact]
        public void EveryDriverOfTheProgramTakesTm710AndPcuConnections()
        {
            foreach ((string type, ConnectionType ct) in new[] { ("710_23", ConnectionType.Dev710_23), ("pcu", ConnectionType.DevPCU) })
                using (StandIn device = StandIn.Start(type))
                {
                    PcuImages.NewHome();
                    IDriver[] drivers = { new Driver(true), new DriverPCU(0, true, ConnectionType.noConnect_24), new DriverPCU(1, true, ConnectionType.noConnect_24), new DriverPCU(true) };
                    foreach (IDriver driver in drivers)
                    {
                        driver.SetProtocol(ct, device.Dev());
                        Assert.Equal(ct, driver.InOutProtocol.Device.CT);
                    }
                }
        }

        [Fact]
        public void OldFirmwareConnectsWithDriver0AloneReadsItsBlockAndHourArchiveAndItsFileOpens()
        {
            using (StandIn device = StandIn.Start("710_old"))
            {
                string home = PcuImages.NewHome();
                Driver driver = new Driver(true);
                Connection connection = new Connection { DevDrivers = new IDriver[] { driver, new DriverPCU(0, true, ConnectionType.noConnect_24), new DriverPCU(1, true, ConnectionType.noConnect_24), new DriverPCU(true) } };
                // `Connection.Connect` must succeed for the old firmware with all four drivers
                // present.
                Assert.True(connection.Connect(ConnectionType.Dev710Old, device.Dev()));
                Assert.Empty(Messages(() => PcuImages.Run(driver, driver.GetSettings)));
                // `IsType` both checks that the buffer is `AllSettingsLOld` and casts it for the
                // field checks.
                AllSettingsLOld s = Assert.IsType<AllSettingsLOld>(driver.DevSettingsBuffer);
                Assert.Equal(("71000001", 20f, 85f, 100f), (s.sn, s.Tzad, s.Tpod[1], s.KvMax));
                Assert.Equal(s.CRC[..2], driver.InOutProtocol.ReadBytesMassive(ModBusMapOld.data_2_crc16, 1));
                PcuImages.Run(driver, driver.GetHourArchiv);
                Assert.Equal(900, driver.HourArhivBuffer.Count);

                driver.WorkFileName = Path.Combine(home, "old.dat");
                PcuImages.Run(driver, driver.CreateFile);
                // The file written by `CreateFile` must reopen as a `File710Old` connection, with
                // its type taken from the file.
                Assert.True(connection.Connect(ConnectionType.File710Old, new FileDev(AppContext.Instance.iuniversalSettings) { Filename = driver.WorkFileName, CT = FileWorkProtocolPCU.FileType(driver.WorkFileName) }));
            }
        }

        [Fact]
        public void ChangedPartsAndSerialNumberAreWrittenAndTheCrcComparedAfter()
        {
            using (StandIn device = StandIn.Start("710_2"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710_2);
                PcuImages.Run(driver, driver.GetSettings);
                AllSettingsBaseL s = driver.DevSettingsBuffer;
                // The CRC text is kept from before the write, so the write can be shown to change
                // it.
                string crc = s.strCRC;
                s.Tzad = 21.5f;
                // Each edit is marked in `HasChanged`. `SetSetting` must return `SaveToDev` and
                // the device must give back both new values.
                s.HasChanged[3] = true;
                s.sn = "71000077";
                s.HasChanged[9] = true;
                Assert.Empty(Messages(() => Assert.Equal(WorkProc_Type.SaveToDev, PcuImages.Run(driver, driver.SetSetting))));
                Assert.False(driver.work_haserro);
                Assert.Equal((21.5f, "71000077"), (driver.DevSettingsBuffer.Tzad, driver.DevSettingsBuffer.sn));
                Assert.NotEqual(crc, driver.DevSettingsBuffer.strCRC);
            }
        }

        [Fact]
        public void CurrentValuesFactorySettingsAndTheBusTrace()
        {
            using (StandIn device = StandIn.Start("710_23"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710_23);
                List<string> trace = new List<string>();
                // Every trace message of the bus is collected. For one current-value read there
                // must be exactly four.
                driver.MsgEvent += (sender, e) => trace.Add(e.Message);
                PcuImages.Run(driver, driver.GetCurrentValue);
                Assert.False(driver.work_haserro);
                CurrentValue710 c = driver.BufferCurrent;
                Assert.InRange(c.time_mk, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                Assert.All(c.Ti, t => Assert.InRange(t, 15f, 40f));
                // The current values must have `T` equal to `Ti` element by element.
                Assert.Equal(c.Ti, c.T);
                Assert.InRange(c.Vi, 7.9f, 16.1f);
                Assert.Equal((40f, 1u, 120u), (c.Kv, c.status, c.Thod));

                Assert.Equal(4, trace.Count);
                Assert.Equal(new[] { "1", device.Port }, trace[0].Split('\t')[1..3]);
                // This is ModBus function 03 from address 01, starting at register 0x07D0 (2000)
                // for 0x78 (120) registers. The reply byte count 0xF0 (240) is those 120 registers
                // at two bytes each.
                Assert.StartsWith(" ==> 01 03 07 D0 00 78", trace[0].Split('\t')[3]);
                Assert.StartsWith(" <== 01 03 F0", trace[1].Split('\t')[3]);

                PcuImages.Run(driver, driver.GetFCurrentValue);
                FactorySettings710 f = driver.FSettings;
                Assert.Equal(new[] { 1000f, 1000f, 1000f, 1000f }, f.Rref);
                Assert.Equal((1f, 0f, 1f, 0f, "71000001", 2), (f.k_K, f.k_B, f.k_KT, f.k_BT, f.SN, f.Mode));
                // Reading the factory values also fills `Hz` and `offset_2` of `BufferCurrent`.
                Assert.Equal((32771u, 3u), (driver.BufferCurrent.Hz, driver.BufferCurrent.offset_2));
            }
        }

        [Fact]
        public void OwnArchivesAllAndByRange()
        {
            using (StandIn device = StandIn.Start("710"))
            {
                Driver d = Connect(device, ConnectionType.Dev710);
                // Each archive is checked whole and then by range. The hour archive has 900
                // records, narrowed to indexes 100..149.
                DriverPCUDeviceTests.AssertArchive(d, d.GetHourArchiv, d.GetHourArchivRange, () => d.HourArhivBuffer, r => r.DateAndTime, 900, 100, 149,
                    (a, b) => { d.IsRangeUseHour = true; d.StartHour = a; d.StopHour = b; }, () => (d.StartHour, d.StopHour));
                DriverPCUDeviceTests.AssertArchive(d, d.GetNSArchiv, d.GetNSArchivRange, () => d.NSArhivBuffer, r => r.DateAndTime, 60, 10, 19,
                    (a, b) => { d.IsRangeUseNS = true; d.StartNS = a; d.StopNS = b; }, () => (d.StartNS, d.StopNS));
                DriverPCUDeviceTests.AssertArchive(d, d.GetJASArchiv, d.GetJASArchivRange, () => d.AdmEventsArhivBuffer, r => r.DateAndTime, 40, 5, 9,
                    (a, b) => { d.IsRangeUseJAS = true; d.StartJAS = a; d.StopJAS = b; }, () => (d.StartJAS, d.StopJAS));
                Assert.All(d.HourArhivBuffer, r => Assert.Equal((1u, 0xFu), (r.SR, r.sens_mask)));
                Assert.All(d.HourArhivBuffer, r => Assert.InRange(r.T[0], r.Tmin[0], r.Tmax[0]));
                Assert.Equal("Включение питания", d.AdmEventsArhivBuffer[0].Text);
                // Every event after the first power-on record must be one of the setpoint texts
                // matched by the pattern.
                Assert.All(d.AdmEventsArhivBuffer.Skip(1), r => Assert.Matches("^Т(зад|max Т\\d|min Т\\d)$", r.Text));
            }
        }

        [Fact]
        public void EraseWithTheStatusFlagLeavesAnEmptyArchive()
        {
            using (StandIn device = StandIn.Start("710"))
            {
                Driver d = Connect(device, ConnectionType.Dev710);
                // Each row gives the erase call, the status flag number it must set, the archive
                // read, and the count that must drop to zero.
                foreach ((Action erase, int flag, Action read, Func<int> count) in new (Action, int, Action, Func<int>)[]
                {
                    (() => d.SetCMD2(0), 2, d.GetHourArchiv, () => d.HourArhivBuffer.Count),
                    (() => d.SetCMD20(0), 20, d.GetJASArchiv, () => d.AdmEventsArhivBuffer.Count)
                })
                {
                    PcuImages.Run(d, erase);
                    // An erase must mark `NeedsetCMD2` and select its flag number, and the flag
                    // must read as set straight after.
                    Assert.True(d.NeedsetCMD2);
                    Assert.Equal(flag, d.FlagNum);
                    PcuImages.Run(d, d.StatusFlagValue);
                    Assert.True(d.FlagValue);
                    Stopwatch wait = Stopwatch.StartNew();
                    // Polls the status flag for up to 5 s. The assert below fails if it is still
                    // set after that.
                    while (d.FlagValue && wait.ElapsedMilliseconds < 5000)
                        PcuImages.Run(d, d.StatusFlagValue);
                    Assert.False(d.FlagValue);
                    // Reading an erased archive must show a message containing "Записей нет" and
                    // leave the buffer empty.
                    Assert.Contains(Messages(() => PcuImages.Run(d, read)), m => m.Contains("Записей нет"));
                    Assert.Equal(0, count());
                }
            }
        }

        [Fact]
        public void SerialNumberAndClockAreSetAndReadBack()
        {
            using (StandIn device = StandIn.Start("710_24"))
            {
                Driver driver = Connect(device, ConnectionType.Dev710_24);
                // The serial number set here is read back through the factory values. The settings
                // read afterwards must show no message.
                PcuImages.Run(driver, () => driver.SetSerNum("71000099"));
                PcuImages.Run(driver, driver.GetFCurrentValue);
                Assert.Equal("71000099", driver.FSettings.SN);
                Assert.Empty(Messages(() => PcuImages.Run(driver, driver.GetSettings)));

                DateTime back = DateTime.Now.AddDays(-2);
                // Moves the device clock two days back. This must set `NeedsetCMD2`, and
                // `GetCurTime` must read back a time within -2..+5 s of the value sent.
                PcuImages.Run(driver, () => driver.SetCurTime(back));
                Assert.True(driver.NeedsetCMD2);
                Assert.Equal(WorkProc_Type.GetCurTime, PcuImages.Run(driver, driver.GetCurTime));
                Assert.InRange(driver.DevSettingsBuffer.CurrentDtime, back.AddSeconds(-2), back.AddSeconds(5));
                // `SyncCurTime` clears `NeedsetCMD2` and brings the clock within a few seconds of
                // now.
                PcuImages.Run(driver, driver.SyncCurTime);
                Assert.False(driver.NeedsetCMD2);
                PcuImages.Run(driver, driver.GetCurTime);
                Assert.InRange(driver.DevSettingsBuffer.CurrentDtime, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(2));
            }
        }

        /// <summary>
        /// Часовая запись ТМ-710 номер k: дата Start + k ч, схема 2, T1 = k % 100.
        /// </summary>
        private static byte[] HourRecord(int k)
        {
            // For example, k = 250 gives a 76-byte record dated `Start` + 250 h, with 2 in byte 8
            // and 50.0f as a float at byte 16.
            byte[] r = new byte[76];
            PcuImages.Date(r, PcuImages.Start.AddHours(k));
            r[8] = 2;
            BitConverter.GetBytes((float)(k % 100)).CopyTo(r, 16);
            return r;
        }

        /// <summary>
        /// Образ ТМ-710_2: заводской блок и блок настроек s с CRC и временем, часовой архив из count записей (прошел круг)
        /// с номерами первой и последней записи; НС и журнал пусты.
        /// </summary>
        private static string Image710_2(string folder, AllSettingsBaseL s, int count)
        {
            // The whole data area starts as 0xFF bytes. Only the parts written below hold values.
            byte[] data = Enumerable.Repeat((byte)0xFF, 1632 * 256).ToArray();
            byte[] block = new byte[576];
            s.toArray0(ref block);
            s.Factory.CopyTo(data, 0);
            // The factory block goes at offset 0 and the 576-byte settings block directly after it
            // at 88.
            block.CopyTo(data, 88);
            // The CRC16 covers the factory and settings blocks together (88 + 576 = 664 bytes). It
            // is stored as four bytes at 4000.
            BitConverter.GetBytes((uint)ModBusRTU.CRC16(data, 88 + 576)).CopyTo(data, 4000);
            DateTime now = DateTime.Now;
            // Writes nine Int32 values of four bytes each at 4004: seconds, minutes, hours, day,
            // month counted from zero, years since 1900, then three zeros.
            new[] { now.Second, now.Minute, now.Hour, now.Day, now.Month - 1, now.Year - 1900, 0, 0, 0 }.SelectMany(BitConverter.GetBytes).ToArray().CopyTo(data, 4004);
            PcuImages.Ring(384, 76, count, HourRecord).CopyTo(data, 1024 * 256);
            // `Ring` and `Survivors` get the same arguments, so `kept` lists the record numbers
            // the image holds, oldest first.
            int[] kept = PcuImages.Survivors(384, 76, count).ToArray();
            // Map constants are register numbers. They are doubled to byte offsets because each
            // ModBus register is two bytes.
            BitConverter.GetBytes(kept.Last() % 1272).CopyTo(data, ModBusMap710b.p_adr_hour * 2);
            BitConverter.GetBytes(kept.First() % 1272).CopyTo(data, ModBusMap710b.p_ferst_hour * 2);
            string file = Path.Combine(folder, "710_2.dat");
            // The file is the File710_2 header from `CreateHeader` followed by the data area.
            File.WriteAllBytes(file, FileWorkProtocolPCU.CreateHeader(ConnectionType.File710_2).Concat(data).ToArray());
            return file;
        }

        [Fact]
        public void File710_2ImageGivesSettingsAndItsHourArchive()
        {
            string home = PcuImages.NewHome();
            AllSettingsBaseL expected = new AllSettingsBaseL { Adress = 7, speed = 9600, SR = 2, Tzad = 18.5f, KvAv = 33 };
            expected.Tnar[5] = 12.5f;
            // The serial number goes into the factory block at byte 76. It must come back as `sn`
            // from the file.
            Encoding.ASCII.GetBytes("71000005").CopyTo(expected.Factory, 76);
            Driver driver = Connect(Image710_2(home, expected, 1300), ConnectionType.File710_2);

            Assert.Empty(Messages(() => PcuImages.Run(driver, driver.GetSettings)));
            AllSettingsBaseL s = driver.DevSettingsBuffer;
            Assert.Equal(("71000005", 7u, 9600u, 2u, 18.5f, 12.5f, 33f), (s.sn, s.Adress, s.speed, s.SR, s.Tzad, s.Tnar[5], s.KvAv));

            int[] kept = PcuImages.Survivors(384, 76, 1300).ToArray();
            Assert.Equal(WorkProc_Type.FileReadHour, PcuImages.Run(driver, driver.GetHourArchiv));
            // The hour archive from the file must have exactly the kept records, in order, with
            // each date and T1 as built by `HourRecord`.
            Assert.Equal(kept.Select(k => PcuImages.Start.AddHours(k)), driver.HourArhivBuffer.Select(r => r.DateAndTime));
            Assert.Equal(kept.Select(k => (float)(k % 100)), driver.HourArhivBuffer.Select(r => r.T[0]));
            PcuImages.Run(driver, driver.GetHourArchivRange);
            Assert.Equal((PcuImages.Start.AddHours(kept[0]), PcuImages.Start.AddHours(kept.Last())), (driver.StartHour, driver.StopHour));
            driver.IsRangeUseHour = true;
            // The range kept[10]..kept[20] is inclusive, so kept[10..21] gives the 11 expected
            // records.
            driver.StartHour = PcuImages.Start.AddHours(kept[10]);
            driver.StopHour = PcuImages.Start.AddHours(kept[20]);
            PcuImages.Run(driver, driver.GetHourArchiv);
            Assert.Equal(kept[10..21].Select(k => PcuImages.Start.AddHours(k)), driver.HourArhivBuffer.Select(r => r.DateAndTime));
            // The NS archive in the image was left unwritten, so reading it must report "Записей
            // нет".
            Assert.Contains(Messages(() => PcuImages.Run(driver, driver.GetNSArchiv)), m => m.Contains("Записей нет"));
        }

        [Fact]
        public void SettingsFileOfCreateFileOpensAndReadsBack()
        {
            string home = PcuImages.NewHome();
            Driver offline = new Driver(true);
            // A driver with no connection loads default settings, takes three edits and writes
            // them to a file with `CreateFile`.
            Assert.Equal(WorkProc_Type.LoadDefaultSettings, PcuImages.Run(offline, offline.LoadDefaultSettings));
            offline.DevSettingsBuffer.Tzad = 22.5f;
            offline.DevSettingsBuffer.Adress = 3;
            offline.DevSettingsBuffer.sn = "71000042";
            offline.WorkFileName = Path.Combine(home, "settings.dat");
            Assert.Equal(WorkProc_Type.SaveToFile, PcuImages.Run(offline, offline.CreateFile));

            // A second driver opens that file as `File710_24` and must read back the three edited
            // values.
            Driver reader = Connect(offline.WorkFileName, ConnectionType.File710_24);
            Assert.Empty(Messages(() => PcuImages.Run(reader, reader.GetSettings)));
            Assert.Equal((22.5f, 3u, "71000042"), (reader.DevSettingsBuffer.Tzad, reader.DevSettingsBuffer.Adress, reader.DevSettingsBuffer.sn));
        }

        [Fact]
        public void WrongAddressGivesTheTimeoutMessage()
        {
            using (StandIn device = StandIn.Start("710"))
            {
                PcuImages.NewHome();
                Driver driver = new Driver(true);
                Assert.Equal("Ошибка:Превышено время ожидания данных", Assert.Single(Messages(() => driver.SetProtocol(ConnectionType.Dev710, device.Dev(5)))));
                Assert.Equal(ConnectionType.noConnect_24, driver.InOutProtocol.Device.CT);
            }
        }
    }
}
