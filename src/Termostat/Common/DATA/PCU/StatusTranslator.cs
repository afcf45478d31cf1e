using System.Collections.Generic;

namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Тексты нештатных ситуаций (НС) БУН по битам маски.
    /// </summary>
    public class StatusTranslator
    {
        private static readonly string[] Texts =
        {
            "Нет связи с БУН",
            "Неисправность датчика 1",
            "Неисправность датчика 2",
            "Неисправность датчика 3",
            "Неисправность датчика 4",
            "Неисправность датчика 5",
            "Авария насоса 1",
            "Авария насоса 2",
            "Давление ниже Р1",
            "Давление выше Р2",
            "Сухой ход"
        };

        /// <summary>
        /// Заголовок списка.
        /// </summary>
        public virtual string Header
        {
            get { return "Нештатные ситуации"; }
        }

        /// <summary>
        /// Тексты НС, биты которых установлены в value.
        /// </summary>
        public List<string> Translate(uint value)
        {
            List<string> res = new List<string>();
            for (int bit = 0; bit < 32; bit++)
                if (value.GetBit(bit))
                    res.Add(Text(bit));
            return res;
        }

        /// <summary>
        /// Текст НС бита bit.
        /// </summary>
        protected virtual string Text(int bit)
        {
            return bit < Texts.Length ? Texts[bit] : "НС " + bit;
        }
    }
}
