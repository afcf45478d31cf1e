/*
 * Copies one old-format settings record into another, scalar by scalar, and clones each array into
 * a fresh one of fixed length. When the source has no checksum, a new four-byte one is built: this
 * record is serialized, laid into a copy of Factory next to the serial number, and the whole
 * buffer is hashed.
 */
using System.Linq;
using System.Xml.Serialization;
using xml = System.Xml;
using xl = System.Xml.Linq;
using System;
using Termostat.Common.DATA.Base;
using System.Text;

namespace Termostat.Common.DATA.Old
{
    public class AllSettingsLOld : AllSettingsBaseL
    {
        /// <summary>
        /// Overwrites this instance from __copy; arrays are reallocated, so a later edit to one
        /// instance's array never changes the other's.
        /// </summary>
        public void Copy(AllSettingsLOld __copy)
        {
            sn = __copy.sn;
            Adress = __copy.Adress;
            speed = __copy.speed;
            dop_adr = __copy.dop_adr;
            type_rs485 = __copy.type_rs485;

            Prev_Adress = __copy.Prev_Adress;
            Prev_speed = __copy.Prev_speed;
            Prev_dop_adr = __copy.Prev_dop_adr;
            Prev_type_rs485 = __copy.Prev_type_rs485;
            time_shift = __copy.time_shift;
            mask_ns_out = __copy.mask_ns_out;
            type_Kv = __copy.type_Kv;
            type_TC = __copy.type_TC;
            type_Siz = __copy.type_Siz;
            Kv_Siz = __copy.Kv_Siz;
            time_Calib = __copy.time_Calib;
            Tmax_hod = __copy.Tmax_hod;
            SR = __copy.SR;
            // Each source array must be no longer than its new target, or CopyTo throws; a shorter
            // source leaves trailing zeros.
            sensT = new uint[4];
            __copy.sensT.CopyTo(sensT, 0);
            Tnar = new float[6];
            __copy.Tnar.CopyTo(Tnar, 0);
            Tpod = new float[6];
            __copy.Tpod.CopyTo(Tpod, 0);
            Tobr = new float[6];
            __copy.Tobr.CopyTo(Tobr, 0);
            Tnmin = __copy.Tnmin;
            Tpmax = __copy.Tpmax;
            Tomax = __copy.Tomax;
            Tpb = __copy.Tpb;
            Tzad = __copy.Tzad;
            Tmax = new float[4];
            __copy.Tmax.CopyTo(Tmax, 0);
            Tmin = new float[4];
            __copy.Tmin.CopyTo(Tmin, 0);
            Vl_p = __copy.Vl_p;
            Vl_o = __copy.Vl_o;
            Kint = __copy.Kint;
            Kdif = __copy.Kdif;
            time_regul = __copy.time_regul;
            time_long = __copy.time_long;
            time_short = __copy.time_short;
            Tnch = __copy.Tnch;
            Trr = __copy.Trr;
            Teco1 = __copy.Teco1;
            Pr1 = __copy.Pr1;
            type_Eco1 = __copy.type_Eco1;
            start_Eco1 = __copy.start_Eco1;
            stop_Eco1 = __copy.stop_Eco1;
            Teco2 = __copy.Teco2;
            Pr2 = __copy.Pr2;
            type_Eco2 = __copy.type_Eco2;
			
            Teco4 = __copy.Teco4;
            Pr4 = __copy.Pr4;
            type_Eco4 = __copy.type_Eco4;
            start_Eco4 = __copy.start_Eco4;
            stop_Eco4 = __copy.stop_Eco4;
 			
            Teco3 = new float[16];
            __copy.Teco3.CopyTo(Teco3, 0);
            Pr3 = new uint[16];
            __copy.Pr3.CopyTo(Pr3, 0);
            start_Eco3 = new uint[16];
            __copy.start_Eco3.CopyTo(start_Eco3, 0);
            stop_Eco3 = new uint[16];
            __copy.stop_Eco3.CopyTo(stop_Eco3, 0);
            KvMax = __copy.KvMax;
            KvMin = __copy.KvMin;
            KvAv = __copy.KvAv;
            strCRC = __copy.strCRC;
            // CRC is always a new four-byte array, filled either from the source or by the
            // recomputation below.
            CRC = new byte[4];
            if (__copy.CRC != null)
            {
                __copy.CRC.CopyTo(CRC, 0);
            }
            else
            {

                // toArray0 is called on this instance, so every field above must already be copied
                // for the checksum to reflect it.
                byte[] bcopy = new byte[568];
                this.toArray0(ref bcopy);
                // The buffer starts as a copy of Factory, which must not exceed 636 bytes.
                byte[] fb = new byte[636];
                Factory.CopyTo(fb, 0);
                byte[] bg;
                // The serial number is encoded with code page 1251; if that throws, for example on
                // a null sn, the string "1" is encoded instead.
                try { bg = Encoding.GetEncoding(1251).GetBytes(sn); }
                catch { bg = Encoding.GetEncoding(1251).GetBytes("1"); }
                for (int i = 0; i < bg.Count(); i++)
                {
                    // Serial bytes are written from offset 76; a 5-byte serial fills offsets 76 to
                    // 80.
                    fb[i + 76] = bg[i];
                }
                // The first 548 serialized bytes fill offsets 88 to 635, the end of the buffer,
                // overwriting any serial bytes that reached past 87.
                Array.Copy(bcopy, 0, fb, 88, 548);
                GetCRC(fb, ref CRC, 0, 636);
            }
            CurrentDtime = __copy.CurrentDtime;
            WorkMode = __copy.WorkMode;
        }



    }
}
