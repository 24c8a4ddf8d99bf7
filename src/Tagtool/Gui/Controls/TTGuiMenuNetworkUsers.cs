/*
 * Lists the other connected users as buttons and sends the selected deck items to whichever user
 * is tapped. Opening the menu while connected asks the client for the connected list. The reply
 * comes back through EventReceivedClientList and is split into entries for RefreshButtons, which
 * rebuilds the buttons and stores each button's raw entry. A tap reads the IP back from that entry
 * and sends one big-data message per selected deck item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuNetworkUsers : TTGuiControl
{
    /// <summary>
    /// Raw "ip;name;isSelf" entry for each user button; the tap handler takes the IP from its first
    /// field.
    /// </summary>
    Dictionary<TTGuiButton, string> itsButtons = new Dictionary<TTGuiButton, string>();

    TTNetworkClient itsNetworkClient;
    public PhotonManager itsPhotonManager;
    TTGuiDeckItems itsGuiDeckItems;
    TTFileIO itsFileIO;
    TTGuiMenuManager itsPanelTop;

    public TTGuiButton itsButtonHeader;
    public GameObject itsInfo;
    public TTGuiButton itsButtonOpenNetworkSettings;

    public RectTransform itsContainer;
    public TTGuiButton itsButtonTemplate;

    public override void StartInternal()
    {
        base.StartInternal();

        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();

        itsNetworkClient.EventReceivedClientList += HandleEventReceivedClientList;
        itsGuiDeckItems = KGFAccessor.GetObject<TTGuiDeckItems>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        itsPanelTop = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsButtonOpenNetworkSettings.EventTap += HandleEventButtonOpenNetworkSettingsTap;
    }


    void HandleEventReceivedClientList(string theClientList)
    {
        // theClientList = "ip1;name1;isSelf1,ip2;name2;isSelf2,...";

        string[] stringArray = theClientList.Split(',');

        Debug.Log("HandleEventReceivedClientList: " + theClientList);

        RefreshButtons(stringArray);
    }

    void HandleEventButtonOpenNetworkSettingsTap(object theObject, PointerEventData theData)
    {
        itsPanelTop.OpenMenuNetwork(true);
    }

    public void RefreshButtons(string[] theListOfReceiverIPs)
    {
        foreach (var item in itsButtons.Keys)
        {
            Destroy(item.gameObject);
        }
        itsButtons.Clear();

        int i = 0;
        foreach (string ip in theListOfReceiverIPs)
        {
            string[] strings = ip.Split(';');
            if (strings.Length < 3)
            {
                continue;
            }
            string ipAdress = strings[0];
            string name = strings[1];
            bool isSelf;
            if (!bool.TryParse(strings[2], out isSelf))
            {
                continue;
            }

            if (itsNetworkClient.GetIP() != ipAdress && !isSelf)
            {
                TTGuiButton ttButton = Instantiate<TTGuiButton>(itsButtonTemplate);
                ttButton.StartInternal();
                ttButton.gameObject.SetActive(true);
                ttButton.EventTap += HandleEventButtonUserReleased;

                // The name is wrapped in a rich-text colour tag using the colour for other users.
                string text = "<color=#" + TTSceneGraphColorManager.itsColorOthers + ">" + name + "</color>";
                ttButton.SetText(text);

                RectTransform rectTransform = ttButton.gameObject.GetComponent<RectTransform>();
                rectTransform.SetParent(itsContainer, false);
                // Each new button goes to the top, and the header is moved above them afterwards,
                // so the newest user appears first under the header.
                rectTransform.SetAsFirstSibling();
                rectTransform.SetLPZ(0.0f);

                itsButtons.Add(ttButton, ip);
                i++;
            }
        }

        itsButtonHeader.GetRectTransform().SetAsFirstSibling();

        // i counts only the buttons actually created, so the info message shows exactly when no
        // other user is listed.
        if (i == 0)
        {
            itsInfo.SetActive(true);
        }
        else
        {
            itsInfo.SetActive(false);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // When connected, the buttons arrive later through the client-list event. When not, an
        // empty list is used so the info message appears at once.
        if (itsNetworkClient != null)
        {
            if (itsNetworkClient.GetIsConnected())
            {
                itsNetworkClient.SendRequestConnectedClientIDs();
            }
            else
            {
                RefreshButtons(new string[] { });
            }
        }
    }

    /// <summary>
    /// For each selected deck item, the screenshot bytes come first, followed by the command bytes.
    /// The text "id;rootID;screenshotLength" tells the receiver where to split them: a 5000-byte
    /// screenshot and 1200 command bytes make a 6200-byte buffer, with the commands at offset 5000.
    /// The menu closes even if the button is unknown.
    /// </summary>
    void HandleEventButtonUserReleased(object theObject, PointerEventData theData)
    {
        TTGuiButton obj = theObject as TTGuiButton;

        if (itsButtons.ContainsKey(obj))
        {
            string[] split = itsButtons[obj].Split(';');
            string ipAdress = split[0];

            foreach (TTGuiDeckItem guiDeckItem in itsGuiDeckItems.GetDeckItemsSelected())
            {
                TTDeckItem deckItem = guiDeckItem.GetDeckItem();

                string rootID = deckItem.itsRootCommandID.ToString();

                byte[] commandBytes = itsFileIO.LoadDeckItemCommands(deckItem.GetDeck(), deckItem);
                byte[] screenshots = itsFileIO.LoadScreenshot(deckItem.GetDeck(), deckItem);

                byte[] bytesAll = new byte[screenshots.Length + commandBytes.Length];

                System.Buffer.BlockCopy(screenshots, 0, bytesAll, 0, screenshots.Length);
                System.Buffer.BlockCopy(commandBytes, 0, bytesAll, screenshots.Length, commandBytes.Length);

                string text = "";
                text += deckItem.itsID;
                text += ";" + rootID;
                text += ";" + screenshots.Length;

                itsNetworkClient.SendBigData(TTNetworkMessageBigData.eBigDataType.eDeckItem, ipAdress, bytesAll, text, false, true);
            }
        }

        itsPanelTop.CloseAll();
    }

}
