namespace Termostat5.PCU.Models
{
    using Termostat.Drivers.PCU.Drivers;
    using Termostat.Models;

    /// <summary>
    /// Модель страницы БУН, запускающая задания драйвера и ждущая их завершения.
    /// </summary>
    public abstract class PcuJobModel : JobModel<DriverPCU>
    {
        protected PcuJobModel(int __point) : base(__point)
        {
        }
    }
}
