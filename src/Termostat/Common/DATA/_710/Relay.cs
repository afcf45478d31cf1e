/*
 * Groups the seven relay settings as validated content items. Each item is registered through Add,
 * so an error in any item becomes the group's error. HasChanged is true as soon as any registered
 * item reports a change.
 */
using Termostat.ContentClasess;

namespace Termostat.Common.DATA._710
{
    /// <summary>
    /// Настройки реле ТМ-710 v2.3/v2.4 (часть 8, регистры 332-349).
    /// </summary>
    public class Relay : ContentGroup
    {
        public Relay()
        {
            // Arguments are value, caption, min, max and index. Indexes run 0 through 6 in order
            // of creation.
            type_Relay = Add(new IntContent(0, "Тип реле", 0, 10, 0));
            din = Add(new IntContent(0, "Дискретный вход", 0, 10, 1));
            Trelay = Add(new IntContent(0, "Т срабатывания реле", -50, 150, 2));
            Toff = Add(new IntContent(0, "Время отключения", 0, 3600, 3));
            Ppor = Add(new FloatContent(0, "Порог давления", 0, 100, "{0:#0.0}", 4));
            // Defaults to 10 within 0..100 and is shown with one decimal by "{0:#0.0}".
            Pmax = Add(new FloatContent(10, "Давление max датчика", 0, 100, "{0:#0.0}", 5));
            type_reset = Add(new IntContent(0, "Тип сброса", 0, 1, 6));
        }

        public IntContent type_Relay { get; }
        public IntContent din { get; }
        public IntContent Trelay { get; }
        public IntContent Toff { get; }
        public FloatContent Ppor { get; }
        public FloatContent Pmax { get; }
        public IntContent type_reset { get; }

        /// <summary>
        /// Изменено ли реле (часть 8).
        /// </summary>
        public bool HasChanged
        {
            get { return items.Exists(i => i.HasChanged); }
        }
    }
}
