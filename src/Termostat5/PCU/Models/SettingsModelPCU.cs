/*
 * Backs the БУН pump and sensor pages through driver jobs and the driver's DevSettingsBuffer. A
 * finished settings read is spread over four plain values, two pump rows and five sensor rows.
 * Apply copies edits back into the same buffer before a device write or a file save. Completed
 * chains the jobs: a copy leads to a settings read, a settings read refills the pages, a device
 * write triggers a fresh read, and a file save posts a status-bar message. Writing and saving
 * refuse to run while the pump list is empty, because Apply indexes the two rows built by Fill.
 */
namespace Termostat5.PCU.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using Microsoft.Win32;
    using Termostat.Common.DATA.PCU;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers.PCU.Drivers;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Настройки БУН для страниц насосов и датчиков: чтение, запись в прибор, сохранение в файл (DriverPCU.DevSettingsBuffer).
    /// </summary>
    public class SettingsModelPCU : PcuJobModel
    {
        private string _Info;
        private ObservableCollection<PumpSettingsPCU> _Pumps = new ObservableCollection<PumpSettingsPCU>();
        private ObservableCollection<SensorSettingsPCU> _Sensors = new ObservableCollection<SensorSettingsPCU>();

        public SettingsModelPCU(int __point) : base(__point)
        {
        }

        /// <summary>
        /// Заводской номер, версия, адрес, скорость и CRC прочитанных настроек
        /// </summary>
        public string Info
        {
            get { return _Info; }
            set { _Info = value; OnPropertyChanged(() => Info); }
        }

        /// <summary>
        /// These four properties do not notify by themselves, so Fill raises their change events
        /// explicitly.
        /// </summary>
        public uint OutMng { get; set; }
        public uint SysMng { get; set; }
        public uint TimePump { get; set; }
        public uint TimeRestart { get; set; }

        public ObservableCollection<PumpSettingsPCU> Pumps
        {
            get { return _Pumps; }
            set { _Pumps = value; OnPropertyChanged(() => Pumps); }
        }

        public ObservableCollection<SensorSettingsPCU> Sensors
        {
            get { return _Sensors; }
            set { _Sensors = value; OnPropertyChanged(() => Sensors); }
        }

        /// <summary>
        /// Прочитать настройки (копия данных прибора или файла, затем настройки)
        /// </summary>
        public void Read()
        {
            // Without a connection (the three noConnect types) the settings are read at once.
            // Otherwise the device or file data is copied first, and Completed then starts the
            // settings read.
            ConnectionType type = getDriver().InOutProtocol.Device.CT;
            if (type == ConnectionType.noConnect || type == ConnectionType.noConnect_ || type == ConnectionType.noConnect_24)
                Start(WorkProc_Type.SysSettigs, d => d.GetSettings());
            else
                Start(WorkProc_Type.Copy_To, d => d.CopyTo());
        }

        /// <summary>
        /// Записать настройки в прибор
        /// </summary>
        public void Write()
        {
            // An empty pump list means the pages were never filled, and Apply indexes Pumps[0] and
            // Pumps[1].
            if (Pumps.Count == 0)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Сначала прочитайте настройки", "Настройки БУН", MsgType.Warning);
                return;
            }
            // Apply overwrites only the fields the pages cover; the rest of DevSettingsBuffer
            // keeps its current values.
            Apply(driver.DevSettingsBuffer);
            Start(WorkProc_Type.SaveToDev, d => d.SetSetting());
        }

        /// <summary>
        /// Сохранить настройки в файл
        /// </summary>
        public void SaveToFile()
        {
            if (Pumps.Count == 0)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Сначала прочитайте настройки", "Настройки БУН", MsgType.Warning);
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog { Title = "Сохранение настроек БУН", Filter = "Настройки БУН (*.cfg)|*.cfg|Все файлы (*.*)|*.*", FileName = "БУН.cfg" };
            // Cancelling the dialog leaves the buffer and the driver untouched.
            if (dialog.ShowDialog() != true) return;
            // An existing file with the chosen name is removed before the job writes the new one.
            if (File.Exists(dialog.FileName)) File.Delete(dialog.FileName);
            Apply(driver.DevSettingsBuffer);
            // The chosen name is given to the driver before the job starts, and Completed reads it
            // back for the status message.
            driver.WorkFileName = dialog.FileName;
            Start(WorkProc_Type.SaveToFile, d => d.CreateFile());
        }

        /// <summary>
        /// Значения страниц в буфер настроек драйвера
        /// </summary>
        protected void Apply(AllSettingsPCUL s)
        {
            s.out_mng = OutMng;
            s.sys_mng = SysMng;
            s.time_pump = TimePump;
            s.time_restart = TimeRestart;
            // Only the first two rows are copied, matching the rows N = 1 and N = 2 that Fill
            // creates in that order.
            PumpSettingsPCU p1 = Pumps[0], p2 = Pumps[1];
            s.Pump1_regim = p1.Regim; s.Pump1_reg_auto = p1.RegAuto; s.Pump1_ctrl_alarm = p1.CtrlAlarm; s.Pump1_ctrl_start = p1.CtrlStart;
            s.Pump1_Tctrl = p1.Tctrl; s.Pump1_Tstart = p1.Tstart; s.Pump1_Tmsiz = p1.Tmsiz; s.Pump1_Р1 = p1.P1; s.Pump1_Р2 = p1.P2;
            s.Pump2_regim = p2.Regim; s.Pump2_reg_auto = p2.RegAuto; s.Pump2_ctrl_alarm = p2.CtrlAlarm; s.Pump2_ctrl_start = p2.CtrlStart;
            s.Pump2_Tctrl = p2.Tctrl; s.Pump2_Tstart = p2.Tstart; s.Pump2_Tmsiz = p2.Tmsiz; s.Pump2_Р1 = p2.P1; s.Pump2_Р2 = p2.P2;
            foreach (SensorSettingsPCU sensor in Sensors)
            {
                // A sensor's N is one-based, so the row with N = 3 writes index 2 of each sensor
                // array.
                s.Sensors_type[sensor.N - 1] = sensor.Type;
                s.Sensors_inp[sensor.N - 1] = sensor.Inp;
                s.Sensors_Pmin[sensor.N - 1] = sensor.Pmin;
                s.Sensors_Pmax[sensor.N - 1] = sensor.Pmax;
                s.Sensors_Pabs[sensor.N - 1] = sensor.Pabs;
            }
        }

        /// <summary>
        /// Буфер настроек драйвера на страницы
        /// </summary>
        protected void Fill(AllSettingsPCUL s)
        {
            // Info is built from the buffer's header fields: serial number, version, address,
            // speed and CRC text.
            Info = string.Format("Заводской номер {0}, версия {1}, адрес {2}, скорость {3}, CRC {4}", s.sn, s.vers, s.Adress, s.speed, s.strCRC);
            OutMng = s.out_mng; OnPropertyChanged(() => OutMng);
            SysMng = s.sys_mng; OnPropertyChanged(() => SysMng);
            TimePump = s.time_pump; OnPropertyChanged(() => TimePump);
            TimeRestart = s.time_restart; OnPropertyChanged(() => TimeRestart);
            // New collections replace the old ones, so bound tables get a single property-change
            // notice through the setter.
            Pumps = new ObservableCollection<PumpSettingsPCU>
            {
                new PumpSettingsPCU { N = 1, Regim = s.Pump1_regim, RegAuto = s.Pump1_reg_auto, CtrlAlarm = s.Pump1_ctrl_alarm, CtrlStart = s.Pump1_ctrl_start,
                    Tctrl = s.Pump1_Tctrl, Tstart = s.Pump1_Tstart, Tmsiz = s.Pump1_Tmsiz, P1 = s.Pump1_Р1, P2 = s.Pump1_Р2 },
                new PumpSettingsPCU { N = 2, Regim = s.Pump2_regim, RegAuto = s.Pump2_reg_auto, CtrlAlarm = s.Pump2_ctrl_alarm, CtrlStart = s.Pump2_ctrl_start,
                    Tctrl = s.Pump2_Tctrl, Tstart = s.Pump2_Tstart, Tmsiz = s.Pump2_Tmsiz, P1 = s.Pump2_Р1, P2 = s.Pump2_Р2 }
            };
            ObservableCollection<SensorSettingsPCU> sensors = new ObservableCollection<SensorSettingsPCU>();
            // Five sensor rows are built from array indexes 0 to 4 and numbered 1 to 5, which
            // matches the N - 1 indexing in Apply.
            for (int i = 0; i < 5; i++)
                sensors.Add(new SensorSettingsPCU { N = i + 1, Type = s.Sensors_type[i], Inp = s.Sensors_inp[i], Pmin = s.Sensors_Pmin[i], Pmax = s.Sensors_Pmax[i], Pabs = s.Sensors_Pabs[i] });
            Sensors = sensors;
        }

        protected override void Completed(WorkProc_Type job)
        {
            switch (job)
            {
                // This is the second step of Read over a connection: the copied data is now read
                // as settings.
                case WorkProc_Type.Copy_To:
                    Start(WorkProc_Type.SysSettigs, d => d.GetSettings());
                    break;
                case WorkProc_Type.SysSettigs:
                    // The settings read has filled DevSettingsBuffer, and its contents are now
                    // spread over the pages.
                    Fill(driver.DevSettingsBuffer);
                    break;
                case WorkProc_Type.SaveToDev:
                    // After a device write, the settings are read again so the pages show what the
                    // device holds.
                    Read();
                    break;
                case WorkProc_Type.SaveToFile:
                    // The status-bar message names the file held in WorkFileName.
                    Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new UEventPools.ElementEventArgs("Файл настроек сохранен: " + driver.WorkFileName));
                    break;
            }
        }
    }
}
