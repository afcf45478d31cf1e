namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Общий интерфейс  для всех основных сущностей программы 
    /// </summary>
    public interface IAppContext
    {
        /// <summary>
        ///  Настройки программы в целом
        /// </summary>
        IUniversalSettings iuniversalSettings { get; set; }

        /// <summary>
        /// Экземпляр отчетника об ошибках
        /// </summary>
        IErrorReport _ErrorReporter { get; set; }

        /// <summary>
        /// Has the same ReportMsg overloads as IErrorReport, but it is a separate type.
        /// </summary>
        IsysMsg _sysMsg { get; set; }



        
    }
}
