// Stand-in for Photon PUN 2 (Photon.Pun.PhotonView, MonoBehaviourPun, MonoBehaviourPunCallbacks): the view
// that sends RPCs, and the callback base class that PhotonManager overrides. Callbacks and RPCs come from
// the in-process cloud (PhotonStandInServer).
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The PhotonView on theComponent's object or one of its parents.</summary>
        public static PhotonView Get(Component theComponent)
        {
            for (Transform aTransform = theComponent.transform; aTransform != null; aTransform = aTransform.parent)
            {
                PhotonView aView = aTransform.GetComponent<PhotonView>();
                if (aView != null)
                {
                    return aView;
                }
            }
            return null;
        }

        /// <summary>PUN caches the object's MonoBehaviours for RPCs; the stand-in looks them up on each call.</summary>
        public void RefreshRpcMonoBehaviourCache()
        {
        }

        /// <summary>Calls the [PunRPC] method methodName on the room's clients that target names.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonStandInServer.Rpc(this, methodName, target, parameters);
        }

        /// <summary>The client that owns this view: the client of a MonoBehaviourPunCallbacks on its object, else the current one.</summary>
        internal LoadBalancingClient GetClient()
        {
            MonoBehaviourPunCallbacks aOwner = GetComponent<MonoBehaviourPunCallbacks>();
            if (aOwner != null)
            {
                return PhotonStandInServer.GetClientOf(aOwner);
            }
            return PhotonNetwork.NetworkingClient;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView itsPhotonView;

        /// <summary>
        /// The PhotonView on this object. The scene carries one beside the PhotonManager; where the scene
        /// built in code has none, the stand-in adds it.
        /// </summary>
        public PhotonView photonView
        {
            get
            {
                if (itsPhotonView == null)
                {
                    itsPhotonView = GetComponent<PhotonView>();
                    if (itsPhotonView == null)
                    {
                        itsPhotonView = gameObject.AddComponent<PhotonView>();
                    }
                }
                return itsPhotonView;
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }
    }
}
