/*
 * Feeds the base NS-archive model from a DriverPCU. The records are the driver's NSArhivBuffer and
 * the error flag is its work_haserro, so the model's driver must be a DriverPCU.
 */
namespace Termostat5.PCU.Models
{
    using System.Collections.Generic;
    using Termostat.Common.DATA.PCU;
    using Termostat.Drivers.PCU.Drivers;
    using Termostat.Models;

    /// <summary>
    /// Модель архива нештатных ситуаций БУН
    /// </summary>
    public class NsArchModelPCU : NsArchBaseModel
    {
        public NsArchModelPCU(int __point)
            : base(__point)
        {
        }

        protected override List<NSRecord> Records
        {
            get { return ((DriverPCU)driver).NSArhivBuffer; }
        }

        protected override bool HasErrors
        {
            get { return ((DriverPCU)driver).work_haserro; }
        }
    }
}
