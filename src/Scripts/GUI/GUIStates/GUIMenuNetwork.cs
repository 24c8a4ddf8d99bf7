/*
 * Drives the network menu, which shows either an exit button, a stop button, or start and find
 * buttons depending on the connection state, plus one generated button for each other connected
 * client. StartInternal resolves the shared services through KGFAccessor and subscribes to button,
 * session and client-list events. A received client list is stored in itsClientIds as
 * comma-separated "ip;name;sync" entries, and UpdateButtonStates then destroys and rebuilds the
 * client buttons from it. Session start, stop, join and leave events only switch the region
 * button. OnEnable drops the stored list, asks a connected client for a fresh one, and refreshes
 * the labels and buttons.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Localization.Components;

public class TTGuiMenuNetwork : TTGuiControl
{

    /// <summary>
    /// Input panel opened for editing the network name; HandleButtonSessionNameReleased subscribes
    /// to its finished event.
    /// </summary>
    private TTGuiPanelInput itsPanelInput = null;
    private TTGuiMessageSystem itsMessageSystem = null;
    private TTIAPManager itsIAPManager;
    private TTGuiMenuManager itsMenuManager = null;
    private TTGuiSpriteManager itsSpriteManager = null;
    private TTTCPServer itsTCPServer = null;

    public TTGuiControl itsHeader;
    public TTGuiButton itsButtonRegion;
    public TTGuiButton itsButtonSessionName;
    public TTGuiButton itsButtonStartSession;
    public TTGuiButton itsButtonStopSession;
    public TTGuiButton itsButtonFindSessions;
    public TTGuiButton itsButtonExitSession;
    public TTGuiButton itsButtonUserNameTemplate;

    private TTNetwork itsNetwork = null;
    private TTNetworkClient itsNetworkClient = null;
    private TTNetworkServer itsNetworkServer = null;
    public PhotonManager itsPhotonManager = null;

    public GameObject itsIconPro;
    public Transform itsButtonContainer;
    public UnityEngine.UI.LayoutElement itsScrollview;

    /// <summary>
    /// Maps each generated client button to the raw "ip;name;sync" entry it was built from;
    /// UpdateButtonStates destroys and clears all of them on every rebuild.
    /// </summary>
    private Dictionary<TTGuiButton, String> itsButtons = new Dictionary<TTGuiButton, String>();

    /// <summary>
    /// Until this runs, itsNetwork and itsNetworkClient stay null, which is why OnEnable and
    /// UpdateButtonStates check them before use.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();

        itsButtonRegion.EventTap += HandleButtonRegionTap;

        itsButtonSessionName.EventReleased += HandleButtonSessionNameReleased;

        itsButtonStartSession.EventReleased += HandleButtonStartSessionReleased;

        itsButtonStopSession.EventReleased += HandleButtonStopSessionReleased;

        itsButtonFindSessions.EventReleased += HandleButtonFindSessionsReleased;

        itsButtonExitSession.EventReleased += HandleButtonExitSessionReleased;

        itsPanelInput = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsMenuManager = (TTGuiMenuManager)KGFAccessor.GetObject<TTGuiMenuManager>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetwork.EventNetworkNameChanged += HandleNetworkIDChanged;
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedClientList += HandleEventReceivedClientList;
        itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();
        itsNetworkClient.EventReceivedClientNameChanged += HandleEventReceivedClientNameChanged;
        itsNetworkServer.EventSessionStarted += HandleSessionStart;
        itsNetworkServer.EventStopSession += HandleSessionStop;

        itsTCPServer = KGFAccessor.GetObject<TTTCPServer>();
        itsNetworkClient.EventJoinedSessionWithInfo += HandleEventJoinedSession;
        itsNetworkClient.EventLeftSessionWithInfo += HandleEventLeftSession;
    }

    /// <summary>
    /// Stopping or leaving a session shows the region button again, while starting or joining one
    /// hides it, so a region can only be picked while no session runs.
    /// </summary>
    private void HandleSessionStop(bool isOnlineSession)
    {
        HandleRegionButton(isOnlineSession, true);
    }

    private void HandleSessionStart(bool isOnlineSession)
    {
        HandleRegionButton(isOnlineSession, false);
    }

    private void HandleEventJoinedSession(bool isOnlineSession, TTNetwork.eNetworkType networkType)
    {
        HandleRegionButton(isOnlineSession, false);
    }

    private void HandleEventLeftSession(bool isOnlineSession)
    {
        HandleRegionButton(isOnlineSession, true);
    }

    /// <summary>
    /// For online sessions the button stays visible but becomes non-interactive and loses its right
    /// icon; for local sessions the whole object is activated or deactivated.
    /// </summary>
    private void HandleRegionButton(bool isOnlineSession, bool showRegionButton)
    {
      if (isOnlineSession)
        {
            itsButtonRegion.SetInteractable(showRegionButton);
            itsButtonRegion.ShowIconRight(showRegionButton);
        }
      else
        {
            itsButtonRegion.gameObject.SetActive(showRegionButton);
        }
    }

    private void HandleEventReceivedClientNameChanged(String ip, String name)
    {

        // No client list has arrived since the last OnEnable, so there is nothing to rename.
        if (itsClientIds == null)
        {
            return;
        }

        for (int i = 0; i < itsClientIds.Length; i++)
        {
            if (itsClientIds[i].Contains(ip))
            {
                String[] stringToParse = itsClientIds[i].Split(";");
                String newClientInfo = stringToParse[0] + ";" + name + ";" + stringToParse[2];
                itsClientIds[i] = newClientInfo;
            }
        }

        UpdateButtonStates();
    }

    /// <summary>
    /// The Pro icon is shown only while the PurchasedPro setting is not set, and nothing changes
    /// when no IAP manager was found.
    /// </summary>
    private void UpdateIconPro()
    {
        if (itsIAPManager == null)
        {
            return;
        }

        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            itsIconPro.SetActive(false);
        }
        else
        {
            itsIconPro.SetActive(true);
        }
    }

    public void HandleButtonRegionTap(System.Object sender, PointerEventData theData)
    {
        itsMenuManager.OpenMenuNetworkRegion(true);
    }

    /// <summary>
    /// Each tap adds one subscription, and the handler removes it after the first finished input,
    /// so one entry updates the name once; the panel opens prefilled with the current network name.
    /// </summary>
    public void HandleButtonSessionNameReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPanelInput.EventFinishedInput += HandleEventPanelInputFinishedInput;
        String value = KGF.GetText.GetTranslation("Enter your name...");
        itsPanelInput.Open(itsSpriteManager.GetSpritePerson(), itsNetwork.GetNetworkName(), "M_EnterServerName", "M_EnterServerName", true);
    }

    private void HandleEventPanelInputFinishedInput(string theString)
    {
        itsNetwork.SetNetworkName(theString);
        itsPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
    }

    [SerializeField] private TMP_Text _networkIDLabel;
    /// <summary>
    /// Runs on TTNetwork's name-changed event and directly from OnEnable, and writes the plain
    /// network name to the label.
    /// </summary>
    private void HandleNetworkIDChanged()
    {

        if (itsNetwork != null)
        {
            String value = KGF.GetText.GetTranslation("My name is ");
            value = value + "<color=#" + TTSceneGraphColorManager.itsColorUser + "> " + itsNetwork.GetNetworkName() + " </color>";

            _networkIDLabel.text = itsNetwork.GetNetworkName();
        }
    }

    /// <summary>
    /// Result of splitting the last received client list; null means no list is known yet.
    /// </summary>
    private String[] itsClientIds;

    [SerializeField] private TMP_Text _regionLabel;

    /// <summary>
    /// The list is comma-separated, and UpdateButtonStates later splits each entry on ';' into ip,
    /// name and sync flag.
    /// </summary>
    private void HandleEventReceivedClientList(String theClientList)
    {
        itsClientIds = theClientList.Split(',');
        Debug.Log("HandleEventReceivedClientList: " + theClientList);

        UpdateButtonStates();
    }

    private void HandleButtonStartSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
       itsMenuManager.OpenMenuNetworkSessionCreate(true);
    }

    private void HandleEventYes() {

    }

    private void HandleEventNo() { }

    /// <summary>
    /// forceRefresh makes UpdateButtonStates treat the session as stopped at once and skip every
    /// client button, so Start and Find show before networking reports the stop.
    /// </summary>
    private void HandleButtonStopSessionReleased(TTGuiButton theButton, PointerEventData theData) {

        itsNetworkServer.StopSession();
        UpdateButtonStates(forceRefresh: true); //wait for photon or other networking events
        
    }

    private void HandleButtonFindSessionsReleased(TTGuiButton theButton, PointerEventData theData) {

        itsMenuManager.OpenMenuNetworkSessionPreJoint(true);
    }

    private void HandleButtonExitSessionReleased(TTGuiButton theButton, PointerEventData theData) {

        // Leaves the session and then reopens this menu through the menu manager.
        itsNetworkClient.ExitSession(true);
        itsMenuManager.OpenMenuNetwork(true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Clearing the list hides old client buttons until the requested list arrives through
        // HandleEventReceivedClientList.
        itsClientIds = null;

        if(itsNetworkClient != null)
        {
            if (itsNetworkClient.GetIsConnected())
            {
                itsNetworkClient.SendRequestConnectedClientIDs();
            }

            LocalizeRegionText();
        }
       
        UpdateButtonStates();
        UpdateIconPro();
        HandleNetworkIDChanged();
    }

    private void LocalizeRegionText()
    {
        // the user selected server region has different names in photon,
        // so we have to map our photon keys to the actual readable strings
        var regionKey = LocalizationManager.MapServerRegionToKey(TTGlobals.GetRegion());

        // The region key is handed to the label's LocalizeStringEvent, which shows the translated
        // text for that entry.
        _regionLabel.GetComponent<LocalizeStringEvent>().SetEntry(regionKey);
    }

    /// <summary>
    /// Rebuilds the whole menu: the old client buttons are destroyed, all four session buttons are
    /// hidden, the matching ones are shown again, and the client list is regenerated.
    /// </summary>
    private void UpdateButtonStates(bool forceRefresh = false)
    {
        if(itsNetwork == null)
        {
            return;
        }

        //Destroy old buttons
        foreach (KeyValuePair<TTGuiButton, String> aButton in itsButtons)
        {
            Destroy(aButton.Key.gameObject);
        }
        itsButtons.Clear();

        // Hide all, maybe show one by one.
        itsButtonStartSession.gameObject.SetActive(false);
        itsButtonStopSession.gameObject.SetActive(false);
        itsButtonFindSessions.gameObject.SetActive(false);
        itsButtonExitSession.gameObject.SetActive(false);

        // A connected client gets only the Exit button, while host and idle states fall through to
        // the Start/Stop choice below.
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient && itsNetworkClient.GetIsConnected())
        {
            itsButtonExitSession.gameObject.SetActive(true);
            itsButtonExitSession.GetRectTransform().SetAsFirstSibling();
        }
        else
        {
            bool isRunningASession = itsNetworkClient.GetIsConnected();

            if(forceRefresh)
            {
                isRunningASession = false;
            }

            // with photon enabled, the photon connection decides whether a session is running
            if ( itsPhotonManager != null && itsPhotonManager.itsEnablePhoton)
            {
                // When Photon is enabled, its connection state replaces both the client state and
                // forceRefresh.
                isRunningASession = itsPhotonManager.GetIsConnected();
            }

            if (isRunningASession)
            {
                itsButtonStopSession.gameObject.SetActive(true);
                itsButtonStopSession.GetRectTransform().SetAsFirstSibling();
            }
            else
            {
                itsButtonStartSession.gameObject.SetActive(true);
                itsButtonStartSession.GetRectTransform().SetAsFirstSibling();
                itsButtonFindSessions.gameObject.SetActive(true);
                itsButtonFindSessions.GetRectTransform().SetAsFirstSibling();
            }
        }

        // The scrollview stays hidden unless at least one button for another client gets created.
        itsScrollview.gameObject.SetActive(false);
        if (itsClientIds != null && itsNetworkClient.GetIsConnected())
        {
            // Allows 125 units per entry minus one for this device's own entry. With 6 entries the
            // content height is 625 and the minimum height is capped at 500, so the view scrolls.
            float height = (itsClientIds.Length - 1) * 125;
            float minHeight = height;

            if (minHeight > 500)
            {
                minHeight = 500;
            }

            itsScrollview.minHeight = minHeight;
            itsButtonContainer.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0f, height);

            //Add new Client Buttons
            foreach (String theClientInfo in itsClientIds)
            {
                // Each entry needs three ';' fields, and bool.Parse throws on a third field other
                // than "True" or "False", ignoring case.
                String[] stringToParse = theClientInfo.Split(';');
                String ip = stringToParse[0];
                String name = stringToParse[1];
                bool sync = bool.Parse(stringToParse[2]);

                // Skips this device's own entry, and with forceRefresh every entry is skipped.
                if (itsNetworkClient.GetIP() == ip || forceRefresh)
                {
                    //Rejects own IP
                    continue;
                }

                // The template clone is activated and initialised with StartInternal before its
                // text and parent are set.
                TTGuiButton clientButton = GameObject.Instantiate(itsButtonUserNameTemplate);
                clientButton.gameObject.SetActive(true);
                clientButton.StartInternal();
                clientButton.gameObject.SetActive(true);

                String text = "<color=#" + TTSceneGraphColorManager.itsColorOthers + ">" + name + "</color>";
                clientButton.SetText(text);
                RectTransform transform = clientButton.gameObject.GetComponent<RectTransform>();
                transform.SetParent(itsButtonContainer, false);
                // Each new button moves to the front of the container, so the buttons appear in
                // reverse order of the list entries.
                transform.SetAsFirstSibling();
                transform.SetLPZ(0.0f);

                itsButtons.Add(clientButton, theClientInfo);
           }

            if (itsButtons.Count > 0)
            {
                itsScrollview.gameObject.SetActive(true);
            }
        }

        // Each SetAsFirstSibling moves its transform to the front, so the last call wins: among
        // shared siblings the header comes first, then session name, region and the scrollview.
        this.itsScrollview.gameObject.GetComponent<RectTransform>().SetAsFirstSibling();
        itsButtonRegion.GetRectTransform().SetAsFirstSibling();
        itsButtonSessionName.GetRectTransform().SetAsFirstSibling();
        itsHeader.GetRectTransform().SetAsFirstSibling();
    }
}
