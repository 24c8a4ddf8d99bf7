// Stand-in for the Photon cloud that PUN connects to: a game's server, not rebuilt. The cloud is a log of
// operations (create, join, leave, RPC) that every player on this machine reads in the same order and
// applies to its copy of the rooms, calling back the clients that live in its process: the log is kept in
// this process, or, when PhotonNetwork.StandInFolder names a folder, in the file cloud.log there, shared by
// the players (processes, or test players in assemblies of their own) that name the same folder. Nothing
// reaches outside the machine. The answers come one frame later, from the "PhotonMono" object's Update, as
// PUN's own callbacks come from its dispatch loop. With PhotonNetwork.StandInOffline the machine has no way
// out: connecting fails (OnDisconnected with ExceptionOnConnect).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    /// <summary>A room, as this process's copy of the cloud holds it.</summary>
    internal class PhotonStandInRoom
    {
        public string itsName;
        public string itsRegion;
        public RoomOptions itsOptions;
        public List<Player> itsMembers = new List<Player>();
        public int itsNextActorNumber = 1;

        public RoomInfo GetInfo(bool theRemoved)
        {
            RoomInfo aInfo = new RoomInfo();
            aInfo.Name = itsName;
            aInfo.PlayerCount = itsMembers.Count;
            aInfo.MaxPlayers = itsOptions.MaxPlayers;
            aInfo.IsOpen = itsOptions.IsOpen;
            aInfo.IsVisible = itsOptions.IsVisible;
            aInfo.RemovedFromList = theRemoved;
            return aInfo;
        }
    }
}

namespace Photon.Pun
{
    /// <summary>The cloud: the log of operations, this process's copy of the rooms, its clients and the queue of answers.</summary>
    internal static class PhotonStandInServer
    {
        static readonly List<PhotonStandInRoom> itsRooms = new List<PhotonStandInRoom>();
        static readonly List<LoadBalancingClient> itsClients = new List<LoadBalancingClient>();
        static readonly Queue<Action> itsAnswers = new Queue<Action>();
        static readonly List<string> itsLog = new List<string>();
        static long itsLogRead;
        static PhotonHandler itsHandler;
        static LoadBalancingClient itsCurrentClient;

        // Photon's error codes for the failed operations
        const short GameIdAlreadyExists = 32766;
        const short GameFull = 32765;
        const short GameClosed = 32764;
        const short GameDoesNotExist = 32758;

        public static List<LoadBalancingClient> GetClients()
        {
            return itsClients;
        }

        /// <summary>The client that PhotonNetwork's static members act on.</summary>
        public static LoadBalancingClient GetCurrentClient()
        {
            if (itsCurrentClient != null)
            {
                return itsCurrentClient;
            }
            if (itsClients.Count == 0)
            {
                itsClients.Add(new LoadBalancingClient());
            }
            return itsClients[0];
        }

        public static void SetCurrentClient(LoadBalancingClient theClient)
        {
            itsCurrentClient = theClient;
        }

        /// <summary>Gives a callback target its own client; the first target takes the client made before it.</summary>
        public static LoadBalancingClient GetClientOf(MonoBehaviourPunCallbacks theTarget)
        {
            foreach (LoadBalancingClient aClient in itsClients)
            {
                if (aClient.itsCallbackTargets.Contains(theTarget))
                {
                    aClient.itsDisabledTargets.Remove(theTarget);
                    return aClient;
                }
            }
            LoadBalancingClient aFree = null;
            foreach (LoadBalancingClient aClient in itsClients)
            {
                if (aClient.itsCallbackTargets.Count == 0 && aClient.State == ClientState.Disconnected)
                {
                    aFree = aClient;
                    break;
                }
            }
            if (aFree == null)
            {
                aFree = new LoadBalancingClient();
                itsClients.Add(aFree);
            }
            aFree.itsCallbackTargets.Add(theTarget);
            return aFree;
        }

        // ---- the answer queue and the log, run from PhotonHandler.Update ----

        static void Post(Action theAnswer)
        {
            EnsureHandler();
            itsAnswers.Enqueue(theAnswer);
        }

        static void EnsureHandler()
        {
            if (itsHandler == null)
            {
                GameObject aGameObject = new GameObject("PhotonMono");
                itsHandler = aGameObject.AddComponent<PhotonHandler>();
            }
        }

        public static void DispatchAnswers()
        {
            foreach (string aLine in ReadLog())
            {
                Apply(aLine.Split(' '));
            }
            int aCount = itsAnswers.Count;
            for (int i = 0; i < aCount && itsAnswers.Count > 0; i++)
            {
                itsAnswers.Dequeue()();
            }
        }

        /// <summary>Adds an operation to the log, a line of escaped fields.</summary>
        static void Append(params string[] theFields)
        {
            EnsureHandler();
            string[] aFields = new string[theFields.Length];
            for (int i = 0; i < aFields.Length; i++)
            {
                aFields[i] = Uri.EscapeDataString(theFields[i] ?? "");
            }
            string aLine = string.Join(" ", aFields);
            if (string.IsNullOrEmpty(PhotonNetwork.StandInFolder))
            {
                itsLog.Add(aLine);
                return;
            }
            Directory.CreateDirectory(PhotonNetwork.StandInFolder);
            byte[] aBytes = Encoding.ASCII.GetBytes(aLine + "\n");
            for (int aTry = 0; ; aTry++)
            {
                try
                {
                    // FileShare.None: one writer at a time (a lock between processes)
                    using (FileStream aStream = new FileStream(GetLogPath(), FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        aStream.Write(aBytes, 0, aBytes.Length);
                    }
                    return;
                }
                catch (IOException) when (aTry < 1000)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>The operations added to the log since the last call, with their fields unescaped.</summary>
        static List<string> ReadLog()
        {
            List<string> aLines = new List<string>();
            if (string.IsNullOrEmpty(PhotonNetwork.StandInFolder))
            {
                for (; itsLogRead < itsLog.Count; itsLogRead++)
                {
                    aLines.Add(itsLog[(int)itsLogRead]);
                }
                return aLines;
            }
            byte[] aBytes;
            try
            {
                using (FileStream aStream = new FileStream(GetLogPath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    aStream.Seek(itsLogRead, SeekOrigin.Begin);
                    aBytes = new byte[aStream.Length - itsLogRead];
                    aBytes = aBytes.Length > 0 ? aBytes[..aStream.Read(aBytes, 0, aBytes.Length)] : aBytes;
                }
            }
            catch (IOException)
            {
                return aLines; // no log yet, or a writer holds it: next frame
            }
            int aComplete = Array.LastIndexOf(aBytes, (byte)'\n') + 1;
            itsLogRead += aComplete;
            foreach (string aLine in Encoding.ASCII.GetString(aBytes, 0, aComplete).Split('\n'))
            {
                if (aLine.Length > 0)
                {
                    aLines.Add(aLine);
                }
            }
            return aLines;
        }

        static string GetLogPath()
        {
            return Path.Combine(PhotonNetwork.StandInFolder, "cloud.log");
        }

        /// <summary>Calls theCall on each callback target of theClient, with theClient as the current client.</summary>
        static void CallTargets(LoadBalancingClient theClient, Action<MonoBehaviourPunCallbacks> theCall)
        {
            LoadBalancingClient aPrevious = itsCurrentClient;
            itsCurrentClient = theClient;
            try
            {
                foreach (object aTarget in theClient.itsCallbackTargets.ToArray())
                {
                    MonoBehaviourPunCallbacks aCallbacks = aTarget as MonoBehaviourPunCallbacks;
                    if (aCallbacks != null && !theClient.itsDisabledTargets.Contains(aTarget))
                    {
                        theCall(aCallbacks);
                    }
                }
            }
            finally
            {
                itsCurrentClient = aPrevious;
            }
        }

        // ---- operations ----

        public static bool Connect(LoadBalancingClient theClient, string theRegion)
        {
            if (theClient.State != ClientState.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + theClient.State);
                return false;
            }
            theClient.State = ClientState.ConnectingToMasterServer;
            theClient.CloudRegion = theRegion;
            Post(() =>
            {
                if (theClient.State != ClientState.ConnectingToMasterServer)
                {
                    return;
                }
                if (PhotonNetwork.StandInOffline)
                {
                    theClient.State = ClientState.Disconnected;
                    CallTargets(theClient, aTarget => aTarget.OnDisconnected(DisconnectCause.ExceptionOnConnect));
                    return;
                }
                theClient.State = ClientState.ConnectedToMasterServer;
                Debug.Log("Photon: connected to the master server of region " + theRegion);
                CallTargets(theClient, aTarget => aTarget.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect(LoadBalancingClient theClient)
        {
            if (theClient.State == ClientState.Disconnected)
            {
                return;
            }
            if (theClient.State == ClientState.Joined || theClient.State == ClientState.Joining)
            {
                Append("gone", theClient.LocalPlayer.UserId);
            }
            theClient.itsRoom = null;
            theClient.State = ClientState.Disconnected;
            Post(() => CallTargets(theClient, aTarget => aTarget.OnDisconnected(DisconnectCause.DisconnectByClientLogic)));
        }

        public static bool JoinLobby(LoadBalancingClient theClient)
        {
            if (theClient.State != ClientState.ConnectedToMasterServer && theClient.State != ClientState.JoinedLobby)
            {
                Debug.LogError("JoinLobby() failed. Can only join lobby when connected to the master server. Current state: " + theClient.State);
                return false;
            }
            theClient.State = ClientState.JoinedLobby;
            Post(() =>
            {
                if (theClient.State != ClientState.JoinedLobby)
                {
                    return;
                }
                CallTargets(theClient, aTarget => aTarget.OnJoinedLobby());
                List<RoomInfo> aList = GetRoomList(theClient.CloudRegion, null);
                CallTargets(theClient, aTarget => aTarget.OnRoomListUpdate(aList));
            });
            return true;
        }

        public static bool CreateRoom(LoadBalancingClient theClient, string theName, RoomOptions theOptions)
        {
            if (theClient.State != ClientState.ConnectedToMasterServer && theClient.State != ClientState.JoinedLobby)
            {
                Debug.LogError("CreateRoom failed. Client is on GameServer or not connected. Current state: " + theClient.State);
                return false;
            }
            RoomOptions anOptions = theOptions ?? new RoomOptions();
            theClient.State = ClientState.Joining;
            Append("create", theClient.LocalPlayer.UserId, theClient.LocalPlayer.NickName, theClient.CloudRegion, string.IsNullOrEmpty(theName) ? Guid.NewGuid().ToString() : theName,
                anOptions.IsVisible.ToString(), anOptions.IsOpen.ToString(), anOptions.MaxPlayers.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public static bool JoinRoom(LoadBalancingClient theClient, string theName)
        {
            if (theClient.State != ClientState.ConnectedToMasterServer && theClient.State != ClientState.JoinedLobby)
            {
                Debug.LogError("JoinRoom failed. Client is on GameServer or not connected. Current state: " + theClient.State);
                return false;
            }
            theClient.State = ClientState.Joining;
            Append("join", theClient.LocalPlayer.UserId, theClient.LocalPlayer.NickName, theClient.CloudRegion, theName);
            return true;
        }

        public static bool LeaveRoom(LoadBalancingClient theClient)
        {
            if (!theClient.InRoom)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed to leave the room, as the client is not in a room.");
                return false;
            }
            theClient.itsRoom = null;
            theClient.State = ClientState.ConnectingToMasterServer;
            Append("leave", theClient.LocalPlayer.UserId);
            return true;
        }

        // ---- the log's operations, applied in the same order by every player ----

        static void Apply(string[] theFields)
        {
            for (int i = 0; i < theFields.Length; i++)
            {
                theFields[i] = Uri.UnescapeDataString(theFields[i]);
            }
            LoadBalancingClient aLocal = FindLocal(theFields[1]);
            switch (theFields[0])
            {
                case "create":
                    ApplyCreate(theFields, aLocal);
                    break;
                case "join":
                    ApplyJoin(theFields, aLocal);
                    break;
                case "leave":
                case "gone":
                    ApplyLeave(theFields[1], aLocal, theFields[0] == "leave");
                    break;
                case "rpc":
                    ApplyRpc(theFields);
                    break;
            }
        }

        static void ApplyCreate(string[] theFields, LoadBalancingClient theLocal)
        {
            string aRegion = theFields[3];
            if (FindRoom(theFields[4], aRegion) != null)
            {
                Fail(theLocal, aTarget => aTarget.OnCreateRoomFailed(GameIdAlreadyExists, "A game with the specified id already exist."));
                return;
            }
            PhotonStandInRoom aRoom = new PhotonStandInRoom();
            aRoom.itsName = theFields[4];
            aRoom.itsRegion = aRegion;
            aRoom.itsOptions = new RoomOptions();
            aRoom.itsOptions.IsVisible = bool.Parse(theFields[5]);
            aRoom.itsOptions.IsOpen = bool.Parse(theFields[6]);
            aRoom.itsOptions.MaxPlayers = byte.Parse(theFields[7], CultureInfo.InvariantCulture);
            itsRooms.Add(aRoom);
            Player aCreator;
            if (Enter(aRoom, theFields, theLocal, out aCreator))
            {
                CallTargets(theLocal, aTarget => aTarget.OnCreatedRoom());
                CallTargets(theLocal, aTarget => aTarget.OnJoinedRoom());
            }
            SendRoomList(aRegion, null);
        }

        static void ApplyJoin(string[] theFields, LoadBalancingClient theLocal)
        {
            PhotonStandInRoom aRoom = FindRoom(theFields[4], theFields[3]);
            if (aRoom == null)
            {
                Fail(theLocal, aTarget => aTarget.OnJoinRoomFailed(GameDoesNotExist, "Game does not exist"));
                return;
            }
            if (!aRoom.itsOptions.IsOpen)
            {
                Fail(theLocal, aTarget => aTarget.OnJoinRoomFailed(GameClosed, "Game closed"));
                return;
            }
            if (aRoom.itsOptions.MaxPlayers > 0 && aRoom.itsMembers.Count >= aRoom.itsOptions.MaxPlayers)
            {
                Fail(theLocal, aTarget => aTarget.OnJoinRoomFailed(GameFull, "Game full"));
                return;
            }
            List<Player> aOthers = new List<Player>(aRoom.itsMembers);
            Player aNewPlayer;
            if (Enter(aRoom, theFields, theLocal, out aNewPlayer))
            {
                CallTargets(theLocal, aTarget => aTarget.OnJoinedRoom());
            }
            foreach (Player anOther in aOthers)
            {
                LoadBalancingClient aClient = FindLocal(anOther.UserId);
                if (aClient != null && aClient.itsRoom == aRoom)
                {
                    CallTargets(aClient, aTarget => aTarget.OnPlayerEnteredRoom(aNewPlayer));
                }
            }
            SendRoomList(aRoom.itsRegion, null);
        }

        /// <summary>A failed create or join: the local client that asked goes back to the master server.</summary>
        static void Fail(LoadBalancingClient theLocal, Action<MonoBehaviourPunCallbacks> theCall)
        {
            if (theLocal != null && theLocal.State == ClientState.Joining)
            {
                theLocal.State = ClientState.ConnectedToMasterServer;
                CallTargets(theLocal, theCall);
            }
        }

        /// <summary>Adds the entry's player to theRoom; true when that is theLocal, waiting for this answer, now in the room.</summary>
        static bool Enter(PhotonStandInRoom theRoom, string[] theFields, LoadBalancingClient theLocal, out Player thePlayer)
        {
            thePlayer = theLocal != null ? theLocal.LocalPlayer : new Player();
            thePlayer.UserId = theFields[1];
            thePlayer.NickName = theFields[2];
            thePlayer.ActorNumber = theRoom.itsNextActorNumber++;
            theRoom.itsMembers.Add(thePlayer);
            if (theLocal == null || theLocal.State != ClientState.Joining)
            {
                return false;
            }
            theLocal.itsRoom = theRoom;
            theLocal.State = ClientState.Joined;
            return true;
        }

        static void ApplyLeave(string theUserId, LoadBalancingClient theLocal, bool theLeaveRoom)
        {
            PhotonStandInRoom aRoom = FindRoomOf(theUserId);
            if (aRoom == null)
            {
                return;
            }
            Player aLeaving = aRoom.itsMembers.Find(aMember => aMember.UserId == theUserId);
            aRoom.itsMembers.Remove(aLeaving);
            // Only OnPlayerLeftRoom is raised here; when the leaving player was the first member,
            // and so the master client for this stub's RPCs, no OnMasterClientSwitched follows,
            // unlike PUN.
            foreach (Player anOther in aRoom.itsMembers)
            {
                LoadBalancingClient aClient = FindLocal(anOther.UserId);
                if (aClient != null && aClient.itsRoom == aRoom)
                {
                    CallTargets(aClient, aTarget => aTarget.OnPlayerLeftRoom(aLeaving));
                }
            }
            if (theLeaveRoom && theLocal != null)
            {
                CallTargets(theLocal, aTarget => aTarget.OnLeftRoom());
                if (theLocal.State == ClientState.ConnectingToMasterServer)
                {
                    theLocal.State = ClientState.ConnectedToMasterServer;
                    CallTargets(theLocal, aTarget => aTarget.OnConnectedToMaster());
                }
            }
            PhotonStandInRoom aRemoved = null;
            if (aRoom.itsMembers.Count == 0)
            {
                itsRooms.Remove(aRoom);
                aRemoved = aRoom;
            }
            SendRoomList(aRoom.itsRegion, aRemoved);
        }

        static LoadBalancingClient FindLocal(string theUserId)
        {
            return itsClients.Find(aClient => aClient.LocalPlayer.UserId == theUserId);
        }

        static PhotonStandInRoom FindRoom(string theName, string theRegion)
        {
            return itsRooms.Find(aRoom => aRoom.itsName == theName && aRoom.itsRegion == theRegion);
        }

        static PhotonStandInRoom FindRoomOf(string theUserId)
        {
            return itsRooms.Find(aRoom => aRoom.itsMembers.Exists(aMember => aMember.UserId == theUserId));
        }

        /// <summary>The visible rooms of a region, and theRemoved flagged as removed from the list.</summary>
        static List<RoomInfo> GetRoomList(string theRegion, PhotonStandInRoom theRemoved)
        {
            List<RoomInfo> aList = new List<RoomInfo>();
            foreach (PhotonStandInRoom aRoom in itsRooms)
            {
                if (aRoom.itsRegion == theRegion && aRoom.itsOptions.IsVisible)
                {
                    aList.Add(aRoom.GetInfo(false));
                }
            }
            if (theRemoved != null && theRemoved.itsOptions.IsVisible)
            {
                aList.Add(theRemoved.GetInfo(true));
            }
            return aList;
        }

        /// <summary>The room list to the local clients in the lobby of theRegion.</summary>
        static void SendRoomList(string theRegion, PhotonStandInRoom theRemoved)
        {
            // Each update carries every visible room of the region, plus the removed one, whereas
            // PUN's lobby updates after the first list carry only the rooms that changed.
            List<RoomInfo> aList = GetRoomList(theRegion, theRemoved);
            foreach (LoadBalancingClient aClient in itsClients.ToArray())
            {
                if (aClient.State == ClientState.JoinedLobby && aClient.CloudRegion == theRegion)
                {
                    CallTargets(aClient, aTarget => aTarget.OnRoomListUpdate(aList));
                }
            }
        }

        // ---- RPC ----

        public static void Rpc(PhotonView theView, string theMethodName, RpcTarget theTarget, object[] theParameters)
        {
            LoadBalancingClient aSender = theView.GetClient();
            if (!aSender.InRoom)
            {
                Debug.LogError("RPC method '" + theMethodName + "' not sent: the client is not in a room.");
                return;
            }
            List<string> aFields = new List<string> { "rpc", aSender.LocalPlayer.UserId, theTarget.ToString(), theMethodName };
            foreach (object aParameter in theParameters ?? new object[0])
            {
                aFields.Add(EncodeParameter(aParameter));
            }
            Append(aFields.ToArray());
            // the sender's own call runs at once, as in PUN; through the server it comes back with the others'
            bool aToSender = theTarget == RpcTarget.All || theTarget == RpcTarget.AllBuffered || (theTarget == RpcTarget.MasterClient && aSender.itsRoom.itsMembers[0] == aSender.LocalPlayer);
            if (aToSender)
            {
                Execute(aSender, theMethodName, DecodeParameters(aFields, 4));
            }
        }

        static void ApplyRpc(string[] theFields)
        {
            string aSenderId = theFields[1];
            // The buffered targets act here like their unbuffered ones: the RPC is not kept, so a
            // player who joins the room later never receives it, unlike PUN, where the server
            // caches buffered RPCs for later joiners.
            RpcTarget aTarget = (RpcTarget)Enum.Parse(typeof(RpcTarget), theFields[2]);
            bool aViaServer = aTarget == RpcTarget.AllViaServer || aTarget == RpcTarget.AllBufferedViaServer;
            PhotonStandInRoom aRoom = FindRoomOf(aSenderId);
            if (aRoom == null)
            {
                return;
            }
            foreach (Player aMember in aRoom.itsMembers.ToArray())
            {
                LoadBalancingClient aReceiver = FindLocal(aMember.UserId);
                if (aReceiver == null || aReceiver.itsRoom != aRoom || (aMember.UserId == aSenderId && !aViaServer))
                {
                    continue;
                }
                if (aTarget == RpcTarget.MasterClient && aMember != aRoom.itsMembers[0])
                {
                    continue;
                }
                Execute(aReceiver, theFields[3], DecodeParameters(new List<string>(theFields), 4));
            }
        }

        // The types an RPC carries (PUN serializes a fixed set too): a letter and the value.
        static string EncodeParameter(object theValue)
        {
            switch (theValue)
            {
                case null: return "n";
                case string aString: return "s" + aString;
                case short aShort: return "h" + aShort.ToString(CultureInfo.InvariantCulture);
                case int anInt: return "i" + anInt.ToString(CultureInfo.InvariantCulture);
                case long aLong: return "l" + aLong.ToString(CultureInfo.InvariantCulture);
                case float aFloat: return "f" + aFloat.ToString("R", CultureInfo.InvariantCulture);
                case double aDouble: return "d" + aDouble.ToString("R", CultureInfo.InvariantCulture);
                case bool aBool: return "o" + aBool;
                case byte aByte: return "y" + aByte.ToString(CultureInfo.InvariantCulture);
                case byte[] aBytes: return "b" + Convert.ToBase64String(aBytes);
                // Vector3, Quaternion, arrays other than byte[], dictionaries and the other types
                // PUN can serialize throw here when the RPC is sent.
                default: throw new NotSupportedException("Photon stand-in: RPC parameter of type " + theValue.GetType() + " is not serialized");
            }
        }

        static object[] DecodeParameters(List<string> theFields, int theStart)
        {
            object[] aValues = new object[theFields.Count - theStart];
            for (int i = 0; i < aValues.Length; i++)
            {
                string aField = theFields[theStart + i];
                string aValue = aField.Substring(1);
                switch (aField[0])
                {
                    case 's': aValues[i] = aValue; break;
                    case 'h': aValues[i] = short.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'i': aValues[i] = int.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'l': aValues[i] = long.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'f': aValues[i] = float.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'd': aValues[i] = double.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'o': aValues[i] = bool.Parse(aValue); break;
                    case 'y': aValues[i] = byte.Parse(aValue, CultureInfo.InvariantCulture); break;
                    case 'b': aValues[i] = Convert.FromBase64String(aValue); break;
                    default: aValues[i] = null; break;
                }
            }
            return aValues;
        }

        /// <summary>Calls the [PunRPC] methods named theMethodName on the components of the receiver's PhotonManager objects.</summary>
        static void Execute(LoadBalancingClient theReceiver, string theMethodName, object[] theParameters)
        {
            LoadBalancingClient aPrevious = itsCurrentClient;
            itsCurrentClient = theReceiver;
            try
            {
                bool aFound = false;
                foreach (object aTarget in theReceiver.itsCallbackTargets.ToArray())
                {
                    Component aComponent = aTarget as Component;
                    if (aComponent == null || theReceiver.itsDisabledTargets.Contains(aTarget))
                    {
                        continue;
                    }
                    foreach (MonoBehaviour aBehaviour in aComponent.gameObject.GetComponents<MonoBehaviour>())
                    {
                        MethodInfo aMethod = FindRpcMethod(aBehaviour.GetType(), theMethodName, theParameters.Length);
                        if (aMethod != null)
                        {
                            aFound = true;
                            aMethod.Invoke(aBehaviour, theParameters);
                        }
                    }
                }
                if (!aFound)
                {
                    Debug.LogError("PhotonView with no RPC method named '" + theMethodName + "' on the receiving client.");
                }
            }
            finally
            {
                itsCurrentClient = aPrevious;
            }
        }

        static MethodInfo FindRpcMethod(Type theType, string theName, int theParameterCount)
        {
            for (Type aType = theType; aType != null; aType = aType.BaseType)
            {
                foreach (MethodInfo aMethod in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The method must take exactly as many parameters as were sent, so a [PunRPC]
                    // method with an extra trailing PhotonMessageInfo parameter, which PUN
                    // accepts, is not found in this stub. Parameter types are not compared, so a
                    // method with matching count and mismatched types is still picked.
                    if (aMethod.Name == theName && aMethod.GetParameters().Length == theParameterCount && aMethod.IsDefined(typeof(PunRPC), true))
                    {
                        return aMethod;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>The hidden "PhotonMono" object whose Update hands out the cloud's answers.</summary>
    public class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            PhotonStandInServer.DispatchAnswers();
        }
    }
}
