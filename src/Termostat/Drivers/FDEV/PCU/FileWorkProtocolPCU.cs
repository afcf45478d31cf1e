using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;

namespace Termostat.Drivers.FDEV.PCU
{
    /// <summary>
    /// Работа с файлами прибора: рабочий образ БУН, файлы его архивов, файл настроек, образ ТМ-710.
    /// </summary>
    /// <remarks>
    /// Файл прибора: необязательный заголовок (лист 256 байт: "TMV5", имя ConnectionType файла, дата), затем данные:
    /// регистр r прибора - байты 2r, 2r+1 данных (порядок байт памяти прибора, младший первым). Лист - 256 байт данных.
    /// Файл настроек БУН (cfg): конфигурация 180 байт, затем CRC16 конфигурации (4 байта, младший байт первым).
    /// Файлы архивов - листы архива подряд: device 100 - часовой, 104 - НС, 105 - журнал.
    ///
    /// Записи архивов (так же их отдает прибор по ModBus; стертая запись - все 0xFF):
    /// дата, 8 байт: год-2000, месяц, день, час, минута, секунда, 0, 0;
    /// часовая запись, 128 байт: 0-7 дата, 8-11 маска НС за час, 12-31 P[5], 32-51 Pmin[5], 52-71 Pmax[5] (float), остальное 0;
    /// запись НС, 16 байт: 0-7 дата, 8-11 маска НС после события, 12-15 0;
    /// запись журнала, 32 байта: 0-7 дата, 8-9 канал (200 - настройки), 10-11 код = номер 32-битного слова образа
    /// настроек (4-50; 100 - включение питания, 300 - установка времени), 12-15 старое и 16-19 новое значение слова, 20-31 0.
    ///
    /// Образ ТМ-710 (File710*): регистр r - байты 2r (листы 0-31; карта ModBusMap710b), настройки БУН1/БУН2 - листы 32-47
    /// (копия - 48-63), архивы самого ТМ-710 - листы 1024-1407 часовой, 1408-1519 НС, 1520-1631 журнал; архивы БУН1 -
    /// листы 2464-2847 часовой, 2848-2959 НС, 2960-3071 журнал, БУН2 - 3072-3455, 3456-3567, 3568-3679.
    /// Архив - кольцо записей в блоках 4096 байт (в блоке 4096 / длина записей, остаток блока 0xFF); номера (с 0)
    /// последней и первой записи колец ТМ-710 - регистры 2176/2178 часовой, 2180/2182 журнал, 2184/2186 НС (uint,
    /// 0xFFFFFFFF - архив пуст). Файл настроек ТМ-710 - такой же образ только с регистрами 0 - слово CRC за блоком
    /// настроек и 2000-2019 (CRC, время).
    /// Записи ТМ-710: часовая, 76 байт: 0-7 дата, 8-9 схема, 10-11 маска датчиков, 12-15 маска НС за час, 16-31 T[4],
    /// 32-47 Tmax[4], 48-63 Tmin[4], 64-75 Kv, KvMax, KvMin (float); НС - как у БУН (маска НС ТМ-710); журнал - как у БУН,
    /// канал 100 - события прибора (код 100 - включение питания), 101 и выше - настройки: код - номер 32-битного слова
    /// блока настроек с регистра 44 (0-152), 300 - установка времени.
    /// </remarks>
    public class FileWorkProtocolPCU : ProtocolBase, IProtocol
    {
        public const int SheetSize = 256;
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("TMV5");

        private byte[] _header;
        private byte[] _data;
        private FileStream _stream;

        public FileWorkProtocolPCU(IDev dev)
        {
            Device = dev;
            string name = FileName;
            if (!string.IsNullOrEmpty(name) && !File.Exists(name))
                SetError(-2, "Файл " + name + " не найден");
        }

        private string FileName
        {
            get { return ((FDevBase)Device).Filename; }
        }

        private string ArchiveFileName(int device)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), device + ".arh");
        }

        #region Заголовок

        /// <summary>
        /// Заголовок файла прибора с типом fileType.
        /// </summary>
        public static byte[] CreateHeader(ConnectionType fileType)
        {
            byte[] header = new byte[SheetSize];
            Signature.CopyTo(header, 0);
            Encoding.ASCII.GetBytes(fileType.ToString()).CopyTo(header, 4);
            DateTime now = DateTime.Now;
            new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }.CopyTo(header, 36);
            return header;
        }

        private static bool IsHeader(byte[] file)
        {
            if (file.Length < SheetSize) return false;
            for (int i = 0; i < Signature.Length; i++)
                if (file[i] != Signature[i]) return false;
            return true;
        }

        /// <summary>
        /// Тип файла прибора по его заголовку; файл без заголовка - файл настроек БУН.
        /// </summary>
        public static ConnectionType FileType(string fileName)
        {
            byte[] head = new byte[SheetSize];
            using (FileStream fs = File.OpenRead(fileName))
                fs.ReadExactly(head, 0, (int)Math.Min(SheetSize, fs.Length));
            if (IsHeader(head) && Enum.TryParse(Encoding.ASCII.GetString(head, 4, 32).TrimEnd('\0'), out ConnectionType type))
                return type;
            return ConnectionType.FilePCU;
        }

        /// <summary>
        /// Заголовок открытого файла (или заголовок по типу устройства, если в файле его нет).
        /// </summary>
        public byte[] Creatheader()
        {
            if (_data == null) Open(0);
            return _header ?? CreateHeader(Device.CT);
        }

        /// <summary>
        /// Заголовок рабочего файла БУН, входящего в ТМ-710.
        /// </summary>
        public byte[] CreatheaderVirtual()
        {
            return CreateHeader(ConnectionType.FilePCU);
        }

        #endregion

        #region Открытие, закрытие

        /// <summary>
        /// 0 - чтение файла прибора; 1 - создание файла прибора; 100, 104, 105 - файлы архивов.
        /// </summary>
        public bool Open(int type = 0)
        {
            Close(type);
            try
            {
                if (type == 0)
                {
                    if (!File.Exists(FileName))
                    {
                        SetError(-2, "Файл " + FileName + " не найден");
                        return false;
                    }
                    byte[] file = File.ReadAllBytes(FileName);
                    int start = IsHeader(file) ? SheetSize : 0;
                    _header = start == 0 ? null : file[..SheetSize];
                    _data = file[start..];
                }
                else if (type == 1)
                    _stream = new FileStream(FileName, FileMode.Create, FileAccess.Write);
                else
                    _stream = new FileStream(ArchiveFileName(type), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                SetOk();
                return true;
            }
            catch (Exception e)
            {
                SetError(-1, e.Message);
                return false;
            }
        }

        public bool Open_()
        {
            return Open(0);
        }

        public bool Close(int type = 0)
        {
            _stream?.Dispose();
            _stream = null;
            if (type == 0) _data = null;
            return true;
        }

        public bool IsActive()
        {
            return _data != null || _stream != null;
        }

        public bool ValidateDev()
        {
            return File.Exists(FileName);
        }

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Чтение и запись данных

        private byte[] ReadData(int offset, int count)
        {
            if (_data == null && !Open(0)) return null;
            byte[] res = new byte[count];
            for (int i = 0; i < count; i++)
                res[i] = offset + i < _data.Length ? _data[offset + i] : (byte)0xFF;
            SetOk();
            return res;
        }

        public byte[] ReadBytesMassive_not_reopen(ushort start, ushort registers)
        {
            return ReadData(start * 2, registers * 2);
        }

        public byte[] ReadBytesMassive(ushort start, ushort registers)
        {
            Open(0);
            try { return ReadBytesMassive_not_reopen(start, registers); }
            finally { Close(0); }
        }

        public byte[] GetSheetNOC(ushort sheetnum)
        {
            return ReadData(sheetnum * SheetSize, SheetSize);
        }

        public byte[] ReadSheetOffset(ushort i)
        {
            return GetSheetNOC(i);
        }

        /// <summary>
        /// Регистры прибора не лежат в файле по своим адресам (файл настроек, лист настроек ТМ-710): в файл не пишется.
        /// </summary>
        public bool WriteMassiveNotReopen(ushort start, byte[] value, bool NeedTransposition)
        {
            SetError(-5, "Запись в файл прибора не выполняется: подключитесь к прибору");
            return false;
        }

        public bool WriteMassive(ushort start, byte[] value, bool NeedTransposition)
        {
            return WriteMassiveNotReopen(start, value, NeedTransposition);
        }

        public bool WritenoConvBytes(byte address, ushort start, ushort registers, ushort[] values)
        {
            return WriteMassiveNotReopen(start, null, false);
        }

        /// <summary>
        /// Архивы файла читаются листами (CreateHourBuffer и др.), по записям их отдает только прибор.
        /// </summary>
        public byte[] GetArhiveNOC(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime)
        {
            SetError(-4, "Нет записей");
            return null;
        }

        public byte[] GetArhive(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime)
        {
            return GetArhiveNOC(TypeRequest, TypeArch, Channel, DateTime);
        }

        public byte[] GetArhive(DateTime? begin, ushort TypeRequest, byte TypeArch)
        {
            return GetArhiveNOC(TypeRequest, TypeArch, 0, null);
        }

        #endregion

        #region Создание рабочих файлов

        /// <summary>
        /// Пересоздает пустой файл прибора.
        /// </summary>
        public void ReCreateDefFile(uint Offset, int offsetType)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            File.Create(FileName).Close();
        }

        /// <summary>
        /// Пересоздает пустой файл архива (kind + 10 - номер его device: 90 - часовой, 94 - НС, 95 - журнал).
        /// </summary>
        public void ReCreateDefOneFile(int kind, uint Offset, int offsetType)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            File.Create(ArchiveFileName(kind + 10)).Close();
        }

        public void AddSheet(byte[] sheet)
        {
            _stream.Write(sheet, 0, sheet.Length);
        }

        /// <summary>
        /// Стертые листы с fromPage по toPage (не включая).
        /// </summary>
        public byte[] SetFFSheet(int fromPage, int toPage)
        {
            byte[] res = new byte[Math.Max(0, toPage - fromPage) * SheetSize];
            Array.Fill(res, (byte)0xFF);
            return res;
        }

        #endregion

        #region Чтение файлов архивов

        public void setcursor(int position)
        {
            _stream.Position = position;
        }

        /// <summary>
        /// Следующие len байт файла архива; за концом файла - 0xFF.
        /// </summary>
        public byte[] GetNextByteMassive(int len)
        {
            byte[] res = new byte[len];
            int read = 0, n;
            while (read < len && (n = _stream.Read(res, read, len - read)) > 0)
                read += n;
            for (int i = read; i < len; i++)
                res[i] = 0xFF;
            return res;
        }

        /// <summary>
        /// Число записей длиной len в файле архива device (область start-end прибора).
        /// </summary>
        public int FindCount(int start, int end, int len, int device)
        {
            string name = ArchiveFileName(device);
            if (!File.Exists(name)) return 0;
            byte[] file = File.ReadAllBytes(name);
            int count = 0;
            for (int i = 0; i + len <= file.Length && i < end - start + 1; i += len)
                if (!BConverter.HasFF(file[i..(i + len)])) count++;
            return count;
        }

        #endregion

        #region Преобразования

        /// <summary>
        /// Строка cp1251 до первого нуля.
        /// </summary>
        public string ReadString(ref byte[] value, uint offset, int len)
        {
            string res = Encoding.GetEncoding(1251).GetString(value, (int)offset, len);
            int end = res.IndexOf('\0');
            return end < 0 ? res : res.Remove(end);
        }

        /// <summary>
        /// Дата записи архива (8 байт с index).
        /// </summary>
        public static DateTime ToDate(byte[] value, int index)
        {
            return new DateTime(2000 + value[index], value[index + 1], value[index + 2], value[index + 3], value[index + 4], value[index + 5]);
        }

        /// <summary>
        /// Заводской блок, 28 регистров с 0: K[5], B[5], заводской номер, версия.
        /// </summary>
        public void ConvertarrattoFactory(byte[] value, ref FactorySettingsPCU factory)
        {
            ConvertarrattoCurrent(ref factory, value);
            factory.bvers = value[52..56];
        }

        /// <summary>
        /// Заводской блок без версии, 26 регистров с 0.
        /// </summary>
        public void ConvertarrattoCurrent(ref FactorySettingsPCU factory, byte[] value)
        {
            if (factory == null) factory = new FactorySettingsPCU();
            for (int i = 0; i < 5; i++)
            {
                factory.K[i] = BitConverter.ToUInt32(value, i * 4);
                factory.B[i] = BitConverter.ToInt32(value, 20 + i * 4);
            }
            factory.sn = ReadString(ref value, 40, 12);
        }

        private static void ToCurrent(CurrentValuePCUL current, byte[] value, int index)
        {
            current.status = BitConverter.ToUInt32(value, index);
            for (int i = 0; i < 5; i++)
                current.P[i] = BitConverter.ToSingle(value, index + 4 + i * 4);
            current.pumps = BitConverter.ToUInt32(value, index + 24);
            current.ns = BitConverter.ToUInt32(value, index + 28);
        }

        /// <summary>
        /// Текущие значения: 18 регистров автономного БУН или 34 регистра БУН в ТМ-710 (связь - слово 64).
        /// </summary>
        public void ConvertarrattoCurrent(ref CurrentValuePCUL current, byte[] value, bool standalone)
        {
            if (current == null) current = new CurrentValuePCUL();
            ToCurrent(current, value, 0);
            current.Tchip = BitConverter.ToSingle(value, 32);
            current.flag = standalone ? current.status : BitConverter.ToUInt32(value, 64);
        }

        /// <summary>
        /// Диагностические значения, 26 регистров с 2018: коды АЦП[5] и текущие значения.
        /// </summary>
        public void ConvertarrattoCurrent(ref CurrentValuePCU_D current, byte[] value, uint timerK)
        {
            if (current == null) current = new CurrentValuePCU_D();
            for (int i = 0; i < 5; i++)
                current.adc[i] = BitConverter.ToUInt32(value, i * 4);
            ToCurrent(current.Current, value, 20);
            current.TimerK = timerK;
        }

        public PCUArchive convertarraytoHourb(byte[] value)
        {
            PCUArchive res = new PCUArchive { DateAndTime = ToDate(value, 0), ns = BitConverter.ToUInt32(value, 8) };
            for (int i = 0; i < 5; i++)
            {
                res.P[i] = BitConverter.ToSingle(value, 12 + i * 4);
                res.PMin[i] = BitConverter.ToSingle(value, 32 + i * 4);
                res.PMax[i] = BitConverter.ToSingle(value, 52 + i * 4);
            }
            return res;
        }

        /// <summary>
        /// Запись НС, прочитанная с прибора.
        /// </summary>
        public NSRecord convertarraytoNSb(byte[] value)
        {
            NSRecord res = new NSRecord { DateAndTime = ToDate(value, 0), ns = BitConverter.ToUInt32(value, 8) };
            List<string> texts = new StatusTranslator().Translate(res.ns);
            res.Text = texts.Count == 0 ? "Нет НС" : string.Join(", ", texts);
            return res;
        }

        /// <summary>
        /// Запись НС из файла архива.
        /// </summary>
        public NSRecord convertarraytoNS(byte[] value)
        {
            return convertarraytoNSb(value);
        }

        /// <summary>
        /// Запись журнала административных событий с текстом.
        /// </summary>
        public AdmEventsRecord convertarraytoAdmEvents(byte[] value)
        {
            AdmEventsRecord res = ToAdmEvents(value, WordValue);
            res.ChStr = res.Ch == 200 ? "Настройки БУН" : "Канал " + res.Ch;
            res.ChStrShort = res.Ch == 200 ? "Настр." : "К" + res.Ch;
            res.Text = WordName(res.Code);
            return res;
        }

        /// <summary>
        /// Запись журнала ТМ-710 с текстом.
        /// </summary>
        public static AdmEventsRecord convertarraytoAdmEvents710(byte[] value)
        {
            AdmEventsRecord res = ToAdmEvents(value, WordValue710);
            res.ChStr = res.Ch == 100 ? "ТМ-710" : "Настройки ТМ-710";
            res.ChStrShort = res.Ch == 100 ? "Сист." : "Настр.";
            if (res.Ch == 100)
                res.Text = res.Code == 100 ? "Включение питания" : "Событие " + res.Code;
            else
                res.Text = res.Code == 300 ? "Установка времени" : res.Code < Words710.Length ? Words710[res.Code] : "Код " + res.Code;
            return res;
        }

        private static AdmEventsRecord ToAdmEvents(byte[] value, Func<int, byte[], string> word)
        {
            AdmEventsRecord res = new AdmEventsRecord(ToDate(value, 0), BitConverter.ToUInt16(value, 8), BitConverter.ToUInt16(value, 10), value[12..16], value[16..20]);
            res.OldValueShort = word(res.Code, res.oldValue);
            res.NewValueShort = word(res.Code, res.newValue);
            res.OldValue = res.OldValueShort + " (0x" + BitConverter.ToUInt32(res.oldValue, 0).ToString("X8") + ")";
            res.NewValue = res.NewValueShort + " (0x" + BitConverter.ToUInt32(res.newValue, 0).ToString("X8") + ")";
            return res;
        }

        /// <summary>
        /// Часовая запись ТМ-710.
        /// </summary>
        public static HourRecord710 convertarraytoHour710(byte[] value)
        {
            HourRecord710 res = new HourRecord710
            {
                DateAndTime = ToDate(value, 0),
                SR = BitConverter.ToUInt16(value, 8),
                sens_mask = BitConverter.ToUInt16(value, 10),
                ns = BitConverter.ToUInt32(value, 12),
                Kv = BitConverter.ToSingle(value, 64),
                KvMax = BitConverter.ToSingle(value, 68),
                KvMin = BitConverter.ToSingle(value, 72)
            };
            for (int i = 0; i < 4; i++)
            {
                res.T[i] = BitConverter.ToSingle(value, 16 + i * 4);
                res.Tmax[i] = BitConverter.ToSingle(value, 32 + i * 4);
                res.Tmin[i] = BitConverter.ToSingle(value, 48 + i * 4);
            }
            return res;
        }

        /// <summary>
        /// Запись НС ТМ-710: тексты - номера НС (бит n - НС n + 1).
        /// </summary>
        public static NSRecord convertarraytoNS710(byte[] value)
        {
            NSRecord res = new NSRecord { DateAndTime = ToDate(value, 0), ns = BitConverter.ToUInt32(value, 8) };
            List<string> texts = new SumNsTranslator710().Translate(res.ns);
            res.Text = texts.Count == 0 ? "Нет НС" : string.Join(", ", texts);
            return res;
        }

        private static readonly string[] GeneralWords = { "Адрес", "Скорость обмена", "Управление выходами", "Системное управление", "Время работы насоса", "Время повторного пуска" };
        private static readonly string[] PumpWords = { "режим", "автоматический режим", "контроль аварии / пуска", "время контроля", "время пуска", "время смены", "давление Р1", "давление Р2" };
        private static readonly string[] SensorWords = { "тип", "вход", "Pmin", "Pmax", "Pабс" };

        /// <summary>
        /// Название слова образа настроек БУН по его номеру.
        /// </summary>
        private static string WordName(int code)
        {
            if (code >= 4 && code <= 9) return GeneralWords[code - 4];
            if (code >= 10 && code <= 25) return "Насос " + ((code - 10) / 8 + 1) + ": " + PumpWords[(code - 10) % 8];
            if (code >= 26 && code <= 50) return "Датчик " + ((code - 26) / 5 + 1) + ": " + SensorWords[(code - 26) % 5];
            if (code == 100) return "Включение питания";
            if (code == 300) return "Установка времени";
            return "Код " + code;
        }

        /// <summary>
        /// Названия 32-битных слов блока настроек ТМ-710 (слово n - регистры 44 + 2n).
        /// </summary>
        private static readonly string[] Words710 = BuildWords710();

        private static string[] BuildWords710()
        {
            List<string> w = new List<string> { "Адрес", "Скорость обмена", "Доп. адрес", "Ведущий RS-485", "Сдвиг времени", "Маска НС выхода",
                "Тип Kv", "Тип НСХ", "Тип СИЗ", "Kv СИЗ", "Время калибровки", "Время хода", "Схема" };
            void Add(string name, int n) { for (int i = 1; i <= n; i++) w.Add(name + i); }
            Add("Датчик Т", 4); Add("Тнар", 6); Add("Тпод", 6); Add("Тобр", 6);
            w.AddRange(new[] { "Тн min", "Тп max", "То max", "Тпб", "Тзад" });
            Add("Тmax Т", 4); Add("Тmin Т", 4);
            w.AddRange(new[] { "Коэффициент Cr", "Коэффициент Ch", "Кинт", "Кдиф", "Время регулирования", "Длинный импульс", "Короткий импульс",
                "Тнч", "Трр", "Режим 1: Тэко", "Режим 1: отопление", "Режим 1: тип", "Режим 1: начало", "Режим 1: конец",
                "Режим 2: Тэко", "Режим 2: отопление", "Режим 2: тип",
                "Режим 4: Тэко", "Режим 4: отопление", "Режим 4: тип", "Режим 4: начало", "Режим 4: конец" });
            Add("Режим 3: Тэко ", 16); Add("Режим 3: отопление ", 16); Add("Режим 3: начало ", 16); Add("Режим 3: конец ", 16);
            w.AddRange(new[] { "Kv max", "Kv min", "Kv ср", "dТнв", "dТпм", "Адрес БУН1", "Адрес БУН2", "Адрес привода 1", "Адрес привода 2",
                "KV_Stop", "Тип реле", "Вход реле", "Треле", "Тоткл", "dТр", "Тип 4-20", "Рпор", "Рmax", "Тип сброса" });
            return w.ToArray();
        }

        /// <summary>
        /// Значение слова блока настроек ТМ-710 по его типу.
        /// </summary>
        private static string WordValue710(int code, byte[] value)
        {
            bool isFloat = code >= 17 && code <= 51 || code == 55 || code == 56 || code == 57 || code == 62 || code == 65
                || code >= 70 && code <= 85 || code >= 134 && code <= 138 || code == 150 || code == 151;
            if (isFloat) return BitConverter.ToSingle(value, 0).ToString("0.00");
            if (code == 147 || code == 148) return BitConverter.ToInt32(value, 0).ToString();
            return BitConverter.ToUInt32(value, 0).ToString();
        }

        /// <summary>
        /// Значение слова образа настроек по его типу.
        /// </summary>
        private static string WordValue(int code, byte[] value)
        {
            if (value == null) return string.Empty;
            bool isFloat = code >= 10 && code <= 25 && (code - 10) % 8 >= 6 || code >= 26 && code <= 50 && (code - 26) % 5 >= 2;
            if (isFloat) return BitConverter.ToSingle(value, 0).ToString("0.00");
            if (code >= 10 && code <= 25 && (code - 10) % 8 == 2) return BitConverter.ToUInt16(value, 0) + " / " + BitConverter.ToUInt16(value, 2);
            return BitConverter.ToUInt32(value, 0).ToString();
        }

        #endregion
    }
}
