using System;
using System.Collections.Generic;
using Common.ModBusBase;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Образ настроек ТМ-710, общий для всех вариантов: поля блока настроек (регистры с 44) и заводской блок.
    /// </summary>
    /// <remarks>
    /// Общая раскладка - 548 байт с регистра 44, части записи: 0 - адреса (12), 1 - конфигурация (36), 2 - схема и
    /// график (108), 3 - регулятор (52), 4 - привод (20), 5 - режимы экономии 1, 2, 4 (52), 6 - Teco3/Pr3 (128),
    /// 7 - даты режима 3 (128), 8 - KvMax, KvMin, KvAv (12; варианты ТМ-710 дописывают свои поля), 9 - заводской
    /// номер (регистры 38-43). Числа - 4 байта, младший первым. CRC16 (ModBus) - по заводскому блоку (88 байт) и блоку.
    /// </remarks>
    public class AllSettingsBaseL
    {
        /// <summary>
        /// Register numbers are 2 bytes wide, so each part starts at the previous part's register
        /// plus half its byte size. For example, part 1 starts at 44 + 12/2 = 50 and part 2 at 50 +
        /// 36/2 = 68.
        /// </summary>
        public const ushort SettingsRegister = 44;

        /// <summary>
        /// The 88 factory bytes are put in front of the settings block when the CRC is computed.
        /// </summary>
        public byte[] Factory = new byte[88];
        /// <summary>
        /// Indexed by part number 0-9, where index 9 is the serial number part. It needs at least
        /// as many entries as PartSizes, because SplitbyWtritepart reads one flag per part.
        /// </summary>
        public bool[] HasChanged = new bool[10];
        public string sn;
        public string strCRC;
        public byte[] CRC = new byte[4];
        public DateTime CurrentDtime;
        public int WorkMode;

        public uint Adress, speed, dop_adr;
        public uint Prev_Adress, Prev_speed, Prev_dop_adr, Prev_type_rs485;
        public uint type_rs485, time_shift, mask_ns_out, type_Kv, type_TC, type_Siz, Kv_Siz, time_Calib, Tmax_hod;
        public uint SR;
        public uint[] sensT = new uint[4];
        public float[] Tnar = new float[6];
        public float[] Tpod = new float[6];
        public float[] Tobr = new float[6];
        public float Tnmin, Tpmax, Tomax, Tpb;
        public float Tzad;
        public float[] Tmax = new float[4];
        public float[] Tmin = new float[4];
        public float Vl_p, Vl_o, Kint, Kdif;
        public uint time_regul, time_long, time_short;
        public float Tnch, Trr;
        public float Teco1;
        public uint Pr1, type_Eco1, start_Eco1, stop_Eco1;
        public float Teco2;
        public uint Pr2, type_Eco2;
        public float Teco4;
        public uint Pr4, type_Eco4, start_Eco4, stop_Eco4;
        public float[] Teco3 = new float[16];
        public uint[] Pr3 = new uint[16];
        public uint[] start_Eco3 = new uint[16];
        public uint[] stop_Eco3 = new uint[16];
        public float KvMax, KvMin, KvAv;

        public bool btype_rs485 { get { return type_rs485 != 0; } set { type_rs485 = value ? 1u : 0u; } }
        public bool btime_shift { get { return time_shift != 0; } set { time_shift = value ? 1u : 0u; } }
        public bool btype_Siz { get { return type_Siz != 0; } set { type_Siz = value ? 1u : 0u; } }
        public bool bKv_Siz { get { return Kv_Siz != 0; } set { Kv_Siz = value ? 1u : 0u; } }
        public bool btype_Kv { get { return type_Kv != 0; } set { type_Kv = value ? 1u : 0u; } }

        /// <summary>
        /// Размеры частей записи (байт), от регистра 44; последняя - заводской номер.
        /// </summary>
        protected virtual int[] PartSizes
        {
            // The first nine sizes sum to 548, which is the block written by toArrayCommon. The
            // last entry is the serial number, which is never taken from the block:
            // SplitbyWtritepart and CreateCRC both skip it.
            get { return new[] { 12, 36, 108, 52, 20, 52, 128, 128, 12, 12 }; }
        }

        /// <summary>
        /// Writes 4 bytes in BitConverter order and returns the next offset. CopyTo throws if fewer
        /// than 4 bytes are left in value.
        /// </summary>
        private static int put(byte[] value, int offset, uint param)
        {
            BitConverter.GetBytes(param).CopyTo(value, offset);
            return offset + 4;
        }

        private static int put(byte[] value, int offset, float param)
        {
            BitConverter.GetBytes(param).CopyTo(value, offset);
            return offset + 4;
        }

        /// <summary>
        /// Общий блок (548 байт) с адресами adress, speed, dop_adr и типом RS-485 _type_rs485 в части 0.
        /// </summary>
        protected void toArrayCommon(byte[] value, uint adress, uint _speed, uint _dop_adr, uint _type_rs485)
        {
            // The write order alone fixes the layout. Part 0 is 0-12 and part 1 is 12-48
            // (type_rs485 through Tmax_hod). Part 2 is 48-156 (SR through Tpb), part 3 is 156-208
            // (Tzad through Kdif) and part 4 is 208-228.
            int o = put(value, 0, adress);
            o = put(value, o, _speed);
            o = put(value, o, _dop_adr);
            foreach (uint v in new[] { _type_rs485, time_shift, mask_ns_out, type_Kv, type_TC, type_Siz, Kv_Siz, time_Calib, Tmax_hod, SR })
                o = put(value, o, v);
            foreach (uint v in sensT) o = put(value, o, v);
            foreach (float[] arr in new[] { Tnar, Tpod, Tobr })
                foreach (float v in arr) o = put(value, o, v);
            foreach (float v in new[] { Tnmin, Tpmax, Tomax, Tpb, Tzad }) o = put(value, o, v);
            foreach (float v in Tmax) o = put(value, o, v);
            foreach (float v in Tmin) o = put(value, o, v);
            foreach (float v in new[] { Vl_p, Vl_o, Kint, Kdif }) o = put(value, o, v);
            foreach (uint v in new[] { time_regul, time_long, time_short }) o = put(value, o, v);
            o = put(value, o, Tnch);
            o = put(value, o, Trr);
            o = put(value, o, Teco1);
            // Part 5 is the three economy modes: 20 + 12 + 20 = 52 bytes, at 228-280.
            foreach (uint v in new[] { Pr1, type_Eco1, start_Eco1, stop_Eco1 }) o = put(value, o, v);
            o = put(value, o, Teco2);
            foreach (uint v in new[] { Pr2, type_Eco2 }) o = put(value, o, v);
            o = put(value, o, Teco4);
            foreach (uint v in new[] { Pr4, type_Eco4, start_Eco4, stop_Eco4 }) o = put(value, o, v);
            foreach (float v in Teco3) o = put(value, o, v);
            // Part 6 is Teco3 plus Pr3 (64 + 64 bytes, ending at 408), and part 7 is start_Eco3
            // plus stop_Eco3 (408-536).
            foreach (uint[] arr in new[] { Pr3, start_Eco3, stop_Eco3 })
                foreach (uint v in arr) o = put(value, o, v);
            // These end at byte 548, so value must be at least 548 bytes long.
            foreach (float v in new[] { KvMax, KvMin, KvAv }) o = put(value, o, v);
        }

        /// <summary>
        /// Блок настроек для записи в прибор.
        /// </summary>
        public virtual void toArray0(ref byte[] value)
        {
            toArrayCommon(value, Adress, speed, dop_adr, type_rs485);
        }

        /// <summary>
        /// Блок настроек с прежними параметрами связи (по ним прибор отвечает до перезапуска).
        /// </summary>
        public virtual void toArray1(ref byte[] value)
        {
            // Differs from toArray0 only in the first 16 bytes: the three addresses and
            // type_rs485.
            toArrayCommon(value, Prev_Adress, Prev_speed, Prev_dop_adr, Prev_type_rs485);
        }

        /// <summary>
        /// Части записи блока value с их регистрами и флагами изменения.
        /// </summary>
        public virtual List<WritePart> SplitbyWtritepart(ref byte[] value)
        {
            int[] sizes = PartSizes;
            List<WritePart> parts = new List<WritePart>();
            int local = 0;
            ushort offset = SettingsRegister;
            // The last size is left out, because the serial number part is built from sn and not
            // copied from value.
            for (int i = 0; i < sizes.Length - 1; i++)
            {
                WritePart part = new WritePart { Num = i, NeedRecorded = HasChanged[i], part = new byte[sizes[i]], WriteOffset = offset };
                Array.Copy(value, local, part.part, 0, sizes[i]);
                parts.Add(part);
                local += sizes[i];
                offset += (ushort)(sizes[i] / 2);
            }
            // Always 12 bytes at the factory serial register, not after the settings block, so its
            // size does not follow PartSizes.
            WritePart snpart = new WritePart { Num = 9, NeedRecorded = HasChanged[9], part = new byte[12], WriteOffset = Drivers.ModBusMap710b.factory_sn };
            if (!string.IsNullOrEmpty(sn))
            {
                // Longer strings are cut to 12 bytes and shorter ones are padded with zeros. A
                // null or empty sn gives 12 zero bytes.
                byte[] b = System.Text.Encoding.GetEncoding(1251).GetBytes(sn);
                Array.Copy(b, snpart.part, Math.Min(b.Length, 12));
            }
            parts.Add(snpart);
            return parts;
        }

        /// <summary>
        /// CRC16 блока value вместе с заводским блоком (как его считает прибор).
        /// </summary>
        public virtual void CreateCRC(ref byte[] value, ref byte[] crc, bool canCnCH)
        {
            int size = 0;
            // For the base layout size is 548, so the CRC runs over 88 + 548 = 636 bytes. value
            // must hold at least size bytes.
            for (int i = 0; i < PartSizes.Length - 1; i++) size += PartSizes[i];
            byte[] all = new byte[88 + size];
            Factory.CopyTo(all, 0);
            Array.Copy(value, 0, all, 88, size);
            GetCRC(all, ref crc, 0, all.Length);
        }

        /// <summary>
        /// CRC16 (ModBus) байтов message[start, start + length), младший байт первым.
        /// </summary>
        public void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            // The range copies the bytes out, so start + length must not exceed message.Length.
            // Only CRC[0] and CRC[1] are set.
            ushort crc = ModBusRTU.CRC16(message[start..(start + length)], length);
            CRC[1] = (byte)(crc >> 8);
            CRC[0] = (byte)crc;
        }
    }
}
