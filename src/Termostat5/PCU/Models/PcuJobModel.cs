namespace Termostat5.PCU.Models
{
    using System;
    using System.ComponentModel;
    using Termostat.Common;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers.PCU.Drivers;
    using Termostat.Interfaces;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель страницы БУН, запускающая задания драйвера и ждущая их завершения.
    /// </summary>
    public abstract class PcuJobModel : BaseModel
    {
        /// <summary>
        /// Точка учета (номер драйвера)
        /// </summary>
        public int point;

        protected DriverPCU driver;
        protected WorkProc_Type? _job;

        protected PcuJobModel(int __point)
        {
            point = __point;
        }

        protected DriverPCU getDriver()
        {
            IConnection connection = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            DriverPCU res = (DriverPCU)connection.DevDrivers[point];
            if (res != driver)
            {
                driver = res;
                driver.WorkProc.RunWorkerCompleted += WorkProc_RunWorkerCompleted;
            }
            return driver;
        }

        /// <summary>
        /// Запускает задание драйвера, если он свободен.
        /// </summary>
        protected bool Start(WorkProc_Type job, Action<DriverPCU> start)
        {
            DriverPCU d = getDriver();
            if (d.WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку позже", "", MsgType.Warning);
                return false;
            }
            _job = job;
            start(d);
            return true;
        }

        private void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_job == null) return;
            WorkProc_Type job = _job.Value;
            _job = null;
            if (e.Error != null || e.Cancelled)
            {
                string text = e.Error != null ? e.Error.Message : "Выполнение прервано";
                if (driver.InOutProtocol.HasError)
                {
                    try { driver.MSG(driver.InOutProtocol); }
                    catch (Exception error) { text = error.Message; }
                }
                Failed(job);
                Singleton<AppContext>.Instance.ErrorReportMSG(text, "", MsgType.Error);
                return;
            }
            Completed(job);
        }

        /// <summary>
        /// Задание job, запущенное страницей, завершено.
        /// </summary>
        protected abstract void Completed(WorkProc_Type job);

        /// <summary>
        /// Задание job, запущенное страницей, завершено ошибкой.
        /// </summary>
        protected virtual void Failed(WorkProc_Type job)
        {
        }
    }
}
