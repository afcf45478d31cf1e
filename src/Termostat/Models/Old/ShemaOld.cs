using Termostat.Unit.Base;

namespace Termostat.Models.Old
{
    /// <summary>
    /// Схема прибора со старой прошивкой: датчики ДТ1..ДТ4, Т комфорта/ГВС, коэффициенты (без корректоров Тнв, Тпм).
    /// </summary>
    public class ShemaOld : ShemaB
    {
    }
}
