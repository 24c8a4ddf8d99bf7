// Stand-in for Photon PUN 2 (Photon.Pun.PhotonNetwork, ServerSettings, RpcTarget, PunRPC): the static front
// that PhotonManager calls. It acts on the current client (see UseClientOf); the rooms are kept by
// PhotonStandInServer, in this process or in a folder shared by the players on this machine (StandInFolder).
// The region the code sets is held and reported back (CloudRegion).
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Who receives an RPC.</summary>
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    /// <summary>Marks a method that PhotonView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    /// <summary>The project's Photon settings asset (PhotonServerSettings; a ScriptableObject in PUN).</summary>
    public class ServerSettings : UnityEngine.Object
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        static ServerSettings itsServerSettings;

        /// <summary>Stand-in only: the folder in which the cloud keeps its log, shared by the players on this machine that name it; null: in this process.</summary>
        public static string StandInFolder;

        /// <summary>Stand-in only: the machine has no way out, connecting fails.</summary>
        public static bool StandInOffline;

        public static bool AutomaticallySyncScene { get; set; }

        public static string GameVersion { get; set; }

        public static ServerSettings PhotonServerSettings
        {
            get
            {
                if (itsServerSettings == null)
                {
                    itsServerSettings = new ServerSettings();
                }
                return itsServerSettings;
            }
        }

        /// <summary>The client the static members act on.</summary>
        public static LoadBalancingClient NetworkingClient
        {
            get { return PhotonStandInServer.GetCurrentClient(); }
        }

        /// <summary>
        /// Stand-in only: makes the client of theOwner (a MonoBehaviourPunCallbacks such as PhotonManager) the
        /// current one, for calls made from outside its callbacks when several of them live in one process
        /// (a test with two PhotonManagers). Inside a callback or RPC the stand-in selects the receiver's client itself.
        /// </summary>
        public static void UseClientOf(MonoBehaviourPunCallbacks theOwner)
        {
            PhotonStandInServer.SetCurrentClient(theOwner == null ? null : PhotonStandInServer.GetClientOf(theOwner));
        }

        /// <summary>The current client's nickname; a client made later starts with the last one set.</summary>
        public static string NickName
        {
            get { return NetworkingClient.LocalPlayer.NickName; }
            set
            {
                NetworkingClient.LocalPlayer.NickName = value;
                LoadBalancingClient.itsDefaultNickName = value;
            }
        }

        public static Player LocalPlayer
        {
            get { return NetworkingClient.LocalPlayer; }
        }

        public static bool IsConnected
        {
            get { return NetworkingClient.IsConnected; }
        }

        public static bool InRoom
        {
            get { return NetworkingClient.InRoom; }
        }

        public static string CloudRegion
        {
            get { return NetworkingClient.IsConnected ? NetworkingClient.CloudRegion : null; }
        }

        public static bool ConnectUsingSettings()
        {
            LoadBalancingClient aClient = NetworkingClient;
            if (string.IsNullOrEmpty(aClient.AppId))
            {
                aClient.AppId = PhotonServerSettings.AppSettings.AppIdRealtime;
            }
            return PhotonStandInServer.Connect(aClient, PhotonServerSettings.AppSettings.FixedRegion);
        }

        public static bool ConnectToRegion(string region)
        {
            return PhotonStandInServer.Connect(NetworkingClient, region);
        }

        public static void Disconnect()
        {
            PhotonStandInServer.Disconnect(NetworkingClient);
        }

        public static bool JoinLobby()
        {
            return PhotonStandInServer.JoinLobby(NetworkingClient);
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            return PhotonStandInServer.CreateRoom(NetworkingClient, roomName, roomOptions);
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            return PhotonStandInServer.JoinRoom(NetworkingClient, roomName);
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            return PhotonStandInServer.LeaveRoom(NetworkingClient);
        }

        /// <summary>Registers theTarget for the callbacks of its client (MonoBehaviourPunCallbacks.OnEnable).</summary>
        public static void AddCallbackTarget(object theTarget)
        {
            MonoBehaviourPunCallbacks aTarget = theTarget as MonoBehaviourPunCallbacks;
            if (aTarget != null)
            {
                PhotonStandInServer.GetClientOf(aTarget);
            }
        }

        /// <summary>Unregisters theTarget (MonoBehaviourPunCallbacks.OnDisable); its client is kept for a later OnEnable.</summary>
        public static void RemoveCallbackTarget(object theTarget)
        {
            foreach (LoadBalancingClient aClient in PhotonStandInServer.GetClients())
            {
                if (aClient.itsCallbackTargets.Contains(theTarget))
                {
                    aClient.itsDisabledTargets.Add(theTarget);
                }
            }
        }
    }
}
