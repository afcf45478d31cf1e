using Termostat.Unit.Base;

namespace Termostat.Unit
{
    /// <summary>
    /// Базовые настройки ТМ-710.
    /// </summary>
    public class BasisSettigs : BasisSettigsB
    {
    }
}
