/*
 * Holds the device's basic settings as content items registered in the group, plus a separately
 * tracked bitmask of events routed to the discrete output. The change checks are split by settings
 * part, and each tests only its own items, so the caller can tell which parts need writing. The
 * mask has its own dirty flag: mask_ns raises it, HasConfChanged reports it, and Unchanged clears
 * it along with the items' change state.
 */
using System;
using Termostat.Common.Interfaces;
using Termostat.ContentClasess;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Unit.Base
{
    /// <summary>
    /// Базовые настройки: связь, конфигурация, привод, Kv, заводской номер, маска НС на дискретный выход.
    /// </summary>
    public class BasisSettigsB : ContentGroup
    {
        private string _mask_ns_out1;

        public BasisSettigsB()
        {
            ConnectionType ct = AppContext.Instance.CT;
            // The three 24-variant connection types allow a finer dead zone: Tnch may go down to
            // 0.1 instead of 1.
            bool is24 = ct == ConnectionType.File710_24 || ct == ConnectionType.Dev710_24 || ct == ConnectionType.noConnect_24;
            // Each item is built with its default value, caption, allowed range and a trailing
            // number, and Add registers it in the group before returning it for the property.
            Address = Add(new IntContent(1, "Адрес", 1, 247, 0));
            BaudRate = Add(new IntContent(19200, "Скорость", 1200, 115200, 1));
            Address2 = Add(new IntContent(0, "Дополнительный адрес", 0, 247, 2));
            RS485maste = Add(new BoolContent(false, "RS485 ведущий", "RS485 ведущий", "", 3));
            TimeBreake = Add(new BoolContent(false, "Перевод времени", "Перевод времени", "", 4));
            type_Kv = Add(new BoolContent(false, "Тип Kv", "Тип Kv", "", 5));
            type_TC = Add(new IntContent(0, "Тип НСХ", 0, 5, 6));
            type_Siz = Add(new BoolContent(false, "Тип СИЗ", "Тип СИЗ", "", 7));
            Kv_Siz = Add(new BoolContent(false, "Kv СИЗ", "Kv СИЗ", "", 8));
            time_Calib = Add(new IntContent(0, "Время калибровки", 0, 1000, 9));
            Tmax_hod = Add(new IntContent(120, "Время полного хода", 10, 1000, 10));
            time_regul = Add(new IntContent(120, "Время регулирования", 1, 1000, 11));
            time_long = Add(new IntContent(5, "Длинный импульс", 1, 100, 12));
            time_short = Add(new IntContent(2, "Короткий импульс", 1, 100, 13));
            Tnch = Add(new FloatContent(1, "Зона нечувствительности (Тнч)", is24 ? 0.1f : 1, 30, "{0:#0.0}", 14));
            Trr = Add(new FloatContent(0, "Trr", 0, 100, "{0:#0}", 15));
            KvMax = Add(new FloatContent(100, "Kv max", 0, 100, "{0:#0}", 16));
            KvMin = Add(new FloatContent(0, "Kv min", 0, 100, "{0:#0}", 17));
            KvAv = Add(new FloatContent(50, "Kv аварийный", 0, 100, "{0:#0}", 18));
            SerNum = Add(new StringContent("", "Заводской номер", 19));
            // mask_ns always raises the dirty flag, so it is cleared right after; otherwise a
            // freshly created model would report the configuration part as changed.
            mask_ns(0);
            bfmask_ns_out1 = false;
        }

        public IntContent Address { get; }
        public IntContent BaudRate { get; }
        public IntContent Address2 { get; }
        public BoolContent RS485maste { get; }
        public BoolContent TimeBreake { get; }
        public BoolContent type_Kv { get; }
        public IntContent type_TC { get; }
        public BoolContent type_Siz { get; }
        public BoolContent Kv_Siz { get; }
        public IntContent time_Calib { get; }
        public IntContent Tmax_hod { get; }
        public IntContent time_regul { get; }
        public IntContent time_long { get; }
        public IntContent time_short { get; }
        public FloatContent Tnch { get; }
        public FloatContent Trr { get; }
        public FloatContent KvMax { get; }
        public FloatContent KvMin { get; }
        public FloatContent KvAv { get; }
        public StringContent SerNum { get; }

        /// <summary>
        /// CRC настроек, прочитанный из прибора.
        /// </summary>
        public string CRC { get; set; }

        /// <summary>
        /// Время прибора при чтении.
        /// </summary>
        public DateTime CurrentDtime { get; set; }

        /// <summary>
        /// Маска НС, выводимых на дискретный выход, и прочитанная маска.
        /// </summary>
        public uint mask_ns_out1i { get; set; }
        /// <summary>
        /// Copy of mask_ns_out1i taken by Unchanged, so it holds the mask as it was when the
        /// settings were last marked unchanged.
        /// </summary>
        public uint prev_mask_ns_out1i { get; set; }

        /// <summary>
        /// Маска изменена (окно выбора НС).
        /// </summary>
        public bool bfmask_ns_out1 { get; set; }

        /// <summary>
        /// Маска текстом (паспорт настроек).
        /// </summary>
        public string mask_ns_out1
        {
            get { return _mask_ns_out1; }
            set { _mask_ns_out1 = value; OnPropertyChanged(() => mask_ns_out1); }
        }

        /// <summary>
        /// Новая маска НС на дискретный выход.
        /// </summary>
        public void mask_ns(uint mask)
        {
            mask_ns_out1i = mask;
            // The hex text is always padded to eight digits: mask 5 gives "0x00000005", and mask 0
            // gives "0x00000000".
            mask_ns_out1 = "0x" + mask.ToString("X8");
            // Set even when the same mask is passed again, so any call marks the configuration
            // part as changed until Unchanged.
            bfmask_ns_out1 = true;
        }

        /// <summary>
        /// Часть 0: адрес, скорость, дополнительный адрес.
        /// </summary>
        public bool HasChangedOnlyConnect()
        {
            return Changed(Address, BaudRate, Address2);
        }

        /// <summary>
        /// Часть 1: конфигурация.
        /// </summary>
        public bool HasConfChanged()
        {
            // A changed mask alone is enough to report the configuration part as changed, even if
            // no item differs.
            return bfmask_ns_out1 || Changed(RS485maste, TimeBreake, type_Kv, type_TC, type_Siz, Kv_Siz, time_Calib, Tmax_hod);
        }

        /// <summary>
        /// Часть 4: привод.
        /// </summary>
        public bool HasCfg2_1Changed()
        {
            return Changed(time_regul, time_long, time_short, Tnch, Trr);
        }

        /// <summary>
        /// Часть 8: Kv (варианты добавляют свои поля).
        /// </summary>
        public virtual bool HasCfg3Changed()
        {
            // Virtual so variants can add their own Kv fields; an override that skips this call
            // stops reporting KvMax, KvMin and KvAv.
            return Changed(KvMax, KvMin, KvAv);
        }

        public override void Unchanged()
        {
            base.Unchanged();
            // Stores the mask in prev before clearing the flag, so prev_mask_ns_out1i holds the
            // value accepted at this point.
            prev_mask_ns_out1i = mask_ns_out1i;
            bfmask_ns_out1 = false;
        }
    }
}
