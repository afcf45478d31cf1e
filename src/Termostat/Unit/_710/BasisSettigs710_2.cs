using Termostat.ContentClasess;

namespace Termostat.Unit._710
{
    /// <summary>
    /// Базовые настройки ТМ-710 v2 (и v2.3, v2.4): KV_Stop и тип входа 4-20 мА (часть 8).
    /// </summary>
    public class BasisSettigs710_2 : BasisSettigs710
    {
        public BasisSettigs710_2()
        {
            KV_Stop = Add(new BoolContent(false, "KV_Stop", "Неответ при ПР=0 считать остановом", "", 24));
            type_4_20 = Add(new IntContent(0, "Тип входа 4-20 мА", 0, 1, 25));
        }

        public BoolContent KV_Stop { get; }
        public IntContent type_4_20 { get; }

        public override bool HasCfg3Changed()
        {
            return base.HasCfg3Changed() || Changed(KV_Stop, type_4_20);
        }
    }
}
