/*
 * Dialog model for the device file name. It loads the name from the FileDevSettings/FileName
 * setting and lets the user pick a file. After checking that the name is not blank, it writes the
 * trimmed name back.
 */
using Microsoft.Win32;
using Termostat.Common;
using Termostat.Common.Interfaces;
using Unversal.Interfaces;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Win.models
{
    /// <summary>
    /// Выбор файла прибора; имя хранится в настройках FileDevSettings/FileName.
    /// </summary>
    public class SetFileNameModel : BaseModel
    {
        private string _FileName;

        public SetFileNameModel() : this("Открыть файл прибора")
        {
        }

        public SetFileNameModel(string header)
        {
            Header = header;
            FileName = Singleton<AppContext>.Instance.iuniversalSettings.Getbykey("FileDevSettings", "FileName");
        }

        public string Header { get; set; }

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; OnPropertyChanged(() => FileName); }
        }

        /// <summary>
        /// Выбор файла в окне.
        /// </summary>
        public void Select()
        {
            // CheckFileExists is off, so the name of a file that does not exist yet can be chosen;
            // a null name opens the dialog with an empty field.
            OpenFileDialog dialog = new OpenFileDialog { Title = Header, FileName = FileName ?? string.Empty, CheckFileExists = false };
            // Cancelling keeps the current name.
            if (dialog.ShowDialog() == true)
                FileName = dialog.FileName;
        }

        /// <summary>
        /// Сохраняет имя файла в настройках.
        /// </summary>
        public bool SetValue()
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Не задано имя файла", Header, MsgType.Warning);
                return false;
            }
            // Leading and trailing spaces are dropped before storing, and the result is whatever
            // Setbykey returns.
            return Singleton<AppContext>.Instance.iuniversalSettings.Setbykey("FileDevSettings", "FileName", FileName.Trim());
        }
    }
}
