using Termostat.Common;

namespace Termostat.Unit.Base
{
    /// <summary>
    /// Основа моделей страницы диагностики ТМ-710 (Diagnostics, DiagnosticsOld).
    /// </summary>
    public class DiagnosticsB : BaseModel
    {
    }
}
