// Stand-in for Xamarin.Essentials (Preferences): strings in $VIRTUALTRACKER_DATA/shared_prefs/prefs.json (default ./.data), read on every call.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only string values are kept, unlike Xamarin.Essentials, whose Preferences also has overloads
    /// for bool, int, long, double, float and DateTime values and for a sharedName container.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string FilePath
        {
            get
            {
                var data = Environment.GetEnvironmentVariable("VIRTUALTRACKER_DATA");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(Directory.GetCurrentDirectory(), ".data");
                return Path.Combine(Path.GetFullPath(data), "shared_prefs", "prefs.json");
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (gate)
                return Load().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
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
            lock (gate)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        public static void Clear()
        {
            lock (gate)
                Save(new Dictionary<string, string>());
        }

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }
    }
}
