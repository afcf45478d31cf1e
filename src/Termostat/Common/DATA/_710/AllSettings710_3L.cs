/*
 * Builds a settings record from the unit models, serializes it into a 612-byte image of four-byte
 * values, splits that image into register write blocks, and computes a CRC-16 over a
 * factory-plus-settings image. toLigth fills the fields and sets one HasChanged flag per write
 * block. toArray0 (current connection values) or toArray1 (the Prev_ connection values) writes the
 * image, and SplitbyWtritepart cuts it into nine consecutive blocks plus a separate serial block.
 * Each block is marked for writing by the HasChanged entry with the same index. The block sizes in
 * SplitbyWtritepart and the field order in both toArray methods must stay in step, or blocks will
 * carry the wrong fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Termostat.Common.DATA._710
{
    /// <summary>
    /// Adds the fields serialized at the end of write block 8: type_Relay at byte 576, din 580,
    /// Trelay 584, Toff 588, dT_culc 592, type_4_20 596, Ppor 600, Pmax 604 and type_reset 608,
    /// ending the image at 611. nAccess is not part of the image.
    /// </summary>
    public class AllSettings710_3L : AllSettings710_2L
    {
        /// <summary>
        /// Serialized through a cast to uint, which keeps the bit pattern in the default unchecked
        /// context, so -1 is written as FF FF FF FF.
        /// </summary>
        public int type_Relay;
        /// <summary>
        /// Written at offset 584, after din, so the declaration order here does not match the image
        /// order.
        /// </summary>
        public int Trelay;
        /// <summary>
        /// Written signed through setIntParam at offset 588.
        /// </summary>
        public int Toff;
        /// <summary>
        /// Written at offset 580, between type_Relay and Trelay.
        /// </summary>
        public uint din;
        public int dT_culc;
        public int type_4_20;
        /// <summary>
        /// Ppor and Pmax are written as four-byte floats at offsets 600 and 604.
        /// </summary>
        public float Ppor;
        public float Pmax;
        public int type_reset;
        /// <summary>
        /// Not set by toLigth, not copied by Copy, and not written by either toArray method.
        /// </summary>
        public bool nAccess;

        /// <summary>
        /// Creates a record from the factory bytes and the unit models, and raises each HasChanged
        /// flag for the block of the same index so only edited blocks get NeedRecorded. The source
        /// collections need enough entries, or an index exception propagates: 4 IKs, 7 entries in
        /// Values1 and Values2, 6 in Temteraturel and 16 economy ranges.
        /// </summary>
        public static AllSettings710_3L toLigth(byte[] factory, Unit._710.BasisSettigs710_2 _Base, Unit.Settings _ShSettings, Unit.Economy _economy, Relay _relay)
        {
            AllSettings710_3L _i = new AllSettings710_3L();

            // _i.Factory must be non-null and at least as long as factory, or CopyTo throws.
            factory.CopyTo(_i.Factory, 0);

            // Flag i governs write block i. Block 0 holds Adress, speed and dop_adr; block 1 holds
            // type_rs485 through Tmax_hod; block 2 holds SR through Tpb; block 3 holds Tzad
            // through Kdif; block 4 holds time_regul through Trr; block 5 holds the economy fields
            // of modes 1, 2 and 4.
            _i.HasChanged[0] = _Base.HasChangedOnlyConnect();
            _i.HasChanged[1] = _Base.HasConfChanged();
            _i.HasChanged[2] = _ShSettings.HasCfg1Changed();
            _i.HasChanged[3] = _ShSettings.HasCfg2Changed();
            _i.HasChanged[4] = _Base.HasCfg2_1Changed();
            _i.HasChanged[5] = _economy.HasE124Changed();
            // Blocks 6 and 7 both hold mode 3 data: block 6 has Teco3 and Pr3, and block 7 has
            // start_Eco3 and stop_Eco3. The same flag therefore marks both.
            _i.HasChanged[6] = _economy.Emodes3.HasChanged;
            _i.HasChanged[7] = _economy.Emodes3.HasChanged;
            // Block 8 mixes base, scheme and relay fields, so a change in any of the three marks
            // it.
            _i.HasChanged[8] = _Base.HasCfg3Changed() || _ShSettings.HasCfg3Changed() || _relay.HasChanged;

            // Block 9 is the serial block, written at factory_sn instead of after block 8.
            _i.HasChanged[9] = _Base.SerNum.HasChanged;

            _i.sn = _Base.SerNum.Value;
            _i.mask_ns_out = _Base.mask_ns_out1i;

            _i.Adress = (uint)_Base.Address.Value;
            _i.speed = (uint)_Base.BaudRate.Value;

            _i.btype_rs485 = _Base.RS485maste.Value;
            _i.btime_shift = _Base.TimeBreake.Value;
            _i.dop_adr = (uint)_Base.Address2.Value;
            _i.time_regul = (uint)_Base.time_regul.Value;
            _i.time_long = (uint)_Base.time_long.Value;
            _i.time_short = (uint)_Base.time_short.Value;
            _i.Tnch = _Base.Tnch.Value;
            _i.Trr = _Base.Trr.Value;
            _i.btype_Siz = _Base.type_Siz.Value;
            _i.bKv_Siz = _Base.Kv_Siz.Value;
            _i.time_Calib = (uint)_Base.time_Calib.Value;
            _i.Tmax_hod = (uint)_Base.Tmax_hod.Value;
            _i.btype_Kv = _Base.type_Kv.Value;

            _i.KvAv = _Base.KvAv.Value;
            _i.KvMax = _Base.KvMax.Value;
            _i.KvMin = _Base.KvMin.Value;
            _i.strCRC = _Base.CRC;
            _i.CurrentDtime = _Base.CurrentDtime;
            _i.type_TC = (uint)_Base.type_TC.Value;

            _i.SR = (uint)_ShSettings.SelectedId.Value;

            // Arrays are allocated at the lengths toArray0 indexes. The four IK entries feed Tmax,
            // Tmin and sensT, with sensT set to 1 for an enabled entry and 0 otherwise.
            _i.Tmax = new float[4];
            _i.Tmin = new float[4];
            _i.sensT = new uint[4];
            _i.KV_Stop = _Base.KV_Stop.Value;
            for (int i = 0; i < 4; i++)
            {
                _i.Tmax[i] = _ShSettings.SelectShema.IKs[i].Max.Value;
                _i.Tmin[i] = _ShSettings.SelectShema.IKs[i].Min.Value;
                _i.sensT[i] = (uint)(_ShSettings.SelectShema.IKs[i].IsEnabled.Value ? 1 : 0);
            }
            _i.Vl_o = _ShSettings.SelectShema.Ch.Value;
            _i.Vl_p = _ShSettings.SelectShema.Cr.Value;
            _i.Tzad = _ShSettings.SelectShema.TC.Value;
            _i.Kdif = _ShSettings.SelectShema.PIDcdif.Value;
            _i.Kint = _ShSettings.SelectShema.PIDcint.Value;
            _i.dTnv = _ShSettings.SelectShema.dTnv.Value;
            _i.dTpm = _ShSettings.SelectShema.dTpm.Value;

            _i.Tnmin = _ShSettings.Graph.Basis.Tmin.Value;
            _i.Tpmax = _ShSettings.Graph.Basis.T11.Value;
            _i.Tomax = _ShSettings.Graph.Basis.T21.Value;
            _i.Tpb = _ShSettings.Graph.Basis.Tn.Value;

            _i.Tpod = new float[6];
            _i.Tnar = new float[6];
            _i.Tobr = new float[6];

            // The curve sources are shifted by one. Tpod[0] comes from Values1[1] and Tobr[0] from
            // Values2[1], while Tnar[0] comes from Temteraturel[0].
            for (int i = 0; i < 6; i++)
            {
                _i.Tpod[i] = _ShSettings.Graph.Values1[i + 1].Value;

                _i.Tobr[i] = _ShSettings.Graph.Values2[i + 1].Value;

                _i.Tnar[i] = _ShSettings.Graph.Temteraturel[i].Value;

            }

            _i.Teco1 = _economy.Emodes1.Teko.Value;
            _i.Pr1 = (uint)_economy.Emodes1.Heating.Value;
            _i.type_Eco1 = (uint)_economy.Emodes1.type_Eco.Value;
            _i.start_Eco1 = _economy.Emodes1.Start;
            _i.stop_Eco1 = _economy.Emodes1.Stop;

            _i.Teco2 = _economy.Emodes2.Teko.Value;
            _i.Pr2 = (uint)_economy.Emodes2.Heating.Value;
            _i.type_Eco2 = (uint)_economy.Emodes2.type_Eco.Value;

            // Mode 3 has 16 ranges, and each one gives a start, an end, a temperature and an H
            // value, which lands in Pr3.
            _i.start_Eco3 = new uint[16];
            _i.stop_Eco3 = new uint[16];
            _i.Teco3 = new float[16];
            _i.Pr3 = new uint[16];
            for (int i = 0; i < 16; i++)
            {
                _i.start_Eco3[i] = _economy.Emodes3.Ranges[i].TBegin;
                _i.stop_Eco3[i] = _economy.Emodes3.Ranges[i].TEnd;
                _i.Teco3[i] = _economy.Emodes3.Ranges[i].Teco.Value;
                _i.Pr3[i] = (uint)_economy.Emodes3.Ranges[i].H.Value;
            }

            _i.Teco4 = _economy.Emodes4.Teko.Value;
            _i.Pr4 = (uint)_economy.Emodes4.Heating.Value;
            _i.type_Eco4 = (uint)_economy.Emodes4.type_Eco.Value;
            _i.start_Eco4 = _economy.Emodes4.Start;
            _i.stop_Eco4 = _economy.Emodes4.Stop;

            // Two addresses each, serialized in block 8 right after dTpm.
            _i.adr_BUN = new uint[2];
            _i.adr_BUN[0] = (uint)_Base.PCU1.Value;
            _i.adr_BUN[1] = (uint)_Base.PCU2.Value;

            _i.adr_DRV = new uint[2];
            _i.adr_DRV[0] = (uint)_Base.Vel1.Value;
            _i.adr_DRV[1] = (uint)_Base.Vel2.Value;

            _i.type_Relay = _relay.type_Relay.Value;
            _i.Trelay = _relay.Trelay.Value;
            _i.Toff = _relay.Toff.Value;
            _i.din = (uint)_relay.din.Value;
            // dT_culc is taken from the selected scheme's dTp, not from the relay model.
            _i.dT_culc = _ShSettings.SelectShema.dTp.Value;

            _i.type_4_20 = _Base.type_4_20.Value;
            _i.Ppor = _relay.Ppor.Value;
            _i.Pmax = _relay.Pmax.Value;
            _i.type_reset = _relay.type_reset.Value;
            return _i;
        }
        /// <summary>
        /// Copies the serialized fields, the Prev_ connection fields, strCRC, CurrentDtime and
        /// WorkMode from the source. Every array is allocated fresh, so the two instances share
        /// none of them. HasChanged, Factory and nAccess keep this instance's values.
        /// </summary>
        public virtual void Copy(AllSettings710_3L __copy )
        {
                this.sn = __copy.sn;
                this.Adress = __copy.Adress;
                this.speed = __copy.speed;
                this.dop_adr = __copy.dop_adr;
                this.type_rs485 = __copy.type_rs485;
                this.Prev_Adress = __copy.Prev_Adress;
                this.Prev_speed = __copy.Prev_speed;
                this.Prev_dop_adr = __copy.Prev_dop_adr;
                this.Prev_type_rs485 = __copy.Prev_type_rs485;
                this.time_shift = __copy.time_shift;
                this.mask_ns_out = __copy.mask_ns_out;
                this.type_Kv = __copy.type_Kv;
                this.type_TC = __copy.type_TC;
                this.type_Siz = __copy.type_Siz;
                this.Kv_Siz = __copy.Kv_Siz;
                this.time_Calib = __copy.time_Calib;
                this.Tmax_hod = __copy.Tmax_hod;
                this.SR = __copy.SR;
                // Each array is recreated at the length toArray0 reads. A null source leaves
                // zeros, and a source longer than the target makes CopyTo throw, which is not
                // caught here.
                this.sensT = new uint[4];
                if (__copy.sensT != null)
                {
                    __copy.sensT.CopyTo(this.sensT, 0);
                }
                this.Tnar = new float[6];
                if (__copy.Tnar != null)
                {
                    __copy.Tnar.CopyTo(this.Tnar, 0);
                }
                this.Tpod = new float[6];
                if (__copy.Tpod != null)
                {
                    __copy.Tpod.CopyTo(this.Tpod, 0);
                }
                this.Tobr = new float[6];
                if (__copy.Tobr != null)
                {
                    __copy.Tobr.CopyTo(this.Tobr, 0);
                }
                this.Tnmin = __copy.Tnmin;
                this.Tpmax = __copy.Tpmax;
                this.Tomax = __copy.Tomax;
                this.Tpb = __copy.Tpb;
                this.Tzad = __copy.Tzad;
                this.Tmax = new float[4];
                if (__copy.Tmax != null)
                {
                    __copy.Tmax.CopyTo(this.Tmax, 0);
                }
                this.Tmin = new float[4];
                if (__copy.Tmin != null)
                {
                    __copy.Tmin.CopyTo(this.Tmin, 0);
                }
                this.Vl_p = __copy.Vl_p;
                this.Vl_o = __copy.Vl_o;
                this.Kint = __copy.Kint;
                this.Kdif = __copy.Kdif;
                this.time_regul = __copy.time_regul;
                this.time_long = __copy.time_long;
                this.time_short = __copy.time_short;
                this.Tnch = __copy.Tnch;
                this.Trr = __copy.Trr;
                this.Teco1 = __copy.Teco1;
                this.Pr1 = __copy.Pr1;
                this.type_Eco1 = __copy.type_Eco1;
                this.start_Eco1 = __copy.start_Eco1;
                this.stop_Eco1 = __copy.stop_Eco1;
                this.Teco2 = __copy.Teco2;
                this.Pr2 = __copy.Pr2;
                this.type_Eco2 = __copy.type_Eco2;
                this.Teco4 = __copy.Teco4;
                this.Pr4 = __copy.Pr4;
                this.type_Eco4 = __copy.type_Eco4;
                this.start_Eco4 = __copy.start_Eco4;
                this.stop_Eco4 = __copy.stop_Eco4;
                this.Teco3 = new float[16];
                if (__copy.Teco3 != null)
                {
                    __copy.Teco3.CopyTo(this.Teco3, 0);
                }
                this.Pr3 = new uint[16];
                if (__copy.Pr3 != null)
                {
                    __copy.Pr3.CopyTo(this.Pr3, 0);
                }
                this.start_Eco3 = new uint[16];
                if (__copy.start_Eco3 != null)
                {
                    __copy.start_Eco3.CopyTo(this.start_Eco3, 0);
                }
                this.stop_Eco3 = new uint[16];
                if (__copy.stop_Eco3 != null)
                {
                    __copy.stop_Eco3.CopyTo(this.stop_Eco3, 0);
                }
                this.KvMax = __copy.KvMax;
                this.KvMin = __copy.KvMin;
                this.KvAv = __copy.KvAv;
                this.dTnv = __copy.dTnv;
                this.dTpm = __copy.dTpm;
                try
                {
                    // A null source array, or one with fewer than two entries, throws inside this
                    // try. The catch then puts in a zeroed two-element array, so toArray0 can
                    // still index 0 and 1.
                    this.adr_BUN = new uint[__copy.adr_BUN.Length];
                    this.adr_BUN[0] = __copy.adr_BUN[0];
                    this.adr_BUN[1] = __copy.adr_BUN[1];
                }
                catch  {
                this.adr_BUN = new uint[2];
            }
                try
                {
                    this.adr_DRV = new uint[__copy.adr_DRV.Length];
                    this.adr_DRV[0] = __copy.adr_DRV[0];
                    this.adr_DRV[1] = __copy.adr_DRV[1];
                }
                catch
                {
                    this.adr_DRV = new uint[2];
                }
                this.KV_Stop = __copy.KV_Stop;
                this.type_Relay = __copy.type_Relay;
                this.Trelay = __copy.Trelay;
                this.Toff = __copy.Toff;
                this.din = __copy.din;
                this.dT_culc = __copy.dT_culc;
                this.type_4_20 = __copy.type_4_20;
                this.Ppor = __copy.Ppor;
                this.Pmax = __copy.Pmax;
                this.type_reset = __copy.type_reset;
                this.strCRC = __copy.strCRC;
                // CRC always ends up four bytes long. It is copied from the source when present,
                // and otherwise rebuilt from this instance's fields. That is why this step comes
                // after every serialized field is copied. Any exception in the block is swallowed
                // and leaves CRC zeroed.
                this.CRC = new Byte[4];
                try
                {
                    if (__copy.CRC != null)
                    {
                        __copy.CRC.CopyTo(this.CRC, 0);
                    }
                    else
                    {
                        // toArray0 fills the first 612 bytes of this buffer, and only those 612
                        // are copied below.
                        byte[] _value = new Byte[696];
                        this.toArray0(ref _value);
                        // The 700-byte image is laid out as in CreateCRC, with Factory from byte 0
                        // and the settings from byte 88. Here the serial bytes are also written
                        // from byte 76.
                        byte[] _returnValue = new Byte[700];
                        this.Factory.CopyTo(_returnValue, 0);
                        byte[] serNum;
                        try
                        {
                            // The serial is encoded as Windows-1251. A null sn makes GetBytes
                            // throw, and the text "1" is encoded instead.
                            serNum = Encoding.GetEncoding(1251).GetBytes(sn);
                        }
                        catch
                        {
                            serNum = Encoding.GetEncoding(1251).GetBytes("1");
                        }
                        // Bytes 76 to 87 take up to 12 serial bytes. A longer serial runs past 87,
                        // and the settings copy below then overwrites that part.
                        for (int i = 0; i < serNum.Count(); i++)
                        {
                            _returnValue[i + 76] = serNum[i];
                        }
                        Array.Copy(_value, 0, _returnValue, 88, 612);
                        // Here length 700 is the end index, so all 700 bytes are checksummed.
                        this.GetCRC(_returnValue, ref this.CRC, 0, 700);
                    }
                }
                catch (Exception) { }

                this.CurrentDtime = __copy.CurrentDtime;
                this.WorkMode = __copy.WorkMode;
            }

        /// <summary>
        /// Writes the four BitConverter bytes of param, in the machine's byte order, at offset and
        /// returns offset + 4 so calls can chain. value needs room for offset + 4 bytes, or
        /// Array.Copy throws. For example, offset 8 with param 1 on a little-endian machine writes
        /// 01 00 00 00 into bytes 8 to 11 and returns 12.
        /// </summary>
        public int setUintParam(ref byte[] value, int offset, uint param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }
        /// <summary>
        /// Same as setUintParam for a signed value: the two's-complement bytes are written, so -1
        /// gives FF FF FF FF.
        /// </summary>
        protected int setIntParam(ref byte[] value, int offset, int param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }
        /// <summary>
        /// Writes the IEEE 754 single-precision bytes, so 1.0f gives 00 00 80 3F on a little-endian
        /// machine.
        /// </summary>
        protected int setFloatParam(ref byte[] value, int offset, float param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }
        /// <summary>
        /// Serializes the current settings as 153 four-byte values, 612 bytes in all, so value must
        /// hold at least 612 bytes. Every array must have its full length (4, 6, 16 or 2), or
        /// indexing throws. Adress, speed and dop_adr fill bytes 0 to 11, which is exactly block 0.
        /// </summary>
        public override void toArray0(ref byte[] value)
        {
            int i = 0;
            i = setUintParam(ref value, i, this.Adress);
            i = setUintParam(ref value, i, this.speed);
            i = setUintParam(ref value, i, this.dop_adr);
            i = setUintParam(ref value, i, this.type_rs485);
            i = setUintParam(ref value, i, this.time_shift);//--времябрейка
            i = setUintParam(ref value, i, this.mask_ns_out);
            i = setUintParam(ref value, i, this.type_Kv);
            i = setUintParam(ref value, i, this.type_TC);
            i = setUintParam(ref value, i, this.type_Siz);
            i = setUintParam(ref value, i, this.Kv_Siz);
            i = setUintParam(ref value, i, this.time_Calib);
            i = setUintParam(ref value, i, this.Tmax_hod);
            // SR starts block 2 at byte 48.
            i = setUintParam(ref value, i, this.SR);

            for (int k = 0; k < 4; k++)
            { i = setUintParam(ref value, i, this.sensT[k]); }

            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tnar[k]); }
            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tpod[k]); }
            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tobr[k]); }
            i = setFloatParam(ref value, i, this.Tnmin);
            i = setFloatParam(ref value, i, this.Tpmax);
            i = setFloatParam(ref value, i, this.Tomax);
            i = setFloatParam(ref value, i, this.Tpb);
            // Tzad starts block 3 at byte 156.
            i = setFloatParam(ref value, i, this.Tzad);
            for (int k = 0; k < 4; k++)
            { i = setFloatParam(ref value, i, this.Tmax[k]); }
            for (int k = 0; k < 4; k++)
            { i = setFloatParam(ref value, i, this.Tmin[k]); }
            i = setFloatParam(ref value, i, this.Vl_p);
            i = setFloatParam(ref value, i, this.Vl_o);
            i = setFloatParam(ref value, i, this.Kint);
            i = setFloatParam(ref value, i, this.Kdif);
            // time_regul starts block 4 at byte 208.
            i = setUintParam(ref value, i, this.time_regul);
            i = setUintParam(ref value, i, this.time_long);
            i = setUintParam(ref value, i, this.time_short);
            i = setFloatParam(ref value, i, this.Tnch);
            i = setFloatParam(ref value, i, this.Trr);
            // Teco1 starts block 5 at byte 228. Mode 4 follows mode 2 here, and the mode 3 arrays
            // come after it.
            i = setFloatParam(ref value, i, this.Teco1);
            i = setUintParam(ref value, i, this.Pr1);
            i = setUintParam(ref value, i, this.type_Eco1);
            i = setUintParam(ref value, i, this.start_Eco1);
            i = setUintParam(ref value, i, this.stop_Eco1);
            i = setFloatParam(ref value, i, this.Teco2);
            i = setUintParam(ref value, i, this.Pr2);
            i = setUintParam(ref value, i, this.type_Eco2);

            i = setFloatParam(ref value, i, this.Teco4);
            i = setUintParam(ref value, i, this.Pr4);
            i = setUintParam(ref value, i, this.type_Eco4);

            i = setUintParam(ref value, i, this.start_Eco4);
            i = setUintParam(ref value, i, this.stop_Eco4);
            // Block 6 (bytes 280 to 407) holds Teco3 then Pr3. Block 7 (bytes 408 to 535) holds
            // start_Eco3 then stop_Eco3.
            for (int l = 0; l < 16; l++)
            {
                i = setFloatParam(ref value, i, this.Teco3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.Pr3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.start_Eco3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.stop_Eco3[l]);
            }
            // KvMax starts block 8 at byte 536.
            i = setFloatParam(ref value, i, this.KvMax);
            i = setFloatParam(ref value, i, this.KvMin);
            i = setFloatParam(ref value, i, this.KvAv);
            i = setFloatParam(ref value, i, this.dTnv);
            i = setFloatParam(ref value, i, this.dTpm);
            i = setUintParam(ref value, i, this.adr_BUN[0]);
            i = setUintParam(ref value, i, this.adr_BUN[1]);
            i = setUintParam(ref value, i, this.adr_DRV[0]);
            i = setUintParam(ref value, i, this.adr_DRV[1]);
            // The bool is stored as a full four-byte 1 or 0.
            i = setUintParam(ref value, i, (uint)(this.KV_Stop ? 1 : 0));
            // Signed fields cast to uint keep their bit pattern, so these bytes equal what
            // setIntParam would write.
            i = setUintParam(ref value, i, (uint)this.type_Relay);
            i = setUintParam(ref value, i, this.din);
            i = setUintParam(ref value, i, (uint)this.Trelay);
            i = setIntParam(ref value, i, this.Toff);
            i = setIntParam(ref value, i, this.dT_culc);
            i = setUintParam(ref value, i, (uint)this.type_4_20);
            i = setFloatParam(ref value, i, this.Ppor);
            i = setFloatParam(ref value, i, this.Pmax);
            i = setUintParam(ref value, i, (uint)this.type_reset);
        }
        /// <summary>
        /// Uses the same 612-byte layout as toArray0, except that the first four values come from
        /// the Prev_ fields. Any change to the order in one method must be made in the other too.
        /// </summary>
        public override void toArray1(ref byte[] value)
        {
            int i = 0;

            i = setUintParam(ref value, i, this.Prev_Adress);
            i = setUintParam(ref value, i, this.Prev_speed);
            i = setUintParam(ref value, i, this.Prev_dop_adr);
            i = setUintParam(ref value, i, this.Prev_type_rs485);
            i = setUintParam(ref value, i, this.time_shift);//--времябрейка
            i = setUintParam(ref value, i, this.mask_ns_out);
            i = setUintParam(ref value, i, this.type_Kv);
            i = setUintParam(ref value, i, this.type_TC);
            i = setUintParam(ref value, i, this.type_Siz);
            i = setUintParam(ref value, i, this.Kv_Siz);
            i = setUintParam(ref value, i, this.time_Calib);
            i = setUintParam(ref value, i, this.Tmax_hod);
            i = setUintParam(ref value, i, this.SR);

            for (int k = 0; k < 4; k++)
            { i = setUintParam(ref value, i, this.sensT[k]); }

            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tnar[k]); }
            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tpod[k]); }
            for (int k = 0; k < 6; k++)
            { i = setFloatParam(ref value, i, this.Tobr[k]); }
            i = setFloatParam(ref value, i, this.Tnmin);
            i = setFloatParam(ref value, i, this.Tpmax);
            i = setFloatParam(ref value, i, this.Tomax);
            i = setFloatParam(ref value, i, this.Tpb);
            i = setFloatParam(ref value, i, this.Tzad);
            for (int k = 0; k < 4; k++)
            { i = setFloatParam(ref value, i, this.Tmax[k]); }
            for (int k = 0; k < 4; k++)
            { i = setFloatParam(ref value, i, this.Tmin[k]); }
            i = setFloatParam(ref value, i, this.Vl_p);
            i = setFloatParam(ref value, i, this.Vl_o);
            i = setFloatParam(ref value, i, this.Kint);
            i = setFloatParam(ref value, i, this.Kdif);
            i = setUintParam(ref value, i, this.time_regul);
            i = setUintParam(ref value, i, this.time_long);
            i = setUintParam(ref value, i, this.time_short);
            i = setFloatParam(ref value, i, this.Tnch);
            i = setFloatParam(ref value, i, this.Trr);
            i = setFloatParam(ref value, i, this.Teco1);
            i = setUintParam(ref value, i, this.Pr1);
            i = setUintParam(ref value, i, this.type_Eco1);
            i = setUintParam(ref value, i, this.start_Eco1);
            i = setUintParam(ref value, i, this.stop_Eco1);
            i = setFloatParam(ref value, i, this.Teco2);
            i = setUintParam(ref value, i, this.Pr2);
            i = setUintParam(ref value, i, this.type_Eco2);

            i = setFloatParam(ref value, i, this.Teco4);
            i = setUintParam(ref value, i, this.Pr4);
            i = setUintParam(ref value, i, this.type_Eco4);

            i = setUintParam(ref value, i, this.start_Eco4);
            i = setUintParam(ref value, i, this.stop_Eco4);
            for (int l = 0; l < 16; l++)
            {
                i = setFloatParam(ref value, i, this.Teco3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.Pr3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.start_Eco3[l]);
            }
            for (int l = 0; l < 16; l++)
            {
                i = setUintParam(ref value, i, this.stop_Eco3[l]);
            }
            i = setFloatParam(ref value, i, this.KvMax);
            i = setFloatParam(ref value, i, this.KvMin);
            i = setFloatParam(ref value, i, this.KvAv);
            i = setFloatParam(ref value, i, this.dTnv);
            i = setFloatParam(ref value, i, this.dTpm);
            i = setUintParam(ref value, i, this.adr_BUN[0]);
            i = setUintParam(ref value, i, this.adr_BUN[1]);
            i = setUintParam(ref value, i, this.adr_DRV[0]);
            i = setUintParam(ref value, i, this.adr_DRV[1]);
            i = setUintParam(ref value, i, (uint)(this.KV_Stop ? 1 : 0));
            i = setUintParam(ref value, i, (uint)this.type_Relay);
            i = setUintParam(ref value, i, this.din);
            i = setUintParam(ref value, i, (uint)this.Trelay);
            i = setIntParam(ref value, i, this.Toff);
            i = setIntParam(ref value, i, this.dT_culc);
            i = setUintParam(ref value, i, (uint)this.type_4_20);
            i = setFloatParam(ref value, i, this.Ppor);
            i = setFloatParam(ref value, i, this.Pmax);
            i = setUintParam(ref value, i, (uint)this.type_reset);
        }

        /// <summary>
        /// Cuts value into nine blocks at consecutive offsets and adds a tenth serial block. Each
        /// block is flagged NeedRecorded from the HasChanged entry with its index. value must hold
        /// at least 612 bytes.
        /// </summary>
        override public List<WritePart> SplitbyWtritepart(ref byte[] value)
        {
            // The sizes of blocks 0 to 8 add up to 612, the length toArray0 writes. Each is even,
            // so it fills whole 16-bit registers. Entry 9 is the size of the serial block.
            int[] sizeArr = new int[] {    12,//0
                                           36,             //1
                                           108,            //2
                                           52,             //3
                                           20,             //4
                                           52,             //5
                                           128,            //6
                                           128,            //7
                                           76,    //8
                                           12};     //9

            List<WritePart> cur = new List<WritePart>();
            int offset = 0;
            UInt16 writeOffset = SettingsRegister;
            for (int i = 0; i < 9; i++)//анализ состояния, делегация записи определенного куска
            {
                // WritePart is filled field by field without new, which compiles only for a struct
                // with every field assigned before use.
                WritePart _wpart;
                _wpart.Num = i;
                _wpart.NeedRecorded = this.HasChanged[_wpart.Num];
                _wpart.part = new Byte[sizeArr[i]];

                _wpart.WriteOffset = writeOffset;
                Array.Copy(value, offset, _wpart.part, 0, sizeArr[i]);
                cur.Add(_wpart);
                offset += sizeArr[i];

                // Registers are two bytes, so the register offset moves by half the block size.
                // Block 0 (12 bytes) moves it by 6, so block 1 starts at SettingsRegister + 6 and
                // block 2 at SettingsRegister + 24.
                writeOffset += (UInt16)(sizeArr[i] / 2);

               
            }
            // Block 9 gets a zero-filled 12-byte buffer instead of a slice of value, and it
            // targets factory_sn.
            WritePart _wpart1;
            _wpart1.Num = 9;
            _wpart1.NeedRecorded = this.HasChanged[_wpart1.Num];
            _wpart1.part = new Byte[sizeArr[9]];

            _wpart1.WriteOffset = Drivers.ModBusMap710b.factory_sn;
            cur.Add(_wpart1);
            return cur;
        }

        /// <summary>
        /// Computes CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001, as used by
        /// Modbus RTU. The loop runs from start up to but not including length, so length is an end
        /// index, not a count. The low byte goes to CRC[0] and the high byte to CRC[1], and any
        /// further elements are left as they are. For example, the ASCII bytes "123456789" give
        /// 0x4B37, so CRC[0] = 0x37 and CRC[1] = 0x4B.
        /// </summary>
        public void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            //Function expects a modbus message of any length as well as a 2 byte CRC array in which to 
            //return the CRC values:
            UInt16 CRCFull = 0xFFFF;
            for (int i = start; i < length; i++)
            {
                // Each byte is folded into the low eight bits, then eight shift steps follow, each
                // one XORing in 0xA001 when the bit shifted out was 1.
                CRCFull = (UInt16)(CRCFull ^ message[i]);
                for (int j = 0; j < 8; j++)
                {
                    UInt16 CRCLSB = (UInt16)(CRCFull & 0x0001);
                    CRCFull = (UInt16)((CRCFull >> 1) & 0x7FFF);
                    if (CRCLSB == 1)
                        CRCFull = (UInt16)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Builds a 700-byte image of 350 registers: Factory from byte 0, then the 612 settings
        /// bytes of value from byte 88, ending exactly at 700. The whole image is checksummed into
        /// crc. Factory bytes past 87 are overwritten, and a Factory longer than 700 bytes makes
        /// CopyTo throw. Unlike the rebuild in Copy, no serial bytes are written at byte 76.
        /// </summary>
        public override void CreateCRC(ref byte[] value, ref byte[] crc, bool canCnCH)
        {
            int countBRegCRC = 350;
            int length = 612;
            byte[] _returnValue = new Byte[ countBRegCRC* 2];
            this.Factory.CopyTo(_returnValue, 0);
            Array.Copy(value, 0, _returnValue, 88, length);
            this.GetCRC(_returnValue, ref crc, 0, countBRegCRC * 2);
        }
    }
}
