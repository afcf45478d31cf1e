/*
 * Thread-safe store of shared program values keyed by string.
 */
using System.Collections.Concurrent;

namespace Termostat.units
{
    /// <summary>
    /// Общие свойства программы по ключу ("iConnection", "wDriver").
    /// </summary>
    public class GlobalProperty
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public object GetValuebykey(string key)
        {
            // A key that was never set gives null.
            return _values.TryGetValue(key, out object value) ? value : null;
        }

        public void SetValuebykey(string key, object value)
        {
            // Setting an existing key overwrites its value.
            _values[key] = value;
        }
    }
}
