/*
 * Base for page models that run one job at a time on a shared driver, chosen by its index in the
 * connection's driver list. Start fetches the driver, refuses when its worker is busy, records the
 * job and lets the subclass start it. The worker's completion event then goes to Completed or to
 * Failed. Every model on the same driver subscribes to the same worker, so the recorded job is
 * what marks a completion as this model's own.
 */
namespace Termostat.Models
{
    using System;
    using System.ComponentModel;
    using Termostat.Common;
    using Termostat.Common.Interfaces;
    using Termostat.Drivers;
    using Termostat.Interfaces;
    using Unversal.Interfaces;
    using AppContext = Termostat.units.AppContext;

    /// <summary>
    /// Модель страницы, запускающая задания драйвера point (ТМ-710 или БУН) и ждущая их завершения.
    /// </summary>
    public abstract class JobModel<T> : BaseModel where T : BaseDriver
    {
        /// <summary>
        /// Точка учета (номер драйвера)
        /// </summary>
        public int point;

        protected T driver;
        protected WorkProc_Type? _job;

        protected JobModel(int __point)
        {
            point = __point;
        }

        protected T getDriver()
        {
            IConnection connection = (IConnection)Singleton<AppContext>.Instance.GlobalProperty.GetValuebykey("iConnection");
            // The slot is cast to T, so a driver of another type in that slot throws
            // InvalidCastException.
            T res = (T)connection.DevDrivers[point];
            // Subscribes once per driver instance. After a reconnect, the new driver object gets
            // its own subscription.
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
        protected bool Start(WorkProc_Type job, Action<T> start)
        {
            T d = getDriver();
            if (d.WorkProc.IsBusy)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Источник данных занят повторите попытку позже", "", MsgType.Warning);
                return false;
            }
            // The job is recorded before the driver starts, so the completion of this start is
            // recognized.
            _job = job;
            start(d);
            return true;
        }

        private void WorkProc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completions of jobs that this model did not start find no recorded job and are
            // ignored.
            if (_job == null) return;
            WorkProc_Type job = _job.Value;
            // The job is cleared before the callbacks, so a Start made from Completed or Failed
            // records its own job.
            _job = null;
            if (e.Error != null || e.Cancelled)
            {
                string text = e.Error != null ? e.Error.Message : "Выполнение прервано";
                if (driver.InOutProtocol.HasError)
                {
                    // When MSG throws, the exception's message replaces the generic text.
                    try { driver.MSG(driver.InOutProtocol); }
                    catch (Exception error) { text = error.Message; }
                }
                // Failed runs before the error is reported, so the page ends its own work first.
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
