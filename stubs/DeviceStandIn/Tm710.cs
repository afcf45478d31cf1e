// Stand-in for the БУН / ТМ-710 devices, used by tests and tries; not the devices' firmware.
// Device, ТМ-710 part: factory block and settings block of the variant with their CRC, current values, its own archive
// pointers, the commands of the diagnostics page (ModBusMap710b; Hz, offset_2, Mode, AT, BT as DriverBase710 places them).
// The old firmware (710_old, ModBusMapOld) is variant 1: the same, with the 548-byte block (CRC word at 318) and no БУН.
using System;

namespace DeviceStandIn
{
    public sealed partial class Device
    {
        const int RegRref = 10, RegKK = 18, RegKB = 20, RegKT = 22, RegBT = 24, RegSn = 38, RegBlock = 44, RegCrc = 2000;
        const int RegR = 2038, RegTi = 2046, RegKvi = 2054, RegVi = 2056, RegStVlv = 2066, RegState = 2068, RegVlvTimer = 2070;
        const int RegThod = 2072, RegT = 2076, RegKv = 2084, RegNs = 2086, RegPointers = 2176, RegHz = 2800, RegMode = 2804;
        const uint Manual = 1u << 15, Up = 1u << 12, Down = 1u << 13;

        int blockSize;
        uint address710, baud710;
        TimeSpan clockShift;
        double kv = 40, kvTarget = 40, lastRefresh;
        uint valve;

        int Block(int word) => Byte(RegBlock) + 4 * word;
        float F(int register) => Bytes.F32(mem, Byte(register));
        void F(int register, float value) => Bytes.F32(mem, Byte(register), value);

        void Init710(int variant, uint address, uint baud)
        {
            blockSize = new[] { 572, 548, 576, 612, 612 }[variant];
            address710 = address;
            baud710 = baud;
            for (int i = 0; i < 4; i++)
                F(RegRref + 2 * i, 1000);
            F(RegKK, 1);
            F(RegKT, 1);
            Array.Copy(System.Text.Encoding.ASCII.GetBytes("71000001"), 0, mem, Byte(RegSn), 8);
            Bytes.U32(mem, Byte(RegHz), 32771);
            Bytes.U32(mem, Byte(RegHz + 2), 3);
            Bytes.U32(mem, Byte(RegMode), 2);
            Defaults710();
        }

        // Factory settings of the block: words (32 bit from register 44) that are not 0; the variant's own words only
        // where its block has them (143 KV_Stop from 710_2, 144-152 relay from 710_23).
        void Defaults710()
        {
            Array.Clear(mem, Block(0), blockSize);
            uint[] words = { 0, 1, 12, 13, 14, 15, 16, 52, 139, 140, 141, 142, 144, 146 };
            uint[] values = { address710, baud710, 1, 1, 1, 1, 1, 10, 2, 3, 4, 5, 1, 60 };
            for (int i = 0; i < words.Length; i++)
                if (4 * words[i] < blockSize)
                    Bytes.U32(mem, Block((int)words[i]), values[i]);
            float[] graph = { -30, -20, -10, 0, 10, 20, 95, 85, 75, 65, 55, 45, 70, 62, 55, 48, 41, 35 };
            for (int i = 0; i < graph.Length; i++)
                Bytes.F32(mem, Block(17 + i), graph[i]);
            int[] fwords = { 39, 40, 41, 42, 43, 44, 45, 46, 47, 50, 55, 134, 136, 150, 151 };
            float[] fvalues = { 20, 95, 95, 95, 95, 5, 5, 5, 5, 0.5f, 1.5f, 100, 50, 1.5f, 10 };
            for (int i = 0; i < fwords.Length; i++)
                if (4 * fwords[i] < blockSize)
                    Bytes.F32(mem, Block(fwords[i]), fvalues[i]);
            Crc710();
        }

        // CRC16 of the factory block and the settings block: in the word after the block and in 2000.
        void Crc710()
        {
            ushort crc = Crc16.Compute(mem, 0, Byte(RegBlock) + blockSize);
            Bytes.U32(mem, Byte(RegBlock) + blockSize, crc);
            Bytes.U32(mem, Byte(RegCrc), crc);
        }

        // A write to the factory or settings block recomputes the CRC; a write of the clock (struct tm) sets it.
        void Written710(int start, int count)
        {
            if (start < RegBlock + blockSize / 2)
                Crc710();
            if (start <= RegClock && RegClock + 18 <= start + count)
            {
                int at = Byte(RegClock);
                var set = new DateTime(Bytes.I32(mem, at + 20) + 1900, Bytes.I32(mem, at + 16) + 1, Bytes.I32(mem, at + 12),
                    Bytes.I32(mem, at + 8), Bytes.I32(mem, at + 4), Bytes.I32(mem, at));
                clockShift = set - DateTime.Now;
            }
        }

        // Resistance of channel ch before the reference (Pt1000 at a slowly waving temperature).
        double Resistance(int ch)
        {
            double t = uptime.Elapsed.TotalSeconds;
            return 1000 * (1 + 0.00385 * (20 + 5 * ch + 3 * Math.Sin(2 * Math.PI * t / 120 + ch)));
        }

        // Signal of the Kv / AI input before calibration, mA.
        double RawAi() => 12 + 4 * Math.Sin(2 * Math.PI * uptime.Elapsed.TotalSeconds / 90);

        void Refresh710()
        {
            for (int i = 0; i < 4; i++)
            {
                float r = (float)(Resistance(i) * F(RegRref + 2 * i) / 1000);
                F(RegR + 2 * i, r);
                F(RegTi + 2 * i, (r / 1000 - 1) / 0.00385f);
                F(RegT + 2 * i, (r / 1000 - 1) / 0.00385f);
            }
            float vi = (float)(F(RegKK) * RawAi() + F(RegKB));
            F(RegVi, vi);
            F(RegKvi, (vi - 4) / 16 * 100);

            double now = uptime.Elapsed.TotalSeconds, step = 10 * (now - lastRefresh);
            lastRefresh = now;
            kv += Math.Clamp(kvTarget - kv, -step, step);
            if (kv == kvTarget)
                valve &= ~(Up | Down);
            F(RegKv, (float)kv);
            Bytes.U32(mem, Byte(RegStVlv), valve);
            Bytes.U32(mem, Byte(RegState), 1);
            Bytes.U32(mem, Byte(RegVlvTimer), (uint)Math.Ceiling(Math.Abs(kvTarget - kv) / 10));
            Bytes.U32(mem, Byte(RegThod), 120);
            Bytes.U32(mem, Byte(RegNs), F(RegTi) > 30 ? 1u : 0u);

            Ring[] rings = { archives[0].Hour, archives[0].Journal, archives[0].Ns };
            for (int i = 0; i < rings.Length; i++)
            {
                Bytes.I32(mem, Byte(RegPointers + 4 * i), rings[i].Newest());
                Bytes.I32(mem, Byte(RegPointers + 4 * i + 2), rings[i].Oldest());
            }
        }

        // Two-point calibration y = k x + b of the signal raw: the first point sets b, the second k.
        void Calibrate(int regK, int regB, double raw, float value, bool first)
        {
            if (first)
                F(regB, (float)(value - F(regK) * raw));
            else
                F(regK, (float)((value - F(regB)) / raw));
        }

        void Command710(uint code, float value, int num)
        {
            Refresh();
            switch (code)
            {
                case 2: // archives of the unit num (0 ТМ-710, 1 БУН1, 2 БУН2)
                    ArchiveSet set = archives[num];
                    Busy(2, () => { set.Hour.EraseAll(); set.Ns.EraseAll(); });
                    break;
                case 20: // journal of the unit num
                    Busy(20, archives[num].Journal.EraseAll);
                    break;
                case 16: // quartz
                    Bytes.U32(mem, Byte(RegHz), 32768);
                    Bytes.U32(mem, Byte(RegHz + 2), 0);
                    break;
                case 17: // T channel num (0-3) reads value now; -1 - the _23 T channel (points 1000 and 1573.3 Ohm)
                    if (num >= 0 && num < 4)
                        F(RegRref + 2 * num, F(RegRref + 2 * num) * value / F(RegR + 2 * num));
                    else if (num == -1)
                        Calibrate(RegKT, RegBT, Resistance(0), value, value < 1200);
                    Crc710();
                    break;
                case 18: // Kv / AI input: point num 0 or 1 has the signal value now
                    Calibrate(RegKK, RegKB, RawAi(), value, num == 0);
                    Crc710();
                    break;
                case 22:
                    Array.Copy(mem, Byte(RegCommand) + 4, mem, Byte(RegSn), 12);
                    Crc710();
                    break;
                case 33: // reboot: running commands end
                    Bytes.U32(mem, Byte(RegStatus), 0);
                    break;
                case 60: // manual valve: move by value %
                    kvTarget = Math.Clamp(kv + value, 0, 100);
                    valve = Manual | (value > 0 ? Up : Down);
                    break;
                case 61:
                    kvTarget = kv;
                    valve = 0;
                    break;
                case 66:
                    Defaults710();
                    break;
            }
        }
    }
}
