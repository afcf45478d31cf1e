/*
 * Builds the test input files and waits for driver jobs. NewHome gives each test a new temporary
 * folder, points the process-wide HOME at it and replaces the shared AppContext settings, so it
 * must run before any device or driver is created. Settings produces seed-dependent PCU settings.
 * Image, HourRecord, NSRecord and JASRecord turn settings and record indices into raw bytes. Ring
 * lays records into erased 4096-byte blocks the way a wrapping flash log does. Tm710 packs both
 * settings blocks and six rings behind a file header, and Cfg writes a standalone settings file
 * with its CRC. Survivors predicts which records a ring still holds, so tests can compare against
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Drivers.PCU.Drivers;
using Unversal.SectionSettings;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// Входные файлы БУН и ТМ-710 для тестов (во временной домашней папке) и ожидание заданий драйвера.
    /// </summary>
    internal static class PcuImages
    {
        /// <summary>
        /// Each count exceeds its ring's capacity (hour 768, NS 1792, journal 896), so every ring
        /// wraps.
        /// </summary>
        public const int HourCount = 900, NSCount = 1900, JASCount = 1000;
        /// <summary>
        /// Every record date is an offset from this time.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 1, 1);

        /// <summary>
        /// Временная домашняя папка (рабочие файлы драйверов - в Documents\Термостат_v5) и пустые настройки.
        /// </summary>
        public static string NewHome()
        {
            // A new GUID per call keeps the files of different tests apart.
            string home = Path.Combine(Path.GetTempPath(), "tm5-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            // HOME is process-wide, so the most recent NewHome decides where every driver writes.
            Environment.SetEnvironmentVariable("HOME", home);
            // Fresh settings stop keys set by earlier tests, such as FileDevSettings/FileName,
            // from carrying over.
            AppContext.Instance.iuniversalSettings = new UniversalSettings();
            return home;
        }

        /// <summary>
        /// Запускает задание и ждет его завершения; возвращает его тип.
        /// </summary>
        public static WorkProc_Type Run(BaseDriver driver, Action start)
        {
            // Stays -1 when the job completes with an error, because the handler assigns the
            // result only when e.Error is null.
            WorkProc_Type result = (WorkProc_Type)(-1);
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                RunWorkerCompletedEventHandler handler = (s, e) => { if (e.Error == null) result = (WorkProc_Type)e.Result; done.Set(); };
                // The handler is attached before start, so a job that finishes at once still
                // signals done.
                driver.WorkProc.RunWorkerCompleted += handler;
                start();
                bool finished = done.Wait(TimeSpan.FromSeconds(60));
                // The handler is removed and the loop then waits for IsBusy to clear, so the next
                // Run on the same driver finds the worker idle.
                driver.WorkProc.RunWorkerCompleted -= handler;
                while (driver.WorkProc.IsBusy) Thread.Sleep(1);
                // The timeout is thrown only after this cleanup.
                if (!finished) throw new TimeoutException();
            }
            return result;
        }

        /// <summary>
        /// sn, bvers[2], Adress, sys_mng, Pump1_Р1 and Sensors_Pmax depend on seed. For seed 2
        /// these are Adress 2, sys_mng 3, Pump1_Р1 4.25 and Sensors_Pmax[0] 8.
        /// </summary>
        public static AllSettingsPCUL Settings(int seed)
        {
            AllSettingsPCUL s = new AllSettingsPCUL
            {
                sn = "БУН-" + seed,
                bvers = new byte[] { 1, 2, (byte)seed, 0 },
                Adress = (uint)seed,
                speed = 9600,
                out_mng = 3,
                sys_mng = (uint)seed + 1,
                time_pump = 12,
                time_restart = 7,
                Pump1_regim = 2,
                Pump1_ctrl_alarm = 1,
                Pump1_ctrl_start = 2,
                Pump1_Tmsiz = 90,
                Pump1_Р1 = 2.25f + seed,
                Pump1_Р2 = 4.5f,
                Pump2_Tctrl = 40,
                Pump2_Р2 = 5.75f
            };
            // Five sensors: types alternate 0 and 1, inputs run 5 down to 1, and Pabs runs 0, 0.5,
            // up to 2.
            for (int i = 0; i < 5; i++)
            {
                s.Sensors_type[i] = (uint)(i % 2);
                s.Sensors_inp[i] = (uint)(5 - i);
                s.Sensors_Pmax[i] = 6 + i + seed;
                s.Sensors_Pabs[i] = 0.5f * i;
            }
            return s;
        }

        /// <summary>
        /// Образ настроек 204 байта: sn, версия, адрес, скорость, конфигурация.
        /// </summary>
        public static byte[] Image(AllSettingsPCUL s)
        {
            // Layout: sn encoded in code page 1251 at offset 0, the 4 bvers bytes at 12, and 188
            // bytes from toArray0 at 16, for 16 + 188 = 204.
            byte[] image = new byte[204];
            Encoding.GetEncoding(1251).GetBytes(s.sn).CopyTo(image, 0);
            s.bvers.CopyTo(image, 12);
            byte[] tail = new byte[188];
            s.toArray0(ref tail);
            tail.CopyTo(image, 16);
            return image;
        }

        public static byte[] Crc(byte[] data, int start, int length)
        {
            // A new AllSettingsPCUL is used only for its GetCRC over data[start, start + length).
            byte[] crc = new byte[2];
            new AllSettingsPCUL().GetCRC(data, ref crc, start, length);
            return crc;
        }

        public static void Date(byte[] record, DateTime d)
        {
            // Six bytes at offset 0: year minus 2000, month, day, hour, minute, second. A year of
            // 2026 is stored as 26.
            new byte[] { (byte)(d.Year - 2000), (byte)d.Month, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second }.CopyTo(record, 0);
        }

        /// <summary>
        /// 128 bytes. The uint at 8 has bit pcu set only when k is divisible by 3. Floats at 12, 32
        /// and 52 hold three groups of five values. For k = 3 and pcu = 1 the flag is 2 and the
        /// floats at 12 are 3.5 to 7.5.
        /// </summary>
        public static byte[] HourRecord(int k, int pcu)
        {
            byte[] r = new byte[128];
            Date(r, Start.AddHours(k));
            BitConverter.GetBytes((uint)(k % 3 == 0 ? 1 << pcu : 0)).CopyTo(r, 8);
            for (int i = 0; i < 5; i++)
            {
                // Bytes 12 to 31 hold k % 100 + i + pcu/2, bytes 32 to 51 hold i, and bytes 52 to
                // 71 hold 200 + i.
                BitConverter.GetBytes(k % 100 + i + pcu * 0.5f).CopyTo(r, 12 + i * 4);
                BitConverter.GetBytes((float)i).CopyTo(r, 32 + i * 4);
                BitConverter.GetBytes(200f + i).CopyTo(r, 52 + i * 4);
            }
            return r;
        }

        public static byte[] NSRecord(int k, int pcu)
        {
            byte[] r = new byte[16];
            // 16 bytes: the date, then uint k*10 + pcu at 8.
            Date(r, Start.AddMinutes(10 * k));
            BitConverter.GetBytes((uint)(k * 10 + pcu)).CopyTo(r, 8);
            return r;
        }

        /// <summary>
        /// Журнал: изменение давления Р1 насоса 1 (слово 16) со значения k на k + 1.
        /// </summary>
        public static byte[] JASRecord(int k, int pcu)
        {
            byte[] r = new byte[32];
            // The date adds pcu minutes, so records of different PCUs differ. For k = 7 and pcu =
            // 1 it is 211 minutes, which is 03:31. Code 200 sits at 8 and word 16 at 10.
            Date(r, Start.AddMinutes(30 * k + pcu));
            BitConverter.GetBytes((ushort)200).CopyTo(r, 8);
            BitConverter.GetBytes((ushort)16).CopyTo(r, 10);
            BitConverter.GetBytes((float)k).CopyTo(r, 12);
            BitConverter.GetBytes(k + 1f).CopyTo(r, 16);
            return r;
        }

        /// <summary>
        /// Кольцевой буфер (в блоке 4096 байт - 4096 / length записей): при входе в блок он стирается, затем пишутся
        /// записи; count больше емкости - буфер прошел круг.
        /// </summary>
        public static byte[] Ring(int pages, int length, int count, Func<int, byte[]> record)
        {
            // The ring is pages*256 bytes, and 0xFF marks erased space.
            byte[] ring = Enumerable.Repeat((byte)0xFF, pages * 256).ToArray();
            // For 128-byte records, perBlock is 32. With 384 pages that is 24 blocks, giving a
            // capacity of 768.
            int perBlock = 4096 / length, capacity = ring.Length / 4096 * perBlock;
            for (int k = 0; k < count; k++)
            {
                // After capacity records, writing starts over at slot 0.
                int slot = k % capacity;
                if (slot % perBlock == 0)
                    Array.Fill(ring, (byte)0xFF, slot / perBlock * 4096, 4096);
                // Slot s lands at block s/perBlock, record s%perBlock. For slot 33 with 128-byte
                // records, that is offset 4096 + 128.
                record(k).CopyTo(ring, slot / perBlock * 4096 + slot % perBlock * length);
            }
            return ring;
        }

        /// <summary>
        /// Записи, оставшиеся в кольце из count записанных (старые первыми).
        /// </summary>
        public static IEnumerable<int> Survivors(int pages, int length, int count)
        {
            int perBlock = 4096 / length, capacity = pages * 256 / 4096 * perBlock;
            // After wrapping, the current block holds only (count-1)%perBlock + 1 new records and
            // the rest of it is erased. So capacity - perBlock older records survive beside them.
            // For the hour ring: 768 - 32 + 3 + 1 = 740, giving k = 160..899.
            int kept = count <= capacity ? count : capacity - perBlock + (count - 1) % perBlock + 1;
            return Enumerable.Range(count - kept, kept);
        }

        /// <summary>
        /// Образ ТМ-710 (заголовок, регистр r - байты 2r данных): настройки БУН1 и БУН2 в листе 4096 и архивы обоих.
        /// </summary>
        public static string Tm710(string folder, AllSettingsPCUL pcu1, AllSettingsPCUL pcu2)
        {
            // 3680 pages of 0xFF. The pcu1 settings sit at 8192, with pcu2 right after at 8396.
            byte[] data = Enumerable.Repeat((byte)0xFF, 3680 * 256).ToArray();
            Image(pcu1).CopyTo(data, 8192);
            Image(pcu2).CopyTo(data, 8192 + 204);
            for (int pcu = 1; pcu <= 2; pcu++)
            {
                int p = pcu;
                // Page offsets: pcu1 has hour 2464, NS 2848 and journal 2960. pcu2 has 3072, 3456
                // and 3568. Each ring follows the previous one without a gap, and the last ends at
                // 3568 + 112 = 3680.
                Ring(384, 128, HourCount, k => HourRecord(k, p)).CopyTo(data, (pcu == 1 ? 2464 : 3072) * 256);
                Ring(112, 16, NSCount, k => NSRecord(k, p)).CopyTo(data, (pcu == 1 ? 2848 : 3456) * 256);
                Ring(112, 32, JASCount, k => JASRecord(k, p)).CopyTo(data, (pcu == 1 ? 2960 : 3568) * 256);
            }
            string file = Path.Combine(folder, "tm710.dat");
            // The header from CreateHeader(File710) goes before the data.
            File.WriteAllBytes(file, FileWorkProtocolPCU.CreateHeader(ConnectionType.File710).Concat(data).ToArray());
            return file;
        }

        /// <summary>
        /// Файл настроек ТМ-710_24 со стандартными настройками: CreateFile драйвера ТМ-710 без связи.
        /// </summary>
        public static string Tm710Settings(string folder)
        {
            // An offline 710 driver loads its defaults and writes them with CreateFile. Neither
            // job's result is checked.
            Termostat.Drivers._710.Driver offline = new Termostat.Drivers._710.Driver(true);
            Run(offline, offline.LoadDefaultSettings);
            offline.WorkFileName = Path.Combine(folder, "settings.dat");
            Run(offline, offline.CreateFile);
            return offline.WorkFileName;
        }

        /// <summary>
        /// Файл настроек БУН: конфигурация 180 байт и ее CRC.
        /// </summary>
        public static string Cfg(string folder, AllSettingsPCUL s)
        {
            // 184 bytes: the 180-byte configuration, its 2-byte CRC at 180, then 2 zero bytes. The
            // fixed name bun.cfg means a second call in the same folder overwrites the file.
            byte[] cfg = new byte[184];
            s.toArray(ref cfg);
            Crc(cfg, 0, 180).CopyTo(cfg, 180);
            string file = Path.Combine(folder, "bun.cfg");
            File.WriteAllBytes(file, cfg);
            return file;
        }
    }
}
