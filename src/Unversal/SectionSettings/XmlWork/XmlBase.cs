/*
 * Provides the file location and XML helpers used by the settings loader. The base directory comes
 * from the application domain. CreateClear writes an empty document whose Doc root holds one
 * SDOService element. The attribute readers return a default (false, 0, an empty string or the
 * current time) when the attribute is missing or unparsable, and FindSection looks up Section
 * elements by their Name attribute.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using Termostat.Common.Interfaces;
using System.Linq;

namespace Unversal.SectionSettings.XmlWork
{
    public class XmlBase
    {
        protected const string _filenameconst = "config.xml";
        protected const string _docname = "SDOService";
        protected string _path;
        protected string _FileName;

        public string path { get => _path; set => _path = value; }
        public string FileName { get => _FileName; set => _FileName = value; }

        public bool CreateClear()
        {
            try
            {
                // The name is built by plain concatenation, so no separator is inserted between
                // _path and config.xml.
                _FileName = _path + _filenameconst;
                XDocument doc = new XDocument(new XElement("Doc", new XElement(_docname)));
                doc.Save(_FileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Also replaces FileName, so later loads read the file written here.
        /// </summary>
        public bool CreateClear(string __FileName)
        {
            try
            {
                _FileName = __FileName;
                XDocument doc = new XDocument(new XElement("Doc", new XElement(_docname)));
                doc.Save(_FileName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region GetAtribWork

        protected bool GetBoolAtrib(string atribname, XElement xnode)
        {
            bool res = false;
            try
            {
                // A missing attribute makes .Value throw NullReferenceException, which is caught
                // below. An unparsable value leaves res false because TryParse sets its out value
                // to default on failure.
                bool.TryParse(xnode.Attribute(atribname).Value, out res);
                return res;
            }
            catch
            {
                return false;
            }
        }
        protected int GetIntAtrib(string atribname, XElement xnode)
        {
            int res = 0;
            try
            {
                int.TryParse(xnode.Attribute(atribname).Value, out res);
                return res;
            }
            catch
            {
                return 0;
            }
        }
        protected ulong GetULongAtrib(string atribname, XElement xnode)
        {
            ulong res = 0;
            try
            {
                ulong.TryParse(xnode.Attribute(atribname).Value, out res);
                return res;
            }
            catch
            {
                return 0;
            }
        }
        protected float GetFloatAtrib(string atribname, XElement xnode)
        {
            float res = 0;
            try
            {
                // Dots become commas, so "1.5" parses as 1.5 under ru-RU, as in UniversalSettings.
                float.TryParse(xnode.Attribute(atribname).Value.Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("ru-RU", false), out res);
                return res;
            }
            catch
            {
                return 0;
            }
        }
        protected string GetStringAtrib(string atribname, XElement xnode)
        {
            try
            {
                return xnode.Attribute(atribname).Value;
            }
            catch
            {
                return string.Empty;
            }
        }
        protected DateTime GetDateTimeAtrib(string atribname, XElement xnode)
        {
            try
            {
                DateTime res = DateTime.Now;
                // Falls back to the current time, so a missing or bad date cannot be told apart
                // from now.
                if (!DateTime.TryParse(xnode.Attribute(atribname).Value, out res)) res = DateTime.Now;
                return res;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        #endregion GetAtribWork

        public XElement FindSection(string Name, XDocument doc)
        {
            try
            {
                // Matches Section elements at any depth whose Name attribute equals Name, with
                // both sides trimmed, and returns the first match or null. A null Name throws
                // inside the lambda, which also gives null.
                return doc.Root.Descendants("Section").Where(t => t.Attributes("Name").Count(el => el.Value.Trim() == Name.Trim()) > 0).FirstOrDefault();                             
            }
            catch
            {
                return null;
            }
        }

        public XmlBase()
        {
            // GetFullPath normalizes the application base directory stored under APPBASE.
            _path = System.IO.Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")));
        }
        public XmlBase(string fname)
        {
            _path = System.IO.Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")));
            // fname is stored as given and is not combined with _path.
            FileName = fname;
        }

    }
}
