/*
 * Extends the v2 settings with a Relay block. Relay errors join the validation check, and the
 * AllSettings710_3L image carries the relay values, type_4_20 and dT_culc in addition to what the
 * v2 conversion handles.
 */
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;

namespace Termostat.Unit._710
{
    /// <summary>
    /// Настройки ТМ-710 v2.3/v2.4: образ AllSettings710_3L, реле, ∆Тр (dT_culc), тип входа 4-20 мА.
    /// </summary>
    public class AllSettings710_3 : AllSettings710_2
    {
        private Relay _Relay;

        protected override void OnCreate()
        {
            // Relay errors go to the same handler as Base errors.
            Relay = new Relay();
            Relay.eHAS_Error += Base_eHAS_Error;
            base.OnCreate();
        }

        public Relay Relay
        {
            get { return _Relay; }
            set { _Relay = value; OnPropertyChanged(() => Relay); }
        }

        protected override bool HasvalError()
        {
            // The non-short-circuit | evaluates both checks, so an error in either the base
            // settings or Relay makes the result true.
            return base.HasvalError() | Relay.HasError;
        }

        public override AllSettingsBaseL toLigth(byte[] factory)
        {
            return AllSettings710_3L.toLigth(factory, (BasisSettigs710_2)Base, ShSettings, economy, Relay);
        }

        public override void FromLigthBuffer(AllSettingsBaseL buffer)
        {
            // The v2 part, which covers the common fields and KV_Stop, is loaded first; the lines
            // below add only the fields new in this image.
            base.FromLigthBuffer(buffer);
            AllSettings710_3L b = (AllSettings710_3L)buffer;
            ((BasisSettigs710_2)Base).type_4_20.SetValue_n(b.type_4_20);
            // dT_culc from the image is stored as dTp of the selected scheme.
            ShSettings.SelectShema.dTp.SetValue_n(b.dT_culc);
            Relay.type_Relay.SetValue_n(b.type_Relay);
            Relay.din.SetValue_n((int)b.din);
            Relay.Trelay.SetValue_n(b.Trelay);
            Relay.Toff.SetValue_n(b.Toff);
            Relay.Ppor.SetValue_n(b.Ppor);
            Relay.Pmax.SetValue_n(b.Pmax);
            Relay.type_reset.SetValue_n(b.type_reset);
        }
    }
}
