// Part of the Unity engine stand-in: UnityEngine.PlayerPrefs, kept in playerprefs.json under
// Application.persistentDataPath, so players with different data folders never share them. The file is
// read on first use (and again when persistentDataPath changes) and written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        /// <summary>
        /// Unity allows PlayerPrefs only on the main thread and throws elsewhere; this stub locks
        /// on sync, so any thread may call it.
        /// </summary>
        static readonly object sync = new object();
        static string loadedFrom;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key) { lock (sync) return Load().ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (sync)
                if (Load().Remove(key)) Write();
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Load().Clear();
                Write();
            }
        }

        // Every change is already on disk.
        public static void Save() { }

        // A key stored with another type reads as the default, as in Unity.
        static T Get<T>(string key, T defaultValue)
        {
            lock (sync)
                return Load().TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }

        static void Set(string key, object value)
        {
            lock (sync)
            {
                Load()[key] = value;
                Write();
            }
        }

        static string FilePath(string folder) { return Path.Combine(folder, FileName); }

        // The file holds {"key": {"int": 1}, "other": {"string": "text"}, ...}.
        static Dictionary<string, object> Load()
        {
            string folder = Application.persistentDataPath;
            if (folder == loadedFrom) return values;
            loadedFrom = folder;
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath(folder))) return values;
            using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath(folder))))
                foreach (var entry in doc.RootElement.EnumerateObject())
                    foreach (var typed in entry.Value.EnumerateObject())
                    {
                        if (typed.Name == "int") values[entry.Name] = typed.Value.GetInt32();
                        else if (typed.Name == "float") values[entry.Name] = typed.Value.GetSingle();
                        else if (typed.Name == "string") values[entry.Name] = typed.Value.GetString();
                    }
            return values;
        }

        static void Write()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    foreach (var pair in values)
                    {
                        writer.WriteStartObject(pair.Key);
                        if (pair.Value is int i) writer.WriteNumber("int", i);
                        else if (pair.Value is float f) writer.WriteNumber("float", f);
                        else writer.WriteString("string", (string)pair.Value);
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                Directory.CreateDirectory(loadedFrom);
                string temp = FilePath(loadedFrom) + ".tmp";
                File.WriteAllBytes(temp, stream.ToArray());
                File.Move(temp, FilePath(loadedFrom), true);
            }
        }
    }
}
