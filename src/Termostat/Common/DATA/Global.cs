using System.Collections.Generic;
using System.Linq;
using Termostat.Common.DATA.Base;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Каталог схем ТМ-710: 1-8 - отопление, 9-11 - ГВС.
    /// </summary>
    /// <remarks>
    /// Датчики по комментариям кода: отопление - Т11 (подача), Т21 (обратка), Тпм (помещение), Тнв (наружный воздух);
    /// в схемах ГВС регулируемый датчик - ДТ1, в схеме 10 - ДТ2. Регулируемый датчик отключить нельзя.
    /// </remarks>
    public class Global
    {
        public Dictionary<int, DShema> Shemas { get; } = new Dictionary<int, DShema>();

        public Global()
        {
            for (int num = 1; num <= 11; num++)
            {
                bool heating = num <= 8;
                int control = num == 10 ? 2 : 1;
                string[] texts = heating ? new[] { "Т11", "Т21", "Тпм", "Тнв" }
                    : new[] { control == 1 ? "Тгвс" : "Т11", control == 2 ? "Тгвс" : "Т21", "Т11", "Т21" };
                DShema shema = new DShema
                {
                    num = num,
                    Text = "Схема " + num,
                    ToolTipText = heating ? "Отопление" : "ГВС",
                    isitHeating = heating,
                    HasGraph = heating,
                    HasCorector = heating,
                    HasPID = true,
                    HasCr = heating,
                    HasCh = heating,
                    HasTC = true,
                    HasdTnv = heating,
                    HasdTpm = heating,
                    HasdTp = true,
                    IKs = new Dictionary<int, DIk>()
                };
                for (int i = 1; i <= 4; i++)
                    shema.IKs.Add(i, new DIk { Text = texts[i - 1], isEnabled = heating || i <= 2, Coulditbedisabled = i != control });
                Shemas.Add(num, shema);
            }
        }

        /// <summary>
        /// Список выбора схем.
        /// </summary>
        public Dictionary<int, DlShema> ConvertTODlShemaDict()
        {
            return Shemas.ToDictionary(s => s.Key, s => (DlShema)s.Value.BackCopy());
        }
    }
}
