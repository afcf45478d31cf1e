using System.Collections.Generic;
using Termostat.Common;

namespace Termostat.Win.models
{
    /// <summary>
    /// Маска НС, включающих дискретный выход ТМ-710 (general_conf_mask_ns_out).
    /// Текстов НС ТМ-710 в коде нет,
    /// поэтому биты подписаны "НС N"; у прошивки _24 еще два бита (НС ее БУН1 и БУН2).
    /// Биты, которых нет в списке, сохраняются как были.
    /// </summary>
    public class DoutModel
    {
        private readonly uint _mask;

        /// <summary>
        /// Bit i of the list is bit i of the mask. Bits above the list keep the value passed in.
        /// </summary>
        public DoutModel(uint mask_ns_outi, bool is24)
        {
            _mask = mask_ns_outi;
            Bits = new List<NsBitItem>();
            // The list has 16 bits, or 18 for firmware _24. Mask bits 16 or 18 and up never get an
            // item.
            for (int i = 0; i < (is24 ? 18 : 16); i++)
                Bits.Add(new NsBitItem { Text = "НС " + (i + 1), IsChecked = mask_ns_outi.GetBit(i) });
        }

        public List<NsBitItem> Bits { get; private set; }

        /// <summary>
        /// Маска с отметками списка (для Base.mask_ns_out1i).
        /// </summary>
        public uint mask_ns_out1i
        {
            get
            {
                // Starting from the mask as read keeps every bit outside the list unchanged. For
                // example, bit 20 comes back as it was.
                uint res = _mask;
                for (int i = 0; i < Bits.Count; i++)
                    res = Bits[i].IsChecked ? res | (1u << i) : res & ~(1u << i);
                return res;
            }
        }
    }
}
