/// <summary>
/// The persisted settings. TTGlobals keys PlayerPrefs with each value's name (ToString()), so the names must stay as they are.
/// </summary>
public enum TTSetting
{
    // licence
    IsPro,
    PurchasedPro,

    // user interface
    DemoMode,
    LearningMode,
    LeftHanded,
    ShowWelcomeScreen,
    ShowButtonLabels,
    ShowMeta,
    ShowDeck,
    ShowAnimations,
    ShowFPSCounter,
    ShowDebugInfo,
    ShowDebugger,
    UseLagacyUI,
    UseFavourites,
    PencilMode,
    Language,
    InputOverrides,
    CanvasScale,

    // canvas and rendering
    CanvasResolution,
    CanvasResolutionAuto,
    CanvasAspect,
    CanvasResolutionCustomWidth,
    CanvasResolutionCustomHeight,
    TransparentBackground,
    UseRasterGraphics,
    SuperSampling,
    AAType,
    MSAAQuality,
    TargetFrameRate,
    EnableCatmullRom,
    EnableViewports,
    DisableClones,
    IncludeAnimationPauses,

    // recording and media
    EnableVideoRecording,
    VideoRealtimeRecording,
    VideoRecordingFramerate,
    VideoRecordingQuality,
    VideoCodec,
    RecordingSize,
    RecordingAudio,
    RecordMicWithVideo,
    RecordingRemoveWatermark,
    FixedRecordingLength,
    UseFixedRecordingLength,
    SaveMediaLocation,
    DeckSavePath,
    ScreenshotSavePath,
    VideoSavePath,

    // network
    PlayerMode,
    IsServer,
    Region,
    ServerNameInput,
    NetworkCaching,
    EnableConnectByIP,
    IgnoreNetworkVersionCheck
}

/// <summary>
/// The command line arguments TTController reads; the keys of TTGlobals.GetCommandLineArg/SetCommandLineArg.
/// </summary>
public enum eCommandLineArgs
{
    eIsPro,
    eStartFullscreen,
    eStartAsHost,
    eHostName,
    eStartOnlineSession,
    eStartSessionPublic,
    eStartSpout
}

/// <summary>
/// The canvas formats TTGlobals.SwitchCanvasFormat switches on.
/// </summary>
public enum CanvasFormat
{
    Auto,
    f800x600,
    f1024x768,
    f1280x720,
    f1920x1080,
    f3840x2160,
    Custom
}

/// <summary>
/// Anti-aliasing of the viewport cameras, stored under TTSetting.AAType by its name.
/// </summary>
public enum AAType
{
    None,
    FXAA,
    SMAA,
    MSAA
}

/// <summary>
/// MSAA samples, stored under TTSetting.MSAAQuality by its name.
/// </summary>
public enum MSAAQuality
{
    x2 = 2,
    x4 = 4,
    x8 = 8
}

/// <summary>
/// Video recording frame rate; each value is its frames per second (TTGlobals stores the int, default 30).
/// </summary>
public enum eVideoFramerate
{
    e24 = 24,
    e25 = 25,
    e30 = 30,
    e50 = 50,
    e60 = 60
}

/// <summary>
/// Video recording quality (TTGlobals stores the int, default 0).
/// </summary>
public enum eVideoQuality
{
    Standard = 0,
    High = 1
}

/// <summary>
/// Video recording size; each value is its width in pixels (TTGlobals stores the int, default 800).
/// </summary>
public enum eRecordingSize
{
    e800 = 800,
    e1280 = 1280,
    e1920 = 1920
}

/// <summary>
/// Photon server regions in the order of PhotonManager.itsRegions; TTGlobals stores the int (default 8).
/// </summary>
public enum ServerRegion
{
    Asia = 0,
    Australia = 1,
    CanadaEast = 2,
    Europe = 3,
    India = 4,
    Japan = 5,
    Russia = 6,
    RussiaEast = 7,
    SouthAmerica = 8,
    SouthKorea = 9,
    USAEast = 10,
    USAWest = 11
}
