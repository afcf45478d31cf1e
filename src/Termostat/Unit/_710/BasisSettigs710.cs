/*
 * Adds four device-address fields to the basic settings: two БУН addresses and two drive
 * addresses, each 0 to 247 with default 0. It also counts them in the cfg3 change check.
 */
using Termostat.ContentClasess;

namespace Termostat.Unit._710
{
    /// <summary>
    /// Базовые настройки ТМ-710 с адресами БУН и приводов (часть 8).
    /// </summary>
    public class BasisSettigs710 : BasisSettigs
    {
        public BasisSettigs710()
        {
            PCU1 = Add(new IntContent(0, "Адрес БУН1", 0, 247, 20));
            PCU2 = Add(new IntContent(0, "Адрес БУН2", 0, 247, 21));
            Vel1 = Add(new IntContent(0, "Адрес привода 1", 0, 247, 22));
            Vel2 = Add(new IntContent(0, "Адрес привода 2", 0, 247, 23));
        }

        public IntContent PCU1 { get; }
        public IntContent PCU2 { get; }
        public IntContent Vel1 { get; }
        public IntContent Vel2 { get; }

        public override bool HasCfg3Changed()
        {
            // True when the base cfg3 check fires or when any of the four address fields has
            // changed.
            return base.HasCfg3Changed() || Changed(PCU1, PCU2, Vel1, Vel2);
        }
    }
}
