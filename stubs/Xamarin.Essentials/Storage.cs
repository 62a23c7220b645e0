// Stand-in for Xamarin.Essentials Preferences and SecureStorage: key/value files in the device's data folder,
// read once per start and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using DeviceBridge;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    class KeyFile
    {
        readonly string path;
        readonly Dictionary<string, string> values;

        public KeyFile(string name)
        {
            path = Path.Combine(Phone.DataFolder, name);
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string Get(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public void Set(string key, string value) { lock (values) { values[key] = value; Save(); } }
        public bool Remove(string key) { lock (values) { var r = values.Remove(key); Save(); return r; } }
        public void Clear() { lock (values) { values.Clear(); Save(); } }
        void Save() => File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
    }

    public static class Preferences
    {
        static readonly Lazy<KeyFile> file = new Lazy<KeyFile>(() => new KeyFile("preferences.json"));
        static KeyFile F => file.Value;
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var s = F.Get(key);
            if (s == null) return defaultValue;
            try { return parse(s); } catch { return defaultValue; }
        }

        public static bool ContainsKey(string key) => F.Contains(key);
        public static void Remove(string key) => F.Remove(key);
        public static void Clear() => F.Clear();

        public static string Get(string key, string defaultValue) => F.Contains(key) ? F.Get(key) : defaultValue;
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, inv));
        public static long Get(string key, long defaultValue) => Read(key, defaultValue, s => long.Parse(s, inv));
        public static double Get(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, inv));
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, inv)));

        public static void Set(string key, string value) { if (value == null) F.Remove(key); else F.Set(key, value); }
        public static void Set(string key, bool value) => F.Set(key, value.ToString());
        public static void Set(string key, int value) => F.Set(key, value.ToString(inv));
        public static void Set(string key, long value) => F.Set(key, value.ToString(inv));
        public static void Set(string key, double value) => F.Set(key, value.ToString("R", inv));
        public static void Set(string key, DateTime value) => F.Set(key, value.ToBinary().ToString(inv));
    }

    public static class SecureStorage
    {
        static readonly Lazy<KeyFile> file = new Lazy<KeyFile>(() => new KeyFile("securestorage.json"));

        public static Task<string> GetAsync(string key) => Task.FromResult(file.Value.Get(key));
        public static Task SetAsync(string key, string value) { file.Value.Set(key, value); return Task.CompletedTask; }
        public static bool Remove(string key) => file.Value.Remove(key);
        public static void RemoveAll() => file.Value.Clear();
    }
}
