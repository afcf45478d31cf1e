namespace Termostat.Common.Interfaces
{

    /// <summary>
    /// Implicit values run from 0 to 3 and grow with verbosity (Error &lt; Warning &lt; Info), so
    /// numeric comparisons depend on this order.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Только ошибки.
        /// </summary>
        Error,
        /// <summary>
        /// Ошибки и предупреждения.
        /// </summary>
        Warning,
        /// <summary>
        /// Ошибки, предупреждения и информация.
        /// </summary>
        Info,
        /// <summary>
        /// Сообщение небыдет будет не пригодно для отладки.
        /// </summary>
        noLog
    }

    /// <summary>
    /// Интерефейс отчетника об ошибках
    /// </summary>
    public interface IErrorReport
    {
        long logsize { get; set; }
        LogType logType { get; set; }

        bool PackFile(string headerFile, string destFile);
        /// <summary>
        /// The ReportMsg and Report methods have the same three overload shapes. Only the
        /// four-argument forms take dest.
        /// </summary>
        bool ReportMsg(string text, string header, MsgType type);
        bool ReportMsg(string text, MsgType type);
        bool ReportMsg(string text, string header, MsgType Type, string dest);

        bool Report(string text, string header, MsgType type);
        bool Report(string text, MsgType type);
        bool Report(string text, string header, MsgType Type, string dest);
    }

}
