/*
 * Runs the client side of a shared drawing session over one of two transports, a direct TCP client
 * or the Photon manager, and picks between them on each call by checking
 * itsPhotonManager.itsEnablePhoton. Start subscribes to the transport and discovery events. When a
 * connection succeeds, HandleEventClientConnect registers a handler for each incoming message
 * type, sets the host or client role, announces this peer and raises the joined events. Incoming
 * byte arrays are decoded into message objects and passed on through the public Action fields.
 * Outgoing changes either go out at once through SendMessage or are compressed into a command
 * block that UpdateMethod flushes together with queued node syncs. ExitSession closes the
 * transport and drops all pending syncs.
 */
using TTNetworkProtocol = TTNetwork.NetworkMessageType;
using KGF.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Fields fall into groups: collaborators resolved in Start, public Action events that other
/// components subscribe to, pending sync lists drained by UpdateMethod, the command-block buffer
/// filled by BlockCommands, and big-data headers keyed by sender.
/// </summary>
public class TTNetworkClient : KGFObject
{
    /// <summary>
    /// True for about 0.75 seconds after ForbidSmoothing. While it is true, SendNodeSyncTransform
    /// sends itsAllowSmoothing as false whatever its caller asked for. The internal setter lets
    /// other classes in the same assembly set it directly.
    /// </summary>
    public bool SmoothingForbidden { get; internal set; }

    /// <summary>
    /// Set to true at the end of HandleEventClientConnect and to false in ExitSession.
    /// SendClientNameChanged checks this flag instead of GetIsConnected.
    /// </summary>
    public bool InSession { get; private set; }

    /// <summary>
    /// Stored only on the TCP path, in HandleEventClientConnect. GetIP returns it only while Photon
    /// is disabled, so it is null until the first TCP connect.
    /// </summary>
    private string itsIP;
    /// <summary>
    /// Stored by JoinSession before connecting. The connected-to and left-session GUI messages show
    /// it, so it stays at the last joined name until the next join.
    /// </summary>
    private string itsServerName;

    private TTNetwork itsNetwork;
    private TTNetworkServer itsServer;
    private TTNetworkDiscovery itsNetworkDiscovery;
    private TTGuiDeckItems itsGuiDeckItems;
    private TTFileIO itsFileIO;
    private TTTCPClient itsTCPClient;
    /// <summary>
    /// Unlike the other collaborators, Start does not look this up; it is public and must be
    /// assigned before Start runs. Start subscribes to its events even when Photon is disabled, and
    /// most methods read itsEnablePhoton on it without a null check.
    /// </summary>
    public PhotonManager itsPhotonManager;
    private TTData itsData;
    private TTDataStore itsDataStore;
    private TTInputPressure itsInputPressure;
    private TTGuiSpriteManager itsSpriteManager;
    private TTCameraManager itsCameraManager;
    private TTSceneGraphViewportManager itsSceneGraphViewportManager;

    /// <summary>
    /// Raised at the start of JoinSession, before either transport starts connecting.
    /// </summary>
    public Action EventBeforeJoinSession;
    /// <summary>
    /// Raised by HandleEventClientConnectFailed just before it calls ExitSession(false).
    /// </summary>
    public Action EventJoinSessionFailed;
    /// <summary>
    /// Raised after the role is set, the connect announcement is sent and InSession is true. The
    /// variant that follows also passes the Photon flag and the resulting network type.
    /// </summary>
    public Action EventJoinedSession;
    public Action<bool, TTNetwork.eNetworkType> EventJoinedSessionWithInfo;
    /// <summary>
    /// Raised last in ExitSession, after queues are cleared and InSession is false. The variant
    /// that follows passes whether Photon was in use.
    /// </summary>
    public Action EventLeftSession;
    public Action<bool> EventLeftSessionWithInfo;
    /// <summary>
    /// Raised only from HandleEventClientStop, after the network type has been reset to none.
    /// </summary>
    public Action EventReceivedClientDisconnect;
    /// <summary>
    /// Fires for changes to the LAN broadcast list and to the Photon room list. Subscribers re-read
    /// GetFoundSessions to get the current entries.
    /// </summary>
    public Action EventFoundSessionsChanged;
    /// <summary>
    /// Receives the raw list string from OnReceivedClientList; it is passed on unparsed.
    /// </summary>
    public Action<string> EventReceivedClientList;
    /// <summary>
    /// Receives the second comma field of the connect message, the identity GetIP returned on the
    /// joining peer. It fires for this peer's own announcement too.
    /// </summary>
    public Action<string> EventReceivedClientConnected;

    /// <summary>
    /// Receives the identity part of the disconnect message, in the same name,id layout as the
    /// connect message.
    /// </summary>
    public Action<string> EventReceivedClientDisconnected;

    /// <summary>
    /// Each event below carries one decoded message type. Handlers raise it only when it has
    /// subscribers, so a message that arrives with no subscriber is decoded and then dropped.
    /// </summary>
    public Action<TTNetworkMessageReceived> EventReceivedMessageReceived;
    public Action<TTNetworkMessageBase> EventReceivedMessage;
    public Action<TTDrawCommandBase> EventReceivedDrawCommand;
    public Action<TTNetworkMessageNodeSyncTransform> EventReceivedMessageNodeSyncTransform;
    public Action<TTNetworkMessageNodeSyncAlpha> EventReceivedMessageNodeSyncAlpha;
    public Action<TTNetworkMessageNodeSyncDepth> EventReceivedMessageNodeSyncDepth;
    public Action<TTNetworkMessageNodeSyncAnimationSpeed> EventReceivedMessageAnimationSpeed;
    public Action<TTNetworkMessageNodeLock> EventReceivedMessageNodeLock;
    public Action<TTNetworkMessageNodeFreeze> EventReceivedMessageNodesFreeze;
    public Action<TTNetworkMessageNodeLockActive> EventReceivedMessageNodeLockActive;
    public Action<TTNetworkMessageNodeBake> EventReceivedMessageNodeBake;
    public Action<TTNetworkMessageFloat> EventReceivedMessageTimeSync;
    public Action<TTNetworkMessageAnimationsSyncTime> EventReceivedMessageAnimationsTimeSync;
    public Action<TTNetworkMessageAnimationsPlayPause> EventReceivedMessageAnimationsPlayPause;
    public Action<TTNetworkMessageAnimationsOffset> EventReceivedMessageAnimationsOffset;
    public Action<TTNetworkMessageLinearAnimationStrength> EventReceivedMessageAnimationStrength;
    public Action<TTNetworkMessageAnimationsManualControl> EventReceivedMessageAnimationManualControl;
    public Action<TTNetworkMessageColor> EventReceivedMessageBackgroundColor;
    public Action<TTNetworkMessageAimTrailCreate> EventReceivedMessageAimTrailCreate;
    public Action<TTNetworkMessageAimTrailDestroy> EventReceivedMessageAimTrailDestroy;
    public Action<TTNetworkMessageAimTrailSetPosition> EventReceivedMessageAimTrailSetPosition;
    /// <summary>
    /// Raised from Decode for eDuplicate big data. It carries the duplicated node's id and a map
    /// from each old Guid to its new Guid.
    /// </summary>
    public Action<Guid, Dictionary<Guid, Guid>> EventReceivedMessageNodeDuplicate;
    public Action<TTNetworkMessageLayerSetPointCount> EventReceivedMessageLayerSetPointCount;
    public Action<TTNetworkMessageCanvasChanged> EventReceivedCanvasChanged;
    /// <summary>
    /// Raised from OnClientNameChanged, but only for the two-part id;name form.
    /// </summary>
    public Action<string /*id*/, string /*name*/> EventReceivedClientNameChanged;

    /// <summary>
    /// Nodes and animations waiting to be synced. Enqueue methods add each object at most once,
    /// UpdateMethod sends and clears them, and ExitSession clears them unsent. The objects
    /// themselves are stored rather than their values, so several changes between flushes collapse
    /// into one message that carries the value current at flush time.
    /// </summary>
    private List<TTSceneGraphNode> itsNodeSyncTransformMessages;
    private List<TTSceneGraphAnimation> itsNodeSyncAnimationSpeedMessages;
    private List<TTSceneGraphAnimations> itsNodeSyncAnimationOffsetMessages;
    private List<TTSceneGraphNode> itsNodeSyncAlphaMessages;
    private List<TTSceneGraphNode> itsNodeSyncDepthMessages;

    private string itsDeckItemID;
    private Guid itsRootCommandID;

    private int itsByteCount;
    private int itsByteCountScreenshot;

    private int itsChunkCount;
    private int itsChunkSize;

    private byte[] itsDataTotal;
    private byte[] itsDataScreenshot;
    private byte[] itsDataDeckItem;

    /// <summary>
    /// The command block being built. It stays null until the first BlockCommands call and is
    /// replaced by an empty block after every SendCommandBlock. Entries are compressed one by one
    /// before they are added.
    /// </summary>
    private TTNetworkMessageByteArrays itsNetWorkMessageByteArrays;
    /// <summary>
    /// Running total of the compressed entry sizes in the current block. BlockCommands checks it
    /// against itsMaximalPhotonPackageSize, and SendCommandBlock resets it to zero.
    /// </summary>
    private int itsCurrentNumberOfBytes;
    /// <summary>
    /// Big-data headers keyed by the sender identity in itsIPSender. A second header from the same
    /// sender replaces the first, and Decode removes the entry after processing.
    /// </summary>
    private Dictionary<string, System.Runtime.Serialization.ISerializable> itsReceivedHeaders = new Dictionary<string, System.Runtime.Serialization.ISerializable>();

    /// <summary>
    /// Clears SmoothingForbidden after a fixed 0.75 second wait. ForbidSmoothing starts it.
    /// </summary>
    private IEnumerator AllowSmoothingDelayed()
    {
        yield return new WaitForSeconds(0.75f);

        SmoothingForbidden = false;
    }

    /// <summary>
    /// Runs once. The five pending lists are created here, so Enqueue methods and ExitSession must
    /// not be called before Start has run.
    /// </summary>
    private void Start()
    {
        itsNetwork = GetComponent<TTNetwork>();
        itsServer = KGFAccessor.GetObject<TTNetworkServer>();
        itsTCPClient = KGFAccessor.GetObject<TTTCPClient>();
        // Both transports report into the same handlers, so everything after connect works the
        // same way whichever transport is active.
        itsTCPClient.EventConnectedToServer += HandleEventClientConnect;
        itsPhotonManager.EventConnectedToServer += HandleEventClientConnect;
        itsTCPClient.EventConnectionFailed += HandleEventClientConnectFailed;
        itsPhotonManager.EventConnectionFailed += HandleEventClientConnectFailed;

        // Only TCP exceptions are subscribed. HandleMutedException logs them and leaves the
        // session with the left-session message.
        itsTCPClient.EventException += HandleMutedException;
        itsTCPClient.EventSessionClosed += HandleEventSessionClosed;
        itsPhotonManager.EventSessionClosed += HandleEventSessionClosed;
        itsNetworkDiscovery = GetComponent<TTNetworkDiscovery>();
        // LAN broadcast changes and Photon room-list updates both raise EventFoundSessionsChanged.
        itsNetworkDiscovery.EventBroadcastsChanged += HandleEventBroadcastsChanged;
        itsPhotonManager.EventRoomListUpdate += HandleEventBroadcastsChanged;
        
        // Only the LAN discovery can report a server that stopped broadcasting; no Photon
        // counterpart is subscribed here.
        itsNetworkDiscovery.EventServerIsNotBroadcastingAnymore += HandleEventServerIsNotBroadcastingAnymore;
        itsGuiDeckItems = KGFAccessor.GetObject<TTGuiDeckItems>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsInputPressure = KGFAccessor.GetObject<TTInputPressure>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsSceneGraphViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();

        // Fresh empty lists; from here on the lists are only cleared, never recreated.
        itsNodeSyncTransformMessages = new List<TTSceneGraphNode>();
        itsNodeSyncAnimationSpeedMessages = new List<TTSceneGraphAnimation>();
        itsNodeSyncAnimationOffsetMessages = new List<TTSceneGraphAnimations>();
        itsNodeSyncAlphaMessages = new List<TTSceneGraphNode>();
        itsNodeSyncDepthMessages = new List<TTSceneGraphNode>();

        // Renaming this peer triggers a resend of the name. SendClientNameChanged does nothing
        // outside a session, so renames before joining are not sent.
        itsNetwork.EventNetworkNameChanged += SendClientNameChanged;
    }

    /// <summary>
    /// Returns this peer's identity. On Photon it is the manager's Guid as a string; on TCP it is
    /// the address stored at connect. The value fills itsIPSender for big data and itsNetworkID for
    /// freeze and lock messages, and OnReceivedClientConnected compares the echoed id against it.
    /// </summary>
    public string GetIP()
    {
        if (itsPhotonManager.itsEnablePhoton)
        {
            return itsPhotonManager.GetGuid().ToString();
        }
        else
        {
            return itsIP;
        }
    }

    /// <summary>
    /// TCP handler table. It is registered again on every TCP connect from
    /// HandleEventClientConnect. Most codes here are the S2AC codes for messages relayed to all
    /// clients.
    /// </summary>
    public void RegisterDataHandlers()
    {
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_ClientConnected, OnReceivedClientConnected);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_ClientDisconnected, OnReceivedClientDisconnected);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AddDrawCommandIncludeFile, OnReceivedDrawCommandIncludeFile);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AddDrawCommandNodeCreateGroup, OnReceivedDrawCommandCreateGroup);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AddDrawCommandNodeCreateImage, OnReceivedDrawCommandCreateImage);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AddDrawCommandNodeCreateLayer, OnReceivedDrawCommandCreateLayer);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AddDrawCommandNodeCreateViewport, OnReceivedDrawCommandCreateViewport);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_NodeLock, OnReceivedNodeLock);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_NodesFreeze, OnReceivedNodesFreeze);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_LineCommandBlock, OnReceivedCommandBlock);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_NodeLockActive, OnReceivedNodeLockActive);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_NodeBake, OnReceivedNodeBake);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_TimeSync, OnReceivedTimeSync);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AnimationsTimeSync, OnReceivedAnimationTimesSync);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AnimationPlayPause, OnReceivedAnimationPlayPause);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AnimationStrengthLinear, OnReceivedAnimationStrength);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AnimationManualControl, OnReceivedAnimationManualControl);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_BackgroundColor, OnReceivedBackgroundColor);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AimTrailCreate, OnReceivedAimTrailCreate);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_AimTrailDestroy, OnReceivedAimTrailDestroy);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_LayerSetPointCount, OnReceivedLayerSetPointCount);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_CanvasChanged, OnReceivedCanvasChanged);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2C_ReplyClientList, OnReceivedClientList);
        // Both big-data codes, to-all and to-one, go to the same handler, which decides what to do
        // from the header's type.
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_SendBigDataToAll, OnReceivedBigData);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2AC_SendBigDataToOne, OnReceivedBigData);
        itsTCPClient.RegisterHandler(TTNetworkProtocol.S2C_MessageReceived, OnReceivedMessageReveived);
        // This handler is registered under the C2S code on both transports, so the host receives
        // the bare-name form and other peers receive the id;name form.
        itsTCPClient.RegisterHandler(TTNetworkProtocol.C2S_ClientNameChanged, OnClientNameChanged);
    }

    /// <summary>
    /// Photon handler table, registered on every Photon connect. Most entries use the C2S code that
    /// SendMessage sends with, so a message arrives under the code the sending peer used. A few
    /// S2AC and S2C codes are registered as well, for messages that use those codes.
    /// </summary>
    public void RegisterDataHandlersPhoton()
    {
        Debug.Log("RegisterDataHandlersPhoton: ");

        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.S2AC_ClientConnected, OnReceivedClientConnected);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.S2AC_ClientDisconnected, OnReceivedClientDisconnected);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AddDrawCommandIncludeFile, OnReceivedDrawCommandIncludeFile);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateGroup, OnReceivedDrawCommandCreateGroup);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateImage, OnReceivedDrawCommandCreateImage);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateLayer, OnReceivedDrawCommandCreateLayer);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateViewport, OnReceivedDrawCommandCreateViewport);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_NodeLock, OnReceivedNodeLock);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_NodesFreeze, OnReceivedNodesFreeze);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_LineCommandBlock, OnReceivedCommandBlock);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_NodeLockActive, OnReceivedNodeLockActive);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_NodeBake, OnReceivedNodeBake);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_TimeSync, OnReceivedTimeSync);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AnimationTimesSync, OnReceivedAnimationTimesSync);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AnimationsPlayPause, OnReceivedAnimationPlayPause);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AnimationStrengthLinear, OnReceivedAnimationStrength);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AnimationManualControl, OnReceivedAnimationManualControl);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_BackgroundColor, OnReceivedBackgroundColor);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AimTrailCreate, OnReceivedAimTrailCreate);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_AimTrailDestroy, OnReceivedAimTrailDestroy);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_LayerSetPointCount, OnReceivedLayerSetPointCount);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_SendBigDataToAll, OnReceivedBigData);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_CanvasChanged, OnReceivedCanvasChanged);
        // Both the C2S and the S2AC to-one big-data codes go to the same handler, as does the
        // to-all code above.
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_SendBigDataToOne, OnReceivedBigData);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.S2AC_SendBigDataToOne, OnReceivedBigData);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.S2C_ReplyClientList, OnReceivedClientList);
        itsPhotonManager.RegisterHandlerForClient(TTNetworkProtocol.C2S_ClientNameChanged, OnClientNameChanged);
    }

    /// <summary>
    /// Convenience overload for callers that have no message Guid and no Photon target; both are
    /// passed as Guid.Empty.
    /// </summary>
    public void SendMessage(short theMessageType, byte[] theBytes, string theLogMessage, string theLogCategory)
    {
        SendMessage(theMessageType, theBytes, theLogMessage, theLogCategory, Guid.Empty, Guid.Empty);
    }

    /// <summary>
    /// Routes one message to the active transport. The message Guid is used only on the TCP path
    /// and the Photon target only on the Photon path. SendBigData passes Guid.Empty as the Photon
    /// target for to-all sends and the receiver's Guid for to-one sends.
    /// </summary>
    public void SendMessage(short theMessageType, byte[] theBytes, string theLogMessage, string theLogCategory, Guid theMessageGuid, Guid theTargetIPForPhoton)
    {
        // A null log message skips logging; an empty string is still logged when logging is
        // enabled.
        if (theLogMessage != null)
        {
            Log(theLogMessage, theLogCategory);
        }

        if (itsPhotonManager != null && itsPhotonManager.itsEnablePhoton)
        {
            // compress
            if (theMessageType == TTNetworkProtocol.C2S_AnimationTimesSync)
            {
                // compressBuffer writes its result into theInBytes through the ref parameter, so
                // the empty starting array is replaced.
                byte[] theInBytes = new byte[0];
                ulong[] usedInSize = new ulong[1];
                brotli.compressBuffer(theBytes, ref theInBytes, usedInSize, true, 9, 19);
                itsPhotonManager.SendData(theMessageType, theInBytes, theTargetIPForPhoton);
            }
            else
            {
                itsPhotonManager.SendData(theMessageType, theBytes, theTargetIPForPhoton);
            }
        }
        else
        {
            // Same compression rule on the TCP path, so a receiver decompresses this type on
            // either transport.
            if (theMessageType == TTNetworkProtocol.C2S_AnimationTimesSync)
            {
                byte[] theInBytes = new byte[0];
                ulong[] usedInSize = new ulong[1];
                brotli.compressBuffer(theBytes, ref theInBytes, usedInSize, true, 9, 19);
                itsTCPClient.SendData(theMessageType, theInBytes, theMessageGuid);

            }
            else
            {
                itsTCPClient.SendData(theMessageType, theBytes, theMessageGuid);
            }
        }
    }

    /// <summary>
    /// Fetches the stored header for the sender and passes the sender on to Decode. The entry must
    /// exist, and OnReceivedBigData stores it just before calling here; a missing key would throw
    /// KeyNotFoundException.
    /// </summary>
    private void DecodeBigData(string theSenderIP)
    {
        var theHeader = itsReceivedHeaders[theSenderIP];

        Decode(theSenderIP);
    }

    /// <summary>
    /// Decompresses the big data received from the given sender and processes it according to its type.
    /// </summary>
    /// <param name="theSenderIP"></param>
    private void Decode(string theSenderIP)
    {
        // The stored header holds the whole compressed payload, so decoding needs nothing except
        // this entry.
        var theBigData = (TTNetworkMessageBigData)itsReceivedHeaders[theSenderIP];
        // Additional data is a semicolon-separated list whose fields depend on the type. For
        // eDeckItem they are scene name, file name and screenshot size; for eDuplicate the node
        // id; for eFile the file id at index 1. A list with too few fields throws
        // IndexOutOfRangeException when the field is read.
        string[] theBigDataAdditionalData = theBigData.itsAdditionalData.Split(';');

        byte[] theByteArray = theBigData.itsPayload;
        byte[] theOutByteArray = new byte[0];
        // When decompression fails, no type branch runs, but the header is still removed below.
        if (brotli.decompressBuffer(theByteArray, ref theOutByteArray, true))
        {
            if (theBigData.itsBigDataType == TTNetworkMessageBigData.eBigDataType.eDeckItem)
            {
                string theSceneName = theBigDataAdditionalData[0];
                string theFileName = theBigDataAdditionalData[1];
                // The decompressed deck-item payload is the screenshot bytes followed by the
                // deck-item bytes, and this field gives the screenshot length. For example, a
                // 10,000 byte payload with size 2,500 gives a 2,500 byte screenshot from offset 0
                // and a 7,500 byte item from offset 2,500. A size larger than the payload makes
                // the second array length negative and throws.
                int theScreenshotSize = int.Parse(theBigDataAdditionalData[2]);

                byte[] dataTotal = new byte[theScreenshotSize];
                byte[] dataDeckItem = new byte[theOutByteArray.Length - dataTotal.Length];

                int length = dataDeckItem.Length;

                // dataTotal receives the screenshot part; both parts go to TTFileIO separately.
                Array.Copy(theOutByteArray, 0, dataTotal, 0, theScreenshotSize);
                Array.Copy(theOutByteArray, theScreenshotSize, dataDeckItem, 0, length);

                itsFileIO.SaveDeckItemFromNetwork(theSceneName, theFileName, dataTotal, dataDeckItem);

                // Reopens the items of the deck currently selected in TTDeckList so the saved item
                // shows up, then shows a GUI notice.
                itsGuiDeckItems.OpenDeckItems(KGFAccessor.GetObject<TTDeckList>().GetSelectedDeck(), false);

                itsNetwork.ShowGuiMessage("MSG_ReceivedDeckItemNetwork", false);
            }
            else if (theBigData.itsBigDataType == TTNetworkMessageBigData.eBigDataType.eAllSceneData)
            {
                List<TTDrawCommandBase> theFileDrawCommands;
                // Whole-scene transfer: the bytes are turned back into a draw command list, which
                // the data store loads in place of network state.
                theFileDrawCommands = TTDrawCommandBase.BytesToCommands(new FileDataConverter(theOutByteArray));

                itsDataStore.LoadCommandsFromNetwork(theFileDrawCommands);
            }

            else if (theBigData.itsBigDataType == TTNetworkMessageBigData.eBigDataType.eDuplicate)
            {
                Guid theNodeID = new Guid(theBigDataAdditionalData[0]);

                // Payload is ASCII text of alternating old and new Guids, as built by
                // SendNodeDuplicate. For example, "a;b;c;d" splits into four parts: i=0 maps a to
                // b and i=2 maps c to d. An odd part count throws at x[i+1], and a repeated old
                // Guid throws in Add.
                string[] x = Encoding.ASCII.GetString(theOutByteArray).Split(';');
                Dictionary<Guid, Guid> dict = new Dictionary<Guid, Guid>();
                for (int i = 0; i < x.Length; i += 2)
                {
                    Guid theOldGuid = new Guid(x[i]);
                    Guid theNewGuid = new Guid(x[i + 1]);
                    dict.Add(theOldGuid, theNewGuid);
                }

                if (EventReceivedMessageNodeDuplicate != null) EventReceivedMessageNodeDuplicate(theNodeID, dict);
            }
            else if (theBigData.itsBigDataType ==TTNetworkMessageBigData.eBigDataType.eFile)
            {
                // Only the second additional-data field is read as the file id; the decompressed
                // bytes are stored under it as they are.
                string theFileNameID = theBigDataAdditionalData[1];

                itsDataStore.AddFile(theFileNameID, theOutByteArray);
            }
        }

        // Removing the header clears the slot for the sender's next transfer. It runs after
        // processing, so an exception above leaves the entry until the same sender's next header
        // replaces it.
        itsReceivedHeaders.Remove(theSenderIP);
    }

    /// <summary>
    /// Writes only when TTNetwork reports that logging is enabled. The message is wrapped in a
    /// Unity rich-text color tag for the console.
    /// </summary>
    private void Log(string theMessage, string theCategory = "")
    {
        if (itsNetwork.GetEnableLogging())
        {
            string theColoredCategory = theCategory;

            if (theColoredCategory == "") theColoredCategory = "<color=#00ffffff>client</color>";
            else theColoredCategory = "<color=#00ffffff>" + theCategory + "</color>";

            Debug.Log("<color=#00ffffff>" + theMessage + "</color>");
        }
    }

    /// <summary>
    /// Payload is the "name,id" string SendClientConnect builds. The first comma separates the two
    /// parts, so a name that contains a comma would shift the id into the wrong field.
    /// </summary>
    private void OnReceivedClientConnected(byte[] theNetworkMessage)
    {
        NetworkDataConverter theDataConverter = new NetworkDataConverter(theNetworkMessage);
        TTNetworkMessageString theMessage = TTNetworkMessageString.Decode(theDataConverter);

        string[] stringsOrIP = theMessage.itsString.Split(',');
        string theClientName = stringsOrIP[0];
        string theClientIP = stringsOrIP[1];
        Debug.Log("OnReceivedClientConnected: " + theClientName + "/" + theClientIP + "/" + GetIP());
        // A match means this is the peer's own announcement coming back. The host then shows a
        // new-session notice with its own name in the user color, and a client shows the
        // connected-to notice with the stored server name. Any other id means another peer has
        // joined.
        if (GetIP() == theClientIP)
        {
            Debug.Log("OnReceivedClientConnected2");

            if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
            {
                Debug.Log("OnReceivedClientConnected2.1");

                string categoryName = ": <color=#" + TTSceneGraphColorManager.itsColorUser + "> " + theClientName + " </color>";
                itsNetwork.ShowGuiMessageCombined("MSG_NewSession", categoryName, false);
            }
            else
            {
                Debug.Log("OnReceivedClientConnected2.2");

                string serverName = ": <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + itsServerName + " </color>";
                itsNetwork.ShowGuiMessageCombined("MSG_ConnectedTo", serverName, true);
            }
        }
        else
        {
            Debug.Log("OnReceivedClientConnected3");

            string name = "<color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + theClientName + " </color> ";
            itsNetwork.ShowGuiMessageCombined("MSG_HasJoinedSession", name, true, true);
        }

        // Raised for every connect message, including this peer's own.
        if (EventReceivedClientConnected != null) EventReceivedClientConnected(theClientIP);

        Log("Received S2AC_ClientConnected: " + theClientName, "cr");
    }

    /// <summary>
    /// Same "name,id" layout as the connect message. The disconnect notice is shown on every peer
    /// whether or not anyone subscribes.
    /// </summary>
    private void OnReceivedClientDisconnected(byte[] theNetworkMessage)
    {
        NetworkDataConverter theDataConverter = new NetworkDataConverter(theNetworkMessage);
        TTNetworkMessageString theMessage = TTNetworkMessageString.Decode(theDataConverter);

        string[] stringsOrIP = theMessage.itsString.Split(',');
        string theClientName = stringsOrIP[0];
        string theClientIP = stringsOrIP[1];

        string name = ": <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + theClientName + " </color>";

        itsNetwork.ShowGuiMessageCombined("MSG_ClientDisconnected", name, false);

        Log("Received S2AC_ClientDisconnected: " + theClientName, "cr");

        // Raised after the notice and the log entry, with the id part only.
        if (EventReceivedClientDisconnected != null) EventReceivedClientDisconnected(theClientIP);
    }

    /// <summary>
    /// Reached only from OnReceivedCommandBlock, because animation-add commands are batched by
    /// SendDrawCommand. Unlike the handlers below, it logs before checking for subscribers.
    /// </summary>
    private void OnReceivedDrawCommandAnimationAdd(byte[] theNetworkMessage)
    {
        TTDrawCommandAnimationAdd theDrawCommand = TTDrawCommandAnimationAdd.Decode(new NetworkDataConverter(theNetworkMessage), true);

        Debug.Log("itsLinearAnimationStrength of drawCommand: " + theDrawCommand.itsLinearAnimationStrength.ToString());

        Log("Received S2AC_AddDrawCommandAnimationAdd: ", "cr");
        if (EventReceivedDrawCommand != null) EventReceivedDrawCommand(theDrawCommand);
    }

    /// <summary>
    /// Also reached only through a command block.
    /// </summary>
    private void OnReceivedDrawCommandAnimationDelete(byte[] theNetworkMessage)
    {
        TTDrawCommandAnimationDelete theDrawCommand = TTDrawCommandAnimationDelete.Decode(new NetworkDataConverter(theNetworkMessage), true);

        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandAnimationDelete: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    /// <summary>
    /// Registered directly as a handler, matching SendDrawCommand, which sends include-file
    /// commands without batching.
    /// </summary>
    private void OnReceivedDrawCommandIncludeFile(byte[] theNetworkMessage)
    {
        TTDrawCommandIncludeFile theDrawCommand = TTDrawCommandIncludeFile.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandIncludeFile: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    /// <summary>
    /// The three line handlers are reached only from OnReceivedCommandBlock, in block order, so a
    /// line's init, added points and finish arrive in the order the sender queued them.
    /// </summary>
    private void OnReceivedDrawCommandLineAddPoint(byte[] theNetworkMessage)
    {
        TTDrawCommandLineAddPoint theDrawCommand = TTDrawCommandLineAddPoint.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandLineAddPoint: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    private void OnReceivedDrawCommandLineFinish(byte[] theNetworkMessage)
    {
        TTDrawCommandLineFinish theDrawCommand = TTDrawCommandLineFinish.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandLineFinish: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    private void OnReceivedDrawCommandLineInit(byte[] theNetworkMessage)
    {
        TTDrawCommandLineInit theDrawCommand = TTDrawCommandLineInit.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandLineInit: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    /// <summary>
    /// Group, image, layer and viewport creation are registered directly, since SendDrawCommand
    /// sends them with SendMessage.
    /// </summary>
    private void OnReceivedDrawCommandCreateGroup(byte[] theNetworkMessage)
    {
        TTDrawCommandNodeCreateGroup theDrawCommand = TTDrawCommandNodeCreateGroup.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandNodeCreateGroup: " + theDrawCommand.GetNodeID().ToString(), "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    private void OnReceivedDrawCommandCreateImage(byte[] theNetworkMessage)
    {
        TTDrawCommandNodeCreateImage theDrawCommand = TTDrawCommandNodeCreateImage.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandNodeCreateImage: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    private void OnReceivedDrawCommandCreateLayer(byte[] theNetworkMessage)
    {
        TTDrawCommandNodeCreateLayer theDrawCommand = TTDrawCommandNodeCreateLayer.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandNodeCreateLayer: " + theDrawCommand.GetNodeID().ToString(), "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    private void OnReceivedDrawCommandCreateViewport(byte[] theNetworkMessage)
    {
        TTDrawCommandNodeCreateViewport theDrawCommand = TTDrawCommandNodeCreateViewport.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandNodeCreateViewport: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    /// <summary>
    /// Node deletes are batched on the sending side, so this runs only from OnReceivedCommandBlock.
    /// </summary>
    private void OnReceivedDrawCommandNodeDelete(byte[] theNetworkMessage)
    {
        TTDrawCommandNodeDelete theDrawCommand = TTDrawCommandNodeDelete.Decode(new NetworkDataConverter(theNetworkMessage), true);
        if (EventReceivedDrawCommand != null)
        {
            Log("Received S2AC_AddDrawCommandNodeDelete: ", "cr");
            EventReceivedDrawCommand(theDrawCommand);
        }
    }

    /// <summary>
    /// Transform, alpha, depth and animation-speed syncs are all batched, so these handlers run
    /// only from a command block, and each raises its event once per entry.
    /// </summary>
    private void OnReceivedNodeSyncTransform(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeSyncTransform theMessage = TTNetworkMessageNodeSyncTransform.Decode(new NetworkDataConverter(theNetworkMessage));

        if (EventReceivedMessageNodeSyncTransform != null)
        {
            Log("Received S2AC_NodeSyncTransform", "cr");
            EventReceivedMessageNodeSyncTransform(theMessage);
        }
    }

    private void OnReceivedNodeSyncAlpha(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeSyncAlpha theMessage = TTNetworkMessageNodeSyncAlpha.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodeSyncAlpha != null)
        {
            Log("Received S2AC_NodeSyncAlpha", "cr");
            EventReceivedMessageNodeSyncAlpha(theMessage);
        }
    }

    private void OnReceivedNodeSyncDepth(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeSyncDepth theMessage = TTNetworkMessageNodeSyncDepth.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodeSyncDepth != null)
        {
            Log("Received S2AC_NodeSyncDepth", "cr");
            EventReceivedMessageNodeSyncDepth(theMessage);
        }
    }

    private void OnReceivedNodeSyncAnimationSpeed(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeSyncAnimationSpeed theMessage = TTNetworkMessageNodeSyncAnimationSpeed.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAnimationSpeed != null)
        {
            Log("Received S2AC_NodeSyncAnimationSpeed", "cr");
            EventReceivedMessageAnimationSpeed(theMessage);
        }
    }

    /// <summary>
    /// Lock, freeze, lock-active and bake messages are sent directly, so they have registered
    /// handlers.
    /// </summary>
    private void OnReceivedNodeLock(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeLock theMessage = TTNetworkMessageNodeLock.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodeLock != null)
        {
            Log("Received S2AC_NodeLock", "cr");
            EventReceivedMessageNodeLock(theMessage);
        }
    }

    private void OnReceivedNodesFreeze(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeFreeze theMessage = TTNetworkMessageNodeFreeze.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodesFreeze != null)
        {
            Log("Received S2AC_NodesFreeze", "cr");
            EventReceivedMessageNodesFreeze(theMessage);
        }
    }

    /// <summary>
    /// Unpacks a command block that BlockCommands built on the sending peer. Each entry was
    /// compressed on its own, so each is decompressed here and dispatched by its C2S type code in
    /// list order. An entry that fails to decompress, or whose code is not listed, is skipped
    /// without a log.
    /// </summary>
    private void OnReceivedCommandBlock(byte[] theNetworkMessage)
    {
        TTNetworkMessageByteArrays theMessage = TTNetworkMessageByteArrays.Decode(new NetworkDataConverter(theNetworkMessage), true);

        for (int i = 0; i < theMessage.itsTypes.Count; i++)
        {
            byte[] theBytes = new byte[0];
            if (brotli.decompressBuffer(theMessage.itsCommands[i], ref theBytes, true))
            {
                // The codes are the C2S ones even on the TCP path, because they are the inner
                // codes the sender wrote into the block, not the code of the carrying message.
                if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandLineAddPoint) OnReceivedDrawCommandLineAddPoint(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandLineFinish) OnReceivedDrawCommandLineFinish(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandLineInit) OnReceivedDrawCommandLineInit(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_NodeSyncTransform) OnReceivedNodeSyncTransform(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_NodeSyncAnimationSpeed) OnReceivedNodeSyncAnimationSpeed(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AnimationsOffset) OnReceivedAnimationOffset(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_NodeSyncAlpha) OnReceivedNodeSyncAlpha(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_NodeSyncDepth) OnReceivedNodeSyncDepth(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandAnimationAdd) OnReceivedDrawCommandAnimationAdd(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandAnimationDelete) OnReceivedDrawCommandAnimationDelete(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AddDrawCommandNodeDelete) OnReceivedDrawCommandNodeDelete(theBytes);
                else if (theMessage.itsTypes[i] == TTNetworkProtocol.C2S_AimTrailSetPosition) OnReceivedAimTrailSetPosition(theBytes);
            }
        }
    }

    /// <summary>
    /// Lock-active, bake and time-sync messages are forwarded without logging.
    /// </summary>
    private void OnReceivedNodeLockActive(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeLockActive theMessage = TTNetworkMessageNodeLockActive.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodeLockActive != null) EventReceivedMessageNodeLockActive(theMessage);
    }

    private void OnReceivedNodeBake(byte[] theNetworkMessage)
    {
        TTNetworkMessageNodeBake theMessage = TTNetworkMessageNodeBake.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageNodeBake != null) EventReceivedMessageNodeBake(theMessage);
    }

    private void OnReceivedTimeSync(byte[] theNetworkMessage)
    {
        TTNetworkMessageFloat theMessage = TTNetworkMessageFloat.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageTimeSync != null) EventReceivedMessageTimeSync(theMessage);
    }

    /// <summary>
    /// This type arrives compressed as a whole message, as SendMessage sends it, so it must be
    /// decompressed before decoding. The decoder reads whatever decompressBuffer left in theBytes.
    /// </summary>
    private void OnReceivedAnimationTimesSync(byte[] theNetworkMessage)
    {
        byte[] theBytes = new byte[0];
        brotli.decompressBuffer(theNetworkMessage, ref theBytes, true);
        TTNetworkMessageAnimationsSyncTime theMessage = TTNetworkMessageAnimationsSyncTime.Decode(new NetworkDataConverter(theBytes));
        if (EventReceivedMessageAnimationsTimeSync != null) EventReceivedMessageAnimationsTimeSync(theMessage);
    }

    /// <summary>
    /// The remaining handlers follow one pattern: decode, then log and raise only when the event
    /// has subscribers.
    /// </summary>
    private void OnReceivedAnimationPlayPause(byte[] theNetworkMessage)
    {
        TTNetworkMessageAnimationsPlayPause theMessage = TTNetworkMessageAnimationsPlayPause.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAnimationsPlayPause != null)
        {
            Log("Received S2AC_AnimationPlayPause", "cr");
            EventReceivedMessageAnimationsPlayPause(theMessage);
        }
    }

    /// <summary>
    /// Offsets come only from command blocks, since SendAnimationOffset batches them.
    /// </summary>
    private void OnReceivedAnimationOffset(byte[] theNetworkMessage)
    {
        TTNetworkMessageAnimationsOffset theMessage = TTNetworkMessageAnimationsOffset.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAnimationsOffset != null)
        {
            Log("Received S2AC_AnimationOffset", "cr");
            EventReceivedMessageAnimationsOffset(theMessage);
        }
    }

    private void OnReceivedAnimationStrength(byte[] theNetworkMessage)
    {
        TTNetworkMessageLinearAnimationStrength theMessage = TTNetworkMessageLinearAnimationStrength.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAnimationStrength != null)
        {
            Log("Received S2AC_AnimationStrengthLinear", "cr");
            EventReceivedMessageAnimationStrength(theMessage);
        }
    }

    private void OnReceivedAnimationManualControl(byte[] theNetworkMessage)
    {
        TTNetworkMessageAnimationsManualControl theMessage = TTNetworkMessageAnimationsManualControl.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAnimationManualControl != null)
        {
            Log("Received S2AC_AnimationManualControl", "cr");
            EventReceivedMessageAnimationManualControl(theMessage);
        }
    }

    private void OnReceivedBackgroundColor(byte[] theNetworkMessage)
    {
        TTNetworkMessageColor theMessage = TTNetworkMessageColor.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageBackgroundColor != null)
        {
            Log("Received S2AC_BackgroundColor", "cr");
            EventReceivedMessageBackgroundColor(theMessage);
        }
    }

    private void OnReceivedAimTrailCreate(byte[] theNetworkMessage)
    {
        TTNetworkMessageAimTrailCreate theMessage = TTNetworkMessageAimTrailCreate.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAimTrailCreate != null)
        {
            Log("Received S2AC_AimTrailCreate", "cr");
            EventReceivedMessageAimTrailCreate(theMessage);
        }
    }

    private void OnReceivedCanvasChanged(byte[] theNetworkMessage)
    {
        TTNetworkMessageCanvasChanged theMessage = TTNetworkMessageCanvasChanged.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedCanvasChanged != null)
        {
            Log("Received S2AC_CanvasChanged", "cr");
            EventReceivedCanvasChanged(theMessage);
        }
    }

    private void OnReceivedAimTrailDestroy(byte[] theNetworkMessage)
    {
        TTNetworkMessageAimTrailDestroy theMessage = TTNetworkMessageAimTrailDestroy.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAimTrailDestroy != null)
        {
            Log("Received S2AC_AimTrailDestroy", "cr");
            EventReceivedMessageAimTrailDestroy(theMessage);
        }
    }

    /// <summary>
    /// Aim-trail positions come only from command blocks; creating and destroying a trail arrive as
    /// direct messages.
    /// </summary>
    private void OnReceivedAimTrailSetPosition(byte[] theNetworkMessage)
    {
        TTNetworkMessageAimTrailSetPosition theMessage = TTNetworkMessageAimTrailSetPosition.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageAimTrailSetPosition != null)
        {
            Log("Received S2AC_AimTrailSetPosition", "cr");
            EventReceivedMessageAimTrailSetPosition(theMessage);
        }
    }

    private void OnReceivedLayerSetPointCount(byte[] theNetworkMessage)
    {
        TTNetworkMessageLayerSetPointCount theMessage = TTNetworkMessageLayerSetPointCount.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageLayerSetPointCount != null)
        {
            Log("Received S2AC_LayerSetPointCount", "cr");
            EventReceivedMessageLayerSetPointCount(theMessage);
        }
    }

    /// <summary>
    /// The list string is logged and passed on as it is; its format is set by the sender.
    /// </summary>
    private void OnReceivedClientList(byte[] theNetworkMessage)
    {
        TTNetworkMessageString theMessage = TTNetworkMessageString.Decode(new NetworkDataConverter(theNetworkMessage));
        string theList = theMessage.itsString;
        Log("Received S2C_SendClientList: " + theList, "cr");
        if (EventReceivedClientList != null) EventReceivedClientList(theList);
    }

    /// <summary>
    /// The header carries the full compressed payload, so one message is one complete transfer. It
    /// is stored under the sender's identity and decoded at once, so the entry normally lives only
    /// for the duration of this call.
    /// </summary>
    private void OnReceivedBigData(byte[] theNetworkMessage)
    {
        TTNetworkMessageBigData theHeader = TTNetworkMessageBigData.Decode(new NetworkDataConverter(theNetworkMessage));
        string theSenderIP = theHeader.itsIPSender;
        itsReceivedHeaders[theSenderIP] = theHeader;
        Log("Received BigData: " + theHeader.itsPayloadSize.ToString(), "cr");
        DecodeBigData(theSenderIP);

    }

    /// <summary>
    /// Decodes the acknowledgement message and passes it on without logging.
    /// </summary>
    private void OnReceivedMessageReveived(byte[] theNetworkMessage)
    {
        TTNetworkMessageReceived theMessage = TTNetworkMessageReceived.Decode(new NetworkDataConverter(theNetworkMessage));
        if (EventReceivedMessageReceived != null) EventReceivedMessageReceived(theMessage);
    }

    private void OnClientNameChanged(byte[] theNetworkMessage)
    {
        TTNetworkMessageString theMessage = TTNetworkMessageString.Decode(new NetworkDataConverter(theNetworkMessage));
        // The string overload of Split is used. A name that contains a semicolon produces more
        // parts, and only the part before its first semicolon is used as the name.
        string[] theStrings = theMessage.itsString.Split(";");
        if (theStrings.Length < 2) return; // a peer's own C2S message (the name only), meant for the host, who sends "ip;name" on
        string theClientID = theStrings[0];
        string theClientName = theStrings[1];
        if (EventReceivedClientNameChanged != null) EventReceivedClientNameChanged(theClientID, theClientName);
    }

    /// <summary>
    /// Stops the LAN discovery component; it has the same effect as StopDiscovery.
    /// </summary>
    public void StopFindingSessions()
    {
        itsNetworkDiscovery.Stop();
    }

    /// <summary>
    /// On Photon, joining the lobby starts room-list updates, which come back through
    /// EventRoomListUpdate. On TCP, the discovery client starts listening for broadcasts.
    /// </summary>
    public void StartFindingSessions()
    {
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.JoinLobby();
        }
        else
        {
            itsNetworkDiscovery.StartClient();
        }
    }

    /// <summary>
    /// Returns the active transport's current list of found sessions; the key and value meanings
    /// are defined by those components.
    /// </summary>
    public Dictionary<string, string> GetFoundSessions()
    {
        if (itsPhotonManager.itsEnablePhoton)
        {
            return itsPhotonManager.GetRooms();

        }
        else
        {
            return itsNetworkDiscovery.GetBroadcastMessages();
        }
    }

    /// <summary>
    /// Starting a join does not mean it succeeded: the outcome arrives later through
    /// HandleEventClientConnect or HandleEventClientConnectFailed. The address is logged before the
    /// branch, so it must not be null even on the Photon path, where only the server name is used
    /// as the room name.
    /// </summary>
    public void JoinSession(System.Net.IPAddress theIPAdress, string theServerName)
    {
        Debug.Log("Join Session: " + theIPAdress.ToString() + "/" + theServerName);
        if (EventBeforeJoinSession != null)
        {
            Debug.Log("invoke before join session event");
            EventBeforeJoinSession();
        }

        // Stored before connecting, because connect, failure and exit messages all read it.
        itsServerName = theServerName;
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.JoinRoom(theServerName);
        }
        else
        {
            // On TCP the client is initialised with the network port before each connect.
            itsTCPClient.Init(itsNetwork.itsPort);
            itsTCPClient.ConnectToServer(theIPAdress);
        }
    }

    /// <summary>
    /// Leaves the session on either transport. Only client and unconnected roles get the
    /// left-session notice and the canvas-format switch; a host skips both but still resets its
    /// role and closes the transport.
    /// </summary>
    public void ExitSession(bool theShowLeftSessionMessage = true)
    {
        TTNetwork.eNetworkType theNetworkType = itsNetwork.GetNetworkType();

        if (theNetworkType == TTNetwork.eNetworkType.eClient || theNetworkType == TTNetwork.eNetworkType.eNone)
        {
            if (theShowLeftSessionMessage)
            {
                string categoryName = " <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + itsServerName + " </color>";

                itsNetwork.ShowGuiMessageCombined("MSG_LeftSession", categoryName, false);
            }

            TTGlobals.SwitchCanvasFormat(true);
        }

        // The role is reset before the transport closes, so any code that checks the network type
        // during teardown already sees none.
        itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);

        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.LeaveRoom();
        }
        else
        {
            itsTCPClient.CloseClient();
        }

        // Queued syncs are dropped unsent, so a later session does not send stale nodes.
        itsNodeSyncTransformMessages.Clear();
        itsNodeSyncAnimationOffsetMessages.Clear();
        itsNodeSyncAnimationSpeedMessages.Clear();
        itsNodeSyncAlphaMessages.Clear();
        itsNodeSyncDepthMessages.Clear();

        // Hides any progress bar message, for example one still shown for an unfinished transfer.
        TTGuiMessageSystem.HideProgressBarMessageStatic();

        InSession = false;

        if (EventLeftSession != null) EventLeftSession();
        EventLeftSessionWithInfo?.Invoke(itsPhotonManager.itsEnablePhoton);
    }

    /// <summary>
    /// Not a Unity message, so nothing is flushed unless something calls this method regularly.
    /// Each flush turns queued objects into block entries through BlockCommands and then sends the
    /// block in one message.
    /// </summary>
    public void UpdateMethod()
    {
        // Throttle: with wait w, a block sent at time t holds off the next flush until Time.time
        // exceeds t + w. Overflow sends in BlockCommands also update t, so they push the next
        // flush back too.
        if (Time.time > (itsSendCommandBlockTime + itsSendCommandBlockWait))
        {
            // Transforms go first, then speeds, alpha, depth and offsets, and the receiver
            // dispatches them in the same order. Adding entries can overflow the size limit and
            // send a partial block early.
            foreach (TTSceneGraphNode theNode in itsNodeSyncTransformMessages)
            {
                // Passes true for smoothing; SmoothingForbidden can still turn it off inside
                // SendNodeSyncTransform.
                SendNodeSyncTransform(theNode, true);
            }
            itsNodeSyncTransformMessages.Clear();

            foreach (TTSceneGraphAnimation theAnimation in itsNodeSyncAnimationSpeedMessages)
            {
                SendNodeSyncAnimationSpeed(theAnimation);
            }
            itsNodeSyncAnimationSpeedMessages.Clear();

            foreach (TTSceneGraphNode theNode in itsNodeSyncAlphaMessages)
            {
                SendNodeSyncAlpha(theNode);
            }
            itsNodeSyncAlphaMessages.Clear();

            foreach (TTSceneGraphNode theNode in itsNodeSyncDepthMessages)
            {
                SendNodeSyncDepth(theNode);
            }
            itsNodeSyncDepthMessages.Clear();

            // Offsets are sent as one message for all queued animation nodes, not one per node.
            SendAnimationOffset(itsNodeSyncAnimationOffsetMessages);
            itsNodeSyncAnimationOffsetMessages.Clear();

            // Sends whatever the loops above and any direct BlockCommands callers have queued; an
            // empty block sends nothing.
            SendCommandBlock(true);
        }
        // Discovery timeouts are checked on every call, outside the throttle.
        itsNetworkDiscovery.CheckForTimeouts();
    }

    /// <summary>
    /// Shared success handler for both transports. It registers that transport's handler table,
    /// picks host or client, announces this peer with SendClientConnect and only then marks the
    /// session active. SendClientConnect returns early when the transport reports it is not
    /// connected.
    /// </summary>
    private void HandleEventClientConnect(string theIP, string theServerIP)
    {
        if (itsPhotonManager.itsEnablePhoton)
        {
            RegisterDataHandlersPhoton();

            // On Photon, the role comes from whether the manager reports this peer as the server.
            if (itsPhotonManager.GetIsServer())
            {
                itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eHost);
            }
            else
            {
                itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eClient);
            }

            SendClientConnect(theIP);
        }
        else
        {
            RegisterDataHandlers();

            // Parse throws FormatException for a string that is not an address. That happens
            // before itsIP is stored, so the session is never marked active.
            System.Net.IPAddress theIPAdr = System.Net.IPAddress.Parse(theIP);
            // On TCP, this peer is host when the local TTNetworkServer is running; any other
            // connect makes it a client.
            if (itsServer.GetIsRunning())
            {
                itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eHost);
            }
            else
            {
                itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eClient);
            }

            // Stored before announcing, so GetIP already returns this address when the echoed
            // connect message is compared against it.
            itsIP = theIP;
            SendClientConnect(theIP);
        }

        InSession = true;

        if (EventJoinedSession != null) EventJoinedSession();
        EventJoinedSessionWithInfo?.Invoke(itsPhotonManager.itsEnablePhoton, itsNetwork.GetNetworkType());
    }

    /// <summary>
    /// Shows the failed address in red, raises the failed event and then exits with false, so no
    /// left-session notice follows the failure notice.
    /// </summary>
    private void HandleEventClientConnectFailed(string theServerIP)
    {
        string formatedIP = ": <color=#" + TTSceneGraphColorManager.itsColorRed + "> " + theServerIP + " </color>";
        itsNetwork.ShowGuiMessageCombined("MSG_FailedToConnect", formatedIP, false);

        Log("Connecting to server: " + theServerIP + " failed!", "");
        Debug.Log("Connecting to server: " + theServerIP + " failed!");

        if (EventJoinSessionFailed != null) EventJoinSessionFailed();

        ExitSession(false);
    }

    /// <summary>
    /// Shows the exception text in red in the GUI, logs it and exits with the default left-session
    /// notice.
    /// </summary>
    private void HandleException(Exception theException)
    {
        Debug.Log("Failed connecting to server");
        string formatedException = ": <color=#" + TTSceneGraphColorManager.itsColorRed + "> " + theException.ToString() + " </color>";
        itsNetwork.ShowGuiMessageCombined("MSG_Exception", formatedException, false);

        Log("Exception while connecting to server: " + theException, "");
        Debug.Log("Exception while connecting to server: " + theException);

        ExitSession();
    }

    /// <summary>
    /// Gives no error notice in the GUI, only a log line. ExitSession(true) still shows the
    /// left-session notice to client and unconnected roles.
    /// </summary>
    private void HandleMutedException(Exception theException)
    {
        Log("Exception, therefore exit", "");
        Debug.Log("Exception, therefore exit: " + theException);

        ExitSession(true);
    }

    /// <summary>
    /// Resets the role to none and raises EventReceivedClientDisconnect; queues and InSession are
    /// left as they are.
    /// </summary>
    private void HandleEventClientStop()
    {
        itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);

        if (EventReceivedClientDisconnect != null) EventReceivedClientDisconnect();
    }

    /// <summary>
    /// Shared by both transports. It shows the server-closed notice and then exits, which also
    /// shows the left-session notice for clients.
    /// </summary>
    private void HandleEventSessionClosed()
    {
        Log("Session closed by server", "");
        itsNetwork.ShowGuiMessage("MSG_SessionClosedServer", false, TTSceneGraphColorManager.itsColorOthers);

        ExitSession();
    }

    private void HandleEventBroadcastsChanged()
    {
        if (EventFoundSessionsChanged != null) EventFoundSessionsChanged();
    }

    /// <summary>
    /// The endpoint is not shown; the notice is generic.
    /// </summary>
    private void HandleEventServerIsNotBroadcastingAnymore(string theEndPoint)
    {
        itsNetwork.ShowGuiMessage("MSG_ServerWentOffline", false, TTSceneGraphColorManager.itsColorOthers);
    }

    /// <summary>
    /// Almost every send method checks this first, so it decides whether outgoing traffic happens
    /// at all. Each transport reports its own connected state.
    /// </summary>
    public bool GetIsConnected()
    {
        if (itsPhotonManager.itsEnablePhoton)
        {
            if (itsPhotonManager == null) return false;
            else return itsPhotonManager.GetIsConnected();
        }
        else
        {
            if (itsTCPClient == null) return false;
            else return itsTCPClient.IsConnected;
        }

    }

    /// <summary>
    /// Announces this peer as "name,id"; every peer, this one included, reacts in
    /// OnReceivedClientConnected. It calls the transports directly instead of going through
    /// SendMessage, so it is uncompressed and carries an empty message Guid.
    /// </summary>
    public void SendClientConnect(string theIP)
    {
        if (!GetIsConnected()) return;

        string theName = itsNetwork.GetNetworkName();
        string theIPString = theIP;
        TTNetworkMessageString theMessage = new TTNetworkMessageString();
        // The separator must stay a comma, because OnReceivedClientConnected and
        // OnReceivedClientDisconnected split on it.
        theMessage.itsString = theName + "," + theIPString;

        Debug.Log("Sent C2S_ClientConnect: " + theMessage.itsString);
        Log("Sent C2S_ClientConnect: " + theMessage.itsString, "cs");

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        byte[] theBytes = theMessage.GetBytes(theDataConverter);
        if (itsPhotonManager != null && itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(TTNetworkProtocol.C2S_ClientConnect, theBytes, Guid.Empty);
        }
        else
        {
            itsTCPClient.SendData(TTNetworkProtocol.C2S_ClientConnect, theBytes, Guid.Empty);
        }
    }

    /// <summary>
    /// Sends only the new name. Receivers act only on the two-part id;name form, so this bare
    /// message changes nothing on them directly.
    /// </summary>
    public void SendClientNameChanged()
    {
        // The guard checks InSession rather than the transport, so renames between connect and the
        // end of HandleEventClientConnect are not sent.
        if (!InSession) return;

        TTNetworkMessageString theMessage = new TTNetworkMessageString();
        theMessage.itsString += itsNetwork.GetNetworkName();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        byte[] theBytes = theMessage.GetBytes(theDataConverter);

        if (itsPhotonManager != null && itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(TTNetworkProtocol.C2S_ClientNameChanged, theBytes, Guid.Empty);
        }
        else
        {
            itsTCPClient.SendData(TTNetworkProtocol.C2S_ClientNameChanged, theBytes, Guid.Empty);
        }
    }

    /// <summary>
    /// The request carries an empty string. The reply comes back as S2C_ReplyClientList and reaches
    /// OnReceivedClientList.
    /// </summary>
    public void SendRequestConnectedClientIDs()
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageString theMessage = new TTNetworkMessageString();
        theMessage.itsString = "";

        Log("Sent C2S_RequestClientList" + theMessage, "cs");

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        byte[] theBytes = theMessage.GetBytes(theDataConverter);
        if (itsPhotonManager.itsEnablePhoton)
        {
            itsPhotonManager.SendData(TTNetworkProtocol.C2S_RequestClientList, theBytes, Guid.Empty);
        }
        else if (itsTCPClient != null)
        {
            itsTCPClient.SendData(TTNetworkProtocol.C2S_RequestClientList, theBytes, Guid.Empty);
        }

    }

    /// <summary>
    /// Compresses the whole payload once and wraps it in a header with type, sender, receiver and
    /// additional data. Receivers key the transfer by itsIPSender, which GetIP fills. If
    /// compression fails, an error is logged and nothing is sent.
    /// </summary>
    public void SendBigData(TTNetworkMessageBigData.eBigDataType theType, string theClientIP, byte[] theBytes, string theAdditionalData, bool theSendToAllTargets = false, bool theShowMessage = true)
    {
        if (!GetIsConnected()) return;
        // A host with too few connected clients sends nothing; clients always pass this check.
        if (!GetSendPrerequisitesForHost()) return;

        byte[] theOutBytes = new byte[0];
        ulong[] dummy = new ulong[1];
        if (!brotli.compressBuffer(theBytes, ref theOutBytes, dummy, true, 9, 19))
        {
            KGFDebug.LogError("compression failed!", "brotli");
            return;
        }

        TTNetworkMessageBigData theBigData = new TTNetworkMessageBigData();
        theBigData.itsIPReceiver = theClientIP;
        theBigData.itsIPSender = GetIP();
        // The stored size is the compressed length; the receiver logs it before decompressing.
        theBigData.itsPayloadSize = theOutBytes.Length;
        theBigData.itsPayload = theOutBytes;
        theBigData.itsSendToAllTargets = theSendToAllTargets;
        Guid theLoadGuid = Guid.Empty;

        theBigData.itsBigDataType = theType;
        theBigData.itsAdditionalData = theAdditionalData;

        SendBigData(theBigData, theLoadGuid);
    }

    /// <summary>
    /// Only a host is restricted: it passes when the server reports more than one connected client.
    /// For example, a count of 1 returns false and 2 returns true. A client or unconnected role
    /// always gets true.
    /// </summary>
    public bool GetSendPrerequisitesForHost()
    {
        bool theReturnValue = true;
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
        {
            theReturnValue = itsServer.GetNumberOfConnectedClients() > 1;
        }
        return theReturnValue;
    }

    /// <summary>
    /// Chooses the code and Photon target from the header. To-all sends use C2S_SendBigDataToAll
    /// with an empty target. To-one sends use C2S_SendBigDataToOne; on Photon the target is parsed
    /// from itsIPReceiver, and on TCP the target stays empty, so the receiver is given only inside
    /// the header.
    /// </summary>
    public void SendBigData(TTNetworkMessageBigData theBigData, Guid theMessageGuid)
    {
        if (!GetIsConnected()) return;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();

        if (theBigData.itsSendToAllTargets)
        {
            SendMessage(TTNetworkProtocol.C2S_SendBigDataToAll, theBigData.GetBytes(theDataConverter), "Sent C2S_SendBigData to all clients ", "cs", theMessageGuid, Guid.Empty);
        }
        else
        {
            if (itsPhotonManager.itsEnablePhoton)
            {
                // Guid.Parse throws FormatException when itsIPReceiver is not a Guid string, such
                // as a TCP address.
                Guid theReceiverGuid = Guid.Parse(theBigData.itsIPReceiver);
                SendMessage(TTNetworkProtocol.C2S_SendBigDataToOne, theBigData.GetBytes(theDataConverter), "Sent C2C_SendBigData to: " + theBigData.itsIPReceiver, "cs", theMessageGuid, theReceiverGuid);
            }
            else
            {
                SendMessage(TTNetworkProtocol.C2S_SendBigDataToOne, theBigData.GetBytes(theDataConverter), "Sent C2C_SendBigData to: " + theBigData.itsIPReceiver, "cs", theMessageGuid, Guid.Empty);
            }
        }
    }

    /// <summary>
    /// Time of the last block send, read by UpdateMethod's throttle.
    /// </summary>
    private float itsSendCommandBlockTime;
    /// <summary>
    /// Minimum gap after a block send before UpdateMethod flushes again.
    /// </summary>
    private float itsSendCommandBlockWait;

    /// <summary>
    /// Compresses one command and appends it with its type code to the current block; it never
    /// sends by itself unless the block would exceed itsMaximalPhotonPackageSize. For example, with
    /// limit 1000, 900 bytes queued and a new 150 byte entry, 1050 exceeds the limit, so the 900
    /// byte block is sent and the new entry starts the next block.
    /// </summary>
    public void BlockCommands(int theType, byte[] theBytes)
    {
        if (!GetIsConnected()) return;

        byte[] theInBytes = new byte[0];
        ulong[] usedInSize = new ulong[1];
        brotli.compressBuffer(theBytes, ref theInBytes, usedInSize, true, 9, 19);

        NetworkDataConverter theDataConverter = new NetworkDataConverter();

        if (itsNetWorkMessageByteArrays != null)
        {
            // The limit comes from the Photon manager but applies on TCP too. A single entry
            // larger than the limit is not split; it ends up alone in a block.
            if (itsCurrentNumberOfBytes + theInBytes.Length > itsPhotonManager.itsMaximalPhotonPackageSize)
            {
                SendCommandBlock();
                itsNetWorkMessageByteArrays.AddCommand(theType, theInBytes);
                itsCurrentNumberOfBytes += theInBytes.Length;
                return;
			}

			itsNetWorkMessageByteArrays.AddCommand(theType, theInBytes);
			itsCurrentNumberOfBytes += theInBytes.Length;
			return;
		}

        // First use: the block is created and seeded with this entry.
        itsNetWorkMessageByteArrays = new TTNetworkMessageByteArrays();
        itsNetWorkMessageByteArrays.AddCommand(theType, theInBytes);
		itsCurrentNumberOfBytes += theInBytes.Length;
	}

	/// <summary>
	/// Sends the whole block as one C2S_LineCommandBlock message, then starts a fresh empty block,
	/// resets the byte count and records the send time for the throttle. A missing or empty block
	/// sends nothing and leaves the time unchanged.
	/// </summary>
	private void SendCommandBlock(bool theAutoSend = false)
    {
        if (itsNetWorkMessageByteArrays == null) return;
        if (itsNetWorkMessageByteArrays.itsTypes.Count == 0) return;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_LineCommandBlock, itsNetWorkMessageByteArrays.GetBytes(theDataConverter), "Sent C2S_LineCommandBlock ", "cs");
        itsNetWorkMessageByteArrays = new TTNetworkMessageByteArrays();
		itsCurrentNumberOfBytes = 0;
		itsSendCommandBlockTime = Time.time;
    }

    /// <summary>
    /// Sorts commands into two groups. Animation add and delete, line init, point and finish, and
    /// node delete are batched; include-file and node creation are sent directly. The receiving
    /// side mirrors this split. Matching is on the exact runtime type, so a subclass matches none
    /// of the branches and nothing is sent.
    /// </summary>
    public void SendDrawCommand(TTDrawCommandBase theDrawCommand)
    {
        if (!GetIsConnected()) return;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();

        if (theDrawCommand.GetType() == typeof(TTDrawCommandAnimationAdd))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandAnimationAdd, theDrawCommand.GetBytes(theDataConverter));
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandAnimationDelete))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandAnimationDelete, theDrawCommand.GetBytes(theDataConverter));
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandIncludeFile))
        {
            SendMessage(TTNetworkProtocol.C2S_AddDrawCommandIncludeFile, theDrawCommand.GetBytes(theDataConverter), "Sent C2S_AddDrawCommandIncludeFile ", "cs");
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineAddPoint))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandLineAddPoint, theDrawCommand.GetBytes(theDataConverter));
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineFinish))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandLineFinish, theDrawCommand.GetBytes(theDataConverter));
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineInit))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandLineInit, theDrawCommand.GetBytes(theDataConverter));
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateGroup))
        {
            SendMessage(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateGroup, theDrawCommand.GetBytes(theDataConverter), "Sent C2S_AddDrawCommandNodeCreateGroup: " + theDrawCommand.GetNodeID().ToString(), "cs");
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateImage))
        {
            SendMessage(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateImage, theDrawCommand.GetBytes(theDataConverter), "Sent C2S_AddDrawCommandNodeCreateImage ", "cs");
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateLayer))
        {
            SendMessage(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateLayer, theDrawCommand.GetBytes(theDataConverter), "Sent C2S_AddDrawCommandNodeCreateLayer: " + theDrawCommand.GetNodeID().ToString(), "cs");
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateViewport))
        {
            SendMessage(TTNetworkProtocol.C2S_AddDrawCommandNodeCreateViewport, theDrawCommand.GetBytes(theDataConverter), "Sent C2S_AddDrawCommandNodeCreateViewport ", "cs");
        }
        else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeDelete))
        {
            BlockCommands(TTNetworkProtocol.C2S_AddDrawCommandNodeDelete, theDrawCommand.GetBytes(theDataConverter));			
		}
	}

	/// <summary>
	/// Queues the node until the next UpdateMethod flush. Disconnected calls are ignored, and a
	/// node already queued is not added twice.
	/// </summary>
	public void EnqueueNodeSyncTransform(TTSceneGraphNode theNode)
    {
        if (!GetIsConnected()) return;

        if (!itsNodeSyncTransformMessages.Contains(theNode)) itsNodeSyncTransformMessages.Add(theNode);
    }

    /// <summary>
    /// Same queuing rule as transforms, for the alpha sync list.
    /// </summary>
    public void EnqueueNodeSyncAlpha(TTSceneGraphNode theNode)
    {
        if (!GetIsConnected()) return;

        if (!itsNodeSyncAlphaMessages.Contains(theNode)) itsNodeSyncAlphaMessages.Add(theNode);

    }

    /// <summary>
    /// Same queuing rule, for the depth sync list.
    /// </summary>
    public void EnqueueNodeSyncDepth(TTSceneGraphNode theNode)
    {
        if (!GetIsConnected()) return;


        if (!itsNodeSyncDepthMessages.Contains(theNode)) itsNodeSyncDepthMessages.Add(theNode);

    }

    /// <summary>
    /// Same queuing rule, for animation speeds.
    /// </summary>
    public void EnqueueNodeSyncAnimationSpeed(TTSceneGraphAnimation theAnimation)
    {
        if (!GetIsConnected()) return;

        if (!itsNodeSyncAnimationSpeedMessages.Contains(theAnimation)) itsNodeSyncAnimationSpeedMessages.Add(theAnimation);
    }

    /// <summary>
    /// Adds each animation node not already queued; the whole queue goes out as one offset message
    /// at the next flush.
    /// </summary>
    public void EnqueueNodeSyncAnimationOffset(List<TTSceneGraphAnimations> theAnimations)
    {

        if (!GetIsConnected()) return;

        foreach (TTSceneGraphAnimations theAnimation in theAnimations)
        {
            if (!itsNodeSyncAnimationOffsetMessages.Contains(theAnimation)) itsNodeSyncAnimationOffsetMessages.Add(theAnimation);
        }


    }

    /// <summary>
    /// Reads the node's local transform at call time: position, rotation as the four quaternion
    /// components, and only the x component of scale as a single value. The message is batched, not
    /// sent at once.
    /// </summary>
    public void SendNodeSyncTransform(TTSceneGraphNode theNode, bool allowSmoothing = true)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageNodeSyncTransform theMessage = new TTNetworkMessageNodeSyncTransform();

        Transform transform = theNode.GetTransform();
        theMessage.itsNodeID = theNode.GetID();
        theMessage.itsPositionX = transform.localPosition.x;
        theMessage.itsPositionY = transform.localPosition.y;
        theMessage.itsPositionZ = transform.localPosition.z;
        theMessage.itsRotationX = transform.localRotation.x;
        theMessage.itsRotationY = transform.localRotation.y;
        theMessage.itsRotationZ = transform.localRotation.z;
        theMessage.itsRotationW = transform.localRotation.w;
        theMessage.itsScale = transform.localScale.x;
        // Smoothing is allowed only when the caller asks for it and the forbid window is not
        // active.
        theMessage.itsAllowSmoothing = allowSmoothing && !SmoothingForbidden;

        if(SmoothingForbidden)
        {
            Debug.Log("SmoothingNotAllowed");
        }
        
        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_NodeSyncTransform, theMessage.GetBytes(theDataConverter));
    }

    /// <summary>
    /// Sends the node's local alpha, read at flush time, through the command block.
    /// </summary>
    public void SendNodeSyncAlpha(TTSceneGraphNode theNode)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageNodeSyncAlpha theMessage = new TTNetworkMessageNodeSyncAlpha();
        theMessage.itsNodeID = theNode.GetID();
        theMessage.itsAlpha = theNode.GetAlphaLocal();
		
        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_NodeSyncAlpha, theMessage.GetBytes(theDataConverter));

    }

    /// <summary>
    /// Sends the node's depth through the command block.
    /// </summary>
    public void SendNodeSyncDepth(TTSceneGraphNode theNode)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageNodeSyncDepth theMessage = new TTNetworkMessageNodeSyncDepth();
        theMessage.itsNodeID = theNode.GetID();
        theMessage.itsDepth = theNode.GetDepth();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_NodeSyncDepth, theMessage.GetBytes(theDataConverter));
    }

    /// <summary>
    /// Uses the animation's own id and its local speed value; batched like the other syncs.
    /// </summary>
    public void SendNodeSyncAnimationSpeed(TTSceneGraphAnimation theAnimation)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageNodeSyncAnimationSpeed theMessage = new TTNetworkMessageNodeSyncAnimationSpeed();
        theMessage.itsNodeID = theAnimation.GetID();
        theMessage.itsAnimationSpeed = theAnimation.GetAnimationSpeedLocal();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_NodeSyncAnimationSpeed, theMessage.GetBytes(theDataConverter));
    }

    /// <summary>
    /// Sent directly. The layer id travels as a string, unlike the Guid ids in the lock and freeze
    /// messages.
    /// </summary>
    public void SendLayerSetPointCount(TTSceneGraphLayer theLayer, int thePointCount)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageLayerSetPointCount theMessage = new TTNetworkMessageLayerSetPointCount();
        theMessage.itsNodeID = theLayer.GetID().ToString();
        theMessage.itsPointCount = thePointCount;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_LayerSetPointCount, theMessage.GetBytes(theDataConverter), "Sent C2S_LayerSetPointCount ", "cs");
    }

    /// <summary>
    /// Sends the node ids, this peer's GetIP identity and the freeze flag in one direct message; an
    /// empty node list still sends a message.
    /// </summary>
    public void SendNodesFreeze(List<TTSceneGraphNode> theNodes, bool theFreeze)
    {
        if (!GetIsConnected()) return;

        List<Guid> theGuids = new List<Guid>();

        foreach (TTSceneGraphNode theNode in theNodes)
        {
            theGuids.Add(theNode.GetID());
        }

        TTNetworkMessageNodeFreeze theMessage = new TTNetworkMessageNodeFreeze();
        theMessage.itsNodeIDs = theGuids;

        theMessage.itsNetworkID = GetIP();
        theMessage.itsFreeze = theFreeze;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_NodesFreeze, theMessage.GetBytes(theDataConverter), "Sent C2S_NodesFreeze ", "cs");
    }

    /// <summary>
    /// Sends the ids with GetIP as the network id, the same identity used for freeze.
    /// </summary>
    public void SendNodesLock(List<TTSceneGraphNode> theNodes)
    {
        if (!GetIsConnected()) return;

        List<Guid> theGuids = new List<Guid>();

        foreach (TTSceneGraphNode theNode in theNodes)
        {
            theGuids.Add(theNode.GetID());
        }

        TTNetworkMessageNodeLock theMessage = new TTNetworkMessageNodeLock();
        theMessage.itsNodeIDs = theGuids;
		
		
        theMessage.itsNetworkID = GetIP();


        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_NodeLock, theMessage.GetBytes(theDataConverter), "Sent C2S_NodeLock ", "cs");
    }

    /// <summary>
    /// Uses TTNetwork.GetNetworkID instead of GetIP for the network id; that is also the id source
    /// for the aim-trail messages.
    /// </summary>
    public void SendNodesLockActive(List<TTSceneGraphNode> theNodes)
    {
        if (!GetIsConnected()) return;

        List<Guid> theGuids = new List<Guid>();

        foreach (TTSceneGraphNode theNode in theNodes)
        {
            theGuids.Add(theNode.GetID());
        }

        TTNetworkMessageNodeLockActive theMessage = new TTNetworkMessageNodeLockActive();
        theMessage.itsNodeIDs = theGuids;

        theMessage.itsNetworkID = TTNetwork.GetNetworkID();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_NodeLockActive, theMessage.GetBytes(theDataConverter), "Sent C2S_NodeLockActive ", "cs");
    }

    /// <summary>
    /// Sends one node id and the bake flag directly.
    /// </summary>
    public void SendNodeBake(Guid theNodeID, bool theBake)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageNodeBake theMessage = new TTNetworkMessageNodeBake();
        theMessage.itsNodeID = theNodeID;
        theMessage.itsBake = theBake;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_NodeBake, theMessage.GetBytes(theDataConverter), "Sent C2S_NodeBake ", "cs");
    }

    /// <summary>
    /// Sends canvas width and aspect directly; the log lines before and after the connection check
    /// show whether the guard returned early.
    /// </summary>
    public void SendCanvasChanged(int theCanvasWidth, float theCanvasAspect)
    {
        Debug.Log("SendCanvasChanged1");
        if(!GetIsConnected()) return;

        Debug.Log("SendCanvasChanged2");
        {
            TTNetworkMessageCanvasChanged theMessage = new TTNetworkMessageCanvasChanged();
            theMessage.itsCanvasWidth = theCanvasWidth;
            theMessage.itsCanvasAspect = theCanvasAspect;

            NetworkDataConverter theDataConverter = new NetworkDataConverter();
            SendMessage(TTNetworkProtocol.C2S_CanvasChanged, theMessage.GetBytes(theDataConverter), "Sent C2S_CanvasChanged ", "cs");
        }
    }

    /// <summary>
    /// Sends one float directly, without compression; only animation time syncs are compressed in
    /// SendMessage.
    /// </summary>
    public void SendTimeSync(float theTime)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageFloat theMessage = new TTNetworkMessageFloat();
        theMessage.itsFloat = theTime;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_TimeSync, theMessage.GetBytes(theDataConverter), "Sent C2S_TimeSync ", "crs");
    }

    /// <summary>
    /// Builds a map from animation id string to current time and sends it under the code
    /// SendMessage compresses. An empty map returns before the connection check. For example, two
    /// animations produce two entries.
    /// </summary>
    public void SendAnimationsTimeSync(Dictionary<Guid, TTSceneGraphAnimation> theAnimations)
    {
        if (theAnimations.Count == 0) return;
        if (!GetIsConnected()) return;

        Dictionary<string, float> theTimeDict = new Dictionary<string, float>();

        foreach (KeyValuePair<Guid, TTSceneGraphAnimation> theAnimPair in theAnimations)
        {
            TTSceneGraphAnimation theSceneAnim = theAnimPair.Value;
            theTimeDict.Add(theSceneAnim.GetID().ToString(), theSceneAnim.GetAnimationTimeCurrent());
        }

        TTNetworkMessageAnimationsSyncTime theMessage = new TTNetworkMessageAnimationsSyncTime();
        theMessage.itsAnimationTimes = theTimeDict;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AnimationTimesSync, theMessage.GetBytes(theDataConverter), "Sent C2S_AnimationTimesSync ", "crs");
    }

    /// <summary>
    /// List form of the same message. A list containing the same animation twice throws in Add,
    /// because the id key repeats.
    /// </summary>
    public void SendAnimationsTimeSync(List<TTSceneGraphAnimation> theAnimations)
    {
        if (theAnimations.Count == 0) return;
        if (!GetIsConnected()) return;

        Dictionary<string, float> theTimeDict = new Dictionary<string, float>();

        foreach (TTSceneGraphAnimation theAnim in theAnimations)
        {
            theTimeDict.Add(theAnim.GetID().ToString(), theAnim.GetAnimationTimeCurrent());
        }

        TTNetworkMessageAnimationsSyncTime theMessage = new TTNetworkMessageAnimationsSyncTime();
        theMessage.itsAnimationTimes = theTimeDict;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AnimationTimesSync, theMessage.GetBytes(theDataConverter), "Sent C2S_AnimationTimesSync ", "crs");
    }

    /// <summary>
    /// Gives every listed node the same play flag. The log text names the time-sync message
    /// although the code sent is play/pause.
    /// </summary>
    public void SendAnimationPlayPause(List<TTSceneGraphAnimations> theAnimationNodes, bool thePlay)
    {
        if (!GetIsConnected()) return;

        Dictionary<string, bool> thePlaying = new Dictionary<string, bool>();

        foreach (TTSceneGraphAnimations theNode in theAnimationNodes)
        {
            thePlaying.Add(theNode.GetID().ToString(), thePlay);
        }

        TTNetworkMessageAnimationsPlayPause theMessage = new TTNetworkMessageAnimationsPlayPause();
        theMessage.itsPlayPauseValues = thePlaying;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AnimationsPlayPause, theMessage.GetBytes(theDataConverter), "Sent C2S_AnimationTimesSync ", "cs");
    }

    /// <summary>
    /// Offsets are keyed by Guid, not by id string, and go through the command block. UpdateMethod
    /// calls this with the queued list, and an empty list sends nothing.
    /// </summary>
    public void SendAnimationOffset(List<TTSceneGraphAnimations> theAnimationNodes)
    {
        if (!GetIsConnected()) return;
        if (theAnimationNodes.Count == 0) return;

        Dictionary<Guid, float> theOffsets = new Dictionary<Guid, float>();

        foreach (TTSceneGraphAnimations theNode in theAnimationNodes)
        {
            theOffsets.Add(theNode.GetID(), theNode.GetAnimationOffset());

        }

        TTNetworkMessageAnimationsOffset theMessage = new TTNetworkMessageAnimationsOffset();
        theMessage.itsOffsets = theOffsets;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_AnimationsOffset, theMessage.GetBytes(theDataConverter));
    }

    /// <summary>
    /// Sends one node's linear strength directly and logs the value it sends.
    /// </summary>
    public void SendLinearAnimationStrength(TTSceneGraphAnimations theAnimationsNode)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageLinearAnimationStrength theMessage = new TTNetworkMessageLinearAnimationStrength();
        theMessage.itsAnimationNodeID = theAnimationsNode.GetID();
        theMessage.itsStrength = theAnimationsNode.GetLinearAnimationStrength();

        Debug.Log("Sent linear animation strength: " + theMessage.itsStrength.ToString());

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AnimationStrengthLinear, theMessage.GetBytes(theDataConverter), "Sent C2S_AnimationStrengthLinear ", "cs");
    }



    /// <summary>
    /// Reads each node's own manual-control flag, so one message can carry different values; a
    /// repeated node throws in Add.
    /// </summary>
    public void SendAnimationManualControl(List<TTSceneGraphAnimations> theAnimationNodes)
    {
        if (!GetIsConnected()) return;

        Dictionary<string, bool> theManualControls = new Dictionary<string, bool>();

        foreach (TTSceneGraphAnimations theNode in theAnimationNodes)
        {
            theManualControls.Add(theNode.GetID().ToString(), theNode.GetManualControlEnabled());
        }

        TTNetworkMessageAnimationsManualControl theMessage = new TTNetworkMessageAnimationsManualControl();
        theMessage.itsManualControls = theManualControls;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AnimationManualControl, theMessage.GetBytes(theDataConverter), "Sent C2S_AnimationManualControl ", "cs");
    }

    /// <summary>
    /// The color is put into the message through SetColor and sent directly.
    /// </summary>
    public void SendChangeBackgroundColor(Color theColor)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageColor theMessage = new TTNetworkMessageColor();
        theMessage.SetColor(theColor);

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_BackgroundColor, theMessage.GetBytes(theDataConverter), "Sent C2S_BackgroundColor ", "cs");
    }

    /// <summary>
    /// Identifies the trail by finger id together with TTNetwork's network id; destroy and
    /// set-position use the same pair.
    /// </summary>
    public void SendAimTrailCreate(int theFingerID)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageAimTrailCreate theMessage = new TTNetworkMessageAimTrailCreate();
        theMessage.itsFingerID = theFingerID;
        theMessage.itsNetworkID = TTNetwork.GetNetworkID();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AimTrailCreate, theMessage.GetBytes(theDataConverter), "Sent C2S_AimTrailCreate ", "cs");
    }

    public void SendAimTrailDestroy(int theFingerID)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageAimTrailDestroy theMessage = new TTNetworkMessageAimTrailDestroy();
        theMessage.itsFingerID = theFingerID;
        theMessage.itsNetworkID = TTNetwork.GetNetworkID();

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        SendMessage(TTNetworkProtocol.C2S_AimTrailDestroy, theMessage.GetBytes(theDataConverter), "Sent C2S_AimTrailDestroy ", "cs");
    }

    /// <summary>
    /// Batched, since positions are sent often. Brush size is brush setting × finger pressure ×
    /// orthographic size / 2; for example 4 × 0.5 × 10 / 2 = 10.
    /// </summary>
    public void SendAimTrailSetPosition(int theFingerID, Vector3 thePosition, Color theColor)
    {
        if (!GetIsConnected()) return;

        TTNetworkMessageAimTrailSetPosition theMessage = new TTNetworkMessageAimTrailSetPosition();
        theMessage.itsFingerID = theFingerID;
        theMessage.itsNetworkID = TTNetwork.GetNetworkID();
        theMessage.SetPosition(thePosition);
        theMessage.SetColor(theColor);
        theMessage.itsBrushSizeTimesPressure = itsData.GetBrushSize() * itsInputPressure.GetPreassureForFinger(theFingerID) * itsCameraManager.GetOrthographicSize() / 2;

        NetworkDataConverter theDataConverter = new NetworkDataConverter();
        BlockCommands(TTNetworkProtocol.C2S_AimTrailSetPosition, theMessage.GetBytes(theDataConverter));
    }

    /// <summary>
    /// Packs old and new Guids into alternating semicolon text, drops the final semicolon and sends
    /// it to all peers as eDuplicate big data, with the node id as additional data. For example,
    /// old [a, c] and new [b, d] give "a;b;c;d". An empty list makes Remove(-1) throw, and a
    /// shorter new list throws on indexing.
    /// </summary>
    public void SendNodeDuplicate(string theNodeID, List<string> theOldGuids, List<string> theNewGuids)
    {
        if (!GetIsConnected()) return;

        string theIDString = "";
        for (int i = 0; i < theOldGuids.Count; i++)
        {
            theIDString += theOldGuids[i];
            theIDString += ";";
            theIDString += theNewGuids[i];
            theIDString += ";";
        }

        theIDString = theIDString.Remove(theIDString.Length - 1);
        byte[] theBytes = Encoding.ASCII.GetBytes(theIDString);

        // The receiver argument is only descriptive text, since the send goes to all targets. As
        // big data it is still held back for a host with too few clients.
        SendBigData(TTNetworkMessageBigData.eBigDataType.eDuplicate, "IP not neccessarry, sending to all", theBytes, theNodeID, true);
    }

    /// <summary>
    /// Stops the LAN discovery component; it is the same call as StopFindingSessions.
    /// </summary>
    public void StopDiscovery()
    {
        itsNetworkDiscovery.Stop();
    }

    /// <summary>
    /// Sets SmoothingForbidden and starts the delayed reset, so transform syncs sent in the next
    /// 0.75 seconds carry smoothing as false.
    /// </summary>
    public void ForbidSmoothing()
    {
        StopCoroutine(AllowSmoothingDelayed());

        SmoothingForbidden = true;

        StartCoroutine(AllowSmoothingDelayed());

    }
}
