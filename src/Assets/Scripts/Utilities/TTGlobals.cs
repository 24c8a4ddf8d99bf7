using System;
using UnityEngine.Localization;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Toontastic Globals. Eigenglobals :)
/// </summary>
public static class TTGlobals
{
    private static int itsByteCountToShowTransferMessagePhoton = 30000;
    private static int itsByteCountToShowTransferMessageLAN = 500000;
    public static int GetByteCountToShowTransferMessage(bool theUsingPhoton = false)
    {
        if(theUsingPhoton) return itsByteCountToShowTransferMessagePhoton;
        return itsByteCountToShowTransferMessageLAN;
    }

    public static event Action<System.Object, TTSetting> EventSettingsChange;
    public static event Action<System.Object, TTSetting> EventSettingsChanged;
    public static event Action<SystemLanguage> EventLanguageChanged;
    public static event Action<Locale> EventLocaleChanged;

    private static CanvasFormat itsDefaultFormat;

    private const string itsVersion = "1.0.2";

    private static Dictionary<eCommandLineArgs, System.Object> itsCommandLineArgs = new Dictionary<eCommandLineArgs, System.Object>();
    private static float itsTapDuration = 0.2f;

    private static bool itsSettingsFileRed = false;
    private static float itsSettingLineFilter = 0.66f;
    private static float itsSettingAnimationFilter = 0.3f;
    private static float itsSettingsScaleFilter = 0.3f;
    private static int itsSettingAnimationFrameRate = 20;
    private static float itsSettingTouchFilter = 0.05f;

    public static bool GetIsPro()
    {
        return GetSetting(TTSetting.IsPro) ? true : false;
    }

    public static System.Object GetCommandLineArg(eCommandLineArgs theArgument)
    {
        if (itsCommandLineArgs.ContainsKey(theArgument))
            return itsCommandLineArgs[theArgument];
        return false;
    }

    public static void InitSettings()
    {
        bool theLeftHanded = GetSetting(TTSetting.LeftHanded);
        SetSetting(TTSetting.LeftHanded, theLeftHanded);
        bool anIsTransparent = GetSetting(TTSetting.TransparentBackground);
        SetSetting(TTSetting.TransparentBackground, anIsTransparent);

        bool theDemoMode = GetSetting(TTSetting.DemoMode);
        SetSetting(TTSetting.DemoMode, theDemoMode);

        bool theServer = GetSetting(TTSetting.IsServer);
        SetSetting(TTSetting.IsServer, theServer);
        bool theShowDebugInfo = GetSetting(TTSetting.ShowDebugInfo);
        SetSetting(TTSetting.ShowDebugInfo, theShowDebugInfo);
        bool theUseRasterGraphics = GetSetting(TTSetting.UseRasterGraphics);
        SetSetting(TTSetting.UseRasterGraphics, theUseRasterGraphics);
        bool theUseFavourites = GetSetting(TTSetting.UseFavourites);
        SetSetting(TTSetting.UseFavourites, theUseFavourites);
        bool showDebugger = GetSetting(TTSetting.ShowDebugger);
        SetSetting(TTSetting.ShowDebugger, showDebugger);
        bool enableViewports = GetSetting(TTSetting.EnableViewports);
        SetSetting(TTSetting.EnableViewports, enableViewports);

        SetSetting(TTSetting.ShowDeck,true);
        SetSetting(TTSetting.ShowAnimations, true);
        SetSetting(TTSetting.ShowMeta, true);
        bool showButtonLabels = GetSetting(TTSetting.ShowButtonLabels,1);
        SetSetting(TTSetting.ShowButtonLabels, showButtonLabels);

        bool isPro = GetSetting(TTSetting.IsPro);
        SetSetting(TTSetting.IsPro, isPro);

        bool showWelcomeScreen = GetSetting(TTSetting.ShowWelcomeScreen,1);
        SetSetting(TTSetting.ShowWelcomeScreen, showWelcomeScreen);
        bool learningMode = GetSetting(TTSetting.LearningMode,1);
        SetSetting(TTSetting.LearningMode,learningMode);
        bool pro = GetSetting(TTSetting.PurchasedPro);
        SetSetting(TTSetting.PurchasedPro, pro);

        bool recordingAudio = GetSetting(TTSetting.RecordingAudio,1);
        SetSetting(TTSetting.RecordingAudio, recordingAudio);
        bool recordingRemoveWatermark = GetSetting(TTSetting.RecordingRemoveWatermark);
        SetSetting(TTSetting.RecordingRemoveWatermark, recordingRemoveWatermark);

        bool pencilMode = GetSetting(TTSetting.PencilMode);
        SetSetting(TTSetting.PencilMode, pencilMode);

        bool enableCatmullRom = GetSetting(TTSetting.EnableCatmullRom);
        SetSetting(TTSetting.EnableCatmullRom, enableCatmullRom);

        bool enableVideoRecording = GetSetting(TTSetting.EnableVideoRecording);
        SetSetting(TTSetting.EnableVideoRecording, enableVideoRecording);
        bool recordMicWithVideo = GetSetting(TTSetting.RecordMicWithVideo,1);
        SetSetting(TTSetting.RecordMicWithVideo, recordMicWithVideo);
        SetSettingCanvasResolution(GetSettingCanvasResolution());
        SetSettingCanvasResolutionAuto(GetSettingCanvasResolutionAuto());
        SetSettingSaveMediaLocation(GetSettingSaveMediaLocation());
        bool videoRealtimeRecording = GetSetting(TTSetting.VideoRealtimeRecording, 1);
        SetSetting(TTSetting.VideoRealtimeRecording, videoRealtimeRecording);

        SetSetting(TTSetting.IncludeAnimationPauses, true);

        bool superSampling = false;
        SetSettingServerNameInput(GetSettingServerNameInput());

        superSampling = GetSetting(TTSetting.SuperSampling);
        SetSetting(TTSetting.SuperSampling,superSampling);

        SetSettingVideoCodec(GetSettingVideoCodec());

        SetSettingNetworkCaching(GetSettingNetworkCaching());

        bool playerMode = false;
        playerMode = GetSetting(TTSetting.PlayerMode);
        SetSetting(TTSetting.PlayerMode, playerMode);
    }

    public static void SetCommandLineArg(eCommandLineArgs theArgument, System.Object theValue)
    {
        KGFDebug.LogInfo(theArgument.ToString() + "=" + theValue.ToString(), "TTGlobals");

        itsCommandLineArgs[theArgument] = theValue;
    }

    /// <summary>
    /// return the timeframe within which any touch is regarded as tap - else, it's a drag.
    /// </summary>
    /// <returns></returns>
    public static float GetTapDuration()
    {
        return itsTapDuration;
    }

    public static float GetSettingLineFilter()
    {
        if (!itsSettingsFileRed)
            Debug.LogError("settings not initialized yet!");
        return Mathf.Lerp(.66f, .02f, itsSettingLineFilter);
    }

    public static float GetSettingsMoveFilter()
    {
        if (!itsSettingsFileRed)
            Debug.LogError("settings not initialized yet!");
        return Mathf.Lerp(.66f, .02f, itsSettingAnimationFilter);
    }

    public static float GetSettingsScaleFilter()
    {
        if (!itsSettingsFileRed)
            Debug.LogError("settings not initialized yet!");
        return Mathf.Lerp(.66f, .02f, itsSettingsScaleFilter);
    }


    public static int GetSettingsAnimationFrameRate()
    {
        if (!itsSettingsFileRed)
            Debug.LogError("settings not initialized yet!");
        return itsSettingAnimationFrameRate;
    }


    public static float GetSettingsTouchFilter()
    {
        if (!itsSettingsFileRed)
            Debug.LogError("settings not initialized yet!");
        return itsSettingTouchFilter;
    }

    public static void ReadSettingsFile(string theFileContent)
    {
        var format = (CultureInfo) CultureInfo.CurrentCulture.Clone();
        format.NumberFormat.NumberDecimalSeparator = ".";

        if (!itsSettingsFileRed)
        {
            string[] splits = theFileContent.Replace("\n", "").Replace("\r", "").Split(';');
            foreach (string split in splits)
            {
                string[] kvp = split.Split(':');
                if (kvp[0].Equals("linefilter"))
                    itsSettingLineFilter = float.Parse(kvp[1], format);
                if (kvp[0].Equals("movefilter"))
                    itsSettingAnimationFilter = float.Parse(kvp[1], format);
                if (kvp[0].Equals("scalefilter"))
                    itsSettingsScaleFilter = float.Parse(kvp[1], format);
                if (kvp[0].Equals("animationframerate"))
                    itsSettingAnimationFrameRate = int.Parse(kvp[1], format);
                if (kvp[0].Equals("touchfilter"))
                    itsSettingTouchFilter = float.Parse(kvp[1], format);
            }
            itsSettingsFileRed = true;
        }
    }

    public static eRecordingSize GetSettingRecordingSize()
    {
        return (eRecordingSize)PlayerPrefs.GetInt(TTSetting.RecordingSize.ToString(), 800);
    }

    public static void SetRecordingSize(eRecordingSize theSize)
    {
        PlayerPrefs.SetInt(TTSetting.RecordingSize.ToString(), (int)theSize);
        OnEventSettingChange(TTSetting.RecordingSize);
        OnEventSettingChanged(TTSetting.RecordingSize);
    }

    public static eVideoFramerate GetSettingVideoRecordingFramerate()
    {
        return (eVideoFramerate)PlayerPrefs.GetInt(TTSetting.VideoRecordingFramerate.ToString(), 30);
    }

    public static void SetSettingVideoRecordingFramerate(eVideoFramerate theSize)
    {
        PlayerPrefs.SetInt(TTSetting.VideoRecordingFramerate.ToString(), (int)theSize);
        OnEventSettingChange(TTSetting.VideoRecordingFramerate);
        OnEventSettingChanged(TTSetting.VideoRecordingFramerate);
    }

    public static eVideoQuality GetSettingVideoRecordingQuality()
    {
        return (eVideoQuality)PlayerPrefs.GetInt(TTSetting.VideoRecordingQuality.ToString(), 0);
    }

    public static void SetSettingVideoRecordingQuality(eVideoQuality quality)
    {
        PlayerPrefs.SetInt(TTSetting.VideoRecordingQuality.ToString(),(int)quality);
        OnEventSettingChange(TTSetting.VideoRecordingQuality);
        OnEventSettingChanged(TTSetting.VideoRecordingQuality);
    }

    public static SystemLanguage GetSettingLanguage()
    {
        string aLanguageCode = PlayerPrefs.GetString(TTSetting.Language.ToString(), "");

        if (aLanguageCode.Equals(""))
        {
            SystemLanguage theSystemLanguage = Application.systemLanguage;
            string aCultureInfoString = CultureInfo.CurrentCulture.ToString();
            if (aCultureInfoString.Contains("en"))
            {
                theSystemLanguage = SystemLanguage.English;
            } else if (aCultureInfoString.Contains("de"))
            {
                theSystemLanguage = SystemLanguage.German;
            } else if (aCultureInfoString.Contains("pt"))
            {
                theSystemLanguage = SystemLanguage.Portuguese;
            } else if (aCultureInfoString.Contains("es"))
            {
                theSystemLanguage = SystemLanguage.Spanish;
            } else if (aCultureInfoString.Contains("zh"))
            {
                if (aCultureInfoString.Contains("TW") || aCultureInfoString.Contains("Hant") ||
                    aCultureInfoString.Contains("HK") || aCultureInfoString.Contains("MO"))
                {
                    theSystemLanguage = SystemLanguage.ChineseTraditional;
                }
                else
                {
                    theSystemLanguage = SystemLanguage.ChineseSimplified;
                }
            }

            SetLanguage(theSystemLanguage);
            aLanguageCode = KGFGetText.SystemLanguageToISO639_1(theSystemLanguage);
        }

        return KGFGetText.ISO639_1ToSystemLanguage(aLanguageCode);
    }

    public static void SetLanguage(SystemLanguage theLanguage)
    {
        string anISO639_1 = KGFGetText.SystemLanguageToISO639_1(theLanguage);
        PlayerPrefs.SetString(TTSetting.Language.ToString(), KGFGetText.SystemLanguageToISO639_1(theLanguage));

        if (EventLanguageChanged != null)
            EventLanguageChanged(theLanguage);

        OnEventSettingChange(TTSetting.Language);
        OnEventSettingChanged(TTSetting.Language);
    }

    public static void SetInputOverrides(Dictionary<string, string> theOverrides)
    {
        if (theOverrides.Count != 0)
        {
            string anOverrideString = "";

            foreach (KeyValuePair<string, string> anOverride in theOverrides)
            {
                anOverrideString += anOverride.Key;
                anOverrideString += ",";
                anOverrideString += anOverride.Value;
                anOverrideString += "#";
            }
            anOverrideString = anOverrideString.Remove(anOverrideString.Length - 1, 1);
            PlayerPrefs.SetString(TTSetting.InputOverrides.ToString(), anOverrideString);
        }
        else
        {
            PlayerPrefs.SetString(TTSetting.InputOverrides.ToString(), "");
        }
    }

    public static Dictionary<string, string> GetInputOverrides()
    {
        Dictionary<string, string> anInputOverrides = new Dictionary<string, string>();

        string anOverrideString = PlayerPrefs.GetString(TTSetting.InputOverrides.ToString(), "");
        if (anOverrideString.Equals(string.Empty)) return anInputOverrides;
        string[] anOverridePairs = anOverrideString.Split('#');

        foreach (string anOverrideStrings in anOverridePairs)
        {
            string[] anOverridePair = anOverrideStrings.Split(',');
            string aKey = anOverridePair[0];
            string aValue = anOverridePair[1];
            anInputOverrides.Add(aKey, aValue);
        }
        return anInputOverrides;
    }

    public static string GetRegionAsString()
    {
        return GetRegion().ToString();
    }

    public static ServerRegion GetRegion()
    {
        return (ServerRegion) PlayerPrefs.GetInt(TTSetting.Region.ToString(), 8);
    }

    public static void SetRegion(ServerRegion theRegion)
    {
        PlayerPrefs.SetInt(TTSetting.Region.ToString(), (int)theRegion);
        OnEventSettingChange(TTSetting.Region);
        OnEventSettingChanged(TTSetting.Region);
    }

    public static void SetSettingVideoCodec(string codec) {
        PlayerPrefs.SetString(TTSetting.VideoCodec.ToString(), codec);
        OnEventSettingChange(TTSetting.VideoCodec);
        OnEventSettingChanged(TTSetting.VideoCodec);
    }

    public static string GetSettingVideoCodec() {
        return PlayerPrefs.GetString(TTSetting.VideoCodec.ToString(), "H264");
    }


    public static bool GetSettingLeftHanded()
    { 
        return PlayerPrefs.GetInt(TTSetting.LeftHanded.ToString(), 0) != 0; 
    }

    public static void SetSettingLeftHanded(bool theLeftHanded) 
    { 
        PlayerPrefs.SetInt(TTSetting.LeftHanded.ToString(), (theLeftHanded) ? 1 : 0); 
        OnEventSettingChange(TTSetting.LeftHanded);
        OnEventSettingChanged(TTSetting.LeftHanded);
    }

    public static bool GetSettingTransparentBackground()
    {
        return PlayerPrefs.GetInt(TTSetting.TransparentBackground.ToString(), 0) != 0;
    }

    public static bool GetSettingUIExternal()
    {
        return PlayerPrefs.GetInt(TTSetting.DemoMode.ToString(), 0) != 0;
    }

    public static void SetSettingUIExternal(bool theActive)
    {
        PlayerPrefs.SetInt(TTSetting.DemoMode.ToString(), (theActive) ? 1 : 0);
        OnEventSettingChange(TTSetting.DemoMode);
        OnEventSettingChanged(TTSetting.DemoMode);
    }

    public static bool GetSetting(TTSetting theSetting, int theDefaultValue = 0)
    {
        return PlayerPrefs.GetInt(theSetting.ToString(), theDefaultValue) != 0; 
    }

    public static bool HasSetting(TTSetting theSetting)
    {
        return PlayerPrefs.HasKey(theSetting.ToString());
    }

    public static void SetSetting(TTSetting theSetting, bool theValue) 
    { 
        PlayerPrefs.SetInt(theSetting.ToString(), (theValue) ? 1 : 0);
        OnEventSettingChange(theSetting);
        OnEventSettingChanged(theSetting);
    }

    public static bool GetSettingSuperSampling()
    {
        return PlayerPrefs.GetInt(TTSetting.SuperSampling.ToString(), 0) != 0;
    }

    public static bool GetSettingIsServer()
    {
        return PlayerPrefs.GetInt(TTSetting.IsServer.ToString(), 0) != 0;
    }

    public static bool GetSettingShowDebugInfo()
    {
        return PlayerPrefs.GetInt(TTSetting.ShowDebugInfo.ToString(), 0) != 0;
    }

    public static bool GetSettingShowDebugger()
    {
        return PlayerPrefs.GetInt(TTSetting.ShowDebugger.ToString(), 0) != 0;
    }

    public static void SetSettingCanvasResolutionAuto(bool theAuto)
    {
        if (theAuto)
            SetCanvasDefaultFormat(CanvasFormat.Auto);
        PlayerPrefs.SetInt(TTSetting.CanvasResolutionAuto.ToString(), (theAuto) ? 1 : 0);
        OnEventSettingChange(TTSetting.CanvasResolutionAuto);
        OnEventSettingChanged(TTSetting.CanvasResolutionAuto);
    }

    public static void SetSettingSaveMediaLocation(string thePath)
    {
        PlayerPrefs.SetString(TTSetting.SaveMediaLocation.ToString(), thePath);
        OnEventSettingChange(TTSetting.SaveMediaLocation);
        OnEventSettingChanged(TTSetting.SaveMediaLocation);
    }
    
    public static void SetSettingDeckSavePath(string thePath)
    {
        PlayerPrefs.SetString(TTSetting.DeckSavePath.ToString(), thePath);
    }
    
    public static void SetSettingScreenshotSavePath(string thePath)
    {
        PlayerPrefs.SetString(TTSetting.ScreenshotSavePath.ToString(), thePath);
    }
    
    public static void SetSettingVideoSavePath(string thePath)
    {
        PlayerPrefs.SetString(TTSetting.VideoSavePath.ToString(), thePath);
    }

    public static void SetSettingServerNameInput(string theServerName)
    {
        PlayerPrefs.SetString(TTSetting.ServerNameInput.ToString(), theServerName);
        OnEventSettingChange(TTSetting.ServerNameInput);
        OnEventSettingChanged(TTSetting.ServerNameInput);
    }

    public static bool GetSettingCanvasResolutionAuto()
    {
        bool aReturnValue = PlayerPrefs.GetInt(TTSetting.CanvasResolutionAuto.ToString(), 1) != 1 ? false : true;
        return aReturnValue;
    }

    public static void SetSettingCanvasResolution(int theResolution)
    {
        PlayerPrefs.SetInt(TTSetting.CanvasResolution.ToString(), theResolution);
        OnEventSettingChange(TTSetting.CanvasResolution);
        OnEventSettingChanged(TTSetting.CanvasResolution);

        switch (theResolution)
        {
            case (1024):
                itsDefaultFormat = CanvasFormat.f1024x768;
                break;
            case (1280):
                itsDefaultFormat = CanvasFormat.f1280x720;
                break;
            case (1920):
                itsDefaultFormat = CanvasFormat.f1920x1080;
                break;
            case (3840):
                itsDefaultFormat = CanvasFormat.f3840x2160;
                break;
            default:
                itsDefaultFormat = CanvasFormat.f1024x768;
                break;
        }
    }

    public static int GetSettingCanvasResolution()
    {
        return PlayerPrefs.GetInt(TTSetting.CanvasResolution.ToString(), 1024);
    }

    public static void SetSettingCanvasAspect(float theAspect)
    {
        PlayerPrefs.SetFloat(TTSetting.CanvasAspect.ToString(), theAspect);
        OnEventSettingChange(TTSetting.CanvasAspect);
        OnEventSettingChanged(TTSetting.CanvasAspect);
    }

    public static float GetSettingCanvasAspect()
    {
        return PlayerPrefs.GetFloat(TTSetting.CanvasAspect.ToString(), 4.0f/3.0f);
    }

    public static string GetSettingSaveMediaLocation()
    {
        return PlayerPrefs.GetString(TTSetting.SaveMediaLocation.ToString(), Application.temporaryCachePath);
    }
    
    public static string GetSettingDeckSavePath()
    {
        TTFileIO aTTFileIO = KGFAccessor.GetObject<TTFileIO>();
        return PlayerPrefs.GetString(TTSetting.DeckSavePath.ToString(), aTTFileIO.GetDefaultDecksPath());
    }
    
    public static string GetSettingScreenshotSavePath()
    {
        TTFileIO aTTFileIO = KGFAccessor.GetObject<TTFileIO>();
        return PlayerPrefs.GetString(TTSetting.ScreenshotSavePath.ToString(), aTTFileIO.GetDefaultScreenshotsPath());
    }
    
    public static string GetSettingVideoSavePath()
    {
        TTFileIO aTTFileIO = KGFAccessor.GetObject<TTFileIO>();
        return PlayerPrefs.GetString(TTSetting.VideoSavePath.ToString(), aTTFileIO.GetDefaultVideosPath());
    }

    public static string GetSettingServerNameInput()
    {
        return PlayerPrefs.GetString(TTSetting.ServerNameInput.ToString());
    }

    public static void SetSettingCanvas(int theResolution, float theAspect)
    {
        PlayerPrefs.SetInt(TTSetting.CanvasResolutionAuto.ToString(), 0);
        PlayerPrefs.SetInt(TTSetting.CanvasResolution.ToString(), theResolution);
        PlayerPrefs.SetFloat(TTSetting.CanvasAspect.ToString(), theAspect);
        OnEventSettingChange(TTSetting.CanvasResolution);
        OnEventSettingChanged(TTSetting.CanvasResolution);
    }

    public static void SwitchCanvasFormat(bool switchToDefault = true, CanvasFormat format = CanvasFormat.Auto)
    {
        if (switchToDefault)
            format = itsDefaultFormat;
        switch (format)
        {
            case CanvasFormat.Auto: SetSettingCanvasResolutionAuto(true); break;
            case CanvasFormat.f800x600: SetSettingCanvasResolutionAuto(true); break;
            case CanvasFormat.f1024x768: SetSettingCanvas(1024, 4f / 3f); break;
            case CanvasFormat.f1280x720: SetSettingCanvas(1280, 16f / 9f); break;
            case CanvasFormat.f1920x1080: if (GetSetting(TTSetting.PurchasedPro)) SetSettingCanvas(1920, 16f / 9f); else SetSettingCanvasResolutionAuto(true); break;
            case CanvasFormat.f3840x2160: if (GetSetting(TTSetting.PurchasedPro)) SetSettingCanvas(3840, 16f / 9f); else SetSettingCanvasResolutionAuto(true); break;

            case CanvasFormat.Custom:
                if (GetSetting(TTSetting.PurchasedPro))
                {
                    int aCustomWidth = GetCanvasResolutionCustomWidth();
                    int aCustomHeight = GetCanvasResolutionCustomHeight();
                    float aCustomAspect = ((float)aCustomWidth / (float)aCustomHeight);
                    SetSettingCanvas(aCustomWidth, aCustomAspect);
                }
                else
                {
                    SetSettingCanvasResolutionAuto(true);
                }
                break;

            default: SetSettingCanvasResolutionAuto(true); break;
        }
    }

    public static void SetCanvasDefaultFormat(CanvasFormat format)
    {
        itsDefaultFormat = format;
    }

    public static void SetCanvasDefaultFormat(int theResolution)
    {
        switch (theResolution)
        {
            case (-1): SetCanvasDefaultFormat(CanvasFormat.Custom); break;
            case (1024): SetCanvasDefaultFormat(CanvasFormat.f1024x768); break;
            case (1280): SetCanvasDefaultFormat(CanvasFormat.f1280x720); break;
            case (1920): SetCanvasDefaultFormat(CanvasFormat.f1920x1080); break;
            case (3840): SetCanvasDefaultFormat(CanvasFormat.f3840x2160); break;
            default:
                itsDefaultFormat = CanvasFormat.f1024x768;
                SetCanvasDefaultFormat(CanvasFormat.f1024x768);
                break;
        }
    }

    public static void SetCanvasResolutionCustomWidth(int theWidth)
    {
        PlayerPrefs.SetInt(TTSetting.CanvasResolutionCustomWidth.ToString(), theWidth);
        OnEventSettingChange(TTSetting.CanvasResolutionCustomWidth);
        OnEventSettingChanged(TTSetting.CanvasResolutionCustomWidth);
    }

    public static int GetCanvasResolutionCustomWidth()
    {
        return PlayerPrefs.GetInt(TTSetting.CanvasResolutionCustomWidth.ToString(), 1024);
    }

    public static void SetCanvasResolutionCustomHeight(int theHeight)
    {
        PlayerPrefs.SetInt(TTSetting.CanvasResolutionCustomHeight.ToString(), theHeight);
        OnEventSettingChange(TTSetting.CanvasResolutionCustomHeight);
        OnEventSettingChanged(TTSetting.CanvasResolutionCustomHeight);
    }

    public static int GetCanvasResolutionCustomHeight()
    {
        return PlayerPrefs.GetInt(TTSetting.CanvasResolutionCustomHeight.ToString(), 1024);
    }

    public static void SetSettingIsServer(bool theIsServer)
    {
        PlayerPrefs.SetInt(TTSetting.IsServer.ToString(), (theIsServer) ? 1 : 0);
        OnEventSettingChange(TTSetting.IsServer);
        OnEventSettingChanged(TTSetting.IsServer);
    }

    public static void SetSettingShowDebugInfo(bool theShow)
    {
        PlayerPrefs.SetInt(TTSetting.ShowDebugInfo.ToString(), (theShow) ? 1 : 0);
        OnEventSettingChange(TTSetting.ShowDebugInfo);
        OnEventSettingChanged(TTSetting.ShowDebugInfo);
    }

    public static void SetSettingShowDebugger(bool theShow)
    {
        PlayerPrefs.SetInt(TTSetting.ShowDebugger.ToString(), (theShow) ? 1 : 0);
        OnEventSettingChange(TTSetting.ShowDebugger);
        OnEventSettingChanged(TTSetting.ShowDebugger);
    }

    public static void SetSettingTargetFrameRate(int theFrameRate)
    {
        PlayerPrefs.SetInt(TTSetting.TargetFrameRate.ToString(), theFrameRate);
        OnEventSettingChange(TTSetting.TargetFrameRate);
        OnEventSettingChanged(TTSetting.TargetFrameRate);
    }

    public static int GetSettingTargetFramerate()
    {
        return PlayerPrefs.GetInt(TTSetting.TargetFrameRate.ToString(), 60);
    }

    public static bool GetSettingIncludeAnimationPauses()
    {
        bool aReturnValue = PlayerPrefs.GetInt(TTSetting.IncludeAnimationPauses.ToString(), 0) != 1 ? false : true;
        return aReturnValue;
    }

    public static void SetSettingIncludeAnimationPauses(bool theIncludeAnimationPauses)
    {
        PlayerPrefs.SetInt(TTSetting.IncludeAnimationPauses.ToString(), (theIncludeAnimationPauses) ? 1 : 0);
    }

    public static void SetSettingAAType(AAType type)
    {
        PlayerPrefs.SetString(TTSetting.AAType.ToString(), type.ToString());
    }

    public static AAType GetSettingAAType()
    {
        string aString = PlayerPrefs.GetString(TTSetting.AAType.ToString(), "SMAA");
        AAType aAAType = AAType.None;
        switch (aString)
        {
            case "FXAA": aAAType = AAType.FXAA; break;
            case "SMAA": aAAType = AAType.SMAA; break;
            case "MSAA": aAAType = AAType.MSAA; break;
            case "None": aAAType = AAType.None; break;
            default: aAAType = AAType.None; break;
        }
        return aAAType;
    }

    public static void SetSettingMSAAQuality(MSAAQuality quality)
    {
        PlayerPrefs.SetString(TTSetting.MSAAQuality.ToString(), quality.ToString());
    }

    public static MSAAQuality GetSettingMSAAQuality()
    {
        string msaaQualityString = PlayerPrefs.GetString(TTSetting.MSAAQuality.ToString(), MSAAQuality.x8.ToString());
        msaaQualityString = PlayerPrefs.GetString(TTSetting.MSAAQuality.ToString(), MSAAQuality.x4.ToString());
        switch (msaaQualityString)
        {
            case "x2": return MSAAQuality.x2;
            case "x4": return MSAAQuality.x4;
            case "x8": return MSAAQuality.x8;
            default: return MSAAQuality.x8;
        }
    }

    public static float GetSettingFixedRecordingLength()
    {
        return PlayerPrefs.GetFloat(TTSetting.FixedRecordingLength.ToString(), 60f);
    }

    public static void SetSettingFixedRecordingLength(float value)
    {
        PlayerPrefs.SetFloat(TTSetting.FixedRecordingLength.ToString(), value);
        OnEventSettingChange(TTSetting.FixedRecordingLength);
        OnEventSettingChanged(TTSetting.FixedRecordingLength);
    }

    public static bool GetSettingNetworkCaching()
    {
        bool aReturnValue = PlayerPrefs.GetInt(TTSetting.NetworkCaching.ToString(), 0) != 1 ? false : true;
        return aReturnValue;
    }

    public static void SetSettingNetworkCaching(bool useCaching) {
        PlayerPrefs.SetInt(TTSetting.NetworkCaching.ToString(), (useCaching)?1:0);
    }

    public static void ResetAllSettings()
    {
        PlayerPrefs.DeleteAll();
        foreach (TTSetting setting in Enum.GetValues(typeof(TTSetting)))
        {
            OnEventSettingChange(setting);
            OnEventSettingChanged(setting);
        }
    }

    private static void OnEventSettingChange(TTSetting theSetting)
    {
        if (EventSettingsChange != null)
            EventSettingsChange(null, theSetting);
    }

    public static void OnEventSettingChanged(TTSetting theSetting)
    {
        if (EventSettingsChanged != null)
            EventSettingsChanged(null, theSetting);
    }

    public static void OnLocaleChanged(Locale locale)
    {
        if (EventLocaleChanged != null)
            EventLocaleChanged(locale);
    }
}
