/*
 * Builds and serializes a settings snapshot for a 710 device. toLigth gathers values and change
 * flags from the base, schema and economy settings objects, and Copy clones another snapshot,
 * recomputing a CRC when the source has none. toArray0 and toArray1 lay the fields out as 144
 * consecutive 4-byte values, 576 bytes in all. SplitbyWtritepart cuts that buffer into numbered
 * register-write parts, each flagged by the HasChanged entry of the same index. GetCRC and
 * CreateCRC compute a CRC-16 over a 664-byte image: the factory bytes, then the settings at offset
 * 88. The HasChanged indices, the field order and the part sizes must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Termostat.Common.DATA.Base;
using Termostat.Unit;
using Termostat.Unit._710;

namespace Termostat.Common.DATA._710
{
    /// <summary>
    /// Adds two temperature deltas, two address pairs and the KV_Stop flag to the base light
    /// settings; all of them sit at the tail of the serialized layout, in write part 8.
    /// </summary>
    public class AllSettings710_2L : AllSettingsBaseL
    {
        /// <summary>
        /// Taken from the selected schema's dTnv and serialized at byte 548, right after KvAv.
        /// </summary>
        public float dTnv;
        public float dTpm;
        /// <summary>
        /// Two elements, filled from PCU1 and PCU2 in toLigth and serialized as uints at bytes 556
        /// and 560.
        /// </summary>
        public UInt32[] adr_BUN;//адреса ПЦУ для работы 
        /// <summary>
        /// Two elements, filled from Vel1 and Vel2 in toLigth and serialized at bytes 564 and 568.
        /// </summary>
        public UInt32[] adr_DRV;//адреса драйверов (ПУРТЭ) для работы

        /// <summary>
        /// Serialized as the final uint at byte 572: 1 for true, 0 for false.
        /// </summary>
        public bool KV_Stop;// введено для весохозяйства - неответ при ПР=0 считать как , ответ провести работу контура

        /// <summary>
        /// Creates a new snapshot from the live settings objects; factory must not be longer than
        /// tmp.Factory or CopyTo throws. Every array is allocated here at its fixed size (4, 6, 16
        /// or 2), so toArray0 can index them without checks.
        /// </summary>
        public static AllSettings710_2L toLigth(byte[] factory, BasisSettigs710_2 _Base, Settings _ShSettings, Economy _economy)
        {
            AllSettings710_2L tmp = new AllSettings710_2L();
            factory.CopyTo(tmp.Factory, 0);
            // Each index matches the write part of the same number: 0 is the connection block, 1
            // the configuration block, 2 and 3 the schema blocks, 4 the timing block, 5 economy
            // modes 1, 2 and 4, 6 and 7 the two halves of mode 3, 8 the tail and 9 the
            // serial-number register.
            tmp.HasChanged[0] =_Base.HasChangedOnlyConnect();
            tmp.HasChanged[1] =_Base.HasConfChanged();
            tmp.HasChanged[2] =_ShSettings.HasCfg1Changed();
            tmp.HasChanged[3] =_ShSettings.HasCfg2Changed();
            tmp.HasChanged[4] =_Base.HasCfg2_1Changed();
            tmp.HasChanged[5] = _economy.HasE124Changed();
            tmp.HasChanged[6] = _economy.Emodes3.HasChanged;
            tmp.HasChanged[7] = _economy.Emodes3.HasChanged;
            // Part 8 mixes values from both sources: Kv limits, addresses and KV_Stop come from
            // the base, dTnv and dTpm from the schema. A change on either side therefore marks it.
            tmp.HasChanged[8] =_Base.HasCfg3Changed() || _ShSettings.HasCfg3Changed();
            tmp.HasChanged[9] = _Base.SerNum.HasChanged;
            tmp.sn = _Base.SerNum.Value;
            tmp.mask_ns_out = _Base.mask_ns_out1i;
            tmp.Adress = (uint)_Base.Address.Value;
            tmp.speed = (uint)_Base.BaudRate.Value;
            tmp.btype_rs485 = _Base.RS485maste.Value;
            tmp.btime_shift = _Base.TimeBreake.Value;
            tmp.dop_adr = (uint)_Base.Address2.Value;
            tmp.time_regul=(uint)_Base.time_regul.Value;
            tmp.time_long=(uint)_Base.time_long.Value;
            tmp.time_short=(uint)_Base.time_short.Value;
            tmp.Tnch=_Base.Tnch.Value;
            tmp.Trr=_Base.Trr.Value;
            tmp.btype_Siz=_Base.type_Siz.Value;
            tmp.bKv_Siz=_Base.Kv_Siz.Value;
            tmp.time_Calib=(uint)_Base.time_Calib.Value;
            tmp.Tmax_hod=(uint)_Base.Tmax_hod.Value;
            tmp.btype_Kv=_Base.type_Kv.Value;
            tmp.KvAv=_Base.KvAv.Value;
            tmp.KvMax=_Base.KvMax.Value;
            tmp.KvMin=_Base.KvMin.Value;
            tmp.strCRC=_Base.CRC;   
            tmp.CurrentDtime=_Base.CurrentDtime;
            tmp.type_TC = (uint)_Base.type_TC.Value;

            tmp.SR=(uint)_ShSettings.SelectedId.Value;
            tmp.Tmax=new float[4];
            tmp.Tmin=new float[4];
            tmp.sensT=new uint[4];
            tmp.KV_Stop = _Base.KV_Stop.Value;

            for (int cnt = 0; cnt < 4; cnt++)
            {
                tmp.Tmax[cnt] = _ShSettings.SelectShema.IKs[cnt].Max.Value;
                tmp.Tmin[cnt] = _ShSettings.SelectShema.IKs[cnt].Min.Value;
                // Enabled inputs become 1 and disabled ones 0, because the layout stores sensT as
                // uints.
                tmp.sensT[cnt] = (uint)(_ShSettings.SelectShema.IKs[cnt].IsEnabled.Value ==true?1:0);
            }

            tmp.Vl_o=_ShSettings.SelectShema.Ch.Value;                
            tmp.Vl_p=_ShSettings.SelectShema.Cr.Value;
            tmp.Tzad=_ShSettings.SelectShema.TC.Value;
            tmp.Kdif=_ShSettings.SelectShema.PIDcdif.Value;
            tmp.Kint=_ShSettings.SelectShema.PIDcint.Value;
            tmp.dTnv=_ShSettings.SelectShema.dTnv.Value;
            tmp.dTpm=_ShSettings.SelectShema.dTpm.Value;

            tmp.Tnmin=_ShSettings.Graph.Basis.Tmin.Value;
            tmp.Tpmax=_ShSettings.Graph.Basis.T11.Value;
            tmp.Tomax=_ShSettings.Graph.Basis.T21.Value;
            tmp.Tpb=_ShSettings.Graph.Basis.Tn.Value;

            tmp.Tpod=new float[6];
            tmp.Tnar=new float[6];
            tmp.Tobr=new float[6];
            for (int cnt = 0; cnt < 6; cnt++)
            {
                // Tpod and Tobr skip element 0 of Values1 and Values2, but Tnar starts at element
                // 0 of Temteraturel; for cnt = 0, Tpod takes Values1[1] while Tnar takes
                // Temteraturel[0].
                tmp.Tpod[cnt] = _ShSettings.Graph.Values1[cnt + 1].Value;
                tmp.Tobr[cnt] = _ShSettings.Graph.Values2[cnt + 1].Value;
                tmp.Tnar[cnt] = _ShSettings.Graph.Temteraturel[cnt].Value;
            }

            tmp.Teco1       =_economy.Emodes1.Teko.Value;
            tmp.Pr1         =(uint)_economy.Emodes1.Heating.Value;
            tmp.type_Eco1   = (uint)_economy.Emodes1.type_Eco.Value;
            tmp.start_Eco1  = _economy.Emodes1.Start;
            tmp.stop_Eco1   = _economy.Emodes1.Stop;

            tmp.Teco2       = _economy.Emodes2.Teko.Value;
            tmp.Pr2         = (uint)_economy.Emodes2.Heating.Value;
            tmp.type_Eco2   = (uint)_economy.Emodes2.type_Eco.Value;

            // Mode 3 holds 16 ranges, each with a start, stop, temperature and heating value. They
            // are kept as four parallel arrays, which toArray0 writes array by array, not range by
            // range.
            tmp.start_Eco3 = new uint[16];
            tmp.stop_Eco3 = new uint[16];
            tmp.Teco3 = new float[16];
            tmp.Pr3 = new uint[16];
            for (int cnt = 0; cnt < 16; cnt++)
            {
                tmp.start_Eco3[cnt] = _economy.Emodes3.Ranges[cnt].TBegin;
                tmp.stop_Eco3[cnt]  = _economy.Emodes3.Ranges[cnt].TEnd;
                tmp.Teco3[cnt]      = _economy.Emodes3.Ranges[cnt].Teco.Value;
                tmp.Pr3[cnt]        = (uint)_economy.Emodes3.Ranges[cnt].H.Value;
            }

            tmp.Teco4       = _economy.Emodes4.Teko.Value;
            tmp.Pr4         = (uint)_economy.Emodes4.Heating.Value;
            tmp.type_Eco4   = (uint)_economy.Emodes4.type_Eco.Value;
            tmp.start_Eco4  = _economy.Emodes4.Start;
            tmp.stop_Eco4   = _economy.Emodes4.Stop;

            tmp.adr_BUN = new uint[2];
            tmp.adr_BUN[0] = (uint)_Base.PCU1.Value;
            tmp.adr_BUN[1] = (uint)_Base.PCU2.Value;
            tmp.adr_DRV = new uint[2];
            tmp.adr_DRV[0] = (uint)_Base.Vel1.Value;
            tmp.adr_DRV[1] = (uint)_Base.Vel2.Value;
            return tmp;
        }

        /// <summary>
        /// Copies the listed fields from __copy into this instance. Every array field is
        /// reallocated at its fixed length, so the result shares no arrays with the source, and a
        /// null source array leaves zeros.
        /// </summary>
        public virtual void Copy(AllSettings710_2L __copy)
        {
            sn = __copy.sn;
            Adress = __copy.Adress;
            speed = __copy.speed;
            dop_adr = __copy.dop_adr;
            type_rs485 = __copy.type_rs485;
            Prev_Adress=__copy.Prev_Adress;
            Prev_speed=__copy.Prev_speed;
            Prev_dop_adr=__copy.Prev_dop_adr;
            Prev_type_rs485=__copy.Prev_type_rs485;

            time_shift=__copy.time_shift;
            mask_ns_out = __copy.mask_ns_out;

            type_Kv = __copy.type_Kv;
            type_TC = __copy.type_TC;
            type_Siz = __copy.type_Siz;
            Kv_Siz=__copy.Kv_Siz;
            time_Calib=__copy.time_Calib;
            Tmax_hod=__copy.Tmax_hod;

            SR=__copy.SR;
            sensT=new UInt32[4];
            // The null check lets a partly filled source pass. CopyTo still throws if the source
            // array is longer than the fixed length, for example a five-element sensT.
            if (__copy.sensT != null) __copy.sensT.CopyTo(sensT, 0);

            Tnar=new float[6];
            if (__copy.Tnar != null) __copy.Tnar.CopyTo(Tnar, 0);
            Tpod=new float[6];
            if (__copy.Tpod != null) __copy.Tpod.CopyTo(Tpod, 0);
            Tobr=new float[6];
            if (__copy.Tobr != null) __copy.Tobr.CopyTo(Tobr, 0);
            Tnmin=__copy.Tnmin;
            Tpmax=__copy.Tpmax;
            Tomax=__copy.Tomax;
            Tpb=__copy.Tpb;
            Tzad=__copy.Tzad;
            Tmax=new float[4];
            if (__copy.Tmax != null) __copy.Tmax.CopyTo(Tmax, 0);
            Tmin=new float[4];
            if (__copy.Tmin != null) __copy.Tmin.CopyTo(Tmin, 0);
            Vl_p=__copy.Vl_p;
            Vl_o=__copy.Vl_o;
            Kint=__copy.Kint;
            Kdif=__copy.Kdif;
            time_regul=__copy.time_regul;
            time_long=__copy.time_long;
            time_short=__copy.time_short;
            Tnch=__copy.Tnch;
            Trr=__copy.Trr;

            Teco1 = __copy.Teco1;
            Pr1   = __copy.Pr1;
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
            if (__copy.Teco3 != null) __copy.Teco3.CopyTo(Teco3, 0);
            Pr3 = new UInt32[16];
            if (__copy.Pr3 != null) __copy.Pr3.CopyTo(Pr3, 0);
            start_Eco3 = new UInt32[16];
            if (__copy.start_Eco3 != null) __copy.start_Eco3.CopyTo(start_Eco3, 0);
            stop_Eco3 = new UInt32[16];
            if (__copy.stop_Eco3 != null) __copy.stop_Eco3.CopyTo(stop_Eco3, 0);

            KvMax = __copy.KvMax;
            KvMin = __copy.KvMin;
            KvAv = __copy.KvAv;

            dTnv= __copy.dTnv;
            dTpm = __copy .dTpm ;

            // The array is allocated at the source length, and both elements are then copied
            // explicitly. A null array, or one shorter than two, raises an exception; the catch
            // replaces it with two zeros so toArray0 can still read indices 0 and 1.
            try
            {
                adr_BUN =new UInt32[__copy.adr_BUN.Length];
                adr_BUN[0] = __copy.adr_BUN[0];	    //адреса ПЦУ для работы
                adr_BUN[1] = __copy.adr_BUN[1];	    //адреса ПЦУ для работы
            }
            catch 
            {
                adr_BUN = new UInt32[2];
            }
            try
            {
                adr_DRV = new UInt32[__copy.adr_DRV.Length];
                adr_DRV[0]=__copy.adr_DRV[0];
                adr_DRV[1]=__copy.adr_DRV[1];
            }
            catch 
            {
                adr_DRV = new UInt32[2];
            }
            KV_Stop=__copy.KV_Stop;
           
            strCRC = __copy.strCRC;
            // CRC is always a fresh 4-byte array, and GetCRC fills only its first two bytes.
            CRC = new byte[4];  
            try
            {
                // A source CRC is reused as is; otherwise the CRC is recomputed from the fields
                // this instance has just copied.
                if (__copy.CRC != null) 
                    __copy.CRC.CopyTo(CRC, 0);               
                else
                {
                    // Builds the same 664-byte image as CreateCRC, with Factory first and the
                    // settings at 88, but also writes the serial number at 76.
                    Byte[] tmp2 = new byte[664];
                    toArray0(ref tmp2);

                    byte[] gleb = new byte[664];
                    Factory.CopyTo(gleb, 0);

                    byte[] SNArray;
                    try
                    {
                        // The serial is encoded with code page 1251. If sn is null, GetBytes
                        // throws and the string "1" is encoded instead.
                        SNArray = Encoding.GetEncoding(1251).GetBytes(sn);
                    }
                    catch
                    {
                        SNArray = Encoding.GetEncoding(1251).GetBytes("1");
                    }

                    // Serial bytes start at offset 76. Anything past 12 bytes spills into the
                    // region from 88, which the next Array.Copy overwrites. A serial longer than
                    // 588 bytes throws, the outer catch swallows the exception, and CRC stays all
                    // zero.
                    for (int cnt = 0; cnt < SNArray.Count(); cnt++)
                        gleb[cnt + 76] = SNArray[cnt];
                    Array.Copy(tmp2, 0, gleb, 88, 576);
                    // The checksum covers all 664 bytes. On any earlier failure the outer catch
                    // discards the exception and CRC keeps the zeros from its allocation.
                    GetCRC(gleb, ref CRC, 0, 664);
                }
            }
            catch (Exception) { }
            CurrentDtime = __copy.CurrentDtime;
            WorkMode = __copy.WorkMode;

        }

        /// <summary>
        /// Writes param as 4 bytes in BitConverter's machine byte order at offset and returns
        /// offset + 4, so calls can chain. value must have room, or Array.Copy throws.
        /// </summary>
        protected int setUintParam(ref byte[] value, int offset, UInt32 param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }
        /// <summary>
        /// Same as setUintParam, for a 32-bit float.
        /// </summary>
        protected int setFloatParam(ref byte[] value, int offset, float param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }

        /// <summary>
        /// Writes the current settings into value, which must be at least 576 bytes long, with
        /// every array allocated at its fixed size as toLigth and Copy ensure. This order fixes the
        /// byte offsets that the part sizes in SplitbyWtritepart depend on.
        /// </summary>
        public override void toArray0(ref byte[] value)
        {
            int offset = 0;
            offset = setUintParam(ref value, offset, Adress);
            offset = setUintParam(ref value, offset, speed);
            offset = setUintParam(ref value, offset, dop_adr);
            offset = setUintParam(ref value, offset, type_rs485);
            offset = setUintParam(ref value, offset, time_shift);
            offset = setUintParam(ref value, offset, mask_ns_out);
            offset = setUintParam(ref value, offset, type_Kv);
            offset = setUintParam(ref value, offset, type_TC);
            offset = setUintParam(ref value, offset, type_Siz);
            offset = setUintParam(ref value, offset, Kv_Siz);
            offset = setUintParam(ref value, offset, time_Calib);
            offset = setUintParam(ref value, offset, Tmax_hod);
            offset = setUintParam(ref value, offset, SR);
            // sensT starts at byte 52, after the 13 leading uints.
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setUintParam(ref value, offset, sensT[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tnar[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tpod[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tobr[cnt]);

            offset = setFloatParam(ref value, offset, Tnmin);
            offset = setFloatParam(ref value, offset, Tpmax);
            offset = setFloatParam(ref value, offset, Tomax);
            offset = setFloatParam(ref value, offset, Tpb);
            // Tzad, at byte 156, is the first field of write part 3; the run from SR through Tpb
            // fills part 2.
            offset = setFloatParam(ref value, offset, Tzad);
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setFloatParam(ref value, offset, Tmax[cnt]);
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setFloatParam(ref value, offset, Tmin[cnt]);
            offset = setFloatParam(ref value, offset, Vl_p);
            offset = setFloatParam(ref value, offset, Vl_o);
            offset = setFloatParam(ref value, offset, Kint);
            offset = setFloatParam(ref value, offset, Kdif);
            offset = setUintParam(ref value, offset, time_regul);
            offset = setUintParam(ref value, offset, time_long);
            offset = setUintParam(ref value, offset, time_short);
            offset = setFloatParam(ref value, offset, Tnch);
            offset = setFloatParam(ref value, offset, Trr);

            // Economy modes 1, 2 and 4 occupy bytes 228 to 279, which is write part 5. Mode 2 has
            // no start or stop time, so it takes 12 bytes against 20 for each of the others.
            offset = setFloatParam(ref value, offset, Teco1);
            offset = setUintParam(ref value, offset, Pr1);
            offset = setUintParam(ref value, offset, type_Eco1);
            offset = setUintParam(ref value, offset, start_Eco1);
            offset = setUintParam(ref value, offset, stop_Eco1);
            offset = setFloatParam(ref value, offset, Teco2);
            offset = setUintParam(ref value, offset, Pr2);
            offset = setUintParam(ref value, offset, type_Eco2);
            offset = setFloatParam(ref value, offset, Teco4);
            offset = setUintParam(ref value, offset, Pr4);
            offset = setUintParam(ref value, offset, type_Eco4);
            offset = setUintParam(ref value, offset, start_Eco4);
            offset = setUintParam(ref value, offset, stop_Eco4);


            // Teco3 and Pr3, at bytes 280 to 407, form part 6; start_Eco3 and stop_Eco3, at 408 to
            // 535, form part 7.
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setFloatParam(ref value, offset, Teco3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, Pr3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, start_Eco3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, stop_Eco3[cnt]);


            offset = setFloatParam(ref value, offset, KvMax);
            offset = setFloatParam(ref value, offset, KvMin);
            offset = setFloatParam(ref value, offset, KvAv);

            offset = setFloatParam(ref value, offset, dTnv);
            offset = setFloatParam(ref value, offset, dTpm);

            offset = setUintParam(ref value, offset, adr_BUN[0]);
            offset = setUintParam(ref value, offset, adr_BUN[1]);
            offset = setUintParam(ref value, offset, adr_DRV[0]);
            offset = setUintParam(ref value, offset, adr_DRV[1]);

            // The last field, ending exactly at byte 576.
            offset = setUintParam(ref value, offset, KV_Stop ? 1u : 0u);
            
        }
        /// <summary>
        /// Uses the same 576-byte layout as toArray0, except that the first four fields come from
        /// the Prev_ values rather than the current address, speed, extra address and RS-485 type.
        /// Changing one layout without the other shifts offsets between the two buffers.
        /// </summary>
        public override void toArray1(ref byte[] value)
        {
            int offset = 0;
            offset = setUintParam(ref value, offset, Prev_Adress);
            offset = setUintParam(ref value, offset, Prev_speed);
            offset = setUintParam(ref value, offset, Prev_dop_adr);
            offset = setUintParam(ref value, offset, Prev_type_rs485);
            offset = setUintParam(ref value, offset, time_shift);
            offset = setUintParam(ref value, offset, mask_ns_out);
            offset = setUintParam(ref value, offset, type_Kv);
            offset = setUintParam(ref value, offset, type_TC);
            offset = setUintParam(ref value, offset, type_Siz);
            offset = setUintParam(ref value, offset, Kv_Siz);
            offset = setUintParam(ref value, offset, time_Calib);
            offset = setUintParam(ref value, offset, Tmax_hod);
            offset = setUintParam(ref value, offset, SR);
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setUintParam(ref value, offset, sensT[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tnar[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tpod[cnt]);
            for (int cnt = 0; cnt < 6; cnt++)
                offset = setFloatParam(ref value, offset, Tobr[cnt]);

            offset = setFloatParam(ref value, offset, Tnmin);
            offset = setFloatParam(ref value, offset, Tpmax);
            offset = setFloatParam(ref value, offset, Tomax);
            offset = setFloatParam(ref value, offset, Tpb);
            offset = setFloatParam(ref value, offset, Tzad);
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setFloatParam(ref value, offset, Tmax[cnt]);
            for (int cnt = 0; cnt < 4; cnt++)
                offset = setFloatParam(ref value, offset, Tmin[cnt]);
            offset = setFloatParam(ref value, offset, Vl_p);
            offset = setFloatParam(ref value, offset, Vl_o);
            offset = setFloatParam(ref value, offset, Kint);
            offset = setFloatParam(ref value, offset, Kdif);
            offset = setUintParam(ref value, offset, time_regul);
            offset = setUintParam(ref value, offset, time_long);
            offset = setUintParam(ref value, offset, time_short);
            offset = setFloatParam(ref value, offset, Tnch);
            offset = setFloatParam(ref value, offset, Trr);

            offset = setFloatParam(ref value, offset, Teco1);
            offset = setUintParam(ref value, offset, Pr1);
            offset = setUintParam(ref value, offset, type_Eco1);
            offset = setUintParam(ref value, offset, start_Eco1);
            offset = setUintParam(ref value, offset, stop_Eco1);
            offset = setFloatParam(ref value, offset, Teco2);
            offset = setUintParam(ref value, offset, Pr2);
            offset = setUintParam(ref value, offset, type_Eco2);
            offset = setFloatParam(ref value, offset, Teco4);
            offset = setUintParam(ref value, offset, Pr4);
            offset = setUintParam(ref value, offset, type_Eco4);
            offset = setUintParam(ref value, offset, start_Eco4);
            offset = setUintParam(ref value, offset, stop_Eco4);


            for (int cnt = 0; cnt < 16; cnt++)
                offset = setFloatParam(ref value, offset, Teco3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, Pr3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, start_Eco3[cnt]);
            for (int cnt = 0; cnt < 16; cnt++)
                offset = setUintParam(ref value, offset, stop_Eco3[cnt]);


            offset = setFloatParam(ref value, offset, KvMax);
            offset = setFloatParam(ref value, offset, KvMin);
            offset = setFloatParam(ref value, offset, KvAv);

            offset = setFloatParam(ref value, offset, dTnv);
            offset = setFloatParam(ref value, offset, dTpm);

            offset = setUintParam(ref value, offset, adr_BUN[0]);
            offset = setUintParam(ref value, offset, adr_BUN[1]);
            offset = setUintParam(ref value, offset, adr_DRV[0]);
            offset = setUintParam(ref value, offset, adr_DRV[1]);

            offset = setUintParam(ref value, offset, KV_Stop ? 1u : 0u);
        }

        /// <summary>
        /// Slices a 576-byte buffer from toArray0 or toArray1 into nine consecutive parts and adds
        /// a tenth. The byte offset advances by each part size, while the register address advances
        /// by half of it because registers are 2 bytes wide: part 0 starts at SettingsRegister,
        /// part 1 at +6 and part 2 at +24.
        /// </summary>
        public override List<WritePart> SplitbyWtritepart(ref byte[] value)
        {
           
            // The first nine sizes sum to 576 and fall on toArray0 field boundaries. For example,
            // 12 bytes covers Adress, speed and dop_adr, and 108 bytes runs from SR through Tpb.
            int[] partsize={12,36,108,52,20,52,128,128,40,12};
            List<WritePart> result = new List<WritePart>();
            int biases = 0;
            ushort curbiases = SettingsRegister;
            for (int cnt = 0; cnt < 9; cnt++)
            {
                WritePart tmp;
                tmp.Num = cnt;
                // NeedRecorded takes the HasChanged flag with the same index, so only parts that
                // toLigth flagged are marked for writing.
                tmp.NeedRecorded = HasChanged[tmp.Num];
                tmp.part = new byte[partsize[cnt]];
                tmp.WriteOffset = curbiases;
                Array.Copy(value, biases, tmp.part, 0, partsize[cnt]);
                result.Add(tmp);
                biases += partsize[cnt];
                curbiases += (ushort)(partsize[cnt] / 2);

            }
            {
                // Part 9 is not sliced from value. Its 12-byte buffer is left as allocated, and it
                // targets the factory_sn register rather than continuing after part 8.
                WritePart tmp;
                tmp.Num = 9;
                tmp.NeedRecorded = HasChanged[tmp.Num];
                tmp.part = new byte[partsize[9]];
                tmp.WriteOffset = Drivers.ModBusMap710b.factory_sn;
                result.Add(tmp);
            }
            return result;
        }

        //расчет CRC
        public  void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            // CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001, the Modbus RTU
            // checksum. The loop runs from start up to but not including length, so length is an
            // end index, not a count.
            ushort CRCFull = 0xFFFF;

            for (int i = start; i < length; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    // Shifts right one bit; when the bit shifted out was 1, the polynomial is
                    // folded in.
                    ushort CRCLSB = (ushort)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            // The low byte goes to CRC[0] and the high byte to CRC[1], so CRC needs at least two
            // elements.
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }
        /// <summary>
        /// Расчет контрольной суммы фрагмента программной памяти
        /// </summary>
        /// <param name="value">фрагмент памяти</param>
        /// <param name="crc">вычисленное значение контрольной суммы</param>
        public override void CreateCRC(ref byte[] value, ref byte[] crc, bool canCnCH)
        {
            // Builds a 664-byte image (332 * 2) with Factory at 0 and the first 576 bytes of value
            // at 88, which fills it exactly (88 + 576 = 664), then computes the CRC of the whole
            // image into crc. Unlike the fallback in Copy, nothing is written at 76, so those
            // bytes come from Factory.
            int lenght = 332;
            int workLenght = 576;
            byte[] tmpW = new byte[lenght * 2];
            Factory.CopyTo(tmpW, 0);
            Array.Copy(value, 0, tmpW, 88, workLenght);
            GetCRC(tmpW, ref crc, 0, lenght * 2);
        }

    }

    
}
