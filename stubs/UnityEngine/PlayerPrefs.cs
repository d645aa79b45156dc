// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): the player's saved settings, kept in a JSON file ($UNITY_PLAYERPREFS, else PlayerPrefs.json in the current directory) that Save writes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Prefs;

        /// <summary>
        /// Unity keeps these preferences in a store that depends on the platform; this stub reads
        /// and writes one JSON file at this path instead.
        /// </summary>
        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json") : path;
            }
        }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_Prefs == null)
                {
                    string path = FilePath;
                    s_Prefs = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Prefs;
            }
        }

        public static void SetInt(string key, int value) { Prefs[key] = (long)value; }
        public static void SetString(string key, string value) { Prefs[key] = value; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void DeleteKey(string key) { Prefs.Remove(key); }

        public static void Save()
        {
            string path = FilePath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }

        // Forgets what is unsaved; the file is read again at the next access.
        internal static void Reload() { s_Prefs = null; }
    }
}
