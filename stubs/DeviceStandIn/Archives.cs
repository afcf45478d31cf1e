// Stand-in for the БУН / ТМ-710 devices, used by tests and tries; not the devices' firmware.
// Archives: flash-like ring buffers of generated hour, NS and journal records.
using System;

namespace DeviceStandIn
{
    // A ring of fixed-size records in 4096-byte blocks (4096 / size records a block, the rest of a block stays 0xFF).
    // Before a block is entered it and the block after it are erased, so an erased gap of at least one block always
    // lies ahead of the write pointer.
    public sealed class Ring
    {
        const int BlockSize = 4096;

        public readonly int RecordSize;
        public readonly int Capacity;
        readonly int perBlock;
        readonly int blocks;
        readonly byte[] data;
        int writeSlot;

        // Slot of the record last returned by a request, -1 when none.
        public int Cursor = -1;

        public Ring(int recordSize, int capacity)
        {
            RecordSize = recordSize;
            Capacity = capacity;
            perBlock = BlockSize / recordSize;
            blocks = capacity / perBlock;
            data = new byte[blocks * BlockSize];
            EraseAll();
        }

        public void EraseAll()
        {
            Array.Fill(data, (byte)0xFF);
            writeSlot = 0;
            Cursor = -1;
        }

        public void Append(byte[] record)
        {
            if (writeSlot % perBlock == 0)
            {
                int block = writeSlot / perBlock;
                EraseBlock(block);
                EraseBlock((block + 1) % blocks);
            }
            Array.Copy(record, 0, data, At(writeSlot), RecordSize);
            writeSlot = (writeSlot + 1) % Capacity;
        }

        void EraseBlock(int block) => Array.Fill(data, (byte)0xFF, block * BlockSize, BlockSize);

        int At(int slot) => slot / perBlock * BlockSize + slot % perBlock * RecordSize;

        bool IsErased(int slot)
        {
            int at = At(slot);
            for (int i = 0; i < RecordSize; i++)
                if (data[at + i] != 0xFF)
                    return false;
            return true;
        }

        int After(int slot) => (slot + 1) % Capacity;
        int Before(int slot) => (slot + Capacity - 1) % Capacity;

        // The first record after the erased gap; -1 when the ring is empty.
        public int Oldest()
        {
            for (int s = 0; s < Capacity; s++)
                if (!IsErased(s) && IsErased(Before(s)))
                    return s;
            return -1;
        }

        // The last record before the erased gap; -1 when the ring is empty.
        public int Newest()
        {
            for (int s = 0; s < Capacity; s++)
                if (!IsErased(s) && IsErased(After(s)))
                    return s;
            return -1;
        }

        // The record following slot in time order; -1 at the gap.
        public int Next(int slot)
        {
            int next = After(slot);
            return IsErased(next) ? -1 : next;
        }

        // The oldest record whose date is at or after the given one.
        public int FindFrom(byte[] date)
        {
            for (int s = Oldest(); s >= 0; s = Next(s))
                if (CompareDate(data, At(s), date) >= 0)
                    return s;
            return -1;
        }

        public void CopyRecord(int slot, byte[] target, int at) => Array.Copy(data, At(slot), target, at, RecordSize);

        // Dates compare by year, month, day, hour, minute, second (bytes 0-5).
        static int CompareDate(byte[] record, int at, byte[] date)
        {
            for (int i = 0; i < 6; i++)
                if (record[at + i] != date[i])
                    return record[at + i].CompareTo(date[i]);
            return 0;
        }
    }

    // One unit's three archives, generated at start and ending at the current hour.
    public sealed class ArchiveSet
    {
        const int HourRecords = 900, NsRecords = 60, JournalRecords = 40;

        public readonly Ring Journal = new Ring(32, 896);
        public readonly Ring Hour;
        public readonly Ring Ns = new Ring(16, 1792);

        // Hour records of 128 bytes (БУН) or 76 (ТМ-710), 24 blocks.
        ArchiveSet(int hourSize) => Hour = new Ring(hourSize, 24 * (4096 / hourSize));

        // kind 0 journal, 1 hour, 2 NS (TypeArch 0, 1, 2 of a ТМ-710; 3, 4, 5 or 6, 7, 8 of a БУН).
        public Ring ByKind(int kind) => kind == 0 ? Journal : kind == 1 ? Hour : Ns;

        public void EraseAll()
        {
            Journal.EraseAll();
            Hour.EraseAll();
            Ns.EraseAll();
        }

        // A БУН's archives: hour records of mean/min/max pressure of the 5 sensors, journal walking a copy of the
        // default configuration.
        public static ArchiveSet Generate(DateTime endHour, int seed, float basePressure)
        {
            var settings = new byte[SettingsImage.Size];
            SettingsImage.WriteDefaultConfig(settings, 0);
            return Generate(endHour, seed, 128, (record, t, seen, rnd) =>
            {
                Bytes.U32(record, 8, seen);
                for (int s = 0; s < 5; s++)
                {
                    double mean = basePressure + 0.1 * s + 0.3 * Math.Sin(2 * Math.PI * t.Hour / 24 + s)
                        + (rnd.NextDouble() - 0.5) * 0.1;
                    Bytes.F32(record, 12 + 4 * s, (float)Math.Round(mean, 3));
                    Bytes.F32(record, 32 + 4 * s, (float)Math.Round(mean - 0.05 - 0.25 * rnd.NextDouble(), 3));
                    Bytes.F32(record, 52 + 4 * s, (float)Math.Round(mean + 0.05 + 0.25 * rnd.NextDouble(), 3));
                }
            }, (record, k, rnd) =>
            {
                int word = rnd.Next(6, 51);
                Bytes.U16(record, 8, 200);
                Bytes.U16(record, 10, (ushort)word);
                Array.Copy(settings, 4 * word, record, 12, 4);
                ChangeWord(settings, word, rnd);
                Array.Copy(settings, 4 * word, record, 16, 4);
            });
        }

        // A ТМ-710's own archives: hour records (76 bytes: scheme, sensor mask, NS, T/Tmax/Tmin[4], Kv/KvMax/KvMin);
        // journal of power-ons (channel 100, code 100) and changes of Tzad, Tmax[4], Tmin[4] (channel 101, words 39-47).
        public static ArchiveSet Generate710(DateTime endHour)
        {
            float[] words = { 20, 95, 95, 95, 95, 5, 5, 5, 5 };
            return Generate(endHour, 7, 76, (record, t, seen, rnd) =>
            {
                Bytes.U16(record, 8, 1);
                Bytes.U16(record, 10, 0xF);
                Bytes.U32(record, 12, seen);
                for (int i = 0; i < 4; i++)
                {
                    double mean = 20 + 5 * i + 3 * Math.Sin(2 * Math.PI * t.Hour / 24 + i) + (rnd.NextDouble() - 0.5) * 0.2;
                    Bytes.F32(record, 16 + 4 * i, (float)Math.Round(mean, 2));
                    Bytes.F32(record, 32 + 4 * i, (float)Math.Round(mean + 0.5 + rnd.NextDouble(), 2));
                    Bytes.F32(record, 48 + 4 * i, (float)Math.Round(mean - 0.5 - rnd.NextDouble(), 2));
                }
                double kv = 40 + 10 * Math.Sin(2 * Math.PI * t.Hour / 24);
                Bytes.F32(record, 64, (float)Math.Round(kv, 1));
                Bytes.F32(record, 68, (float)Math.Round(kv + 5, 1));
                Bytes.F32(record, 72, (float)Math.Round(kv - 5, 1));
            }, (record, k, rnd) =>
            {
                int word = 39 + rnd.Next(words.Length);
                bool power = k % 5 == 0;
                Bytes.U16(record, 8, (ushort)(power ? 100 : 101));
                Bytes.U16(record, 10, (ushort)(power ? 100 : word));
                if (power)
                    return;
                Bytes.F32(record, 12, words[word - 39]);
                words[word - 39] += rnd.Next(2) == 0 ? -1 : 1;
                Bytes.F32(record, 16, words[word - 39]);
            });
        }

        // NS events every ~15 h (a fault appears, then everything clears), hour records (with the NS seen in the
        // hour) and journal records (every ~22 h) filled by the unit's own writers.
        static ArchiveSet Generate(DateTime endHour, int seed, int hourSize, Action<byte[], DateTime, uint, Random> hour,
            Action<byte[], int, Random> journal)
        {
            var set = new ArchiveSet(hourSize);
            var rnd = new Random(seed);
            DateTime start = endHour.AddHours(-(HourRecords - 1));

            var nsTimes = new DateTime[NsRecords];
            var nsMasks = new uint[NsRecords];
            uint active = 0;
            for (int k = 0; k < NsRecords; k++)
            {
                DateTime t = start.AddHours(15 * k + rnd.Next(0, 14)).AddMinutes(rnd.Next(60)).AddSeconds(rnd.Next(60));
                active = k % 2 == 0 ? active | (1u << rnd.Next(0, 11)) : 0;
                nsTimes[k] = t;
                nsMasks[k] = active;
                var record = new byte[16];
                WriteDate(record, t);
                Bytes.U32(record, 8, active);
                set.Ns.Append(record);
            }

            int e = 0;
            active = 0;
            for (int h = 0; h < HourRecords; h++)
            {
                DateTime t = start.AddHours(h);
                uint seen = active;
                while (e < NsRecords && nsTimes[e] < t.AddHours(1))
                {
                    active = nsMasks[e++];
                    seen |= active;
                }
                var record = new byte[hourSize];
                WriteDate(record, t);
                hour(record, t, seen, rnd);
                set.Hour.Append(record);
            }

            for (int k = 0; k < JournalRecords; k++)
            {
                DateTime t = start.AddHours(22 * k + rnd.Next(0, 21)).AddMinutes(rnd.Next(60)).AddSeconds(rnd.Next(60));
                var record = new byte[32];
                WriteDate(record, t);
                journal(record, k, rnd);
                set.Journal.Append(record);
            }
            return set;
        }

        static void ChangeWord(byte[] settings, int word, Random rnd)
        {
            int at = 4 * word;
            if (SettingsImage.IsFloatWord(word))
            {
                float old = Bytes.F32(settings, at);
                double step = 0.1 * rnd.Next(1, 6) * (rnd.Next(2) == 0 ? -1 : 1);
                double value = Math.Round(Math.Max(0, old + step), 1);
                if ((float)value == old)
                    value = old + 0.5;
                Bytes.F32(settings, at, (float)value);
                return;
            }
            uint u = Bytes.U32(settings, at);
            if (SettingsImage.IsPairWord(word))
                u ^= rnd.Next(2) == 0 ? 1u : 0x10000u; // ctrl_alarm or ctrl_start
            else if (SettingsImage.IsTimeWord(word))
                u = u > 5 && rnd.Next(2) == 0 ? u - 5 : u + 5;
            else if (SettingsImage.EnumSize(word) == 5)
                u = u % 5 + 1; // sensor input 1..5
            else
                u = (u + 1) % SettingsImage.EnumSize(word);
            Bytes.U32(settings, at, u);
        }

        static void WriteDate(byte[] record, DateTime t)
        {
            record[0] = (byte)(t.Year - 2000);
            record[1] = (byte)t.Month;
            record[2] = (byte)t.Day;
            record[3] = (byte)t.Hour;
            record[4] = (byte)t.Minute;
            record[5] = (byte)t.Second;
            record[6] = 0;
            record[7] = 0;
        }
    }
}
