/*
 * Holds the heating-graph limits as content items and relays the change and error events of the
 * four editable ones (Tmin, Tn, T11 and T21) through its own events, keeping the original sender.
 * GraphMax and GraphXMax take no part in subscription or Unchanged. Events are relayed only after
 * Subscribe has been called.
 */
using Termostat.Common;
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit.Base
{
    /// <summary>
    /// Параметры отопительного графика: Тнв min, Тбаланса, T11 max, T21 max и границы осей.
    /// </summary>
    /// <remarks>Номера признаков (6, 7, 14, 15, 16, 23) не заняты точками графика в GraphzB.</remarks>
    public class GraphBasis : BaseModel
    {
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);

        public event ContentChangedHandler eHAS_Changed;
        public event ContentChangedHandler eHAS_Error;

        public FloatContent Tmin { get; } = new FloatContent(-30, "Tнв min", -60, 0, "{0:#0}", 14);
        public FloatContent Tn { get; } = new FloatContent(20, "Тбаланса", 0, 30, "{0:#0}", 15);
        public FloatContent T11 { get; } = new FloatContent(95, "T11 Max", 30, 150, "{0:#0}", 6);
        public FloatContent T21 { get; } = new FloatContent(70, "T21 Max", 20, 150, "{0:#0}", 7);
        public FloatContent GraphMax { get; } = new FloatContent(100, "Т max графика", "{0:#0}", 16);
        public FloatContent GraphXMax { get; } = new FloatContent(21, "Тнв max графика", "{0:#0}", 23);

        private FloatContent[] Edited
        {
            // Builds a new array on each call, but over the same four item instances, so
            // subscribing and unsubscribing act on the same objects.
            get { return new[] { Tmin, Tn, T11, T21 }; }
        }

        public void Subscribe()
        {
            // Removing first keeps a repeated Subscribe from attaching the handlers twice, which
            // would relay every event twice.
            UnSubscribe();
            foreach (FloatContent item in Edited)
            {
                item.eHAS_Changed += Item_eHAS_Changed;
                item.eHAS_Error += Item_eHAS_Error;
            }
        }

        public void UnSubscribe()
        {
            foreach (FloatContent item in Edited)
            {
                item.eHAS_Changed -= Item_eHAS_Changed;
                item.eHAS_Error -= Item_eHAS_Error;
            }
        }

        public void Unchanged()
        {
            foreach (FloatContent item in Edited)
                item.Unchanged();
        }

        private void Item_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            // Passes the item's sender on unchanged, so listeners see which FloatContent changed,
            // not the GraphBasis.
            eHAS_Changed?.Invoke(sender, eventArgs);
        }

        private void Item_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            eHAS_Error?.Invoke(sender, eventArgs);
        }
    }
}
