// Stand-in for Unity's UnityEngine.PlayerPrefs: a file playerprefs.txt (key TAB type TAB value lines) under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Value and its type letter: i int, f float, s string.
        static Dictionary<string, KeyValuePair<char, string>> s_Data;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, KeyValuePair<char, string>> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                s_Data = new Dictionary<string, KeyValuePair<char, string>>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 3 && parts[1].Length == 1)
                            s_Data[Unescape(parts[0])] = new KeyValuePair<char, string>(parts[1][0], Unescape(parts[2]));
                    }
                return s_Data;
            }
        }

        /// <summary>
        /// Not part of Unity's PlayerPrefs: dropping the cache makes the next access reread the
        /// file, so values set since the last Save are lost.
        /// </summary>
        internal static void ResetCache() { s_Data = null; }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static bool TryGet(string key, char type, out string value)
        {
            value = null;
            if (!Data.TryGetValue(key, out KeyValuePair<char, string> v) || v.Key != type) return false;
            value = v.Value;
            return true;
        }

        public static int GetInt(string key, int defaultValue) => TryGet(key, 'i', out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue) => TryGet(key, 'f', out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue) => TryGet(key, 's', out string v) ? v : defaultValue;

        public static void SetInt(string key, int value) { Data[key] = new KeyValuePair<char, string>('i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Data[key] = new KeyValuePair<char, string>('f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Data[key] = new KeyValuePair<char, string>('s', value ?? ""); }

        /// <summary>Writes every key to the file.</summary>
        public static void Save()
        {
            // Preferences reach the file only when Save is called in this stub, whereas Unity also
            // writes them to disk by itself when the application quits.
            Directory.CreateDirectory(Application.persistentDataPath);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in Data)
                sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.Key).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
