namespace Termostat.Common.DATA.PCU.NS
{
    /// <summary>
    /// Тексты НС, бывших за час (маска часовой записи архива).
    /// </summary>
    public class SumNsTranslatorPCU : StatusTranslator
    {
        public override string Header
        {
            get { return "Нештатные ситуации за час"; }
        }
    }
}
