/*
 * Writes default log settings to config.xml in the application base directory through XmlSave,
 * then reads the same file back with XmlLoad and discards the loaded result.
 */
using System.IO;

namespace Unversal.SectionSettings.XmlWork
{
    public class XmlReader
    {
        protected const string _filenameconst = @"\config.xml";
        private string _path;

        public void save()
        {
            UniversalSettings defaults = new UniversalSettings();
            defaults.Setbykey("LogSettings", "LogType", "info");
            defaults.Setbykey("LogSettings", "LogSize", "1024000");
            _path = System.IO.Path.GetFullPath(System.Convert.ToString(System.AppDomain.CurrentDomain.GetData("APPBASE")));
            // The constant carries its own leading backslash because it is joined to _path by
            // plain concatenation.
            XmlSave save = new XmlSave(_path + _filenameconst) { Result = defaults };
            save.Save();
            XmlLoad load = new XmlLoad(_path + _filenameconst);
            load.LoadAll();
        }
    }
}
