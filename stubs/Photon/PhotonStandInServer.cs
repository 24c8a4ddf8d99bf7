// Stand-in for the Photon cloud that PUN connects to: a game's server, not rebuilt. Rooms are kept in this
// process (static), so that connect, lobby, room list, create, join, leave, disconnect and RPCs reach every
// client (every MonoBehaviourPunCallbacks) in the process. The answers come one frame later, from the
// "PhotonMono" object's Update, as PUN's own callbacks come from its dispatch loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    /// <summary>A room kept in this process.</summary>
    internal class PhotonStandInRoom
    {
        public string itsName;
        public string itsRegion;
        public RoomOptions itsOptions;
        public List<LoadBalancingClient> itsMembers = new List<LoadBalancingClient>();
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
    /// <summary>The in-process cloud: rooms, clients and the queue of answers.</summary>
    internal static class PhotonStandInServer
    {
        static readonly List<PhotonStandInRoom> itsRooms = new List<PhotonStandInRoom>();
        static readonly List<LoadBalancingClient> itsClients = new List<LoadBalancingClient>();
        static readonly Queue<Action> itsAnswers = new Queue<Action>();
        static PhotonHandler itsHandler;
        static LoadBalancingClient itsCurrentClient;

        // Photon's error codes for the failed operations
        const short GameIdAlreadyExists = 32766;
        const short GameFull = 32765;
        const short GameClosed = 32764;
        const short GameDoesNotExist = 32758;
        const short OperationNotAllowedInCurrentState = -3;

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

        // ---- the answer queue, run from PhotonHandler.Update ----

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
            int aCount = itsAnswers.Count;
            for (int i = 0; i < aCount && itsAnswers.Count > 0; i++)
            {
                itsAnswers.Dequeue()();
            }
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
                theClient.State = ClientState.ConnectedToMasterServer;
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
            LeaveRoomInternal(theClient);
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
            string aName = string.IsNullOrEmpty(theName) ? Guid.NewGuid().ToString() : theName;
            if (FindRoom(aName, theClient.CloudRegion) != null)
            {
                Post(() => CallTargets(theClient, aTarget => aTarget.OnCreateRoomFailed(GameIdAlreadyExists, "A game with the specified id already exist.")));
                return true;
            }
            PhotonStandInRoom aRoom = new PhotonStandInRoom();
            aRoom.itsName = aName;
            aRoom.itsRegion = theClient.CloudRegion;
            aRoom.itsOptions = theOptions ?? new RoomOptions();
            itsRooms.Add(aRoom);
            Enter(theClient, aRoom);
            Post(() =>
            {
                CallTargets(theClient, aTarget => aTarget.OnCreatedRoom());
                CallTargets(theClient, aTarget => aTarget.OnJoinedRoom());
            });
            PostRoomListToLobby(aRoom.itsRegion, null);
            return true;
        }

        public static bool JoinRoom(LoadBalancingClient theClient, string theName)
        {
            if (theClient.State != ClientState.ConnectedToMasterServer && theClient.State != ClientState.JoinedLobby)
            {
                Debug.LogError("JoinRoom failed. Client is on GameServer or not connected. Current state: " + theClient.State);
                return false;
            }
            PhotonStandInRoom aRoom = FindRoom(theName, theClient.CloudRegion);
            if (aRoom == null)
            {
                Post(() => CallTargets(theClient, aTarget => aTarget.OnJoinRoomFailed(GameDoesNotExist, "Game does not exist")));
                return true;
            }
            if (!aRoom.itsOptions.IsOpen)
            {
                Post(() => CallTargets(theClient, aTarget => aTarget.OnJoinRoomFailed(GameClosed, "Game closed")));
                return true;
            }
            if (aRoom.itsOptions.MaxPlayers > 0 && aRoom.itsMembers.Count >= aRoom.itsOptions.MaxPlayers)
            {
                Post(() => CallTargets(theClient, aTarget => aTarget.OnJoinRoomFailed(GameFull, "Game full")));
                return true;
            }
            List<LoadBalancingClient> aOthers = new List<LoadBalancingClient>(aRoom.itsMembers);
            Enter(theClient, aRoom);
            Player aNewPlayer = theClient.LocalPlayer;
            Post(() =>
            {
                CallTargets(theClient, aTarget => aTarget.OnJoinedRoom());
                foreach (LoadBalancingClient aOther in aOthers)
                {
                    if (aOther.itsRoom == aRoom)
                    {
                        CallTargets(aOther, aTarget => aTarget.OnPlayerEnteredRoom(aNewPlayer));
                    }
                }
            });
            PostRoomListToLobby(aRoom.itsRegion, null);
            return true;
        }

        public static bool LeaveRoom(LoadBalancingClient theClient)
        {
            if (!theClient.InRoom)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed to leave the room, as the client is not in a room.");
                return false;
            }
            LeaveRoomInternal(theClient);
            theClient.State = ClientState.ConnectingToMasterServer;
            Post(() =>
            {
                CallTargets(theClient, aTarget => aTarget.OnLeftRoom());
                if (theClient.State == ClientState.ConnectingToMasterServer)
                {
                    theClient.State = ClientState.ConnectedToMasterServer;
                    CallTargets(theClient, aTarget => aTarget.OnConnectedToMaster());
                }
            });
            return true;
        }

        static void Enter(LoadBalancingClient theClient, PhotonStandInRoom theRoom)
        {
            theClient.LocalPlayer.ActorNumber = theRoom.itsNextActorNumber++;
            theRoom.itsMembers.Add(theClient);
            theClient.itsRoom = theRoom;
            theClient.State = ClientState.Joined;
        }

        static void LeaveRoomInternal(LoadBalancingClient theClient)
        {
            PhotonStandInRoom aRoom = theClient.itsRoom;
            if (aRoom == null)
            {
                return;
            }
            aRoom.itsMembers.Remove(theClient);
            theClient.itsRoom = null;
            Player aLeaving = theClient.LocalPlayer;
            List<LoadBalancingClient> aOthers = new List<LoadBalancingClient>(aRoom.itsMembers);
            Post(() =>
            {
                foreach (LoadBalancingClient aOther in aOthers)
                {
                    if (aOther.itsRoom == aRoom)
                    {
                        CallTargets(aOther, aTarget => aTarget.OnPlayerLeftRoom(aLeaving));
                    }
                }
            });
            PhotonStandInRoom aRemoved = null;
            if (aRoom.itsMembers.Count == 0)
            {
                itsRooms.Remove(aRoom);
                aRemoved = aRoom;
            }
            PostRoomListToLobby(aRoom.itsRegion, aRemoved);
        }

        static PhotonStandInRoom FindRoom(string theName, string theRegion)
        {
            foreach (PhotonStandInRoom aRoom in itsRooms)
            {
                if (aRoom.itsName == theName && aRoom.itsRegion == theRegion)
                {
                    return aRoom;
                }
            }
            return null;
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

        static void PostRoomListToLobby(string theRegion, PhotonStandInRoom theRemoved)
        {
            Post(() =>
            {
                List<RoomInfo> aList = GetRoomList(theRegion, theRemoved);
                foreach (LoadBalancingClient aClient in itsClients.ToArray())
                {
                    if (aClient.State == ClientState.JoinedLobby && aClient.CloudRegion == theRegion)
                    {
                        CallTargets(aClient, aTarget => aTarget.OnRoomListUpdate(aList));
                    }
                }
            });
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
            PhotonStandInRoom aRoom = aSender.itsRoom;
            foreach (LoadBalancingClient aReceiver in aRoom.itsMembers.ToArray())
            {
                bool aIsSender = aReceiver == aSender;
                if ((theTarget == RpcTarget.Others || theTarget == RpcTarget.OthersBuffered) && aIsSender)
                {
                    continue;
                }
                if (theTarget == RpcTarget.MasterClient && aReceiver != aRoom.itsMembers[0])
                {
                    continue;
                }
                object[] aParameters = CopyParameters(theParameters);
                if (aIsSender && theTarget != RpcTarget.AllViaServer && theTarget != RpcTarget.AllBufferedViaServer)
                {
                    Execute(aReceiver, theMethodName, aParameters);
                }
                else
                {
                    Post(() =>
                    {
                        if (aReceiver.itsRoom == aRoom)
                        {
                            Execute(aReceiver, theMethodName, aParameters);
                        }
                    });
                }
            }
        }

        static object[] CopyParameters(object[] theParameters)
        {
            object[] aCopy = new object[theParameters == null ? 0 : theParameters.Length];
            for (int i = 0; i < aCopy.Length; i++)
            {
                Array anArray = theParameters[i] as Array;
                aCopy[i] = anArray != null ? anArray.Clone() : theParameters[i];
            }
            return aCopy;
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
