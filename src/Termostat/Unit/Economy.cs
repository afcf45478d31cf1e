/*
 * Groups the four economy modes and keeps HasError as the OR of all four, recomputed whenever any
 * mode raises an error event.
 */
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit
{
    /// <summary>
    /// Режимы экономии 1-4.
    /// </summary>
    public class Economy : ContentGroup
    {
        public Economy()
        {
            foreach (ContentGroup mode in new ContentGroup[] { Emodes1, Emodes2, Emodes3, Emodes4 })
                mode.eHAS_Error += Mode_eHAS_Error;
        }

        public Emodes Emodes1 { get; } = new Emodes();
        public Emodes Emodes2 { get; } = new Emodes();
        public Emodes3 Emodes3 { get; } = new Emodes3();
        public Emodes Emodes4 { get; } = new Emodes();

        /// <summary>
        /// Часть 5: режимы 1, 2, 4.
        /// </summary>
        public bool HasE124Changed()
        {
            // Mode 3 is left out here, so a change only in Emodes3 returns false; its ranges are
            // tracked by its own HasChanged.
            return Emodes1.HasChanged || Emodes2.HasChanged || Emodes4.HasChanged;
        }

        private void Mode_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            HasError = Emodes1.HasError || Emodes2.HasError || Emodes3.HasError || Emodes4.HasError;
        }
    }
}
