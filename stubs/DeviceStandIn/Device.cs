// Stand-in for the БУН / ТМ-710 devices, used by tests and tries; not the devices' firmware.
// Device: the register image (БУН and ТМ-710 maps), live values, the command block at 3000 (ТМ-710 part: Tm710.cs).
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    // Little-endian access to the byte image ("device memory order").
    public static class Bytes
    {
        public static ushort U16(byte[] b, int at) => BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(at));
        public static uint U32(byte[] b, int at) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(at));
        public static int I32(byte[] b, int at) => BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(at));
        public static float F32(byte[] b, int at) => BinaryPrimitives.ReadSingleLittleEndian(b.AsSpan(at));
        public static void U16(byte[] b, int at, ushort v) => BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(at), v);
        public static void U32(byte[] b, int at, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(at), v);
        public static void I32(byte[] b, int at, int v) => BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(at), v);
        public static void F32(byte[] b, int at, float v) => BinaryPrimitives.WriteSingleLittleEndian(b.AsSpan(at), v);
    }

    // The 204-byte settings image: 51 words of 32 bits; the configuration is words 6-50.
    public static class SettingsImage
    {
        public const int Size = 204;
        public const int ConfigOffset = 24;
        public const int ConfigSize = 180;
        const int WordVersion = 3, WordAdress = 4, WordSpeed = 5;
        const int WordPump1 = 10, WordPump2 = 18, WordSensors = 26;

        public static void Init(byte[] mem, int at, string sn, uint address, uint speed)
        {
            Array.Clear(mem, at, Size);
            byte[] text = Encoding.ASCII.GetBytes(sn);
            Array.Copy(text, 0, mem, at, Math.Min(text.Length, 11));
            mem[at + 4 * WordVersion] = 1;
            mem[at + 4 * WordVersion + 1] = 2;
            Bytes.U32(mem, at + 4 * WordAdress, address);
            Bytes.U32(mem, at + 4 * WordSpeed, speed);
            WriteDefaultConfig(mem, at);
        }

        public static void SetAddressAndSpeed(byte[] mem, int at, uint address, uint speed)
        {
            Bytes.U32(mem, at + 4 * WordAdress, address);
            Bytes.U32(mem, at + 4 * WordSpeed, speed);
        }

        // Factory / standard configuration (words 6-50).
        public static void WriteDefaultConfig(byte[] mem, int at)
        {
            Array.Clear(mem, at + ConfigOffset, ConfigSize);
            Bytes.U32(mem, at + 4 * 8, 10);  // time_pump
            Bytes.U32(mem, at + 4 * 9, 5);   // time_restart
            foreach (int pump in new[] { WordPump1, WordPump2 })
            {
                int w = at + 4 * pump;
                Bytes.U32(mem, w, 1);        // regim
                Bytes.U32(mem, w + 12, 30);  // Tctrl
                Bytes.U32(mem, w + 16, 10);  // Tstart
                Bytes.U32(mem, w + 20, 60);  // Tmsiz
                Bytes.F32(mem, w + 24, 2.5f); // Р1
                Bytes.F32(mem, w + 28, 4.0f); // Р2
            }
            for (int i = 0; i < 5; i++)
            {
                int w = at + 4 * (WordSensors + 5 * i);
                Bytes.U32(mem, w, 1);            // type
                Bytes.U32(mem, w + 4, (uint)(i + 1)); // inp
                Bytes.F32(mem, w + 12, 10f);     // Pmax
            }
        }

        public static ushort ConfigCrc(byte[] mem, int at) => Crc16.Compute(mem, at + ConfigOffset, ConfigSize);

        public static float Pmax(byte[] mem, int at, int sensor) => Bytes.F32(mem, at + 4 * (WordSensors + 5 * sensor + 3));
        public static float PumpP1(byte[] mem, int at) => Bytes.F32(mem, at + 4 * (WordPump1 + 6));
        public static float PumpP2(byte[] mem, int at) => Bytes.F32(mem, at + 4 * (WordPump1 + 7));

        // Kind of a configuration word, for the generated journal.
        public static bool IsFloatWord(int word)
        {
            if (word >= WordPump1 && word < WordSensors)
                return (word - WordPump1) % 8 >= 6;
            return word >= WordSensors && (word - WordSensors) % 5 >= 2;
        }

        public static bool IsTimeWord(int word)
        {
            if (word == 8 || word == 9)
                return true;
            return word >= WordPump1 && word < WordSensors && (word - WordPump1) % 8 is 3 or 4 or 5;
        }

        public static bool IsPairWord(int word) => word == WordPump1 + 2 || word == WordPump2 + 2;

        // Number of values of a small enumeration word (out_mng, sys_mng, regim, reg_auto, sensor type, inp).
        public static uint EnumSize(int word)
        {
            if (word < WordPump1)
                return 4;
            if (word < WordSensors)
                return (word - WordPump1) % 8 == 0 ? 3u : 2u;
            return (word - WordSensors) % 5 == 0 ? 3u : 5u;
        }
    }

    public sealed partial class Device
    {
        public const int RegisterCount = 4096;

        // БУН registers
        const int RegK = 0, RegB = 10, RegSettings = 20, RegTimer = 122;
        const int RegCrcBlock = 2000, RegAdc = 2018, RegCurrent = 2028;
        // ТМ-710 registers
        const int RegClock = 2002, PcuCurrent = 102, PcuFlag = 64;
        // both
        const int RegId = 2064, RegCommand = 3000, RegStatus = 3008, RegAnswer = 3010;

        const int Nominal_K = 1000;
        const ushort ProgramCrc = 0x5AA5;

        readonly byte[] mem = new byte[RegisterCount * 2];
        readonly object sync = new object();
        readonly bool isPcu;
        readonly int[] pcuBlocks = new int[0];
        readonly ArchiveSet[] archives;
        readonly Stopwatch uptime = Stopwatch.StartNew();

        public Device(string type, uint address, uint baud)
        {
            DateTime now = DateTime.Now;
            DateTime endHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            int variant;
            switch (type)
            {
                case "pcu": isPcu = true; variant = 0; break;
                case "710": variant = 0; break;
                case "710_old": variant = 1; break;
                case "710_2": variant = 2; break;
                case "710_23": variant = 3; break;
                case "710_24": variant = 4; break;
                default: throw new ArgumentException("unknown type " + type);
            }

            if (isPcu)
            {
                for (int i = 0; i < 5; i++)
                {
                    Bytes.U32(mem, Byte(RegK + 2 * i), Nominal_K);
                    Bytes.I32(mem, Byte(RegB + 2 * i), 0);
                }
                SettingsImage.Init(mem, Byte(RegSettings), "10050001", address, baud);
                Bytes.U32(mem, Byte(RegTimer), 32768);
                Bytes.U16(mem, Byte(RegCrcBlock) + 4, ProgramCrc);
                Array.Copy(mem, Byte(RegSettings) + 12, mem, Byte(RegCrcBlock) + 8, 4);
                Bytes.U16(mem, Byte(RegId), 1);
                Bytes.U16(mem, Byte(RegId + 1), 0);
                archives = new[] { null, ArchiveSet.Generate(endHour, 1, 2.8f) };
                UpdateSettingsCrc();
            }
            else
            {
                Bytes.U16(mem, Byte(RegId), 710);
                Bytes.U16(mem, Byte(RegId + 1), (ushort)variant);
                pcuBlocks = variant == 1 ? new int[0] : variant == 4 ? new[] { 2270, 2456 } : new[] { 2258, 2444 };
                for (int p = 0; p < pcuBlocks.Length; p++)
                    SettingsImage.Init(mem, Byte(pcuBlocks[p]), "2001000" + (p + 1), (uint)(p + 1), 19200);
                archives = new[] { ArchiveSet.Generate710(endHour), ArchiveSet.Generate(endHour, 1, 2.8f), ArchiveSet.Generate(endHour, 2, 3.3f) };
                Init710(variant, address, baud);
            }
            AnswerNone();
            Refresh();
        }

        static int Byte(int register) => 2 * register;

        public ushort[] Read(int start, int count)
        {
            lock (sync)
            {
                Refresh();
                var values = new ushort[count];
                for (int i = 0; i < count; i++)
                    values[i] = Bytes.U16(mem, Byte(start + i));
                return values;
            }
        }

        public void Write(int start, ushort[] values)
        {
            lock (sync)
            {
                for (int i = 0; i < values.Length; i++)
                    Bytes.U16(mem, Byte(start + i), values[i]);
                if (isPcu)
                    UpdateSettingsCrc();
                else
                    Written710(start, values.Length);
                if (start <= RegCommand && RegCommand < start + values.Length)
                    ApplyCommand();
            }
        }

        void UpdateSettingsCrc()
        {
            Bytes.U16(mem, Byte(RegCrcBlock), SettingsImage.ConfigCrc(mem, Byte(RegSettings)));
        }

        // ---- live values ----

        // The "true" loop current of a sensor, mA: slow waves around 8.8..10.2 mA.
        double SensorCurrent(int unit, int sensor)
        {
            double t = uptime.Elapsed.TotalSeconds;
            double fraction = 0.30 + 0.01 * sensor + 0.05 * Math.Sin(2 * Math.PI * t / (90 + 15 * sensor) + sensor + 2 * unit);
            return 4 + 16 * fraction;
        }

        void Refresh()
        {
            if (isPcu)
            {
                int settings = Byte(RegSettings);
                var p = new float[5];
                for (int i = 0; i < 5; i++)
                {
                    uint adc = (uint)Math.Round(SensorCurrent(0, i) * 1e6 / Nominal_K);
                    Bytes.U32(mem, Byte(RegAdc + 2 * i), adc);
                    double current = (adc * (double)Bytes.U32(mem, Byte(RegK + 2 * i)) + Bytes.I32(mem, Byte(RegB + 2 * i))) / 1e6;
                    p[i] = (float)((current - 4) / 16 * SettingsImage.Pmax(mem, settings, i));
                }
                WriteCurrentValues(Byte(RegCurrent), settings, p);
            }
            else
            {
                for (int u = 0; u < pcuBlocks.Length; u++)
                {
                    int settings = Byte(pcuBlocks[u]);
                    var p = new float[5];
                    for (int i = 0; i < 5; i++)
                        p[i] = (float)((SensorCurrent(u, i) - 4) / 16 * SettingsImage.Pmax(mem, settings, i));
                    int current = Byte(pcuBlocks[u] + PcuCurrent);
                    Array.Clear(mem, current, 68);
                    WriteCurrentValues(current, settings, p);
                    Bytes.U32(mem, current + PcuFlag, 1);
                }
                WriteClock();
                Refresh710();
            }
        }

        // 36 bytes: status, P[5], pumps, ns, chip temperature.
        void WriteCurrentValues(int at, int settings, float[] p)
        {
            uint ns = 0;
            if (p[0] < SettingsImage.PumpP1(mem, settings))
                ns |= 1u << 8;
            if (p[0] > SettingsImage.PumpP2(mem, settings))
                ns |= 1u << 9;
            Bytes.U32(mem, at, 1);
            for (int i = 0; i < 5; i++)
                Bytes.F32(mem, at + 4 + 4 * i, p[i]);
            Bytes.U32(mem, at + 24, 1);
            Bytes.U32(mem, at + 28, ns);
            Bytes.F32(mem, at + 32, (float)(31.5 + 1.5 * Math.Sin(uptime.Elapsed.TotalSeconds / 300)));
        }

        void WriteClock()
        {
            DateTime now = DateTime.Now + clockShift;
            int at = Byte(RegClock);
            int[] tm =
            {
                now.Second, now.Minute, now.Hour, now.Day, now.Month - 1, now.Year - 1900,
                (int)now.DayOfWeek, now.DayOfYear - 1, TimeZoneInfo.Local.IsDaylightSavingTime(now) ? 1 : 0,
            };
            for (int i = 0; i < tm.Length; i++)
                Bytes.I32(mem, at + 4 * i, tm[i]);
            int[] bcd = { now.Second, now.Minute, now.Hour, (int)now.DayOfWeek, now.Day, now.Month, now.Year % 100, 0 };
            for (int i = 0; i < bcd.Length; i++)
                mem[at + 36 + i] = (byte)((bcd[i] / 10 << 4) | (bcd[i] % 10));
        }

        // ---- commands ----

        void SetStatusBit(int bit, bool on)
        {
            uint status = Bytes.U32(mem, Byte(RegStatus));
            status = on ? status | (1u << bit) : status & ~(1u << bit);
            Bytes.U32(mem, Byte(RegStatus), status);
        }

        // Sets status bit "bit" while a long command runs; its work is done 1.5 s later.
        void Busy(int bit, Action work)
        {
            SetStatusBit(bit, true);
            Task.Delay(1500).ContinueWith(_ =>
            {
                lock (sync)
                {
                    work();
                    SetStatusBit(bit, false);
                }
            });
        }

        void ApplyCommand()
        {
            int block = Byte(RegCommand);
            uint code = Bytes.U32(mem, block);
            if (code == 40)
            {
                ArchiveRequest();
                return;
            }
            if (!isPcu)
            {
                Command710(code, Bytes.F32(mem, block + 4), Bytes.I32(mem, block + 8));
                return;
            }

            int settings = Byte(RegSettings);
            switch (code)
            {
                case 22:
                    Array.Copy(mem, block + 4, mem, settings, 12);
                    break;
                case 66:
                    SettingsImage.WriteDefaultConfig(mem, settings);
                    SettingsImage.SetAddressAndSpeed(mem, settings, 1, 19200);
                    UpdateSettingsCrc();
                    break;
                case 21:
                    SettingsImage.WriteDefaultConfig(mem, settings);
                    UpdateSettingsCrc();
                    break;
                case 2:
                    Busy(2, archives[1].EraseAll);
                    break;
                case 50:
                    var wait = Stopwatch.StartNew();
                    Task.Delay(2000).ContinueWith(_ =>
                    {
                        double seconds = wait.Elapsed.TotalSeconds;
                        lock (sync)
                            Bytes.U32(mem, Byte(RegTimer), (uint)Math.Round(32768 * seconds / 2.0));
                    });
                    break;
                case 18:
                    float current = Bytes.F32(mem, block + 4);
                    uint num = Bytes.U32(mem, block + 8);
                    if (num < 5)
                    {
                        Refresh();
                        double adc = Bytes.U32(mem, Byte(RegAdc + 2 * (int)num));
                        double k = Bytes.U32(mem, Byte(RegK + 2 * (int)num));
                        Bytes.I32(mem, Byte(RegB + 2 * (int)num), (int)Math.Round(current * 1e6 - adc * k));
                    }
                    break;
            }
        }

        // ---- archive requests ----

        void ArchiveRequest()
        {
            int block = Byte(RegCommand);
            int typeRequest = Bytes.U16(mem, block + 4);
            int typeArch = mem[block + 6];
            var date = new byte[8];
            Array.Copy(mem, block + 8, date, 0, 8);

            Ring ring = typeArch / 3 < archives.Length ? archives[typeArch / 3]?.ByKind(typeArch % 3) : null;

            int slot = -1;
            if (ring != null)
            {
                switch (typeRequest)
                {
                    case 1: slot = ring.FindFrom(date); break;
                    case 2: slot = ring.Newest(); break;
                    case 3: slot = ring.Oldest(); break;
                    case 4: slot = ring.Cursor >= 0 ? ring.Next(ring.Cursor) : -1; break;
                }
            }
            if (slot < 0)
            {
                AnswerNone();
                return;
            }
            ring.Cursor = slot;
            int answer = Byte(RegAnswer);
            Array.Clear(mem, answer, 132);
            Bytes.U16(mem, answer, 0);
            Bytes.U16(mem, answer + 2, (ushort)ring.RecordSize);
            ring.CopyRecord(slot, mem, answer + 4);
        }

        void AnswerNone()
        {
            int answer = Byte(RegAnswer);
            Array.Clear(mem, answer, 132);
            Bytes.U16(mem, answer, 4);
        }
    }
}
