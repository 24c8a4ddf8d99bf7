// Stand-in for Unity Localization (UnityEngine.Localization.Locale, LocaleIdentifier, LocalizedString):
// the locales listed in StreamingAssets/Localization/Locales.txt, and a reference to a string of a table
// that reports its text and, to its StringChanged handlers, each change of it.
using System;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        public string Code { get; private set; }

        public LocaleIdentifier(string theCode)
        {
            Code = theCode;
        }

        public static implicit operator LocaleIdentifier(string theCode)
        {
            return new LocaleIdentifier(theCode);
        }

        public override string ToString()
        {
            return Code;
        }
    }

    /// <summary>A locale (a ScriptableObject asset in Unity).</summary>
    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }

        public static Locale CreateLocale(string theCode)
        {
            Locale aLocale = new Locale();
            aLocale.Identifier = new LocaleIdentifier(theCode);
            aLocale.LocaleName = theCode;
            aLocale.name = theCode;
            return aLocale;
        }

        public override string ToString()
        {
            return LocaleName;
        }
    }

    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        private TableReference itsTableReference;
        private TableEntryReference itsTableEntryReference;
        private ChangeHandler itsChangeHandler;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference theTableReference, TableEntryReference theTableEntryReference)
        {
            itsTableReference = theTableReference;
            itsTableEntryReference = theTableEntryReference;
        }

        public TableReference TableReference
        {
            get { return itsTableReference; }
            set
            {
                itsTableReference = value;
                RefreshString();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get { return itsTableEntryReference; }
            set
            {
                itsTableEntryReference = value;
                RefreshString();
            }
        }

        public bool IsEmpty
        {
            // Only the entry key decides emptiness here, and an empty table name falls back to
            // DefaultTable in GetTable; Unity's IsEmpty also holds when the table reference is
            // empty.
            get { return string.IsNullOrEmpty(itsTableEntryReference.Key); }
        }

        /// <summary>Called with the text now and on each change of table, entry or selected locale.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                if (itsChangeHandler == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += HandleSelectedLocaleChanged;
                }
                itsChangeHandler += value;
                if (!IsEmpty)
                {
                    // The new handler gets the text at once, before the add returns; Unity may
                    // call it later, once the table has loaded.
                    value(GetLocalizedString());
                }
            }
            remove
            {
                itsChangeHandler -= value;
                if (itsChangeHandler == null)
                {
                    LocalizationSettings.SelectedLocaleChanged -= HandleSelectedLocaleChanged;
                }
            }
        }

        public string GetLocalizedString()
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(GetTable(), itsTableEntryReference);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync()
        {
            // The handle comes back already succeeded; in Unity it may still be loading.
            return LocalizationSettings.StringDatabase.GetLocalizedStringAsync(GetTable(), itsTableEntryReference);
        }

        /// <summary>Raises StringChanged with the current text.</summary>
        public bool RefreshString()
        {
            if (itsChangeHandler == null || IsEmpty)
            {
                return false;
            }
            itsChangeHandler(GetLocalizedString());
            return true;
        }

        private TableReference GetTable()
        {
            return string.IsNullOrEmpty(itsTableReference.TableCollectionName) ? LocalizationSettings.StringDatabase.DefaultTable : itsTableReference;
        }

        private void HandleSelectedLocaleChanged(Locale theLocale)
        {
            RefreshString();
        }

        public override string ToString()
        {
            return "[" + itsTableReference.TableCollectionName + "]" + itsTableEntryReference.Key;
        }
    }
}
