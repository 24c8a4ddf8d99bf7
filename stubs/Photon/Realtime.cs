// Stand-in for Photon Realtime (Photon.Realtime): the room, player and client types that PhotonManager
// and the PUN stand-in use. The Photon cloud is a game's server and is not rebuilt: rooms live in this
// process or in a folder on this machine (see PhotonStandInServer), nothing reaches outside the machine.
using System;
using System.Collections.Generic;

namespace Photon.Realtime
{
    /// <summary>Why a client was disconnected (passed to OnDisconnected).</summary>
    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        Exception,
        ServerTimeout,
        ClientTimeout,
        DisconnectByServerLogic,
        DisconnectByClientLogic,
        InvalidRegion,
        MaxCcuReached,
        InvalidAuthentication
    }

    /// <summary>Options for a room to be created.</summary>
    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public bool PublishUserId;
    }

    /// <summary>A lobby; null selects the default lobby.</summary>
    public class TypedLobby
    {
        public string Name;
    }

    /// <summary>A room as listed in the lobby (OnRoomListUpdate).</summary>
    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; }
        public bool IsVisible { get; internal set; }
        public bool RemovedFromList { get; internal set; }

        public override string ToString()
        {
            return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers + " players.";
        }
    }

    /// <summary>A player in a room.</summary>
    public class Player
    {
        public string NickName { get; set; }
        public string UserId { get; internal set; }
        public int ActorNumber { get; internal set; }

        public override string ToString()
        {
            return "#" + ActorNumber + " '" + NickName + "'";
        }
    }

    /// <summary>The settings of the application (PhotonServerSettings.AppSettings).</summary>
    [Serializable]
    public class AppSettings
    {
        public string AppIdRealtime;
        public string FixedRegion;
    }

    /// <summary>Client state, as the stand-in keeps it.</summary>
    public enum ClientState
    {
        /// <summary>
        /// Only these six of Photon's states are kept; Photon's own ClientState also has steps such
        /// as Authenticating and Disconnecting.
        /// </summary>
        Disconnected,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoinedLobby,
        Joining,
        Joined
    }

    /// <summary>
    /// One connection to the (in-process) Photon cloud. Every MonoBehaviourPunCallbacks in the process has its
    /// own, so that several PhotonManagers in one process act as several players (see PhotonNetwork.UseClientOf).
    /// </summary>
    public class LoadBalancingClient
    {
        public string AppId;
        public string CloudRegion { get; internal set; }
        public ClientState State { get; internal set; }
        public Player LocalPlayer { get; private set; }

        internal PhotonStandInRoom itsRoom;
        internal List<object> itsCallbackTargets = new List<object>();
        internal HashSet<object> itsDisabledTargets = new HashSet<object>();

        internal static string itsDefaultNickName = "";

        public LoadBalancingClient()
        {
            LocalPlayer = new Player();
            LocalPlayer.NickName = itsDefaultNickName;
            LocalPlayer.UserId = Guid.NewGuid().ToString();
        }

        public bool IsConnected
        {
            get { return State != ClientState.Disconnected && State != ClientState.ConnectingToMasterServer; }
        }

        public bool InLobby
        {
            get { return State == ClientState.JoinedLobby; }
        }

        public bool InRoom
        {
            get { return State == ClientState.Joined && itsRoom != null; }
        }
    }
}
