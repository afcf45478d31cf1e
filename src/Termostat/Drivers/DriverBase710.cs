/*
 * Drives a TM-710 controller over a ModBus link or through a device file image. It chooses the
 * protocol from the connection type and runs every job on the WorkProc background worker. Public
 * calls store their parameters in private fields and start the worker with a WorkProc_Type.
 * WorkProc_DoWork then sends the job through Do, inside WithOpen unless there is no connection.
 * Settings are decoded from the byte block into a buffer for the variant by sequential uint/float
 * readers. They are encoded back by the buffer's toArray0, laid over the last block read, and
 * checked by a CRC16 over the factory block plus the settings block. Archives come from the device
 * one record at a time through GetArhive, or from the image by loading pages and walking a ring
 * between the first and last record numbers. Failures are raised as exceptions through MSG and
 * caught in WorkProc_DoWork, which sets work_haserro.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Common.ModBusBase;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;
using Termostat.Common.DATA.Old;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Drivers.FDEV;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Drivers.MDev;
using Termostat.Interfaces;
using Termostat.Unit._710;
using Termostat.Unit.Base;
using Termostat.Unit.Old;
using UEventPools;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Drivers
{
    /// <summary>
    /// Драйвер ТМ-710: настройки, текущие значения, архивы, команды и часы прибора по ModBus (MDevProtocolPCU) или его
    /// файла (образ File710*, файл настроек - FileWorkProtocolPCU); без связи (noConnect*) - настройки по умолчанию.
    /// </summary>
    /// <remarks>
    /// Вариант - по типу подключения: 710 (и noConnect) - блок настроек 572 байта, 710_2 (и noConnect_) - 576,
    /// 710_23 и 710_24 (и noConnect_24) - 612; блок - с регистра 44, за ним слово CRC (330, 332, 350), та же CRC - в 2000.
    /// Задания - на WorkProc, e.Result - тип задания; ошибки обмена - work_haserro, а заданий настроек, часов и команд,
    /// результат которых модели не проверяют, еще и сообщение ErrorReportMSG.
    /// </remarks>
    public class DriverBase710 : BaseDriver
    {
        // Адреса, которых нет в ModBusMap710b (их же отдает stubs/DeviceStandIn).
        /// <summary>float, коэффициенты AT, BT канала Т варианта _23 (резерв заводского блока).</summary>
        public const ushort factory_k_KT = 22, factory_k_BT = 24;
        /// <summary>uint: частота кварца (номинал 32768), поправка кварца, режим прибора (2 - доступ открыт).</summary>
        public const ushort current_Hz = 2800, current_offset_2 = 2802, current_Mode = 2804;

        /// <summary>
        /// Буфер настроек варианта ТМ-710.
        /// </summary>
        public AllSettingsBaseL DevSettingsBuffer = NewSettings(4);
        /// <summary>
        /// Заводские настройки (GetFCurrentValue).
        /// </summary>
        public FactorySettings710 FSettings;
        /// <summary>
        /// Текущие значения (GetCurrentValue, GetFCurrentValue).
        /// </summary>
        public CurrentValue710 BufferCurrent;
        /// <summary>
        /// Replaced by ReadArchive with decoded hour records in whole-archive or bounded mode; a
        /// range query (mode 2) leaves it unchanged.
        /// </summary>
        public List<HourRecord710> HourArhivBuffer;
        /// <summary>
        /// Replaced by ReadArchive with decoded NS records, except in range mode.
        /// </summary>
        public List<NSRecord> NSArhivBuffer;
        /// <summary>
        /// Replaced by ReadArchive with decoded JAS records, except in range mode.
        /// </summary>
        public List<AdmEventsRecord> AdmEventsArhivBuffer;
        /// <summary>
        /// Cleared at the start of each job in WorkProc_DoWork; set on any caught exception, a CRC
        /// mismatch after reading or writing, an archive error or an empty range query.
        /// </summary>
        public bool work_haserro;
        /// <summary>
        /// Команда очистки отправлена (CMD2, CMD2_ext, CMD20); после SetCurTime - время переведено назад, архивы удалить.
        /// </summary>
        public bool NeedsetCMD2;
        /// <summary>
        /// Бит слова состояния (3008), который читает StatusFlagValue; задают команды очистки.
        /// </summary>
        public int FlagNum { get; set; }
        /// <summary>
        /// Result of the GetFlag job: StatusFlagValue for bit FlagNum, read from the device.
        /// </summary>
        public bool FlagValue { get; set; }

        /// <summary>
        /// Обмен по шине: строка "время\tадрес\tпорт\t ==> кадр" (отправлен) или " <== кадр" (принят).
        /// </summary>
        public event EventHandler<MsgEventArgs> MsgEvent;

        /// <summary>
        /// Parameter of CMD17, CMD18 or CMD60, stored by Start just before the worker is launched.
        /// </summary>
        private float cmdValue;
        /// <summary>
        /// Unit or point number for commands; Start resets it to 0 when no number is given.
        /// </summary>
        private int cmdNum;
        /// <summary>
        /// Serial number for CMD22, read by the worker in Do.
        /// </summary>
        private string sernum;
        /// <summary>
        /// Target time for SetCurTime, read by the worker in SetTime.
        /// </summary>
        private DateTime newTime;

        /// <summary>
        /// Задания, об ошибках которых сообщают модели (по work_haserro, NeedsetCMD2 или MSG).
        /// </summary>
        private static readonly WorkProc_Type[] Quiet =
        {
            WorkProc_Type.GetCurValue, WorkProc_Type.GetFCurValue, WorkProc_Type.GetFlag, WorkProc_Type.CMD2, WorkProc_Type.CMD2_ext,
            WorkProc_Type.CMD20, WorkProc_Type.CMD17, WorkProc_Type.CMD18
        };

        /// <summary>
        /// Starts with the no-connection _24 protocol, so InOutProtocol and CT are usable before
        /// any device is attached. This matches the NewSettings(4) buffer in the field initializer;
        /// _dev is null because that branch builds its own FileDev.
        /// </summary>
        public DriverBase710(bool __isitUse) : base(__isitUse)
        {
            SetProtocol(ConnectionType.noConnect_24, null);
        }

        #region Варианты ТМ-710

        /// <summary>
        /// Буфер варианта: 0 - AllSettings710L, 1 - AllSettingsLOld (старая прошивка), 2 - AllSettings710_2L, 3 и 4 - AllSettings710_3L.
        /// </summary>
        private static AllSettingsBaseL NewSettings(int variant)
        {
            // The index is the value of Variant. Variants other than the old one get two-element
            // adr_BUN and adr_DRV arrays, because ReadTail fills indices 0 and 1. Any unknown
            // value falls back to the plain 710 buffer.
            switch (variant)
            {
                case 1: return new AllSettingsLOld();
                case 2: return new AllSettings710_2L { adr_BUN = new uint[2], adr_DRV = new uint[2] };
                case 3: case 4: return new AllSettings710_3L { adr_BUN = new uint[2], adr_DRV = new uint[2] };
                default: return new AllSettings710L { adr_BUN = new uint[2], adr_DRV = new uint[2] };
            }
        }

        /// <summary>
        /// Поля варианта за общими 548 байтами (u - следующий uint, f - float), в порядке toArray0 варианта.
        /// </summary>
        private static void ReadTail(AllSettingsBaseL s, Func<uint> u, Func<float> f)
        {
            // u and f advance one shared offset, so the order of calls here is the byte layout
            // after the common 548 bytes. Plain 710 reads 2 floats and 4 uints, 24 bytes, giving
            // 572. The _2 tail adds 28 bytes, giving 576. A _3L buffer continues past the _2L
            // check to 9 more values, 28 + 36 bytes, giving 612. These totals match BlockSize.
            if (s is AllSettings710L l)
            {
                l.dTnv = f(); l.dTpm = f();
                l.adr_BUN[0] = u(); l.adr_BUN[1] = u(); l.adr_DRV[0] = u(); l.adr_DRV[1] = u();
            }
            if (!(s is AllSettings710_2L l2)) return;
            l2.dTnv = f(); l2.dTpm = f();
            l2.adr_BUN[0] = u(); l2.adr_BUN[1] = u(); l2.adr_DRV[0] = u(); l2.adr_DRV[1] = u();
            l2.KV_Stop = u() != 0;
            if (!(s is AllSettings710_3L l3)) return;
            l3.type_Relay = (int)u(); l3.din = u(); l3.Trelay = (int)u(); l3.Toff = (int)u(); l3.dT_culc = (int)u();
            l3.type_4_20 = (int)u(); l3.Ppor = f(); l3.Pmax = f(); l3.type_reset = (int)u();
        }

        /// <summary>
        /// Настройки варианта по умолчанию: toLigth новой модели настроек варианта, заводской номер - прибора.
        /// </summary>
        private static AllSettingsBaseL DefaultSettings(ConnectionType ct, byte[] factory)
        {
            // Variant 1 uses the old settings model; every other type asks AllSettings710 for the
            // model of its connection. toLigth takes the factory bytes given.
            AllSettingsBase model = Variant(ct) == 1 ? new AllSettingsOld() : AllSettings710.ForConnection(ct);
            AllSettingsBaseL s = model.toLigth(factory);
            // The serial number is taken from the factory bytes themselves, not from the model
            // defaults.
            s.sn = Sn(factory);
            return s;
        }

        #endregion

        #region Подключение

        /// <summary>
        /// Read from the current protocol's device, so it changes only when SetProtocol accepts a
        /// new protocol.
        /// </summary>
        protected ConnectionType CT
        {
            get { return InOutProtocol.Device.CT; }
        }

        /// <summary>
        /// Вариант ТМ-710 типа подключения: 0 - 710, 2 - 710_2, 3 - 710_23, 4 - 710_24.
        /// </summary>
        protected static int Variant(ConnectionType ct)
        {
            // Also returns 1 for the old firmware. Plain noConnect and any unlisted type give 0,
            // noConnect_ gives 2 and noConnect_24 gives 4. The value indexes the BlockSize table
            // and the file-type table in CreateSettingsFile.
            switch (ct)
            {
                case ConnectionType.Dev710Old: case ConnectionType.File710Old: return 1;
                case ConnectionType.Dev710_2: case ConnectionType.File710_2: case ConnectionType.noConnect_: return 2;
                case ConnectionType.Dev710_23: case ConnectionType.File710_23: return 3;
                case ConnectionType.Dev710_24: case ConnectionType.File710_24: case ConnectionType.noConnect_24: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Размер блока настроек варианта, байт.
        /// </summary>
        protected virtual int BlockSize
        {
            // For example, Dev710_2 gives variant 2 and 576 bytes, so ReadSettings reads 288
            // registers.
            get { return new[] { 572, 548, 576, 612, 612 }[Variant(CT)]; }
        }

        private static bool IsNoConnect(ConnectionType ct)
        {
            // Decided by the enum member name, so any new member whose name begins with noConnect
            // is treated as offline.
            return ct.ToString().StartsWith("noConnect");
        }

        /// <summary>
        /// Протокол типа Connect: прибор на COM-порту, файл прибора или без связи; прибор другого типа не подключается.
        /// </summary>
        public override void SetProtocol(ConnectionType Connect, IDev _dev)
        {
            IProtocol temp;
            // Offline uses a file protocol over a FileDev with an empty file name and CT set to
            // Connect, so the CT property reports the offline type; no error check is made on this
            // path.
            if (IsNoConnect(Connect))
                temp = new FileWorkProtocolPCU(new FileDev(AppContext.Instance.iuniversalSettings) { Filename = string.Empty, CT = Connect });
            else
            {
                // Types whose names begin with File get a file protocol over _dev; all others get
                // the ModBus protocol. On failure NewProtocol has already reported and returns
                // null, and the current protocol stays in use.
                temp = NewProtocol(() => Connect.ToString().StartsWith("File") ? new FileWorkProtocolPCU(_dev) : new MDevProtocolPCU(_dev));
                if (temp == null) return;
                // The opened device reports its own type. If it differs from the one requested,
                // the new protocol is released silently and the old one is kept.
                if (temp.Device.CT != Connect)
                {
                    temp.Dispose();
                    return;
                }
            }
            // The old protocol is disposed only after the new one has been accepted.
            InOutProtocol?.Dispose();
            InOutProtocol = temp;
            TypeOfConnetion = Connect;
            // Only a bus protocol over an MDev port gets the exchange hook. Each frame becomes one
            // line with time as HH:mm:ss.fff, address, port name, direction and hex bytes; for
            // example, bytes 0x01 0x03 become "01 03".
            if (temp is MDevProtocolPCU bus && _dev is MDev.MDev port)
                bus.Exchange = (frame, sent) => MsgEvent?.Invoke(this, new MsgEventArgs(string.Format("{0:HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}",
                    DateTime.Now, port.Adress, port.PortName, sent ? " ==> " : " <== ", BitConverter.ToString(frame).Replace('-', ' '))));
        }

        /// <summary>
        /// Новый протокол; ошибка (нет ответа, нет файла) - сообщение, null.
        /// </summary>
        private IProtocol NewProtocol(Func<IProtocol> create)
        {
            // MSG always throws. A protocol that reports HasError is disposed, and its BusStatus
            // is thrown and caught just below. Both kinds of failure end in an ErrorReportMSG
            // error and a null result.
            try
            {
                IProtocol temp = create();
                if (!temp.HasError) return temp;
                temp.Dispose();
                MSG(temp);
            }
            catch (Exception ex)
            {
                AppContext.Instance.ErrorReportMSG(ex.Message, "Ошибка", MsgType.Error);
            }
            return null;
        }

        /// <summary>
        /// Ошибка последнего обмена протокола - исключение с ее текстом.
        /// </summary>
        public override void MSG(IProtocol result)
        {
            // Always throws, so callers use it as an exit: code after an MSG call in the same
            // branch never runs.
            throw new Exception(result.BusStatus);
        }

        #endregion

        #region Задания

        private void Start(WorkProc_Type job, float value = 0, int num = 0)
        {
            // A request made while a job is running is dropped without notice. The parameters are
            // stored before the worker starts, so Do reads the values meant for this job.
            if (WorkProc.IsBusy) return;
            cmdValue = value;
            cmdNum = num;
            WorkProc.RunWorkerAsync(job);
        }

        /// <summary>
        /// These three jobs need no parameters.
        /// </summary>
        public override void GetSettings() { Start(WorkProc_Type.SysSettigs); }
        public override void LoadDefaultSettings() { Start(WorkProc_Type.LoadDefaultSettings); }
        public override void SetConnectParamToDev() { Start(WorkProc_Type.SetConnectParamToDev); }

        public override void SetSerNum(string Value)
        {
            // The busy check comes before sernum is written, so a running CMD22 keeps the value it
            // started with.
            if (WorkProc.IsBusy) return;
            sernum = Value;
            Start(WorkProc_Type.CMD22);
        }

        /// <summary>
        /// Очистка архивов: unit 0 - ТМ-710 (CMD2), 1 - БУН1, 2 - БУН2 (CMD2_ext); флаг - бит 2.
        /// </summary>
        public void SetCMD2(int unit) { Start(unit == 0 ? WorkProc_Type.CMD2 : WorkProc_Type.CMD2_ext, 0, unit); }
        /// <summary>
        /// Очистка журнала: unit 0 - ТМ-710, 1 - БУН1, 2 - БУН2; флаг - бит 20.
        /// </summary>
        public void SetCMD20(int unit) { Start(WorkProc_Type.CMD20, 0, unit); }
        /// <summary>Калибровка кварца.</summary>
        public void SetCMD16() { Start(WorkProc_Type.CMD16); }
        /// <summary>Точка канала температуры ch (0-3; -1 - канал Т варианта _23): value - сопротивление, Ом.</summary>
        public void CalibrateT(int ch, float value) { Start(WorkProc_Type.CMD17, value, ch); }
        /// <summary>Точка входа Kv / AI: num 0 - первая, 1 - вторая, value - сигнал в точке (мА или В).</summary>
        public void CalibrateKv(int num, float value) { Start(WorkProc_Type.CMD18, value, num); }
        /// <summary>Перезагрузка.</summary>
        public void SetCMD33() { Start(WorkProc_Type.CMD33); }
        /// <summary>Ручное управление клапаном: перемещение на step % (меньше 0 - закрыть).</summary>
        public void SetCMD60(float step) { Start(WorkProc_Type.CMD60, step); }
        /// <summary>Выход из ручного управления.</summary>
        public void SetCMD61() { Start(WorkProc_Type.CMD61); }
        /// <summary>Заводские настройки.</summary>
        public void SetCMD66() { Start(WorkProc_Type.CMD66); }
        /// <summary>Время прибора в DevSettingsBuffer.CurrentDtime.</summary>
        public void GetCurTime() { Start(WorkProc_Type.GetCurTime); }
        /// <summary>Время прибора - время компьютера.</summary>
        public void SyncCurTime() { Start(WorkProc_Type.SyncCurTime); }

        /// <summary>
        /// Checked before newTime is written, for the same reason as in SetSerNum.
        /// </summary>
        public void SetCurTime(DateTime time)
        {
            if (WorkProc.IsBusy) return;
            newTime = time;
            Start(WorkProc_Type.SetCurTime);
        }

        /// <summary>
        /// Задание чтения архива; если идет задание - прервать его.
        /// </summary>
        private void RunArchive(WorkProc_Type dev, WorkProc_Type file)
        {
            // When a job is running, this call only cancels it and pumps messages until the worker
            // stops; it does not start the read, so the caller must call again. Among the jobs
            // here, only the device archive loop checks CancellationPending, so other jobs finish
            // first.
            if (WorkProc.IsBusy)
            {
                WorkProc.CancelAsync();
                while (WorkProc.IsBusy) DoEvents();
                return;
            }
            // Only the bus protocol uses the device variant; file and offline protocols use the
            // image variant.
            WorkProc.RunWorkerAsync(InOutProtocol is MDevProtocolPCU ? dev : file);
        }

        public override void GetHourArchiv()
        {
            // IsRangeUseHour selects the read bounded by StartHour and StopHour (mode 1) over the
            // whole archive (mode 0).
            RunArchive(IsRangeUseHour ? WorkProc_Type.DevReadWithBorderHour : WorkProc_Type.DevReadHour,
                IsRangeUseHour ? WorkProc_Type.FileReadWithBorderHour : WorkProc_Type.FileReadHour);
        }

        public override void GetNSArchiv()
        {
            RunArchive(IsRangeUseNS ? WorkProc_Type.DevReadWithBorderNS : WorkProc_Type.DevReadNS,
                IsRangeUseNS ? WorkProc_Type.FileReadWithBorderNS : WorkProc_Type.FileReadNS);
        }

        public override void GetJASArchiv()
        {
            RunArchive(IsRangeUseJAS ? WorkProc_Type.DevReadWithBorderJAS : WorkProc_Type.DevReadJAS,
                IsRangeUseJAS ? WorkProc_Type.FileReadWithBorderJAS : WorkProc_Type.FileReadJAS);
        }

        /// <summary>
        /// Range jobs run mode 2: they only update the Start/Stop dates from the first and last
        /// record.
        /// </summary>
        public override void GetHourArchivRange() { RunArchive(WorkProc_Type.ReadHourDevRange, WorkProc_Type.ReadHourFileRange); }
        public override void GetNSArchivRange() { RunArchive(WorkProc_Type.ReadNSDevRange, WorkProc_Type.ReadNSFileRange); }
        public override void GetJASArchivRange() { RunArchive(WorkProc_Type.ReadJASDevRange, WorkProc_Type.ReadJASFileRange); }

        protected override void WorkProc_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Result is set first, so the completion handler gets the job type even though
            // exceptions are caught here.
            WorkProc_Type job = (WorkProc_Type)e.Argument;
            e.Result = job;
            curjob = job;
            work_haserro = false;
            try
            {
                // Offline jobs run directly; connected ones run inside WithOpen.
                if (IsNoConnect(CT)) Do(job);
                else WithOpen(() => Do(job));
            }
            catch (Exception ex)
            {
                // The exception does not propagate, so the completed event sees no error; jobs in
                // Quiet only set work_haserro.
                work_haserro = true;
                if (!Quiet.Contains(job)) AppContext.Instance.ErrorReportMSG(ex.Message, "ТМ-710", MsgType.Error);
            }
        }

        private void Do(WorkProc_Type job)
        {
            switch (job)
            {
                case WorkProc_Type.SysSettigs: StatusBar("Чтение настроек..."); ReadSettings(); break;
                // Keeps the current factory block, so the serial number and factory data survive a
                // reset to defaults.
                case WorkProc_Type.LoadDefaultSettings: DevSettingsBuffer = DefaultSettings(CT, DevSettingsBuffer.Factory); break;
                case WorkProc_Type.SaveToDev: StatusBar("Запись настроек..."); WriteSettings(false); break;
                case WorkProc_Type.SetConnectParamToDev: StatusBar("Запись настроек соединения..."); WriteSettings(true); break;
                case WorkProc_Type.SaveToFile: StatusBar("Формирование файла настроек..."); CreateSettingsFile(); break;
                case WorkProc_Type.GetCurValue: ReadCurrent(); break;
                // ReadCurrent must run first, because ReadFactory writes Hz and offset_2 into the
                // BufferCurrent it creates.
                case WorkProc_Type.GetFCurValue: ReadCurrent(); ReadFactory(); break;
                // Device and file jobs share a case; ReadArchive chooses the source from the
                // protocol type. The second argument is the mode.
                case WorkProc_Type.DevReadHour: case WorkProc_Type.FileReadHour: ReadArchive(Hour, 0); break;
                case WorkProc_Type.DevReadWithBorderHour: case WorkProc_Type.FileReadWithBorderHour: ReadArchive(Hour, 1); break;
                case WorkProc_Type.ReadHourDevRange: case WorkProc_Type.ReadHourFileRange: ReadArchive(Hour, 2); break;
                case WorkProc_Type.DevReadNS: case WorkProc_Type.FileReadNS: ReadArchive(NS, 0); break;
                case WorkProc_Type.DevReadWithBorderNS: case WorkProc_Type.FileReadWithBorderNS: ReadArchive(NS, 1); break;
                case WorkProc_Type.ReadNSDevRange: case WorkProc_Type.ReadNSFileRange: ReadArchive(NS, 2); break;
                case WorkProc_Type.DevReadJAS: case WorkProc_Type.FileReadJAS: ReadArchive(JAS, 0); break;
                case WorkProc_Type.DevReadWithBorderJAS: case WorkProc_Type.FileReadWithBorderJAS: ReadArchive(JAS, 1); break;
                case WorkProc_Type.ReadJASDevRange: case WorkProc_Type.ReadJASFileRange: ReadArchive(JAS, 2); break;
                // Needs the bus protocol; Device throws for a file or offline connection.
                case WorkProc_Type.GetFlag: FlagValue = Device().StatusFlagValue(FlagNum); break;
                case WorkProc_Type.CMD2:
                case WorkProc_Type.CMD2_ext:
                case WorkProc_Type.CMD20:
                    // Cleared before sending and set only if Command returns without throwing, so
                    // a failed clear leaves it false.
                    NeedsetCMD2 = false;
                    // The flag bit doubles as the command code: 2 for archive clearing, 20 for the
                    // log. cmdNum carries the unit.
                    FlagNum = job == WorkProc_Type.CMD20 ? 20 : 2;
                    Command(FlagNum, 0, cmdNum);
                    NeedsetCMD2 = true;
                    break;
                case WorkProc_Type.CMD16: Command(16); break;
                case WorkProc_Type.CMD17: Command(17, cmdValue, cmdNum); break;
                case WorkProc_Type.CMD18: Command(18, cmdValue, cmdNum); break;
                case WorkProc_Type.CMD22: SendSerNum(sernum); break;
                case WorkProc_Type.CMD33: Command(33); break;
                case WorkProc_Type.CMD60: Command(60, cmdValue); break;
                case WorkProc_Type.CMD61: Command(61); break;
                case WorkProc_Type.CMD66: Command(66); break;
                // 18 registers are 36 bytes, the nine-int time structure that Tm writes.
                case WorkProc_Type.GetCurTime: DevSettingsBuffer.CurrentDtime = ReadRegisters(ModBusMap710b.time_mk, 18).getcurentDtime1(0); break;
                case WorkProc_Type.SyncCurTime: SetTime(DateTime.Now); break;
                case WorkProc_Type.SetCurTime: SetTime(newTime); break;
            }
        }

        protected override void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after every job, failed or not, and only hides the progress display.
            NeedVisibleProgress = false;
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnNeedVisibleProgress.ToString(), new ElementEventArgs(false));
        }

        #endregion

        #region Настройки

        /// <summary>
        /// Takes factory bytes 76-87 in code page 1251 and cuts at the first NUL; for example,
        /// "A12" followed by nine zero bytes gives "A12". The factory array must be at least 88
        /// bytes, which is the 44 registers read.
        /// </summary>
        private static string Sn(byte[] factory)
        {
            return Encoding.GetEncoding(1251).GetString(factory, 76, 12).Split('\0')[0];
        }

        /// <summary>
        /// Заводской блок буфера с его заводским номером (байты 76-87).
        /// </summary>
        private static byte[] FactoryWithSn(AllSettingsBaseL s)
        {
            // A clone, so the buffer's own Factory is never changed. With a null sn the bytes are
            // returned as they are.
            byte[] factory = (byte[])s.Factory.Clone();
            if (s.sn == null) return factory;
            // Cleared first, so a shorter number is padded with zeros, as Sn expects; a longer one
            // is cut to 12 bytes.
            Array.Clear(factory, 76, 12);
            byte[] sn = Encoding.GetEncoding(1251).GetBytes(s.sn);
            Array.Copy(sn, 0, factory, 76, Math.Min(12, sn.Length));
            return factory;
        }

        /// <summary>
        /// CRC16 заводского блока и блока настроек (как ее считает прибор).
        /// </summary>
        private static ushort Crc(byte[] factory, byte[] block)
        {
            // The CRC covers 88 factory bytes followed by the block; for variant _24 that is 88 +
            // 612 = 700 bytes.
            byte[] all = factory.Concat(block).ToArray();
            return ModBusRTU.CRC16(all, all.Length);
        }

        /// <summary>
        /// Блок настроек буфера; основа - блок, прочитанный последним: чего нет в буфере, остается как в приборе.
        /// </summary>
        private byte[] Block()
        {
            // The last block read is the base only when its length matches the current variant.
            // After a change of variant the base is all zeros. toArray0 then overwrites the fields
            // the buffer holds.
            byte[] value = settingsarray != null && settingsarray.Length == BlockSize ? (byte[])settingsarray.Clone() : new byte[BlockSize];
            DevSettingsBuffer.toArray0(ref value);
            return value;
        }

        /// <summary>
        /// struct tm прибора (9 int: секунды ... год - 1900, день недели, дня года, 0).
        /// </summary>
        private static byte[] Tm(DateTime t)
        {
            // Month and day of year are zero-based, the year counts from 1900 and Sunday is day 0,
            // so March gives 2. The nine ints make 36 bytes, or 18 registers.
            int[] tm = { t.Second, t.Minute, t.Hour, t.Day, t.Month - 1, t.Year - 1900, (int)t.DayOfWeek, t.DayOfYear - 1, 0 };
            return tm.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// Настройки: заводской блок (0-43), блок варианта (с 44), CRC и время (2000-2019); CRC сверяется.
        /// </summary>
        private void ReadSettings()
        {
            // Offline there is nothing to read, so the defaults for the variant replace the
            // buffer.
            if (IsNoConnect(CT))
            {
                DevSettingsBuffer = DefaultSettings(CT, DevSettingsBuffer.Factory);
                return;
            }
            // 44 registers are the 88 factory bytes. The block is BlockSize/2 registers, and the
            // 20 registers from data_crc16 are 40 bytes: the CRC word, then the 36-byte time
            // structure from byte 4.
            byte[] factory = ReadRegisters(ModBusMap710b.factory_ads_ofs, 44);
            byte[] block = ReadRegisters(AllSettingsBaseL.SettingsRegister, BlockSize / 2);
            byte[] crc = ReadRegisters(ModBusMap710b.data_crc16, 20);
            AllSettingsBaseL s = convertarraytoDevSystemSettings(factory, block);
            // Only the low CRC word is copied into s.CRC.
            Array.Copy(crc, s.CRC, 2);
            s.strCRC = "0x" + BitConverter.ToUInt16(crc, 0).ToString("X4");
            s.CurrentDtime = crc.getcurentDtime1(4);
            // Saved as the base that Block overlays on the next write or file export.
            settingsarray = block;
            DevSettingsBuffer = s;
            // On a mismatch the buffer is still replaced; the user only gets a warning and
            // work_haserro.
            if (Crc(factory, block) != BitConverter.ToUInt16(crc, 0))
            {
                work_haserro = true;
                AppContext.Instance.ErrorReportMSG("Контрольная сумма настроек не совпадает с CRC прибора " + s.strCRC, "Чтение настроек", MsgType.Warning);
            }
        }

        /// <summary>
        /// Буфер варианта из заводского блока и блока настроек: общие 548 байт, затем поля варианта (ReadTail).
        /// </summary>
        private AllSettingsBaseL convertarraytoDevSystemSettings(byte[] factory, byte[] block)
        {
            // u and f share the offset o, so each call reads the next 4 bytes and the order below
            // is the block layout. The common part is 137 values, 548 bytes, and ReadTail reads
            // the rest for the variant.
            AllSettingsBaseL s = NewSettings(Variant(CT));
            int o = 0;
            uint u() { o += 4; return BitConverter.ToUInt32(block, o - 4); }
            float f() { o += 4; return BitConverter.ToSingle(block, o - 4); }
            // s.Factory must hold at least the 88 bytes read.
            factory.CopyTo(s.Factory, 0);
            s.sn = Sn(factory);
            s.Adress = u(); s.speed = u(); s.dop_adr = u();
            s.type_rs485 = u(); s.time_shift = u(); s.mask_ns_out = u(); s.type_Kv = u(); s.type_TC = u(); s.type_Siz = u();
            s.Kv_Siz = u(); s.time_Calib = u(); s.Tmax_hod = u(); s.SR = u();
            for (int i = 0; i < 4; i++) s.sensT[i] = u();
            foreach (float[] arr in new[] { s.Tnar, s.Tpod, s.Tobr })
                for (int i = 0; i < 6; i++) arr[i] = f();
            s.Tnmin = f(); s.Tpmax = f(); s.Tomax = f(); s.Tpb = f(); s.Tzad = f();
            for (int i = 0; i < 4; i++) s.Tmax[i] = f();
            for (int i = 0; i < 4; i++) s.Tmin[i] = f();
            s.Vl_p = f(); s.Vl_o = f(); s.Kint = f(); s.Kdif = f();
            s.time_regul = u(); s.time_long = u(); s.time_short = u(); s.Tnch = f(); s.Trr = f();
            s.Teco1 = f(); s.Pr1 = u(); s.type_Eco1 = u(); s.start_Eco1 = u(); s.stop_Eco1 = u();
            s.Teco2 = f(); s.Pr2 = u(); s.type_Eco2 = u();
            s.Teco4 = f(); s.Pr4 = u(); s.type_Eco4 = u(); s.start_Eco4 = u(); s.stop_Eco4 = u();
            for (int i = 0; i < 16; i++) s.Teco3[i] = f();
            foreach (uint[] arr in new[] { s.Pr3, s.start_Eco3, s.stop_Eco3 })
                for (int i = 0; i < 16; i++) arr[i] = u();
            s.KvMax = f(); s.KvMin = f(); s.KvAv = f();
            ReadTail(s, u, f);
            // Copies of the connection parameters exactly as read from the device.
            s.Prev_Adress = s.Adress;
            s.Prev_speed = s.speed;
            s.Prev_dop_adr = s.dop_adr;
            s.Prev_type_rs485 = s.type_rs485;
            return s;
        }

        /// <summary>
        /// Запись частей блока с NeedRecorded (часть 9, заводской номер, - командой 22), затем чтение и сверка CRC;
        /// onlyConnect - только часть 0 (адрес, скорость, доп. адрес).
        /// </summary>
        private void WriteSettings(bool onlyConnect)
        {
            // value is passed by ref to SplitbyWtritepart, and the expected CRC below is computed
            // from value after splitting.
            AllSettingsBaseL s = DevSettingsBuffer;
            byte[] value = Block();
            foreach (WritePart part in s.SplitbyWtritepart(ref value))
            {
                // In connect-only mode every part except part 0 is skipped; otherwise only parts
                // marked NeedRecorded are written.
                if (onlyConnect ? part.Num != 0 : !part.NeedRecorded) continue;
                // Part 9 goes as command 22, not as a register write. A failed write throws
                // through MSG and leaves the later parts unwritten.
                if (part.Num == 9) SendSerNum(s.sn);
                else if (!InOutProtocol.WriteMassiveNotReopen(part.WriteOffset, part.part, true)) MSG(InOutProtocol);
            }
            // A connect-only write ends here, with no read-back or CRC check.
            if (onlyConnect) return;
            // Computed before ReadSettings replaces the buffer. It uses the buffer's serial number
            // placed into the factory block, which is what the device should now hold.
            ushort expected = Crc(FactoryWithSn(s), value);
            // ReadSettings makes its own CRC check, so a bad write can raise two warnings.
            ReadSettings();
            if (BitConverter.ToUInt16(DevSettingsBuffer.CRC, 0) != expected)
            {
                work_haserro = true;
                AppContext.Instance.ErrorReportMSG("Контрольная сумма записанных настроек не совпадает с CRC прибора " + DevSettingsBuffer.strCRC,
                    "Запись настроек", MsgType.Warning);
            }
            else StatusBar("Запись настроек завершена, CRC " + DevSettingsBuffer.strCRC);
        }

        /// <summary>
        /// Файл настроек WorkFileName: заголовок File710* варианта и образ регистров 0 - слово CRC и 2000-2019 (см. FileWorkProtocolPCU).
        /// </summary>
        private void CreateSettingsFile()
        {
            // The image holds registers from 0 up to time_mk_bcd, 2 bytes each, with unused bytes
            // set to 0xFF. The factory block goes at 0 and the settings block follows at byte 88,
            // register 44.
            byte[] factory = FactoryWithSn(DevSettingsBuffer);
            byte[] block = Block();
            byte[] data = Enumerable.Repeat((byte)0xFF, ModBusMap710b.time_mk_bcd * 2).ToArray();
            factory.CopyTo(data, 0);
            block.CopyTo(data, factory.Length);
            // The CRC is stored as a 4-byte uint straight after the block; for variant _24 that is
            // byte 88 + 612 = 700, register 350. It is also stored at data_crc16.
            byte[] crc = BitConverter.GetBytes((uint)Crc(factory, block));
            crc.CopyTo(data, factory.Length + block.Length);
            crc.CopyTo(data, ModBusMap710b.data_crc16 * 2);
            Tm(DevSettingsBuffer.CurrentDtime).CopyTo(data, ModBusMap710b.time_mk * 2);
            // Indexed by Variant, so the header type matches the block size written.
            ConnectionType type = new[] { ConnectionType.File710, ConnectionType.File710Old, ConnectionType.File710_2, ConnectionType.File710_23, ConnectionType.File710_24 }[Variant(CT)];
            File.WriteAllBytes(WorkFileName, FileWorkProtocolPCU.CreateHeader(type).Concat(data).ToArray());
        }

        #endregion

        #region Текущие значения

        /// <summary>
        /// Текущие значения, регистры 2000-2137.
        /// </summary>
        private void ReadCurrent()
        {
            // 138 registers from data_crc16 are 276 bytes. f and u turn a register address into a
            // byte offset as (reg - data_crc16) * 2; register data_crc16 + 10 is byte 20. Every
            // current_* address must lie within the range read.
            byte[] v = ReadRegisters(ModBusMap710b.data_crc16, 138);
            float f(int reg) { return BitConverter.ToSingle(v, (reg - ModBusMap710b.data_crc16) * 2); }
            uint u(int reg) { return BitConverter.ToUInt32(v, (reg - ModBusMap710b.data_crc16) * 2); }
            CurrentValue710 c = new CurrentValue710 { time_mk = v.getcurentDtime1(4) };
            for (int i = 0; i < 4; i++)
            {
                // Each channel value is a 4-byte value, so channel i is 2 registers after channel
                // i - 1.
                c.R_ch[i] = f(ModBusMap710b.current_R_ch + 2 * i);
                c.Ti[i] = f(ModBusMap710b.current_Ti + 2 * i);
                c.T[i] = f(ModBusMap710b.current_T + 2 * i);
            }
            c.Kvi = f(ModBusMap710b.current_Kvi);
            c.Vi = f(ModBusMap710b.current_Vi);
            c.st_vlv = u(ModBusMap710b.current_st_vlv);
            c.status = u(ModBusMap710b.current_status);
            c.vlv_timer = u(ModBusMap710b.current_vlv_timer);
            c.Thod = u(ModBusMap710b.current_Thod);
            c.Kv = f(ModBusMap710b.current_Kv);
            c.ns_mask = u(ModBusMap710b.current_ns_mask);
            c.last_ns = u(ModBusMap710b.current_last_ns);
            c.set_ns = u(ModBusMap710b.current_set_ns);
            c.reset_ns = u(ModBusMap710b.current_reset_ns);
            // A fresh object, so Hz and offset_2 from an earlier GetFCurValue are lost until
            // ReadFactory runs again.
            BufferCurrent = c;
        }

        /// <summary>
        /// Заводские настройки (0-43), тип СИЗ и время хода (60-67), кварц и режим (2800-2805).
        /// </summary>
        private void ReadFactory()
        {
            // The three reads are 88, 16 and 12 bytes. In the quartz block, Hz is at byte 0,
            // offset_2 at 4 and Mode at 8, matching registers 2800, 2802 and 2804.
            byte[] factory = ReadRegisters(ModBusMap710b.factory_ads_ofs, 44);
            byte[] conf = ReadRegisters(ModBusMap710b.general_conf_type_Siz, 8);
            byte[] quartz = ReadRegisters(current_Hz, 6);
            FactorySettings710 fs = new FactorySettings710
            {
                k_K = BitConverter.ToSingle(factory, ModBusMap710b.factory_k_K * 2),
                k_B = BitConverter.ToSingle(factory, ModBusMap710b.factory_k_B * 2),
                k_KT = BitConverter.ToSingle(factory, factory_k_KT * 2),
                k_BT = BitConverter.ToSingle(factory, factory_k_BT * 2),
                SN = Sn(factory),
                btype_Siz = BitConverter.ToUInt32(conf, 0) != 0,
                Tmax_hod = BitConverter.ToInt32(conf, (ModBusMap710b.general_conf_Tmax_hod - ModBusMap710b.general_conf_type_Siz) * 2),
                Mode = BitConverter.ToInt32(quartz, 8)
            };
            // The first five floats of the factory block, bytes 0-19.
            for (int i = 0; i < 5; i++) fs.ads_ofs[i] = BitConverter.ToSingle(factory, i * 4);
            for (int i = 0; i < 4; i++) fs.Rref[i] = BitConverter.ToSingle(factory, ModBusMap710b.factory_Rref * 2 + i * 4);
            FSettings = fs;
            // BufferCurrent must already exist, which the GetFCurValue job ensures by calling
            // ReadCurrent first.
            BufferCurrent.Hz = BitConverter.ToUInt32(quartz, 0);
            BufferCurrent.offset_2 = BitConverter.ToUInt32(quartz, 4);
        }

        #endregion

        #region Команды и часы

        /// <summary>
        /// Протокол прибора; файл или без связи - отказ в протоколе (его читают страницы) и исключение с ним.
        /// </summary>
        private MDevProtocolPCU Device()
        {
            // For a file or offline connection it writes ERRNO -5, the message and HasError into
            // the protocol, then throws. Quiet jobs therefore only set work_haserro.
            if (InOutProtocol is MDevProtocolPCU bus) return bus;
            InOutProtocol.ERRNO = -5;
            InOutProtocol.BusStatus = "Команда выполняется только на приборе: подключитесь к прибору";
            InOutProtocol.HasError = true;
            throw new Exception(InOutProtocol.BusStatus);
        }

        /// <summary>
        /// Команда code с параметрами value (float) и num (uint) в блок 3000.
        /// </summary>
        private void Command(int code, float value = 0, int num = 0)
        {
            // A false result from fCMD throws through MSG, so the status text appears only after a
            // command is accepted.
            if (!Device().fCMD(code, value, num)) MSG(InOutProtocol);
            StatusBar("Команда отправлена на прибор");
        }

        /// <summary>
        /// Команда 22: заводской номер (до 12 байт cp1251).
        /// </summary>
        private void SendSerNum(string sn)
        {
            // 16 bytes: uint 22 at offset 0, then up to 12 bytes of cp1251 text from offset 4,
            // with the rest zero. A null number sends all zeros. It writes through InOutProtocol
            // without the Device() check.
            byte[] block = new byte[16];
            BitConverter.GetBytes(22u).CopyTo(block, 0);
            byte[] text = Encoding.GetEncoding(1251).GetBytes(sn ?? string.Empty);
            Array.Copy(text, 0, block, 4, Math.Min(12, text.Length));
            if (!InOutProtocol.WriteMassiveNotReopen(MDevProtocolPCU.CommandRegister, block, true)) MSG(InOutProtocol);
            StatusBar("Новый заводской номер отправлен на прибор");
        }

        /// <summary>
        /// Время прибора (struct tm в 2002); назад - NeedsetCMD2 (архивы удалить).
        /// </summary>
        private void SetTime(DateTime time)
        {
            // The device clock is read before writing; NeedsetCMD2 becomes true only when the new
            // time is earlier.
            NeedsetCMD2 = time < ReadRegisters(ModBusMap710b.time_mk, 18).getcurentDtime1(0);
            if (!InOutProtocol.WriteMassiveNotReopen(ModBusMap710b.time_mk, Tm(time), true)) MSG(InOutProtocol);
            // Updated only after the write succeeds, because a failed write throws through MSG.
            DevSettingsBuffer.CurrentDtime = time;
        }

        #endregion

        #region Архивы

        /// <summary>
        /// Архив ТМ-710: тип в запросе архива (команда 40), длина записи, листы в образе, регистры номеров последней
        /// и первой записи (см. FileWorkProtocolPCU).
        /// </summary>
        private sealed class Arch
        {
            /// <summary>
            /// Archive type code passed to GetArhive.
            /// </summary>
            public byte Type;
            /// <summary>
            /// Record length in bytes.
            /// </summary>
            public int Length;
            /// <summary>
            /// First page of the area in the image, and its number of pages.
            /// </summary>
            public int Page, Pages;
            /// <summary>
            /// Register of the last record number; the first record number follows 2 registers
            /// later.
            /// </summary>
            public ushort Pointers;
        }

        /// <summary>
        /// Hour: 76-byte records on pages 1024-1407. 1024 + 384 = 1408 is where NS starts.
        /// </summary>
        private static readonly Arch Hour = new Arch { Type = 1, Length = 76, Page = 1024, Pages = 384, Pointers = ModBusMap710b.p_adr_hour };
        /// <summary>
        /// NS: 16-byte records; 1408 + 112 = 1520 is where JAS starts.
        /// </summary>
        private static readonly Arch NS = new Arch { Type = 2, Length = 16, Page = 1408, Pages = 112, Pointers = ModBusMap710b.p_adr_ns };
        /// <summary>
        /// JAS: 32-byte records on 112 pages from 1520.
        /// </summary>
        private static readonly Arch JAS = new Arch { Type = 0, Length = 32, Page = 1520, Pages = 112, Pointers = ModBusMap710b.p_adr_gs };

        private static DateTime Date(byte[] record)
        {
            // Every record begins with its date at byte 0.
            return FileWorkProtocolPCU.ToDate(record, 0);
        }

        /// <summary>
        /// mode 0 - архив целиком, 1 - в диапазоне Start-Stop, 2 - диапазон (даты первой и последней записи).
        /// </summary>
        private void ReadArchive(Arch a, int mode)
        {
            NeedVisibleProgress = true;
            StatusBar("Чтение архива...");
            // The Arch instances are compared by reference to pick the date fields for the
            // archive.
            DateTime start = a == Hour ? StartHour : a == NS ? StartNS : StartJAS;
            DateTime stop = a == Hour ? StopHour : a == NS ? StopNS : StopJAS;
            List<byte[]> records = new List<byte[]>();
            // Any exception, including those from MSG, is swallowed here and only sets
            // work_haserro; records read so far are kept.
            try
            {
                if (InOutProtocol is MDevProtocolPCU)
                {
                    if (mode == 2) DevEnds(a, records);
                    else DevRecords(a, mode == 1 ? start : (DateTime?)null, stop, records);
                }
                else
                {
                    List<byte[]> ring = FileRing(a);
                    // First and last record of the ring. Skip(1) stops a one-record ring from
                    // yielding the same record twice.
                    if (mode == 2) records.AddRange(ring.Take(1).Concat(ring.Skip(1).TakeLast(1)));
                    else records.AddRange(ring.Where(r => mode == 0 || Date(r) >= start && Date(r) <= stop));
                }
            }
            catch (Exception)
            {
                work_haserro = true;
            }
            // The no-records message is shown only when no error occurred.
            if (records.Count == 0 && !work_haserro)
                AppContext.Instance.ErrorReportMSG("Чтение архива завершено \nЗаписей нет.", "", MsgType.Info);
            if (mode == 2)
            {
                // An empty range query counts as an error and leaves the Start/Stop dates
                // unchanged.
                if (records.Count == 0) { work_haserro = true; return; }
                DateTime first = Date(records[0]), last = Date(records[records.Count - 1]);
                if (a == Hour) { StartHour = first; StopHour = last; }
                else if (a == NS) { StartNS = first; StopNS = last; }
                else { StartJAS = first; StopJAS = last; }
                return;
            }
            // The buffer is replaced even when the list is empty or was cut short by an error.
            if (a == Hour) HourArhivBuffer = records.Select(FileWorkProtocolPCU.convertarraytoHour710).ToList();
            else if (a == NS) NSArhivBuffer = records.Select(FileWorkProtocolPCU.convertarraytoNS710).ToList();
            else AdmEventsArhivBuffer = records.Select(FileWorkProtocolPCU.convertarraytoAdmEvents710).ToList();
            StatusBar("Чтение архива завершено, считано " + records.Count + " записей");
        }

        /// <summary>
        /// Записи прибора с первой (или первой с from) по последнюю (или по stop); нет записей - ERRNO -4.
        /// </summary>
        private void DevRecords(Arch a, DateTime? from, DateTime stop, List<byte[]> res)
        {
            // Code 2 fetches the last record, whose date sets the progress maximum. The first
            // record then comes from code 1 with a start date or code 3 without, and is skipped if
            // there is no last record.
            byte[] last = InOutProtocol.GetArhive(null, 2, a.Type);
            byte[] rec = last == null ? null : InOutProtocol.GetArhive(from, (ushort)(from.HasValue ? 1 : 3), a.Type);
            if (rec != null)
            {
                // Progress runs between the first and last dates as OLE Automation values.
                Min = Date(rec).ToOADate();
                Max = Date(last).ToOADate();
                AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(),
                    new ElementEventArgs(new ArchProgressParam(Min, Max, NeedVisibleProgress, 0)));
            }
            // Stops at a null record, at cancellation, or, only in the bounded read, at the first
            // record dated after stop; the whole-archive read ignores stop.
            while (rec != null && !(from.HasValue && Date(rec) > stop) && !WorkProc.CancellationPending)
            {
                res.Add(rec);
                Current = Date(rec).ToOADate();
                iCount = res.Count;
                // Code 4 fetches the next record.
                rec = InOutProtocol.GetArhive(null, 4, a.Type);
            }
            // A null record with ERRNO -4 is the normal end or an empty archive; any other failure
            // throws. A loop ended by stop or cancellation skips this check.
            if (rec == null && InOutProtocol.ERRNO != -4) MSG(InOutProtocol);
        }

        /// <summary>
        /// Первая и последняя запись прибора.
        /// </summary>
        private void DevEnds(Arch a, List<byte[]> res)
        {
            // The first record is requested only if a last record exists.
            byte[] last = InOutProtocol.GetArhive(null, 2, a.Type);
            byte[] first = last == null ? null : InOutProtocol.GetArhive(null, 3, a.Type);
            // ERRNO -4 means no records and leaves the list empty; any other failure throws.
            if (first == null && InOutProtocol.ERRNO != -4) MSG(InOutProtocol);
            if (first != null) res.AddRange(new[] { first, last });
        }

        /// <summary>
        /// Записи кольца образа от первой до последней (номера - в регистрах Pointers).
        /// </summary>
        private List<byte[]> FileRing(Arch a)
        {
            // Two uints: the last record number at byte 0, the first at byte 4.
            byte[] pointers = ReadRegisters(a.Pointers, 4);
            uint last = BitConverter.ToUInt32(pointers, 0), first = BitConverter.ToUInt32(pointers, 4);
            List<byte[]> res = new List<byte[]>();
            // uint.MaxValue as the first record number marks an empty ring, and no pages are read.
            if (first == uint.MaxValue) return res;
            byte[] area = new byte[a.Pages * FileWorkProtocolPCU.SheetSize];
            for (int p = 0; p < a.Pages; p++)
            {
                byte[] sheet = InOutProtocol.GetSheetNOC((ushort)(a.Page + p));
                // Checked after each sheet, so the first failed page throws through MSG.
                if (InOutProtocol.HasError) MSG(InOutProtocol);
                sheet.CopyTo(area, p * FileWorkProtocolPCU.SheetSize);
            }
            // Records do not cross 4096-byte blocks: hour fits 4096 / 76 = 53 per block with 68
            // bytes unused, NS 256 and JAS 128. capacity counts slots in whole blocks only.
            int perBlock = 4096 / a.Length, capacity = area.Length / 4096 * perBlock;
            // Walks from the first record and wraps modulo capacity. It stops after the last
            // record, or after capacity records if the last number is never reached.
            for (uint s = first; res.Count < capacity; s = (uint)((s + 1) % capacity))
            {
                // Slot s lies in block s / perBlock at slot s % perBlock; hour record 60 is block
                // 1, slot 7, byte 4096 + 532 = 4628.
                int at = (int)s / perBlock * 4096 + (int)s % perBlock * a.Length;
                // The range operator copies the record into a new array.
                res.Add(area[at..(at + a.Length)]);
                if (s == last) break;
            }
            return res;
        }

        #endregion
    }
}
