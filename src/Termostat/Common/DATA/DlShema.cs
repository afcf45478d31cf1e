using Termostat.Common.DATA.Base;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Схема ТМ-710 в списке выбора.
    /// </summary>
    public class DlShema : DlShemaB
    {
    }
}
