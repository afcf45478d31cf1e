/*
 * Tests the settings of the old firmware against ModBusMapOld. The block runs from the address
 * register to the CRC word at data_2_crc16, and the image is built from a Factory block that holds
 * the serial number. The tests check where edited values land, how the tail write part is cut, and
 * the CRC over registers 0 to 317. They also check that reading the buffer back reproduces it, and
 * that a scheme change fills the old sensor names.
 */
using System;
using System.Linq;
using System.Text;
using Common.ModBusBase;
using Termostat.Common.DATA;
using Termostat.Common.DATA.Old;
using Termostat.Common.Interfaces;
using Termostat.Unit.Old;
using Xunit;
using AppContext = Termostat.units.AppContext;
using Map = Termostat.Drivers.ModBusMapOld;

namespace Termostat.Tests
{
    /// <summary>
    /// Настройки старой прошивки: блок 548 байт по ModBusMapOld, CRC слова 318, чтение назад, смена схемы.
    /// </summary>
    public class SettingsOldTests
    {
        private const string Sn = "0710-123";

        /// <summary>
        /// Заводской блок (регистры 0-43) с заводским номером в байте 76.
        /// </summary>
        private static readonly byte[] Factory = Enumerable.Range(0, 76).Select(i => (byte)i)
            .Concat(Encoding.ASCII.GetBytes(Sn)).Concat(new byte[4]).ToArray();

        private static AllSettingsOld Model()
        {
            AppContext.Instance.CT = ConnectionType.Dev710Old;
            AllSettingsOld model = new AllSettingsOld();
            // The model is given the same serial number that Factory carries, so the two agree.
            model.Base.SerNum.SetValue_n(Sn);
            return model;
        }

        private static byte[] Block(AllSettingsBaseL buffer)
        {
            // The block is (data_2_crc16 - general_conf_Adress) * 2 bytes long, which the test
            // expects to be 548.
            byte[] block = new byte[(Map.data_2_crc16 - Map.general_conf_Adress) * 2];
            buffer.toArray0(ref block);
            return block;
        }

        private static uint Reg(byte[] block, int register)
        {
            // Offsets here count from general_conf_Adress, not from SettingsRegister as in the 710
            // tests.
            return BitConverter.ToUInt32(block, (register - Map.general_conf_Adress) * 2);
        }

        private static float RegF(byte[] block, int register)
        {
            return BitConverter.ToSingle(block, (register - Map.general_conf_Adress) * 2);
        }

        private static AllSettingsBaseL Changed(AllSettingsOld model)
        {
            model.Base.Address.Value = 5;
            model.Base.Address2.Value = 3;
            model.Base.KvMax.Value = 90;
            // Graph edits change the first outdoor point and supply point 1. Address2 goes to the
            // extra address register.
            model.ShSettings.Graph.Temteraturel[0].Value = -25;
            model.ShSettings.Graph.Values1[1].Value = 80;
            model.economy.Emodes3.Ranges[2].Begin = new DateTime(2026, 1, 2);
            model.economy.Emodes3.Ranges[2].End = new DateTime(2026, 1, 9);
            return model.toLigth(Factory);
        }

        [Fact]
        public void ChangedValuesGoToTheOldRegistersWithTheCrcOfWord318()
        {
            AllSettingsBaseL buffer = Changed(Model());
            byte[] block = Block(buffer);

            Assert.IsType<AllSettingsLOld>(buffer);
            Assert.Equal(548, block.Length);
            Assert.Equal(5u, Reg(block, Map.general_conf_Adress));
            // The speed 19200 and general_cfg_SR = 1 are never set in Changed, so they are the
            // values the model writes by itself.
            Assert.Equal(19200u, Reg(block, Map.general_conf_speed));
            Assert.Equal(3u, Reg(block, Map.general_conf_dop_adr));
            Assert.Equal(1u, Reg(block, Map.general_cfg_SR));
            Assert.Equal(-25f, RegF(block, Map.general_cfg_Tnar));
            Assert.Equal(80f, RegF(block, Map.general_cfg_Tpod));
            Assert.Equal(0x07EA0102u, Reg(block, Map.general_cfg_start_Eco3 + 4));
            Assert.Equal(90f, RegF(block, Map.general_cfg_KvMax));
            // The expected flags match the parts touched in Changed: parts 0, 2, 6, 7 and 8 of the
            // ten.
            Assert.Equal(new[] { true, false, true, false, false, false, true, true, true, false }, buffer.HasChanged);

            WritePart part8 = buffer.SplitbyWtritepart(ref block)[8];
            Assert.Equal(Map.general_cfg_KvMax, part8.WriteOffset);
            // Part 8 runs from KvMax up to the CRC word, as in the 710 image.
            Assert.Equal(Map.data_2_crc16, part8.WriteOffset + part8.part.Length / 2);
            byte[] crc = new byte[4];
            buffer.CreateCRC(ref block, ref crc, false);
            byte[] regs0to317 = Factory.Concat(block).ToArray();
            // 88 factory bytes plus the 548-byte block give 636 bytes, which is registers 0 to
            // 317, so the CRC word is 318.
            Assert.Equal(ModBusRTU.CRC16(regs0to317, 636), BitConverter.ToUInt16(crc, 0));
        }

        [Fact]
        public void ABufferReadIntoTheOldModelComesBackTheSameAndUnchanged()
        {
            AllSettingsBaseL buffer = Changed(Model());

            AllSettingsOld read = Model();
            read.FromLigthBuffer(buffer);
            AllSettingsBaseL again = read.toLigth(Factory);

            Assert.Equal(Block(buffer), Block(again));
            // Reading back must leave every part unflagged and give the same block.
            Assert.DoesNotContain(true, again.HasChanged);
        }

        [Fact]
        public void SchemeChangeFillsTheSensorsOfTheOldScheme()
        {
            AllSettingsOld model = Model();
            SettingsOld s = model.ShSettings;
            // The default scheme has an 8-point curve, and its d1 header shows the sensor mapped
            // to Т11.
            Assert.Equal(8, s.Graph.Values1.Count);
            Assert.Equal("ДТ1=Т11", s.SelectShema.d1.Header);

            s.SelectedId.Value = 9;

            // Scheme 9 renames d1 and TC for hot water and sets time_regul to 10.
            Assert.Equal("ДТ1=Тгвс", s.SelectShema.d1.Header);
            Assert.Equal("Т ГВС", s.SelectShema.TC.Name);
            Assert.Equal(10, model.Base.time_regul.Value);
            AllSettingsBaseL buffer = model.toLigth(Factory);
            // After the change the buffer's first Tmin is 40, and only parts 2, 3 and 4 are
            // flagged.
            Assert.Equal(40f, buffer.Tmin[0]);
            Assert.Equal(new[] { false, false, true, true, true, false, false, false, false, false }, buffer.HasChanged);
        }
    }
}
