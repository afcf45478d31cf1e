/*
 * Writes tab-separated lines to Termostat.log in the APPBASE folder, filtered by the configured
 * level. Before each write, a log larger than logsize bytes is zipped under a timestamped name and
 * removed, so the next line starts a new file. The ReportMsg overloads also show the message
 * through the application's _sysMsg; Report only writes to the log.
 */
using System;
using System.IO;
using System.IO.Compression;
using Termostat.Common.Interfaces;
using Unversal.Interfaces;

namespace Termostat.units
{
    /// <summary>
    /// Отчетник об ошибках: журнал в файле рядом с программой по настройкам LogSettings (LogType, LogSize);
    /// журнал больше LogSize упаковывается в zip и начинается заново.
    /// </summary>
    public class ErrorReport : IErrorReport
    {
        public ErrorReport(IUniversalSettings settings)
        {
            string type = settings?.Getbykey("LogSettings", "LogType");
            // A missing or unknown LogType, compared without regard to case, falls back to Info,
            // which logs every message type.
            logType = Enum.TryParse(type, true, out LogType parsed) ? parsed : LogType.Info;
            int size = settings == null ? int.MinValue : settings.GetIntFromSettings("LogSettings", "LogSize");
            // A missing settings object or a size that is not positive gives the default of
            // 1024000 bytes.
            logsize = size > 0 ? size : 1024000;
            LogFileName = Path.Combine(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")), "Termostat.log");
        }

        public long logsize { get; set; }
        public LogType logType { get; set; }
        public string LogFileName { get; set; }

        public bool PackFile(string headerFile, string destFile)
        {
            try
            {
                // ZipFile.Open in Create mode fails on an existing file, so an archive with the
                // same name is deleted first.
                if (File.Exists(destFile))
                    File.Delete(destFile);
                using (ZipArchive zip = ZipFile.Open(destFile, ZipArchiveMode.Create))
                    zip.CreateEntryFromFile(headerFile, Path.GetFileName(headerFile));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ReportMsg(string text, string header, MsgType type)
        {
            return ReportMsg(text, header, type, LogFileName);
        }

        public bool ReportMsg(string text, MsgType type)
        {
            return ReportMsg(text, string.Empty, type);
        }

        public bool ReportMsg(string text, string header, MsgType Type, string dest)
        {
            Report(text, header, Type, dest);
            IsysMsg msg = Singleton<AppContext>.Instance._sysMsg;
            // Returns true when no _sysMsg is set; otherwise it returns the answer from the shown
            // message.
            return msg == null || msg.ReportMsg(text, header, Type);
        }

        public bool Report(string text, string header, MsgType type)
        {
            return Report(text, header, type, LogFileName);
        }

        public bool Report(string text, MsgType type)
        {
            return Report(text, string.Empty, type);
        }

        /// <summary>
        /// Записывает строку в журнал dest, если тип сообщения входит в уровень журнала.
        /// </summary>
        public bool Report(string text, string header, MsgType Type, string dest)
        {
            if (!NeedLog(Type))
                return false;
            try
            {
                // The lock keeps the size check, the packing and the append of one call together
                // against other calls on this instance.
                lock (this)
                {
                    FileInfo log = new FileInfo(dest);
                    // The log is deleted only after the zip was written. For example, a
                    // 1100000-byte log with logsize 1024000 becomes
                    // Termostat.log.<yyyyMMddHHmmss>.zip, and the new line then starts a fresh
                    // file.
                    if (log.Exists && log.Length > logsize && PackFile(dest, dest + DateTime.Now.ToString(".yyyyMMddHHmmss") + ".zip"))
                        log.Delete();
                    File.AppendAllText(dest, string.Format("{0:dd.MM.yyyy HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, Type, header, text, Environment.NewLine));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool NeedLog(MsgType type)
        {
            switch (logType)
            {
                case LogType.noLog: return false;
                case LogType.Error: return type == MsgType.Error;
                case LogType.Warning: return type == MsgType.Error || type == MsgType.Warning;
                // Info and any other level log every message type.
                default: return true;
            }
        }
    }
}
