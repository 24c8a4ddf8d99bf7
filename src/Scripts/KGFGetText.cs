/*
 * Loads gettext .po translations into the shared GetText table and maps Unity SystemLanguage
 * values to and from language codes. Awake subscribes to settings changes. When the Language
 * setting changes, HandleEventSettingsChange reads the language from TTGlobals and passes it to
 * SetLanguage. SetLanguage clears the table and reads the .po data that TTFileIO supplies for
 * English, German or Chinese. GetFiles lists the .po files in a folder below the streaming assets
 * path.
 */
using KGF;
using System.IO;
using UnityEngine;

public class KGFGetText : MonoBehaviour
{
    /// <summary>
    /// Subfolder name that GetTranslationsPath joins onto the streaming assets path.
    /// </summary>
    public string itsStreamingAssetsPath = "translations";
    public string itsForcedLanguage = "";
    private TTFileIO itsFileIO = null;
    public TextAsset[] itsTextAssets = new TextAsset[] { };

    private void Awake()
    {
        // Logs every key already in the GetText table at startup, before this class has loaded any
        // language itself.
        foreach (var key in GetText.GetTranslations().Keys)
        {
            Debug.Log("translationkey: " + key);
        }

        // Routes every settings change to HandleEventSettingsChange, which acts only on the
        // Language setting.
        TTGlobals.EventSettingsChange += HandleEventSettingsChange;
    }

    private void Start()
    {
        // Cached here, but SetLanguage fetches it again, so a call made before Start still gets
        // the object.
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
    }

    /// <summary>
    /// Returns a two-letter code, or a script-tagged code for the Chinese variants. Unknown and any
    /// value without its own case fall back to "en".
    /// </summary>
    public static string SystemLanguageToISO639_1 (SystemLanguage theLanguage)
    {
        switch (theLanguage) 
        {
            //Afrikaans
            case SystemLanguage.Afrikaans:
                return "af";
            //Arabic
            case SystemLanguage.Arabic:
                return "ar";
            //Basque
            case SystemLanguage.Basque:
                return "eu";
            //Belarusian
            case SystemLanguage.Belarusian:
                return "be";
            //Bulgarian
            case SystemLanguage.Bulgarian:
                return "bg";
            //Catalan
            case SystemLanguage.Catalan:
                return "ca";
            //Chinese
            case SystemLanguage.Chinese:
                return "zh";
            // The two script variants get their own tags, zh-Hant and zh-Hans, so
            // ISO639_1ToSystemLanguage can map them back to distinct values.
            case SystemLanguage.ChineseTraditional:
                return "zh-Hant";
            case SystemLanguage.ChineseSimplified:
                return "zh-Hans";
            //Czech
            case SystemLanguage.Czech:
                return "cs";
            //Danish
            case SystemLanguage.Danish:
                return "da";
            //Dutch
            case SystemLanguage.Dutch:
                return "nl";
            //English
            case SystemLanguage.English:
                return "en";
            //Estonian
            case SystemLanguage.Estonian:
                return "et";
            //Faroese
            case SystemLanguage.Faroese:
                return "fo";
            //Finnish
            case SystemLanguage.Finnish:
                return "fi";
            //French
            case SystemLanguage.French:
                return "fr";
            //German
            case SystemLanguage.German:
                return "de";
            //Greek
            case SystemLanguage.Greek:
                return "el";
            //Hebrew
            case SystemLanguage.Hebrew:
                return "he";
            //Hungarian
            case SystemLanguage.Hungarian:
                return "hu";
            //Icelandic
            case SystemLanguage.Icelandic:
                return "is";
            //Indonesian
            case SystemLanguage.Indonesian:
                return "id";
            //Italian
            case SystemLanguage.Italian:
                return "it";
            //Japanese
            case SystemLanguage.Japanese:
                return "ja";
            //Korean
            case SystemLanguage.Korean:
                return "ko";
            //Latvian
            case SystemLanguage.Latvian:
                return "lv";
            //Lithuanian
            case SystemLanguage.Lithuanian:
                return "lt";
            //Norwegian
            case SystemLanguage.Norwegian:
                return "no";
            //Polish
            case SystemLanguage.Polish:
                return "pl";
            //Portuguese
            case SystemLanguage.Portuguese:
                return "pt";
            //Romanian
            case SystemLanguage.Romanian:
                return "ro";
            //Russian
            case SystemLanguage.Russian:
                return "ru";
            //SerboCroatian
            case SystemLanguage.SerboCroatian:
                // Uses "sc", the same code the reverse mapping below accepts, so SerboCroatian
                // survives the round trip.
                return "sc";
            //Slovak
            case SystemLanguage.Slovak:
                return "sk";
            //Slovenian
            case SystemLanguage.Slovenian:
                return "sl";
            //Spanish
            case SystemLanguage.Spanish:
                return "es";
            //Swedish
            case SystemLanguage.Swedish:
                return "sv";
            //Thai
            case SystemLanguage.Thai:
                return "th";
            //Turkish
            case SystemLanguage.Turkish:
                return "tr";
            //Ukrainian
            case SystemLanguage.Ukrainian:
                return "uk";
            //Unknown
            case SystemLanguage.Unknown:
                // Unknown is mapped to English explicitly, which is the same result the default
                // branch gives.
                return "en";
            //Vietnamese
            case SystemLanguage.Vietnamese:
                return "vi";
            //Unspecified
            default:
                return "en";
        }
    }

    /// <summary>
    /// Inverse of SystemLanguageToISO639_1. Matching is exact and case-sensitive, so "EN", "de-DE"
    /// or null all reach the default and give English. A listed language round-trips, e.g. German
    /// -&gt; "de" -&gt; German, while Unknown -&gt; "en" -&gt; English.
    /// </summary>
    public static SystemLanguage ISO639_1ToSystemLanguage(string theLanguage)
    {
        switch (theLanguage)
        {
            //Afrikaans
            case "af":
                return SystemLanguage.Afrikaans;
            //Arabic
            case "ar":
                return SystemLanguage.Arabic;
            //Basque
            case "eu":
                return SystemLanguage.Basque;
            //Belarusian
            case "be":
                return SystemLanguage.Belarusian;
            //Bulgarian
            case "bg":
                return SystemLanguage.Bulgarian;
            //Catalan
            case "ca":
                return SystemLanguage.Catalan;
            //Chinese
            case "zh":
                return SystemLanguage.Chinese;
            case "zh-Hant":
                return SystemLanguage.ChineseTraditional;
            case "zh-Hans":
                return SystemLanguage.ChineseSimplified;
            //Czech
            case "cs":
                return SystemLanguage.Czech;
            //Danish
            case "da":
                return SystemLanguage.Danish;
            //Dutch
            case "nl":
                return SystemLanguage.Dutch;
            //English
            case "en":
                return SystemLanguage.English;
            //Estonian
            case "et":
                return SystemLanguage.Estonian;
            //Faroese
            case "fo":
                return SystemLanguage.Faroese;
            //Finnish
            case "fi":
                return SystemLanguage.Finnish;
            //French
            case "fr":
                return SystemLanguage.French;
            //German
            case "de":
                return SystemLanguage.German;
            //Greek
            case "el":
                return SystemLanguage.Greek;
            //Hebrew
            case "he":
                return SystemLanguage.Hebrew;
            //Hungarian
            case "hu":
                return SystemLanguage.Hungarian;
            //Icelandic
            case "is":
                return SystemLanguage.Icelandic;
            //Indonesian
            case "id":
                return SystemLanguage.Indonesian;
            //Italian
            case "it":
                return SystemLanguage.Italian;
            //Japanese
            case "ja":
                return SystemLanguage.Japanese;
            //Korean
            case "ko":
                return SystemLanguage.Korean;
            //Latvian
            case "lv":
                return SystemLanguage.Latvian;
            //Lithuanian
            case "lt":
                return SystemLanguage.Lithuanian;
            //Norwegian
            case "no":
                return SystemLanguage.Norwegian;
            //Polish
            case "pl":
                return SystemLanguage.Polish;
            //Portuguese
            case "pt":
                return SystemLanguage.Portuguese;
            //Romanian
            case "ro":
                return SystemLanguage.Romanian;
            //Russian
            case "ru":
                return SystemLanguage.Russian;
            //SerboCroatian
            case "sc":
                return SystemLanguage.SerboCroatian;
            //Slovak
            case "sk":
                return SystemLanguage.Slovak;
            //Slovenian
            case "sl":
                return SystemLanguage.Slovenian;
            //Spanish
            case "es":
                return SystemLanguage.Spanish;
            //Swedish
            case "sv":
                return SystemLanguage.Swedish;
            //Thai
            case "th":
                return SystemLanguage.Thai;
            //Turkish
            case "tr":
                return SystemLanguage.Turkish;
            //Ukrainian
            case "uk":
                return SystemLanguage.Ukrainian;
            //Vietnamese
            case "vi":
                return SystemLanguage.Vietnamese;
            //Unspecified
            default:
                return SystemLanguage.English;
        }
    }

    public string GetTranslationsPath()
    {
        // With the default subfolder this gives the streaming assets path followed by
        // "translations".
        return Path.Combine(TTFileIO.GetStreaminAssetPath(), itsStreamingAssetsPath);
    }

    public string[] GetFiles()
    {
        KGFDebug.LogInfo("GetFiles: " + GetTranslationsPath(), "KGFGetText");

        // A missing folder yields an empty array instead of the exception Directory.GetFiles would
        // throw.
        if (Directory.Exists(GetTranslationsPath()))
        {
            KGFDebug.LogInfo("GetFiles2: " + GetTranslationsPath(), "KGFGetText");
            // Searches only the folder's top level and returns the full paths of files ending in
            // .po.
            return Directory.GetFiles(GetTranslationsPath(), "*.po");
        }

        return new string[] { };
    }

    private void HandleEventSettingsChange(object arg1, TTSetting arg2)
    {
        if (arg2 == TTSetting.Language)
        {
            // The new language comes from the stored setting, not from the event arguments.
            SystemLanguage language = TTGlobals.GetSettingLanguage();
            SetLanguage(language);
        }
    }

    public void SetLanguage(SystemLanguage theLanguage)
    {
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        // Clearing first keeps entries of the old language from surviving. For any language other
        // than English, German or a Chinese variant, the table is left empty.
        GetText.Clear();

        if (theLanguage == SystemLanguage.English)
        {
            GetText.ReadTranslations(itsFileIO.GetEnPoData());
        }
        else if (theLanguage == SystemLanguage.German)
        {
            GetText.ReadTranslations(itsFileIO.GetDePoData());

        }
        else if (theLanguage == SystemLanguage.Chinese || theLanguage == SystemLanguage.ChineseTraditional || theLanguage == SystemLanguage.ChineseSimplified)
        {
            GetText.ReadTranslations(itsFileIO.GetZhPoData());

        }
    }
}
