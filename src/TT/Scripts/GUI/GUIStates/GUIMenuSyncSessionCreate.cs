/*
 * Starts a hosted session in one of three modes. Local network, private online and public online
 * map to CreateSession with thePhoton and thePrivate set to (false, false), (true, true) and
 * (true, false). CreateSession goes ahead only when Pro is purchased and otherwise shows the Pro
 * message. When it goes ahead, it disables the network menu button, checks internet access for
 * online modes, subscribes two handlers that each remove themselves, sets the Photon flags and
 * starts the session. The button is enabled again after the host joins or after a failed Photon
 * connection while hosting.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class TTGuiMenuNetworkSessionCreate : TTGuiControl
{
    private TTGuiPanelInput itsPanelInput = null;
    private TTGuiMessageSystem itsMessageSystem = null;
    private TTGuiMenuManager itsMenuManager = null;
    private TTGuiSpriteManager itsSpriteManager = null;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonLocalAreaNetwork;
    public TTGuiButton itsButtonPivateOnlineSession;
    public TTGuiButton itsButtonPublicOnlineSession;

    private TTNetwork itsNetwork = null;
    private TTNetworkClient itsNetworkClient = null;
    private TTNetworkServer itsNetworkServer = null;
    public PhotonManager itsPhotonManager = null;
    /// <summary>
    /// The network menu button stays non-interactive while a session is being created, until one of
    /// the handlers below enables it again.
    /// </summary>
    [SerializeField] private TTGuiButton itsButtonNetworkMenu;
    public override void StartInternal()
    {
        base.StartInternal();

        itsButtonHeader.EventReleased += HandleButtonHeader;
        itsButtonLocalAreaNetwork.EventReleased += HandleButtonLocalAreaNetworkReleased;
        itsButtonPivateOnlineSession.EventReleased += HandleButtonPrivateOnlieSessionReleased;
        itsButtonPublicOnlineSession.EventReleased += HandleButtonPublicOnlineSessionReleased;

        itsPanelInput = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();
    }

    private void HandleButtonHeader(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuNetwork(true);
    }

    private void HandleButtonLocalAreaNetworkReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CreateSession(false, false);
    }

    private void HandleButtonPrivateOnlieSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CreateSession(true, true);
    }

    private void HandleButtonPublicOnlineSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        CreateSession(true, false);
    }

    /// <summary>
    /// Because this is async void, the tap handler returns at the first await, and the rest runs
    /// when the internet check completes.
    /// </summary>
    private async void CreateSession(bool thePhoton, bool thePrivate)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            itsButtonNetworkMenu.SetInteractable(false);
            itsMenuManager.CloseAll();

            // Only online modes check internet access. If the check fails, the button is enabled
            // again and no handlers are subscribed or session started.
            if (thePhoton && !await itsNetwork.HasInternetAccess(true))
            {
                itsButtonNetworkMenu.SetInteractable(true);
                return;
            }

            itsNetworkClient.EventJoinedSessionWithInfo += EnableNetworkMenuButton;
            itsPhotonManager.EventConnectionFailed += HandleConnectionFailed;
            // Both flags are set before StartSession is called. For example, the private online
            // button passes true and true here.
            itsPhotonManager.itsEnablePhoton = thePhoton;
            itsPhotonManager.itsUsePrivateSession = thePrivate;
            itsNetworkServer.StartSession();
        }
        else
        {
            // open proVersion panel and prompt user to buy
            itsMenuManager.CloseAll();
            string theMessage = KGF.GetText.GetTranslation("MSG_TagtoolProFeature");
            itsMessageSystem.ShowTagtoolProMessage(theMessage);
        }

        // Runs after both branches, except when the internet check fails and the method returns
        // early.
        itsMenuManager.CloseAll();
    }

    /// <summary>
    /// Enables the button again only if this device is acting as host, and removes itself on its
    /// first call either way.
    /// </summary>
    private void HandleConnectionFailed(string value)
    {
        // checks, whether the photon connection has failed. if so, reset the network button to allow reconnecting
        if(itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
        {
            itsButtonNetworkMenu.SetInteractable(true);
        }
        itsPhotonManager.EventConnectionFailed -= HandleConnectionFailed;
    }

    /// <summary>
    /// Only a join as host enables the button again, but any join removes this handler.
    /// </summary>
    private void EnableNetworkMenuButton(bool isOnlineSession, TTNetwork.eNetworkType networkType)
    {
        if (networkType == TTNetwork.eNetworkType.eHost)
        {
            itsButtonNetworkMenu.SetInteractable(true);
        }
        itsNetworkClient.EventJoinedSessionWithInfo -= EnableNetworkMenuButton;
    }
}
