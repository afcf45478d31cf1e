using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Common.ModBusBase
{
    /// <summary>
    /// Ведущий ModBus RTU по COM-порту: чтение (функция 3) и запись (функция 16) регистров.
    /// </summary>
    /// <remarks>
    /// Байты отдаются и принимаются в порядке памяти прибора: младший байт регистра первым
    /// (по линии регистр идет старшим байтом вперед). Коды ошибок (ERRNO) - те, что разбирает DriverPCU.MSG:
    /// -1 порт не открыт, -3 нет ответа, 1 неверная функция, 2 неверный адрес, 3 ошибки в ответе, 6 длина пакета,
    /// 8 CRC ответа, 9 ответ не с того адреса, 10 запись за границами.
    /// </remarks>
    public class ModBusRTU : IDisposable
    {
        private SerialPort _port;

        public ModBusRTU(string portName, int baudRate, byte address)
        {
            PortName = portName;
            BaudRate = baudRate;
            Address = address;
            Timeout = 1000;
        }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public byte Address { get; set; }

        /// <summary>
        /// Время ожидания ответа, мс.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Наблюдатель обмена: кадр и его направление (true - отправлен, false - принят).
        /// </summary>
        public Action<byte[], bool> Exchange { get; set; }

        public int ERRNO { get; private set; }
        public string Status { get; private set; }

        public bool IsOpen
        {
            get { return _port != null && _port.IsOpen; }
        }

        public bool Open()
        {
            if (IsOpen) return true;
            try
            {
                _port = new SerialPort(PortName, BaudRate, Parity.None, 8, StopBits.One) { ReadTimeout = Timeout, WriteTimeout = Timeout };
                _port.Open();
                return SetResult(0, string.Empty);
            }
            catch (Exception e)
            {
                _port = null;
                return SetResult(-1, "Порт " + PortName + " не открыт: " + e.Message);
            }
        }

        public void Close()
        {
            _port?.Close();
            _port = null;
        }

        public void Dispose()
        {
            Close();
        }

        private bool SetResult(int errno, string status)
        {
            ERRNO = errno;
            Status = status;
            return errno == 0;
        }

        /// <summary>
        /// CRC16 ModBus (начальное 0xFFFF, полином 0xA001), младший байт первым.
        /// </summary>
        public static ushort CRC16(byte[] message, int length)
        {
            ushort crc = 0xFFFF;
            for (int pos = 0; pos < length; pos++)
            {
                crc ^= message[pos];
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private static void AddCRC(byte[] frame)
        {
            ushort crc = CRC16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Отправляет запрос и ждет ответ длиной answerLength (или исключение, 5 байт).
        /// </summary>
        private byte[] Request(byte[] frame, int answerLength)
        {
            if (!IsOpen)
            {
                SetResult(-1, "Порт не открыт");
                return null;
            }
            AddCRC(frame);
            byte[] answer = new byte[answerLength];
            int read = 0;
            try
            {
                _port.DiscardInBuffer();
                _port.Write(frame, 0, frame.Length);
                Exchange?.Invoke(frame, true);
                Stopwatch watch = Stopwatch.StartNew();
                while (read < answerLength && !(read >= 5 && (answer[1] & 0x80) != 0))
                {
                    if (watch.ElapsedMilliseconds > Timeout)
                    {
                        SetResult(-3, "Превышено время ожидания данных");
                        return null;
                    }
                    if (_port.BytesToRead > 0)
                        read += _port.Read(answer, read, Math.Min(_port.BytesToRead, answerLength - read));
                    else
                        Thread.Sleep(1);
                }
            }
            catch (Exception e)
            {
                SetResult(-1, e.Message);
                return null;
            }
            finally
            {
                if (read > 0) Exchange?.Invoke(answer[..read], false);
            }
            if (CRC16(answer, read - 2) != (ushort)(answer[read - 2] | answer[read - 1] << 8))
                SetResult(8, "Ошибка CRC ответа");
            else if (answer[0] != Address)
                SetResult(9, "Ошибка не тот адрес ответа");
            else if ((answer[1] & 0x80) != 0)
                SetResult(answer[2] == 1 || answer[2] == 2 ? answer[2] : 3, "Исключение ModBus " + answer[2]);
            else if (answer[1] != frame[1])
                SetResult(3, "Ошибки в ответе");
            else
                return answer;
            return null;
        }

        /// <summary>
        /// Читает count регистров с start (функция 3); байты в порядке памяти прибора.
        /// </summary>
        public byte[] ReadRegisters(ushort start, ushort count)
        {
            if (count == 0 || count > 125)
            {
                SetResult(6, "Ошибка в длине пакета");
                return null;
            }
            byte[] frame = { Address, 3, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count, 0, 0 };
            byte[] answer = Request(frame, 5 + count * 2);
            if (answer == null) return null;
            if (answer[2] != count * 2)
            {
                SetResult(6, "Ошибка в длине пакета");
                return null;
            }
            byte[] res = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                res[i * 2] = answer[3 + i * 2 + 1];
                res[i * 2 + 1] = answer[3 + i * 2];
            }
            SetResult(0, string.Empty);
            return res;
        }

        /// <summary>
        /// Записывает байты (порядок памяти прибора) в регистры с start (функция 16).
        /// </summary>
        public bool WriteRegisters(ushort start, byte[] value)
        {
            int count = (value.Length + 1) / 2;
            if (count == 0 || count > 123 || start + count > 0x10000)
                return SetResult(10, "Ошибка запись выходит за допустимые границы");
            byte[] frame = new byte[9 + count * 2];
            frame[0] = Address;
            frame[1] = 16;
            frame[2] = (byte)(start >> 8);
            frame[3] = (byte)start;
            frame[4] = (byte)(count >> 8);
            frame[5] = (byte)count;
            frame[6] = (byte)(count * 2);
            for (int i = 0; i < value.Length; i++)
                frame[7 + (i ^ 1)] = value[i];
            return Request(frame, 8) != null && SetResult(0, string.Empty);
        }
    }
}
