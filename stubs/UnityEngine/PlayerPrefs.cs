// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The file is UNITY_PLAYERPREFS when that environment variable is set, else playerprefs.json
    /// in the current directory. It is read on first use (again if the path changes) and written
    /// at every change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly object Gate = new object();
        private static JObject values;
        private static string loadedPath;

        private static string FilePath
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                return string.IsNullOrEmpty(configured)
                    ? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json")
                    : configured;
            }
        }

        public static bool HasKey(string key)
        {
            lock (Gate)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key) => Change(v => v.Remove(key));

        /// <summary>
        /// Only int and string values exist here; Unity's PlayerPrefs also has GetFloat, SetFloat
        /// and DeleteAll.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            Get(key) is JValue { Type: JTokenType.Integer } value ? (int)value : defaultValue;

        public static void SetInt(string key, int value) => Change(v => v[key] = value);

        public static string GetString(string key, string defaultValue = "") =>
            Get(key) is JValue { Type: JTokenType.String } value ? (string)value : defaultValue;

        public static void SetString(string key, string value) => Change(v => v[key] = value);

        /// <summary>
        /// Unity writes to disk only at Save or on quit; here Save just rewrites the file with what
        /// is already stored.
        /// </summary>
        public static void Save() => Change(v => { });

        private static JObject Values
        {
            get
            {
                var path = FilePath;
                if (values == null || path != loadedPath)
                {
                    values = File.Exists(path) ? Read(path) : new JObject();
                    loadedPath = path;
                }

                return values;
            }
        }

        private static JObject Read(string path)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonException exception)
            {
                Debug.LogWarning($"PlayerPrefs file {path} is unreadable and is started anew: {exception.Message}");
                return new JObject();
            }
        }

        private static JToken Get(string key)
        {
            lock (Gate)
            {
                return Values[key];
            }
        }

        private static void Change(Action<JObject> change)
        {
            lock (Gate)
            {
                change(Values);
                File.WriteAllText(loadedPath, Values.ToString(Formatting.Indented));
            }
        }
    }
}
