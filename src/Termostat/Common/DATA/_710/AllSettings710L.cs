/*
 * Holds a flat snapshot of a 710 thermostat's settings and turns it into the byte image that the
 * device registers take. toLigth gathers values from the basis, scheme and economy objects into
 * fields and records which of ten write parts have changed. toArray0 (current link parameters) or
 * toArray1 (previous ones) then lays the fields out as 572 bytes of 4-byte values.
 * SplitbyWtritepart cuts that image into register-addressed parts flagged by HasChanged. GetCRC
 * computes a Modbus CRC-16, which CreateCRC and Copy apply to a 660-byte image of the factory
 * block with the settings laid over it from offset 88. The field order in toArray0/toArray1 must
 * match the part sizes in SplitbyWtritepart and the 572-byte count in CreateCRC.
 */
using Termostat.Common.DATA.Base;
using Termostat.Unit;
using Termostat.Unit._710;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Termostat.Common.DATA._710
{
    /// <summary>
    /// Fields not declared here (Adress, Tmax, Factory, HasChanged, CRC and the rest) come from
    /// AllSettingsBaseL; this class adds the extra sensor values and the two address pairs, and it
    /// fixes the byte layout.
    /// </summary>
    public class AllSettings710L : AllSettingsBaseL
    {
        // Общие данные устройства
        //Параметры дополнительного датчика Tнв, Tпм
        public float dTnv;
        /// <summary>
        /// dTnv and dTpm go into the image right after KvAv, inside write part 8, so HasChanged[8]
        /// flags them.
        /// </summary>
        public float dTpm;

        // Введённые адреса блоков управления
        public uint[] adr_BUN;
        // Введённые адреса приводов
        public uint[] adr_DRV;


        /// <summary>
        /// Builds a new snapshot from the live settings objects and only reads them. The factory
        /// bytes are copied into the Factory array the base class allocates, so factory must not be
        /// longer than that array.
        /// </summary>
        public static AllSettings710L toLigth(byte[] factory, BasisSettigs710 _Base, Settings _ShSettings, Economy _economy)
        {
            AllSettings710L _temp = new AllSettings710L();
            factory.CopyTo(_temp.Factory, 0);

            // Each HasChanged index matches the write part of the same number in
            // SplitbyWtritepart. The parts are: 0 Adress, speed, dop_adr; 1 type_rs485 to
            // Tmax_hod; 2 SR, sensT and the graph; 3 Tzad, limits, Vl and PID values; 4 timings
            // with Tnch and Trr; 5 economy modes 1, 2 and 4; 6 and 7 the mode 3 table; 8 Kv
            // values, dTnv, dTpm and addresses; 9 serial number.
            _temp.HasChanged[0] = _Base.HasChangedOnlyConnect();
            _temp.HasChanged[1] = _Base.HasConfChanged();
            _temp.HasChanged[2] = _ShSettings.HasCfg1Changed();
            _temp.HasChanged[3] = _ShSettings.HasCfg2Changed();
            _temp.HasChanged[4] = _Base.HasCfg2_1Changed();
            _temp.HasChanged[5] = _economy.HasE124Changed();
            // The mode 3 table fills two parts, with temperatures and heating flags in part 6 and
            // start and stop times in part 7, so one flag marks both.
            _temp.HasChanged[6] = _economy.Emodes3.HasChanged;
            _temp.HasChanged[7] = _economy.Emodes3.HasChanged;
            // Part 8 mixes Kv values from the basis object with dTnv/dTpm from the scheme, so a
            // change in either marks it.
            _temp.HasChanged[8] = _Base.HasCfg3Changed() || _ShSettings.HasCfg3Changed();
            _temp.HasChanged[9] = _Base.SerNum.HasChanged;
            _temp.sn = _Base.SerNum.Value;

            _temp.mask_ns_out = _Base.mask_ns_out1i;

            _temp.Adress = (uint)(_Base.Address.Value);
            _temp.speed = (uint)(_Base.BaudRate.Value);
            _temp.btype_rs485 = _Base.RS485maste.Value;
            _temp.btime_shift = _Base.TimeBreake.Value;
            _temp.dop_adr = (uint)(_Base.Address2.Value);

            _temp.time_regul = (uint)(_Base.time_regul.Value);
            _temp.time_long = (uint)(_Base.time_long.Value);
            _temp.time_short = (uint)(_Base.time_short.Value);
            _temp.Tnch = (_Base.Tnch.Value);
            _temp.Trr = (_Base.Trr.Value);

            _temp.btype_Siz = _Base.type_Siz.Value;
            _temp.bKv_Siz = _Base.Kv_Siz.Value;

            _temp.time_Calib = (uint)(_Base.time_Calib.Value);
            _temp.Tmax_hod = (uint)(_Base.Tmax_hod.Value);
            _temp.btype_Kv = _Base.type_Kv.Value;

            _temp.KvAv = (_Base.KvAv.Value);
            _temp.KvMax = (_Base.KvMax.Value);
            _temp.KvMin = (_Base.KvMin.Value);

            _temp.strCRC = _Base.CRC;
            _temp.CurrentDtime = _Base.CurrentDtime;
            _temp.type_TC = (uint)_Base.type_TC.Value;

            //настройки схемы
            _temp.SR = (uint)(_ShSettings.SelectedId.Value);

            // Arrays are allocated at the sizes toArray0 reads: 4 sensor channels, 6 graph points
            // and 16 economy ranges.
            _temp.Tmax = new float[4];
            _temp.Tmin = new float[4];
            _temp.sensT = new uint[4];

            for (int i = 0; i < 4; i++)
            {
                _temp.Tmax[i] = _ShSettings.SelectShema.IKs[i].Max.Value;
                _temp.Tmin[i] = _ShSettings.SelectShema.IKs[i].Min.Value;
                // A channel is stored as enabled (1) only when IsEnabled.Value equals true; any
                // other value stores 0.
                _temp.sensT[i] = (uint)((_ShSettings.SelectShema.IKs[i].IsEnabled.Value == true ? 1 : 0));
            }

            _temp.Vl_o = _ShSettings.SelectShema.Ch.Value;
            _temp.Vl_p = _ShSettings.SelectShema.Cr.Value;
            _temp.Tzad = _ShSettings.SelectShema.TC.Value;
            _temp.Kdif = _ShSettings.SelectShema.PIDcdif.Value;
            _temp.Kint = _ShSettings.SelectShema.PIDcint.Value;

            //Параметры дополнительного датчика Tнв, Tпм
            _temp.dTnv = _ShSettings.SelectShema.dTnv.Value;
            _temp.dTpm = _ShSettings.SelectShema.dTpm.Value;

            _temp.Tnmin = _ShSettings.Graph.Basis.Tmin.Value;
            _temp.Tpmax = _ShSettings.Graph.Basis.T11.Value;
            _temp.Tomax = _ShSettings.Graph.Basis.T21.Value;
            _temp.Tpb = _ShSettings.Graph.Basis.Tn.Value;

            _temp.Tpod = new float[6];
            _temp.Tnar = new float[6];
            _temp.Tobr = new float[6];
            for (int i = 0; i < 6; i++)
            {
                // The supply and return graph lists are read from index 1 to 6, skipping index 0,
                // so they need at least 7 entries, while the outdoor temperature list is read from
                // 0 to 5.
                _temp.Tpod[i] = _ShSettings.Graph.Values1[i + 1].Value;
                _temp.Tobr[i] = _ShSettings.Graph.Values2[i + 1].Value;
                _temp.Tnar[i] = _ShSettings.Graph.Temteraturel[i].Value;
            }

            _temp.Teco1 = _economy.Emodes1.Teko.Value;
            _temp.Pr1 = (uint)(_economy.Emodes1.Heating.Value);
            _temp.type_Eco1 = (uint)_economy.Emodes1.type_Eco.Value;
            _temp.start_Eco1 = _economy.Emodes1.Start;
            _temp.stop_Eco1 = _economy.Emodes1.Stop;
            _temp.Teco2 = _economy.Emodes2.Teko.Value;
            _temp.Pr2 = (uint)(_economy.Emodes2.Heating.Value);
            _temp.type_Eco2 = (uint)_economy.Emodes2.type_Eco.Value;

            _temp.start_Eco3 = new uint[16];
            _temp.stop_Eco3 = new uint[16];
            _temp.Teco3 = new float[16];
            _temp.Pr3 = new uint[16];

            // Ranges must hold at least 16 entries; each range puts its start time, end time,
            // temperature and heating flag at the same index in the four arrays.
            for (int i = 0; i < 16; i++)
            {
                _temp.start_Eco3[i] = _economy.Emodes3.Ranges[i].TBegin;
                _temp.stop_Eco3[i] = _economy.Emodes3.Ranges[i].TEnd;
                _temp.Teco3[i] = _economy.Emodes3.Ranges[i].Teco.Value;
                _temp.Pr3[i] = (uint)(_economy.Emodes3.Ranges[i].H.Value);
            }

            _temp.Teco4 = _economy.Emodes4.Teko.Value;
            _temp.Pr4 = (uint)(_economy.Emodes4.Heating.Value);
            _temp.type_Eco4 = (uint)_economy.Emodes4.type_Eco.Value;
            _temp.start_Eco4 = _economy.Emodes4.Start;
            _temp.stop_Eco4 = _economy.Emodes4.Stop;

			// The two control unit addresses and two drive addresses fill the last 16 bytes of the
			// 572-byte image.
			_temp.adr_BUN = new uint[2];
			_temp.adr_BUN[0] = (uint)_Base.PCU1.Value;
			_temp.adr_BUN[1] = (uint)_Base.PCU2.Value;


			_temp.adr_DRV = new uint[2];
			_temp.adr_DRV[0] = (uint)_Base.Vel1.Value;
			_temp.adr_DRV[1] = (uint)_Base.Vel2.Value;

            return _temp;
        }

        /// <summary>
        /// Copies every field from another snapshot and gives this instance its own arrays. Each
        /// array is reallocated at its fixed size and filled from the source when the source is not
        /// null; otherwise it stays all zeros. A source array longer than the fixed size makes
        /// CopyTo throw.
        /// </summary>
        public virtual void Copy(AllSettings710L __copy)
        {
            this.sn = __copy.sn;
            this.Adress = __copy.Adress;
            this.speed = __copy.speed;
            this.dop_adr = __copy.dop_adr;
            this.type_rs485 = __copy.type_rs485;

            // The Prev_ values are the ones toArray1 writes in place of the current link
            // parameters.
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

            this.sensT = new uint[4];
            if (__copy.sensT != null) __copy.sensT.CopyTo(this.sensT, 0);

            this.Tnar = new float[6];
            if (__copy.Tnar != null) __copy.Tnar.CopyTo(this.Tnar, 0);
            this.Tpod = new float[6];
            if (__copy.Tpod != null) __copy.Tpod.CopyTo(this.Tpod, 0);
            this.Tobr = new float[6];
            if (__copy.Tobr != null) __copy.Tobr.CopyTo(this.Tobr, 0);
            this.Tnmin = __copy.Tnmin;
            this.Tpmax = __copy.Tpmax;
            this.Tomax = __copy.Tomax;
            this.Tpb = __copy.Tpb;

            this.Tzad = __copy.Tzad;

            this.Tmax = new float[4];
            if (__copy.Tmax != null) __copy.Tmax.CopyTo(this.Tmax, 0);
            this.Tmin = new float[4];
            if (__copy.Tmin != null) __copy.Tmin.CopyTo(this.Tmin, 0);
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
            if (__copy.Teco3 != null) __copy.Teco3.CopyTo(this.Teco3, 0);

            this.Pr3 = new uint[16];
            if (__copy.Pr3 != null) __copy.Pr3.CopyTo(this.Pr3, 0);

            this.start_Eco3 = new uint[16];
            if (__copy.start_Eco3 != null)
                __copy.start_Eco3.CopyTo(this.start_Eco3, 0);

            this.stop_Eco3 = new uint[16];
            if (__copy.stop_Eco3 != null) __copy.stop_Eco3.CopyTo(this.stop_Eco3, 0);

            this.KvMax = __copy.KvMax;
            this.KvMin = __copy.KvMin;
            this.KvAv = __copy.KvAv;
            // Параметры дополнитиельного датчика Tнв, Tпм
            this.dTnv = __copy.dTnv;
            this.dTpm = __copy.dTpm;

            // новые адреса
            try
            {
                // A null source array, or one with fewer than two entries, throws inside the try
                // and leaves a two-entry array of zeros. A longer array keeps its length, but only
                // its first two entries are copied.
                this.adr_BUN = new uint[__copy.adr_BUN.Length];
                this.adr_BUN[0] = __copy.adr_BUN[0];
                this.adr_BUN[1] = __copy.adr_BUN[1]; 
            }
            catch
            {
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

            this.strCRC = __copy.strCRC;
            // CRC is always reallocated at 4 bytes; GetCRC fills only bytes 0 and 1.
            this.CRC = new byte[4];
            try
            {
                // When the source has no CRC, it is computed here from this instance. That is why
                // this block runs after every field toArray0 reads has been copied. Any exception
                // in the block is swallowed and leaves CRC all zeros.
                if (__copy.CRC != null)
                {
                    __copy.CRC.CopyTo(this.CRC, 0);
                }
                else
                {
                    // The 660-byte buffer is larger than the 572 bytes toArray0 writes; only the
                    // first 572 are used below.
                    byte[] tmpBase = new byte[660];
                    this.toArray0(ref tmpBase);
                    byte[] tmpFactory = new byte[660];
                    Factory.CopyTo(tmpFactory, 0);
                    byte[] sn;

                    // The serial number is encoded with code page 1251, and a failure such as a
                    // null sn falls back to the string "1". On runtimes where code page 1251 is
                    // not registered, both calls throw and the outer catch ends the block.
                    try { sn = Encoding.GetEncoding(1251).GetBytes(this.sn); }
                    catch { sn = Encoding.GetEncoding(1251).GetBytes("1"); }
                    // The serial bytes go at offset 76, in the 12 bytes before the settings start
                    // at 88. Bytes past the twelfth fall into the settings area and are
                    // overwritten by the next copy.
                    for (int i = 0; i < sn.Count(); i++)
                        tmpFactory[i + 76] = sn[i];

                    // This builds the same image CreateCRC uses, except that the serial number
                    // comes from sn rather than from the factory bytes.
                    Array.Copy(tmpBase, 0, tmpFactory, 88, 572);

                    GetCRC(tmpFactory, ref this.CRC, 0, 660);
                }
            }
            catch (Exception) { }

            // CurrentDtime and WorkMode are not part of the byte image, so copying them after the
            // CRC step does not affect the CRC.
            this.CurrentDtime = __copy.CurrentDtime;
            this.WorkMode = __copy.WorkMode;
        }

        /// <summary>
        /// Writes param as 4 bytes in the platform's byte order (little-endian on x86 and x64) at
        /// offset and returns offset + 4, so calls can be chained. value must have room for offset
        /// + 4 bytes, or Array.Copy throws.
        /// </summary>
        private int setUintParam(ref byte[] value, int offset, uint param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }

        /// <summary>
        /// Works like setUintParam for an IEEE 754 single, so a float and a uint each take one
        /// 4-byte slot, which is two 16-bit registers.
        /// </summary>
        private int setFloatParam(ref byte[] value, int offset, float param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset += 4;
        }

        /// <summary>
        /// Serializes the current settings into value as 143 consecutive 4-byte slots, 572 bytes in
        /// all. The order sets the part boundaries in SplitbyWtritepart: 12 bytes for Adress, speed
        /// and dop_adr; 36 up to Tmax_hod; 108 up to Tpb; 52 up to Kdif; 20 up to Trr; 52 for
        /// economy modes 1, 2 and 4; 128 for Teco3 and Pr3; 128 for the mode 3 times; and 36 for
        /// the rest.
        /// </summary>
        public override void toArray0(ref byte[] value)
        {
            int offset = 0;
            offset = this.setUintParam(ref value, offset, Adress);
            offset = this.setUintParam(ref value, offset, speed);
            offset = this.setUintParam(ref value, offset, dop_adr);
            offset = this.setUintParam(ref value, offset, type_rs485);
            offset = this.setUintParam(ref value, offset, time_shift);
            offset = this.setUintParam(ref value, offset, mask_ns_out);
            offset = this.setUintParam(ref value, offset, type_Kv);
            offset = this.setUintParam(ref value, offset, type_TC);
            offset = this.setUintParam(ref value, offset, type_Siz);
            offset = this.setUintParam(ref value, offset, Kv_Siz);
            offset = this.setUintParam(ref value, offset, time_Calib);
            offset = this.setUintParam(ref value, offset, Tmax_hod);
            offset = this.setUintParam(ref value, offset, SR);

            for (int i = 0; i < 4; i++)
                offset = this.setUintParam(ref value, offset, sensT[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tnar[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tpod[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tobr[i]);

            offset = this.setFloatParam(ref value, offset, Tnmin);
            offset = this.setFloatParam(ref value, offset, Tpmax);
            offset = this.setFloatParam(ref value, offset, Tomax);
            offset = this.setFloatParam(ref value, offset, Tpb);

            offset = this.setFloatParam(ref value, offset, Tzad);
            for (int i = 0; i < 4; i++)
                offset = this.setFloatParam(ref value, offset, Tmax[i]);
            for (int i = 0; i < 4; i++)
                offset = this.setFloatParam(ref value, offset, Tmin[i]);
            offset = this.setFloatParam(ref value, offset, Vl_p);
            offset = this.setFloatParam(ref value, offset, Vl_o);
            offset = this.setFloatParam(ref value, offset, Kint);
            offset = this.setFloatParam(ref value, offset, Kdif);

            offset = this.setUintParam(ref value, offset, time_regul);
            offset = this.setUintParam(ref value, offset, time_long);
            offset = this.setUintParam(ref value, offset, time_short);
            offset = this.setFloatParam(ref value, offset, Tnch);
            offset = this.setFloatParam(ref value, offset, Trr);

            offset = this.setFloatParam(ref value, offset, Teco1);
            offset = this.setUintParam(ref value, offset, Pr1);
            offset = this.setUintParam(ref value, offset, type_Eco1);
            offset = this.setUintParam(ref value, offset, start_Eco1);
            offset = this.setUintParam(ref value, offset, stop_Eco1);

            offset = this.setFloatParam(ref value, offset, Teco2);
            offset = this.setUintParam(ref value, offset, Pr2);
            offset = this.setUintParam(ref value, offset, type_Eco2);

            offset = this.setFloatParam(ref value, offset, Teco4);
            offset = this.setUintParam(ref value, offset, Pr4);
            offset = this.setUintParam(ref value, offset, type_Eco4);
            offset = this.setUintParam(ref value, offset, start_Eco4);
            offset = this.setUintParam(ref value, offset, stop_Eco4);

            for (int i = 0; i < 16; i++)
                offset = this.setFloatParam(ref value, offset, Teco3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, Pr3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, start_Eco3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, stop_Eco3[i]);

            offset = this.setFloatParam(ref value, offset, KvMax);
            offset = this.setFloatParam(ref value, offset, KvMin);
            offset = this.setFloatParam(ref value, offset, KvAv);
            // Доп. Датчик Tнв, Tпм 
            offset = this.setFloatParam(ref value, offset, dTnv);
            offset = this.setFloatParam(ref value, offset, dTpm);

            // adr_BUN and adr_DRV must each hold at least two entries here; toLigth and Copy both
            // allocate at least two.
            offset = this.setUintParam(ref value, offset, adr_BUN[0]);
            offset = this.setUintParam(ref value, offset, adr_BUN[1]);
            offset = this.setUintParam(ref value, offset, adr_DRV[0]);
            offset = this.setUintParam(ref value, offset, adr_DRV[1]);
        }

        /// <summary>
        /// Produces the same 572-byte layout as toArray0, except that the first four slots hold the
        /// Prev_ link parameters instead of the current address, speed, second address and RS-485
        /// type.
        /// </summary>
        public override void toArray1(ref byte[] value)
        {
            int offset = 0;
            offset = this.setUintParam(ref value, offset, Prev_Adress);
            offset = this.setUintParam(ref value, offset, Prev_speed);
            offset = this.setUintParam(ref value, offset, Prev_dop_adr);
            offset = this.setUintParam(ref value, offset, Prev_type_rs485);
            offset = this.setUintParam(ref value, offset, time_shift);
            offset = this.setUintParam(ref value, offset, mask_ns_out);
            offset = this.setUintParam(ref value, offset, type_Kv);
            offset = this.setUintParam(ref value, offset, type_TC);
            offset = this.setUintParam(ref value, offset, type_Siz);
            offset = this.setUintParam(ref value, offset, Kv_Siz);
            offset = this.setUintParam(ref value, offset, time_Calib);
            offset = this.setUintParam(ref value, offset, Tmax_hod);
            offset = this.setUintParam(ref value, offset, SR);
            for (int i = 0; i < 4; i++)
                offset = this.setUintParam(ref value, offset, sensT[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tnar[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tpod[i]);

            for (int i = 0; i < 6; i++)
                offset = this.setFloatParam(ref value, offset, Tobr[i]);

            offset = this.setFloatParam(ref value, offset, Tnmin);
            offset = this.setFloatParam(ref value, offset, Tpmax);
            offset = this.setFloatParam(ref value, offset, Tomax);
            offset = this.setFloatParam(ref value, offset, Tpb);

            offset = this.setFloatParam(ref value, offset, Tzad);
            for (int i = 0; i < 4; i++)
                offset = this.setFloatParam(ref value, offset, Tmax[i]);
            for (int i = 0; i < 4; i++)
                offset = this.setFloatParam(ref value, offset, Tmin[i]);
            offset = this.setFloatParam(ref value, offset, Vl_p);
            offset = this.setFloatParam(ref value, offset, Vl_o);
            offset = this.setFloatParam(ref value, offset, Kint);
            offset = this.setFloatParam(ref value, offset, Kdif);

            offset = this.setUintParam(ref value, offset, time_regul);
            offset = this.setUintParam(ref value, offset, time_long);
            offset = this.setUintParam(ref value, offset, time_short);
            offset = this.setFloatParam(ref value, offset, Tnch);
            offset = this.setFloatParam(ref value, offset, Trr);

            offset = this.setFloatParam(ref value, offset, Teco1);
            offset = this.setUintParam(ref value, offset, Pr1);
            offset = this.setUintParam(ref value, offset, type_Eco1);
            offset = this.setUintParam(ref value, offset, start_Eco1);
            offset = this.setUintParam(ref value, offset, stop_Eco1);

            offset = this.setFloatParam(ref value, offset, Teco2);
            offset = this.setUintParam(ref value, offset, Pr2);
            offset = this.setUintParam(ref value, offset, type_Eco2);

            offset = this.setFloatParam(ref value, offset, Teco4);
            offset = this.setUintParam(ref value, offset, Pr4);
            offset = this.setUintParam(ref value, offset, type_Eco4);
            offset = this.setUintParam(ref value, offset, start_Eco4);
            offset = this.setUintParam(ref value, offset, stop_Eco4);

            for (int i = 0; i < 16; i++)
                offset = this.setFloatParam(ref value, offset, Teco3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, Pr3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, start_Eco3[i]);

            for (int i = 0; i < 16; i++)
                offset = this.setUintParam(ref value, offset, stop_Eco3[i]);

            offset = this.setFloatParam(ref value, offset, KvMax);
            offset = this.setFloatParam(ref value, offset, KvMin);
            offset = this.setFloatParam(ref value, offset, KvAv);
            //Доп. Датчик Tнв, Tпм
            offset = this.setFloatParam(ref value, offset, dTnv);
            offset = this.setFloatParam(ref value, offset, dTpm);
            // Новые адреса ПЧУ и ИМ
            offset = this.setUintParam(ref value, offset, adr_BUN[0]);
            offset = this.setUintParam(ref value, offset, adr_BUN[1]);
            offset = this.setUintParam(ref value, offset, adr_DRV[0]);
            offset = this.setUintParam(ref value, offset, adr_DRV[1]);

        }
		
		// Специфическая функция записи параметров для нескольких регистров
        public override List<WritePart> SplitbyWtritepart(ref byte[] value)
        {
			// Byte sizes of the ten write parts in image order. The first nine add up to 572, the
			// length toArray0 writes, and the last is the 12-byte serial number block.
			int[] PartCount = new int[10] { 12, 36, 108, 52, 20, 52, 128, 128, 36, 12 };

			List<WritePart> temp = new List<WritePart>();
			// Локальная переменная для смещения массива
			int _local = 0;

			// The register address advances by half the byte count, since each Modbus register
			// holds 2 bytes: part 0 starts at SettingsRegister, part 1 at +6, part 2 at +24 and
			// part 3 at +78.
			ushort _offset = SettingsRegister;
			for (int i = 0; i < 9; i++)
			{
				var _temp = new WritePart();
				_temp.Num = i;
				// Every part is returned whether or not it changed; NeedRecorded tells the caller
				// which ones to send.
				_temp.NeedRecorded = HasChanged[_temp.Num];
				_temp.part = new byte[PartCount[i]];
				_temp.WriteOffset = _offset;

				// value must hold at least 572 bytes, or Array.Copy throws on a later part.
				System.Array.Copy(value, _local, _temp.part, 0, PartCount[i]);

				temp.Add(_temp);
				// Добавляем смещение.
				_local += PartCount[i];
				_offset += (ushort)(PartCount[i] / 2);
			}

			// особенность работы с несколькими регистрами
			var _temp2 = new WritePart();
			_temp2.Num = 9;
			_temp2.NeedRecorded = HasChanged[_temp2.Num];
			// The serial number part is written at its own fixed register, not after the settings.
			// This method leaves its 12 bytes as zeros instead of taking them from value.
			_temp2.part = new byte[PartCount[9]];
			// WriteOffset = фиксированный для этой части
			_temp2.WriteOffset = Drivers.ModBusMap710b.factory_sn;
			temp.Add(_temp2);

			return temp;
        }

        public void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            // Computes a Modbus CRC-16: start from 0xFFFF, XOR in each byte, then shift right
            // eight times, XORing 0xA001 whenever a 1 bit drops out. For the frame 01 03 00 00 00
            // 01 the result is 0x0A84. length is used as the end index, so with a non-zero start
            // the loop covers start to length - 1.
            ushort CRCFull = 0xFFFF;
            // see Modbus over Serial Line, chapter 6.2
            for (int i = start; i < length; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    ushort carry = (ushort)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);
                    if (carry == 1)
                        CRCFull ^= 0xA001;
                }
            }
            // The low byte goes first, the order Modbus sends the CRC in (for 0x0A84, CRC[0] =
            // 0x84 and CRC[1] = 0x0A); CRC needs at least two elements.
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }
        public override void CreateCRC(ref byte[] value, ref byte[] crc, bool canCnCH)
        {
			// totalCount counts 16-bit registers, so the image is 660 bytes: the factory bytes
			// first, then the 572 settings bytes from offset 88, overwriting whatever Factory
			// holds there.
			var totalCount = 330;
			var settingCount = 572;

			byte[] _tempBase = new byte[totalCount * 2];
			Factory.CopyTo(_tempBase, 0);
			
            Array.Copy(value, 0, _tempBase, 88, settingCount);

            // The CRC covers all 660 bytes, so a change to the factory bytes, the serial at offset
            // 76 or any setting changes it. value must be at least 572 bytes long and Factory no
            // longer than 660.
            GetCRC(_tempBase, ref crc, 0, totalCount * 2);
        }
    }
}
