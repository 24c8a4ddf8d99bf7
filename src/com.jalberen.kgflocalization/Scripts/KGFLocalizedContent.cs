/*
 * Language pack for one country code. In KGFAwake the inspector lists of strings, textures and
 * audio sources become dictionaries keyed by each asset's name without its last three characters.
 * The pack then registers itself with the KGFLocalization module that KGFAccessor hands to
 * OnModuleRegistered. KGFLocalization reads those dictionaries directly for its lookups, so they
 * must be built before the pack registers.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class KGFLocalizedContent : KGFObject, KGFIValidator
{

    [Serializable]
    public class DataKGFLocalizedContent
    {
        public KGFCountryCode itsCountryCode;
        public List<KGFString> itsStrings = new List<KGFString>();
        public List<Texture2D> itsTextures = new List<Texture2D>();
        public List<AudioSource> itsAudioSources = new List<AudioSource>();

        // dictionaries
        [HideInInspector]
        public Dictionary<String, KGFString> itsDictStrings;
        /// <summary>
        /// Unity does not serialize dictionaries, so these stay null until GenerateDictionaries
        /// builds them from the lists.
        /// </summary>
        [HideInInspector]
        public Dictionary<String, Texture2D> itsDictTextures;
        [HideInInspector]
        public Dictionary<String, AudioSource> itsDictAudioSources;
    }

    public DataKGFLocalizedContent itsDataKGFLocalizedContent = new DataKGFLocalizedContent();

    private KGFLocalization itsKGFLocalization;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        // Built before registering, so the module never receives a pack whose dictionaries are
        // null.
        GenerateDictionaries();

        KGFAccessor.GetExternal<KGFLocalization>(OnModuleRegistered);
    }

    public KGFCountryCode GetLanguage()
    {
        return itsDataKGFLocalizedContent.itsCountryCode;
    }

    public void GenerateDictionaries()
    {
        // Each call creates new dictionaries, so calling again after editing the lists replaces
        // the old contents instead of merging with them.
        itsDataKGFLocalizedContent.itsDictStrings = new Dictionary<string, KGFString>();
        itsDataKGFLocalizedContent.itsDictTextures = new Dictionary<string, Texture2D>();
        itsDataKGFLocalizedContent.itsDictAudioSources = new Dictionary<string, AudioSource>();

        foreach (KGFString aString in itsDataKGFLocalizedContent.itsStrings)
        {
            if (aString == null)
            {
                Debug.LogError("Please recreate Languagepacks, they are containing null elements");
            }
            else
            {
                // Dictionary.Add throws on a repeated key, so two strings whose names differ only
                // in their last three characters, e.g. "Title_de" and "Title_en", cannot be in the
                // same pack.
                itsDataKGFLocalizedContent.itsDictStrings.Add(KGFLocalizedEditorUtility.GenerateLocalizedContentID(aString.name), aString);
            }
        }

        foreach (Texture2D aTexture in itsDataKGFLocalizedContent.itsTextures)
        {
            // Null textures and audio sources are skipped silently, whereas null strings are
            // logged.
            if (aTexture != null)
                itsDataKGFLocalizedContent.itsDictTextures.Add(KGFLocalizedEditorUtility.GenerateLocalizedContentID(aTexture.name), aTexture);
        }

        foreach (AudioSource aAudioSource in itsDataKGFLocalizedContent.itsAudioSources)
        {
            if (aAudioSource != null)
                itsDataKGFLocalizedContent.itsDictAudioSources.Add(KGFLocalizedEditorUtility.GenerateLocalizedContentID(aAudioSource.name), aAudioSource);
        }
    }

    void OnModuleRegistered(object theSender, EventArgs theArgs)
    {
        KGFAccessor.KGFAccessorEventargs e = theArgs as KGFAccessor.KGFAccessorEventargs;

        if (e != null)
        {
            // Any other object the accessor reports is ignored.
            if (e.GetObject() is KGFLocalization)
            {
                itsKGFLocalization = (KGFLocalization)e.GetObject();

                if (itsKGFLocalization != null)
                {
                    itsKGFLocalization.RegistratLocalizedContent(this);
                }
            }
        }
    }

    public virtual KGFMessageList Validate()
    {
        KGFMessageList aMessages = new KGFMessageList();

        // One error is added for each null element, so three null strings give three identical
        // messages.
        foreach (KGFString aString in itsDataKGFLocalizedContent.itsStrings)
        {
            if (aString == null)
            {
                aMessages.AddError("Some String Elements are null.");
            }
        }

        foreach (Texture2D aTexture in itsDataKGFLocalizedContent.itsTextures)
        {
            if (aTexture == null)
            {
                aMessages.AddError("Some Textures Elements are null.");
            }
        }

        foreach (AudioSource aAudioSource in itsDataKGFLocalizedContent.itsAudioSources)
        {
            if (aAudioSource == null)
            {
                aMessages.AddError("Some AudioSource Elements are null.");
            }
        }

        return aMessages;
    }
}
