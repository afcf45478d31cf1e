using Termostat.Common.DATA;

namespace Termostat.Drivers
{
    // placeholder, replaced by the driver
    public class DriverBase710 : BaseDriver { public AllSettingsBaseL DevSettingsBuffer; }
}
