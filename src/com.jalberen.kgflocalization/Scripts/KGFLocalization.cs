/*
 * Central localization module. Language packs register through RegistratLocalizedContent and are
 * keyed by country code. A lookup finds the asset in the chosen pack whose name without its last
 * three characters matches the requested asset's, and otherwise returns the asset passed in. Each
 * KGFILocalized object is localized when KGFAccessor reports it added, and all of them again on
 * SetLanguage. The current language is stored in PlayerPrefs: read in KGFAwake, written after each
 * successful SetLanguage.
 */
using UnityEngine;
using System;

public class KGFLocalization : KGFModule , KGFIValidator
{
    #region Datafields

    [Serializable]
    public class DataKGFLocalization
    {
        public Texture2D itsIconModule;
    }

    public KGFCountryCode itsCurrentLanguage;

    private DataKGFLocalization itsDataKGFLocalization = new DataKGFLocalization();

    /// <summary>
    /// One pack per country code; a second pack for the same code is logged and ignored, so the
    /// first one registered wins.
    /// </summary>
    private System.Collections.Generic.Dictionary<KGFCountryCode, KGFLocalizedContent> itsLanguagePacks =
        new System.Collections.Generic.Dictionary<KGFCountryCode, KGFLocalizedContent>();

    #endregion Datafields

    #region Callbacks

    public KGFLocalization() : base(new Version(1, 0, 0, 1), new Version(1, 0, 0, 0))
    {
    }

    private void LoadSettings()
    {
        try
        {
            // The key is the runtime type name plus "Lang", e.g. "KGFLocalizationLang". With
            // nothing saved, the empty default makes Enum.Parse throw, and the catch keeps the
            // serialized itsCurrentLanguage.
            itsCurrentLanguage = (KGFCountryCode)Enum.Parse(typeof(KGFCountryCode), PlayerPrefs.GetString(this.GetType().Name + "Lang",""));
        }
        catch
        {
            print("Could not load saved language settings");
        }

    }

    private void SaveSettings()
    {
        PlayerPrefs.SetString(this.GetType().Name + "Lang", itsCurrentLanguage.ToString());

    }

    protected override void KGFAwake()
    {
        base.KGFAwake();

        // Any KGFILocalized added to KGFAccessor from now on is localized to itsCurrentLanguage by
        // OnRegisterKGFILocalized.
        KGFAccessor.RegisterAddEvent<KGFILocalized>(OnRegisterKGFILocalized);

        LoadSettings();
    }


    #endregion Callbacks

    #region Functionality

    void OnRegisterKGFILocalized(object theSender, EventArgs theArgs)
    {
        KGFAccessor.KGFAccessorEventargs e = theArgs as KGFAccessor.KGFAccessorEventargs;

        if (e != null)
        {
            KGFILocalized test = e.GetObject() as KGFILocalized;
            if (test != null)
            {
                test.LocalizeContent(itsCurrentLanguage);
            }   
        }
    }

    public void RegistratLocalizedContent(KGFLocalizedContent theLocalizedContent)
    {
        if (!itsLanguagePacks.ContainsKey(theLocalizedContent.GetLanguage()))
        {
            itsLanguagePacks.Add(theLocalizedContent.GetLanguage(), theLocalizedContent);
        }
        else
        {
            Debug.Log("Tried to load a second languagepack with a same language.");
        }
        
    }

    public override string GetName()
    {
        return "KGFLocalization";
    }

    public string GetModuleName()
    {
        return "KGFLocalization";
    }

    public override Texture2D GetIcon()
    {
        return itsDataKGFLocalization.itsIconModule;
    }

    public override string GetDocumentationPath()
    {
        return "KGFLocalization_Manual.html";
    }

    public override string GetForumPath()
    {
        return "index.php?qa=kgflocalization";
    }

    public override KGFMessageList Validate()
    {
        KGFMessageList aMessages = new KGFMessageList();

        if (itsDataKGFLocalization.itsIconModule == null)
        {
            aMessages.AddWarning("Its icon is missing");
        }

        return aMessages;
    }

    public string GetGameObjectName()
    {
        return this.name;
    }

    public object GetObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Matches by ID rather than by reference. For example, an input named "Title_en" is looked up
    /// as "Title" in the German pack, which returns that pack's "Title_de". A null input, a missing
    /// pack or no match returns the input unchanged.
    /// </summary>
    public KGFString GetKGFString(KGFCountryCode theLanguage, KGFString itsTextToDisplay)
    {
        if (itsTextToDisplay == null)
        {
            return itsTextToDisplay;
        }

        if (!itsLanguagePacks.ContainsKey(theLanguage))
        {
           Debug.LogError("You tried to access to a languagepack that hasn't loaded");
           return itsTextToDisplay;
        }

        System.Collections.Generic.Dictionary<String, KGFString> aDictWithStrings =
            itsLanguagePacks[theLanguage].itsDataKGFLocalizedContent.itsDictStrings;

        KGFString aString = itsTextToDisplay;

        if (aDictWithStrings.ContainsKey(KGFLocalizedEditorUtility.GenerateLocalizedContentID(itsTextToDisplay.name)))
        {
            aString = aDictWithStrings[KGFLocalizedEditorUtility.GenerateLocalizedContentID(itsTextToDisplay.name)];
        }

        return aString;
    }

    public Texture2D GetTexture2D(KGFCountryCode theLanguage, Texture2D itsTextureToDisplay)
    {
        // Unlike GetKGFString, a missing pack gives null here rather than the input.
        if (!itsLanguagePacks.ContainsKey(theLanguage))
        {
            Debug.Log("You tried to access to a languagepack that hasn't loaded");
            return null;
        }

        System.Collections.Generic.Dictionary<String, Texture2D> aDictWithTextures =
            itsLanguagePacks[theLanguage].itsDataKGFLocalizedContent.itsDictTextures;

        Texture2D aTexture;
        // itsTextureToDisplay must be non-null, because its name is read to build the ID; when no
        // entry matches, the input is returned.
        return aDictWithTextures.TryGetValue(KGFLocalizedEditorUtility.GenerateLocalizedContentID(itsTextureToDisplay.name), out aTexture) ? aTexture : itsTextureToDisplay;
    }

    /// <summary>
    /// Same lookup as the texture method but for audio sources; the overload is chosen by the
    /// argument type.
    /// </summary>
    public AudioSource GetTexture2D(KGFCountryCode theLanguage, AudioSource itsSoundToHear)
    {
        if (!itsLanguagePacks.ContainsKey(theLanguage))
        {
            Debug.Log("You tried to access to a languagepack that hasn't loaded");
            return null;
        }

        System.Collections.Generic.Dictionary<String, AudioSource> aDictWithAudioSources =
            itsLanguagePacks[theLanguage].itsDataKGFLocalizedContent.itsDictAudioSources;

        AudioSource anAudioSource;
        return aDictWithAudioSources.TryGetValue(KGFLocalizedEditorUtility.GenerateLocalizedContentID(itsSoundToHear.name), out anAudioSource) ? anAudioSource : itsSoundToHear;
    }

    public void SetLanguage(KGFCountryCode theCountryCode)
    {
        // An unloaded code leaves the current language, the localized objects and the saved
        // setting unchanged.
        if (!itsLanguagePacks.ContainsKey(theCountryCode))
        {
            Debug.LogError("You tried to access to an not loaded language pack");
            return;
        }

        itsCurrentLanguage = theCountryCode;

        // Pushes the new language to every KGFILocalized object known to KGFAccessor, then saves
        // it so LoadSettings restores it on the next start.
        foreach (KGFILocalized aLocalized in KGFAccessor.GetObjects<KGFILocalized>())
        {
            aLocalized.LocalizeContent(theCountryCode);
        }

        SaveSettings();

    }

    public KGFCountryCode GetLanguage()
    {
        return itsCurrentLanguage;
    }

    #endregion Functionality


}
