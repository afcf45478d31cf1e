/*
 * Holds the settings of a pump unit and turns them into byte images. Copy makes an independent
 * duplicate and clones every array. toArray writes the 180-byte configuration, and toArray0
 * prefixes it with address and speed for 188 bytes. The static toArrayDefault writes the same
 * 188-byte layout filled with default values. Each value is written with BitConverter in host byte
 * order: 4 bytes for uint and float, 2 for ushort. GetCRC computes the ModBus CRC16 of any byte
 * range of such an image.
 */
using System;
using Common.ModBusBase;

namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Настройки БУН (образ 204 байт: sn, версия, адрес, скорость, конфигурация 180 байт).
    /// </summary>
    public class AllSettingsPCUL
    {
        /// <summary>
        /// sn, bvers, vers, fct, strCRC and CRC are carried by Copy only; none of the toArray
        /// methods writes them.
        /// </summary>
        public string sn;
        public byte[] bvers;
        public string vers;
        public uint Adress;
        public uint speed;

        /// <summary>
        /// Configuration fields are declared in the same order that toArray writes them, so these
        /// four land at offsets 0, 4, 8 and 12 of the configuration.
        /// </summary>
        public uint out_mng;
        public uint sys_mng;
        public uint time_pump;
        public uint time_restart;

        public uint Pump1_regim;
        public uint Pump1_reg_auto;
        /// <summary>
        /// The two ushort flags of each pump take 2 bytes each. For pump 1, ctrl_alarm is at 24 and
        /// ctrl_start at 26, and Pump1_Tctrl resumes at 28.
        /// </summary>
        public ushort Pump1_ctrl_alarm;
        public ushort Pump1_ctrl_start;
        public uint Pump1_Tctrl;
        public uint Pump1_Tstart;
        public uint Pump1_Tmsiz;
        public float Pump1_Р1;
        public float Pump1_Р2;

        public uint Pump2_regim;
        public uint Pump2_reg_auto;
        public ushort Pump2_ctrl_alarm;
        public ushort Pump2_ctrl_start;
        public uint Pump2_Tctrl;
        public uint Pump2_Tstart;
        public uint Pump2_Tmsiz;
        public float Pump2_Р1;
        public float Pump2_Р2;

        public uint[] Sensors_type = new uint[5];
        public uint[] Sensors_inp = new uint[5];
        public float[] Sensors_Pmin = new float[5];
        public float[] Sensors_Pmax = new float[5];
        public float[] Sensors_Pabs = new float[5];

        /// <summary>
        /// The Prev_ arrays are cloned by Copy but are not serialized.
        /// </summary>
        public uint[] Prev_Sensors_type = new uint[5];
        public uint[] Prev_Sensors_inp = new uint[5];
        public float[] Prev_Sensors_Pmin = new float[5];
        public float[] Prev_Sensors_Pmax = new float[5];
        public float[] Prev_Sensors_Pabs = new float[5];

        public uint fct;
        public string strCRC;
        public byte[] CRC;

        /// <summary>
        /// Strings are shared, which is harmless because they are immutable, while arrays are
        /// cloned. bvers and CRC may be null in the source, but every sensor array must be non-null
        /// or calling Clone throws NullReferenceException.
        /// </summary>
        public void Copy(AllSettingsPCUL __copy)
        {
            sn = __copy.sn;
            bvers = (byte[])__copy.bvers?.Clone();
            vers = __copy.vers;
            Adress = __copy.Adress;
            speed = __copy.speed;
            out_mng = __copy.out_mng;
            sys_mng = __copy.sys_mng;
            time_pump = __copy.time_pump;
            time_restart = __copy.time_restart;
            Pump1_regim = __copy.Pump1_regim;
            Pump1_reg_auto = __copy.Pump1_reg_auto;
            Pump1_ctrl_alarm = __copy.Pump1_ctrl_alarm;
            Pump1_ctrl_start = __copy.Pump1_ctrl_start;
            Pump1_Tctrl = __copy.Pump1_Tctrl;
            Pump1_Tstart = __copy.Pump1_Tstart;
            Pump1_Tmsiz = __copy.Pump1_Tmsiz;
            Pump1_Р1 = __copy.Pump1_Р1;
            Pump1_Р2 = __copy.Pump1_Р2;
            Pump2_regim = __copy.Pump2_regim;
            Pump2_reg_auto = __copy.Pump2_reg_auto;
            Pump2_ctrl_alarm = __copy.Pump2_ctrl_alarm;
            Pump2_ctrl_start = __copy.Pump2_ctrl_start;
            Pump2_Tctrl = __copy.Pump2_Tctrl;
            Pump2_Tstart = __copy.Pump2_Tstart;
            Pump2_Tmsiz = __copy.Pump2_Tmsiz;
            Pump2_Р1 = __copy.Pump2_Р1;
            Pump2_Р2 = __copy.Pump2_Р2;
            Sensors_type = (uint[])__copy.Sensors_type.Clone();
            Sensors_inp = (uint[])__copy.Sensors_inp.Clone();
            Sensors_Pmin = (float[])__copy.Sensors_Pmin.Clone();
            Sensors_Pmax = (float[])__copy.Sensors_Pmax.Clone();
            Sensors_Pabs = (float[])__copy.Sensors_Pabs.Clone();
            Prev_Sensors_type = (uint[])__copy.Prev_Sensors_type.Clone();
            Prev_Sensors_inp = (uint[])__copy.Prev_Sensors_inp.Clone();
            Prev_Sensors_Pmin = (float[])__copy.Prev_Sensors_Pmin.Clone();
            Prev_Sensors_Pmax = (float[])__copy.Prev_Sensors_Pmax.Clone();
            Prev_Sensors_Pabs = (float[])__copy.Prev_Sensors_Pabs.Clone();
            fct = __copy.fct;
            strCRC = __copy.strCRC;
            CRC = (byte[])__copy.CRC?.Clone();
        }

        /// <summary>
        /// Each helper copies the bytes of the value into value at offset and returns the next free
        /// offset; for example, setUintParam at 16 returns 20. The buffer must have room, or
        /// Array.Copy throws ArgumentException.
        /// </summary>
        private static int setUintParam(ref byte[] value, int offset, uint param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset + 4;
        }

        private static int setFloatParam(ref byte[] value, int offset, float param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 4);
            return offset + 4;
        }

        private static int setUshortParam(ref byte[] value, int offset, ushort param)
        {
            Array.Copy(BitConverter.GetBytes(param), 0, value, offset, 2);
            return offset + 2;
        }

        /// <summary>
        /// Конфигурация (180 байт) с позиции offset.
        /// </summary>
        private void toArray(ref byte[] value, int offset)
        {
            // The configuration is laid out from offset as four system words (16 bytes), then pump
            // 1 and pump 2 blocks of 32 bytes each (16 to 47 and 48 to 79), then five sensor
            // records of 20 bytes: 16 + 64 + 100 = 180.
            offset = setUintParam(ref value, offset, out_mng);
            offset = setUintParam(ref value, offset, sys_mng);
            offset = setUintParam(ref value, offset, time_pump);
            offset = setUintParam(ref value, offset, time_restart);
            offset = setUintParam(ref value, offset, Pump1_regim);
            offset = setUintParam(ref value, offset, Pump1_reg_auto);
            offset = setUshortParam(ref value, offset, Pump1_ctrl_alarm);
            offset = setUshortParam(ref value, offset, Pump1_ctrl_start);
            offset = setUintParam(ref value, offset, Pump1_Tctrl);
            offset = setUintParam(ref value, offset, Pump1_Tstart);
            offset = setUintParam(ref value, offset, Pump1_Tmsiz);
            offset = setFloatParam(ref value, offset, Pump1_Р1);
            offset = setFloatParam(ref value, offset, Pump1_Р2);
            offset = setUintParam(ref value, offset, Pump2_regim);
            offset = setUintParam(ref value, offset, Pump2_reg_auto);
            offset = setUshortParam(ref value, offset, Pump2_ctrl_alarm);
            offset = setUshortParam(ref value, offset, Pump2_ctrl_start);
            offset = setUintParam(ref value, offset, Pump2_Tctrl);
            offset = setUintParam(ref value, offset, Pump2_Tstart);
            offset = setUintParam(ref value, offset, Pump2_Tmsiz);
            offset = setFloatParam(ref value, offset, Pump2_Р1);
            offset = setFloatParam(ref value, offset, Pump2_Р2);
            // Sensor fields are interleaved per sensor rather than grouped by field. Sensor i
            // starts at 80 + 20 * i, so sensor 4 occupies 160 to 179.
            for (int i = 0; i < 5; i++)
            {
                offset = setUintParam(ref value, offset, Sensors_type[i]);
                offset = setUintParam(ref value, offset, Sensors_inp[i]);
                offset = setFloatParam(ref value, offset, Sensors_Pmin[i]);
                offset = setFloatParam(ref value, offset, Sensors_Pmax[i]);
                offset = setFloatParam(ref value, offset, Sensors_Pabs[i]);
            }
        }

        /// <summary>
        /// Конфигурация (180 байт).
        /// </summary>
        public void toArray(ref byte[] value)
        {
            toArray(ref value, 0);
        }

        /// <summary>
        /// Адрес, скорость и конфигурация (188 байт).
        /// </summary>
        public void toArray0(ref byte[] value)
        {
            // Address occupies bytes 0 to 3 and speed bytes 4 to 7, so the configuration starts at
            // 8 and the image ends at 188.
            int offset = setUintParam(ref value, 0, Adress);
            offset = setUintParam(ref value, offset, speed);
            toArray(ref value, offset);
        }

        /// <summary>
        /// Адрес, скорость и конфигурация по умолчанию (188 байт) с позиции index.
        /// </summary>
        public static void toArrayDefault(ref byte[] value, int index)
        {
            // Fields not set here stay 0, including out_mng, sys_mng, both reg_auto words, the
            // ctrl flags, and every Sensors_Pmin and Sensors_Pabs.
            AllSettingsPCUL def = new AllSettingsPCUL
            {
                Adress = 1,
                speed = 19200,
                time_pump = 10,
                time_restart = 5,
                Pump1_regim = 1,
                Pump1_Tctrl = 30,
                Pump1_Tstart = 10,
                Pump1_Tmsiz = 60,
                Pump1_Р1 = 2.5f,
                Pump1_Р2 = 4.0f,
                Pump2_regim = 1,
                Pump2_Tctrl = 30,
                Pump2_Tstart = 10,
                Pump2_Tmsiz = 60,
                Pump2_Р1 = 2.5f,
                Pump2_Р2 = 4.0f
            };
            for (int i = 0; i < 5; i++)
            {
                def.Sensors_type[i] = 1;
                // Sensor inputs are numbered 1 to 5 for sensors 0 to 4.
                def.Sensors_inp[i] = (uint)i + 1;
                def.Sensors_Pmax[i] = 10;
            }
            // Writing starts at index rather than 0, so value needs at least index + 188 bytes.
            int offset = setUintParam(ref value, index, def.Adress);
            offset = setUintParam(ref value, offset, def.speed);
            def.toArray(ref value, offset);
        }

        /// <summary>
        /// CRC16 (ModBus) байтов message[start, start + length).
        /// </summary>
        public void GetCRC(byte[] message, ref byte[] CRC, int start, int length)
        {
            // The range slice makes a new array holding just the selected bytes, so CRC16 runs
            // from its start. For example, start 8 and length 180 on a toArray0 image covers
            // exactly the configuration.
            ushort crc = ModBusRTU.CRC16(message[start..(start + length)], length);
            // The low byte goes to CRC[0] and the high byte to CRC[1], the same order ModBusRTU
            // uses when it appends a CRC to a frame. CRC needs at least two elements.
            CRC[1] = (byte)(crc >> 8);
            CRC[0] = (byte)crc;
        }
    }
}
