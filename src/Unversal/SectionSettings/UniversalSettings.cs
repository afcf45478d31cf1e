/*
 * Keeps string settings in a two-level concurrent dictionary, mapping section name to key to
 * value, and converts them to bool, int, long, float or double on read. Every typed getter looks
 * values up through Getbykey. Setbykey creates a missing section and hands existing ones to
 * setbykeyinsection. The plain getters return a fallback (false, MinValue or NaN) for missing or
 * unparsable text, while the Ex getters let the parse exceptions through.
 */
using Termostat.Common.Interfaces;
using System.Collections.Concurrent;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unversal.SectionSettings
{
    public class UniversalSettings : IUniversalSettings
    {
        //пример Base[”section1"]["key1"]="value1";
        protected ConcurrentDictionary<string, ConcurrentDictionary<string, string>> _Base;
        /// <summary>
        /// Russian culture uses a comma as decimal separator, which is why the float and double
        /// getters turn dots into commas before parsing.
        /// </summary>
        protected CultureInfo _provider = new CultureInfo("ru-RU", false);

        /// <summary>
        /// new Universal settings
        /// </summary>
        public UniversalSettings()
        {
            Base = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
        }

        /// <summary>
        /// Universal settings over an existing dictionary
        /// </summary>
        /// <param name="__Base"></param>
        public UniversalSettings(ConcurrentDictionary<string, ConcurrentDictionary<string, string>> __Base)
        {
            Base = __Base;
        }

        /// <summary>
        /// The setter swaps in the given dictionary by reference, so the caller and this object
        /// share one store.
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Base { get => _Base; set => _Base = value; }

        /// <summary>
        /// True when every section is empty or holds only null or empty values, and also when there
        /// are no sections at all. Any exception during the scan, such as a null _Base, gives
        /// false.
        /// </summary>
        public bool IsNull()
        {
            bool res = true;
            try
            {
                System.Collections.Generic.ICollection<string> keyc = _Base.Keys;
                if (keyc != null && keyc.Count() > 0)
                {
                    foreach (string key in keyc)
                    {
                        // &= keeps checking the remaining sections even after one is found to be
                        // non-empty.
                        res &= IsNullSection(key);
                    }
                }
            }
            catch
            {
                return false;
            }
            return res;
        }
        /// <summary>
        /// A section that does not exist counts as empty. For example, a section {a:"", b:"5"}
        /// gives false because of b.
        /// </summary>
        public bool IsNullSection(string key)
        {
            bool res = true;
            if (_Base.ContainsKey(key))
            {
                try
                {
                    System.Collections.Generic.ICollection<string> keyc = _Base[key].Keys;
                    foreach (string _key1 in keyc)
                    {
                        if (Getbykey(key, _key1) != null && Getbykey(key, _key1) != "")
                            res &= false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return res;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for both a missing section and a missing key, so
        /// one catch covers both levels. Empty section or key names also give null.
        /// </summary>
        public string Getbykey(string _section, string _key)
        {
            //проверка ключей
            if (string.IsNullOrEmpty(_section)) return null;
            if (string.IsNullOrEmpty(_key)) return null;


            string res;
            //если пытаемся извлечь ключ,которого нет,выбрасывается исключение!
            //если есть понадобиться, то нужно будет перехватывать исключение, да.
            try
            {
                res = _Base[_section][_key];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
            return res;
        }

        #region GettersSetters
        /// <summary>
        /// Reads a boolean value from the settings.
        /// </summary>
        /// <param name="_section">Section Key</param>
        /// <param name="_Name">Value key</param>
        /// <returns>значение по ключу</returns>
        public bool GetBoolFromSettings(string _section, string _Name)
        {
            // A stored "false" and a missing or unparsable value both give false, so callers
            // cannot tell them apart.
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                bool val = false;
                if (bool.TryParse(res, out val))
                {
                    return val;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// bool.Parse throws ArgumentNullException for a missing key and FormatException for text
        /// other than true/false.
        /// </summary>
        public bool GetBoolExFromSettings(string _section, string _Name)
        {
            return bool.Parse(Getbykey(_section, _Name));
        }
        /// <summary>
        /// int.MinValue marks a missing or unparsable value. For example, "12a" gives -2147483648.
        /// </summary>
        public int GetIntFromSettings(string _section, string _Name)
        {
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                int va = 0;
                if (Int32.TryParse(res, System.Globalization.NumberStyles.Integer, _provider, out va))
                {
                    return va;
                }
                return int.MinValue;
            }

            return int.MinValue;
        }

        public int GetIntExFromSettings(string _section, string _Name)
        {
            return Int32.Parse(Getbykey(_section, _Name), NumberStyles.Integer, _provider);
        }

        public long GetLongFromSettings(string _section, string _Name)
        {
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                long va = 0;
                if (Int64.TryParse(res, NumberStyles.Integer, _provider, out va))
                {
                    return va;
                }
                return long.MinValue;
            }

            return long.MinValue;
        }
        /// <summary>
        /// Parses with the current thread culture rather than _provider. It throws
        /// ArgumentNullException itself when the value is missing or empty.
        /// </summary>
        public long GetLongExFromSettings(string _section, string _Name)
        {
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                return Int64.Parse(res, NumberStyles.Integer);
            }
            else
                throw new ArgumentNullException();
        }


        /// <summary>
        /// For example, "3.5" becomes "3,5", which parses to 3.5 under ru-RU. NaN marks a missing
        /// or unparsable value.
        /// </summary>
        public float GetFloatFromSettings(string _section, string _Name)
        {
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                float entity = 0;
                res = res.Replace(".", ",");
                if (float.TryParse(res, NumberStyles.Float, _provider, out entity))
                {
                    return entity;
                }
                return float.NaN;
            }
            return float.NaN;
        }
        /// <summary>
        /// A missing key makes Getbykey return null, so the Replace call throws
        /// NullReferenceException.
        /// </summary>
        public float GetFloatExFromSettings(string _section, string _Name)
        {
            return Single.Parse(Getbykey(_section, _Name).Replace(".", ","), NumberStyles.Float, _provider);
        }
        public double GetDoubleFromSettings(string _section, string _Name)
        {
            string res = Getbykey(_section, _Name);
            if (!String.IsNullOrEmpty(res))
            {
                double entity = 0;
                res = res.Replace(".", ",");
                if (double.TryParse(res, NumberStyles.Float, _provider, out entity))
                {
                    return entity;
                }
                return double.NaN;
            }
            return double.NaN;
        }
        public double GetDoubleExFromSettings(string _section, string _Name)
        {
            return Double.Parse(Getbykey(_section, _Name).Replace(".", ","), NumberStyles.Float, _provider);
        }
        /// <summary>
        /// The section must already exist. Otherwise the indexer throws KeyNotFoundException, which
        /// the catch turns into false.
        /// </summary>
        public bool setbykeyinsection(string _section, string _key, string value)
        {
            try
            {
                //проверка ключей

                if (string.IsNullOrEmpty(_section))
                    return false;
                if (string.IsNullOrEmpty(_key))
                    return false;
                if (_Base[_section].ContainsKey(_key))
                {
                    _Base[_section][_key] = value;
                }
                else
                    _Base[_section].TryAdd(_key, value);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the live inner dictionary, so changes made through it change these settings. An
        /// empty or unknown name gives null.
        /// </summary>
        public ConcurrentDictionary<string, string> getSection(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    return null;
                return Base[key];
            }
            catch
            {
                return null;
            }


        }

        /// <summary>
        /// If another thread adds the same section between ContainsKey and TryAdd, TryAdd fails and
        /// the value is written into that existing section instead.
        /// </summary>
        public bool Setbykey(string _section, string _key, string value)
        {
            try
            {
                //проверка ключей
                if (string.IsNullOrEmpty(_section))
                    return false;
                if (string.IsNullOrEmpty(_key))
                    return false;
                if (_Base.ContainsKey(_section))
                {
                    return setbykeyinsection(_section, _key, value);
                }
                else
                {
                    ConcurrentDictionary<string, string> sect = new ConcurrentDictionary<string, string>();
                    sect.TryAdd(_key, value);
                    return _Base.TryAdd(_section, sect) || setbykeyinsection(_section, _key, value);
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion
        /// <summary>
        /// Gives false for an empty name, a missing section or a missing key.
        /// </summary>
        public bool DelElement(string _section, string _key)
        {
            //проверка ключей
            string removed;
            if (string.IsNullOrEmpty(_section))
                return false;
            if (string.IsNullOrEmpty(_key))
                return false;
            try
            {
                return _Base[_section].TryRemove(_key, out removed);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Empties the section but keeps it. IsNullSection then reports it as empty, and Setbykey
        /// writes into it through setbykeyinsection.
        /// </summary>
        public bool ClearSection(string key)
        {
            try
            {
                //проверка ключей
                if (string.IsNullOrEmpty(key))
                    return false;
                _Base[key].Clear();
            }
            catch
            {
                return false;
            }
            return true;
        }
        public bool ClearAll()
        {
            try
            {
                _Base.Clear();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
