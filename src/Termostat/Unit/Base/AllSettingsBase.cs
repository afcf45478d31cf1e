using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using IxneTra.GUI.Forms;
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Interfaces;
using UEventPools;
using Unversal.Interfaces;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Unit.Base
{
    /// <summary>
    /// Модель настроек прибора: чтение, запись, сохранение в файл, новый документ и печать через драйвер ТМ-710
    /// (его DevSettingsBuffer), признак ошибки значений.
    /// </summary>
    public abstract class AllSettingsBase : BaseModel
    {
        protected BaseDriver wDriver;
        protected BackgroundWorker _BWorker;
        protected PasportReport PR;
        protected string filenamex = "Настройки ТМ-710 #.dat";
        protected bool wassave;
        protected bool needupdate;
        protected int Command;
        private Economy _economy;
        private bool _NeedWait;
        private bool _WaitText;
        private bool _isnblock;
        private bool _HasError;
        /// <summary>
        /// Загружены стандартные настройки (Новый): в прибор пишутся все части настроек.
        /// </summary>
        private bool isnew;

        protected AllSettingsBase()
        {
            // This virtual call runs before any derived constructor body. An override of OnCreate
            // sees derived field initializers but none of the assignments made in the derived
            // constructor.
            OnCreate();
        }

        protected virtual void OnCreate()
        {
        }

        public Economy economy
        {
            get { return _economy; }
            set { _economy = value; OnPropertyChanged(() => economy); }
        }

        public bool NeedWait
        {
            get { return _NeedWait; }
            set { _NeedWait = value; OnPropertyChanged(() => NeedWait); }
        }

        public bool WaitText
        {
            get { return _WaitText; }
            set { _WaitText = value; OnPropertyChanged(() => WaitText); }
        }

        /// <summary>
        /// Команды доступны (драйвер не занят заданием модели).
        /// </summary>
        public bool isnblock
        {
            get { return _isnblock; }
            set { _isnblock = value; OnPropertyChanged(() => isnblock); }
        }

        public int PeriodValue { get; set; }

        /// <summary>
        /// В значениях есть ошибки.
        /// </summary>
        public bool HasError
        {
            get { return _HasError; }
            set { _HasError = value; OnPropertyChanged(() => HasError); }
        }

        protected virtual bool HasvalError()
        {
            return false;
        }

        /// <summary>
        /// Образ настроек прибора из значений модели (factory - заводской блок).
        /// </summary>
        public abstract AllSettingsBaseL toLigth(byte[] factory);

        /// <summary>
        /// Значения модели из образа, прочитанного драйвером (прибор, файл, стандартные настройки).
        /// </summary>
        public virtual void FromLigthBuffer(AllSettingsBaseL buffer)
        {
        }

        /// <summary>
        /// Прочитать настройки.
        /// </summary>
        public virtual void Read()
        {
            if (!Start()) return;
            Command = 1;
            ((DriverBase710)wDriver).GetSettings();
        }

        /// <summary>
        /// Записать в прибор измененные части настроек.
        /// </summary>
        public virtual void Write()
        {
            if (HasvalError())
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Поля содержат ошибки", "Запись настроек", MsgType.Warning);
                return;
            }
            // Write needs a prior read. The factory block and the connection parameters below are
            // taken from the buffer the driver last filled.
            AllSettingsBaseL read = ((DriverBase710)getDriver(0)).DevSettingsBuffer;
            if (read == null)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Сначала прочитайте настройки", "Запись настроек", MsgType.Warning);
                return;
            }
            // Start runs after the validation checks, so a rejected write leaves no handler
            // subscribed.
            if (!Start()) return;
            AllSettingsBaseL buffer = toLigth(read.Factory);
            // After standard settings were loaded, the first nine change flags are all set so that
            // every part is written. HasChanged must hold at least nine entries.
            if (isnew) Array.Fill(buffer.HasChanged, true, 0, 9);
            // The Prev_* connection values come from the read buffer, not from the model, so the
            // driver receives the values the device reported.
            buffer.Prev_Adress = read.Prev_Adress;
            buffer.Prev_speed = read.Prev_speed;
            buffer.Prev_dop_adr = read.Prev_dop_adr;
            buffer.Prev_type_rs485 = read.Prev_type_rs485;
            ((DriverBase710)wDriver).DevSettingsBuffer = buffer;
            Command = 2;
            wDriver.SetSetting();
        }

        /// <summary>
        /// Берет драйвер ТМ-710 и ждет окончания его задания; false - драйвер занят.
        /// </summary>
        protected bool Start()
        {
            wDriver = getDriver(0);
            // This only checks the busy flag and returns false at once. It never waits for the
            // driver.
            if (wDriver.WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку позже", "", MsgType.Warning);
                return false;
            }
            // Commands stay blocked until the completion handler sets isnblock back to true. It
            // does so on success, on error and on cancellation.
            isnblock = false;
            // The handler unsubscribes itself when the job completes. Every successful Start must
            // therefore be followed by exactly one driver job, or the handler fires on some later
            // job.
            wDriver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            return true;
        }

        /// <summary>
        /// Сохранить настройки модели в файл (filenamex с номером num) в выбранном каталоге.
        /// </summary>
        public virtual void SaveAS(int num)
        {
            // "#" is replaced with the number, so for num 3 the file name is "Настройки ТМ-710
            // 3.dat".
            string filename = filenamex.Replace("#", num.ToString());
            FolderBrowserDialog saveDlg = new FolderBrowserDialog();
            saveDlg.Description = "Сохранение файла";
            saveDlg.SelectedPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            if (saveDlg.ShowDialog() != DialogResult.OK)
                return;
            string fn = Path.Combine(saveDlg.SelectedPath, filename);
            if (File.Exists(fn))
            {
                if (!Singleton<AppContext>.Instance.ErrorReportMSG("Файл с именем " + filename + " существует в указанном каталоге.\nПерезаписать файл?", "Файл настроек", MsgType.ASK))
                    return;
            }
            // Start runs only after both dialogs, so cancelling either one leaves the driver
            // untouched.
            if (!Start()) return;
            // File.Delete does not throw for a missing file. At this point an existing file has
            // already been approved for overwrite.
            File.Delete(fn);
            wDriver.WorkFileName = fn;
            Command = 5;
            AllSettingsBaseL read = ((DriverBase710)wDriver).DevSettingsBuffer;
            AllSettingsBaseL buffer = toLigth(read.Factory);
            // Without a connection the buffer keeps the Prev_* values produced by toLigth.
            if (wDriver.InOutProtocol.Device.CT != ConnectionType.noConnect)
            {
                buffer.Prev_Adress = read.Prev_Adress;
                buffer.Prev_speed = read.Prev_speed;
                buffer.Prev_dop_adr = read.Prev_dop_adr;
                buffer.Prev_type_rs485 = read.Prev_type_rs485;
            }
            ((DriverBase710)wDriver).DevSettingsBuffer = buffer;
            wDriver.CreateFile();
        }

        /// <summary>
        /// Новый документ: стандартные настройки от драйвера.
        /// </summary>
        public virtual void CreateNew()
        {
            if (!Singleton<AppContext>.Instance.ErrorReportMSG("Нажата кнопка установки стандартных настроек(новый документ).\nВсе не сохраненные изменения будут потеряны\n\nПродолжить?", "", MsgType.Question))
                return;
            if (!Start()) return;
            needupdate = true;
            // The loading event is fired before the driver job starts. wassave is cleared because
            // the defaults are not saved anywhere yet.
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onSettingsLoading.ToString(), new ElementEventArgs(true));
            wassave = false;
            wDriver.LoadDefaultSettings();
        }

        public virtual void Print()
        {
        }

        protected abstract DataSet EconomyDS();
        protected abstract DataSet GraphDS();
        protected abstract DataSet ValveServiceDS();
        protected abstract DataSet ValveControlDS();
        protected abstract DataSet CreateShemaDS();
        protected abstract DataSet CreateBaseDS();

        protected BaseDriver getDriver(int point)
        {
            // point indexes DevDrivers of the current connection. Index 0 is the ТМ-710 driver
            // cast to DriverBase710 above.
            IConnection connection = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            return (BaseDriver)connection.DevDrivers[point];
        }

        /// <summary>
        /// Задание драйвера окончено: прочитанные, стандартные или записанные настройки - в модель; ошибка задания
        /// (о ней драйвер уже сообщил) - модель остается как была.
        /// </summary>
        protected virtual void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unsubscribing first pairs this handler with the single job started by Start.
            wDriver.WorkProc.RunWorkerCompleted -= WorkProc_RunWorkerCompleted;
            isnblock = true;
            if (e.Error != null || e.Cancelled)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG(e.Error != null ? e.Error.Message : "Выполнение прервано", "Настройки", MsgType.Error);
                return;
            }
            // A job error from the driver has already been reported, so the model keeps its
            // values.
            if (((DriverBase710)wDriver).work_haserro) return;
            string text = "Файл настроек сохранен";
            // Only read, default and write jobs refresh the model. A file save keeps the "Файл
            // настроек сохранен" text.
            if (e.Result is WorkProc_Type.SysSettigs or WorkProc_Type.LoadDefaultSettings or WorkProc_Type.SaveToDev)
            {
                FromLigthBuffer(((DriverBase710)wDriver).DevSettingsBuffer);
                // A read or a write clears isnew, so the next Write sends only the changed parts.
                isnew = e.Result is WorkProc_Type.LoadDefaultSettings;
                HasError = HasvalError();
                text = e.Result is WorkProc_Type.SaveToDev ? "Настройки записаны" : "Настройки загружены";
            }
            // wassave is true only after a write to the device or to a file.
            wassave = e.Result is WorkProc_Type.SaveToDev or WorkProc_Type.SaveToFile;
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), new ElementEventArgs(text));
        }

        protected void Base_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            HasError = HasvalError();
        }

        protected virtual void SelectedId_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Схема сменилась (значение события - отопление).
        /// </summary>
        protected virtual void OnShem_Changed(object sender, ElementEventArgs eventargs)
        {
        }

        protected void OnExit(object sender, EventArgs e)
        {
            if (_BWorker != null && _BWorker.IsBusy)
                _BWorker.CancelAsync();
        }

        protected virtual void _BWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        protected virtual void _BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected void PR_FormClosed(object sender, FormClosedEventArgs e)
        {
            PR = null;
        }
    }
}
