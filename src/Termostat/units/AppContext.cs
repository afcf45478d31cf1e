using System;
using System.Text;
using Termostat.Common.Interfaces;
using UEventPools;
using Unversal.Interfaces;

namespace Termostat.units
{
    /// <summary>
    /// Контекст программы: пул событий, настройки, отчетник об ошибках, сообщения, общие свойства.
    /// </summary>
    public class AppContext : Singleton<AppContext>, IAppContext
    {
        protected AppContext()
        {
            // Кодировка 1251 (строки прибора) и APPBASE (путь к config.xml и отчетам) на .NET
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            if (AppDomain.CurrentDomain.GetData("APPBASE") == null)
                AppDomain.CurrentDomain.SetData("APPBASE", global::System.AppContext.BaseDirectory);
            Eventpool = new EventPool();
            GlobalProperty = new GlobalProperty();
        }

        public IEventPool Eventpool { get; }

        public GlobalProperty GlobalProperty { get; }

        /// <summary>
        /// Текущий тип подключения.
        /// </summary>
        public ConnectionType CT { get; set; }

        public IUniversalSettings iuniversalSettings { get; set; }

        public IErrorReport _ErrorReporter { get; set; }

        public IsysMsg _sysMsg { get; set; }

        /// <summary>
        /// Записывает сообщение в журнал и показывает его.
        /// </summary>
        /// <returns>Ответ на вопрос (true - да); для прочих сообщений true.</returns>
        public bool ErrorReportMSG(string text, string header, MsgType type)
        {
            _ErrorReporter?.Report(text, header, type);
            return _sysMsg == null || _sysMsg.ReportMsg(text, header, type);
        }
    }
}
