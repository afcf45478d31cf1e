namespace Termostat.Drivers._710
{
    /// <summary>
    /// Драйвер ТМ-710 программы (drivers[0], GlobalProperty "wDriver"): вся работа - в DriverBase710.
    /// </summary>
    public class Driver : DriverBase710
    {
        public Driver(bool __isitUse) : base(__isitUse)
        {
        }
    }
}
