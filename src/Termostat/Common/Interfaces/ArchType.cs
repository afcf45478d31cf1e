/*
 * Archive kinds with fixed integer codes zero through five, one per kind.
 */
namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Тип архива.
    /// </summary>
    public enum ArchType
    {
        AdmArhiv = 0,
        HourArhiv = 1,
        DayArhiv = 2,
        MonthArhiv = 3,
        ResultArhiv = 4,
        HsArhiv = 5
    }
}
