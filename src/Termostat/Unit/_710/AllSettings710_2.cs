/*
 * Settings model for the ТМ-710 v2. It uses BasisSettigs710_2 as Base and converts to and from the
 * AllSettings710_2L image. KV_Stop is handled on top of the fields that FromLigthCommon loads.
 */
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;

namespace Termostat.Unit._710
{
    /// <summary>
    /// Настройки ТМ-710 v2: образ AllSettings710_2L, KV_Stop.
    /// </summary>
    public class AllSettings710_2 : AllSettings710
    {
        /// <summary>
        /// Supplies the v2 basis, which is what makes the BasisSettigs710_2 casts of Base below
        /// valid.
        /// </summary>
        protected override BasisSettigs710 CreateBase()
        {
            return new BasisSettigs710_2();
        }

        public override AllSettingsBaseL toLigth(byte[] factory)
        {
            return AllSettings710_2L.toLigth(factory, (BasisSettigs710_2)Base, ShSettings, economy);
        }

        public override void FromLigthBuffer(AllSettingsBaseL buffer)
        {
            AllSettings710_2L b = (AllSettings710_2L)buffer;
            FromLigthCommon(buffer, b.dTnv, b.dTpm, b.adr_BUN, b.adr_DRV);
            ((BasisSettigs710_2)Base).KV_Stop.SetValue_n(b.KV_Stop);
        }
    }
}
