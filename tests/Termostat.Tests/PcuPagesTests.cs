/*
 * Checks the values that PCU pages and reports are built from. It covers turning a raw
 * current-values block into a CurrentValuePCU row and naming NS bits with three translators. It
 * also builds report rows from PcuImages records through typed datasets, and exercises
 * IntContent's bounds and undo history. Converter calls NewHome first because FileDevPCU reads the
 * shared settings.
 */
using System;
using System.Data;
using System.IO;
using Termostat.Common.DATA;
using Termostat.Common.DATA.PCU;
using Termostat.Common.DATA.PCU.NS;
using Termostat.ContentClasess;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Reports;
using Termostat5.PCU.Unit;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// То, на чем стоят страницы БУН: строка текущих значений, тексты НС, строки отчетов, значения настроек страниц.
    /// </summary>
    public class PcuPagesTests
    {
        private static FileWorkProtocolPCU Converter()
        {
            PcuImages.NewHome();
            return new FileWorkProtocolPCU(new FileDevPCU(AppContext.Instance.iuniversalSettings));
        }

        [Fact]
        public void CurrentValueRowFromDeviceValues()
        {
            // 68-byte block: uint 1 at 0, floats 1.5 to 5.5 at 4 to 23, uint 2 at 24, NS word 0x41
            // at 28 and uint 0 at 64.
            byte[] block = new byte[68];
            BitConverter.GetBytes(1u).CopyTo(block, 0);
            for (int i = 0; i < 5; i++) BitConverter.GetBytes(1.5f + i).CopyTo(block, 4 + i * 4);
            BitConverter.GetBytes(2u).CopyTo(block, 24);
            BitConverter.GetBytes(0x41u).CopyTo(block, 28);
            BitConverter.GetBytes(0u).CopyTo(block, 64);
            CurrentValuePCUL value = null;
            // value is passed as null and filled in by the converter.
            Converter().ConvertarrattoCurrent(ref value, block, false);
            value.Dtime = new DateTime(2026, 3, 4, 5, 6, 7);

            CurrentValuePCU row = new CurrentValuePCU(value);
            // Changing value after the row is built must not change row.P[0], which stays 1.5.
            value.P[0] = 99;

            Assert.Equal(0u, row.flag);
            Assert.Equal(0x41u, row.ns);
            Assert.Equal(1.5f, row.P[0]);
            Assert.Equal(5.5f, row.P[4]);
            Assert.Equal("04.03.2026 05:06:07", row.Time);
            Assert.Equal("Насос 1 выкл, насос 2 вкл, НС есть", row.State);
        }

        [Fact]
        public void NSTranslatorsNameEverySetBit()
        {
            StatusTranslator current = new StatusTranslator();
            SumNsTranslatorPCU hour = new SumNsTranslatorPCU();

            Assert.Empty(current.Translate(0));
            // 0x80000421 has bits 0, 5, 10 and 31 set. The names come out in bit order, and bit 31
            // appears as "НС 31".
            Assert.Equal(new[] { "Нет связи с БУН", "Неисправность датчика 5", "Сухой ход", "НС 31" }, current.Translate(0x80000421));
            // 0x280 is bits 7 and 9.
            Assert.Equal(new[] { "Авария насоса 2", "Давление выше Р2" }, hour.Translate(0x280));
            Assert.NotEqual(current.Header, hour.Header);
            // The 710 translator numbers bits from 1, so bit 0 is "НС 1" and bit 31 is "НС 32".
            Assert.Equal(new[] { "НС 1", "НС 32" }, new SumNsTranslator710().Translate(0x80000001));
        }

        private static DataSet Schema(string name)
        {
            DataSet ds = new DataSet();
            // Loads the schema from the Reports folder next to the test assembly. It then drops
            // the tables the schema created so the typed table can be added under its own name.
            ds.ReadXmlSchema(Path.Combine(global::System.AppContext.BaseDirectory, "Reports", name + ".xsd"));
            ds.Tables.Clear();
            return ds;
        }

        [Fact]
        public void ReportRowsFromArchiveAndJournalRecords()
        {
            FileWorkProtocolPCU converter = Converter();
            // HourRecord(3, 1): k = 3 sets the flag, so NS is true. P1 = 3 + 0 + 0.5 = 3.5, P5 =
            // 7.5, P1Min = 0 and P2Max = 201.
            PCUArchive hour = converter.convertarraytoHourb(PcuImages.HourRecord(3, 1));
            DataSet archive = Schema("ArchivePCUDataSet");
            Termostat._710.Reports.ArchivePCUDataSet.ArchiveDataTable rows = new Termostat._710.Reports.ArchivePCUDataSet.ArchiveDataTable();
            rows.AddArchiveRow(hour.DateAndTime, hour.PMinStr1, hour.PStr1, hour.PMaxStr1, hour.PStr2, hour.PMinStr2, hour.PMaxStr2,
                hour.PMinStr3, hour.PStr3, hour.PMaxStr3, hour.PMinStr4, hour.PStr4, hour.PMaxStr4, hour.ns != 0, 1, hour.PStr5, hour.PMinStr5, hour.PMaxStr5);
            archive.Tables.Add(rows);
            DataRow row = archive.Tables[0].Rows[0];
            Assert.Equal(PcuImages.Start.AddHours(3), row["Date"]);
            Assert.Equal(3.5f.ToString("0.00"), row["P1"]);
            Assert.Equal(0f.ToString("0.00"), row["P1Min"]);
            Assert.Equal(201f.ToString("0.00"), row["P2Max"]);
            Assert.Equal(7.5f.ToString("0.00"), row["P5"]);
            Assert.Equal(true, row["NS"]);

            // JASRecord(7, 1): 211 minutes after Start gives 03:31:00, old value 7 and new value
            // 8.
            AdmEventsRecord record = converter.convertarraytoAdmEvents(PcuImages.JASRecord(7, 1));
            DataSet jurnal = Schema("AdmJurnalDataSet1");
            AdmJurnalDataSet1.AdmJurnalDataTable events = new AdmJurnalDataSet1.AdmJurnalDataTable();
            events.AddAdmJurnalRow(record.DateAndTime.ToString("dd.MM.yyyy HH:mm:ss"), record.ChStrShort, record.Text, record.OldValueShort, record.NewValueShort, 1);
            jurnal.Tables.Add(events);
            Assert.Equal(new object[] { "01.01.2026 03:31:00", "Настр.", "Насос 1: давление Р1", 7f.ToString("0.00"), 8f.ToString("0.00"), 1 },
                jurnal.Tables[0].Rows[0].ItemArray);
        }

        [Fact]
        public void PageValueKeepsItsBoundsAndHistory()
        {
            // Starts at 3 with bounds 3 to 1000.
            IntContent period = new IntContent(3, "Период чтения", 3, 1000, 0);
            // 0 is below the bound, so it is rejected: the value stays 3 and HasError is set.
            period.Value = 0;
            Assert.Equal(3, period.Value);
            Assert.True(period.HasError);

            // Two accepted edits clear the error and record history. Undo steps back one edit to
            // 10, Redo returns to 20, and Unchanged resets HasChanged.
            period.Value = 10;
            period.Value = 20;
            Assert.False(period.HasError);
            Assert.True(period.HasChanged);
            period.Undo();
            Assert.Equal(10, period.Value);
            period.Redo();
            Assert.Equal(20, period.Value);
            period.Unchanged();
            Assert.False(period.HasChanged);
        }
    }
}
