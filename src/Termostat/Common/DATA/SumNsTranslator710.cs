using Termostat.Common.DATA.PCU;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Тексты НС ТМ-710, бывших за час (бит n - НС n + 1, как в архиве НС).
    /// </summary>
    public class SumNsTranslator710 : StatusTranslator
    {
        public override string Header
        {
            get { return "Нештатные ситуации за час"; }
        }

        protected override string Text(int bit)
        {
            return "НС " + (bit + 1);
        }
    }
}
