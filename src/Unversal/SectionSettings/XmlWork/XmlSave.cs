/*
 * Writes the sections in Result to the XML file named at construction, each section an element
 * with a Name attribute holding one element per key, and returns false instead of throwing on any
 * failure.
 */
using System.Linq;
using System.Xml.Linq;

namespace Unversal.SectionSettings.XmlWork
{
    public class XmlSave : XmlBase
    {
        protected UniversalSettings _result;

        public XmlSave(string fname) : base(fname)
        {
            _result = new UniversalSettings();
        }

        public UniversalSettings Result { get => _result; set => _result = value; }

        /// <summary>
        /// Записывает все секции: Doc/SDOService/Section[@Name]/ключ = значение.
        /// </summary>
        public virtual bool Save()
        {
            try
            {
                // Sorting sections and keys fixes the file order whatever order the dictionaries
                // hold; a key that is not a valid XML name throws, so Save returns false.
                XElement root = new XElement(_docname,
                    _result.Base.OrderBy(s => s.Key).Select(s => new XElement("Section", new XAttribute("Name", s.Key),
                        s.Value.OrderBy(k => k.Key).Select(k => new XElement(k.Key, k.Value)))));
                new XDocument(new XElement("Doc", root)).Save(_FileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
