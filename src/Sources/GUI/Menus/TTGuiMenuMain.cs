using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class TTGuiMenuMain : TTGuiControl
{
    public bool itsEnableDebugMenu;

    TTIAPManager    itsIAPManager;
    TTFileIO        itsFileIO;
    TTGuiMenuManager   itsMenuManager;
    TTData itsData;
    TTVideoRecorderAVPro itsVideoRecorder;
    TTGuiSpriteManager itsSpriteManager;

    public TTGuiButton itsButtonHeader;

    public TTGuiButton itsButtonCanvasFormat;
    public TTGuiButton itsButtonGraphicsSettings;
    public TTGuiButton itsButtonUserInterface;
    public TTGuiButton itsButtonDesktopSettings;

    public TTGuiButton itsButtonStartNdi;
    public TTGuiButton itsButtonStopNdi;

    public TTGuiButton itsButtonStartSpout;
    public TTGuiButton itsButtonStopSpout;

    public TTGuiButton itsButtonStartSyphon;
    public TTGuiButton itsButtonStopSyphon;

    public TTGuiButton itsButtonAbout;
    public TTGuiButton itsButtonQuit;
    public TTGuiButton itsButtonVersion;

    public Sprite itsSpritePro;
    public Sprite itsSpriteBasic;

    public Image itsImageVersion;
    public Text itsLabelVersion;

    int itsButtonVersionCounter;

    string itsVersion = "0";

    public override void StartInternal()
    {
        base.StartInternal();

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        itsVideoRecorder = KGFAccessor.GetObject<TTVideoRecorderAVPro>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsData = KGFAccessor.GetObject<TTData>();

        string temp = "";
        temp += itsFileIO.GetVersion();
        temp += " b";
        temp += itsFileIO.GetBuildNumber();
        itsVersion = temp;

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;

        itsButtonCanvasFormat.EventReleased += HandleButtonCanvasFormatReleased;
        itsButtonGraphicsSettings.EventReleased += HandleButtonGraphicsSettingsReleased;
        itsButtonUserInterface.EventReleased += HandleButtonUserInterfaceReleased;
        itsButtonDesktopSettings.EventReleased += HandleButtonCaptureSettingsReleased;

        itsButtonStartNdi.EventTap += HandleEventButtonStartNdi;
        itsButtonStopNdi.EventTap += HandleEventButtonStopNdi;

        itsButtonStartSpout.EventTap += HandleEventButtonStartSpout;
        itsButtonStopSpout.EventTap += HandleEventButtonStopSpout;

        itsButtonStartSyphon.EventTap += HandleEventButtonStartSyphon;
        itsButtonStopSyphon.EventTap += HandleEventButtonStopSyphon;

        itsButtonAbout.EventReleased += HandleEventButtonAboutReleased;

        itsButtonVersion.EventReleased += HandleButtonVersionEventReleased;

        itsData.EventVideoSharingStart += HandleEventVideoSharingStart;
        itsData.EventVideoSharingStop += HandleEventVideoSharingStop;

        itsVideoRecorder.OnRecordingStart += HandleEventRecordingStart;
        itsVideoRecorder.OnRecordingEnd += HandleEventRecordingEnd;

        itsButtonQuit.gameObject.SetActive(true);
        itsButtonQuit.EventReleased += HandleButtonQuitReleased;

        // Apple does not support Spout.
        itsButtonStartSpout.gameObject.SetActive(false);
        itsButtonStartNdi.gameObject.SetActive(true);
        itsButtonStartSyphon.gameObject.SetActive(true);
    }

    void HandleEventRecordingEnd()
    {
        itsButtonGraphicsSettings.SetInteractable(true);
        itsButtonGraphicsSettings.enabled = true;
    }

    void HandleEventRecordingStart()
    {
        itsButtonGraphicsSettings.SetInteractable(false);
        itsButtonGraphicsSettings.enabled = false;
    }

    void HandleButtonQuitReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuYesNo(true, "M_AreYouSureQuit", HandleQuitYes, HandleQuitNo, true);
    }

    void HandleQuitYes()
    {
        // Application.Quit() does not work in the editor so
        // UnityEditor.EditorApplication.isPlaying need to also be set to false.

        #if UNITY_EDITOR
                    UnityEditor.EditorApplication.isPlaying = false;
        #else
                    Application.Quit();
        #endif
    }

    void HandleQuitNo()
    {
        itsMenuManager.OpenMenuMainDelayed();
    }

    void HandleButtonCanvasFormatReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (KGFAccessor.GetObject<TTNetwork>().GetNetworkType() == TTNetwork.eNetworkType.eClient)
        {
            TTGuiMessageSystem.AddMessageStatic("MSG_CannotChangeCanvasSizeClient",false,"");
            return;
        }
        itsMenuManager.OpenMenuGraphicsSettingsCanvasFormat(true);
    }

    void HandleButtonCaptureSettingsReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        if (itsVideoRecorder.GetIsRecording() == true)
        {
            TTGuiMessage msg = new TTGuiMessage();
            msg.itsMessage = KGF.GetText.GetTranslation("VIDEO_RECORDING_CANNOT_OPEN_MENU");
            msg.itsDurationStay = 2.0f;
            msg.itsTexture = itsSpriteManager.itsSpriteMessage.texture;
            TTGuiMessageSystem.AddMessageStatic("MSG_SettingsNotAvailableVideoRecording", false, "", 2.0f);
            return;
        }

        itsMenuManager.OpenMenuCaptureSettings(true);
    }

    void HandleEventButtonStartSpout(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStart(false);
    }

    public void HandleEventButtonStopSpout(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStop();
    }

    void HandleEventButtonStartNdi(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStart(true);
    }

    void HandleEventButtonStopNdi(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStop();
    }

    void HandleEventButtonStartSyphon(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStart(false);
    }

    public void HandleEventButtonStopSyphon(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStop();
    }


    void DisableAllButtons()
    {
        itsButtonStopNdi.gameObject.SetActive(false);
        itsButtonStartNdi.gameObject.SetActive(false);

        itsButtonStopSpout.gameObject.SetActive(false);
        itsButtonStartSpout.gameObject.SetActive(false);

        itsButtonStopSyphon.gameObject.SetActive(false);
        itsButtonStartSyphon.gameObject.SetActive(false);
    }

    void HandleEventVideoSharingStart()
    {
        DisableAllButtons();

        if (itsData.GetUseNDI() == true)
        {
            itsButtonStopNdi.gameObject.SetActive(true);
        }
        else
        {
            itsButtonStopSyphon.gameObject.SetActive(true);
        }
    }

    void HandleEventVideoSharingStop()
    {
        DisableAllButtons();
        itsButtonStartSyphon.gameObject.SetActive(true);
        itsButtonStartNdi.gameObject.SetActive(true);
    }

    void HandleButtonGraphicsSettingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuGraphicsSettings(true);
    }

    void HandleButtonUserInterfaceReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuUserInterface(true);
    }

    void HandleEventButtonAboutReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuHelp(true);
    }

    void HandleEventButtonCreditsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuCredits(true);
    }

    void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsIAPManager.GetPurchasedPro() == true)
        {
            TTGlobals.SetSetting(TTSetting.IsPro, itsButtonHeader.GetToggled());
        }
        else
        {
            itsMenuManager.OpenMenuBuy(true);
        }
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);

        if (arg2 == TTSetting.IsPro)
        {
            if (TTGlobals.GetIsPro() == false)
            {
                itsImageVersion.sprite = itsSpriteBasic;
            }
            else
            {
                itsImageVersion.sprite = itsSpritePro;
            }
        }
    }

    void HandleButtonVersionEventReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsButtonVersionCounter++;
        if (itsButtonVersionCounter == 3)
        {
            if (itsEnableDebugMenu == true)
            {
                itsMenuManager.OpenMenuDebug(true);
            }
            itsButtonVersionCounter = 0;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        itsLabelVersion.text = itsVersion;
        itsButtonHeader.SetToggled(TTGlobals.GetSetting(TTSetting.IsPro));
    }
}
