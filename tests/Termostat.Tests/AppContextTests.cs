/*
 * Checks that AppContext.ErrorReportMSG sends a message both to the IsysMsg slot, returning that
 * slot's answer, and to the ErrorReport log. It also checks that a log set to one level writes
 * only that level and packs a full file into a zip. Parallel runs are turned off for the whole
 * assembly, so tests that swap fields of the shared AppContext.Instance never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Termostat.Common.Interfaces;
using Termostat.units;
using Unversal.SectionSettings;
using Xunit;
using AppContext = Termostat.units.AppContext;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Termostat.Tests
{
    public class AppContextTests
    {
        /// <summary>
        /// Records header:text for each message and answers false only to questions, so the
        /// caller's result shows that the answer came from this slot.
        /// </summary>
        internal class Answer : IsysMsg
        {
            public readonly List<string> Shown = new List<string>();
            public bool ReportMsg(string text, string header, MsgType type) { Shown.Add(header + ":" + text); return type != MsgType.Question; }
            public bool ReportMsg(string text, MsgType type) => ReportMsg(text, "", type);
            public bool ReportMsg(string text, string header, MsgType Type, string dest) => ReportMsg(text, header, Type);
        }

        private static ErrorReport Log(string type, string size)
        {
            UniversalSettings settings = new UniversalSettings();
            settings.Setbykey("LogSettings", "LogType", type);
            settings.Setbykey("LogSettings", "LogSize", size);
            // A GUID name in the temp folder gives each log its own file, which the test deletes
            // after reading.
            return new ErrorReport(settings) { LogFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log") };
        }

        [Fact]
        public void ErrorReportMsgReachesTheMessageSlotAndTheLogAndReturnsTheAnswer()
        {
            AppContext ctx = AppContext.Instance;
            Answer answer = new Answer();
            ErrorReport log = Log("info", "1024000");
            ctx._sysMsg = answer;
            ctx._ErrorReporter = log;
            try
            {
                Assert.False(ctx.ErrorReportMSG("Стереть архивы?", "Вопрос", MsgType.Question));
                Assert.True(ctx.ErrorReportMSG("Нет связи", "Ошибка", MsgType.Error));
            }
            finally
            {
                // Cleared in finally so other tests using the singleton do not reach this answer
                // or log.
                ctx._sysMsg = null;
                ctx._ErrorReporter = null;
            }
            Assert.Equal(new[] { "Вопрос:Стереть архивы?", "Ошибка:Нет связи" }, answer.Shown);
            string[] lines = File.ReadAllLines(log.LogFileName);
            File.Delete(log.LogFileName);
            Assert.Equal(2, lines.Length);
            // A line ends with the type, header and text joined by tabs, and EndsWith skips
            // whatever comes before them.
            Assert.EndsWith("Question\tВопрос\tСтереть архивы?", lines[0]);
            Assert.EndsWith("Error\tОшибка\tНет связи", lines[1]);
        }

        [Fact]
        public void LogKeepsOnlyItsLevelAndPacksAFullLog()
        {
            // Level Error with size 10 makes Report refuse Info and Warning with false and write
            // errors with true.
            ErrorReport log = Log("Error", "10");
            Assert.False(log.Report("справка", "", MsgType.Info));
            Assert.False(log.Report("предупреждение", "", MsgType.Warning));
            Assert.True(log.Report("первая ошибка", "", MsgType.Error));
            Assert.True(log.Report("вторая ошибка", "", MsgType.Error));

            // With size 10 the first error already fills the log, so writing the second packs it
            // into one name.*.zip beside it and the log restarts with just that line.
            string[] packed = Directory.GetFiles(Path.GetDirectoryName(log.LogFileName), Path.GetFileName(log.LogFileName) + ".*.zip");
            string[] lines = File.ReadAllLines(log.LogFileName);
            File.Delete(log.LogFileName);
            Array.ForEach(packed, File.Delete);
            Assert.Single(packed);
            Assert.Single(lines);
            Assert.EndsWith("вторая ошибка", lines[0]);
        }
    }
}
