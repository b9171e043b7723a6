// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file (prefs.json) under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
        }

        private static readonly object gate = new object();
        private static Store store;
        private static string storePath;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "prefs.json"); }
        }

        /// <summary>The store of the current data path, read from its file when the path changes.</summary>
        private static Store Current
        {
            get
            {
                var path = FilePath;
                if (store == null || path != storePath)
                {
                    storePath = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        private static void Set<T>(string key, T value, Dictionary<string, T> target)
        {
            lock (gate)
            {
                var s = Current;
                s.Strings.Remove(key);
                s.Ints.Remove(key);
                s.Floats.Remove(key);
                target[key] = value;
                Save();
            }
        }

        private static T Get<T>(string key, T defaultValue, System.Func<Store, Dictionary<string, T>> source)
        {
            lock (gate)
                return source(Current).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue, s => s.Strings); }
        public static void SetString(string key, string value) { lock (gate) Set(key, value ?? string.Empty, Current.Strings); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue, s => s.Ints); }
        public static void SetInt(string key, int value) { lock (gate) Set(key, value, Current.Ints); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue, s => s.Floats); }
        public static void SetFloat(string key, float value) { lock (gate) Set(key, value, Current.Floats); }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                var s = Current;
                return s.Strings.ContainsKey(key) || s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                var s = Current;
                s.Strings.Remove(key);
                s.Ints.Remove(key);
                s.Floats.Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                store = new Store();
                storePath = FilePath;
                if (File.Exists(storePath))
                    File.Delete(storePath);
            }
        }

        /// <summary>Every change is written at once; Save writes again.</summary>
        public static void Save()
        {
            lock (gate)
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
        }
    }
}
