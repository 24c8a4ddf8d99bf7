/*
 * Runs the host side of a shared drawing session. The transport is either a TCP server with LAN
 * discovery or a Photon room, chosen by itsPhotonManager.itsEnablePhoton, which is read again at
 * every send. StartSession registers handlers keyed by short message type, and clients then
 * announce themselves with a connect message that creates their name entry and four per-client
 * send queues. Relay handlers put each payload into the queues of the other clients under a new
 * type code, and UpdateMethod sends at most one queued message per receiver on each pass, big data
 * first. StopSession, and a resume after the app was paused while hosting, tear everything down; a
 * single disconnect event removes only that client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using KGF;
using KGF.Network;
using UnityEngine;


public class TTNetworkServer : KGFObject
{
    /// <summary>
    /// Maps a client key to its display name: an IP string in TCP mode, and under Photon a string
    /// that must parse as a Guid. OnServerReceivedClientConnect adds keys here and in the four
    /// queue dictionaries together, and HandleEventServerDisconnect removes them together, so every
    /// queue lookup by key assumes this entry exists.
    /// </summary>
    private Dictionary<string, string> itsNetworkNames = new Dictionary<string, string>();

    TTNetworkClient itsNetworkClient;

    TTTCPServer itsTCPServer;

    /// <summary>
    /// Public field, never looked up in Start, so it must be set before Start runs. Its
    /// itsEnablePhoton flag picks the transport for every send, start and stop below.
    /// </summary>
    public PhotonManager itsPhotonManager;

    TTNetwork itsNetwork;

    TTNetworkDiscovery itsNetworkDiscovery;

    /// <summary>
    /// True from StartSession until StopSession; StopSession does nothing while it is false, and a
    /// pause only marks the session for closing while it is true.
    /// </summary>
    bool itsIsRunning = false;

    /// <summary>
    /// Set when the app pauses while hosting, unless the camera caused the pause. While it is set,
    /// StopSession returns at once, so any stop requested during the pause is ignored until the
    /// resume clears the flag and stops the session itself.
    /// </summary>
    bool itsIsApplicationPaused = false;

    /// <summary>
    /// Lets one camera-triggered pause pass without marking the session for closing; the next
    /// resume clears it.
    /// </summary>
    bool itsIsApplicationPausedByCamera = false;

    //used for big data messages
    Dictionary<string, List<byte[]>> itsBigDataMessages = new Dictionary<string, List<byte[]>>();
    /// <summary>
    /// Each types list runs parallel to the messages list with the same key: types[i] is the
    /// message type for messages[i]. Both lists are appended and removed at index 0 together, so
    /// the pairing holds. The big-data pair holds types 150 and 151, and the realtime pair holds
    /// everything else.
    /// </summary>
    Dictionary<string, List<short>> itsBigDataTypes = new Dictionary<string, List<short>>();
    Dictionary<string, List<byte[]>> itsRealtimeDataMessages = new Dictionary<string, List<byte[]>>();
    Dictionary<string, List<short>> itsRealtimeDataTypes = new Dictionary<string, List<short>>();

    /// <summary>
    /// Raised with the newcomer's IP only when a client other than the host's own client registers.
    /// </summary>
    public Action<string> EventReceivedClientConnect;
    /// <summary>
    /// The bool arguments of these two events tell whether the session ran on Photon (true) or TCP
    /// (false).
    /// </summary>
    public Action<bool> EventStopSession;
    public Action<bool> EventSessionStarted;

    /// <summary>
    /// Start must run before StartSession, because StartSession relies on itsTCPServer, itsNetwork
    /// and itsNetworkDiscovery being set here. Photon's EventLeftRoom and the TCP server's
    /// EventSessionClosed both end the whole session, while the two client-disconnect events remove
    /// only one client. TCP exceptions go to the muted handler, which only logs them.
    /// </summary>
    void Start()
    {
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsTCPServer = KGFAccessor.GetObject<TTTCPServer>();
        itsNetwork = GetComponent<TTNetwork>();
        itsNetworkDiscovery = GetComponent<TTNetworkDiscovery>();

        itsTCPServer.EventClientDisconnected += HandleEventServerDisconnect;
        itsPhotonManager.EventClientDisconnected += HandleEventServerDisconnect;
        itsPhotonManager.EventLeftRoom += HandleEventServerStop;

        itsTCPServer.EventSessionClosed += HandleEventServerStop;
        itsTCPServer.EventAllClientConnectionsLost += HandleEventAllClientConnectionsLost;
        itsTCPServer.EventException += HandleMutedException;

        // A command-line host start goes through the delayed coroutine, not straight to
        // StartSession.
        if ((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartAsHost))
        {
            StartCoroutine(StartSessionDelayed());
        }
    }

    /// <summary>
    /// Call this before the pause the camera causes; OnApplicationPause then leaves the session
    /// open across that pause.
    /// </summary>
    public void OnApplicationPauseByCamera()
    {
        itsIsApplicationPausedByCamera = true;
    }

    /// <summary>
    /// Unity calls this with true on pause and false on resume. The three branches are separate
    /// ifs, not an if-else chain. For example, a pause while hosting sets itsIsApplicationPaused,
    /// and the resume clears it and stops the session. A pause marked by the camera skips the first
    /// branch, and its resume only clears the camera flag.
    /// </summary>
    public void OnApplicationPause(bool thePause)
    {
        if ((itsIsRunning & thePause) && !itsIsApplicationPausedByCamera)
        {
            itsIsApplicationPaused = true;
            Debug.Log("pausing the application. close session after resuming!");
        }

        if (thePause == false && itsIsApplicationPaused)
        {
            // The flag must be cleared before StopSession, because StopSession returns early while
            // it is still set.
            itsIsApplicationPaused = false;
            Debug.Log("resumed application, close server");
            StopSession();
        }

        if (thePause == false && itsIsApplicationPausedByCamera)
        {
            itsIsApplicationPausedByCamera = false;
            Debug.Log("resumed application, do not close server because application was paused by camera");
        }
    }

    /// <summary>
    /// Waits five seconds before reading the command-line flags, so Start of this and other
    /// components has run first. It then picks Photon or TCP, applies the host name if one was
    /// given, and refuses to host without the Pro purchase.
    /// </summary>
    IEnumerator StartSessionDelayed()
    {
        yield return new WaitForSeconds(5.0f);

        if ((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartOnlineSession))
        {
            itsPhotonManager.itsEnablePhoton = true;
            // Online sessions are private unless the public-session flag is given.
            itsPhotonManager.itsUsePrivateSession = !(bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartSessionPublic);
        }
        else
        {
            itsPhotonManager.itsEnablePhoton = false;
            itsPhotonManager.itsUsePrivateSession = false;
        }

        // without a name given, the argument is the boxed false
        string aHostName = TTGlobals.GetCommandLineArg(eCommandLineArgs.eHostName) as string ?? string.Empty;
        // An empty name leaves the current network name unchanged.
        if (aHostName != string.Empty)
        {
            itsNetwork.SetNetworkName(aHostName);
        }
        // hosting is a Pro feature, from the command line as from the menu (TTGuiMenuNetworkSessionCreate.CreateSession)
        if (!TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            KGFAccessor.GetObject<TTGuiMessageSystem>().ShowTagtoolProMessage("MSG_TagtoolProFeature");
            yield break;
        }
        // StartSession reads the Photon flags set just above, so they must be set first.
        StartSession();
        yield return null;
    }

    /// <summary>
    /// Registers the TCP handlers for client-to-server types. Each relay type is sent on under its
    /// own number plus 300, for example 50 to 350 and 83 to 383. Type 78 goes out as 150 to all,
    /// and 79 as 151 to one receiver. Types 48, 49 and 85 are answered by this server itself and
    /// are not relayed.
    /// </summary>
    public void RegisterDataHandlers()
    {
        itsTCPServer.RegisterHandler(48, OnServerReceivedClientConnect);
        itsTCPServer.RegisterHandler(49, OnServerReceivedRequestClientList);
        itsTCPServer.RegisterHandler(50,
            OnServerReceivedAddDrawCommandAnimationAdd);
        itsTCPServer.RegisterHandler(51,
            OnServerReceivedAddDrawCommandAnimationDelete);
        itsTCPServer.RegisterHandler(60,
            OnServerReceivedAddDrawCommandIncludeFile);
        itsTCPServer.RegisterHandler(52,
            OnServerReceivedAddDrawCommandAddPoint);
        itsTCPServer.RegisterHandler(54,
            OnServerReceivedAddDrawCommandLineFinish);
        itsTCPServer.RegisterHandler(53,
            OnServerReceivedAddDrawCommandLineInit);
        itsTCPServer.RegisterHandler(56,
            OnServerReceivedAddDrawCommandNodeCreateGroup);
        itsTCPServer.RegisterHandler(57,
            OnServerReceivedAddDrawCommandNodeCreateImage);
        itsTCPServer.RegisterHandler(55,
            OnServerReceivedAddDrawCommandNodeCreateLayer);
        itsTCPServer.RegisterHandler(58,
            OnServerReceivedAddDrawCommandNodeCreateViewport);
        itsTCPServer.RegisterHandler(59,
            OnServerReceivedAddDrawCommandNodeDelete);
        itsTCPServer.RegisterHandler(61, OnServerReceivedNodeSyncTransform);
        itsTCPServer.RegisterHandler(62, OnServerReceivedNodeSyncAlpha);
        itsTCPServer.RegisterHandler(63, OnServerReceivedNodeSyncDepth);
        itsTCPServer.RegisterHandler(64,
            OnServerReceivedNodeSyncAnimationSpeed);
        itsTCPServer.RegisterHandler(65, OnServerReceivedNodeLock);
        itsTCPServer.RegisterHandler(83, OnServerReceivedNodesFreeze);
        itsTCPServer.RegisterHandler(84, OnServerReceivedLineCommandBlock);
        itsTCPServer.RegisterHandler(66, OnServerReceivedNodeLockActive);
        itsTCPServer.RegisterHandler(67, OnServerReceivedNodeBake);
        itsTCPServer.RegisterHandler(68, OnServerReceivedTimeSync);
        itsTCPServer.RegisterHandler(69, OnServerReceivedAnimationTimesSync);
        itsTCPServer.RegisterHandler(70, OnServerReceivedAnimationsPlayPause);
        itsTCPServer.RegisterHandler(71, OnServerReceivedAnimationsOffsets);
        itsTCPServer.RegisterHandler(72,
            OnServerReceivedAnimationStrengthLinear);
        itsTCPServer.RegisterHandler(73,
            OnServerReceivedAnimationManualControl);
        itsTCPServer.RegisterHandler(74, OnServerReceivedBackgroundColor);
        itsTCPServer.RegisterHandler(75, OnServerReceivedAimTrailCreate);
        itsTCPServer.RegisterHandler(76, OnServerReceivedAimTrailDestroy);
        itsTCPServer.RegisterHandler(77, OnServerReceivedAimTrailSetPosition);
        itsTCPServer.RegisterHandler(78, OnServerReceivedSendBigDataToAll);
        itsTCPServer.RegisterHandler(81, OnServerReceivedLayerSetPointCount);
        itsTCPServer.RegisterHandler(82, OnServerReceivedCanvasChanged);
        itsTCPServer.RegisterHandler(79, OnServerReceivedSendBigDataToOne);
        itsTCPServer.RegisterHandler(85, OnClientNameChanged);
    }

    /// <summary>
    /// Under Photon only connect, client-list requests and name changes come to this server; none
    /// of the relay types are registered here.
    /// </summary>
    public void RegisterDataHandlersPhoton()
    {
        itsPhotonManager.RegisterHandlerForServer(48, OnServerReceivedClientConnect);
        itsPhotonManager.RegisterHandlerForServer(49, OnServerReceivedRequestClientList);
        itsPhotonManager.RegisterHandlerForServer(85, OnClientNameChanged);
    }

    /// <summary>
    /// Prints only when network logging is enabled, as yellow rich text for the Unity console.
    /// </summary>
    void Log(string theMessage, string theCategory = "")
    {
        string aCategory = theCategory;

        if (itsNetwork.GetEnableLogging())
        {
            if (aCategory == "")
            {
                aCategory = "<color=#ffff00ff>" + "server" + "</color>";
            }
            else
            {
                aCategory = "<color=#ffff00ff>" + theCategory + "</color>";
            }

            Debug.Log("<color=#ffff00ff>" + theMessage + "</color>");
        }
    }
    
    /* Returns the number of connected clients (including the server). */
    public int GetNumberOfConnectedClients()
    {
        return itsNetworkNames.Count;
    }

    /// <summary>
    /// Removes one client's name and queues, then tells all clients "name,ip". When only one client
    /// or none is registered, it returns without removing or broadcasting anything. The queue
    /// dictionaries are indexed without a ContainsKey check, which relies on the queues being
    /// created with the name entry.
    /// </summary>
    void HandleEventServerDisconnect(string theClientIP)
    {
        if (itsNetworkNames.Count <= 1)
        {
            return;
        }


        if (itsNetworkNames.ContainsKey(theClientIP))
        {
            string aClientName = itsNetworkNames[theClientIP];
            itsNetworkNames.Remove(theClientIP);

            if (itsBigDataMessages[theClientIP] != null)
            {
                itsBigDataMessages[theClientIP].Clear();
                itsBigDataMessages.Remove(theClientIP);

                itsBigDataTypes[theClientIP].Clear();
                itsBigDataTypes.Remove(theClientIP);

                itsRealtimeDataMessages[theClientIP].Clear();
                itsRealtimeDataMessages.Remove(theClientIP);

                itsRealtimeDataTypes[theClientIP].Clear();
                itsRealtimeDataTypes.Remove(theClientIP);
            }

            // Same "name,ip" order as the connect message, so clients can parse both the same way.
            string aClientIPAndName = aClientName + "," + theClientIP;
            SendClientDisconnected(aClientIPAndName);
        }
        else
        {
            KGFDebug.LogError("got server disconnected from wrong ip: " + theClientIP);
        }
    }

    void HandleEventServerStop()
    {
        StopSession();
    }

    void HandleEventAllClientConnectionsLost()
    {
        StopSession();
    }

    /// <summary>
    /// Shows the exception text in red in a combined GUI message and also logs it.
    /// </summary>
    void HandleException(Exception theException)
    {
        string aAddMessage = ": <color=#" + TTSceneGraphColorManager.itsColorRed + "> " + theException.ToString() +
                             " </color>";
        itsNetwork.ShowGuiMessageCombined("MSG_Exception", aAddMessage, false, false);

        Log("Exception on server networking: " + theException, "");
    }

    /// <summary>
    /// Subscribed to the TCP server's exceptions in Start; it only logs, so no GUI message appears.
    /// </summary>
    void HandleMutedException(Exception theException)
    {
        Log("Exception on server networking: " + theException, "");
    }

    void OnServerReceivedClientConnect(string theSenderIP, byte[] theNetworkMessage)
    {
        TTNetworkMessageString aMessage =
            TTNetworkMessageString.Decode(new NetworkDataConverter(theNetworkMessage));

        string[] aStrings = aMessage.itsString.Split(',');
        string aClientName = aStrings[0];
        string aClientIP = aStrings[1];

        Log("Received C2S_ClientConnect from " + aClientIP + ": " + aClientName, "sr");

        if (!itsNetworkNames.ContainsKey(aClientIP))
        {
            itsNetworkNames.Add(aClientIP, aClientName);

            List<byte[]> aBigDataList = new List<byte[]>();
            itsBigDataMessages.Add(aClientIP, aBigDataList);
            List<short> aBigTypeList = new List<short>();
            itsBigDataTypes.Add(aClientIP, aBigTypeList);

            List<byte[]> aRealtimeDataList = new List<byte[]>();
            itsRealtimeDataMessages.Add(aClientIP, aRealtimeDataList);
            List<short> aRealtimeTypeList = new List<short>();
            itsRealtimeDataTypes.Add(aClientIP, aRealtimeTypeList);

            SendClientConnected(aMessage.itsString);

            // The host's own loopback client registers through this same path, and it is excluded
            // from the event here.
            if (itsNetworkClient.GetIP() != aClientIP)
            {
                if (EventReceivedClientConnect != null)
                {
                    EventReceivedClientConnect(aClientIP);
                }
            }
        }
    }

    /// <summary>
    /// Name changes are keyed by the sender's address, not by any IP inside the payload. The new
    /// name replaces the old one and is broadcast as "ip;name".
    /// </summary>
    void OnClientNameChanged(string theSenderIP, byte[] theNetworkMessage)
    {
        TTNetworkMessageString aMessage = TTNetworkMessageString.Decode(new NetworkDataConverter(theNetworkMessage));
        if (itsNetworkNames.ContainsKey(theSenderIP))
        {
            itsNetworkNames[theSenderIP] = aMessage.itsString;
            SendClientNameChanged(theSenderIP, aMessage.itsString);
        }
        else
        {
            Debug.LogError("Couldn't find NetworkName with key " + theSenderIP + ". Could not update name.");
        }
    }

    /// <summary>
    /// Unregistered senders get no reply.
    /// </summary>
    void OnServerReceivedRequestClientList(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_RequestClientList from" + theSenderIP, "sr");

        if (itsNetworkNames.ContainsKey(theSenderIP))
        {
            SendClientList(theSenderIP);
        }
    }

    /// <summary>
    /// This relay handler and the ones below it share one pattern: log, then queue the raw payload
    /// unchanged for every registered client except the sender, under the type from
    /// RegisterDataHandlers.
    /// </summary>
    void OnServerReceivedAddDrawCommandAnimationAdd(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandAnimationAdd from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 350, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandAnimationDelete(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandAnimationDelete from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 351, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandIncludeFile(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandAnimationIncludeFile from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 360, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandAddPoint(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandAddPoint from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 352, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandLineFinish(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandLineFinish from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 354, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandLineInit(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandLineInit from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 353, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateGroup(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandNodeCreateGroup from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 356, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateImage(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandNodeCreateImage from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 357, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateLayer(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandNodeCreateLayer from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 355, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateViewport(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandNodeCreateViewport from " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 358, theNetworkMessage);
    }

    void OnServerReceivedAddDrawCommandNodeDelete(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AddDrawCommandNodeDeletefrom " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 359, theNetworkMessage);
    }

    void OnServerReceivedNodeSyncTransform(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeSyncTransform " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 361, theNetworkMessage);
    }

    void OnServerReceivedNodeSyncAlpha(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeSyncAlpha " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 362, theNetworkMessage);
    }

    void OnServerReceivedNodeSyncDepth(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeSyncDepth " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 363, theNetworkMessage);
    }

    void OnServerReceivedNodeSyncAnimationSpeed(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeSyncAnimationSpeed " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 364, theNetworkMessage);
    }

    void OnServerReceivedNodeLock(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeLock " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 365, theNetworkMessage);
    }

    void OnServerReceivedNodesFreeze(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodesFreeze " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 383, theNetworkMessage);
    }

    void OnServerReceivedLineCommandBlock(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_LineCommandBlock " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 384, theNetworkMessage);

    }

    void OnServerReceivedNodeLockActive(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeLockActive " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 366, theNetworkMessage);
    }

    void OnServerReceivedNodeBake(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_NodeBake " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 367, theNetworkMessage);
    }

    /// <summary>
    /// The time and animation-time sync relays are the only ones that write no log line.
    /// </summary>
    void OnServerReceivedTimeSync(string theSenderIP, byte[] theNetworkMessage)
    {
        SendToAllExcept(theSenderIP, 368, theNetworkMessage);
    }

    void OnServerReceivedAnimationTimesSync(string theSenderIP, byte[] theNetworkMessage)
    {
        SendToAllExcept(theSenderIP, 369, theNetworkMessage);
    }

    void OnServerReceivedAnimationsPlayPause(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AnimationsPlayPause " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 370, theNetworkMessage);
    }

    void OnServerReceivedAnimationsOffsets(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AnimationsOffsets " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 371, theNetworkMessage);

    }

    void OnServerReceivedAnimationStrengthLinear(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AnimationStrengthLinear " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 372, theNetworkMessage);

    }

    void OnServerReceivedAnimationManualControl(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AnimationManualControl " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 373, theNetworkMessage);

    }

    void OnServerReceivedBackgroundColor(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_BackgroundColor " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 374, theNetworkMessage);
    }

    void OnServerReceivedAimTrailCreate(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AimTrailCreate " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 375, theNetworkMessage);
    }

    void OnServerReceivedCanvasChanged(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_CanvasChanged " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 382, theNetworkMessage);
    }
    void OnServerReceivedAimTrailDestroy(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AimTrailDestroy " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 376, theNetworkMessage);
    }

    void OnServerReceivedAimTrailSetPosition(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_AimTrailSetPosition " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 377, theNetworkMessage);
    }

    void OnServerReceivedLayerSetPointCount(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_LayerSetPointCount " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 381, theNetworkMessage);
    }

    //SENDING BIG DATA
    void OnServerReceivedSendBigDataToOne(string theSenderIP, byte[] theNetworkMessage)
    {
        TTNetworkMessageBigData aBigDataMessage = TTNetworkMessageBigData.Decode(new NetworkDataConverter(theNetworkMessage));
        Log("Received C2C_SendBigDataHeader from: " + theSenderIP, "sr");
        
        SendTo(aBigDataMessage.itsIPReceiver, 151, theNetworkMessage);
    }

    /// <summary>
    /// Type 150 puts the payload into each receiver's big-data queue instead of the realtime one.
    /// </summary>
    void OnServerReceivedSendBigDataToAll(string theSenderIP, byte[] theNetworkMessage)
    {
        Log("Received C2S_SendBigDataToAll from: " + theSenderIP, "sr");
        SendToAllExcept(theSenderIP, 150, theNetworkMessage);
    }

    /// <summary>
    /// With Photon, it registers the three Photon handlers and creates a room named after the
    /// current network name. With TCP, it registers every handler, starts the server on
    /// itsNetwork.itsPort and LAN discovery, then has the host's own client join over loopback.
    /// That way the host also takes part as an ordinary client and registers through
    /// OnServerReceivedClientConnect.
    /// </summary>
    public void StartSession()
    {
        bool aEnablePhoton = itsPhotonManager.itsEnablePhoton;

        if (aEnablePhoton)
        {
            RegisterDataHandlersPhoton();

            string aNetworkName = itsNetwork.GetNetworkName();
            Debug.Log("aNetworkName: " + aNetworkName);

            itsPhotonManager.CreateSession(aNetworkName);
            itsIsRunning = true;
        }
        else
        {
            RegisterDataHandlers();

            itsTCPServer.Init(itsNetwork.itsPort);
            itsTCPServer.StartServer();
            itsNetworkDiscovery.StartServer();

            // Set before the loopback join, so a stop caused by a failing join is not skipped by
            // the itsIsRunning guard.
            itsIsRunning = true;

            TTNetworkClient aClient = KGFAccessor.GetObject<TTNetworkClient>();
            aClient.JoinSession(IPAddress.Loopback, "localhost");

            Log("Started session on:" + aClient.GetIP() + ":" + itsNetwork.itsPort, "ss");
        }
        // Raised on both paths; the argument tells the listener which transport started.
        this.EventSessionStarted?.Invoke(aEnablePhoton);
    }

    public bool GetIsRunning()
    {
        return itsIsRunning;
    }

    /// <summary>
    /// Does nothing unless a session is running and the app is not paused. It reads the current
    /// Photon flag, so the teardown matches the transport in use at that moment. Both paths reset
    /// the network type and itsIsRunning; then all names and queues are emptied and
    /// EventStopSession reports the transport.
    /// </summary>
    public void StopSession()
    {
        if (!itsIsRunning || itsIsApplicationPaused)
        {
            return;
        }

        bool aEnablePhoton = itsPhotonManager.itsEnablePhoton;
        if (aEnablePhoton)
        {
            itsPhotonManager.Disconnect();
            itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);
            itsIsRunning = false;
        }
        else
        {
            Debug.Log("network discovery server running: ");
            itsNetworkDiscovery.Stop();

            itsNetworkNames.Clear();

            itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);
            itsIsRunning = false;

            // The TCP server is closed only if it reports itself running.
            if(itsTCPServer.Running)
                itsTCPServer.CloseServer();
        }

        // Clears names again here because the Photon branch above does not.
        itsNetworkNames.Clear();

        foreach (List<byte[]> aItem in itsBigDataMessages.Values)
        {
            aItem.Clear();
        }

        itsBigDataMessages.Clear();

        foreach (List<short> aItem in itsBigDataTypes.Values)
        {
            aItem.Clear();
        }

        itsBigDataTypes.Clear();


        foreach (List<byte[]> aItem in itsRealtimeDataMessages.Values)
        {
            aItem.Clear();
        }

        itsRealtimeDataMessages.Clear();

        foreach (List<short> aItem in itsRealtimeDataTypes.Values)
        {
            aItem.Clear();
        }

        itsRealtimeDataTypes.Clear();

        if (EventStopSession != null)
            this.EventStopSession(aEnablePhoton);
    }

    /// <summary>
    /// Broadcasts the "name,ip" string as 348 to every client, the newcomer included. Under Photon
    /// it passes Guid.Empty as the target, as all broadcasts in this class do, while
    /// single-receiver sends pass a parsed Guid.
    /// </summary>
    public void SendClientConnected(string theNetworkID)
    {
        TTNetworkMessageString aMessage;
        aMessage = new TTNetworkMessageString();
        aMessage.itsString = theNetworkID;
        Log("Sent S2AC_ClientConnected:" + theNetworkID, "ss");
            
        NetworkDataConverter aNetworkDataConverter = new NetworkDataConverter();
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(348, aMessage.GetBytes(aNetworkDataConverter), Guid.Empty);
        }
        else
        {
            itsTCPServer.SendDataToAllClients(348, aMessage.GetBytes(aNetworkDataConverter));
        }
    }


    /// <summary>
    /// Payload is "ip;name", with a semicolon; connect and disconnect messages use a comma.
    /// </summary>
    public void SendClientNameChanged(string clientIP, string clientName)
    {
        TTNetworkMessageString aMessage;
        aMessage = new TTNetworkMessageString();
        aMessage.itsString = clientIP + ";" + clientName;

        NetworkDataConverter aNetworkDataConverter = new NetworkDataConverter();
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(85, aMessage.GetBytes(aNetworkDataConverter), Guid.Empty);
        }
        else
        {
            itsTCPServer.SendDataToAllClients(85, aMessage.GetBytes(aNetworkDataConverter));
        }
    }

    public void SendClientDisconnected(string theMessage)
    {
        TTNetworkMessageString aMessage;
        aMessage = new TTNetworkMessageString();
        aMessage.itsString = theMessage;
        Log("Sent S2AC_ClientDisconnected:" + theMessage, "ss");

        NetworkDataConverter aNetworkDataConverter = new NetworkDataConverter();
        
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(349, aMessage.GetBytes(aNetworkDataConverter), Guid.Empty);
        }
        else
        {
            itsTCPServer.SendDataToAllClients(349, aMessage.GetBytes(aNetworkDataConverter));
        }
    }
    
    public void SendClientList(string theReceiverIP)
    {
        TTNetworkMessageString aMessage;
        aMessage = new TTNetworkMessageString();
        aMessage.itsString = "";

        bool aSubmissionMode = TTGlobals.GetSetting(TTSetting.PlayerMode, 0);
        foreach (var aLocalKeyPair in itsNetworkNames)
        {
            aMessage.itsString += aLocalKeyPair.Key;
            aMessage.itsString += ";";
            aMessage.itsString += aLocalKeyPair.Value;
            aMessage.itsString += ";";
            if (aLocalKeyPair.Key == itsNetworkClient.GetIP())
            {
                aMessage.itsString += aSubmissionMode.ToString();
            }
            else
            {
                aMessage.itsString += "false";
            }

            aMessage.itsString += ",";
        }

        aMessage.itsString = aMessage.itsString.Remove(aMessage.itsString.Length - 1, 1);

        Log("Sent S2C_SendClientList to" + theReceiverIP + ": " + aMessage.itsString, "ss");

        NetworkDataConverter aNetworkDataConverter = new NetworkDataConverter();
        if (itsPhotonManager.itsEnablePhoton)
        {
            // Under Photon the receiver key must parse as a Guid, or Guid.Parse throws a
            // FormatException.
            Guid aGuid = Guid.Parse(theReceiverIP);
            itsPhotonManager.SendData(250, aMessage.GetBytes(aNetworkDataConverter), aGuid);
        }
        else
        {
            itsTCPServer.SendDataToClient(theReceiverIP, 250, aMessage.GetBytes(aNetworkDataConverter));

        }
    }

    /// <summary>
    /// Uses the keys of itsRealtimeDataMessages as the list of registered clients. Each enqueue is
    /// followed by one UpdateMethod pass over all receivers. For example, with clients A, B and C,
    /// a type-52 message from A queues 352 for B and runs a pass, then queues it for C and runs
    /// another pass. The same byte array is shared by all queues, not copied.
    /// </summary>
    void SendToAllExcept(string theIPNotToSendTo, short theType, byte[] theMessage)
    {
        foreach (var aLocalKeyPair in itsRealtimeDataMessages)
        {
            string aIP = aLocalKeyPair.Key;

            if (aIP != theIPNotToSendTo)
            {
                // Only 150 goes to the big-data queue here; 151 is handled by SendTo.
                if (theType == 150)
                {
                    itsBigDataMessages[aIP].Add(theMessage);
                    itsBigDataTypes[aIP].Add(theType);
                }
                else
                {
                    itsRealtimeDataMessages[aIP].Add(theMessage);
                    itsRealtimeDataTypes[aIP].Add(theType);
                }

                UpdateMethod();
            }
        }
    }

    /// <summary>
    /// A receiver without queues is skipped silently, so nothing is queued and no pass runs.
    /// </summary>
    void SendTo(string theReceiverIP, short theType, byte[] theMessage)
    {
        if (itsBigDataMessages.ContainsKey(theReceiverIP))
        {
            if (theType == 151)
            {
                itsBigDataMessages[theReceiverIP].Add(theMessage);
                itsBigDataTypes[theReceiverIP].Add(theType);
            }
            else
            {
                itsRealtimeDataMessages[theReceiverIP].Add(theMessage);
                itsRealtimeDataTypes[theReceiverIP].Add(theType);
            }

            UpdateMethod();
        }
    }

    /// <summary>
    /// Runs through every receiver and sends the head of its big-data queue if that queue is not
    /// empty; otherwise it sends the head of its realtime queue. Each call sends at most one
    /// message per receiver, so realtime traffic waits behind any pending big data. The type and
    /// message are removed from index 0 together to keep the lists paired.
    /// </summary>
    public void UpdateMethod()
    {
        foreach (string aReceiverIP in itsBigDataMessages.Keys)
        {
            var aBigDataMessages = itsBigDataMessages[aReceiverIP];
            var aBigDataTypes = itsBigDataTypes[aReceiverIP];
            
            if (aBigDataMessages.Count != 0)
            {
                short aMessageType = aBigDataTypes[0];
                
                byte[] aMessage = aBigDataMessages[0];
                aBigDataTypes.RemoveAt(0);
                aBigDataMessages.RemoveAt(0);

                if (itsPhotonManager.itsEnablePhoton)
                {
                    // For type 150 the Guid is parsed here only to log it; the send below parses
                    // it again.
                    if(aMessageType == 150)
                    {
                        Guid aReceiverGuid = Guid.Parse(aReceiverIP);
                        Debug.Log("#aReceiverGuid: " + aReceiverGuid);
                    }
                    Guid aGuid = Guid.Parse(aReceiverIP);
                    itsPhotonManager.SendData(aMessageType, aMessage, aGuid);
                }
                else
                {
                    itsTCPServer.SendDataToClient(aReceiverIP, aMessageType, aMessage);
                }

                Log("Sent big data: " + aMessageType + " to " + aReceiverIP, "ss");
            }
            else
            {
                var aRealtimeDataMessages = itsRealtimeDataMessages[aReceiverIP];
                var aRealtimeDataTypes = itsRealtimeDataTypes[aReceiverIP];

                if (aRealtimeDataMessages.Count != 0)
                {
                    short aMessageType = aRealtimeDataTypes[0];

                    byte[] aMessage = aRealtimeDataMessages[0];
                    aRealtimeDataTypes.RemoveAt(0);
                    aRealtimeDataMessages.RemoveAt(0);

                    if (itsPhotonManager.itsEnablePhoton)
                    {
                        Guid aGuid = Guid.Parse(aReceiverIP);
                        itsPhotonManager.SendData(aMessageType, aMessage, aGuid);
                    }
                    else
                    {
                        itsTCPServer.SendDataToClient(aReceiverIP, aMessageType, aMessage);
                    }

                    Log("Sent realtime: " + aMessageType + " to " + aReceiverIP, "ss");
                }
            }
        }
    }

    /// <summary>
    /// Compresses the bytes with brotli and returns silently if compression fails. The compressed
    /// data is wrapped as a single-target eAllSceneData message, with the host's own client IP as
    /// sender and an empty additional-data field. It is then queued as 151 for the receiver, and an
    /// unregistered receiver drops it in SendTo.
    /// </summary>
    public void SendBigData(string theIPReceiver, byte[] theBytes)
    {

        byte[] aCompressedBytes = new byte[0];
        // Length buffer handed to compressBuffer along with the output array, which is passed by
        // ref.
        ulong[] aLengths = new ulong[1];
        bool vCompressOK = brotli.compressBuffer(theBytes, ref aCompressedBytes, aLengths, true, 9, 19, 0, 0);
        if (!vCompressOK)
        {
            return;
        }

        UnityEngine.Debug.Log("compressed array from: " + theBytes.Length + " bytes to " + aCompressedBytes.Length + " bytes");


        TTNetworkMessageBigData aMessage;
        aMessage = new TTNetworkMessageBigData();
        aMessage.itsIPReceiver = theIPReceiver;
        aMessage.itsIPSender = itsNetworkClient.GetIP();
        // Payload size is the compressed length, not the length of theBytes.
        aMessage.itsPayloadSize = aCompressedBytes.Length;
        aMessage.itsPayload = aCompressedBytes;
        aMessage.itsSendToAllTargets = false;
        aMessage.itsBigDataType = TTNetworkMessageBigData.eBigDataType.eAllSceneData;
        aMessage.itsAdditionalData = "";

        NetworkDataConverter aNetworkDataConverter = new NetworkDataConverter();

        SendTo(theIPReceiver, 151, aMessage.GetBytes(aNetworkDataConverter));
    }



}
