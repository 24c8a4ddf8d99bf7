/*
 * Carries byte messages between room members over Photon, and manages the connection, lobby and
 * room life cycle around that traffic. JoinLobby connects to the region from global settings, and
 * the Photon callbacks then join the lobby, create or join a room, and record the local user id.
 * After that, SendData queues payloads, splitting large ones into chunks, and Update sends one
 * queued item at a time, throttled by byte rate. Every peer receives each item through the
 * ReceiveData RPC, which filters by target, puts chunks back together per sender and dispatches to
 * the registered handlers. Leaving or disconnecting clears all handlers, so they must be
 * registered again for the next session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Tracks whether this peer is host or client, whether it is in a room, and which user id it has,
/// so that sends and the RPC filter can use them.
/// </summary>
public class PhotonManager : Photon.Pun.MonoBehaviourPunCallbacks
{
    ///<summary>
    ///Photon disabled, no transfer at all
    ///</summary>
    public bool itsEnablePhoton = false;

    /// <summary>
    /// When true, the created room is hidden from the lobby room list, and clients must join it by
    /// name.
    /// </summary>
    public bool itsUsePrivateSession;

    ///<summary>
    ///Sends the maximal size as a chunk. If the data is bigger it gets send in chunks
    ///</summary>
    public int itsMaximalPhotonPackageSize = 1024;

    ///<summary>
    ///Bytes per second the data of one session can be send.
    ///</summary>
    public int itsBytesPerSecond = 300000;

    /// <summary>
    /// Raised on joining a room with the local user id; the second argument is always passed as an
    /// empty string.
    /// </summary>
    public Action <string, string> EventConnectedToServer;

    /// <summary>
    /// Raised with an empty string when room creation fails, when joining fails, or on any
    /// disconnect not started by this client.
    /// </summary>
    public Action <string> EventConnectionFailed;

    ///<summary>
    ///Gets called after the photon has been disconnected and the client left the room.
    ///</summary>
    public Action EventLeftRoom;

    /// <summary>
    /// Raised once per sender when the first chunk of a multi-chunk message arrives.
    /// </summary>
    public Action <int, Guid> EventStartReceivingData;

    /// <summary>
    /// Arguments are sender id, fraction of chunks received and message guid.
    /// </summary>
    public Action <string, float, Guid> EventReceivingDataProgress;

    /// <summary>
    /// Arguments are sender id, fraction of chunks sent and message guid; not raised for
    /// single-chunk sends or for chunk 0.
    /// </summary>
    public Action <string, float, Guid> EventSendingDataProgress;

    /// <summary>
    /// Raised only on the host, with the user id of the player who left.
    /// </summary>
    public Action <string> EventClientDisconnected;

    public Action EventSessionClosed;

    /// <summary>
    /// Raised after each lobby room list refresh; read the new list with GetRooms.
    /// </summary>
    public Action EventRoomListUpdate;

    /// <summary>
    /// Maps a data type code to one handler that receives only the payload; Decode calls it for
    /// every accepted message of that type.
    /// </summary>
    private Dictionary<short, Action < byte[] >> itsListOfDataHandlerForClient = new Dictionary<short, Action < byte[] >> ();

    ///<summary>
    ///If the photon is used, the data gets send to the server and handled there with the registred handler.
    ///</summary>
    private Dictionary<short, Action < string, byte[] >> itsListOfDataHandlerForServer = new Dictionary<short, Action < string, byte[] >> ();

    ///<summary>
    ///A list with rooms for selection in the menu
    ///</summary>
    private Dictionary<string, string> itsRooms = new Dictionary<string, string> ();

    /// <summary>
    /// Set true by CreateSession and false by ConnectToSession, JoinRoom and every leave or failure
    /// path; it decides whether OnJoinedLobby creates a room.
    /// </summary>
    private bool itsIsServer = false;

    private bool itsIsConnected = false;

    /// <summary>
    /// Photon user id of the local player, set when a room is joined; used as the sender id and
    /// matched against incoming target ids.
    /// </summary>
    private string itsGuid = "";

    private string itsVersion = "1";

    private string itsSessionName = "";

    /// <summary>
    /// Set when JoinLobby has to disconnect first, so that OnDisconnected calls JoinLobby again
    /// once the old connection is gone.
    /// </summary>
    private bool itsJoinLobbyAfterDisconnect = false;

    public Action <byte[], int> EventReceivedData;

    TTTCPClient itsTcpClient;

    TTNetworkClient itsNetworkClient;

    TTGuiSpriteManager itsSpriteManager;

    TTGuiMessageSystem itsMessageSystem;

    Texture2D itsTexture;

    /// <summary>
    /// Time.time of the last RPC accepted on a client; Update treats 10 seconds without data as a
    /// closed session.
    /// </summary>
    private float itsLastTimeReceivedData;

    /// <summary>
    /// Seconds computed from DateTime.Now ticks when the last queued item was sent.
    /// </summary>
    private double itsTimeLastDataSend;

    /// <summary>
    /// Delay in seconds before the next queued item may go out, equal to the last item's size
    /// divided by itsBytesPerSecond.
    /// </summary>
    private double itsWaitFor;

    /// <summary>
    /// One pending RPC: either a whole message (chunk count 1, index 0) or one chunk of a split
    /// message sharing a message guid.
    /// </summary>
    struct TTQueueData
    {
        public short itsDataType;

        public byte[] itsData;

        /// <summary>
        /// Sender and target hold user id strings; a target equal to the empty Guid string means
        /// every peer.
        /// </summary>
        public string itsSenderIP;

        public string itsTargetIP;

        public int itsChunkCount;

        public int itsChunkNumber;

        public string itsMessageGuid;
    }

    /// <summary>
    /// Filled by SendData and SendDataDelayed and drained by Update, one item per send slot, in
    /// FIFO order so chunks leave in index order.
    /// </summary>
    private Queue< TTQueueData > itsDataQueue = new Queue< TTQueueData > ();

    /// <summary>
    /// Maps the display names produced by ConvertRegionFromType to Photon region codes; filled in
    /// Awake.
    /// </summary>
    public Dictionary<string, string> itsRegions = new Dictionary<string, string> ();

    /// <summary>
    /// Per sender id, the chunks received so far keyed by chunk index; an entry is removed once the
    /// last index arrives and the message is rebuilt.
    /// </summary>
    private Dictionary<string, Dictionary<int, byte[]>> itsReceivedByteArrays = new Dictionary<string, Dictionary<int, byte[]>> ();

    private void Start()
    {
        // The sprite texture taken here is the icon for the transfer message that Update shows
        // when a multi-chunk send starts.
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsTexture = itsSpriteManager.GetSpriteWlan().texture;

        photonView.RefreshRpcMonoBehaviourCache();

        itsTcpClient = KGFAccessor.GetObject<TTTCPClient>();

        // Region changes made later in settings are applied through HandleEventSettingsChange.
        TTGlobals.EventSettingsChange += HandleEventSettingsChange;

        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = "YOUR_PHOTON_APP_ID";
    }

    private void Awake()
    {
        // Fills itsRegions in Awake, so JoinLobby and HandleEventSettingsChange can look up region
        // codes even if they are called before Start.
        PhotonNetwork.AutomaticallySyncScene = true;

        PhotonNetwork.NickName = "nickname";

        itsRegions.Add("Asia", "asia");
        itsRegions.Add("Australia", "au");
        itsRegions.Add("Canada, East", "cae");
        itsRegions.Add("Europe", "eu");
        itsRegions.Add("India", "in");
        itsRegions.Add("Japan", "jp");
        itsRegions.Add("Russia", "ru");
        itsRegions.Add("Russia, East", "rue");
        itsRegions.Add("South America", "sa");
        itsRegions.Add("South Korea", "kr");
        itsRegions.Add("USA, East", "us");
        itsRegions.Add("USA, West", "usw");

    }

    /// <summary>
    /// Unknown names fall back to Europe, for example "Mars" gives ServerRegion.Europe.
    /// </summary>
    public ServerRegion ConvertRegionFromString(string region)
    {
        switch (region)
        {
            case "Asia" : return ServerRegion.Asia;
            case "Australia" : return ServerRegion.Australia;
            case "Canada, East" : return ServerRegion.CanadaEast;
            case "Europe" : return ServerRegion.Europe;
            case "India" : return ServerRegion.India;
            case "Japan" : return ServerRegion.Japan;
            case "Russia" : return ServerRegion.Russia;
            case "Russia, East" : return ServerRegion.RussiaEast;
            case "South America" : return ServerRegion.SouthAmerica;
            case "South Korea" : return ServerRegion.SouthKorea;
            case "USA, East" : return ServerRegion.USAEast;
            case "USA, West" : return ServerRegion.USAWest;
            default: return ServerRegion.Europe;
        }
    }

    /// <summary>
    /// Returns exactly the key strings used in itsRegions, with Europe as the fallback, so its
    /// result can be looked up in that map directly.
    /// </summary>
    public string ConvertRegionFromType(ServerRegion serverRegion)
    {
        switch (serverRegion)
        {
            case ServerRegion.Asia : return "Asia" ;
            case ServerRegion.Australia : return "Australia";
            case ServerRegion.CanadaEast : return "Canada, East";
            case ServerRegion.Europe : return "Europe";
            case ServerRegion.India : return "India";
            case ServerRegion.Japan : return "Japan";
            case ServerRegion.Russia : return "Russia";
            case ServerRegion.RussiaEast : return "Russia, East";
            case ServerRegion.SouthAmerica : return "South America";
            case ServerRegion.SouthKorea : return "South Korea";
            case ServerRegion.USAEast : return "USA, East";
            case ServerRegion.USAWest : return "USA, West";
            default: return "Europe";
        }
    }

    private void Update()
    {
        // When Photon is disabled the send queue is not drained, so anything passed to SendData
        // stays queued.
        if (this.itsEnablePhoton is false) return;

        // Clients only: the session counts as closed once 10 seconds pass with no accepted RPC
        // after joining or after the last received message.
        if (itsIsConnected == true && itsIsServer == false  && Time.time > itsLastTimeReceivedData + 10)
        {

            if(EventSessionClosed != null)
            {
                EventSessionClosed();
            }
        }

        System.DateTime now = System.DateTime.Now;
        System.TimeSpan timeSpan = new System.TimeSpan(now.Ticks);


        // Sends at most one item per frame, and only after the previous item's wait has passed;
        // for example a 1024-byte chunk at 300000 bytes per second blocks the queue for about
        // 0.0034 seconds.
        if (itsDataQueue.Count > 0 && timeSpan.TotalSeconds > itsTimeLastDataSend + itsWaitFor)
        {

            PhotonManager.TTQueueData ttQueueData = itsDataQueue.Dequeue();

            itsWaitFor = (ttQueueData.itsData.Length / (float)this.itsBytesPerSecond);

            itsTimeLastDataSend = timeSpan.TotalSeconds;


            // Broadcast to all peers, including this one; ReceiveData on each peer decides by
            // target and sender whether to keep it.
            photonView.RPC("ReceiveData", RpcTarget.All, ttQueueData.itsDataType, ttQueueData.itsData, ttQueueData.itsSenderIP, ttQueueData.itsTargetIP, ttQueueData.itsChunkCount, ttQueueData.itsChunkNumber, ttQueueData.itsMessageGuid);
            ttQueueData.itsData = null;
            if (ttQueueData.itsChunkCount != 1)
            {
                // The first chunk of a split message opens a GUI transfer message with a progress
                // bar under the same guid and returns without a progress event; later chunks
                // report progress, for example chunk 2 of 3 gives (2+1)/3 = 1.0.
                if (ttQueueData.itsChunkNumber == 0)
                {
                    TTGuiMessage ttGuiMessage = new TTGuiMessage();
                    ttGuiMessage.itsMessageGuid = Guid.Parse(ttQueueData.itsMessageGuid);
                    ttGuiMessage.itsTexture = itsTexture;
                    ttGuiMessage.itsMessage = "MSG_TransferringContent";
                    ttGuiMessage.SetShowProgressBar(true);
                    itsMessageSystem.AddMessage(ttGuiMessage, false,"");
                    return;

                }
               
                float progress = ((float)(ttQueueData.itsChunkNumber + 1) / (float)(ttQueueData.itsChunkCount));
                Guid guid = Guid.Parse(ttQueueData.itsMessageGuid);
                if(EventSendingDataProgress != null && guid != Guid.Empty)
                {
                    EventSendingDataProgress(ttQueueData.itsSenderIP, progress, guid);
                }
                
            }
        }
    }

    /// <summary>
    /// Client path: JoinLobby connects, OnConnectedToMaster joins the lobby, and the caller then
    /// picks a name from GetRooms and calls JoinRoom.
    /// </summary>
    public void ConnectToSession(string theSessionName)
    {
        itsSessionName = theSessionName;
        itsIsServer = false;
        JoinLobby();
    }

    /// <summary>
    /// Host path: the same connect sequence, but OnJoinedLobby sees itsIsServer and creates a room
    /// named theSessionName for 12 players.
    /// </summary>
    public void CreateSession(string theSessionName)
    {
        itsSessionName = theSessionName;
        itsIsServer = true;
        JoinLobby();

    }

    public string GetGuid()
    {
        return itsGuid;
    }

    public bool GetIsServer()
    {
        return itsIsServer;
    }

    public bool GetIsConnected()
    {
        return itsIsConnected;
    }

    /// <summary>
    /// Called by Photon after ConnectToRegion or ConnectUsingSettings succeeds; joining the lobby
    /// is what starts room list updates.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        KGFDebug.LogInfo("OnConnectedToMaster:", "PhotonManager");
        PhotonNetwork.JoinLobby();
    }

    /// <summary>
    /// Only stores the new fixed region in the Photon settings; the current connection is unchanged
    /// until the next JoinLobby.
    /// </summary>
    protected virtual void HandleEventSettingsChange (object arg1, TTSetting arg2)
    {
        if (arg2 == TTSetting.Region)
        {
            string regionGlobals = this.ConvertRegionFromType(TTGlobals.GetRegion());
            if (itsRegions.ContainsKey(regionGlobals))
            {
                string fixedRegion = itsRegions[regionGlobals];
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = fixedRegion;
                KGFDebug.LogInfo("Changing region to: " + regionGlobals, "PhotonManager");
            }
            else
            {
                KGFDebug.LogError("No region with name: " + regionGlobals + " found! ", "PhotonManager");
            }
        }
    }

    /// <summary>
    /// Clears the cached room list, and if already connected, disconnects and lets OnDisconnected
    /// call this again, so every lobby join starts from a fresh connection in the current region.
    /// </summary>
    public void JoinLobby()
    {
        itsRooms.Clear();

        if (PhotonNetwork.IsConnected)
        {
            itsJoinLobbyAfterDisconnect = true;
            PhotonNetwork.Disconnect();
            return;
        }

        string region = ConvertRegionFromType(TTGlobals.GetRegion());

        if (itsRegions.ContainsKey(region))
        {
            string itsFixedRegion = itsRegions[region];
            PhotonNetwork.NetworkingClient.AppId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
            PhotonNetwork.ConnectToRegion(itsFixedRegion);
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings();
        }
        
        PhotonNetwork.GameVersion = itsVersion;
    }

    public override void OnJoinedLobby()
    {
        KGFDebug.LogInfo("OnJoinedLobby:", "PhotonManager");
        base.OnJoinedLobby();
        if (itsIsServer == true)
        {
            // Room creation waits until the lobby is joined; the session name stored by
            // CreateSession is used as the room name.
            CreateAndJoinRoom(itsSessionName, 12);
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);
        KGFDebug.LogInfo("OnRoomListUpdate:", "PhotonManager");
        itsRooms.Clear();
        // Rebuilds the list from scratch on each update, skipping rooms flagged as removed.
        foreach (RoomInfo itsRoomInfo in roomList)
        {
            KGFDebug.LogInfo(
                "- name: " + itsRoomInfo.Name
                + " players: " + itsRoomInfo.PlayerCount + "/" + itsRoomInfo.MaxPlayers
                + " open: " + itsRoomInfo.IsOpen + "/" + itsRoomInfo.RemovedFromList,"PhotonManager");
            if (!itsRoomInfo.RemovedFromList)
            {
                // Keys are new random guids on every update, so only the values (room names) stay
                // stable between refreshes.
                itsRooms.Add(Guid.NewGuid().ToString(), itsRoomInfo.Name);
            }
        }
        if (EventRoomListUpdate != null)
            EventRoomListUpdate();
    }

    public Dictionary<string, string> GetRooms()
    {
        return itsRooms;
    }

    private void CreateAndJoinRoom(string theName, int aNumberOfPlayers)
    {
        Debug.Log("CreateAndJoinRoom: " + theName + "/" + aNumberOfPlayers);
        RoomOptions itsRoomOptions = new RoomOptions();
        itsRoomOptions.IsOpen = true;
        // A private session gives an invisible room, which then does not appear in other clients'
        // lobby lists.
        itsRoomOptions.IsVisible = this.itsUsePrivateSession is false;
        itsRoomOptions.MaxPlayers = Convert.ToByte(aNumberOfPlayers);
        // Publishing user ids lets each peer read other players' UserId, which serves as the
        // sender and target id for data messages.
        itsRoomOptions.PublishUserId = true;
        PhotonNetwork.CreateRoom(theName, itsRoomOptions, null);
    }

    public override void OnCreatedRoom()
    {
        KGFDebug.LogInfo("OnCreatedRoom:", "PhotonManager");
        base.OnCreatedRoom();
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        KGFDebug.LogError("OnCreatedRoomFailed: " + returnCode + " " + message, "PhotonManager");
        if (EventConnectionFailed != null)
            EventConnectionFailed("");
        base.OnCreateRoomFailed(returnCode, message);
    }

    /// <summary>
    /// Joining a room always makes this peer a client, even if CreateSession was called before.
    /// </summary>
    public void JoinRoom(string theName)
    {
        itsIsServer = false;
        KGFDebug.LogInfo("JoinRoom: " + theName, "PhotonManager");
        PhotonNetwork.JoinRoom(theName);
    }

    public override void OnJoinedRoom()
    {
        // The Photon user id becomes this peer's address for SendData targets, and the receive
        // timeout starts counting from here.
        itsGuid = PhotonNetwork.LocalPlayer.UserId;
        itsIsConnected = true;
        itsLastTimeReceivedData = Time.time;

        if (EventConnectedToServer != null)
        {
            EventConnectedToServer(itsGuid, "");
        }

        KGFDebug.LogInfo("OnJoinedRoom", "PhotonManager");
        base.OnJoinedRoom();
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        itsGuid = PhotonNetwork.LocalPlayer.UserId;
        itsIsConnected = false;
        itsIsServer = false;
                
        if (EventConnectionFailed != null)
            EventConnectionFailed("");

        KGFDebug.LogError("OnJoinRoomFailed: " + returnCode + " " + message, "PhotonManager");
        base.OnJoinRoomFailed(returnCode, message);
    }

    public override void OnLeftRoom()
    {
        itsIsConnected = false;
        itsIsServer = false;
        // Handlers are cleared on every leave, so callers must register them again before the next
        // session.
        UnregisterHandlers();

        if (EventLeftRoom != null)
            EventLeftRoom();

        KGFDebug.LogInfo("OnLeftRoom", "PhotonManager");
        base.OnLeftRoom();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        KGFDebug.LogInfo("OnPlayerEnteredRoom: " + newPlayer.NickName, "PhotonManager");
        base.OnPlayerEnteredRoom(newPlayer);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        KGFDebug.LogInfo("OnPlayerLeftRoom: " + otherPlayer.NickName, "PhotonManager");
        base.OnPlayerLeftRoom(otherPlayer);
        if (itsIsServer == true)
        {
            Debug.LogError("OnPlayerLeftRoom: "+ otherPlayer.UserId);

            if (EventClientDisconnected != null)
                EventClientDisconnected(otherPlayer.UserId);
        }
    }

    /// <summary>
    /// Local state is reset at once instead of waiting for OnLeftRoom, which resets it again and
    /// raises EventLeftRoom.
    /// </summary>
    public void LeaveRoom()
    {
        KGFDebug.LogInfo("LeaveRoom: ", "PhotonManager");
        PhotonNetwork.LeaveRoom();
        itsIsConnected = false;
        itsIsServer = false;
        UnregisterHandlers();
    }

    public void Disconnect()
    {
        KGFDebug.LogInfo("Disconnect: ", "PhotonManager");
        PhotonNetwork.Disconnect();
        itsIsConnected = false;
        itsIsServer = false;
        UnregisterHandlers();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        KGFDebug.LogInfo("OnDisconnected: " + cause, "PhotonManager");
        // A disconnect started by this client, including the one inside JoinLobby, is not reported
        // as a failure.
        if (cause != DisconnectCause.DisconnectByClientLogic && EventConnectionFailed != null)
            EventConnectionFailed("");
        base.OnDisconnected(cause);
        // Finishes the reconnect that JoinLobby began, with the flag cleared first so it happens
        // only once.
        if (itsJoinLobbyAfterDisconnect)
        {
            itsJoinLobbyAfterDisconnect = false;
            JoinLobby();
        }
    }

    //To send data, call this function from the second client, with the guid of the first client as the targetIP.
    //To answer the second client call the send data function with the itsGuid value as the targetIP
    public void SendData(short theDataType, byte[] theData, Guid theTargetIP)
    {
        
        // Payloads longer than itsMaximalPhotonPackageSize are split; one of exactly that size
        // goes as a single item with chunk count 1.
        PhotonView itsPhotonView = PhotonView.Get(this);
        Guid tempGUID = Guid.NewGuid();
        if (itsPhotonView == null)
        {
            Debug.LogError("no photon view");
            return;
        }

        if (theData.Length > this.itsMaximalPhotonPackageSize)
        {
            SendDataDelayed(theDataType, theData, theTargetIP, tempGUID);
            return;
        }
      
        String itsMessageGuid = tempGUID.ToString();
        String itsTargetIP = theTargetIP.ToString();
        String itsSenderIP = itsGuid;

        TTQueueData ttQueueData = new TTQueueData();
        ttQueueData.itsDataType = theDataType;
        ttQueueData.itsData = theData;
        ttQueueData.itsSenderIP = itsSenderIP;
        ttQueueData.itsTargetIP = itsTargetIP;
        ttQueueData.itsChunkCount = 1;
        ttQueueData.itsChunkNumber = 0;
        ttQueueData.itsMessageGuid = itsMessageGuid;
        
        itsDataQueue.Enqueue(ttQueueData);

    }

    /// <summary>
    /// Queues all chunks at once under one message guid; for example 2500 bytes with a 1024 limit
    /// gives ceil(2.44) = 3 chunks of 1024, 1024 and 452 bytes.
    /// </summary>
    private void SendDataDelayed(short theDataType, byte[] theData, Guid theTargetIP, Guid theMessageGuid)
    {
        String itsTargetIP = theTargetIP.ToString();
        String itsSenderIP = itsGuid;

        //Split the whole data in chunks of the maximal package size, so the photon package size strikes no barrier
        int itsChunkCount = Mathf.CeilToInt(theData.Length / (float)this.itsMaximalPhotonPackageSize);
        int bytesLeft = theData.Length;

        for (int i = 0; i < itsChunkCount; i++)
        {
            int arraySize = this.itsMaximalPhotonPackageSize;
            // bytesLeft goes 2500, 1476, 452 in the example, so only the final chunk is shorter
            // than the limit.
            if (bytesLeft < this.itsMaximalPhotonPackageSize)
            {
                arraySize = bytesLeft;
            }
            byte[] itsSingleChunk = new byte[arraySize];
            Array.Copy(theData, i * this.itsMaximalPhotonPackageSize, itsSingleChunk, 0, arraySize);
            Debug.Log("Photon send chunk: " + itsSingleChunk.Length + "/" + itsChunkCount + "/" + i);
            String itsMessageGuid = theMessageGuid.ToString();
            
            TTQueueData ttQueueData = new TTQueueData();
            ttQueueData.itsDataType = theDataType;
            ttQueueData.itsData = itsSingleChunk;
            ttQueueData.itsSenderIP = itsSenderIP;
            ttQueueData.itsTargetIP = itsTargetIP;
            ttQueueData.itsChunkCount = itsChunkCount;
            ttQueueData.itsChunkNumber = i;
            ttQueueData.itsMessageGuid = itsMessageGuid;

            itsDataQueue.Enqueue(ttQueueData);


            bytesLeft -= this.itsMaximalPhotonPackageSize;
        }
    }

    /// <summary>
    /// Runs on every peer for every sent item, the sender included, because Update targets
    /// RpcTarget.All.
    /// </summary>
    [PunRPC]
    public void ReceiveData(short theDataType, byte [] theData, string theSenderIP, string theTargetIP, int theChunkCount, int theChunkIndex, string theMessageGuid)
    {
        Guid guid = Guid.Parse(theMessageGuid);

        // Clients ignore their own broadcasts, and any other accepted message resets the session
        // timeout.
        if( ! itsIsServer)
        {
            if(theTargetIP == Guid.Empty.ToString() && theSenderIP == itsGuid)
            {
                return;
            }
            itsLastTimeReceivedData = Time.time;
        }
        else
        {
            // The host ignores its own broadcasts except for the four type codes listed here,
            // which it also handles locally.
            if(theTargetIP == Guid.Empty.ToString() && theSenderIP == itsGuid && theDataType != 348 && theDataType != 349 && theDataType != 48 && theDataType != 49)
            {
                return;
            }
        }

        // Messages aimed at another user id are dropped; a target equal to the empty Guid string
        // passes on every peer.
        if(theTargetIP != Guid.Empty.ToString() && theTargetIP!= itsGuid)
        {
            return;
        }

        if(theChunkCount > 1)
        {
            // Chunks are grouped by sender id, not by message guid; the guid is only passed to the
            // events.
            if(itsReceivedByteArrays.ContainsKey(theSenderIP) == false)
            {
                if(EventStartReceivingData != null)
                {
                    EventStartReceivingData(TTGlobals.GetByteCountToShowTransferMessage(true)+1, guid);
                }
                
                Dictionary<int,byte[]> chunkDictionary = new Dictionary<int,byte[]>();
                chunkDictionary.Add(theChunkIndex,theData);
                itsReceivedByteArrays.Add(theSenderIP,chunkDictionary);
            }
            else
            {
                if(EventReceivingDataProgress != null)
                {
                    float progress = ((float)(theChunkIndex+1)/(float)(theChunkCount));
                    EventReceivingDataProgress(theSenderIP,progress,guid);
                }
                itsReceivedByteArrays[theSenderIP].Add(theChunkIndex,theData);
            }

            // Rebuilding starts when the highest index arrives, which assumes earlier chunks came
            // first, as the ordered send queue emits them.
            if(theChunkIndex == theChunkCount -1)
            {
                int totalChunkSize = 0;
                Dictionary<int,byte[]> chunkDictionary = itsReceivedByteArrays[theSenderIP];
               
                foreach(byte[] chunk in chunkDictionary.Values)
                {
                    totalChunkSize += chunk.Length;
                }

                byte [] sumArray = new byte[totalChunkSize];
                int offset = 0;

                // Chunks are joined in the dictionary's enumeration order, and the sender's entry
                // is removed before decoding, so the next message from that sender starts a new
                // set.
                foreach(byte[] chunk in chunkDictionary.Values)
                {
                    Array.Copy(chunk,0,sumArray,offset,chunk.Length);
                    offset += chunk.Length;
                }

                itsReceivedByteArrays.Remove(theSenderIP);

                Decode(theDataType,sumArray,theSenderIP, theChunkCount,theChunkIndex);

            }
        }
        else
        {
            Decode(theDataType,theData,theSenderIP, theChunkCount,theChunkIndex);
        }

    }

    /// <summary>
    /// Calls the client handler and the server handler for the type when both are registered; a
    /// type with no handler is dropped silently.
    /// </summary>
    public void Decode(short theDataType, byte[] theData, string theSenderIP, int theChunkCount, int theChunkIndex)
    {
        if(itsListOfDataHandlerForClient.ContainsKey(theDataType) ==true)
        {
            itsListOfDataHandlerForClient[theDataType](theData);
        }

        if(itsListOfDataHandlerForServer.ContainsKey(theDataType) ==true)
        {
            itsListOfDataHandlerForServer[theDataType](theSenderIP,theData);
        }
    }

    /// <summary>
    /// A second registration for the same type is logged and ignored, so the first handler stays
    /// until UnregisterHandlers.
    /// </summary>
    public void RegisterHandlerForClient(short theDataType, System.Action< byte[] > theHandler)
    {

        if(itsListOfDataHandlerForClient.ContainsKey(theDataType) ==false)
        {
            itsListOfDataHandlerForClient.Add(theDataType,theHandler);
        }
        else
        {
            Debug.LogError("Hanlder for Datatype: " + theDataType + " already registered");
        }
    }

    public void RegisterHandlerForServer(short theDataType, System.Action< string, byte[] > theHandler)
    {

        if(itsListOfDataHandlerForServer.ContainsKey(theDataType) ==false)
        {
            itsListOfDataHandlerForServer.Add(theDataType,theHandler);
        }
        else
        {
            Debug.LogError("Hanlder for Datatype: " + theDataType + " already registered");
        }
    }

    /// <summary>
    /// Removes both client and server handlers; called on every leave and disconnect.
    /// </summary>
    public void UnregisterHandlers()
    {

        itsListOfDataHandlerForClient.Clear();

        itsListOfDataHandlerForServer.Clear();
    }

}
