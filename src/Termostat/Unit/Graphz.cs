using Termostat.Unit.Base;

namespace Termostat.Unit
{
    /// <summary>
    /// Отопительный график ТМ-710.
    /// </summary>
    public class Graphz : GraphzB
    {
    }
}
