// Stand-in for Xamarin.Essentials' Preferences: string preferences kept in a JSON file in the
// user's profile (~/.garlador/preferences.json), read and written on each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".garlador", "preferences.json");

        public static bool ContainsKey(string key)
        {
            lock (_lock)
                return Load().ContainsKey(key);
        }

        /// <summary>
        /// Only string values are kept here; Xamarin.Essentials Preferences also has Get and Set
        /// overloads for bool, int, long, double, float and DateTime.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        // As on the phone, setting null removes the key.
        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        public static void Remove(string key)
        {
            lock (_lock)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            File.Move(temp, path, true);
        }
    }
}
