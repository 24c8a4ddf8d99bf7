// Stand-in for Unity Localization (UnityEngine.Localization.Settings): the locales, the selected locale and
// the string database. Locales are read from StreamingAssets/Localization/Locales.txt (code<TAB>name, in
// the project's order), string tables from StreamingAssets/Localization/<table name>.txt (key, then one
// column a locale code). A missing entry answers as Unity does: "No translation found for '<key>' in <table>".
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier theId);
    }

    public class LocalesProvider : ILocalesProvider
    {
        private List<Locale> itsLocales;

        public List<Locale> Locales
        {
            get
            {
                if (itsLocales == null)
                {
                    itsLocales = ReadLocales();
                }
                return itsLocales;
            }
        }

        public Locale GetLocale(LocaleIdentifier theId)
        {
            foreach (Locale aLocale in Locales)
            {
                if (string.Equals(aLocale.Identifier.Code, theId.Code, StringComparison.OrdinalIgnoreCase))
                {
                    return aLocale;
                }
            }
            return null;
        }

        private static List<Locale> ReadLocales()
        {
            List<Locale> aLocales = new List<Locale>();
            string aPath = Path.Combine(LocalizationSettings.GetFolder(), "Locales.txt");
            if (!File.Exists(aPath))
            {
                Debug.LogError("Localization: no locale list at " + aPath);
                return aLocales;
            }
            foreach (string aLine in File.ReadAllLines(aPath))
            {
                if (aLine.Trim().Length == 0 || aLine.StartsWith("#"))
                {
                    continue;
                }
                string[] aColumns = aLine.Split('\t');
                Locale aLocale = Locale.CreateLocale(aColumns[0].Trim());
                if (aColumns.Length > 1)
                {
                    aLocale.LocaleName = aColumns[1].Trim();
                }
                aLocales.Add(aLocale);
            }
            return aLocales;
        }
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTableData> itsTables = new Dictionary<string, StringTableData>();

        /// <summary>The table a LocalizedString without a table reference reads.</summary>
        public TableReference DefaultTable { get; set; } = "General Localization Table";

        public string NoTranslationFoundMessage { get; set; } = "No translation found for '{key}' in {table.TableCollectionName}";

        public string GetLocalizedString(TableEntryReference theEntry, Locale theLocale = null)
        {
            return GetLocalizedString(DefaultTable, theEntry, theLocale);
        }

        public string GetLocalizedString(TableReference theTable, TableEntryReference theEntry, Locale theLocale = null)
        {
            Locale aLocale = theLocale ?? LocalizationSettings.SelectedLocale;
            string aTableName = theTable.TableCollectionName ?? "";
            StringTableData aTable = GetTable(aTableName);
            string aValue = aTable == null || aLocale == null ? null : aTable.Get(theEntry.Key, aLocale.Identifier.Code);
            if (string.IsNullOrEmpty(aValue))
            {
                // Only the {key} and {table.TableCollectionName} placeholders are filled, by plain
                // text replacement; Unity formats this message as a smart string, so other
                // placeholders in a custom message stay literal here.
                return NoTranslationFoundMessage.Replace("{key}", theEntry.Key).Replace("{table.TableCollectionName}", aTableName);
            }
            return aValue;
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableEntryReference theEntry, Locale theLocale = null)
        {
            return GetLocalizedStringAsync(DefaultTable, theEntry, theLocale);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference theTable, TableEntryReference theEntry, Locale theLocale = null)
        {
            // The lookup runs now and the handle is already succeeded; Unity's handle may complete
            // later.
            return new AsyncOperationHandle<string>(GetLocalizedString(theTable, theEntry, theLocale), AsyncOperationStatus.Succeeded);
        }

        private StringTableData GetTable(string theName)
        {
            StringTableData aTable;
            if (!itsTables.TryGetValue(theName, out aTable))
            {
                // Each table file is read once, and a missing file caches null, so later lookups
                // in that table give the no-translation message without reading the file again;
                // Unity loads string table assets instead.
                aTable = StringTableData.Read(Path.Combine(LocalizationSettings.GetFolder(), theName + ".txt"));
                itsTables[theName] = aTable;
            }
            return aTable;
        }

        /// <summary>One table file: a header line "key, locale codes", then a line an entry.</summary>
        private class StringTableData
        {
            private string[] itsCodes;
            private readonly Dictionary<string, string[]> itsEntries = new Dictionary<string, string[]>();

            public static StringTableData Read(string thePath)
            {
                if (!File.Exists(thePath))
                {
                    Debug.LogError("Localization: no string table at " + thePath);
                    return null;
                }
                StringTableData aTable = new StringTableData();
                foreach (string aLine in File.ReadAllLines(thePath))
                {
                    if (aLine.Trim().Length == 0 || aLine.StartsWith("#"))
                    {
                        continue;
                    }
                    string[] aColumns = aLine.Split('\t');
                    if (aTable.itsCodes == null)
                    {
                        aTable.itsCodes = aColumns;
                        continue;
                    }
                    aTable.itsEntries[aColumns[0]] = aColumns;
                }
                return aTable;
            }

            public string Get(string theKey, string theCode)
            {
                string[] aColumns;
                if (theKey == null || itsCodes == null || !itsEntries.TryGetValue(theKey, out aColumns))
                {
                    return null;
                }
                for (int i = 1; i < itsCodes.Length && i < aColumns.Length; i++)
                {
                    if (string.Equals(itsCodes[i].Trim(), theCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return aColumns[i].Replace("\\n", "\n");
                    }
                }
                return null;
            }
        }
    }

    /// <summary>The project's localization settings (a ScriptableObject asset in Unity).</summary>
    public class LocalizationSettings : Object
    {
        private static LocalizationSettings itsInstance;
        private static LocalesProvider itsAvailableLocales;
        private static LocalizedStringDatabase itsStringDatabase;
        private static Locale itsSelectedLocale;

        /// <summary>Raised when SelectedLocale changes.</summary>
        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizationSettings Instance
        {
            get
            {
                if (itsInstance == null)
                {
                    itsInstance = new LocalizationSettings();
                }
                return itsInstance;
            }
        }

        public static ILocalesProvider AvailableLocales
        {
            get
            {
                if (itsAvailableLocales == null)
                {
                    itsAvailableLocales = new LocalesProvider();
                }
                return itsAvailableLocales;
            }
        }

        public static LocalizedStringDatabase StringDatabase
        {
            get
            {
                if (itsStringDatabase == null)
                {
                    itsStringDatabase = new LocalizedStringDatabase();
                }
                return itsStringDatabase;
            }
        }

        /// <summary>The locale in use; at start the first of the project's locale list.</summary>
        public static Locale SelectedLocale
        {
            get
            {
                // The first listed locale becomes the default here; Unity instead asks the
                // project's startup locale selectors, such as a specific locale or the system
                // language.
                if (itsSelectedLocale == null && AvailableLocales.Locales.Count > 0)
                {
                    itsSelectedLocale = AvailableLocales.Locales[0];
                }
                return itsSelectedLocale;
            }
            set
            {
                if (value == itsSelectedLocale)
                {
                    return;
                }
                itsSelectedLocale = value;
                if (SelectedLocaleChanged != null)
                {
                    SelectedLocaleChanged(value);
                }
            }
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync
        {
            get { return new AsyncOperationHandle<Locale>(SelectedLocale, AsyncOperationStatus.Succeeded); }
        }

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get { return new AsyncOperationHandle<LocalizationSettings>(Instance, AsyncOperationStatus.Succeeded); }
        }

        internal static string GetFolder()
        {
            return Path.Combine(Application.streamingAssetsPath, "Localization");
        }
    }
}
