/*
 * Main player menu for editing the network name, starting, stopping or resuming a hosted session,
 * and opening settings. A hidden debug menu opens after three taps on the version label.
 * UpdateButtonStates picks the visible buttons from the network type; it runs on every enable and
 * after a stop, because the menu stays open then. StartInternal builds the version string that
 * OnEnable later writes into the label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Photon.Pun;
using UnityEngine.UI;

public class TTGuiMenuPlayer : TTGuiControl
{
    public bool itsEnableDebugMenu;

    TTGuiPanelInput itsPanelInput;
    TTGuiMenuManager itsMenuManager;
    TTGuiSpriteManager itsSpriteManager;
    TTGUI itsTTGui;
    TTFileIO itsFileIO;
    TTSceneGraph itsSceneGraph;

    public TTGuiControl itsHeader;

    public TTGuiButton itsButtonSessionName;
    public TTGuiButton itsButtonStartSession;
    public TTGuiButton itsButtonStopSession;
    public TTGuiButton itsButtonResumeSession;
    public TTGuiButton itsButtonSettings;
    public TTGuiButton itsButtonVersion;
    public Text itsLabelVersion;

    TTNetwork itsNetwork;
    TTNetworkServer itsNetworkServer;

    /// <summary>
    /// Holds the version followed by " b" and the build number; if the version is "3.0" and the
    /// build is 57, this becomes "3.0 b57".
    /// </summary>
    string itsVersion = "0";

    /// <summary>
    /// Counts taps on the version button. The third tap opens the debug menu when
    /// itsEnableDebugMenu is set, and the count resets to 0 either way.
    /// </summary>
    int itsButtonVersionCounter = 0;

    public override void StartInternal()
    {
        base.StartInternal();

        itsButtonSessionName.EventReleased += HandleButtonSessionNameReleased;
        itsButtonStartSession.EventReleased += HandleButtonStartSessionReleased;
        itsButtonStopSession.EventReleased += HandleButtonStopSessionReleased;
        itsButtonResumeSession.EventReleased += HandleButtonResumeSessionReleased;
        itsButtonSettings.EventReleased += HandleButtonSettingsReleased;
        itsButtonVersion.EventReleased += HandleButtonVersionEventReleased;

        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsPanelInput = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();

        string version = "";
        version += itsFileIO.GetVersion();
        version += " b" + itsFileIO.GetBuildNumber();
        itsVersion = version;

        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();


    }

    /// <summary>
    /// Subscribes and then opens the shared panel prefilled with the current network name. The
    /// handler stores the result and unsubscribes, so each opening applies one name.
    /// </summary>
    public void HandleButtonSessionNameReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPanelInput.EventFinishedInput += HandleEventPanelInputFinishedInput;
        string text = KGF.GetText.GetTranslation("Enter your name...");
        itsPanelInput.Open(itsSpriteManager.GetSpritePerson(), itsNetwork.GetNetworkName(), "M_EnterServerName", "M_EnterServerName", true);
    }

    void HandleEventPanelInputFinishedInput(string theString)
    {
        itsNetwork.SetNetworkName(theString);
        itsPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
    }

    /// <summary>
    /// Removes all scene graph nodes before the server starts, so the session begins with an empty
    /// scene, then closes the menus and leaves fullscreen.
    /// </summary>
    private void HandleButtonStartSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsSceneGraph.DeleteAllSceneGraphNodes();
        itsNetworkServer.StartSession();
        itsMenuManager.CloseAll();
        itsTTGui.SetFullscreen(false);
    }

    private void HandleButtonStopSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsNetworkServer.StopSession();
        UpdateButtonStates();
    }

    private void HandleButtonResumeSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.CloseAll();
        itsTTGui.SetFullscreen(false);
    }

    private void HandleButtonSettingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuPlayerSettings(true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A set itsMenuManager shows that StartInternal has run and itsVersion is built; before
        // that the label keeps its current text.
        if (itsMenuManager != null)
        {
            itsLabelVersion.text = itsVersion;
        }

        UpdateButtonStates();
    }
    
    void HandleButtonVersionEventReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsButtonVersionCounter++;
        if (itsButtonVersionCounter == 3)
        {
            if (itsEnableDebugMenu)
            {
                itsMenuManager.OpenMenuDebug(true);
            }
            itsButtonVersionCounter = 0;
        }
    }

    /// <summary>
    /// A host sees stop and resume; every other network type sees name and start; settings stay
    /// visible in both cases. If no network object exists yet, nothing changes.
    /// </summary>
    void UpdateButtonStates()
    {
        if (itsNetwork != null)
        {
            if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
            {
                itsButtonSessionName.gameObject.SetActive(false);
                itsButtonStartSession.gameObject.SetActive(false);
                itsButtonStopSession.gameObject.SetActive(true);
                itsButtonResumeSession.gameObject.SetActive(true);
                itsButtonSettings.gameObject.SetActive(true);
            }
            else
            {
                itsButtonSessionName.gameObject.SetActive(true);
                itsButtonStartSession.gameObject.SetActive(true);
                itsButtonStopSession.gameObject.SetActive(false);
                itsButtonResumeSession.gameObject.SetActive(false);
                itsButtonSettings.gameObject.SetActive(true);
            }
        }
    }
}
