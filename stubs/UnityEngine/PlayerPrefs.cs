// Stand-in for Unity (UnityEngine.PlayerPrefs): the values live in the text file PlayerPrefs.txt
// in StandIn.DataFolder, read at first use and written after each frame that changed them and on
// Save. One line a key: type (i, f, s), key and value, tab-separated, escaped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static readonly object theLock = new object();
        static Dictionary<string, object> theValues;
        static bool theDirty;

        static string FilePath { get { return Path.Combine(StandIn.DataFolder, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (theValues == null)
                {
                    theValues = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string aLine in File.ReadAllLines(FilePath, Encoding.UTF8))
                        {
                            string[] aParts = aLine.Split('\t');
                            if (aParts.Length != 3)
                            {
                                continue;
                            }
                            string aValue = Unescape(aParts[2]);
                            theValues[Unescape(aParts[1])] =
                                aParts[0] == "i" ? int.Parse(aValue, CultureInfo.InvariantCulture)
                                : aParts[0] == "f" ? (object)float.Parse(aValue, CultureInfo.InvariantCulture)
                                : aValue;
                        }
                    }
                }
                return theValues;
            }
        }

        static string Escape(string theText)
        {
            return theText.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string theText)
        {
            var aBuilder = new StringBuilder();
            for (int i = 0; i < theText.Length; i++)
            {
                char c = theText[i];
                if (c == '\\' && i + 1 < theText.Length)
                {
                    char aNext = theText[++i];
                    aBuilder.Append(aNext == 't' ? '\t' : aNext == 'n' ? '\n' : aNext == 'r' ? '\r' : aNext);
                }
                else
                {
                    aBuilder.Append(c);
                }
            }
            return aBuilder.ToString();
        }

        static T Get<T>(string theKey, T theDefault)
        {
            lock (theLock)
            {
                object aValue;
                return Values.TryGetValue(theKey, out aValue) && aValue is T aTyped ? aTyped : theDefault;
            }
        }

        static void Set(string theKey, object theValue)
        {
            lock (theLock)
            {
                Values[theKey] = theValue;
                theDirty = true;
            }
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key)
        {
            lock (theLock) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (theLock) theDirty |= Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (theLock)
            {
                Values.Clear();
                theDirty = true;
            }
        }

        public static void Save()
        {
            lock (theLock)
            {
                var aText = new StringBuilder();
                foreach (KeyValuePair<string, object> anEntry in Values)
                {
                    string aType = anEntry.Value is int ? "i" : anEntry.Value is float ? "f" : "s";
                    string aValue = anEntry.Value is float aFloat ? aFloat.ToString("R", CultureInfo.InvariantCulture)
                                    : Convert.ToString(anEntry.Value, CultureInfo.InvariantCulture);
                    aText.Append(aType).Append('\t').Append(Escape(anEntry.Key)).Append('\t').Append(Escape(aValue)).Append('\n');
                }
                Directory.CreateDirectory(StandIn.DataFolder);
                File.WriteAllText(FilePath, aText.ToString(), Encoding.UTF8);
                theDirty = false;
            }
        }

        internal static void SaveIfChanged()
        {
            if (theDirty) Save();
        }

        // Written if changed, then read again at next use.
        internal static void Reset()
        {
            lock (theLock)
            {
                SaveIfChanged();
                theValues = null;
            }
        }
    }
}
