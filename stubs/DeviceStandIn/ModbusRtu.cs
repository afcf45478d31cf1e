// Stand-in for the БУН / ТМ-710 devices, used by tests and tries; not the devices' firmware.
// ModBus RTU: CRC16, cutting the byte stream into frames, functions 3 and 16.
using System;
using System.Collections.Generic;

namespace DeviceStandIn
{
    public static class Crc16
    {
        // CRC16/ModBus: init 0xFFFF, reflected polynomial 0xA001.
        public static ushort Compute(IReadOnlyList<byte> data, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        // True when the last two bytes of data[0..length) are the CRC (low byte first) of the bytes before them.
        public static bool Check(IReadOnlyList<byte> data, int length)
        {
            if (length < 4)
                return false;
            ushort crc = Compute(data, 0, length - 2);
            return data[length - 2] == (byte)crc && data[length - 1] == (byte)(crc >> 8);
        }
    }

    public sealed class RtuSlave
    {
        const int MaxRead = 125;
        const int MaxWrite = 123;

        readonly byte address;
        readonly Device device;
        readonly List<byte> pending = new List<byte>();

        public RtuSlave(byte address, Device device)
        {
            this.address = address;
            this.device = device;
        }

        public bool HasPending => pending.Count > 0;

        // Bytes arrived: take out every complete frame, answer those for this address.
        public void Receive(byte[] data, int count, Action<byte[]> send)
        {
            for (int i = 0; i < count; i++)
                pending.Add(data[i]);

            while (true)
            {
                int length = FrameLength();
                if (length <= 0 || pending.Count < length)
                    return; // not known yet, or an unknown function (decided at silence)
                if (!Crc16.Check(pending, length))
                {
                    pending.Clear();
                    return;
                }
                byte[] frame = pending.GetRange(0, length).ToArray();
                pending.RemoveRange(0, length);
                byte[] answer = Handle(frame);
                if (answer != null)
                    send(answer);
            }
        }

        // ~50 ms without bytes: a frame of an unknown function ends here; anything else left is dropped.
        public void Silence(Action<byte[]> send)
        {
            if (pending.Count >= 4 && FrameLength() == 0 && pending[0] == address && Crc16.Check(pending, pending.Count))
                send(Exception(pending[1], 1));
            pending.Clear();
        }

        // Length of the request at the head of the buffer: -1 not known yet, 0 unknown function.
        int FrameLength()
        {
            if (pending.Count < 2)
                return -1;
            switch (pending[1])
            {
                case 3: return 8;
                case 16: return pending.Count < 7 ? -1 : 9 + pending[6];
                default: return 0;
            }
        }

        byte[] Handle(byte[] frame)
        {
            if (frame[0] != address)
                return null;
            byte function = frame[1];
            int start = (frame[2] << 8) | frame[3];
            int count = (frame[4] << 8) | frame[5];

            if (function == 3)
            {
                if (count < 1 || count > MaxRead)
                    return Exception(function, 3);
                if (start + count > Device.RegisterCount)
                    return Exception(function, 2);
                ushort[] values = device.Read(start, count);
                var answer = new byte[5 + 2 * count];
                answer[0] = address;
                answer[1] = 3;
                answer[2] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    answer[3 + 2 * i] = (byte)(values[i] >> 8);
                    answer[4 + 2 * i] = (byte)values[i];
                }
                return WithCrc(answer);
            }

            if (function == 16)
            {
                if (count < 1 || count > MaxWrite || frame[6] != 2 * count)
                    return Exception(function, 3);
                if (start + count > Device.RegisterCount)
                    return Exception(function, 2);
                var values = new ushort[count];
                for (int i = 0; i < count; i++)
                    values[i] = (ushort)((frame[7 + 2 * i] << 8) | frame[8 + 2 * i]);
                device.Write(start, values);
                var answer = new byte[8];
                Array.Copy(frame, answer, 6);
                return WithCrc(answer);
            }

            return Exception(function, 1);
        }

        byte[] Exception(byte function, byte code)
        {
            return WithCrc(new byte[] { address, (byte)(function | 0x80), code, 0, 0 });
        }

        // Fills the last two bytes with the CRC of the others.
        static byte[] WithCrc(byte[] frame)
        {
            ushort crc = Crc16.Compute(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }
    }
}
