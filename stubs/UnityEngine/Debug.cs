// Stand-in for UnityEngine.Debug and PlayerPrefs (kept in a plain key=value file in persistentDataPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }

        static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(level + ": " + text);
            Host.RaiseLog(level, text);
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath
        {
            get { return Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        // Called by Host.Start: one key=value a line, split at the first '='.
        internal static void Load()
        {
            values.Clear();
            string path = FilePath;
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }

        static void Save()
        {
            string path = FilePath;
            if (path == null) return;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in values) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(false));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string s;
            int v;
            // A value stored with SetString that parses as an integer is returned here, unlike
            // Unity, which keeps ints and strings apart and gives the default.
            return values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string s;
            return values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
            // The file is rewritten on each set in this stub, unlike Unity, which writes
            // PlayerPrefs to disk only on Save or quit.
            Save();
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }
    }
}
