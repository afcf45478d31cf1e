using System;
using Common.ModBusBase;
using Termostat.Common;
using Termostat.Common.Interfaces;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Interfaces;

namespace Termostat.Drivers.MDev
{
    /// <summary>
    /// Обмен с прибором по ModBus RTU: регистры, команды (блок 3000), архивы по записям.
    /// </summary>
    /// <remarks>
    /// При создании определяет прибор: регистр 2064 - тип (1 - БУН, 710 - ТМ-710), 2065 - вариант ТМ-710
    /// (0 - 710, 1 - старая прошивка Dev710Old, карта ModBusMapOld, 2 - 710_2, 3 - 710_23, 4 - 710_24) и задает Device.CT.
    /// Команда - 16 байт в регистры 3000: код (uint), параметры. 3008 - слово состояния (бит n - идет команда n).
    /// Запрос записи архива - команда 40: тип запроса (ushort: 1 - первая с даты, 2 - последняя, 3 - первая,
    /// 4 - следующая), тип архива (байт: 0 журнал, 1 часовой, 2 НС самого ТМ-710; 3-5 - они же БУН (БУН1 в ТМ-710),
    /// 6-8 - БУН2), 0, дата (8 байт, см. FileWorkProtocolPCU); ответ с 3010: состояние (0 - запись есть, 4 - нет),
    /// длина, запись (журнал 32 байта, часовая 128 байт, у ТМ-710 - 76, НС 16).
    /// </remarks>
    public class MDevProtocolPCU : ProtocolBase, IProtocol
    {
        public const ushort CommandRegister = 3000;
        public const ushort StatusRegister = 3008;
        public const ushort ArchiveRegister = 3010;

        private readonly ModBusRTU _modbus;

        /// <summary>
        /// The constructor already talks to the device. If identification fails it does not throw:
        /// Device.CT stays unchanged and the error is set.
        /// </summary>
        public MDevProtocolPCU(IDev dev)
        {
            Device = dev;
            MDev port = (MDev)dev;
            _modbus = new ModBusRTU(port.PortName, port.BaudRate, port.Adress);
            ValidateDev();
        }

        /// <summary>
        /// Наблюдатель кадров обмена (кадр, true - отправлен).
        /// </summary>
        public Action<byte[], bool> Exchange
        {
            get { return _modbus.Exchange; }
            set { _modbus.Exchange = value; }
        }

        /// <summary>
        /// Текст последней ошибки обмена.
        /// </summary>
        public string ErrorModBusStatus { get; private set; }

        protected override void SetError(int errno, string status)
        {
            ErrorModBusStatus = status;
            base.SetError(errno, status);
        }

        /// <summary>
        /// Переносит результат последнего обмена.
        /// </summary>
        private bool Result(bool ok)
        {
            // Every exchange overwrites the error and bus status, so they always describe only the
            // last call.
            if (ok)
            {
                SetOk();
                BusStatus = "Обмен выполнен";
            }
            else
                SetError(_modbus.ERRNO, _modbus.Status);
            return ok;
        }

        /// <summary>
        /// Выполняет обмен, открыв порт, если он закрыт (и закрыв его после).
        /// </summary>
        private T WithPort<T>(Func<T> exchange)
        {
            // A port that was already open is left open, so nested calls inside a caller's session
            // do not close it. If opening fails, the result is null or false and the error comes
            // from Open.
            bool wasOpen = _modbus.IsOpen;
            if (!wasOpen && !Open()) return default(T);
            try { return exchange(); }
            finally { if (!wasOpen) Close(); }
        }

        #region Открытие, закрытие, определение прибора

        public bool Open(int type = 0)
        {
            return Result(_modbus.Open());
        }

        public bool Open_()
        {
            return Open();
        }

        public bool Close(int type = 0)
        {
            _modbus.Close();
            return true;
        }

        public bool IsActive()
        {
            return _modbus.IsOpen;
        }

        /// <summary>
        /// Определяет прибор и задает Device.CT.
        /// </summary>
        public bool ValidateDev()
        {
            // 2 registers = 4 bytes: the type in bytes 0-1 and the variant in bytes 2-3.
            byte[] id = ReadBytesMassive(2064, 2);
            if (id == null) return false;
            ushort type = BitConverter.ToUInt16(id, 0);
            ushort variant = BitConverter.ToUInt16(id, 2);
            if (type == 1)
                Device.CT = ConnectionType.DevPCU;
            else if (type == 710 && variant == 0)
                Device.CT = ConnectionType.Dev710;
            else if (type == 710 && variant == 1)
                Device.CT = ConnectionType.Dev710Old;
            else if (type == 710 && variant == 2)
                Device.CT = ConnectionType.Dev710_2;
            else if (type == 710 && variant == 3)
                Device.CT = ConnectionType.Dev710_23;
            else if (type == 710 && variant == 4)
                Device.CT = ConnectionType.Dev710_24;
            else
            {
                // Error 7 for any unknown type or variant; Device.CT keeps its previous value.
                SetError(7, "Неизвестный прибор: тип " + type + ", вариант " + variant);
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            _modbus.Dispose();
        }

        #endregion

        #region Регистры

        public byte[] ReadBytesMassive_not_reopen(ushort start, ushort registers)
        {
            // Null on any failure, and the error is set through Result.
            byte[] res = _modbus.ReadRegisters(start, registers);
            Result(res != null);
            return res;
        }

        public byte[] ReadBytesMassive(ushort start, ushort registers)
        {
            return WithPort(() => ReadBytesMassive_not_reopen(start, registers));
        }

        public bool WriteMassiveNotReopen(ushort start, byte[] value, bool NeedTransposition)
        {
            return Result(_modbus.WriteRegisters(start, value));
        }

        public bool WriteMassive(ushort start, byte[] value, bool NeedTransposition)
        {
            return WithPort(() => WriteMassiveNotReopen(start, value, NeedTransposition));
        }

        public bool WritenoConvBytes(byte address, ushort start, ushort registers, ushort[] values)
        {
            // values needs at least registers entries, 2 bytes each. For example, 3 registers take
            // 6 bytes.
            byte[] value = new byte[registers * 2];
            for (int i = 0; i < registers; i++)
                BitConverter.GetBytes(values[i]).CopyTo(value, i * 2);
            // Does not open the port. The slave address is switched only for this write and is
            // restored even when the write throws.
            byte own = _modbus.Address;
            _modbus.Address = address;
            try { return WriteMassiveNotReopen(start, value, true); }
            finally { _modbus.Address = own; }
        }

        /// <summary>
        /// Листы памяти архивов по ModBus не читаются (их копирует файл ТМ-710).
        /// </summary>
        public byte[] GetSheetNOC(ushort sheetnum)
        {
            // Always fails with error 10.
            SetError(10, "Лист " + sheetnum + " недоступен по ModBus");
            return null;
        }

        public byte[] ReadSheetOffset(ushort i)
        {
            return GetSheetNOC(i);
        }

        /// <summary>
        /// Заголовок рабочего файла, копируемого с прибора.
        /// </summary>
        public byte[] Creatheader()
        {
            switch (Device.CT)
            {
                case ConnectionType.Dev710: return FileWorkProtocolPCU.CreateHeader(ConnectionType.File710);
                case ConnectionType.Dev710Old: return FileWorkProtocolPCU.CreateHeader(ConnectionType.File710Old);
                case ConnectionType.Dev710_2: return FileWorkProtocolPCU.CreateHeader(ConnectionType.File710_2);
                case ConnectionType.Dev710_23: return FileWorkProtocolPCU.CreateHeader(ConnectionType.File710_23);
                case ConnectionType.Dev710_24: return FileWorkProtocolPCU.CreateHeader(ConnectionType.File710_24);
                // DevPCU and any other type get the PCU file header.
                default: return FileWorkProtocolPCU.CreateHeader(ConnectionType.FilePCU);
            }
        }

        #endregion

        #region Команды

        /// <summary>
        /// Команда cmd с параметрами: значение (float) и номер (uint).
        /// </summary>
        public bool fCMD(int cmd, float value, int num)
        {
            // 16 bytes fill registers 3000-3007, just below the status word at 3008; bytes 12-15
            // stay zero. A negative cmd wraps when cast to uint.
            byte[] block = new byte[16];
            BitConverter.GetBytes((uint)cmd).CopyTo(block, 0);
            BitConverter.GetBytes(value).CopyTo(block, 4);
            BitConverter.GetBytes((uint)num).CopyTo(block, 8);
            return WithPort(() => WriteMassiveNotReopen(CommandRegister, block, true));
        }

        /// <summary>
        /// Очистка архивов.
        /// </summary>
        public bool CMD2()
        {
            return fCMD(2, 0, 0);
        }

        /// <summary>
        /// Стандартные настройки.
        /// </summary>
        public bool CMD21()
        {
            return fCMD(21, 0, 0);
        }

        /// <summary>
        /// Флаг состояния: true, пока прибор выполняет команду flag.
        /// </summary>
        public bool StatusFlagValue(int flag)
        {
            // 2 registers are read as one uint with one bit per command number. A failed read
            // returns false, the same as a finished command.
            byte[] status = WithPort(() => ReadBytesMassive_not_reopen(StatusRegister, 2));
            return status != null && BConverter.GetBit(BitConverter.ToUInt32(status, 0), flag);
        }

        #endregion

        #region Архивы

        /// <summary>
        /// Запись архива TypeArch по запросу TypeRequest (порт открыт); нет записи - null, HasError, ERRNO -4.
        /// </summary>
        public byte[] GetArhiveNOC(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime)
        {
            byte[] block = new byte[16];
            // Layout: code 40 at bytes 0-3, the request type at 4-5, the archive type at 6, byte 7
            // zero, and the date at 8-15. A null date leaves the date zeros.
            BitConverter.GetBytes(40u).CopyTo(block, 0);
            BitConverter.GetBytes(TypeRequest).CopyTo(block, 4);
            block[6] = TypeArch;
            DateTime?.CopyTo(block, 8);
            if (!WriteMassiveNotReopen(CommandRegister, block, true)) return null;
            // Type 1 is caught first (76 bytes). Otherwise 0, 3 and 6 give 32; 4 and 7 give 128;
            // 2, 5 and 8 give 16. For example, type 4 reads 2 + 128/2 = 66 registers.
            int length = TypeArch == 1 ? 76 : TypeArch % 3 == 0 ? 32 : TypeArch % 3 == 1 ? 128 : 16;
            // The first 2 registers hold the status and length, so the record starts at byte 4.
            byte[] answer = ReadBytesMassive_not_reopen(ArchiveRegister, (ushort)(2 + length / 2));
            if (answer == null) return null;
            // Any nonzero status, not only 4, is treated as no record.
            if (BitConverter.ToUInt16(answer, 0) != 0)
            {
                SetError(-4, "Записей нет");
                return null;
            }
            // The slice length comes from the archive type, not from the length field in the
            // answer.
            return answer[4..(4 + length)];
        }

        public byte[] GetArhive(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime)
        {
            return WithPort(() => GetArhiveNOC(TypeRequest, TypeArch, Channel, DateTime));
        }

        public byte[] GetArhive(DateTime? begin, ushort TypeRequest, byte TypeArch)
        {
            byte[] date = null;
            if (begin.HasValue)
            {
                DateTime d = begin.Value;
                // The year is stored as an offset from 2000 and cast to a byte, so years outside
                // 2000-2255 wrap. Bytes 6-7 stay zero to fill 8 bytes.
                date = new byte[] { (byte)(d.Year - 2000), (byte)d.Month, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second, 0, 0 };
            }
            return GetArhive(TypeRequest, TypeArch, 0, date);
        }

        #endregion
    }
}
