/*
 * Lets the user choose how to look for sessions, either on the local network or online through
 * Photon. Both buttons set PhotonManager.itsEnablePhoton, start the client's session search, and
 * open the sessions menu, and the header returns to the network menu.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class TTGuiMenuNetworkSessionPreJoin : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager = null;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonLocalAreaNetwork;
    public TTGuiButton itsButtonPivateOnlineSession;

    private TTNetworkClient itsNetworkClient = null;
    public PhotonManager itsPhotonManager = null;
    public override void StartInternal()
    {
        base.StartInternal();

        itsButtonHeader.EventReleased += HandleButtonHeader;
        itsButtonLocalAreaNetwork.EventReleased += HandleButtonLocalAreaNetworkReleased;
        itsButtonPivateOnlineSession.EventReleased += HandleButtonPrivateOnlieSessionReleased;
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    private void HandleButtonHeader(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuNetwork(true);
    }

    private void HandleButtonLocalAreaNetworkReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The Photon flag is set before the search starts; the network menu's UpdateButtonStates
        // also reads it to decide whether a session is running.
        itsPhotonManager.itsEnablePhoton = false;
        itsNetworkClient.StartFindingSessions();
        itsMenuManager.OpenMenuNetworkSessions(true);
    }

    private void HandleButtonPrivateOnlieSessionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPhotonManager.itsEnablePhoton = true;
        itsNetworkClient.StartFindingSessions();
        itsMenuManager.OpenMenuNetworkSessions(true);
    }
}
