/*
 * Reads an XML settings file into a UniversalSettings. LoadAll loads the document named by
 * FileName, and each Section element under the root becomes a section named by its Name attribute.
 * Each child element of a Section gives a key from its local name and a value from its text.
 * ErrorReportMSG is empty, so failures show only as false return values.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using Termostat.Common.Interfaces;

namespace Unversal.SectionSettings.XmlWork
{
    public class XmlLoad : XmlBase
    {
        protected UniversalSettings _result;
        public XmlLoad() : base()
        {
            _result = new UniversalSettings();
        }

        public UniversalSettings Result { get => _result; set => _result = value; }

        private void ErrorReportMSG(string MsgBody, string MsgHeader, MsgType MsgTYPE)
        {
        }

        public XmlLoad(string fname) : base(fname)
        {
            _result = new UniversalSettings();
        }
        public virtual bool LoadAll()
        {
            try
            {

                XDocument doc = XDocument.Load(_FileName);
                XElement Root = doc.Root;
                System.Collections.Generic.List<XElement> sections = Root.Descendants("Section").ToList();
                foreach (XElement section in sections)
                {
                    // A failing section does not stop the others, and LoadAll still returns true.
                    if (!LoadSection(section))
                    { ErrorReportMSG("Ошибка загрузки настроек.", "Работа с настройками", MsgType.Warning); }
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorReportMSG("Ошибка загрузки настроек.\n" + e.Message, "Работа с настройками", MsgType.Warning);

                return false;
            }
        }


        public bool LoadSection(string key, XDocument doc)
        {
            // For an unknown name FindSection returns null, so node.Elements() throws and the
            // catch returns false.
            return LoadSection(FindSection(key, doc));
        }
        public bool LoadSection(XElement node)
        {
            try
            {
                foreach (var n in node.Elements())
                {
                    // A Section without a Name attribute gets an empty name, which Setbykey
                    // rejects, so its entries are dropped.
                    string section = GetStringAtrib("Name", node);
                    _result.Setbykey(section, n.Name.LocalName, n.Value);


                }
                return true;
            }
            catch
            {
                return false;
            }
        }




    }
}
