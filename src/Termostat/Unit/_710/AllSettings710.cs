/*
 * Settings model of the 710 device: builds its basic settings in OnCreate and converts between the
 * model and its AllSettings710L image. ForConnection picks the variant class by connection type.
 * Loading an image goes through FromLigthCommon, which variants can reuse with their own image
 * fields.
 */
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;
using Termostat.Common.Interfaces;

namespace Termostat.Unit._710
{
    /// <summary>
    /// Настройки ТМ-710: образ AllSettings710L, корректоры Тнв/Тпм, адреса БУН и приводов.
    /// </summary>
    public class AllSettings710 : AllSettings
    {
        /// <summary>
        /// Модель настроек варианта прибора по типу подключения: 710 (и без связи), 710_2 (noConnect_), 710_23/710_24 (noConnect_24).
        /// </summary>
        public static AllSettings710 ForConnection(ConnectionType ct)
        {
            // Any connection type not listed here gets the base AllSettings710.
            switch (ct)
            {
                case ConnectionType.Dev710_2:
                case ConnectionType.File710_2:
                case ConnectionType.noConnect_:
                    return new AllSettings710_2();
                case ConnectionType.Dev710_23:
                case ConnectionType.Dev710_24:
                case ConnectionType.File710_23:
                case ConnectionType.File710_24:
                case ConnectionType.noConnect_24:
                    return new AllSettings710_3();
                default:
                    return new AllSettings710();
            }
        }

        protected override void OnCreate()
        {
            // base.OnCreate runs first; Base is then created through the virtual factory, so
            // variants can supply a derived basic settings class.
            base.OnCreate();
            Base = CreateBase();
            Base.eHAS_Error += Base_eHAS_Error;
        }

        protected virtual BasisSettigs710 CreateBase()
        {
            return new BasisSettigs710();
        }

        public override AllSettingsBaseL toLigth(byte[] factory)
        {
            // The cast of Base to BasisSettigs710 holds because CreateBase returns that type.
            return AllSettings710L.toLigth(factory, (BasisSettigs710)Base, ShSettings, economy);
        }

        public override void FromLigthBuffer(AllSettingsBaseL buffer)
        {
            AllSettings710L b = (AllSettings710L)buffer;
            FromLigthCommon(buffer, b.dTnv, b.dTpm, b.adr_BUN, b.adr_DRV);
        }

        /// <summary>
        /// Общие поля образа и поля части 8, общие для вариантов.
        /// </summary>
        protected void FromLigthCommon(AllSettingsBaseL buffer, float dTnv, float dTpm, uint[] adr_BUN, uint[] adr_DRV)
        {
            // The shared fields go through a fresh AllSettingsL copy, so FromLigth_2 works on the
            // common image type whichever variant buffer was passed.
            AllSettingsL common = new AllSettingsL();
            common.Copy(buffer);
            FromLigth_2(common);
            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Temteraturel[i].SetValue_n(buffer.Tnar[i]);
                // temperature is offset by one: Tnar[0] goes to temperature[1], and Tnar[5] goes
                // to temperature[6].
                ShSettings.Graph.temperature[i + 1] = buffer.Tnar[i];
            }
            // Labels are rebuilt only after all six points are in place.
            ShSettings.Graph.SetLabel();
            ShSettings.SelectShema.dTnv.SetValue_n(dTnv);
            ShSettings.SelectShema.dTpm.SetValue_n(dTpm);
            BasisSettigs710 b = (BasisSettigs710)Base;
            // Only the first two entries of adr_BUN and adr_DRV are read, so both arrays need at
            // least two elements.
            b.PCU1.SetValue_n((int)adr_BUN[0]);
            b.PCU2.SetValue_n((int)adr_BUN[1]);
            b.Vel1.SetValue_n((int)adr_DRV[0]);
            b.Vel2.SetValue_n((int)adr_DRV[1]);
        }
    }
}
