/*
 * Shows discovered network sessions as a list of join buttons, and also lets the user type a
 * server address or name. StartInternal looks up the shared objects and subscribes to the client's
 * found-sessions event, so each change rebuilds the list through RefreshButtons. RefreshButtons
 * destroys the old buttons and clears three dictionaries keyed by the same button before it parses
 * the new broadcasts. A tap on a session button reads those dictionaries and passes an address and
 * a server name to JoinSession; typed input reaches JoinSession once the input panel reports its
 * text. The Photon flag decides which entry button is shown and whether a real IP address is used.
 */
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuNetworkSessions : TTGuiControl
{
    /// <summary>
    /// Holds the broadcast key for each generated button; the non-Photon join path parses this key
    /// as an IP address. The keys are also the set of buttons destroyed on the next refresh.
    /// </summary>
    Dictionary<TTGuiButton, string> itsButtons = new Dictionary<TTGuiButton, string>();
    /// <summary>
    /// Build number parsed from the broadcast, or 0 for a message without separators; the LAN join
    /// path compares it with the local build number.
    /// </summary>
    Dictionary<TTGuiButton, int> itsBuildNumbers = new Dictionary<TTGuiButton, int>();
    /// <summary>
    /// Server name with trailing NUL characters trimmed; it is passed to JoinSession.
    /// </summary>
    Dictionary<TTGuiButton, string> itsServerNames = new Dictionary<TTGuiButton, string>();

    TTNetworkClient itsNetworkClient;
    TTGuiSpriteManager itsSpriteManager;
    /// <summary>
    /// StartInternal does not look this up, so it must be assigned from outside. Its
    /// itsEnablePhoton flag switches every handler here between online and LAN behaviour.
    /// </summary>
    public PhotonManager itsPhotonManager;
    TTFileIO itsFileIO;
    TTGuiMenuManager itsPanelTop;
    TTGUI itsTTGui;

    public TTGuiButton itsButtonHeader;
    public TMPro.TMP_Text itsButtonHeaderLabel;
    public TTGuiButton itsButtonEnterIP;
    public TTGuiButton itsButtonEnterServerName;
    public TTGuiButton itsButtonRefresh;
    public TTGuiControl itsSearchingForSession;
    public RectTransform itsContainer;
    public TTGuiButton itsButtonTemplate;
    bool itsAllowButtonRefresh = false;

    /// <summary>
    /// Must run before OnEnable can fill the list, because OnEnable only calls RefreshButtons once
    /// itsNetworkClient has been assigned here.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();

        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventFoundSessionsChanged += HandleEventFoundSessionsChanged;
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsPanelTop = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsButtonHeader.EventTap += HandleEventButtonHeaderTap;
        itsButtonEnterIP.EventTap += HandleEventButtonEnterIPTap;
        itsButtonEnterServerName.EventTap += HandleEventButtonEnterIPTap; // same thig handler works for both buttons
        itsButtonRefresh.EventTap += HandleEventButtonRefresh;
    }

    /// <summary>
    /// Rebuilds from the client's current session list on every reported change, so the menu
    /// follows discovery without any user action.
    /// </summary>
    void HandleEventFoundSessionsChanged()
    {
        RefreshButtons(itsNetworkClient.GetFoundSessions());
    }

    void HandleEventButtonHeaderTap(object theObject, PointerEventData theData)
    {
        // Discovery is stopped before returning to the network menu, so it does not keep running
        // behind another menu.
        itsNetworkClient.StopDiscovery();
        itsPanelTop.OpenMenuNetwork(true);
    }

    /// <summary>
    /// Subscribes to the shared input panel each time it opens, and
    /// HandleEventPanelInputFinishedInput unsubscribes again, so one entry leads to one join
    /// attempt. The panel is prefilled with the last stored value, or with a default on first use.
    /// </summary>
    void HandleEventButtonEnterIPTap(object theObject, PointerEventData theData)
    {
        itsPanelTop.CloseAll();
        TTGuiPanelInput panelInputString = KGFAccessor.GetObject<TTGuiPanelInput>();
        panelInputString.EventFinishedInput += HandleEventPanelInputFinishedInput;
        string ipString;
        if (itsPhotonManager.itsEnablePhoton)
        {
            string text = KGF.GetText.GetTranslation("Enter server name...");
            ipString = PlayerPrefs.GetString("ServerNameInput", "New Server");
            panelInputString.Open(itsSpriteManager.GetSpritePerson(), ipString, "M_EnterServerName", "M_EnterServerName", true);

        }
        else
        {
            string text = KGF.GetText.GetTranslation("Enter server ip...");
            ipString = PlayerPrefs.GetString("lastipadress", "127.0.0.0");
            panelInputString.Open(itsSpriteManager.GetSpritePerson(), ipString, "M_EnterIP", "M_EnterIP", true);
        }
    }

    void HandleEventButtonRefresh(object theObject, PointerEventData theData)
    {
        itsAllowButtonRefresh = true;
        RefreshButtons(itsNetworkClient.GetFoundSessions());
    }

    void HandleEventPanelInputFinishedInput(string theText)
    {
        TTGuiPanelInput panelInputString = KGFAccessor.GetObject<TTGuiPanelInput>();
        // Unsubscribes first so the handler does not pile up across repeated openings of the
        // panel.
        panelInputString.EventFinishedInput -= HandleEventPanelInputFinishedInput;
        if (itsPhotonManager.itsEnablePhoton)
        {
            PlayerPrefs.SetString("ServerNameInput", theText);
            itsNetworkClient.JoinSession(System.Net.IPAddress.Any, theText);
        }
        else
        {
            System.Net.IPAddress address;
            if (System.Net.IPAddress.TryParse(theText, out address))
            {
                PlayerPrefs.SetString("lastipadress", theText);
                itsNetworkClient.JoinSession(address, theText);
            }
        }
    }

    void OnDisable()
    {
        // OnDisable can run before StartInternal has assigned the client, hence the null check.
        if (itsNetworkClient != null)
        {
            itsNetworkClient.StopFindingSessions();
        }
    }

    /// <summary>
    /// A null argument clears the list and leaves only the fixed controls. Each value is split on
    /// ';'. One part is the device's own server, with build 0 and the whole value as its name.
    /// Three or more parts take parts[1] as the build and parts[2] as the name, so "x;42;Stage"
    /// gives build 42 and name "Stage". Two parts, or a build that is not an integer, skip the
    /// entry.
    /// </summary>
    public void RefreshButtons(Dictionary<string, string> theBroadcastMessages)
    {
        // The old button objects are destroyed before the dictionaries are cleared, because the
        // dictionaries hold the only references to them.
        foreach (var item in itsButtons.Keys)
        {
            Destroy(item.gameObject);
        }
        itsButtons.Clear();
        itsBuildNumbers.Clear();
        itsServerNames.Clear();

        // The indicator is moved to the top first, so the fixed sibling indices used below place
        // the new buttons after it. Each new button goes to the same index, so later entries
        // appear above earlier ones.
        itsSearchingForSession.GetRectTransform().SetAsFirstSibling();

        if (itsPhotonManager.itsEnablePhoton)
        {
            itsButtonEnterIP.gameObject.SetActive(false);
            itsButtonEnterServerName.gameObject.SetActive(true); // because its quite hard to tell others the ip of their server on phone

        }
        else
        {
            itsButtonEnterIP.gameObject.SetActive(true);
            itsButtonEnterServerName.gameObject.SetActive(false); // because its quite hard to tell others the ip of their server on phone

        }


        int i = 1;
        if (itsPhotonManager.itsEnablePhoton && theBroadcastMessages != null)
        {
            foreach (KeyValuePair<string, string> kvp in theBroadcastMessages)
            {
                if (kvp.Value == null)
                {
                    continue;
                }

                string[] parts = kvp.Value.Split(';');

                string buildNumber = "";
                string serverName = "";
                if (parts.Length == 1) // our own server
                {
                    buildNumber = "0";
                    serverName = kvp.Value;
                }
                else if (parts.Length >= 3) // receiving one
                {
                    buildNumber = parts[1];
                    serverName = parts[2];
                }
                else
                {
                    continue;
                }

                int buildNumberValue;
                if (!int.TryParse(buildNumber, out buildNumberValue))
                {
                    continue;
                }

                // The clone is initialised directly before its tap event is subscribed and it
                // joins the layout.
                TTGuiButton ttButton = Instantiate<TTGuiButton>(itsButtonTemplate);
                ttButton.StartInternal();
                ttButton.gameObject.SetActive(true);
                ttButton.EventTap += HandleEventButtonSessionJoinReleased;

                ttButton.SetText(serverName);

                i++;
                RectTransform rectTransform = ttButton.gameObject.GetComponent<RectTransform>();
                // Passing false keeps the template's local layout values instead of its world
                // position.
                rectTransform.SetParent(itsContainer, false);
                rectTransform.SetSiblingIndex(1);
                rectTransform.SetLPZ(0.0f);

                // Every button is a fresh clone, so these Add calls cannot collide with an
                // existing key.
                itsButtons.Add(ttButton, kvp.Key);
                itsBuildNumbers.Add(ttButton, buildNumberValue);
                itsServerNames.Add(ttButton, serverName.Trim('\0'));
            }
        }
        else if (theBroadcastMessages != null)
        {
            foreach (KeyValuePair<string, string> kvp in theBroadcastMessages)
            {
                if (kvp.Value == null)
                {
                    continue;
                }

                string[] parts = kvp.Value.Split(';');

                string buildNumber = "";
                string serverName = "";
                if (parts.Length == 1) // our own server
                {
                    buildNumber = "0";
                    serverName = kvp.Value;
                }
                else if (parts.Length >= 3) // receiving one
                {
                    buildNumber = parts[1];
                    serverName = parts[2];
                }
                else
                {
                    continue;
                }

                int buildNumberValue;
                if (!int.TryParse(buildNumber, out buildNumberValue))
                {
                    continue;
                }

                TTGuiButton ttButton = Instantiate<TTGuiButton>(itsButtonTemplate);
                ttButton.StartInternal();
                ttButton.gameObject.SetActive(true);
                ttButton.EventTap += HandleEventButtonSessionJoinReleased;

                ttButton.SetText(serverName);

                i++;
                RectTransform rectTransform = ttButton.gameObject.GetComponent<RectTransform>();
                rectTransform.SetParent(itsContainer, false);
                rectTransform.SetSiblingIndex(2);
                rectTransform.SetLPZ(0.0f);

                itsButtons.Add(ttButton, kvp.Key);
                itsBuildNumbers.Add(ttButton, buildNumberValue);
                itsServerNames.Add(ttButton, serverName.Trim('\0'));
            }
        }

        // The header goes back to the top after the buttons are inserted, so it stays first in the
        // container.
        itsButtonHeader.GetRectTransform().SetAsFirstSibling();

        itsAllowButtonRefresh = false;
    }

    /// <summary>
    /// Taps from anything not in itsButtons are ignored. On LAN, a build mismatch blocks the join
    /// with a red message unless IgnoreNetworkVersionCheck is set; for example, server build 41
    /// against local build 42 shows the message. Photon skips the check. The menu closes after any
    /// known button is tapped.
    /// </summary>
    void HandleEventButtonSessionJoinReleased(object theObject, PointerEventData theData)
    {
        TTGuiButton obj = theObject as TTGuiButton;
        if (itsButtons.ContainsKey(obj))
        {
            string ipAdressString = itsButtons[obj];
            if (itsBuildNumbers[obj] != itsFileIO.GetBuildNumber() && !TTGlobals.GetSetting(TTSetting.IgnoreNetworkVersionCheck, 0) && !itsPhotonManager.itsEnablePhoton)
            {
                TTGuiMessageSystem.AddMessageStatic(new TTGuiMessage()
                {
                    itsMessage = "MSG_ServerDifferentVersion",
                    itsTexture = itsSpriteManager.itsSpriteWlan.texture
                }, false, TTSceneGraphColorManager.itsColorRed);
            }
            else if (itsPhotonManager.itsEnablePhoton)
            {
                itsNetworkClient.JoinSession(System.Net.IPAddress.Any, itsServerNames[obj]);
            }
            else
            {
                // IPAddress.Parse throws a FormatException if the stored broadcast key is not an
                // address.
                itsNetworkClient.JoinSession(System.Net.IPAddress.Parse(ipAdressString), itsServerNames[obj]);
            }
            itsPanelTop.CloseAll();

        }
    }

    /// <summary>
    /// Clears the list on every opening, once the client is known, and relabels the header for
    /// online or local joining.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (itsNetworkClient != null)
        {
            RefreshButtons(null);
        }

        itsAllowButtonRefresh = true;

        if (itsPhotonManager.itsEnablePhoton)
        {
            itsButtonHeaderLabel.text = LocalizationManager.GetLocalizedString("M_JoinOnlineSession");
        }
        else
        {
            itsButtonHeaderLabel.text = LocalizationManager.GetLocalizedString("M_JoinLocalSession");
        }
    }
}
