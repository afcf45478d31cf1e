/*
 * Tests how the ТМ-710 settings model turns into a register image and back, for each connection
 * variant. The image is built by toLigth from the 88-byte Factory block plus edited model fields.
 * The helpers Block, Reg and RegF read that image at register offsets counted from
 * AllSettingsBaseL.SettingsRegister. The tests then check where values land and how the image is
 * split into write parts. They also check the CRC, the read-back round trip, the scheme rules, the
 * economy ranges and the heating curve. Each model is built through Model, so
 * AppContext.Instance.CT is set to the same variant first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Common.ModBusBase;
using Termostat.Common.DATA;
using Termostat.Common.DATA._710;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Unit;
using Termostat.Unit._710;
using Xunit;
using AppContext = Termostat.units.AppContext;
using Map = Termostat.Drivers.ModBusMap710b;

namespace Termostat.Tests
{
    /// <summary>
    /// Модель настроек ТМ-710 и образы вариантов: регистры, CRC, чтение назад, части записи, схемы, экономия, график.
    /// </summary>
    public class Settings710Tests
    {
        /// <summary>
        /// 88 bytes are the 44 registers below SettingsRegister, filled 0..87, so the expected CRC
        /// can prefix them to the block.
        /// </summary>
        private static readonly byte[] Factory = Enumerable.Range(0, 88).Select(i => (byte)i).ToArray();

        /// <summary>
        /// The global connection type is set before ForConnection, so AppContext and the returned
        /// model refer to the same variant.
        /// </summary>
        private static AllSettings710 Model(ConnectionType ct)
        {
            AppContext.Instance.CT = ct;
            return AllSettings710.ForConnection(ct);
        }

        /// <summary>
        /// Блок настроек образа от регистра 44 до слова CRC варианта.
        /// </summary>
        private static byte[] Block(AllSettingsBaseL buffer)
        {
            // The length is the registers from SettingsRegister up to the variant's CRC word, two
            // bytes each, so the CRC word itself is not in the block.
            byte[] block = new byte[(CrcRegister(buffer) - AllSettingsBaseL.SettingsRegister) * 2];
            buffer.toArray0(ref block);
            return block;
        }

        private static ushort CrcRegister(AllSettingsBaseL buffer)
        {
            // Picks the CRC word per buffer class: data_5_crc16 for AllSettings710_3L,
            // data_3_crc16 for AllSettings710_2L, and data_2_crc16 for any other buffer.
            return buffer is AllSettings710_3L ? Map.data_5_crc16 : buffer is AllSettings710_2L ? Map.data_3_crc16 : Map.data_2_crc16;
        }

        private static uint Reg(byte[] block, int register)
        {
            // The byte offset is (register - SettingsRegister) * 2, so the first settings register
            // reads from byte 0. Four bytes are read, which is two registers.
            return BitConverter.ToUInt32(block, (register - AllSettingsBaseL.SettingsRegister) * 2);
        }

        private static float RegF(byte[] block, int register)
        {
            // Same offset rule as Reg, but the four bytes are taken as a float.
            return BitConverter.ToSingle(block, (register - AllSettingsBaseL.SettingsRegister) * 2);
        }

        /// <summary>
        /// Значения, отличные от стандартных, в общих полях и в полях варианта.
        /// </summary>
        private static AllSettingsBaseL Changed(AllSettings710 model)
        {
            // The edits below change common fields, the selected scheme and economy range 2, so
            // that every checked register holds a non-default value.
            model.Base.Address.Value = 5;
            model.Base.KvMax.Value = 90;
            model.ShSettings.SelectShema.dTnv.Value = 3;
            model.economy.Emodes3.Ranges[2].Begin = new DateTime(2026, 1, 2);
            model.economy.Emodes3.Ranges[2].End = new DateTime(2026, 1, 9);
            BasisSettigs710 b = (BasisSettigs710)model.Base;
            b.PCU1.Value = 7;
            b.Vel2.Value = 9;
            // KV_Stop exists only from the 710_2 model on, which is why the test skips it for
            // Dev710.
            if (model is AllSettings710_2)
                ((BasisSettigs710_2)model.Base).KV_Stop.Value = true;
            // Relay, type_4_20 and dTp are set only for the _3 model, which the test expects for
            // Dev710_23 and Dev710_24.
            if (model is AllSettings710_3 model3)
            {
                model3.Relay.Trelay.Value = 40;
                ((BasisSettigs710_2)model.Base).type_4_20.Value = 1;
                model.ShSettings.SelectShema.dTp.Value = 2;
            }
            // Factory is passed so that the buffer also carries the registers below the settings
            // block.
            return model.toLigth(Factory);
        }

        [Theory]
        [InlineData(ConnectionType.Dev710)]
        [InlineData(ConnectionType.Dev710_2)]
        [InlineData(ConnectionType.Dev710_23)]
        [InlineData(ConnectionType.Dev710_24)]
        public void ChangedValuesGoToTheMapRegistersWithTheCrcOfTheBlock(ConnectionType ct)
        {
            AllSettings710 model = Model(ct);
            AllSettingsBaseL buffer = Changed(model);
            byte[] block = Block(buffer);

            Assert.Equal(5u, Reg(block, Map.general_conf_Adress));
            Assert.Equal(90f, RegF(block, Map.general_cfg_KvMax));
            Assert.Equal(3f, RegF(block, Map.general_cfg_dTnv));
            // The range is stored as one 32-bit word: year in the high 16 bits, then a month byte
            // and a day byte. Here 0x07EA0102 packs the Begin set in Changed, and it sits 4
            // registers after the start of the economy table, where slot 2 begins.
            Assert.Equal(0x07EA0102u, Reg(block, Map.general_cfg_start_Eco3 + 4));
            Assert.Equal(0x07EA0109u, Reg(block, Map.general_cfg_stop_Eco3 + 4));
            Assert.Equal(7u, Reg(block, Map.general_adr_BUN));
            // Vel2 is expected 2 registers, one 32-bit value, past the start of the drive
            // addresses.
            Assert.Equal(9u, Reg(block, Map.general_adr_DRV + 2));
            if (ct != ConnectionType.Dev710)
                Assert.Equal(1u, Reg(block, Map.general_KV_Stop));
            if (ct == ConnectionType.Dev710_23 || ct == ConnectionType.Dev710_24)
            {
                Assert.Equal(40u, Reg(block, Map.general_Trelay));
                Assert.Equal(1u, Reg(block, Map.general_type_4_20));
                Assert.Equal(2u, Reg(block, Map.general_dT_culc));
            }

            // Part 8 is the tail of the image. It must start at the KvMax register and run exactly
            // up to the CRC word, since WriteOffset plus its length in registers equals
            // CrcRegister.
            WritePart part8 = buffer.SplitbyWtritepart(ref block)[8];
            Assert.Equal(Map.general_cfg_KvMax, part8.WriteOffset);
            Assert.Equal(CrcRegister(buffer), part8.WriteOffset + part8.part.Length / 2);
            byte[] crc = new byte[4];
            buffer.CreateCRC(ref block, ref crc, false);
            // The CRC covers the factory registers and the settings block as one run, 88 +
            // block.Length bytes, and the test compares only its low 16 bits.
            ushort expected = ModBusRTU.CRC16(Factory.Concat(block).ToArray(), 88 + block.Length);
            Assert.Equal(expected, BitConverter.ToUInt16(crc, 0));
        }

        [Theory]
        [InlineData(ConnectionType.Dev710)]
        [InlineData(ConnectionType.Dev710_2)]
        [InlineData(ConnectionType.Dev710_24)]
        public void ABufferReadIntoAModelComesBackTheSameAndUnchanged(ConnectionType ct)
        {
            // The buffer written from an edited model is read into a fresh model of the same
            // variant and written out again.
            AllSettingsBaseL buffer = Changed(Model(ct));

            AllSettings710 read = Model(ct);
            read.FromLigthBuffer(buffer);
            AllSettingsBaseL again = read.toLigth(Factory);

            // The second image must match byte for byte, and reading must leave no part flagged as
            // changed.
            Assert.Equal(Block(buffer), Block(again));
            Assert.DoesNotContain(true, again.HasChanged);
            Assert.True(read.economy.Emodes3.Ranges[2].ItHasValue);
        }

        [Theory]
        [InlineData(ConnectionType.Dev710, "dTnv")]
        [InlineData(ConnectionType.Dev710_2, "dTpm")]
        [InlineData(ConnectionType.Dev710_23, "relay")]
        [InlineData(ConnectionType.Dev710_24, "dTp")]
        public void ATailFieldMarksPart8AndNothingElse(ConnectionType ct, string field)
        {
            // Each case edits a single field that lives in the tail of the image.
            AllSettings710 model = Model(ct);
            Shema shema = model.ShSettings.SelectShema;
            switch (field)
            {
                case "dTnv": shema.dTnv.Value = -2; break;
                case "dTpm": shema.dTpm.Value = 4; break;
                case "dTp": shema.dTp.Value = -1; break;
                default: ((AllSettings710_3)model).Relay.Toff.Value = 60; break;
            }

            bool[] flags = model.toLigth(Factory).HasChanged;

            // Ten parts are expected, with only index 8 set.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i == 8), flags);
        }

        [Fact]
        public void SchemeChangeAppliesTheHeatingOrHotWaterRules()
        {
            AllSettings710 model = Model(ConnectionType.Dev710);
            Settings s = model.ShSettings;

            // Scheme 9 applies the hot-water rules: the TC sensor is renamed, d1 gets a minimum of
            // 40, the graph is dropped, time_regul becomes 10 and Tnch turns into dT1 with a
            // maximum of 15.
            s.SelectedId.Value = 9;
            Assert.Equal("Т ГВС", s.SelectShema.TC.Name);
            Assert.Equal(40, s.SelectShema.d1.Min.Value);
            Assert.False(s.SelectShema.HasGraph);
            Assert.Equal(10, model.Base.time_regul.Value);
            Assert.Equal("dT1", model.Base.Tnch.Name);
            Assert.Equal(15, model.Base.Tnch.Max);
            bool[] flags = model.toLigth(Factory).HasChanged;
            // The scheme change itself must flag parts 2, 3, 4 and 8 for writing.
            Assert.True(flags[2] && flags[3] && flags[4] && flags[8]);

            // Scheme 3 switches back to the heating rules, with a comfort sensor, a d4 minimum of
            // -30, time_regul at 120 and a Tnch maximum of 30.
            s.SelectedId.Value = 3;
            Assert.Equal("Т Комфорта", s.SelectShema.TC.Name);
            Assert.Equal(-30, s.SelectShema.d4.Min.Value);
            Assert.Equal(120, model.Base.time_regul.Value);
            Assert.Equal(30, model.Base.Tnch.Max);
        }

        [Fact]
        public void EconomyRangesReadAsTheDeviceHoldsThem()
        {
            AllSettingsBaseL buffer = Model(ConnectionType.Dev710).toLigth(Factory);
            // Range 0 is given a start later than its stop. Range 1 is given a stop of 0.
            buffer.start_Eco3[0] = 0x07EA030A;
            buffer.stop_Eco3[0] = 0x07EA0301;
            buffer.start_Eco3[1] = 0x07EA0301;
            buffer.stop_Eco3[1] = 0;

            AllSettings710 model = Model(ConnectionType.Dev710);
            model.FromLigthBuffer(buffer);
            EconomyTHRande reversed = model.economy.Emodes3.Ranges[0];
            EconomyTHRande half = model.economy.Emodes3.Ranges[1];

            Assert.True(reversed.ItHasValue);
            // A reversed range is kept as the device holds it, not reordered or dropped.
            Assert.True(reversed.Begin > reversed.End);
            Assert.Equal(new DateTime(2026, 3, 10), reversed.Begin);
            // A zero stop leaves the range without a value, with Begin at DateTime.MinValue and
            // the text "не задан".
            Assert.False(half.ItHasValue);
            Assert.Equal(DateTime.MinValue.Year, half.Begin.Year);
            Assert.Equal("не задан", half.getString());
            // Loading from the buffer must not count as a change; only the later edit of End does.
            Assert.False(model.economy.Emodes3.HasChanged);

            reversed.End = new DateTime(2026, 3, 20);
            Assert.True(model.economy.Emodes3.HasChanged);
        }

        [Fact]
        public void HeatingCurveBuildsAndFollowsItsBasis()
        {
            AppContext.Instance.CT = ConnectionType.Dev710;
            // The curve is built from its basis for the connection type set just before.
            Graphz graph = new Graphz();
            float[] supply = graph.Values1.Select(v => v.Value).ToArray();

            Assert.Equal(8, supply.Length);
            Assert.Equal(95, supply[0]);
            Assert.Equal(20, supply[7]);
            // The supply values must fall strictly from 95 at the first point to 20 at the last,
            // and no return value may exceed the supply value at the same point.
            Assert.True(supply.Zip(supply.Skip(1), (a, b) => a > b).All(x => x));
            Assert.True(graph.Values2.Zip(graph.Values1, (r, f) => r.Value <= f.Value).All(x => x));

            // Raising T11 must lift the supply value at point 1.
            graph.Basis.T11.Value = 110;
            Assert.True(graph.Values1[1].Value > supply[1]);
            graph.Basis.Tmin.Value = -20;
            // The first outdoor point follows Tmin plus 5, so a Tmin of -20 gives -15.
            Assert.Equal(-20 + 5, graph.Temteraturel[0].Value);
            Assert.True(graph.HasChanged);
        }

        [Fact]
        public void TheCommonModelSavesTheSixPointsOfTheCurve()
        {
            AppContext.Instance.CT = ConnectionType.Dev710;
            AllSettings model = new AllSettings();
            AllSettingsBaseL buffer = model.toLigth(Factory);

            // Only points 1 to 6 are saved: the first and last of the eight curve points are
            // skipped in both Tpod and Tobr.
            Assert.Equal(model.ShSettings.Graph.Values1.Skip(1).Take(6).Select(v => v.Value), buffer.Tpod);
            Assert.Equal(model.ShSettings.Graph.Values2.Skip(1).Take(6).Select(v => v.Value), buffer.Tobr);
        }

        [Fact]
        public void TheUndoStackTellsItsCount()
        {
            ObservableStack<int> stack = new ObservableStack<int>();
            // Only "Count" notifications are counted, one each for Push, Pop, Push and Clear,
            // which totals 4.
            int told = 0;
            ((INotifyPropertyChanged)stack).PropertyChanged += (s, e) => told += e.PropertyName == "Count" ? 1 : 0;
            stack.Push(1);
            stack.Pop();
            stack.Push(2);
            stack.Clear();
            Assert.Equal(4, told);
        }

        [Theory]
        [InlineData(ConnectionType.Dev710)]
        [InlineData(ConnectionType.Dev710_2)]
        public void TheBlockOfThePreviousConnectionHasThePreviousRs485Type(ConnectionType ct)
        {
            AllSettingsBaseL buffer = Model(ct).toLigth(Factory);
            // The previous and current RS-485 types differ, so the block shows which one toArray1
            // writes.
            buffer.Prev_type_rs485 = 0;
            buffer.type_rs485 = 1;
            byte[] block = new byte[(CrcRegister(buffer) - AllSettingsBaseL.SettingsRegister) * 2];
            // toArray1 builds the block for the previous connection, and it must carry
            // Prev_type_rs485 (0), not the current 1.
            buffer.toArray1(ref block);

            Assert.Equal(0u, Reg(block, Map.general_conf_type_rs485));
        }
    }
}
