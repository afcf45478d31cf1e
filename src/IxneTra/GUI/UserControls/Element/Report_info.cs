// The maker's report library (IxneTra), written here with the members the program calls; RDLC rendering (ReportViewer) is not available, so the report shows its tables plainly.
using Termostat.Common.Interfaces;

namespace IxneTra.GUI.UserControls.Element
{
    /// <summary>
    /// Описание отчета: параметры (по секциям) и путь к шаблону .rdlc
    /// </summary>
    public class Report_info
    {
        public Report_info()
        {
        }

        /// <summary>
        /// Параметры отчета: секция -> ключ -> значение
        /// </summary>
        public IUniversalSettings ReportParams { get; set; }

        /// <summary>
        /// Путь к шаблону отчета (.rdlc); шаблон не отрисовывается, имя показывается в заголовке формы
        /// </summary>
        public string filename1 { get; set; }
    }
}
