/*
 * Drives the top meta bar: main menu, network, fullscreen, screenshot, background and recording
 * buttons, all wired in StartInternal together with TTData's GUI mode, selection and recording
 * events. RefreshVisibility runs on GUI mode changes, selection end and a set of setting changes.
 * It hides the bar in paint mode, shows either the start or the stop recording button to match
 * TTData, and sizes the bar to fill the width left over by the fixed button area and the deck. The
 * recording start time kept here blocks stop taps during the first second of a recording.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;





public class TTGuiPanelMeta : TTGuiControl
{

	TTGUI itsGui;
	TTData itsData;
    TTGuiMenuManager itsMenuManager;


    public TTGuiButton itsButtonStartRecording;
    public TTGuiButton itsButtonStopRecording;
    public TTGuiButton itsButtonMainMenu;
    public TTGuiButton itsButtonNetwork;
    public TTGuiButton itsButtonFullscreen;
	public TTGuiButton itsButtonCaptureScreenshot;


    public TTGuiButton itsButtonBackground;

    public GameObject itsPanelMeta;
    public GameObject itsPanelMetaLine;


    /// <summary>
    /// Set when TTData reports a recording start, and read by the stop handler.
    /// </summary>
    float itsVideoRecordingStartTime;



    public override void StartInternal()
    {
        base.StartInternal();

		itsGui = KGFAccessor.GetObject<TTGUI>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsData.EventSelectEnd += HandleEventSelectEnd;
		itsData.EventRecordingStart += HandleEventRecordingStart;
		itsData.EventRecordingStop += HandleEventRecordingStop;
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        itsButtonMainMenu.EventTap += HandleButtonMainMenuTap;
        itsButtonNetwork.EventTap += HandleButtonNetworkTap;
		itsButtonFullscreen.EventTap += HandleEventButtonFullscreenTap;
        itsButtonCaptureScreenshot.EventTap += HandleEventButtonCaptureScreenshotTap;
        itsButtonBackground.EventTap += HandleButtonBackgroundTap;
        itsButtonStartRecording.EventTap += HandleEventButtonStartRecording;
        itsButtonStopRecording.EventTap += HandleEventButtonStopRecording;
    }




    void HandleButtonBackgroundTap(object theObject, PointerEventData theData)
    {
        itsMenuManager.CloseAll();
        // Closes every menu before opening the background menu, so only that one is left open.
        itsMenuManager.OpenMenuBackground(true);
    }

    void HandleEventButtonStartRecording(object theObject,  PointerEventData theData)
    {
        itsData.SetRecordingStart();
    }


    public void HandleEventButtonStopRecording(object theObject, PointerEventData theData)
    {
        // Stop taps within one second of the start are ignored. A recording started at t = 10
        // ignores a tap at 10.6 and stops on a tap at 11.2.
        float theVideoMinimumRecordingTime = 1;
        if (Time.time - itsVideoRecordingStartTime > theVideoMinimumRecordingTime)
        {
            itsData.SetRecordingStop();
        }
    }


    void HandleEventRecordingStart()
    {
        itsButtonStopRecording.gameObject.SetActive(true);
        itsButtonStartRecording.gameObject.SetActive(false);
        // The network button is disabled while recording unless realtime video recording is
        // enabled. On stop it is re-enabled in every case.
        if (!TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording))
        {
            itsButtonNetwork.SetInteractable(false);
        }
        itsVideoRecordingStartTime = Time.time;
    }


    void HandleEventRecordingStop()
    {
        itsButtonStopRecording.gameObject.SetActive(false);
        itsButtonStartRecording.gameObject.SetActive(true);
        itsButtonNetwork.SetInteractable(true);
    }


    void HandleEventButtonCaptureScreenshotTap(object theObject, PointerEventData theData)
	{
		itsData.CaptureScreenshot();
        itsMenuManager.CloseAll();
	}


	void HandleEventButtonAnimatedGifTap(object theObject, PointerEventData theData)
    {
        itsMenuManager.CloseAll();
    }


	void HandleEventButtonFullscreenTap(object theObject, PointerEventData theData)
	{
		itsGui.SetFullscreen(true);
    }



    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);

        // Only these settings affect the bar's visibility or layout. Other setting changes leave
        // it as it is.
        if (arg2 == TTSetting.ShowMeta || arg2 == TTSetting.ShowDeck || arg2 == TTSetting.IsPro || arg2 == TTSetting.PurchasedPro || arg2 == TTSetting.EnableVideoRecording)
        {
            RefreshVisibility();
        }
    }


    void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        RefreshVisibility();
    }


    void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }


    void RefreshVisibility()
    {
        if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsPanelMeta.SetActive(false);
            itsPanelMetaLine.SetActive(false);
        } else
        {
            itsPanelMeta.SetActive(true);
            itsPanelMetaLine.SetActive(true);
        }

        bool visible = true;

        // Exactly one of the two recording buttons is active, depending on whether TTData is
        // recording.
        itsButtonStartRecording.gameObject.SetActive(visible && !itsData.GetRecording());
        itsButtonStopRecording.gameObject.SetActive(visible && itsData.GetRecording());

        // The reference canvas width is the reference height times the screen's aspect ratio. A
        // 16:9 screen with a reference height of 1080 gives 1920.
        float theCanvasInverseFormat = (float)Screen.width / (float)Screen.height;
        float theCanvasDeckWidth = -1;
        float theReferenceCanvasWidth = itsCanvasScaler.referenceResolution.y * theCanvasInverseFormat;
        float theMetaBarWidth = 510;    // 510 px = Full Meta Bar
        if (KGFAccessor.GetObject<TTGuiPanelDecks>().GetIsPanelDeckOpened())
        {
            theCanvasDeckWidth = 169;
        }

        // The bar gets what remains after the 510 px button area and the deck. With the deck open:
        // 1920 - 510 - 169 = 1241. With the deck closed the width is -1, so the result is 1920 -
        // 510 + 1 = 1411.
        float theMetaPanelWidth   = theReferenceCanvasWidth - theMetaBarWidth - theCanvasDeckWidth;
        itsPanelMeta.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, theMetaPanelWidth);
    }




    void HandleButtonMainMenuTap(object theObject, PointerEventData theData)
    {
        itsMenuManager.OpenMenuMain(true);
    }


    void HandleButtonNetworkTap(object theObject, PointerEventData theData)
    {
        itsMenuManager.OpenMenuNetwork(true);
    }
}
