using Termostat.Common.DATA.Base;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Схема ТМ-710: к общему описанию добавлены корректоры Тнв, Тпм и точность регулирования ∆Тр.
    /// </summary>
    public class DShema : DShemaB
    {
        public bool HasdTnv { get; set; }
        public bool HasdTpm { get; set; }
        public bool HasdTp { get; set; }

        public override DlShemaB BackCopy()
        {
            return new DlShema { num = num, Text = Text };
        }
    }
}
