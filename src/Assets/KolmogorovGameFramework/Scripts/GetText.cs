using System.Collections.Generic;
using System.Text;

namespace KGF
{
    // The gettext store: the msgid -> msgstr pairs read from .po texts.
    // A key with no translation answers with the key itself, as gettext does.
    public static class GetText
    {
        private static Dictionary<string, string> itsTranslations = new Dictionary<string, string>();

        public static string GetTranslation(string theKey)
        {
            string aTranslation;
            if (theKey != null && itsTranslations.TryGetValue(theKey, out aTranslation))
            {
                return aTranslation;
            }
            return theKey;
        }

        public static Dictionary<string, string> GetTranslations()
        {
            return itsTranslations;
        }

        public static void Clear()
        {
            itsTranslations.Clear();
        }

        /// <summary>
        /// adds the entries of a .po text: msgid "..." and msgstr "..." (msgstr[0] for plural forms);
        /// a string goes on over the following lines that start with a quote, and holds C escapes (\n \t \" \\).
        /// Comments (#) and contexts are skipped; the header (empty msgid) and untranslated entries (empty msgstr) are not stored.
        /// </summary>
        public static void ReadTranslations(string thePoText)
        {
            if (thePoText == null)
            {
                return;
            }

            StringBuilder aMsgID = null;
            StringBuilder aMsgStr = null;
            StringBuilder aTarget = null; // the string that continuation lines go on

            foreach (string aRawLine in thePoText.Split('\n'))
            {
                string aLine = aRawLine.Trim().TrimStart('\uFEFF');
                if (aLine.Length == 0 || aLine.StartsWith("#"))
                {
                    continue;
                }

                int aQuote = aLine.IndexOf('"');
                if (aQuote == 0)
                {
                    if (aTarget != null)
                    {
                        aTarget.Append(Unquote(aLine));
                    }
                    continue;
                }

                string aKeyword = aQuote < 0 ? aLine : aLine.Substring(0, aQuote).Trim();
                string aValue = aQuote < 0 ? "" : Unquote(aLine.Substring(aQuote));
                if (aKeyword == "msgctxt" || (aKeyword == "msgid" && aMsgStr != null))
                {
                    AddTranslation(aMsgID, aMsgStr);
                    aMsgID = null;
                    aMsgStr = null;
                }

                if (aKeyword == "msgid")
                {
                    aMsgID = new StringBuilder(aValue);
                    aTarget = aMsgID;
                }
                else if (aKeyword == "msgstr" || aKeyword == "msgstr[0]")
                {
                    aMsgStr = new StringBuilder(aValue);
                    aTarget = aMsgStr;
                }
                else
                {
                    // msgctxt, msgid_plural, msgstr[1..]: not kept
                    aTarget = null;
                }
            }
            AddTranslation(aMsgID, aMsgStr);
        }

        private static void AddTranslation(StringBuilder theMsgID, StringBuilder theMsgStr)
        {
            if (theMsgID == null || theMsgStr == null || theMsgID.Length == 0 || theMsgStr.Length == 0)
            {
                return;
            }
            itsTranslations[theMsgID.ToString()] = theMsgStr.ToString();
        }

        // the text between the first and the last quote, with its escapes resolved
        private static string Unquote(string theQuoted)
        {
            int aStart = theQuoted.IndexOf('"');
            int anEnd = theQuoted.LastIndexOf('"');
            if (aStart < 0 || anEnd <= aStart)
            {
                return "";
            }

            StringBuilder aText = new StringBuilder();
            for (int i = aStart + 1; i < anEnd; i++)
            {
                char aChar = theQuoted[i];
                if (aChar == '\\' && i + 1 < anEnd)
                {
                    i++;
                    switch (theQuoted[i])
                    {
                        case 'n':
                            aChar = '\n';
                            break;
                        case 't':
                            aChar = '\t';
                            break;
                        case 'r':
                            aChar = '\r';
                            break;
                        default:
                            aChar = theQuoted[i];
                            break;
                    }
                }
                aText.Append(aChar);
            }
            return aText.ToString();
        }
    }
}
