/*
 * Hosts the video settings menu, which links to the framerate, quality, codec and length submenus
 * and holds the realtime recording toggle. It subscribes to TTData's recording start and stop
 * events to lock and unlock the framerate, quality, mic and realtime buttons while a recording
 * runs. The submenu handlers check GetInteractable, so a release on a locked button does nothing.
 * SetRealtimeVideo stores the realtime choice and derives the mic button's state from it. The mic
 * button is deactivated in StartInternal.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class TTGuiMenuVideoSettings : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonVideoFramerate;
    public TTGuiButton itsButtonVideoQuality;
    public TTGuiButton itsButtonVideoCodec;
    public TTGuiButton itsButtonMicRecording;
    public TTGuiButton itsButtonRealtimeRecording;
    public TTGuiButton itsButtonVideoLength; 

    ///////////////////////////////////////
    // KGF Monobehavior
    ///////////////////////////////////////
    public override void StartInternal()
    {
        base.StartInternal();

        itsData = KGFAccessor.GetObject<TTData>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonVideoFramerate.EventReleased += HandleButtonVideoFramerateReleased;
        itsButtonVideoQuality.EventReleased += HandleButtonVideoQualityReleased;
        itsButtonRealtimeRecording.EventReleased += HandleButtonFixedTimestepReleased;
        itsButtonVideoCodec.EventReleased += HandleVideoCodecReleased;
        itsButtonVideoLength.EventReleased += HandleEventVideoLengthReleased;

        itsData.EventRecordingStart += HandleRecordingStart;
        itsData.EventRecordingStop += HandleRecordingStop;

        // The mic button is deactivated here, yet SetRealtimeVideo and the recording handlers
        // still set its interactable and toggled state.
        itsButtonMicRecording.gameObject.SetActive(false);
    }

    private void HandleEventVideoLengthReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        // Every submenu opener tests interactability first, so a button locked by recording cannot
        // open its submenu.
        if (itsButtonVideoLength.GetInteractable())
        {
            itsMenuManager.OpenMenuVideoLength(true);
        }
    }

    /// <summary>
    /// The codec and length buttons are not locked here, so they stay usable during a recording.
    /// </summary>
    private void HandleRecordingStart()
    {
        itsButtonVideoFramerate.SetInteractable(false);
        itsButtonVideoQuality.SetInteractable(false);
        itsButtonMicRecording.SetInteractable(false);
        itsButtonRealtimeRecording.SetInteractable(false);
    }

    private void HandleRecordingStop()
    {
        itsButtonVideoFramerate.SetInteractable(true);
        itsButtonVideoQuality.SetInteractable(true);
        itsButtonMicRecording.SetInteractable(true);
        itsButtonRealtimeRecording.SetInteractable(true);
    }

    void HandleVideoCodecReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsButtonVideoCodec.GetInteractable())
        {
            itsMenuManager.OpenMenuVideoCodec(true);
        }
    }

    void HandleButtonVideoFramerateReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsButtonVideoFramerate.GetInteractable())
        {
            itsMenuManager.OpenMenuVideoFramerate(true);
        }
    }

    void HandleButtonVideoQualityReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsButtonVideoQuality.GetInteractable())
        {
            itsMenuManager.OpenMenuVideoQuality(true);
        }
    }

    void HandleButtonMicRecordingReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.RecordMicWithVideo, itsButtonMicRecording.GetToggled());
    }

    void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuCaptureSettings(true);
    }

    void HandleButtonFixedTimestepReleased(TTGuiButton theButton, PointerEventData theData)
    {
        SetRealtimeVideo(itsButtonRealtimeRecording.GetToggled());
    }

    /// <summary>
    /// The mic toggle depends on realtime: with realtime off the mic shows as off without changing
    /// RecordMicWithVideo, so switching realtime back on restores the stored mic choice.
    /// </summary>
    void SetRealtimeVideo(bool on)
    {
        // The value is stored first, so the check below reads back the value just written.
        TTGlobals.SetSetting(TTSetting.VideoRealtimeRecording, on);

        if (on == true)
        {
            // enable mic button
            itsButtonMicRecording.SetInteractable(true);

            // check last setting
            bool aRecordingMic = TTGlobals.GetSetting(TTSetting.RecordMicWithVideo, 0);
            itsButtonMicRecording.SetToggled(aRecordingMic);
        }
        else
        {
            // disable if not realtime, but do not save it!
            itsButtonMicRecording.SetInteractable(false);

            // but toggle visual button off
            itsButtonMicRecording.SetToggled(false);
        }

        // now initially override the mic button if needed
        if (TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording, 0) == false)
        {
            itsButtonMicRecording.SetToggled(false);
        }
        else
        {
            itsButtonMicRecording.SetToggled(TTGlobals.GetSetting(TTSetting.RecordMicWithVideo, 0));
        }
    }


    ///////////////////////////////////////
    // Monobehavior
    ///////////////////////////////////////
    protected override void OnEnable()
    {
        base.OnEnable();

        itsButtonMicRecording.SetToggled(TTGlobals.GetSetting(TTSetting.RecordMicWithVideo, 0));
        itsButtonRealtimeRecording.SetToggled(TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording, 0));

        // Realtime counts as on when the setting has never been stored, and SetRealtimeVideo then
        // writes true, so after a first open the setting exists.
        bool aValue = !TTGlobals.HasSetting(TTSetting.VideoRealtimeRecording) || TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording, 0);
        SetRealtimeVideo(aValue);
    }
}
