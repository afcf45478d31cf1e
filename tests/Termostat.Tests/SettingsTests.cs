/*
 * Tests how section and key settings persist to XML. A UniversalSettings is saved with XmlSave and
 * loaded back with XmlLoad, and the default config written by XmlReader must load. A float
 * attribute must parse the same under a culture other than the default. AppContext.Instance is
 * touched before any file work.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Unversal.SectionSettings;
using Unversal.SectionSettings.XmlWork;
using Xunit;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackSectionBySectionKeyByKey()
        {
            // A unique temp file keeps parallel runs apart, and it is deleted once loaded.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            UniversalSettings settings = new UniversalSettings();
            settings.Setbykey("FileDevSettings", "FileName", @"C:\Документы\прибор.dat");
            settings.Setbykey("LogSettings", "LogType", "info");
            settings.Setbykey("LogSettings", "LogSize", "1024000");
            _ = AppContext.Instance; // задает APPBASE, от которого XmlBase строит путь
            Assert.True(new XmlSave(file) { Result = settings }.Save());

            XmlLoad load = new XmlLoad(file);
            Assert.True(load.LoadAll());
            File.Delete(file);

            // Three keys in two sections must come back as exactly two sections, with the
            // non-ASCII path intact.
            Assert.Equal(2, load.Result.Base.Count);
            Assert.Equal(@"C:\Документы\прибор.dat", load.Result.Getbykey("FileDevSettings", "FileName"));
            Assert.Equal("info", load.Result.Getbykey("LogSettings", "LogType"));
            // The size is stored as text and must parse back to the integer 1024000.
            Assert.Equal(1024000, load.Result.GetIntFromSettings("LogSettings", "LogSize"));
        }

        [Fact]
        public void XmlReaderWritesTheDefaultConfigAndItLoads()
        {
            _ = AppContext.Instance;
            // The expected path is config.xml inside the APPBASE folder that AppContext sets.
            string file = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE"))) + @"\config.xml";

            new XmlReader().save();

            XmlLoad load = new XmlLoad(file);
            Assert.True(load.LoadAll());
            Assert.Equal("info", load.Result.Getbykey("LogSettings", "LogType"));
            Assert.Equal("1024000", load.Result.Getbykey("LogSettings", "LogSize"));
        }

        /// <summary>
        /// Exposes the protected GetFloatAtrib of XmlBase so the test can call it on a parsed
        /// element.
        /// </summary>
        private class AttribReader : XmlBase
        {
            public float Float(string xml) { return GetFloatAtrib("v", XElement.Parse(xml)); }
        }

        [Fact]
        public void FloatAttributeReadsTheSameUnderACultureWithCommaGroups()
        {
            _ = AppContext.Instance;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // en-US uses a comma to group thousands and a dot for decimals. The old culture is
            // restored in finally even if the assert fails.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal(1.5f, new AttribReader().Float("<x v=\"1.5\"/>"));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
