/*
 * Drives one device unit, either standalone or one of two units inside a larger device, through
 * two protocols. InOutProtocol talks to the live device or a source file. WorkProtocol is a file
 * protocol over a local copy under the user's documents folder. Request methods check the shared
 * BackgroundWorker and queue a WorkProc_Type, and WorkProc_DoWork dispatches it to a handler that
 * first stores the job type in e.Result, which lets WorkProc_RunWorkerCompleted chain follow-up
 * jobs. Copy jobs fill the local file, which the settings and file-archive readers parse
 * afterwards; device archive readers walk records over InOutProtocol.
 */
namespace Termostat.Drivers.PCU.Drivers
{
#pragma warning disable CS0114 // Член скрывает унаследуемый член: отсутствует перегрузка для переопределения
    using System;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System.ComponentModel;
    using System.Collections.Generic;

    using UEventPools;

    using Termostat.Drivers.FDEV.PCU;
    using Termostat.Drivers.MDev;
    using Termostat.Common;
    using Termostat.Common.DATA;
    using Termostat.Common.DATA.PCU;
    using Termostat.Common.Interfaces;
    using Termostat.Interfaces;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Драйвер устройства температуры и давления
    /// </summary>
    public class DriverPCU : BaseDriver, Interfaces.IDriver
    {
        public uint[] tmpk_B;
        public uint[] tmpk_K;

        /// <summary>
        /// These flags are set true by OnCreate and by dCopy_To. DevReadHour and
        /// DevReadWithBorderHour clear needRecreateHourbuffer after their read loop exits without
        /// an exception, and DevReadNS and DevReadWithBorderNS clear needRecreateNSbuffer the same
        /// way.
        /// </summary>
        protected bool needRecreateHourbuffer;
        protected bool needRecreateNSbuffer;
        protected bool needRecreateAdmEventsbuffer;
        /// <summary>
        /// Name of the folder under the documents work path that holds this unit's local copy.
        /// OnCreate_2 appends an underscore and offsetType when Offset is nonzero, so a unit built
        /// with index 1 gets the folder БУН_1 and a standalone unit gets БУН.
        /// </summary>
        public const string defaultSubFolderName_ = "БУН";

        /// <summary>
        /// Base register of this unit inside a larger device, or 0 for a standalone unit. The
        /// three-argument constructor sets 2258 or 2444, or 2270 or 2456 for the _24 family.
        /// fCopy_To and dCopy_To later move it between the two families. Many members compare it
        /// against 2444 and 2456 to pick second-unit registers, archive heads and file regions.
        /// </summary>
        protected uint Offset;
        /// <summary>
        /// Unit index given to the three-argument constructor. It names the local folder, and in
        /// readGetCurValue_2 it picks the PCU1 current block for 0 and the PCU2 block for any other
        /// value.
        /// </summary>
        protected int offsetType;

        /// <summary>
        /// Коллекция архива часовых записей
        /// </summary>
        public List<PCUArchive> HourArhivBufferPCU = null;
        /// <summary>
        /// Коллекция архива записей нештатных ситуаций
        /// </summary>
        public List<NSRecord> NSArhivBuffer = null;
        /// <summary>
        /// Коллекция архива записей административных событий
        /// </summary>
        public List<AdmEventsRecord> AdmEventsArhivBuffer = null;
        /// <summary>
        /// Буфер настроек устройства
        /// </summary>
        public AllSettingsPCUL DevSettingsBuffer = null;
        /// <summary>
        /// Заводские настройки
        /// </summary>
        public Termostat.Common.DATA.PCU.FactorySettingsPCU FSettings = null;
        /// <summary>
        /// Текущие значения
        /// </summary>
        CurrentValuePCUL _BufferCurrent = null;

        /// <summary>
        /// Текущие значения
        /// </summary>
        public Termostat.Common.DATA.PCU.CurrentValuePCUL BufferCurrent { get => _BufferCurrent; set => _BufferCurrent = value; }

        /// <summary>
        /// Backing field for BufferCurrent_L. readGetCurValue_notall fills it and creates it on
        /// first use.
        /// </summary>
        CurrentValuePCU_D _BufferCurrent_L = null;
        /// <summary>
        /// Текущие значения
        /// </summary>
        public Termostat.Common.DATA.PCU.CurrentValuePCU_D BufferCurrent_L { get => _BufferCurrent_L; set => _BufferCurrent_L = value; }
        /// <summary>
        /// Значение таймера, прочитанное перед калибровкой
        /// </summary>
        public uint TimeKBeforeCalibration = 0;
        /// <summary>
        /// Тип подключения устройства
        /// </summary>
        public ConnectionType vers = ConnectionType.noConnect;

        /// <summary>
        /// File protocol over the local copy at defaultpath. The WorkProtocol property assigns it
        /// and moves the PropertyChanged subscription from the old instance to the new one.
        /// </summary>
        public Termostat.Drivers.FDEV.PCU.FileWorkProtocolPCU _WorkProtocol;
        /// <summary>
        /// Set by ReadSystemSettings, ReadSystemSettings_tmp and Get_ConnectionState. It is true
        /// for a standalone DevPCU, bit 0 of the unit's connection flag register for the 710 device
        /// family, and false for file and no-connection modes.
        /// </summary>
        public bool ConnectionState;
        /// <summary>
        /// The archive and current-value readers catch their own exceptions and set this flag
        /// instead, so the worker completes without e.Error. Callers must check the flag after
        /// completion. Each reader clears it when it starts.
        /// </summary>
        public bool work_haserro;

        /// <summary>
        /// Input and output of the GetFlag job: set FlagNum, queue WorkProc_Type.GetFlag, then read
        /// FlagValue after the job completes.
        /// </summary>
        public int FlagNum { get; set; }
        public bool FlagValue { get; set; }


        /// <summary>
        /// Builds the shared BackgroundWorker with cancellation enabled and attaches the DoWork and
        /// RunWorkerCompleted handlers, so every queued job passes through WorkProc_DoWork. The
        /// settings buffer and the DevID buffer are created here, so members that fill them expect
        /// OnCreate to have run first.
        /// </summary>
        public override void OnCreate(bool isituse)
        {
            isitUse = isituse;

            WorkProc = new BackgroundWorker();
            WorkProc.WorkerSupportsCancellation = true;
            WorkProc.DoWork += WorkProc_DoWork;
            WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            DevSettingsBuffer = new AllSettingsPCUL();
            DevIDBuffer = new DevID();

            tmpk_K = new uint[5];
            tmpk_B = new uint[5];

            needRecreateHourbuffer = true;
            needRecreateNSbuffer = true;
            needRecreateAdmEventsbuffer = true;
        }

        /// <summary>
        /// Queues the TimePress job, which SetCMD50n runs. A call made while the worker is busy is
        /// dropped with no message.
        /// </summary>
        internal void CalibrateT()
        {
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.TimePress);
        }

        /// <summary>
        /// Builds a 16-byte command frame: command number 50 as four bytes in BitConverter's
        /// platform byte order, which on little-endian hosts is 0x32, 0, 0, 0, followed by twelve
        /// zero bytes. The frame is written to the command register with the non-reopening write,
        /// and the write result is returned.
        /// </summary>
        public bool CMD50n()
        {
            byte[] Writearray = new byte[16];
            byte[] arr = BitConverter.GetBytes(50u);
            for (int i = 0; i < arr.Count(); i++) Writearray[i] = arr[i];
            return InOutProtocol.WriteMassiveNotReopen(MDevProtocolPCU.CommandRegister, Writearray, true);
        }

        /// <summary>
        /// Reads two registers, four bytes, starting at register 122 and returns them as a UInt32.
        /// A short or null reply makes BitConverter throw. readGetCurValue_notall reads the same
        /// register pair.
        /// </summary>
        public uint getTimeK()
        {
            return BitConverter.ToUInt32(InOutProtocol.ReadBytesMassive_not_reopen(122, 2), 0);
        }

        /// <summary>
        /// Worker handler for TimePress. It stores the job type first so RunWorkerCompleted can
        /// switch on it. It then sends command 50 and reports the outcome: a status message on
        /// success, or a status message plus a warning dialog on failure.
        /// </summary>
        void SetCMD50n(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            // Captured before the command is sent, so TimeKBeforeCalibration holds the value from
            // before calibration starts.
            TimeKBeforeCalibration = getTimeK();
            if (CMD50n())
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Команда калибровки таймера отправлена ожидайте 100 с"));
            }
            else
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Ошибка отправки данных"));
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка отправки команды на прибор", "Сброс настроек", MsgType.Warning);
            }
        }

        /// <summary>
        /// Вернуться к заводским настройкам
        /// </summary>
        internal void SetStandartSettings()
        {
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.CMD66);
        }

        /// <summary>
        /// Uses the same 16-byte frame layout as CMD50n with command number 66, which puts 0x42 in
        /// the first byte on little-endian hosts.
        /// </summary>
        public bool CMD66n()
        {
            byte[] Writearray = new byte[16];
            byte[] arr = BitConverter.GetBytes(66u);
            for (int i = 0; i < arr.Count(); i++) Writearray[i] = arr[i];
            return InOutProtocol.WriteMassiveNotReopen(MDevProtocolPCU.CommandRegister, Writearray, true);
        }

        /// <summary>
        /// Worker handler for CMD66. It reports the write result on the status bar, and on failure
        /// also shows a warning dialog.
        /// </summary>
        void SetCMD66n(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            if (CMD66n())
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Команда сброса настроек отправлен в прибор"));
            }
            else
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Ошибка отправки данных"));
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка отправки команды на прибор", "Сброс настроек", MsgType.Warning);
            }
        }

        /// <summary>
        /// Creates the work folders under the user's documents folder and points both protocols at
        /// one local file, defaultpath, inside this unit's folder. Constructors call it only after
        /// setting Offset and offsetType, because the folder name depends on them. Both protocols
        /// start in noConnect_24 mode, and the application context's CT is set to match.
        /// </summary>
        public void OnCreate_2()
        {
            string _workPath = Path.Combine(@System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), Constants.PONAME);
            if (!Directory.Exists(_workPath))
            {
                Directory.CreateDirectory(_workPath);
            }
            string subdir = Path.Combine(_workPath, Constants.defaultFolderName);
            if (!Directory.Exists(subdir))
            {
                Directory.CreateDirectory(subdir);
            }

            string deviceSubFolderName = defaultSubFolderName_;
            // Only a unit built with an offset gets a suffixed folder, which keeps the local
            // copies of two units of one device apart.
            if (Offset != 0)
            {
                deviceSubFolderName = string.Format(deviceSubFolderName + "_{0}", offsetType);
            }
            string subdir2 = Path.Combine(_workPath, deviceSubFolderName);
            if (!Directory.Exists(subdir2))
            {
                Directory.CreateDirectory(subdir2);
            }
            // defaultfilename comes from the base class. The resulting path is shared by both
            // protocols here, and SetProtocol reuses it for the no-connection cases.
            defaultpath = Path.Combine(subdir2, defaultfilename);
            // WorkProtocol is created here as a file protocol. The property setter casts the value
            // to FileWorkProtocolPCU and subscribes to its PropertyChanged event.
            WorkProtocol = new Termostat.Drivers.FDEV.PCU.FileWorkProtocolPCU(new Termostat.Drivers.FDEV.PCU.FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
            WorkProtocol.Device.CT = Termostat.Common.Interfaces.ConnectionType.noConnect_24;
            Unversal.Interfaces.Singleton<AppContext>.Instance.CT = WorkProtocol.Device.CT; 
            ((FileDevPCU)WorkProtocol.Device).Filename = defaultpath;
            ((FileDevPCU)WorkProtocol.Device).defaultFilename = defaultpath;

            // InOutProtocol gets its own FileWorkProtocolPCU instance over the same file, so both
            // protocols read the same local copy until SetProtocol replaces InOutProtocol.
            InOutProtocol = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
            InOutProtocol.Device.CT = Termostat.Common.Interfaces.ConnectionType.noConnect_24;
            Unversal.Interfaces.Singleton<AppContext>.Instance.CT = InOutProtocol.Device.CT;
            ((FileDevPCU)InOutProtocol.Device).Filename = defaultpath;
            ((FileDevPCU)InOutProtocol.Device).defaultFilename = defaultpath; 
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="__isitUse"></param>
        public DriverPCU(bool __isitUse) : base(__isitUse)
        {
            // Offset and offsetType must be set before OnCreate_2, which uses them for the folder
            // name. The zeros here mark a standalone unit.
            offsetType = 0;
            Offset = 0;
            OnCreate_2();
        }
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public DriverPCU()
        {
            offsetType = 0;
            Offset = 0;
            OnCreate_2();
        }
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="__offset"></param>
        /// <param name="__isitUse"></param>
        /// <param name="devid"></param>
        public DriverPCU(int __offset, bool __isitUse, ConnectionType devid) : base(__isitUse)
        {
            offsetType = __offset;
            vers = devid;
            // Each unit index moves the base by 186 registers: __offset 0 gives 2258 and __offset
            // 1 gives 2444.
            Offset = (uint)(2258 + 186 * __offset);
            // The _24 connection types shift both bases by 12, giving 2270 and 2456. Later code
            // treats 2444 and 2456 alike as the second unit.
            if (vers == ConnectionType.Dev710_24 || vers == ConnectionType.File710_24 || vers == ConnectionType.noConnect_24)
            {
                Offset = (uint)(2270 + 186 * __offset);
            }
            OnCreate_2();
        }
        /// <summary>
        /// Запросить  чтенеи системных настроек
        /// </summary>
        public override void GetSettings()
        {
            // Unlike several other request methods, a busy worker here produces a warning dialog
            // instead of a silent return. The queued SysSettigs job runs ReadSystemSettings.
            if (WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку чтения позже", "", MsgType.Warning);
                return;
            }
            WorkProc.RunWorkerAsync(WorkProc_Type.SysSettigs);
        }
        /// <summary>
        /// Запросить загрузку настроек по умолчанию.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.LoadDefaultSettings);
        }
        /// <summary>
        /// Worker handler for LoadDefaultSettings. It stores the job type and posts a status
        /// message, and it changes no buffers.
        /// </summary>
        public void LoadDefaultSettings(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Копирование данных..."));
        }

        /// <summary>
        /// Перенос данных в файл
        /// </summary>
        public override void CopyTo()
        {
            // Queues Copy_To. WorkProc_DoWork then runs fCopy_To for file and no-connection modes
            // and dCopy_To for device modes. Both fill the local file that the settings and
            // file-archive readers parse afterwards.
            if (WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку чтения позже", "", MsgType.Warning);
                return;
            }
            WorkProc.RunWorkerAsync(WorkProc_Type.Copy_To);
        }

        /// <summary>
        /// Читать заводской номер
        /// </summary>
        public string GetSerialNum()
        {
            // Reads six registers, twelve bytes, from register 20 and decodes them with code page
            // 1251. A protocol error or a null reply returns an empty string.
            byte[] tmp = InOutProtocol.ReadBytesMassive_not_reopen(20, 6);
            if (InOutProtocol.HasError) return "";
            if (tmp == null) return "";
            string serial = "";
            try
            {
                serial = Encoding.GetEncoding(1251).GetString(tmp);
                // Cuts the text at the first NUL. If there is no NUL, IndexOf returns -1 and
                // Remove throws ArgumentOutOfRangeException. The catch then returns the full
                // twelve-character decoded string.
                serial = serial.Remove(serial.IndexOf('\0'));
            }
            catch
            {
                return serial;
            }
            return serial;
        }

        /// <summary>
        /// Получить данные о устройстве
        /// </summary>
        protected void GetID_Info(object sender, DoWorkEventArgs e)
        {
            // Opens the port itself and closes it in finally, so callers need not. It reads six
            // registers, twelve bytes, at 2000 and formats two checksums high byte first. For
            // example, bytes 0x34 and 0x12 at positions 0 and 1 give CRCMH "0x1234".
            e.Result = (WorkProc_Type)e.Argument;
            InOutProtocol.Open();
            try
            {
                byte[] tmp = InOutProtocol.ReadBytesMassive_not_reopen(2000, 6);
                if (InOutProtocol.HasError) throw new Exception();
                // CRCPO is built from bytes 5 and 4 of the reply, with byte 5 printed first.
                DevIDBuffer.CRCPO = "0x" + BitConverter.ToString(tmp, 5, 1).Replace("-", "") + BitConverter.ToString(tmp, 4, 1).Replace("-", "");
                // The software version is decoded starting at index 8 of the same reply.
                DevIDBuffer.versDevPO =  convrtarraytodevversion(tmp, 8);
                // GetSerialNum uses the non-reopening read, so it runs here while the port opened
                // above is still open.
                DevIDBuffer.SerNum = GetSerialNum();
                DevIDBuffer.CRCMH = "0x" + BitConverter.ToString(tmp, 1, 1).Replace("-", "") + BitConverter.ToString(tmp, 0, 1).Replace("-", "");

            }
            catch
            {
                // Any failure, including a protocol error, is replaced by a plain Exception. If
                // InOutProtocol still holds the error afterwards, RunWorkerCompleted recovers the
                // readable text through MSG.
                throw new Exception();
            }
            finally
            {
                InOutProtocol.Close();
            }
        }

        /// <summary>
        ///  Функции проверки ошибок обмена  
        /// </summary>
        /// <param name="result"></param>
        public override void MSG(IProtocol result)
        {
            // Turns a protocol error code into an exception. Every branch throws, so callers write
            // "if HasError then MSG" to stop on the first error. Codes -1, -3 and 1 to 10 map to
            // fixed texts. Any other code, including ERRNO -4, which the archive readers treat as
            // end of data, uses ErrorModBusStatus for an MDevProtocolPCU and BusStatus otherwise.
            switch (result.ERRNO)
            {
                case -1:
                    {
                        throw new System.Exception("Порт не открыт");
                    }
                case -3:
                    {
                        throw new System.Exception("Превышено время ожидания данных");
                    }
                case 1:
                    {
                        throw new System.Exception("Неверная функция");
                    }
                case 2:
                    {
                        throw new System.Exception("Неверный адрес");
                    }
                case 3:
                    {
                        throw new System.Exception("Ошибки в ответе");
                    }
                case 5:
                    {
                        throw new System.Exception("Ошибка CRC при обработке запроса");
                    }
                case 6:
                    {
                        throw new System.Exception("Ошибка в Длине пакета");
                    }
                case 7:
                    {
                        throw new System.Exception("Ошибка команды");
                    }
                case 8:
                    {
                        throw new System.Exception("Ошибка CRC ответа");
                    }
                case 9:
                    {
                        throw new System.Exception("Ошибка не тот адрес ответа");
                    }
                case 10:
                    {
                        throw new System.Exception("Ошибка запись выходит за допустимые границы");
                    }
                default:
                    {
                        throw new System.Exception(result is MDevProtocolPCU ? ((MDevProtocolPCU)result).ErrorModBusStatus : result.BusStatus);
                    }
            }
        }

        /// <summary>
        /// Протокол соединения через который идет обмен данными.
        /// </summary>
        public IProtocol WorkProtocol
        {
            get
            {
                return _WorkProtocol;
            }
            // Moves the PropertyChanged handler from the old protocol to the new one, so a
            // replaced instance no longer calls _Protocol_PropertyChanged. A value that is neither
            // null nor a FileWorkProtocolPCU throws InvalidCastException at the cast, after the
            // old handler has already been removed.
            set
            {
                if (_WorkProtocol != null)
                {
                    try
                    { _WorkProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                    catch { }
                }
                _WorkProtocol = (FileWorkProtocolPCU)value;
                if (_WorkProtocol != null)
                {
                    try
                    { _WorkProtocol.PropertyChanged += _Protocol_PropertyChanged; }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Parses a settings block that has no 24-byte header, as getbunfile reads it from a
        /// FilePCU file. The config starts at byte 0: 16 bytes of general fields, 32 bytes per pump
        /// (two UInt32, two UInt16, three UInt32, two floats), five 20-byte sensor records from
        /// byte 80, and fct at byte 180. The Prev_ arrays are only allocated here and stay zero.
        /// </summary>
        private AllSettingsPCUL convertarraytoDevSystemSettings_Bun(byte[] value)
        {
            AllSettingsPCUL op = new AllSettingsPCUL();

            int arrayindex = 0;

            // These placeholder values do not come from the data, because the header-less block
            // has no serial, version, address or speed.
            op.sn = "1";
            op.bvers = new byte[] { 0x1, 0x2, 0x3, 0x1 };
            op.vers = convrtarraytodevversion(op.bvers, arrayindex);
            op.Adress = 1;
            op.speed = 19200;

            //сформировать массив

            op.out_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.sys_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_pump = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_restart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;

            op.Sensors_type = new uint[5];
            op.Sensors_inp = new uint[5];
            op.Sensors_Pmin = new float[5];
            op.Sensors_Pmax = new float[5];
            op.Sensors_Pabs = new float[5];

            op.Prev_Sensors_type = new uint[5];
            op.Prev_Sensors_inp = new uint[5];
            op.Prev_Sensors_Pmin = new float[5];
            op.Prev_Sensors_Pmax = new float[5];
            op.Prev_Sensors_Pabs = new float[5];

            // Each sensor record is 20 bytes: type, input, Pmin, Pmax, Pabs. arrayindex is reset
            // to current on each pass and ix*i is added, so sensor i starts at current+20*i. With
            // current 80, sensor 2 starts at byte 120.
            int ix = 20;
            int current = arrayindex;

            for (int i = 0; i < 5; i++)
            {
                arrayindex = current;
                op.Sensors_type[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_inp[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmin[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmax[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pabs[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
            }
            // fct follows the five sensor records at current+100, which is byte 180 in this
            // layout.
            op.fct = BitConverter.ToUInt32(value, current + ix * 5);
            arrayindex += 4;
            return op;
        }

        /// <summary>
        /// Parses the headed layout that getbun reads: a 12-byte serial through ReadSerNum, 4
        /// version bytes, then address and speed, 24 bytes in all. The same 180-byte config
        /// follows, shifted by 24, so sensors start at byte 104 and fct is at byte 204. A buffer
        /// shorter than 208 bytes makes BitConverter throw ArgumentException.
        /// </summary>
        private AllSettingsPCUL convertarraytoDevSystemSettings(byte[] value)
        {
            AllSettingsPCUL op = new AllSettingsPCUL();

            int arrayindex = 0;

            // ReadSerNum with a buffer reads 12 characters through the file protocol's ReadString.
            op.sn = ReadSerNum(ref value, (uint)arrayindex);
            arrayindex += 12;
            op.bvers = new byte[4];
            Array.Copy(value, arrayindex, op.bvers, 0, 4);
            // The version text is decoded from the same four bytes that are copied into bvers.
            op.vers = convrtarraytodevversion(value, arrayindex);
            arrayindex += 4;
            op.Adress = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.speed = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;

            //сформировать массив

            op.out_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.sys_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_pump = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_restart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;

            op.Sensors_type = new uint[5];
            op.Sensors_inp = new uint[5];
            op.Sensors_Pmin = new float[5];
            op.Sensors_Pmax = new float[5];
            op.Sensors_Pabs = new float[5];

            op.Prev_Sensors_type = new uint[5];
            op.Prev_Sensors_inp = new uint[5];
            op.Prev_Sensors_Pmin = new float[5];
            op.Prev_Sensors_Pmax = new float[5];
            op.Prev_Sensors_Pabs = new float[5];

            int ix = 20;
            int current = arrayindex;

            for (int i = 0; i < 5; i++)
            {
                arrayindex = current;
                op.Sensors_type[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_inp[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmin[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmax[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pabs[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
            }
            op.fct = BitConverter.ToUInt32(value, current + ix * 5);
            arrayindex += 4;
            return op;
        }

        /// <summary>
        /// Parses the 180-byte config from byte 0 with no header. Unlike the other two parsers it
        /// does not read fct, so op.fct keeps the value that new AllSettingsPCUL() gave it. Only
        /// the first 180 bytes of the input are read.
        /// </summary>
        private AllSettingsPCUL convertarraytoDevSystemSettingscfg(byte[] value)
        {
            AllSettingsPCUL op = new AllSettingsPCUL();

            int arrayindex = 0;

            //сформировать массив

            op.out_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.sys_mng = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_pump = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.time_restart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump1_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump1_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_regim = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_reg_auto = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_ctrl_alarm = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_ctrl_start = BitConverter.ToUInt16(value, arrayindex);
            arrayindex += 2;
            op.Pump2_Tctrl = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tstart = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Tmsiz = BitConverter.ToUInt32(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р1 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;
            op.Pump2_Р2 = BitConverter.ToSingle(value, arrayindex);
            arrayindex += 4;

            op.Sensors_type = new uint[5];
            op.Sensors_inp = new uint[5];
            op.Sensors_Pmin = new float[5];
            op.Sensors_Pmax = new float[5];
            op.Sensors_Pabs = new float[5];

            op.Prev_Sensors_type = new uint[5];
            op.Prev_Sensors_inp = new uint[5];
            op.Prev_Sensors_Pmin = new float[5];
            op.Prev_Sensors_Pmax = new float[5];
            op.Prev_Sensors_Pabs = new float[5];

            int ix = 20;
            int current = arrayindex;


            for (int i = 0; i < 5; i++)
            {
                arrayindex = current;
                op.Sensors_type[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_inp[i] = BitConverter.ToUInt32(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmin[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pmax[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
                op.Sensors_Pabs[i] = BitConverter.ToSingle(value, arrayindex + ix * i);
                arrayindex += 4;
            }
            return op;
        }

        /// <summary>
        /// Reads 96 registers, 192 bytes, from register 0 of the local file and stores the parsed
        /// settings in DevSettingsBuffer. The read happens only when InOutProtocol is in FilePCU
        /// mode. In any other mode tmp stays null and the parse throws, so ReadSystemSettings calls
        /// this method for FilePCU only.
        /// </summary>
        private byte[] getbunfile()
        {

            byte[] tmp = null;
            try
            {
                WorkProtocol.Open();
                if (InOutProtocol.Device.CT == ConnectionType.FilePCU)
                {
                    tmp = WorkProtocol.ReadBytesMassive_not_reopen(0, 96);
                    if (WorkProtocol.HasError) throw new Exception();
                }
            }
            catch
            {
                // The caught exception is replaced by a plain one. ReadSystemSettings then calls
                // MSG if WorkProtocol still holds an error, so the protocol's own message is the
                // one reported.
                throw new Exception();
            }
            finally
            {
                // необходимо обеспечить закртие даже в случае исключения
                try
                {
                    WorkProtocol.Close();
                }
                catch
                {
                }
            }
            // Parsing runs after the finally block has closed the file. A failed read has already
            // thrown by this point.
            DevSettingsBuffer.Copy(convertarraytoDevSystemSettings_Bun(tmp));
            // блок файла настроек - конфигурация 180 байт без заголовка (sn, версия, адрес, скорость) перед ней
            return tmp[..180];
        }

        /// <summary>
        /// Reads 104 registers, 208 bytes, of the headed settings layout from the local file
        /// through WorkProtocol. It returns the first 204 bytes, the header plus the config without
        /// fct, for the CRC. The start register is chosen from InOutProtocol's mode and Offset,
        /// that is, from the connection that produced the copy.
        /// </summary>
        private byte[] getbun()
        {
            //блок настроек
            #region блок открытия закрытия
            WorkProtocol.Open();
            byte[] tmp;
            try
            {
                // Start register trace: a DevPCU with Offset 0 keeps 20, and a device-mode unit
                // with a nonzero Offset uses 0. File710 with Offset 2444 and File710_24 with
                // Offset 2456 use 102. Other file cases, such as FilePCU with Offset 0, use 0.
                ushort mode = 20;
                if (InOutProtocol.Device.CT == ConnectionType.DevPCU ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                {
                    if (Offset != 0) mode = 0;
                }

                if (InOutProtocol.Device.CT == ConnectionType.FilePCU ||
                    InOutProtocol.Device.CT == ConnectionType.File710 ||
                    InOutProtocol.Device.CT == ConnectionType.File710_2 ||
                    InOutProtocol.Device.CT == ConnectionType.File710_23)
                {
                    if (Offset == 2444)
                        mode = 102;
                    else mode = 0;
                }
                if (InOutProtocol.Device.CT == ConnectionType.File710_24)
                {
                    if (Offset == 2456)
                        mode = 102;
                    else mode = 0;
                }

                tmp = WorkProtocol.ReadBytesMassive_not_reopen(mode, 104);
                if (WorkProtocol.HasError) throw new Exception();
            }
            catch (Exception)
            {
                throw new Exception();
            }
            finally
            {
                try
                {
                    WorkProtocol.Close();
                }
                catch
                {
                }
            }
            // The parse happens after the file is closed, and DevSettingsBuffer.Copy takes the
            // parsed values into the shared buffer.
            DevSettingsBuffer.Copy(convertarraytoDevSystemSettings(tmp));
            #endregion
            // tmp[..204] is a new array holding bytes 0 to 203, which excludes fct.
            return tmp[..204];
        }

        /// <summary>
        /// Worker handler for SysSettigs. It reads the settings block from the local file, with
        /// getbunfile for FilePCU and getbun otherwise. It then computes a CRC over the 180 config
        /// bytes, stores it both as bytes and as high-byte-first text, and updates ConnectionState
        /// for the current mode.
        /// </summary>
        protected override void ReadSystemSettings(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            try
            {
                byte[] tmp = null;

                try
                {
                    if (InOutProtocol.Device.CT == ConnectionType.FilePCU)
                    {
                        tmp = getbunfile();
                    }
                    else
                    {
                        tmp = getbun();
                    }
                }
                catch
                {
                    // Prefers the protocol's own error text: MSG throws with that text. Only when
                    // WorkProtocol holds no error does the caught exception propagate unchanged.
                    if (WorkProtocol.HasError) MSG(WorkProtocol);
                    throw;
                }
                byte[] CRC = new byte[2];

                // Skips the 24-byte header for headed data. getbunfile already returns header-less
                // data, so both paths hash 180 bytes: 204 minus 24 for getbun, and 180 minus 0 for
                // FilePCU.
                int startindex = InOutProtocol.Device.CT == ConnectionType.FilePCU ? 0 : 24;
                byte[] message = new byte[tmp.Length - startindex];
                Array.Copy(tmp, startindex, message, 0, tmp.Length - startindex);
                DevSettingsBuffer.GetCRC(message, ref CRC, 0, message.Length);
                // CRC[0] holds the low byte and is printed second, so CRC bytes 0x34 and 0x12 give
                // "0x1234".
                DevSettingsBuffer.strCRC = "0x" + BitConverter.ToString(CRC, 1, 1).Replace("-", "") + BitConverter.ToString(CRC, 0, 1).Replace("-", "");
                DevSettingsBuffer.CRC = CRC;

                // 710-family devices query the unit's connection flag, and GetConnectionState
                // opens and closes InOutProtocol itself. A DevPCU is always reported as connected,
                // and every other mode reports false.
                if (InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_2||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                {
                    ConnectionState = GetConnectionState();
                }
                else
                {
                    if (InOutProtocol.Device.CT == ConnectionType.DevPCU)
                    {
                        ConnectionState = true;
                    }
                    else ConnectionState = false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Прочитать настройки из файла
        /// </summary>
        /// <param name="fname"></param>
        public void ReadSystemSettings_tmp(string fname)
        {
            // Stores the file name in WorkFileName, then queues SysSettigs_tmp, which
            // WorkProc_DoWork maps to ReadSystemSettings_tmp_800. A busy worker shows a warning
            // and returns before WorkFileName is changed.
            if (WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку чтения позже", "", MsgType.Warning);
                return;
            }
            WorkFileName = fname;
            WorkProc.RunWorkerAsync(WorkProc_Type.SysSettigs_tmp);
        }

        /// <summary>
        /// Чтение настроек из файла конфигурации
        /// </summary>
        protected void ReadSystemSettings_tmp_800(object sender, DoWorkEventArgs e)
        {
            // Reads a settings file in the layout CreateParams writes, through a temporary File710
            // protocol. It reads 92 registers, 184 bytes, from register 0 and parses the
            // header-less config from byte 0. The stored CRC is taken from bytes 180 and 181
            // rather than recomputed.
            e.Result = (WorkProc_Type)e.Argument;
            FileWorkProtocolPCU tmpWP = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
            tmpWP.Device.CT = ConnectionType.File710;
            // This changes the application context's shared CT, not InOutProtocol's mode.
            Unversal.Interfaces.Singleton<AppContext>.Instance.CT = tmpWP.Device.CT;

            int device = 0;
            try
            {
                ((FileDevPCU)tmpWP.Device).Filename = WorkFileName;
                ((FileDevPCU)tmpWP.Device).defaultFilename = WorkFileName;
                tmpWP.Open(device);
                try
                {
                    ushort Startregister = 0;
                    ushort NumOfRegToRead = 90;
                    // NumOfRegToRead + 2 gives 92 registers: 180 config bytes, 2 CRC bytes and 2
                    // further bytes.
                    byte[] tmp = tmpWP.ReadBytesMassive_not_reopen(Startregister, (ushort)(NumOfRegToRead + 2));
                    if (tmpWP.HasError) throw new Exception();
                    DevSettingsBuffer.Copy(convertarraytoDevSystemSettingscfg(tmp));
                    byte[] CRC = new byte[2];
                    // For a full 184-byte read, tmp.Length - 4 is 180, the position where
                    // CreateParams stores the CRC.
                    Array.Copy(tmp, tmp.Length - 4, CRC, 0, 2);
                    DevSettingsBuffer.strCRC = "0x" + BitConverter.ToString(CRC, 1, 1).Replace("-", "") + BitConverter.ToString(CRC, 0, 1).Replace("-", "");
                    DevSettingsBuffer.CRC = CRC;
                }
                catch (Exception)
                {
                    throw new Exception();
                }
                finally
                {
                    try
                    {
                        tmpWP.Close(device);
                    }
                    catch
                    {
                    }
                }               
            }
            catch (Exception)
            {
                // If the temporary protocol recorded an error, MSG throws its text. Otherwise the
                // plain exception from the inner catch reaches the worker as e.Error.
                if (tmpWP.HasError) MSG(tmpWP);
                throw;
            }
        }
        /// <summary>
        /// Чтение настроек из файла
        /// </summary>
        protected void ReadSystemSettings_tmp(object sender, DoWorkEventArgs e)
        {
            // Reads 102 registers from the local file, using the same start-register rules as
            // getbun, and then updates ConnectionState. The outer catch swallows every exception,
            // including the one raised after a protocol error, so this handler never reports a
            // failure to the worker.
            e.Result = (WorkProc_Type)e.Argument;

            int device = 0;
            try
            {
                WorkProtocol.Open(device);
                try
                {
                    ushort Startregister = 20;

                    if (InOutProtocol.Device.CT == ConnectionType.DevPCU ||
                        InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                        InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                        InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                        InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                    {
                        if (Offset != 0) Startregister = 0;
                    }

                    if (InOutProtocol.Device.CT == ConnectionType.FilePCU ||
                        InOutProtocol.Device.CT == ConnectionType.File710 ||
                        InOutProtocol.Device.CT == ConnectionType.File710_2 ||
                        InOutProtocol.Device.CT == ConnectionType.File710_23)
                    {
                        if (Offset == 2444)
                            Startregister = 102;
                        else Startregister = 0;
                    }
                    if (InOutProtocol.Device.CT == ConnectionType.File710_24)
                    {
                        if (Offset == 2456)
                            Startregister = 102;
                        else Startregister = 0;
                    }


                    byte[] tmp = WorkProtocol.ReadBytesMassive_not_reopen(Startregister, 102);
                    if (WorkProtocol.HasError) throw new Exception();
                    DevSettingsBuffer.Copy(convertarraytoDevSystemSettingscfg(tmp));
                    byte[] CRC = new byte[2];
                    int startindex = 24;
                    byte[] message = new byte[tmp.Length - startindex];
                    Array.Copy(tmp, startindex, message, 0, tmp.Length - startindex);
                    DevSettingsBuffer.GetCRC(message, ref CRC, 0, message.Length);


                    DevSettingsBuffer.strCRC = "0x" + BitConverter.ToString(CRC, 1, 1).Replace("-", "") + BitConverter.ToString(CRC, 0, 1).Replace("-", "");
                    DevSettingsBuffer.CRC = CRC;




                    if (InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                     InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                    {
                        ConnectionState = GetConnectionState();
                    }
                    else
                    {
                        if (InOutProtocol.Device.CT == ConnectionType.DevPCU)
                        {
                            ConnectionState = true;
                        }
                        else ConnectionState = false;
                    }



                }
                catch (Exception)
                {
                    throw new Exception();
                }
                finally
                {
                    try
                    {
                        WorkProtocol.Close(device);
                    }
                    catch
                    {
                    }
                }



            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Отослать команду на установку заводского номера
        /// </summary>
        /// <param name="sernum"></param>
        public bool CMD22(string sernum)
        {
            // Builds a 12-byte frame: command 22 in the first four bytes, then the serial in code
            // page 1251 with room for eight bytes. A longer serial runs past the array and throws
            // IndexOutOfRangeException. This sends with WriteMassive rather than the NotReopen
            // variant.
            byte[] Writearray = new byte[12];
            byte[] arr = BitConverter.GetBytes(22u);
            for (int i = 0; i < arr.Count(); i++) Writearray[i] = arr[i];
            byte[] sernumarr = Encoding.GetEncoding(1251).GetBytes(sernum);
            for (int i = 0; i < sernumarr.Count(); i++) Writearray[i + arr.Count()] = sernumarr[i];
            return InOutProtocol.WriteMassive(MDevProtocolPCU.CommandRegister, Writearray, true);
        }

        /// <summary>
        /// Отослать команду на установку заводского номера
        /// </summary>
        /// <param name="sernum"></param>
        public bool CMD22n(string sernum)
        {
            // Builds a 16-byte frame with twelve bytes for the serial. Unused tail bytes stay
            // zero, so a serial shorter than twelve bytes ends with the NUL that GetSerialNum cuts
            // at. A serial longer than twelve bytes throws IndexOutOfRangeException.
            byte[] Writearray = new byte[16];
            byte[] arr = BitConverter.GetBytes(22u);
            for (int i = 0; i < arr.Count(); i++) Writearray[i] = arr[i];
            byte[] sernumarr = Encoding.GetEncoding(1251).GetBytes(sernum);
            for (int i = 0; i < sernumarr.Count(); i++) Writearray[i + arr.Count()] = sernumarr[i];
            return InOutProtocol.WriteMassiveNotReopen(MDevProtocolPCU.CommandRegister, Writearray, true);
        }

        /// <summary>
        /// Value handed from SetSerNum to the CMD22 worker job.
        /// </summary>
        protected string newSerNum;

        /// <summary>
        /// Задать заводской номер
        /// </summary>
        /// <param name="Value"></param>
        public override void SetSerNum(string Value)
        {
            // The value is stored before the busy check. A call made while the worker is busy
            // still replaces it, but queues no job.
            newSerNum = Value;
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.CMD22);
        }

        /// <summary>
        /// Задать заводской номер
        /// </summary>
        void SetCMD22n(object sender, DoWorkEventArgs e)
        {
            // Worker handler for CMD22. It sends newSerNum with CMD22n and reports the result on
            // the status bar, plus a warning dialog on failure.
            e.Result = (WorkProc_Type)e.Argument;
            if (CMD22n(newSerNum))
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Новый заводской номер отправлен на прибор"));
            }
            else
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Ошибка отправки данных"));
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка отправки команды на прибор", "Калибровка", MsgType.Warning);
            }
        }

        /// <summary>
        /// Calibration point index and value handed from CalibrateP to the CMD18 worker job.
        /// </summary>
        public int GPoint_num;
        public float GPoint;

        /// <summary>
        /// Калибровка
        /// </summary>
        internal void CalibrateP(int num, float I)
        {
            // Unlike SetSerNum, the values are stored only after the busy check, so a dropped call
            // changes nothing.
            if (WorkProc.IsBusy) return;
            GPoint = I;
            GPoint_num = num;
            WorkProc.RunWorkerAsync(WorkProc_Type.CMD18);
        }

        void SetCMD18n(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            // The cast requires InOutProtocol to be an MDevProtocolPCU. In file or no-connection
            // modes it throws InvalidCastException, which reaches RunWorkerCompleted as e.Error.
            if (((MDevProtocolPCU)InOutProtocol).fCMD(18, GPoint, GPoint_num))
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Команда отправлена на прибор"));
            }
            else
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Ошибка отправки данных"));
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка отправки команды на прибор", "Калибровка", MsgType.Warning);
            }
        }

        /// <summary>
        /// Читать заводской номер
        /// </summary>
        public override string ReadSerNum()
        {
            // Uses the same read and decoding as GetSerialNum: twelve bytes from register 20, cut
            // at the first NUL, and empty on an error or a null reply.
            byte[] tmp = InOutProtocol.ReadBytesMassive_not_reopen(20, 6);
            if (InOutProtocol.HasError) return "";
            if (tmp == null) return "";
            string serial = "";
            try
            {
                serial = Encoding.GetEncoding(1251).GetString(tmp);
                serial = serial.Remove(serial.IndexOf('\0'));
            }
            catch
            {
                return serial;
            }
            return serial;
        }

        /// <summary>
        /// Reads a 12-character serial from an in-memory buffer at the given byte offset, through
        /// WorkProtocol's ReadString. convertarraytoDevSystemSettings uses it at offset 0.
        /// </summary>
        public override string ReadSerNum(ref byte[] tmp, uint offset)
        {
            return ((FileWorkProtocolPCU)WorkProtocol).ReadString(ref tmp, offset, 12);
        }
        /// <summary>
        /// Результат отправки команды очистки архивов
        /// </summary>
        public bool NeedsetCMD2;
        /// <summary>
        /// Очистить архивы
        /// </summary>
        void SetCMD2(object sender, DoWorkEventArgs e)
        {
            // Worker handler for CMD2. Like the other direct commands, it needs an MDevProtocolPCU
            // connection because of the cast below.
            e.Result = (WorkProc_Type)e.Argument;
            // The assignment inside the condition both records the command result in NeedsetCMD2
            // and selects the message. A failed send posts nothing.
            if (NeedsetCMD2 = ((MDevProtocolPCU)InOutProtocol).CMD2())
            {
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Команда очистки архивов отправлена на прибор"));
            }
        }
        /// <summary>
        /// Очистить архивы
        /// </summary>
        public void SetCMD2()
        {
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.CMD2);
        }

        /// <summary>
        /// Записать настройки соединения в устройство
        /// </summary>
        public override void SetConnectParamToDev()
        {
            // Queues SetConnectParamToDev. The matching handler only stores the job type, so the
            // job posts its status message and completes without writing.
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.SetConnectParamToDev);
        }
        /// <summary>
        /// для установки протокола соединения
        /// </summary>
        /// <param name="Connect"></param>
        public override void SetProtocol(ConnectionType Connect, IDev _dev)
        {
            // Replaces InOutProtocol for the chosen connection type. No-connection types get a
            // fresh file protocol over defaultpath. Device and file types build a protocol from
            // _dev and install it only if it exists and reports the expected CT; otherwise the
            // current protocol stays in place. The old protocol is detached from PropertyChanged
            // and disposed before the new one is assigned. Types not listed change nothing.
            switch (Connect)
            {
                case ConnectionType.noConnect:
                    {
                        FileWorkProtocolPCU tmc1 = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
                        // noConnect is installed in noConnect_24 mode, the same mode OnCreate_2
                        // uses.
                        tmc1.Device.CT = ConnectionType.noConnect_24;
                        Unversal.Interfaces.Singleton<AppContext>.Instance.CT = tmc1.Device.CT;
                        ((FileDevPCU)tmc1.Device).Filename = defaultpath;
                        ((FileDevPCU)tmc1.Device).defaultFilename = defaultpath;
                        // The handler is removed from _InOutProtocol before Dispose, and the empty
                        // catch ignores any failure of that step, so disposal always proceeds.
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = tmc1;

                        break;
                    }
                case ConnectionType.noConnect_:
                    {
                        FileWorkProtocolPCU tmc1 = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
                        // noConnect_ keeps its own mode, unlike the other two no-connection cases.
                        tmc1.Device.CT = ConnectionType.noConnect_;
                        Unversal.Interfaces.Singleton<AppContext>.Instance.CT = tmc1.Device.CT;
                        ((FileDevPCU)tmc1.Device).Filename = defaultpath;
                        ((FileDevPCU)tmc1.Device).defaultFilename = defaultpath;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = tmc1;

                        break;
                    }
                case ConnectionType.noConnect_24:
                    {
                        FileWorkProtocolPCU tmc1 = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
                        tmc1.Device.CT = ConnectionType.noConnect_24;
                        Unversal.Interfaces.Singleton<AppContext>.Instance.CT = tmc1.Device.CT;
                        ((FileDevPCU)tmc1.Device).Filename = defaultpath;
                        ((FileDevPCU)tmc1.Device).defaultFilename = defaultpath;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = tmc1;

                        break;
                    }
                case ConnectionType.Dev710:
                    {
                        // SetDevProtocol returns null when construction fails or when the protocol
                        // reports an error, and in the second case it has already shown an error
                        // dialog. The checks below also reject a protocol with no device or with a
                        // different connection type.
                        IProtocol temp = SetDevProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device == null) return;
                        if (temp.Device.CT != ConnectionType.Dev710) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.Dev710_2:
                    {
                        IProtocol temp = SetDevProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device == null) return;
                        if (temp.Device.CT != ConnectionType.Dev710_2) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.Dev710_23:
                    {
                        IProtocol temp = SetDevProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device == null) return;
                        if (temp.Device.CT != ConnectionType.Dev710_23) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.Dev710_24:
                    {
                        IProtocol temp = SetDevProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device == null) return;
                        if (temp.Device.CT != ConnectionType.Dev710_24) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.DevPCU:
                    {
                        IProtocol temp = SetDevProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device == null) return;
                        if (temp.Device.CT != ConnectionType.DevPCU) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.FilePCU:
                    {
                        // SetFileProtocol follows the same pattern as SetDevProtocol for a
                        // FileWorkProtocolPCU.
                        IProtocol temp = SetFileProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device.CT != ConnectionType.FilePCU) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.File710:
                    {
                        IProtocol temp = SetFileProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device.CT != ConnectionType.File710) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.File710_2:
                    {
                        IProtocol temp = SetFileProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device.CT != ConnectionType.File710_2) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.File710_23:
                    {
                        IProtocol temp = SetFileProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device.CT != ConnectionType.File710_23) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
                case ConnectionType.File710_24:
                    {
                        IProtocol temp = SetFileProtocol(_dev);
                        if (temp == null) return;
                        if (temp.Device.CT != ConnectionType.File710_24) return;
                        if (InOutProtocol != null)
                        {
                            try
                            { _InOutProtocol.PropertyChanged -= _Protocol_PropertyChanged; }
                            catch { }
                            InOutProtocol.Dispose();
                        }
                        InOutProtocol = temp;

                        break;
                    }
            }

        }

        /// <summary>
        /// Wraps construction of MDevProtocolPCU. A constructor exception returns null without a
        /// message. A protocol that reports HasError is passed to MSG, which always throws; its
        /// text is shown in an error dialog before null is returned.
        /// </summary>
        IProtocol SetDevProtocol(IDev _DEV)
        {
            try
            {
                MDevProtocolPCU temp = new MDevProtocolPCU(_DEV);
                if (temp.HasError)
                {
                    try
                    {
                        MSG(temp);
                    }
                    catch (Exception ex)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG(ex.Message, "Ошибка", MsgType.Error);
                        return null;
                    }
                }
                else
                    return temp;
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same pattern as SetDevProtocol for a FileWorkProtocolPCU built on _DEV.
        /// </summary>
        IProtocol SetFileProtocol(IDev _DEV)
        {
            try
            {
                FileWorkProtocolPCU temp = new FileWorkProtocolPCU(_DEV);

                if (temp.HasError)
                {
                    try
                    {
                        MSG(temp);
                    }
                    catch (Exception ex)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG(ex.Message, "Ошибка", MsgType.Error);
                        return null;

                    }
                }
                else
                    return temp;
            }
            catch
            {
                return null;
            }
            return null;
        }


        /// <summary>
        /// Чтение идентификационных данных
        /// </summary>
        public override bool getCRC(ref byte[] value)
        {
            // Reads two registers, four bytes, at 2000 and copies the first two bytes into value,
            // which must hold at least two elements. The error check runs after the copy, so on a
            // protocol error value is filled from the reply before MSG throws. Any exception shows
            // an error dialog and returns false.
            try
            {
                byte[] tmp = InOutProtocol.ReadBytesMassive_not_reopen(2000, 2);
                value[0] = tmp[0];
                value[1] = tmp[1];
                if (InOutProtocol.HasError) MSG(InOutProtocol);
                return true;
            }
            catch (Exception e)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Чтение CRC завершено ошибкой.\n" + e.Message, "", MsgType.Error);
                return false;
            }
        }


        /// <summary>
        /// Установить стандартные настройки
        /// </summary>
        public void SetStandartSettings21()
        {
            if (WorkProc.IsBusy) return;
            WorkProc.RunWorkerAsync(WorkProc_Type.CMD21);
        }
        /// <summary>
        /// Установить стандартные настройки
        /// </summary>
        public void SetCMD21(object sender, DoWorkEventArgs e)
        {
            // Worker handler for CMD21. It reuses NeedsetCMD2: the flag is cleared first and set
            // only when the command succeeds, so it reflects whichever of CMD2 or CMD21 ran last.
            e.Result = (WorkProc_Type)e.Argument;
            NeedsetCMD2 = false;
            if (((MDevProtocolPCU)InOutProtocol).CMD21())
            {
                NeedsetCMD2 = true;
            }
        }

        /// <summary>
        /// Writes a default settings image at OFFset: the serial "1" in a twelve-byte field,
        /// identity bytes 1, 1, 2, 0, and then AllSettingsPCUL.toArrayDefault starting 16 bytes in.
        /// fCopy_To calls it with OFFset 0.
        /// </summary>
        private void CreateDefaultArray(ref byte[] Value, uint OFFset)
        {
            //заводской номер
            int arrayindex = (int)OFFset;

            // With OFFset 0, copying a zero array of the same length clears every byte, including
            // the 0xFF fill that fCopy_To set, before the defaults are written.
            new byte[Value.Length].CopyTo(Value, arrayindex);
            Encoding.GetEncoding(1251).GetBytes("1").CopyTo(Value, arrayindex);
            arrayindex += 12;

            //блок идентификации
            Value[arrayindex] = 0x1;
            arrayindex++;
            Value[arrayindex] = 0x1;
            arrayindex++;
            Value[arrayindex] = 0x2;
            arrayindex++;
            Value[arrayindex] = 0x0;
            arrayindex++;
            //настройки каналов
            AllSettingsPCUL.toArrayDefault(ref Value, arrayindex);

        }

        /// <summary>
        /// Copies a source opened through InOutProtocol into a freshly recreated local file: a
        /// header sheet, one settings sheet, and, for a unit with an Offset, the hour, NS and event
        /// archives through Fcopyarh. A standalone unit copies 96 registers of settings and returns
        /// early without archives. On any failure the catch closes both protocols and rethrows to
        /// the worker.
        /// </summary>
        private void fCopy_To(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Копирование данных..."));
            // Min and Max set the progress range to 0 to 64 for this job.
            ushort arrayLength = 64;

            ushort lastPosition = 0;

            try
            {

                Min = 0;
                Max = arrayLength;
                ((FileWorkProtocolPCU)WorkProtocol).ReCreateDefFile(Offset, offsetType);
                // ReCreateDefFile prepares the local file for this Offset and offsetType before
                // the source is opened. Device 1 of the local file receives the header and
                // settings sheets and is closed before the archive stage, because Fcopyarh opens
                // its own device.
                InOutProtocol.Open();
                //в новый файл
                ((FileWorkProtocolPCU)WorkProtocol).Open(1);
                try
                {
                    ((FileWorkProtocolPCU)WorkProtocol).AddSheet(InOutProtocol.Creatheader());
                }
                catch (Exception)
                {
                    // An empty header from the source is reported with a fixed message instead of
                    // the converter's exception.
                    throw new Exception("Заголовок не может быть пустым.");
                }

                byte[] arres_ = new byte[4096];
                byte[] arres2;
                int index = 0;


                // The settings sheet starts as 0xFF in every byte, so any byte the reads do not
                // fill stays 0xFF.
                for (int i = 0; i < arres_.Length; i++)
                {
                   arres_[i] = 0xFF;
                 }
                arres2 = new byte[4096];
                if (Offset == 0)
                {
                    index += readpartofsetting_notcopy(ref arres_, index, 0, 96);


                    ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres_);

                    ((FileWorkProtocolPCU)WorkProtocol).Close(1);
                    InOutProtocol.Close(0);
                    return;
                }
                else
                {
                    // Moves Offset to the source's connection family before use: a File710_24
                    // source turns 2258 and 2444 into 2270 and 2456, and any other source does the
                    // reverse. The change persists in the field, so SetSettingsToDev and
                    // ConnectionFlagRegister later see the adjusted value. index is 8192 for the
                    // first unit and 8392 for the second.
                    if (InOutProtocol.Device.CT == ConnectionType.File710_24)
                    {
                        if (Offset == 2258) Offset = 2270;
                        if (Offset == 2444) Offset = 2456;
                        if (Offset == 2270)
                        {
                            index = 8192;
                        }
                        if (Offset == 2456)
                        {
                            index = 8392;
                        }
                    }
                    else
                    {
                        if (Offset == 2270) Offset = 2258;
                        if (Offset == 2456) Offset = 2444;
                        if (Offset == 2258)
                        {
                            index = 8192;
                        }
                        if (Offset == 2444)
                        {
                            index = 8392;
                        }
                    }

                    // Two 2048-register reads, from 4096 and from 6144, fill two candidate sheets.
                    // When BConverter.HasFF is true for the first sheet and false for the second,
                    // the second is written. When it is true for both, a default image is written
                    // instead. If the second read throws, the first sheet is written.
                    index += readpartofsetting_notcopy(ref arres_, index, 4096, 2048);
                    try
                    {
                        index += readpartofsetting_notcopy(ref arres2, index, 6144, 2048);
                        if (BConverter.HasFF(arres_))
                        {
                            if (!BConverter.HasFF(arres2))
                            {
                                ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres2);
                            }
                            else
                            {
                                CreateDefaultArray(ref arres_, 0);
                                ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres_);
                            }
                        }
                        else
                        {
                            ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres_);
                        }
                    }
                    catch
                    {
                        ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres_);
                    }
                }

                ((FileWorkProtocolPCU)WorkProtocol).Close(1);

                // Each archive stage starts at a fixed file position: hour at 2464 (3072 for the
                // second unit) over 384 sheets, NS at 2848 (3456) and events at 2960 (3568) over
                // 112 sheets each. Each constant equals what Fcopyarh returns for a full previous
                // stage, for example 2464 + 383 + 1 = 2848.
                ushort archLen = 0;
                WorkProc_Type CurrentWorkProcType = WorkProc_Type.HourCopy_To;
                string work_msg = "Копирование данных часовых архивов...";

                try
                {
                    archLen = 383;
                    lastPosition = 2464;
                    if (Offset == 2444 || Offset == 2456)
                    {
                        lastPosition = 3072;
                    }
                    Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(work_msg));
                    lastPosition = Fcopyarh(archLen, lastPosition, CurrentWorkProcType);
                }
                catch (Exception r)
                {
                    // Rethrowing with only the message passes the stage's text to the worker. The
                    // outer catch still closes both protocols.
                    throw new Exception(r.Message);
                }
                try
                {
                    CurrentWorkProcType = WorkProc_Type.NSCopy_To;
                    archLen = 111;
                    lastPosition = 2848;
                    if (Offset == 2444 || Offset == 2456)
                    {
                        lastPosition = 3456;
                    }
                    work_msg = "Копирование данных архивов НС...";

                    Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(work_msg));
                    lastPosition = Fcopyarh(archLen, lastPosition, CurrentWorkProcType);
                }
                catch (Exception r)
                {
                    throw new Exception(r.Message);
                }
                try
                {

                    CurrentWorkProcType = WorkProc_Type.JASCopy_To;
                    archLen = 111;
                    lastPosition = 2960;
                    if (Offset == 2444 || Offset == 2456)
                    {
                        lastPosition = 3568;
                    }
                    work_msg = "Копирование данных журнала событий...";

                    Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(work_msg));
                    lastPosition = Fcopyarh(archLen, lastPosition, CurrentWorkProcType);
                }
                catch (Exception r)
                {
                    throw new Exception(r.Message);
                }


                InOutProtocol.Close();
            }
            catch (Exception)
            {
                // Each protocol is closed in its own try, so a failure to close one neither stops
                // closing the other nor hides the exception being rethrown.
                try
                {
                    InOutProtocol.Close();
                }
                catch { }
                try
                {
                    ((FileWorkProtocolPCU)WorkProtocol).Close(1);
                }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Копирование архива постранично в файл
        /// </summary>
        private ushort Fcopyarh(ushort Len, ushort offset, WorkProc_Type ArhType)
        {
            // Copies Len+1 source sheets starting at position offset into the archive file for
            // ArhType, in blocks of 16: Len 383 gives 24 blocks and Len 111 gives 7. The file and
            // the device number are derived from (int)ArhType by subtracting 13 and 3.
            int device = 1;
            try
            {
                ((FileWorkProtocolPCU)WorkProtocol).ReCreateDefOneFile((int)ArhType - 13, Offset, offsetType);
            }
            catch (Exception r)
            {
                throw new Exception(r.Message);
            }
            try
            {
                device = (int)ArhType - 3;
                ((FileWorkProtocolPCU)WorkProtocol).Open(device);
                ushort position = offset;
                int ffcount = 0;
                int blockcount = 0;
                // ffcount is not reset between blocks, so a second 0xFF sheet anywhere since the
                // last fill ends the current block. That sheet is not copied; SetFFSheet writes a
                // blank run from it to the block's end instead. After two such fills, the next
                // block start writes blank sheets up to Len+1 and stops.
                for (ushort block = 0; block < (Len + 1) / 16; block++)
                {
                    if (blockcount >= 2)
                    {
                        ((FileWorkProtocolPCU)WorkProtocol).AddSheet(((FileWorkProtocolPCU)WorkProtocol).SetFFSheet(block * 16, Len + 1));
                        Current = Len + offset;
                        position = Len;
                        ffcount = 0;
                        blockcount++;
                        break;
                    }
                    for (ushort sheet = 0; sheet < 16; sheet++)
                    {
                        // Cancellation is checked for every sheet. The thrown exception closes
                        // this device in finally and reaches fCopy_To, which closes the other
                        // protocols.
                        if (WorkProc.CancellationPending) throw new Exception("Чтение прервано");
                        // GetSheetNOC reads the sheet at absolute position offset + block*16 +
                        // sheet. Current follows that position for the progress bar.
                        byte[] buf = InOutProtocol.GetSheetNOC((ushort)(block * 16 + sheet + offset));
                        Current = (ushort)(block * 16 + sheet + offset);
                        position = (ushort)(block * 16 + sheet);
                        if (BConverter.HasFF(buf))
                        {
                            ffcount++;
                            if (ffcount >= 2)
                            {
                                ((FileWorkProtocolPCU)WorkProtocol).AddSheet(((FileWorkProtocolPCU)WorkProtocol).SetFFSheet(block * 16 + sheet, (block + 1) * 16));
                                Current = (block + 1) * 16 + offset;
                                position = (ushort)((block + 1) * 16);
                                ffcount = 0;
                                blockcount++;
                                break;
                            }
                        }
                        ((FileWorkProtocolPCU)WorkProtocol).AddSheet(buf);
                    }
                }
                // Trace for a full hour copy: the last position is 23*16+15 = 383, so the return
                // is 383 + 2464 + 1 = 2848. The early-stop branch sets position to Len, which
                // gives the same value.
                return (ushort)(position + offset + 1);
            }
            catch (Exception r)
            {
                throw new Exception(r.Message);
            }
            finally
            {
                ((FileWorkProtocolPCU)WorkProtocol).Close(device);
            }
        }

        /// <summary>
        /// Copies this unit's settings from the live device into a freshly recreated local file. It
        /// writes a header sheet, then one 4096-byte sheet holding two 60-register reads from
        /// Offset, two registers from Offset+120, and for a standalone unit two registers from
        /// 2000. The archive buffers are marked for rebuilding first. Any failure closes both
        /// protocols before rethrowing.
        /// </summary>
        private void dCopy_To(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Копирование данных..."));

            needRecreateHourbuffer = true;
            needRecreateNSbuffer = true;
            needRecreateAdmEventsbuffer = true;

            try
            {
                Min = 0;
                Max = 120;


                // Dev710_24 devices use the shifted bases 2270 and 2456, and every other device
                // mode uses 2258 and 2444. ReCreateDefFile and all register reads below use the
                // adjusted value, which stays in the field.
                if (InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                {
                    if (Offset == 2258)
                    {
                        Offset = 2270;
                    }
                    if (Offset == 2444)
                    {
                        Offset = 2456;
                    }
                }
                else
                {
                    if (Offset == 2270)
                    {
                        Offset = 2258;
                    }
                    if (Offset == 2456)
                    {
                        Offset = 2444;
                    }
                }
                ((FileWorkProtocolPCU)WorkProtocol).ReCreateDefFile(Offset, offsetType);
                InOutProtocol.Open();
                //в новый файл
                ((FileWorkProtocolPCU)WorkProtocol).Open(1);

                if (WorkProc.CancellationPending) throw new Exception("Чтение прервано");

                try
                {
                    // A standalone unit takes its header from the device. A unit with an Offset
                    // gets a header built by the file protocol.
                    if (Offset == 0)
                    {
                        ((FileWorkProtocolPCU)WorkProtocol).AddSheet(InOutProtocol.Creatheader());
                    }
                    else
                    {
                        ((FileWorkProtocolPCU)WorkProtocol).AddSheet(((FileWorkProtocolPCU)WorkProtocol).CreatheaderVirtual());
                    }
                }
                catch
                {
                    throw new Exception("Заголовок не может быть пустым.");
                }

                byte[] arres_ = new byte[4096];

                for (int i = 0; i < arres_.Length; i++)
                {
                    arres_[i] = 0xFF;
                }
                int position = 0;
                ushort register = 0;
                // Trace with Offset 2258: the loop reads registers 2258 to 2317, then 2318 to
                // 2377, after which register becomes 120 and the loop ends. position takes each
                // value that readpartofsetting returns.
                do
                {
                    position = readpartofsetting(ref arres_, position, (ushort)(register + Offset), 60);
                    register += 60;
                    Current = position;
                } while (register < 120);

                // Then two registers at Offset+120, which is 2378 for Offset 2258.
                position = readpartofsetting(ref arres_, position, (ushort)(120 + Offset), 2);
                if (Offset == 0)
                {
                    // Only a standalone unit also copies the two registers at 2000, the same
                    // registers GetID_Info and getCRC read checksums from.
                    readpartofsetting(ref arres_, position, 2000, 2);
                }
                // A cancel at this point goes through the catch, which closes both protocols, and
                // the settings sheet is not written.
                if (WorkProc.CancellationPending) throw new Exception("Чтение прервано");
                ((FileWorkProtocolPCU)WorkProtocol).AddSheet(arres_);
                InOutProtocol.Close();

                ((FileWorkProtocolPCU)WorkProtocol).Close(1);
            }
            catch (Exception)
            {
                try
                {
                    InOutProtocol.Close();
                }
                catch { }
                try
                {
                    ((FileWorkProtocolPCU)WorkProtocol).Close(1);
                }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Reads registrs registers from start into value at byte offset and returns the next free
        /// offset, two bytes per register: offset 0 with 60 registers returns 120. A protocol error
        /// throws through MSG before the copy. A value array too short for the reply makes CopyTo
        /// throw.
        /// </summary>
        protected virtual int readpartofsetting_PCU(ref byte[] value, int offset, ushort start, ushort registrs)
        {
            byte[] tmparr = InOutProtocol.ReadBytesMassive_not_reopen(start, registrs);
            if (InOutProtocol.HasError) MSG(InOutProtocol);
            tmparr.CopyTo(value, offset);
            offset += (registrs * 2);
            return offset;
        }

        /// <summary>
        /// Reads 28 registers, 56 bytes, from register 0 and converts them into FSettings by
        /// reference. Every exception from the read or the conversion is swallowed, so the caller
        /// gets no signal of failure.
        /// </summary>
        public void readFactory()
        {
            byte[] arr = new byte[28 * 2];
            try
            {
                try
                {
                    arr = InOutProtocol.ReadBytesMassive_not_reopen(0x0000, 28);
                    if (InOutProtocol.HasError) MSG(InOutProtocol);

                }
                catch (Exception r)
                {
                    throw new Exception(r.Message);
                }
                ((FileWorkProtocolPCU)WorkProtocol).ConvertarrattoFactory(arr, ref FSettings);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Чтение последней записи Журнала событий
        /// </summary>
        public AdmEventsRecord ReadLastJASArchive()
        {
            // Across the archive readers, GetArhive mode 2 is used for the last record, 3 for the
            // first, 1 for the first from a date, and 4 for the next. The event journal uses head
            // 3, or 6 for the second unit. A null reply returns null, and callers then check
            // HasError and ERRNO -4.
            byte head = 0x03;
            if (Offset == 2444 || Offset == 2456)
                head += 3;

            byte[] tmp = InOutProtocol.GetArhive(null, 2, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(tmp);
            }
             return null;
        }


        /// <summary>
        /// Чтение первой записи журнала admevents
        /// </summary>
        public AdmEventsRecord ReadFirstJASArchive()
        {

            // Mode 3 requests the first record, with the same head rule.
            byte head = 0x03;
            if (Offset == 2444 || Offset == 2456)
                head += 3;

            byte[] tmp = InOutProtocol.GetArhive(null, 3, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(tmp);
            }
             return null;
        }


        /// <summary>
        /// Чтение первой записи журнала admevents начиная с даты
        /// </summary>
        public AdmEventsRecord ReadFirstJASArchiveD(DateTime DT)
        {
            // Mode 1 requests the first record starting from DT, with the same head rule.
            byte head = 0x03;
            if (Offset == 2444 || Offset == 2456)
                head += 3;

            byte[] tmp = InOutProtocol.GetArhive(DT, 1, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(tmp);
            }
            else return null;

        }

        /// <summary>
        /// Чтение последующей записи журнала admevents
        /// </summary>
        public AdmEventsRecord ReadNextJASArchive()
        {

            // Mode 4 requests the next record. DevReadJAS and DevReadWithBorderJAS call it only
            // after a first-record request on the same open connection.
            byte head = 0x03;
            if (Offset == 2444 || Offset == 2456)
                head += 3;

            byte[] tmp = InOutProtocol.GetArhive(null, 4, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(tmp);
            }
            return null;
        }

        /// <summary>
        /// Считать журнал событий с фиксированной датой устройства
        /// </summary>
        public void DevReadJAS(object sender, DoWorkEventArgs e)
        {
            // Reads the whole event journal from the device in order. It requests the last record
            // for the progress maximum, then the first record, then next records until the device
            // reports ERRNO -4 or the job is cancelled. Failures set work_haserro instead of
            // propagating. The finally closes InOutProtocol on every path, including the early
            // returns.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            WorkProc.WorkerSupportsCancellation = true;
            // An existing buffer is cleared in place rather than replaced, so other holders of the
            // list see the new contents.
            if (AdmEventsArhivBuffer == null)
            { AdmEventsArhivBuffer = new List<AdmEventsRecord>(); }
            else { AdmEventsArhivBuffer.Clear(); }
            try
            {
                InOutProtocol.Open();
                try
                {
                    AdmEventsRecord last = ReadLastJASArchive();
                    // A null record with ERRNO -4 means the journal is empty: an info dialog and a
                    // status message are shown, then the method returns. Any other error throws
                    // into the catch below.
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение журнала завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + AdmEventsArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    // Max is the newest record's date as an OLE Automation date, so progress runs
                    // over time rather than record count.
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    // The message "0xFF Исключение" is treated as an empty journal, like ERRNO -4.
                    // Any other non-empty message is rethrown to the outer catch, and an exception
                    // with an empty message lets reading continue.
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение журнала завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + AdmEventsArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                // readFirst switches from the first-record request to next-record requests once
                // the first record is stored.
                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        AdmEventsRecord first = ReadFirstJASArchive();
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            // The head passed in the progress event is 1 for the first unit and 2
                            // for the second.
                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                                head++;
                            iCount = AdmEventsArhivBuffer.Count;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            // On a cancel, the record just read is still kept before the loop
                            // stops.
                            if (WorkProc.CancellationPending)
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(first));
                                run = false;
                            }
                            else
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(first));
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Архив пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        AdmEventsRecord next = ReadNextJASArchive();
                        if (next != null)
                        {
                            // If the date cannot be converted, Current keeps its previous value,
                            // so the progress bar does not jump.
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (WorkProc.CancellationPending)
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(next));

                                iCount = AdmEventsArhivBuffer.Count;
                                run = false;
                            }
                            else
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(next));
                                iCount = AdmEventsArhivBuffer.Count;

                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            // ERRNO -4 on a next request marks the end of the journal.
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    // A cancel between requests also ends the loop, and the records read so far
                    // stay in the buffer.
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }


        /// <summary>
        /// Reads the event journal from the local file (device 105) as fixed 32-byte records in a
        /// ring of (942079 - 913408) / 32 = 895 slots, the remainder of 31 bytes being dropped.
        /// Records for which BConverter.HasFF is true count as empty slots. Exceptions set
        /// work_haserro, and the records gathered so far are returned.
        /// </summary>
        public List<AdmEventsRecord> CreateJASBuffer()
        {
            work_haserro = false;
            int startmicrosd = 913408;
            int endmicrosd = 942079;
            int lenght = 32; //длина записи
            int device = 105;
            List<AdmEventsRecord> res = new List<AdmEventsRecord>();
            List<AdmEventsRecord> resrev = new List<AdmEventsRecord>();
            // Opening device 105 and setting the cursor to 0 makes GetNextByteMassive walk the
            // slots from the start.
            WorkProtocol.Open(device);
            int indexx = 0;// по x  
            int elementscount = (endmicrosd - startmicrosd) / lenght;
            ((FileWorkProtocolPCU)WorkProtocol).setcursor(indexx);
            int offset = 0;
            Current = 0;
            bool run = true;
            try
            {
                // First pass: records from slot 0 up to the first empty slot, or until the counter
                // passes the slot count, go into res, which is placed last in the result.
                while (run)
                {
                    byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                    bool hasFF = BConverter.HasFF(buf);
                    if (offset > elementscount)
                    {
                        //сносим остаток
                        run = false;
                    }

                    if (offset < elementscount && hasFF)
                    {
                        //выходим все прочитали
                        run = false;
                    }

                    if (!hasFF)
                    {
                        // считаем количество успешно прочитанных записей
                        Current++;
                        AdmEventsRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(buf);

                        res.Add(new AdmEventsRecord(temp_rec));
                    }
                    offset++;
                }

                //надо проверить надо ли отсекать часть начала блока если файл проходил цикл
                run = true;
                // Second pass: skips empty slots until a record appears; that record is the first
                // one added to resrev.
                if (offset < elementscount)
                {
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            run = false;
                        }

                        if (offset < elementscount && !hasFF)
                        {
                            // найдено начало старых записей
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            AdmEventsRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(buf);
                            resrev.Add(new AdmEventsRecord(temp_rec));
                        }
                        offset++;
                    }
                }
                // Third pass: collects the following records into resrev until the next empty slot
                // or the end of the slot range.
                if (offset < elementscount)
                {
                    run = true;
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            //сносим остаток
                            run = false;
                        }

                        if (offset < elementscount && hasFF)
                        {
                            //выходим все прочитали
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            AdmEventsRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoAdmEvents(buf);
                            resrev.Add(new AdmEventsRecord(temp_rec));
                        }
                        offset++;
                    }
                }
            }
            catch
            {
                work_haserro = true;
            }

            //вначале идут старые записи потом новые записи
            // процедура переворачивания очереди

            if (resrev.Count != 0)
            {
                // Ordering example: slots 0 to 9 filled, 10 to 99 empty and 100 to 894 filled give
                // resrev = slots 100 to 894 and res = slots 0 to 9, returned as 100 to 894
                // followed by 0 to 9. An empty resrev leaves res in read order.
                resrev.AddRange(res);
                res = resrev;
            }

            // Close is reached after the catch as well, so the file device is closed whether or
            // not the scan failed.
            WorkProtocol.Close(device);
            return res;
        }



        /// <summary>
        ///  Считать журнал событий с фиксированной датой файла реестра журнала событий 
        /// </summary>
        public void FileReadJAS(object sender, DoWorkEventArgs e)
        {
            // The region bounds, 913408 to 942079 for the second unit and 757760 to 786431
            // otherwise, go only to FindCount, whose result sets the progress maximum. The buffer
            // is then replaced by CreateJASBuffer's list.
            e.Result = (WorkProc_Type)e.Argument;

            work_haserro = false;
            int startmicrosd = 757760;
            int endmicrosd = 786431;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 913408;
                endmicrosd = 942079;
            }

            int lenght = 32; //длина записи
            int device = 105;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;

            if (AdmEventsArhivBuffer != null)
            {
                // Clear empties the old list object in place before a new list replaces it, so any
                // holder of the old reference sees an empty list.
                AdmEventsArhivBuffer.Clear();
            }
            AdmEventsArhivBuffer = CreateJASBuffer();
        }


        /// <summary>
        ///  Считать журнал событий с фиксированной датой файла реестра
        /// </summary>
        public void FileReadWithBorderJAS(object sender, DoWorkEventArgs e)
        {
            // Same as FileReadJAS, but keeps only records whose DateAndTime lies between StartJAS
            // and StopJAS, with both bounds inclusive.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            int startmicrosd = 757760;
            int endmicrosd = 786431;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 913408;
                endmicrosd = 942079;
            }

            int lenght = 32; //длина записи
            int device = 105;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;

            AdmEventsArhivBuffer?.Clear();

            AdmEventsArhivBuffer = CreateJASBuffer().Where(it => it.DateAndTime >= StartJAS && it.DateAndTime <= StopJAS).ToList();
        }

        /// <summary>
        /// Чтение фиксированной даты устройства
        /// </summary>
        public void ReadJASFileRange(object sender, DoWorkEventArgs e)
        {
            // Builds the journal from the local file and sets StartJAS and StopJAS to its earliest
            // and latest dates. An empty result sets work_haserro and leaves both bounds
            // unchanged.
            e.Result = (WorkProc_Type)e.Argument;

            //работа со списком
            AdmEventsArhivBuffer = CreateJASBuffer();
            if (AdmEventsArhivBuffer.Count == 0) work_haserro = true;

            try
            {
                // Sorting by date makes FirstOrDefault and LastOrDefault return the earliest and
                // latest records regardless of slot order.
                var res = AdmEventsArhivBuffer.OrderBy(it => it.DateAndTime);
                AdmEventsRecord last = res.LastOrDefault();
                if (last != null)
                {
                    StopJAS = last.DateAndTime;
                }
                AdmEventsRecord first = res.FirstOrDefault();
                if (first != null)
                {
                    StartJAS = first.DateAndTime;
                }
            }
            catch { }
        }

        /// <summary>
        /// Чтение фиксированной даты устройства
        /// </summary>
        public override void GetJASArchivRange()
        {
            // If a job is running, this requests cancellation and pumps messages until the worker
            // stops, then returns without starting the range read, so the caller must call again.
            // Device modes query the device; the other modes scan the local file.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.Dev710new ||
                  InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                  InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                  InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                  InOutProtocol.Device.CT == ConnectionType.Dev710_24 ||
                  InOutProtocol.Device.CT == ConnectionType.DevPCU)
            {
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadJASDevRange);
            }
            else
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadJASFileRange);
        }

        /// <summary>
        /// Чтение журнала событий
        /// </summary>
        public override void GetJASArchiv()
        {
            // Uses the same busy handling as GetJASArchivRange. The connection mode chooses the
            // device or file job, and IsRangeUseJAS chooses the bordered variant that filters by
            // StartJAS and StopJAS.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.Dev710new ||
                InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_24 ||
                InOutProtocol.Device.CT == ConnectionType.DevPCU)
            {

                if (IsRangeUseJAS)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadWithBorderJAS);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadJAS);
                // выполняем для фиксированной даты устройства
            }
            else
            {
                if (IsRangeUseJAS)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadWithBorderJAS);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadJAS);
            }
        }


        /// <summary>
        /// Считать журнал событий с фиксированной датой устройства в заданном диапазоне
        /// </summary>
        public void DevReadWithBorderJAS(object sender, DoWorkEventArgs e)
        {
            // Same loop as DevReadJAS, but the first request asks for the first record from
            // StartJAS, and a record is kept only when its date lies within StartJAS and StopJAS
            // inclusive. The loop still runs until ERRNO -4 or a cancel, so records after StopJAS
            // are read and dropped.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;

            WorkProc.WorkerSupportsCancellation = true;
            if (AdmEventsArhivBuffer == null)
            {
                AdmEventsArhivBuffer = new List<AdmEventsRecord>();
            }
            else
            {
                AdmEventsArhivBuffer.Clear();
            }

            try
            {

                InOutProtocol.Open();
                try
                {
                    AdmEventsRecord last = ReadLastJASArchive();
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение журнала завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение журнала завершено считано " + AdmEventsArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение журнала завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение журнала завершено считано " + AdmEventsArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        AdmEventsRecord first = ReadFirstJASArchiveD(StartJAS);
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            iCount = AdmEventsArhivBuffer.Count;

                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                                head++;

                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            // Here a cancel does not add the record unconditionally; the record is
                            // kept only when it is in range.
                            if (first.DateAndTime >= StartJAS && first.DateAndTime <= StopJAS)
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(first));
                                iCount = AdmEventsArhivBuffer.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                            else
                            {
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Журнал пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        AdmEventsRecord next = ReadNextJASArchive();
                        if (next != null)
                        {
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (next.DateAndTime >= StartJAS && next.DateAndTime <= StopJAS)
                            {
                                AdmEventsArhivBuffer.Add(new AdmEventsRecord(next));
                                iCount = AdmEventsArhivBuffer.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }

        /// <summary>
        /// Чтение фиксированной даты устройства
        /// </summary>
        public void ReadJASDevRange(object sender, DoWorkEventArgs e)
        {
            // Sets StopJAS from the device's last event record and StartJAS from its first, with
            // both requests made on one open connection. An empty journal shows an info dialog and
            // sets work_haserro. Any other failure, including a null first record, also sets
            // work_haserro.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            try
            {
                InOutProtocol.Open();
                AdmEventsRecord last = ReadLastJASArchive();
                if (last == null && InOutProtocol.HasError)
                {
                    if (InOutProtocol.ERRNO == -4)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG("Чтение журнала завершено \nЗаписей нет.", "", MsgType.Info);
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + AdmEventsArhivBuffer.Count().ToString() + " записей...."));
                        work_haserro = true;
                        return;
                    }
                    else
                        throw new Exception();
                }
                StopJAS = last.DateAndTime;
                AdmEventsRecord first = ReadFirstJASArchive();
                StartJAS = first.DateAndTime;



            }
            catch
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }

        /// <summary>
        /// Чтение фиксированной даты устройства нс
        /// </summary>
        public override void GetNSArchivRange()
        {
            // Same busy handling and mode split as GetJASArchivRange, applied to the NS archive.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.Dev710new ||
                InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_24 ||
                InOutProtocol.Device.CT == ConnectionType.DevPCU)
            {
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadNSDevRange);
            }
            else
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadNSFileRange);
        }

        /// <summary>
        /// Чтение архива Нештатных ситуаций
        /// </summary>
        public override void GetNSArchiv()
        {
            // Same busy handling as above. Device modes run DevReadNS or DevReadWithBorderNS, the
            // other modes run the file readers, and IsRangeUseNS chooses the bordered variant.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_24 ||
                InOutProtocol.Device.CT == ConnectionType.DevPCU)
            {
                if (IsRangeUseNS)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadWithBorderNS);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadNS);
                // выполняем для фиксированной даты устройства
            }
            else
            {
                if (IsRangeUseNS)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadWithBorderNS);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadNS);
            }
        }
        /// <summary>
        /// Чтение последней записи НС
        /// </summary>
        public NSRecord ReadLastNSArchive()
        {
            // The NS archive uses head 5, or 8 for the second unit. The GetArhive modes match the
            // journal readers: 2 for last, 3 for first, 1 for first from a date, 4 for next.
            byte head = 0x05;
            if (Offset == 2444 || Offset == 2456)
            {
                head += 3;
            }
            byte[] tmp = InOutProtocol.GetArhive(null, 2, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNSb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Чтение первой записи архива НС
        /// </summary>
        public NSRecord ReadFirstNSArchive()
        {

            byte head = 0x05;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(null, 3, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNSb(tmp);
            }
            return null;
        }


        /// <summary>
        /// Чтение первой записи архива НС начиная с даты
        /// </summary>
        public NSRecord ReadFirstNSArchiveD(DateTime DT)
        {

            byte head = 0x05;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(DT, 1, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNSb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Чтение последующей записи архива НС
        /// </summary>
        public NSRecord ReadNextNSArchive()
        {

            byte head = 0x05;
            if (Offset == 2444 || Offset == 2456)
            {
                head += 3;
            }
            byte[] tmp = InOutProtocol.GetArhive(null, 4, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNSb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Считать архив нс с фиксированной датой устройства
        /// </summary>
        public void DevReadNS(object sender, DoWorkEventArgs e)
        {
            // Reads the NS archive from the device with the same first/next loop as DevReadJAS.
            // Only a loop that ends without an exception, by ERRNO -4 or a cancel, clears
            // needRecreateNSbuffer. A failure sets work_haserro and leaves the flag set.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            WorkProc.WorkerSupportsCancellation = true;
            if (NSArhivBuffer == null)
            {
                NSArhivBuffer = new List<NSRecord>();
            }
            else
            {
                NSArhivBuffer.Clear();
            }
            try
            {


                InOutProtocol.Open();
                try
                {
                    NSRecord last = ReadLastNSArchive();
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение НС завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + NSArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение Архивов завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + NSArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        NSRecord first = ReadFirstNSArchive();
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                                head++;

                            iCount = NSArhivBuffer.Count;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            if (WorkProc.CancellationPending)
                            {
                                NSArhivBuffer.Add(new NSRecord(first));
                                run = false;
                            }
                            else
                            {
                                NSArhivBuffer.Add(new NSRecord(first));
                                iCount = NSArhivBuffer.Count;
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Архив пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        NSRecord next = ReadNextNSArchive();
                        if (next != null)
                        {
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (WorkProc.CancellationPending)
                            {
                                NSArhivBuffer.Add(new NSRecord(next));
                                iCount = NSArhivBuffer.Count;
                                run = false;
                            }
                            else
                            {
                                NSArhivBuffer.Add(new NSRecord(next));
                                iCount = NSArhivBuffer.Count;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
                // Reached after the loop exits without an exception, including after a cancel.
                needRecreateNSbuffer = false;
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }

        }

        /// <summary>
        /// Uses the same three-pass ring scan as CreateJASBuffer over 16-byte records on device
        /// 104: (913407 - 884736) / 16 = 1791 slots, with the remaining 15 bytes dropped by integer
        /// division.
        /// </summary>
        public List<NSRecord> CreateNSBuffer()
        {
            work_haserro = false;
            int startmicrosd = 884736;
            int endmicrosd = 913407;
            int lenght = 16; //длина записи
            int device = 104;
            List<NSRecord> res = new List<NSRecord>();
            List<NSRecord> resrev = new List<NSRecord>();
            WorkProtocol.Open(device);
            int indexx = 0;// по x  
            int elementscount = (endmicrosd - startmicrosd) / lenght;
            ((FileWorkProtocolPCU)WorkProtocol).setcursor(indexx);
            int offset = 0;
            Current = 0;
            bool run = true;
            try
            {
                while (run)
                {
                    byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                    bool hasFF = BConverter.HasFF(buf);
                    if (offset > elementscount)
                    {
                        //сносим остаток
                        run = false;
                    }

                    if (offset < elementscount && hasFF)
                    {
                        //выходим все прочитали
                        run = false;
                    }

                    if (!hasFF)
                    {
                        // считаем количество успешно прочитанных записей
                        Current++;
                        // File records are decoded with convertarraytoNS, while the device readers
                        // use convertarraytoNSb.
                        NSRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNS(buf);

                        res.Add(new NSRecord(temp_rec));
                    }
                    offset++;
                }

                //надо проверить надо ли отсекать часть начала блока если файл проходил цикл
                run = true;
                if (offset < elementscount)
                {
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            run = false;
                        }

                        if (offset < elementscount && !hasFF)
                        {
                            // найдено начало старых записей
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            NSRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNS(buf);
                            resrev.Add(new NSRecord(temp_rec));
                        }
                        offset++;
                    }
                }
                if (offset < elementscount)
                {
                    run = true;
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            //сносим остаток
                            run = false;
                        }

                        if (offset < elementscount && hasFF)
                        {
                            //выходим все прочитали
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            NSRecord temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoNS(buf);
                            resrev.Add(new NSRecord(temp_rec));
                        }
                        offset++;
                    }
                }
            }
            catch
            {
                work_haserro = true;
            }

            //вначале идут старые записи потом новые записи
            // процедура переворачивания очереди

            if (resrev.Count != 0)
            {
                resrev.AddRange(res);
                res = resrev;
            }

            WorkProtocol.Close(device);
            return res;
        }
        /// <summary>
        /// Читать файл реестра с фиксированной датой устройства
        /// </summary>
        public void FileReadNS(object sender, DoWorkEventArgs e)
        {
            // Works like FileReadJAS for the NS archive. The region 884736 to 913407 for the
            // second unit, or 729088 to 757759 otherwise, goes to FindCount for the progress
            // range, and the buffer is replaced by CreateNSBuffer's list.
            e.Result = (WorkProc_Type)e.Argument;

            work_haserro = false;
            int startmicrosd = 729088;
            int endmicrosd = 757759;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 884736;
                endmicrosd = 913407;
            }

            int lenght = 16; //длина записи
            int device = 104;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;

            if (NSArhivBuffer != null)
            {
                NSArhivBuffer.Clear();
            }
            NSArhivBuffer = CreateNSBuffer();
        }

        /// <summary>
        /// Читать файл реестра с фиксированной датой 
        /// </summary>
        public void FileReadWithBorderNS(object sender, DoWorkEventArgs e)
        {
            // Filters the scanned NS list to dates between StartNS and StopNS, with both ends
            // inclusive.
            e.Result = (WorkProc_Type)e.Argument;

            work_haserro = false;
            int startmicrosd = 729088;
            int endmicrosd = 757759;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 884736;
                endmicrosd = 913407;
            }

            int lenght = 16; //длина записи
            int device = 104;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;



            NSArhivBuffer?.Clear();


            NSArhivBuffer = CreateNSBuffer().Where(it => it.DateAndTime >= StartNS && it.DateAndTime <= StopNS).ToList();
        }
        /// <summary>
        /// Чтение фиксированной даты устройства нс
        /// </summary>
        public void ReadNSFileRange(object sender, DoWorkEventArgs e)
        {
            // Sets StartNS and StopNS to the earliest and latest dates in the local NS archive. An
            // empty archive sets work_haserro and leaves both bounds unchanged.
            e.Result = (WorkProc_Type)e.Argument;

            NSArhivBuffer = CreateNSBuffer();
            if (NSArhivBuffer.Count == 0) work_haserro = true;
            try
            {
                var res = NSArhivBuffer.OrderBy(it => it.DateAndTime);
                NSRecord last = res.LastOrDefault();
                if (last != null)
                {
                    StopNS = last.DateAndTime;
                }
                NSRecord first = res.FirstOrDefault();
                if (first != null)
                {
                    StartNS = first.DateAndTime;
                }
            }
            catch { }
        }

        /// <summary>
        /// Считать архив нс с фиксированной датой устройства
        /// </summary>
        public void DevReadWithBorderNS(object sender, DoWorkEventArgs e)
        {
            // Bordered device read of the NS archive. The first request uses mode 1 at StartNS,
            // records dated within StartNS and StopNS are kept, and needRecreateNSbuffer is
            // cleared after the loop exits without an exception.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;

            WorkProc.WorkerSupportsCancellation = true;
            if (NSArhivBuffer == null)
            {
                NSArhivBuffer = new List<NSRecord>();
            }
            else
            {
                NSArhivBuffer.Clear();
            }

            try
            {

                InOutProtocol.Open();
                try
                {
                    NSRecord last = ReadLastNSArchive();
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение НС завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + NSArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение Архивов завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + NSArhivBuffer.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        NSRecord first = ReadFirstNSArchiveD(StartNS);
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            iCount = NSArhivBuffer.Count;
                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                                head++;

                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            if (first.DateAndTime >= StartNS && first.DateAndTime <= StopNS)
                            {
                                NSArhivBuffer.Add(new NSRecord(first));
                                iCount = NSArhivBuffer.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                            else
                            {
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Архив пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        NSRecord next = ReadNextNSArchive();
                        if (next != null)
                        {
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (next.DateAndTime >= StartNS && next.DateAndTime <= StopNS)
                            {
                                NSArhivBuffer.Add(new NSRecord(next));
                                iCount = NSArhivBuffer.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
                needRecreateNSbuffer = false;
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }

        }

        /// <summary>
        /// Чтение фиксированной даты устройства нс
        /// </summary>
        public void ReadNSDevRange(object sender, DoWorkEventArgs e)
        {
            // Takes StopNS from the last device NS record and StartNS from the first. An empty
            // archive or any failure sets work_haserro.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            try
            {
                InOutProtocol.Open();
                NSRecord last = ReadLastNSArchive();
                if (last == null && InOutProtocol.HasError)
                {
                    if (InOutProtocol.ERRNO == -4)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG("Чтение НС завершено \nЗаписей нет.", "", MsgType.Info);
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + NSArhivBuffer.Count().ToString() + " записей...."));
                        work_haserro = true;
                        return;
                    }
                    else
                        throw new Exception();
                }
                StopNS = last.DateAndTime;
                NSRecord first = ReadFirstNSArchive();

                StartNS = first.DateAndTime;
            }
            catch
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }

        /// <summary>
        /// Чтение фиксированной даты устройства часовых архивов
        /// </summary>
        public override void GetHourArchivRange()
        {
            // Same busy handling and mode split as the other range requests, applied to the hour
            // archive.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.Dev710new ||
                InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_24 ||
                InOutProtocol.Device.CT == ConnectionType.DevPCU)
            {
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadHourDevRange);
            }
            else
                WorkProc.RunWorkerAsync(WorkProc_Type.ReadHourFileRange);
        }
        /// <summary>
        /// Чтение часового архива
        /// </summary>
        public override void GetHourArchiv()
        {
            // Same busy handling as above. IsRangeUseHour chooses between the bordered and full
            // readers for the device or the local file.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) { DoEvents(); };
                return;
            }

            if (InOutProtocol.Device.CT == ConnectionType.DevPCU ||
                InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                InOutProtocol.Device.CT == ConnectionType.Dev710_24)
            {
                if (IsRangeUseHour)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadWithBorderHour);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.DevReadHour);
                // выполняем для фиксированной даты устройства
            }
            else
            {
                if (IsRangeUseHour)
                {
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadWithBorderHour);
                }
                else
                    WorkProc.RunWorkerAsync(WorkProc_Type.FileReadHour);
            }
        }

        /// <summary>
        /// Чтение последней записи Часового архива
        /// </summary>
        public PCUArchive ReadLastHourArchive()
        {

            // The hour archive uses head 4, or 7 for the second unit.
            byte head = 0x04;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(null, 2, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Чтение первой записи часового архива
        /// </summary>
        public PCUArchive ReadFirstHourArchive()
        {

            byte head = 0x04;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(null, 3, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(tmp);
            }
            return null;
        }


        /// <summary>
        /// Чтение первой записи часового архива начиная с даты
        /// </summary>
        public PCUArchive ReadFirstHourArchiveD(DateTime DT)
        {

            byte head = 0x04;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(DT, 1, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Чтение последующей записи часового архива
        /// </summary>
        public PCUArchive ReadNextHourArchive()
        {

            byte head = 0x04;
            if (Offset == 2444 || Offset == 2456)
            { head += 3; }
            byte[] tmp = InOutProtocol.GetArhive(null, 4, head);
            if (tmp != null)
            {
                return ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(tmp);
            }
            return null;
        }

        /// <summary>
        /// Считать часовой архив с фиксированной датой устройства
        /// </summary>
        public void DevReadHour(object sender, DoWorkEventArgs e)
        {
            // Reads the hour archive from the device with the same loop as DevReadNS. A loop that
            // exits without an exception clears needRecreateHourbuffer.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            WorkProc.WorkerSupportsCancellation = true;
            if (HourArhivBufferPCU == null)
            {
                HourArhivBufferPCU = new List<PCUArchive>();
            }
            else
            {
                HourArhivBufferPCU.Clear();
            }
            try
            {


                InOutProtocol.Open();
                try
                {
                    PCUArchive last = ReadLastHourArchive();
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение архива завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + HourArhivBufferPCU.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    // Max holds the newest record's date. Min is set from the oldest record once
                    // the first record arrives, and Current moves between them.
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение Архивов завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + HourArhivBufferPCU.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        PCUArchive first = ReadFirstHourArchive();
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            iCount = HourArhivBufferPCU.Count;
                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                            {
                                head++;
                            }
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            if (WorkProc.CancellationPending)
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(first));
                                iCount = HourArhivBufferPCU.Count;
                                run = false;
                            }
                            else
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(first));
                                iCount = HourArhivBufferPCU.Count;
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Архив пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        PCUArchive next = ReadNextHourArchive();
                        if (next != null)
                        {
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (WorkProc.CancellationPending)
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(next));
                                iCount = HourArhivBufferPCU.Count;
                                run = false;
                            }
                            else
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(next));
                                iCount = HourArhivBufferPCU.Count;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
                needRecreateHourbuffer = false;
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }

        }
        /// <summary>
        /// Создать часовой архив
        /// </summary>
        public List<PCUArchive> CreateHourBuffer()
        {
            // Runs the three-pass ring scan over 128-byte hour records on device 100: (884735 -
            // 786432) / 128 = 767 slots. Records come back oldest first and are decoded with
            // convertarraytoHourb, the converter the device readers also use.
            work_haserro = false;
            int startmicrosd = 786432;
            int endmicrosd = 884735;
            int lenght = 128;
            int device = 100;
            List<PCUArchive> res = new List<PCUArchive>();
            List<PCUArchive> resrev = new List<PCUArchive>();
            
            WorkProtocol.Open(device);
            int indexx = 0;// по x  
            int elementscount = (endmicrosd - startmicrosd) / lenght;
            ((FileWorkProtocolPCU)WorkProtocol).setcursor(indexx);
            
            int offset = 0;
            
            Current = 0;
            bool run = true;
            try
            {
                while (run)
                {
                    byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                    bool hasFF = BConverter.HasFF(buf);
                    if (offset > elementscount)
                    {
                        //сносим остаток
                        run = false;
                    }

                    if (offset < elementscount && hasFF)
                    {
                        //выходим все прочитали
                        run = false;
                    }

                    if (!(hasFF))
                    {
                        // считаем количество успешно прочитанных записей
                        Current++;
                        PCUArchive temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(buf);

                        res.Add(new PCUArchive(temp_rec));
                    }
                    offset++;
                }

                //надо проверить надо ли отсекать часть начала блока если файл проходил цикл
                run = true;
                if (offset < elementscount)
                {
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            run = false;
                        }

                        if (offset < elementscount && !hasFF)
                        {
                            // найдено начало старых записей
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            PCUArchive temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(buf);
                            resrev.Add(new PCUArchive(temp_rec));
                        }
                        offset++;
                    }
                }
                if (offset < elementscount)
                {
                    run = true;
                    while (run)
                    {
                        byte[] buf = ((FileWorkProtocolPCU)WorkProtocol).GetNextByteMassive(lenght);
                        bool hasFF = BConverter.HasFF(buf);
                        if (offset > elementscount)
                        {
                            //сносим остаток
                            run = false;
                        }

                        if (offset < elementscount && hasFF)
                        {
                            //выходим все прочитали
                            run = false;
                        }

                        if (!hasFF)
                        {
                            // считаем количество успешно прочитанных записей
                            Current++;
                            PCUArchive temp_rec = ((FileWorkProtocolPCU)WorkProtocol).convertarraytoHourb(buf);
                            resrev.Add(new PCUArchive(temp_rec));
                        }
                        offset++;
                    }
                }
            }
            catch
            {
                work_haserro = true;
            }

            //вначале идут старые записи потом новые записи
            // процедура переворачивания очереди

            if (resrev.Count != 0)
            {
                resrev.AddRange(res);
                res = resrev;
            }

            WorkProtocol.Close(device);
            return res;
        }


        /// <summary>
        /// Считать часовой архив с фиксированной датой устройства
        /// </summary>
        public void FileReadHour(object sender, DoWorkEventArgs e)
        {
            // The region 786432 to 884735 for the second unit, or 630784 to 729087 otherwise, goes
            // to FindCount for the progress range. The buffer is then replaced with
            // CreateHourBuffer's list.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            int startmicrosd = 630784;
            int endmicrosd = 729087;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 786432;
                endmicrosd = 884735;
            }

            int lenght = 128;
            int device = 100;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;
            if (HourArhivBufferPCU != null)
            {
                HourArhivBufferPCU.Clear();
            }
            HourArhivBufferPCU = CreateHourBuffer();
        }


        /// <summary>
        /// Считать файл реестра с фиксированной датой 
        /// </summary>
        public void FileReadWithBorderHour(object sender, DoWorkEventArgs e)
        {
            // Keeps the hour records dated between StartHour and StopHour, with both ends
            // inclusive.
            e.Result = (WorkProc_Type)e.Argument;

            work_haserro = false;
            int startmicrosd = 630784;
            int endmicrosd = 729087;

            if (Offset == 2444 || Offset == 2456)
            {
                startmicrosd = 786432;
                endmicrosd = 884735;
            }

            int lenght = 128;
            int device = 100;

            int elementscount = ((FileWorkProtocolPCU)WorkProtocol).FindCount(startmicrosd, endmicrosd, lenght, device);

            Max = elementscount;
            Min = 0;


            HourArhivBufferPCU?.Clear();


            HourArhivBufferPCU = CreateHourBuffer().Where(it => it.DateAndTime >= StartHour && it.DateAndTime <= StopHour).ToList();


        }
        /// <summary>
        /// Чтение фиксированной даты устройства часового архива
        /// </summary>
        public void ReadHourFileRange(object sender, DoWorkEventArgs e)
        {
            // Sets StartHour and StopHour from the earliest and latest hour records in the local
            // file. An empty archive sets work_haserro.
            e.Result = (WorkProc_Type)e.Argument;

            HourArhivBufferPCU = CreateHourBuffer();
            if (HourArhivBufferPCU.Count == 0) work_haserro = true;
            try
            {
                var res = HourArhivBufferPCU.OrderBy(it => it.DateAndTime);
                PCUArchive last = res.LastOrDefault();
                if (last != null)
                {
                    StopHour = last.DateAndTime;
                }
                PCUArchive first = res.FirstOrDefault();
                if (first != null)
                {
                    StartHour = first.DateAndTime;
                }
            }
            catch { }
        }

        /// <summary>
        /// Считать часовой архив с фиксированной датой устройства
        /// </summary>
        public void DevReadWithBorderHour(object sender, DoWorkEventArgs e)
        {
            // Bordered device read of the hour archive. The first request uses StartHour, records
            // outside StartHour to StopHour are read and skipped, and a loop that exits without an
            // exception clears needRecreateHourbuffer.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;

            WorkProc.WorkerSupportsCancellation = true;

            if (HourArhivBufferPCU == null)
            {
                HourArhivBufferPCU = new List<PCUArchive>();
            }
            else
            {
                HourArhivBufferPCU.Clear();
            }

            try
            {

                InOutProtocol.Open();
                try
                {
                    PCUArchive last = ReadLastHourArchive();
                    if (last == null && InOutProtocol.HasError)
                    {
                        if (InOutProtocol.ERRNO == -4)
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение архива завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + HourArhivBufferPCU.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception();
                    }
                    Max = last.DateAndTime.ToOADate();
                }
                catch (Exception r)
                {
                    if (!string.IsNullOrEmpty(r.Message))
                    {
                        if (r.Message == "0xFF Исключение")
                        {
                            Singleton<AppContext>.Instance.ErrorReportMSG("Чтение Архивов завершено \nЗаписей нет.", "", MsgType.Info);
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + HourArhivBufferPCU.Count().ToString() + " записей...."));
                            return;
                        }
                        else
                            throw new Exception(r.Message);
                    }
                }

                bool readFirst = true;
                bool run = true;
                do
                {
                    if (readFirst)
                    {
                        PCUArchive first = ReadFirstHourArchiveD(StartHour);
                        if (first != null)
                        {
                            Min = first.DateAndTime.ToOADate();
                            iCount = HourArhivBufferPCU.Count;
                            int head = 1;
                            if (Offset == 2444 || Offset == 2456)
                                head += 1;

                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, head)));
                            Current = Min;
                            if (first.DateAndTime >= StartHour && first.DateAndTime <= StopHour)
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(first));
                                iCount = HourArhivBufferPCU.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                            else
                            {
                                readFirst = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                Singleton<AppContext>.Instance.ErrorReportMSG("Архив пуст", "Работа с архивами", MsgType.Info);
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    else
                    {
                        PCUArchive next = ReadNextHourArchive();
                        if (next != null)
                        {
                            double valmem = Current;
                            try
                            {
                                Current = next.DateAndTime.ToOADate();
                            }
                            catch { Current = valmem; }
                            if (next.DateAndTime >= StartHour && next.DateAndTime <= StopHour)
                            {
                                HourArhivBufferPCU.Add(new PCUArchive(next));
                                iCount = HourArhivBufferPCU.Count;
                            }
                            if (WorkProc.CancellationPending)
                            {
                                run = false;
                            }
                        }
                        else if (InOutProtocol.HasError)
                        {
                            if (InOutProtocol.ERRNO == -4)
                            {
                                run = false;
                            }
                            else throw new Exception();
                        }
                    }
                    if (WorkProc.CancellationPending) run = false;
                } while (run);
                needRecreateHourbuffer = false;
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }

        /// <summary>
        /// Чтение фиксированной даты устройства часового архива
        /// </summary>
        public void ReadHourDevRange(object sender, DoWorkEventArgs e)
        {
            // Takes StopHour from the last device hour record and StartHour from the first. An
            // empty archive or any failure sets work_haserro.
            e.Result = (WorkProc_Type)e.Argument;
            work_haserro = false;
            try
            {
                InOutProtocol.Open();
                PCUArchive last = ReadLastHourArchive();
                if (last == null && InOutProtocol.HasError)
                {
                    if (InOutProtocol.ERRNO == -4)
                    {
                        Singleton<AppContext>.Instance.ErrorReportMSG("Чтение архива завершено \nЗаписей нет.", "", MsgType.Info);
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение Архивов завершено считано " + HourArhivBufferPCU.Count().ToString() + " записей...."));
                        work_haserro = true;
                        return;
                    }
                    else
                        throw new Exception();
                }
                StopHour = last.DateAndTime;
                PCUArchive first = ReadFirstHourArchive();
                StartHour = first.DateAndTime;
            }
            catch
            {
                work_haserro = true;
            }
            finally
            {
                InOutProtocol.Close();
            }
        }
        /// <summary>
        /// Считывание точек калибровки
        /// </summary>
        private void GetCalibratePointn(object sender, DoWorkEventArgs e)
        {
            // Worker handler for GetCalibratePoint: opens device 0 of the local file, reads 20
            // registers and closes it. Any error becomes a plain exception, so the job completes
            // with e.Error and RunWorkerCompleted does not queue CMD17; it queues CMD17 only on
            // success.
            e.Result = (WorkProc_Type)e.Argument;
            //чтение из файла
            try
            {
                WorkProtocol.Open(0);
                try
                {
                    WorkProtocol.ReadBytesMassive_not_reopen(0, 20);
                    if (WorkProtocol.HasError) throw new Exception();
                }
                catch
                {
                    throw new Exception();
                }
                finally
                {
                    WorkProtocol.Close(0);
                }
            }
            catch
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Worker handler for GetFlag. It needs an MDevProtocolPCU connection because of the cast.
        /// </summary>
        void Getstatusflag(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            FlagValue = ((MDevProtocolPCU)InOutProtocol).StatusFlagValue(FlagNum);
        }

        /// <summary>
        /// Applies the same ConnectionState rules as ReadSystemSettings, but synchronously. An
        /// exception leaves the previous value in place.
        /// </summary>
        public void Get_ConnectionState()
        {
            try
            {
                if (InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                    InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                {
                    ConnectionState = GetConnectionState();
                }
                else
                {
                    if (InOutProtocol.Device.CT == ConnectionType.DevPCU)
                    {
                        ConnectionState = true;
                    }
                    else ConnectionState = false;
                }
            }
            catch { }
        }


        /// <summary>
        /// Задача чтения текущих значений для БУН
        /// </summary>
        private void GetCurValue(object sender, DoWorkEventArgs e)
        {


            // Worker handler for GetCurValue. Errors end up in work_haserro rather than in
            // e.Error.
            e.Result = (WorkProc_Type)e.Argument;

            readGetCurValue_2();
        }

        /// <summary>
        /// Reads current values into _BufferCurrent. A standalone unit reads 18 registers from
        /// 2028. An embedded unit reads 34 registers from the PCU1 or PCU2 current block, chosen by
        /// offsetType and the Dev710_24 mode, plus 22 registers of device time for the timestamp. A
        /// standalone unit is stamped with the PC clock. Failures set work_haserro and are not
        /// rethrown.
        /// </summary>
        public void readGetCurValue_2()
        {
            int tmpregnum = 18;
            work_haserro = false;

            int tmpregnum2 = 22;
            if (Offset != 0)
            {
                tmpregnum = 34;
            }
            // The reads replace these buffers. Their sizes match the expected byte counts: 36 or
            // 68 bytes, and 44 bytes.
            byte[] tmp = new byte[tmpregnum * 2];
            byte[] tmpdata = new byte[tmpregnum2 * 2];
            try
            {

                try
                {
                    UInt16 mod_startmodbus = 2028;
                    if (Offset != 0)
                    {
                        if (InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                        {
                            if (offsetType == 0)
                            {
                                mod_startmodbus = ModBusMap710b.PCU1_Current_24;
                            }
                            else
                            {
                                mod_startmodbus = ModBusMap710b.PCU2_Current_24;
                            }
                        }
                        else
                        {
                            if (offsetType == 0)
                            {
                                mod_startmodbus = ModBusMap710b.PCU1_Current;
                            }
                            else
                            {
                                mod_startmodbus = ModBusMap710b.PCU2_Current;
                            }
                        }
                    }

                    tmp = InOutProtocol.ReadBytesMassive_not_reopen(mod_startmodbus, (ushort)(tmpregnum));
                    if (InOutProtocol.HasError) MSG(InOutProtocol);
                    //modbus 2002-2023
                    if (Offset != 0)
                    {
                        tmpdata = InOutProtocol.ReadBytesMassive_not_reopen(ModBusMap710b.time_mk, (ushort)(tmpregnum2));
                        if (InOutProtocol.HasError) MSG(InOutProtocol);
                    }
                }
                catch (Exception r)
                {
                    throw new Exception(r.Message);
                }
                // The buffer is created on first use. The converter gets a flag that is true for
                // the standalone layout.
                if (_BufferCurrent == null) _BufferCurrent = new CurrentValuePCUL();
                ((FileWorkProtocolPCU)WorkProtocol).ConvertarrattoCurrent(ref _BufferCurrent, tmp, Offset == 0);
                if (Offset == 0)

                    _BufferCurrent.Dtime = DateTime.Now;
                else
                {
                    // An embedded unit's timestamp is decoded from byte 0 of the device time read.
                    _BufferCurrent.Dtime = tmpdata.getcurentDtime1(0);
                }

            }
            catch (Exception)
            {
                work_haserro = true;
            }
        }

        /// <summary>
        /// Задача чтения текущих значений для БУН
        /// </summary>
        private void GetFCurValue(object sender, DoWorkEventArgs e)
        {
            // Worker handler for GetFCurValue. Unlike GetCurValue, failures propagate as e.Error.
            e.Result = (WorkProc_Type)e.Argument;
            readGetCurValue_notall();
        }


        /// <summary>
        /// Reads three blocks in order: 26 registers from 0 for FSettings, 26 from 2018 for
        /// _BufferCurrent_L, and two from 122, whose UInt32 value is passed to the current-value
        /// converter. Both targets are created on first use. Errors are rethrown carrying only
        /// their message.
        /// </summary>
        public void readGetCurValue_notall()
        {
            byte[] tmp = new byte[26 * 2];
            byte[] tmpdata = new byte[26 * 2];
            uint offset = 0;
            try
            {

                try
                {
                    //заводские настройки
                    tmp = InOutProtocol.ReadBytesMassive_not_reopen((0x0000), 26);
                    if (InOutProtocol.HasError) MSG(InOutProtocol);
                    tmpdata = InOutProtocol.ReadBytesMassive_not_reopen((2018), 26);
                    if (InOutProtocol.HasError) MSG(InOutProtocol);

                    byte[] data = InOutProtocol.ReadBytesMassive_not_reopen(122, 2);
                    if (InOutProtocol.HasError) MSG(InOutProtocol);
                    offset = BitConverter.ToUInt32(data, 0);

                }
                catch (Exception r)
                {
                    throw new Exception(r.Message);
                }
                if (_BufferCurrent_L == null) _BufferCurrent_L = new CurrentValuePCU_D();
                ((FileWorkProtocolPCU)WorkProtocol).ConvertarrattoCurrent(ref _BufferCurrent_L, tmpdata, offset);

                if (FSettings == null) FSettings = new FactorySettingsPCU();
                ((FileWorkProtocolPCU)WorkProtocol).ConvertarrattoCurrent(ref FSettings, tmp);

            }
            catch (Exception r)
            {
                throw new Exception(r.Message);
            }
        }

        /// <summary>
        /// Задача записи настроек в БУН
        /// </summary>
        private void SetSettingsToDev(object sender, DoWorkEventArgs e)
        {
            // Serialises DevSettingsBuffer into 180 bytes (90 registers), computes CRCCur over
            // them, and writes them in one call. A standalone unit writes at register 32; an
            // embedded unit writes at the out_mng register of PCU1 or PCU2 for its device family.
            // Errors reach e.Error through MSG, and the finally closes the port.
            e.Result = (WorkProc_Type)e.Argument;
            byte[] Value = new byte[90 * 2];
            DevSettingsBuffer.toArray(ref Value);

            // The three CRC buffers belong to the base class and are created here on first use;
            // this method fills only CRCCur.
            if (CRCCur == null) CRCCur = new byte[2];
            if (CRCPrev == null) CRCPrev = new byte[2];
            if (CRCNew == null) CRCNew = new byte[2];

            DevSettingsBuffer.GetCRC(Value, ref CRCCur, 0, Value.Length);
            try
            {
                InOutProtocol.Open();
                if (Offset == 0)
                {
                    InOutProtocol.WriteMassiveNotReopen((32), Value, true);
                }
                else
                {
                    // Routing: in Dev710_24 or File710_24 mode, Offset 2270 writes to
                    // PCU1_out_mng_24 and any other Offset to PCU2_out_mng_24. Other modes write
                    // to PCU1_out_mng for 2258 and to PCU2_out_mng otherwise. Offset must
                    // therefore match the family, which the copy jobs ensure.
                    if (InOutProtocol.Device.CT == ConnectionType.Dev710_24 || InOutProtocol.Device.CT == ConnectionType.File710_24)
                    {
                        if (Offset == 2270)
                        {
                            InOutProtocol.WriteMassiveNotReopen(ModBusMap710b.PCU1_out_mng_24, Value, true);
                        }
                        else
                        {
                            InOutProtocol.WriteMassiveNotReopen(ModBusMap710b.PCU2_out_mng_24, Value, true);
                        }

                    }
                    else
                    {

                        if (Offset == 2258)
                        {
                            InOutProtocol.WriteMassiveNotReopen(ModBusMap710b.PCU1_out_mng, Value, true);
                        }
                        else
                        {

                            InOutProtocol.WriteMassiveNotReopen(ModBusMap710b.PCU2_out_mng, Value, true);
                        }
                    }
                }
                if (InOutProtocol.HasError) MSG(InOutProtocol);
                // The status message is posted only when no error was thrown.
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Запись настроек БУН"));
            }
            finally
            {
                InOutProtocol.Close();
            }

        }
        /// <summary>
        /// Задача записи настроек соеденения в устройство
        /// </summary>
        private void SetConnectParamToDev(object sender, DoWorkEventArgs e)
        {
            // Stores the job type and does nothing else.
            e.Result = (WorkProc_Type)e.Argument;
        }

        /// <summary>
        /// Создать файл настроек
        /// </summary>
        private void CreateParamsFile(object sender, DoWorkEventArgs e)
        {
            // Worker handler for SaveToFile: writes the current settings to WorkFileName as one
            // sheet built by CreateParams. A missing file is first created empty. The application
            // context's CT is set to noConnect as a side effect.
            e.Result = (WorkProc_Type)e.Argument;
            FileWorkProtocolPCU tmpWP = new FileWorkProtocolPCU(new FileDevPCU(Unversal.Interfaces.Singleton<AppContext>.Instance.iuniversalSettings));
            tmpWP.Device.CT = ConnectionType.noConnect;
            Unversal.Interfaces.Singleton<AppContext>.Instance.CT = tmpWP.Device.CT;
            ((FileDevPCU)tmpWP.Device).Filename = WorkFileName;
            ((FileDevPCU)tmpWP.Device).defaultFilename = WorkFileName;
            // File.Create returns an open stream; closing it at once releases the file before the
            // protocol opens it.
            if (!File.Exists(WorkFileName)) File.Create(WorkFileName).Close();
            CreateParams();
            tmpWP.Open(1);
            tmpWP.AddSheet(settingsarray);
            tmpWP.Close(1);
        }

        /// <summary>
        /// Queues CreateParam, which only rebuilds settingsarray. A busy worker shows a warning
        /// instead.
        /// </summary>
        internal void Create_Param()
        {
            if (WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку чтения позже", "", MsgType.Warning);
                return;
            }
            WorkProc.RunWorkerAsync(WorkProc_Type.CreateParam);
        }

        protected void CreateParam(object sender, DoWorkEventArgs e)
        {
            e.Result = (WorkProc_Type)e.Argument;
            CreateParams();
        }
        /// <summary>
        /// Builds settingsarray: 92 registers (184 bytes) from DevSettingsBuffer.toArray, with the
        /// CRC of the first 180 bytes stored low byte first at bytes 180 and 181.
        /// ReadSystemSettings_tmp_800 reads the CRC back from the same position.
        /// </summary>
        public void CreateParams()
        {
            // файл настроек (cfg): конфигурация 180 байт и ее CRC, как его читают ReadSystemSettings_tmp и getbunfile
            int tmpregnum = 92;
            byte[] tmp = new byte[tmpregnum * 2];

            DevSettingsBuffer.toArray(ref tmp);
            byte[] CRC = new byte[2];
            DevSettingsBuffer.GetCRC(tmp, ref CRC, 0, 180);
            CRC.CopyTo(tmp, 180);

            settingsarray = tmp;
        }


        /// <summary>
        /// Picks the unit's connection-flag register. Offset 2456 in the _24 family, or 2444 in
        /// other modes, selects PCU2; every other value, including 0, selects PCU1.
        /// </summary>
        private ushort ConnectionFlagRegister()
        {
            UInt16 conn_start;
            if (InOutProtocol.Device.CT == ConnectionType.Dev710_24 || InOutProtocol.Device.CT == ConnectionType.File710_24)
            {
                if (Offset == 2456)
                {
                    conn_start = ModBusMap710b.PCU2_Current_Flag_24;
                }
                else
                {
                    conn_start = ModBusMap710b.PCU1_Current_Flag_24;
                }
            }
            else
            {
                if (Offset == 2444)
                {
                    conn_start = ModBusMap710b.PCU2_Current_Flag;
                }
                else
                {
                    conn_start = ModBusMap710b.PCU1_Current_Flag;
                }
            }
            return conn_start;
        }

        /// <summary>
        /// Opens InOutProtocol, reads two registers from the flag register and returns bit 0 of
        /// their UInt32 value. A protocol error, a null reply or an exception returns false, and
        /// the finally closes the port.
        /// </summary>
        protected bool GetConnectionState()
        {
            int mask = 0;

            InOutProtocol.Open();
            try
            {
                ushort conn_start = ConnectionFlagRegister();

                byte[] tmp = InOutProtocol.ReadBytesMassive_not_reopen(conn_start, 2);
                if (InOutProtocol.HasError) return false;
                if (tmp == null) return false;
                // mask 0 passes bit index 0 to BConverter.GetBit.
                return (BConverter.GetBit(BitConverter.ToUInt32(tmp, 0), mask));
            }
            catch { return false; }
            finally { InOutProtocol.Close(); }
        }

        /// <summary>
        /// Runs on the worker thread and dispatches on the WorkProc_Type argument, recording it in
        /// curjob. Long reads set NeedVisibleProgress, and most jobs post a status message before
        /// their handler runs. A pending cancel returns before dispatch. Every exception is
        /// rethrown with its message, so RunWorkerCompleted receives it as e.Error.
        /// </summary>
        protected override void WorkProc_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                curjob = (WorkProc_Type)e.Argument;

                if (WorkProc.CancellationPending) return;

                switch ((WorkProc_Type)e.Argument)
                {
                    case WorkProc_Type.Copy_To:
                        {
                            NeedVisibleProgress = true;
                            // File and no-connection modes copy through fCopy_To, and device modes
                            // copy through dCopy_To. Any other mode does nothing.
                            if (InOutProtocol.Device.CT == ConnectionType.FilePCU ||
                                    InOutProtocol.Device.CT == ConnectionType.File710 ||
                                    InOutProtocol.Device.CT == ConnectionType.noConnect_ ||
                                    InOutProtocol.Device.CT == ConnectionType.File710_2 ||
                                    InOutProtocol.Device.CT == ConnectionType.File710_23 ||
                                    InOutProtocol.Device.CT == ConnectionType.File710_24 ||
                                    InOutProtocol.Device.CT == ConnectionType.noConnect_24)
                            {
                                fCopy_To(sender, e);
                            }
                            else
                            if (InOutProtocol.Device.CT == ConnectionType.DevPCU ||
                                     InOutProtocol.Device.CT == ConnectionType.Dev710 ||
                                     InOutProtocol.Device.CT == ConnectionType.Dev710_2 ||
                                     InOutProtocol.Device.CT == ConnectionType.Dev710_23 ||
                                     InOutProtocol.Device.CT == ConnectionType.Dev710_24)
                            {
                                if (WorkProc.CancellationPending) return;
                                dCopy_To(sender, e);
                            }

                            break;
                        }

                    // HourCopy_To and NSCopy_To only set the progress flag here;
                    // RunWorkerCompleted starts their follow-up jobs.
                    case WorkProc_Type.HourCopy_To:
                        {
                            NeedVisibleProgress = true;
                            break;
                        }
                    case WorkProc_Type.ReadHourArhiv:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            break;
                        }
                    case WorkProc_Type.ReadHourArhivFromDev:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            break;
                        }
                    case WorkProc_Type.SysSettigs:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка системных настроек..."));
                            ReadSystemSettings(sender, e);
                            break;
                        }
                    // SysSettigs_tmp reads the file named by WorkFileName, in the layout
                    // CreateParams writes.
                    case WorkProc_Type.SysSettigs_tmp:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка системных настроек..."));
                            ReadSystemSettings_tmp_800(sender, e);
                            break;
                        }
                    case WorkProc_Type.SettingsLoad:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка настроек БД2..."));
                            StopSetting(sender, e);
                            break;
                        }
                    case WorkProc_Type.NSCopy_To:
                        {
                            NeedVisibleProgress = true;
                            break;
                        }
                    case WorkProc_Type.DevReadNS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            DevReadNS(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadNS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            FileReadNS(sender, e);
                            break;
                        }
                    case WorkProc_Type.DevReadWithBorderNS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            DevReadWithBorderNS(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadWithBorderNS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            FileReadWithBorderNS(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadNSDevRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            ReadNSDevRange(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadNSFileRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива НС..."));
                            ReadNSFileRange(sender, e);
                            break;
                        }
                    case WorkProc_Type.DevReadJAS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка журнала..."));
                            DevReadJAS(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadJAS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка журнала..."));
                            FileReadJAS(sender, e);
                            break;
                        }
                    case WorkProc_Type.DevReadWithBorderJAS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка журнала..."));
                            DevReadWithBorderJAS(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadWithBorderJAS:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка журнала..."));
                            FileReadWithBorderJAS(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadJASDevRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            ReadJASDevRange(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadJASFileRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            ReadJASFileRange(sender, e);
                            break;
                        }
                    case WorkProc_Type.DevReadHour:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива ..."));
                            DevReadHour(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadHour:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива ..."));
                            FileReadHour(sender, e);
                            break;
                        }
                    case WorkProc_Type.DevReadWithBorderHour:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива ..."));
                            DevReadWithBorderHour(sender, e);
                            break;
                        }
                    case WorkProc_Type.FileReadWithBorderHour:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива ..."));
                            FileReadWithBorderHour(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadHourDevRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            ReadHourDevRange(sender, e);
                            break;
                        }
                    case WorkProc_Type.ReadHourFileRange:
                        {
                            NeedVisibleProgress = true;
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Обработка архива..."));
                            ReadHourFileRange(sender, e);
                            break;
                        }
                    // TimePress runs command 50 through SetCMD50n.
                    case WorkProc_Type.TimePress:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Калибровка таймеров, ожидайте 100 с ..."));
                            
                            SetCMD50n(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD66:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Сборс настроек на заводские..."));
                            SetCMD66n(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD17:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Калибровка клапана температуры..."));
                            SetCMD17n(sender, e);
                            break;
                        }
                    // After GetCalibratePoint succeeds, RunWorkerCompleted queues CMD17.
                    case WorkProc_Type.GetCalibratePoint:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Калибровка клапана температуры..."));
                            GetCalibratePointn(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD18:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Калибровка клапана привода..."));
                            SetCMD18n(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD2:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Очистка архивов..."));
                            SetCMD2(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD21:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Сброс настроек на заводские..."));
                            SetCMD21(sender, e);
                            break;
                        }
                    case WorkProc_Type.CMD22:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Изменение заводского номера..."));
                            SetCMD22n(sender, e);
                            break;
                        }
                    case WorkProc_Type.GetFlag:
                        {
                            Getstatusflag(sender, e);
                            break;
                        }
                    case WorkProc_Type.GetCurValue:
                        {

                            GetCurValue(sender, e);
                            break;
                        }
                    case WorkProc_Type.GetFCurValue:
                        {

                            GetFCurValue(sender, e);
                            break;
                        }
                    case WorkProc_Type.SaveToDev:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Запись настроек..."));
                            SetSettingsToDev(sender, e);
                            break;
                        }
                    case WorkProc_Type.SetConnectParamToDev:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Запись настроек соединения..."));
                            SetConnectParamToDev(sender, e);
                            break;
                        }
                    case WorkProc_Type.SaveToFile:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Формирование файла настроек..."));
                            CreateParamsFile(sender, e);
                            break;
                        }
                    case WorkProc_Type.CreateParam:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Подготовка настроек..."));
                            CreateParam(sender, e);
                            break;
                        }
                    case WorkProc_Type.GetID_Info:
                        {
                            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение идентификационных данных..."));
                            GetID_Info(sender, e);
                            break;
                        }
                    case WorkProc_Type.LoadDefaultSettings:
                        {
                            LoadDefaultSettings(sender, e);
                            break;
                        }
                }
            }
            catch (Exception r)
            {
                e.Result = (WorkProc_Type)e.Argument;
                // Only the message is carried on. RunWorkerCompleted shows it on the status bar
                // unless the protocol's own error text replaces it.
                throw new Exception(r.Message);
            }
        }

        private void SetCMD17n(object sender, DoWorkEventArgs e)
        {

        }

        /// <summary>
        /// Runs after each job: it hides the progress bar, reports errors on the status bar, and
        /// otherwise starts follow-up jobs according to the job type stored in e.Result. The error
        /// check comes first because reading e.Result of a failed job throws.
        /// </summary>
        protected override void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NeedVisibleProgress = false;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnNeedVisibleProgress.ToString(), new ElementEventArgs(_NeedVisibleProgress));
            if (e.Error != null)
            {
                // окно с ошибкой показывает страница, запустившая задание; строка состояния - здесь
                string text = e.Error.Message;
                // If the protocol still holds an error, MSG's text replaces the exception message.
                // MSG always throws, so the catch is the normal path here.
                if (InOutProtocol.HasError) try { MSG(InOutProtocol); } catch (Exception m) { text = m.Message; }
                Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Ошибка: " + text));
                return;
            }
            try
            {
                switch ((WorkProc_Type)e.Result)
                {

                    case WorkProc_Type.Copy_To:
                        {
                            // The completion message is skipped when isexit is set.
                            if (!isexit) Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Копирование данных завершено."));
                            break;
                        }
                    case WorkProc_Type.HourCopy_To:
                        {
                            // Follow-up jobs can start here because the worker no longer reports
                            // busy while this handler runs.
                            WorkProc.RunWorkerAsync(WorkProc_Type.ReadHourArhiv);
                            break;
                        }
                    case WorkProc_Type.NSCopy_To:
                        {
                            WorkProc.RunWorkerAsync(WorkProc_Type.DevReadNS);
                            break;
                        }
                    case WorkProc_Type.JASCopy_To:
                        {
                            WorkProc.RunWorkerAsync(WorkProc_Type.AdmEventsArchiv);
                            break;
                        }

                    case WorkProc_Type.GetCalibratePoint:
                        {
                            WorkProc.RunWorkerAsync(WorkProc_Type.CMD17);
                            break;
                        }

                    case WorkProc_Type.SettingsLoad:
                        {
                         
                        Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs("Чтение настроек завершено."));
                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the worker first, then WorkProtocol, then InOutProtocol.
        /// </summary>
        internal void Dispose()
        {
            WorkProc.Dispose();
            WorkProtocol.Dispose();
            InOutProtocol.Dispose();
        }
        /// <summary>
        /// Подсчет CRC по алгоритму (CRC16).
        /// Это CRC16 с отражением битов и полиномом 0x8005, делят на 0xA001, 
        /// START_CRC: равен 0xFFFF 
        /// </summary>
        /// <param name="message">Входная последовательность байт</param>
        /// <param name="CRC">Контрольная сумма CRC16</param>
        /// <param name="start">Позиция начала</param>
        /// <param name="length">Длина входной последовательости</param>
        public void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            // Returns the CRC with the low byte in CRC[0] and the high byte in CRC[1]. Worked step
            // for the input byte 0x01: 0xFFFF ^ 0x01 = 0xFFFE; bit 0 is 0, so it shifts to 0x7FFF;
            // bit 0 is 1, so it shifts to 0x3FFF and XORs with 0xA001, giving 0x9FFE; six more bit
            // steps finish the byte.
            ushort crc = 0xFFFF;
            for (int pos = start; pos < length; pos++)
            {
                crc ^= message[pos];              // XOR byte into least sig. byte of crc
                for (int i = 0; i < 8; i++)
                {
                    // Loop over each bit
                    ushort lsb = (ushort)(crc & 0x0001);               // Get next bit: if bit is 0, do nothing 
                    crc = (ushort)((crc >> 1) & 0x7FFF);
                    if (lsb == 1)
                        // else (current bit is 1) ...
                        crc ^= 0xA001;                   // ...then do this 
                }

            }
            // Storing the low byte first matches how the CRC text elsewhere is built, with CRC[1]
            // printed before CRC[0].
            CRC[1] = (byte)((crc >> 8) & 0xFF);
            CRC[0] = (byte)(crc & 0xFF);

        }
    }
}
