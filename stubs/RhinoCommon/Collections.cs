// Stand-in for Rhino (RhinoCommon): ArchivableDictionary, the typed key/value store that plug-ins keep
// in documents and on layers.
using System;
using System.Collections.Generic;

namespace Rhino.Collections
{
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public ArchivableDictionary() { }
        public ArchivableDictionary(int version, string name) { Version = version; Name = name; }

        public int Version { get; set; }
        public string Name { get; set; }
        public int Count => _items.Count;
        public IEnumerable<string> Keys => _items.Keys;
        public object this[string key] { get => _items[key]; set => _items[key] = value; }

        public bool ContainsKey(string key) => _items.ContainsKey(key);
        public bool Remove(string key) => _items.Remove(key);
        public void Clear() => _items.Clear();

        /// <summary>
        /// Only strings, integers, booleans, doubles and Guids can be stored in this stub, and
        /// nothing is ever written to or read from a file; Rhino's class also takes points,
        /// colours, nested dictionaries and more, and archives them with the document.
        /// </summary>
        public bool Set(string key, string value) { _items[key] = value; return true; }
        public bool Set(string key, int value) { _items[key] = value; return true; }
        public bool Set(string key, bool value) { _items[key] = value; return true; }
        public bool Set(string key, double value) { _items[key] = value; return true; }
        public bool Set(string key, Guid value) { _items[key] = value; return true; }

        T Get<T>(string key) => (T)Convert.ChangeType(_items[key], typeof(T));
        bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            if (!_items.TryGetValue(key, out var item) || !(item is T)) return false;
            value = (T)item;
            return true;
        }

        public string GetString(string key) => (string)_items[key];
        public string GetString(string key, string defaultValue) => TryGetString(key, out var v) ? v : defaultValue;
        public int GetInteger(string key) => Get<int>(key);
        public int GetInteger(string key, int defaultValue) => TryGetInteger(key, out var v) ? v : defaultValue;
        public bool GetBool(string key) => Get<bool>(key);
        public bool GetBool(string key, bool defaultValue) => TryGetBool(key, out var v) ? v : defaultValue;
        public double GetDouble(string key) => Get<double>(key);
        public Guid GetGuid(string key) => (Guid)_items[key];
        public bool TryGetString(string key, out string value) => TryGet(key, out value);
        public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
        public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
        public bool TryGetDouble(string key, out double value) => TryGet(key, out value);

        // Enums are kept as their names, so a stored name that the enum no longer has throws on read.
        public bool SetEnumValue<T>(string key, T enumValue) where T : struct, IConvertible => Set(key, enumValue.ToString());
        public T GetEnumValue<T>(string key) where T : struct, IConvertible => (T)Enum.Parse(typeof(T), GetString(key));
        public bool TryGetEnumValue<T>(string key, out T enumValue) where T : struct, IConvertible
        {
            enumValue = default(T);
            return TryGetString(key, out var name) && Enum.TryParse(name, out enumValue);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
