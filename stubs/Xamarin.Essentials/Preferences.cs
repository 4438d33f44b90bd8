// Stand-in for Xamarin.Essentials.Preferences: the phone's key-value store, kept here as a JSON
// file named by the environment variable PREFERENCES_FILE (default preferences.json in the
// working folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// String values only, as the game stores them. The file is read again whenever
    /// PREFERENCES_FILE names another file, and written after every change.
    /// </summary>
    public static class Preferences
    {
        static readonly object _lock = new object();
        static Dictionary<string, string> _values;
        static string _path;

        static Dictionary<string, string> Values()
        {
            string path = Environment.GetEnvironmentVariable("PREFERENCES_FILE");
            if (string.IsNullOrEmpty(path))
                path = "preferences.json";
            path = Path.GetFullPath(path);

            if (_values == null || _path != path)
            {
                _path = path;
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
            return _values;
        }

        static void Save()
        {
            // Written beside the file first, so a stop in the middle leaves the old file whole.
            string temporary = _path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(_values));
            File.Move(temporary, _path, true);
        }

        public static bool ContainsKey(string key)
        {
            lock (_lock)
                return Values().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
                return Values().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                // As on the phone, setting null removes the key.
                if (value == null)
                    Values().Remove(key);
                else
                    Values()[key] = value;
                Save();
            }
        }

        public static void Remove(string key)
        {
            lock (_lock)
            {
                if (Values().Remove(key))
                    Save();
            }
        }

        public static void Clear()
        {
            lock (_lock)
            {
                Values().Clear();
                Save();
            }
        }
    }
}
