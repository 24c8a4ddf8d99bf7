// Stand-in for NetworkDiscoveryUnity (NetworkDiscoveryUnity.NetworkDiscovery): LAN discovery by UDP request
// and response. Real UDP, but only between players on this machine: requests go to the address that
// SendToAddress names (default 127.0.0.1, or another address of this machine; never a broadcast), on ServerPort; the server socket answers on
// ServerPort of the same address. Answers are raised on the main thread, from Update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace NetworkDiscoveryUnity
{
    public class NetworkDiscovery : MonoBehaviour
    {
        /// <summary>Setting: the UDP port the server answers on and the client sends to.</summary>
        public static int ServerPort = 18418;

        /// <summary>Setting: the address requests are sent to and the server listens on; must be an address of this machine.</summary>
        public static string SendToAddress = "127.0.0.1";

        const string itsRequestText = "NetworkDiscoveryUnity request";

        /// <summary>What a server answered: its end point and its registered key/value pairs.</summary>
        public class DiscoveryInfo
        {
            public IPEndPoint EndPoint { get; private set; }
            public Dictionary<string, string> KeyValuePairs { get; private set; }

            public DiscoveryInfo(IPEndPoint theEndPoint, Dictionary<string, string> theKeyValuePairs)
            {
                EndPoint = theEndPoint;
                KeyValuePairs = theKeyValuePairs;
            }
        }

        [Serializable]
        public class ServerResponseEvent : UnityEvent<DiscoveryInfo>
        {
        }

        public ServerResponseEvent onReceivedServerResponse = new ServerResponseEvent();

        private Dictionary<string, string> itsResponseData = new Dictionary<string, string>();
        private UdpClient itsServerUdpClient;
        private UdpClient itsClientUdpClient;

        /// <summary>Sets the value the server answers under theKey.</summary>
        public void RegisterResponseData(string theKey, string theValue)
        {
            itsResponseData[theKey] = theValue;
        }

        public void UnRegisterResponseData(string theKey)
        {
            itsResponseData.Remove(theKey);
        }

        /// <summary>Opens the server socket on SendToAddress:ServerPort, unless it is open.</summary>
        public void EnsureServerIsInitialized()
        {
            if (itsServerUdpClient != null)
            {
                return;
            }
            IPAddress anAddress = GetLocalAddress();
            if (anAddress == null)
            {
                return;
            }
            try
            {
                itsServerUdpClient = new UdpClient(new IPEndPoint(anAddress, ServerPort));
            }
            catch (SocketException anException)
            {
                Debug.LogError("NetworkDiscovery: cannot open the server socket on " + anAddress + ":" + ServerPort + ": " + anException.Message);
            }
        }

        /// <summary>SendToAddress, if it is a loopback address or an address of one of this machine's own
        /// network interfaces; nothing leaves the machine.</summary>
        private static IPAddress GetLocalAddress()
        {
            IPAddress anAddress;
            if (!IPAddress.TryParse(SendToAddress, out anAddress) || !(IPAddress.IsLoopback(anAddress) || IsOwnAddress(anAddress)))
            {
                Debug.LogError("NetworkDiscovery: SendToAddress '" + SendToAddress + "' is not an address of this machine");
                return null;
            }
            return anAddress;
        }

        private static bool IsOwnAddress(IPAddress theAddress)
        {
            foreach (NetworkInterface anInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation anAddress in anInterface.GetIPProperties().UnicastAddresses)
                {
                    if (anAddress.Address.Equals(theAddress))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Sends one request to SendToAddress:ServerPort; answers are raised from Update.</summary>
        public void SendBroadcast()
        {
            IPAddress anAddress = GetLocalAddress();
            if (anAddress == null)
            {
                return;
            }
            if (itsClientUdpClient == null)
            {
                itsClientUdpClient = new UdpClient(new IPEndPoint(anAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback, 0));
            }
            byte[] aRequest = Encoding.UTF8.GetBytes(itsRequestText);
            try
            {
                itsClientUdpClient.Send(aRequest, aRequest.Length, new IPEndPoint(anAddress, ServerPort));
            }
            catch (SocketException anException)
            {
                Debug.LogWarning("NetworkDiscovery: send failed: " + anException.Message);
            }
        }

        /// <summary>Closes the server and client sockets.</summary>
        public void ShutdownUdpClients()
        {
            if (itsServerUdpClient != null)
            {
                itsServerUdpClient.Close();
                itsServerUdpClient = null;
            }
            if (itsClientUdpClient != null)
            {
                itsClientUdpClient.Close();
                itsClientUdpClient = null;
            }
        }

        protected virtual void Update()
        {
            AnswerRequests();
            ReceiveResponses();
        }

        protected virtual void OnDisable()
        {
            ShutdownUdpClients();
        }

        private void AnswerRequests()
        {
            while (itsServerUdpClient != null && itsServerUdpClient.Available > 0)
            {
                IPEndPoint aSender = new IPEndPoint(IPAddress.Any, 0);
                byte[] aRequest;
                try
                {
                    aRequest = itsServerUdpClient.Receive(ref aSender);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (Encoding.UTF8.GetString(aRequest) != itsRequestText)
                {
                    continue;
                }
                byte[] aResponse = WriteResponse(itsResponseData);
                try
                {
                    itsServerUdpClient.Send(aResponse, aResponse.Length, aSender);
                }
                catch (SocketException anException)
                {
                    Debug.LogWarning("NetworkDiscovery: answer failed: " + anException.Message);
                }
            }
        }

        private void ReceiveResponses()
        {
            while (itsClientUdpClient != null && itsClientUdpClient.Available > 0)
            {
                IPEndPoint aSender = new IPEndPoint(IPAddress.Any, 0);
                Dictionary<string, string> aPairs;
                try
                {
                    aPairs = ReadResponse(itsClientUdpClient.Receive(ref aSender));
                }
                catch (Exception)
                {
                    continue;
                }
                onReceivedServerResponse.Invoke(new DiscoveryInfo(aSender, aPairs));
            }
        }

        private static byte[] WriteResponse(Dictionary<string, string> thePairs)
        {
            using (MemoryStream aStream = new MemoryStream())
            using (BinaryWriter aWriter = new BinaryWriter(aStream, Encoding.UTF8))
            {
                aWriter.Write(thePairs.Count);
                foreach (KeyValuePair<string, string> aPair in thePairs)
                {
                    aWriter.Write(aPair.Key);
                    aWriter.Write(aPair.Value ?? "");
                }
                aWriter.Flush();
                return aStream.ToArray();
            }
        }

        private static Dictionary<string, string> ReadResponse(byte[] theBytes)
        {
            Dictionary<string, string> aPairs = new Dictionary<string, string>();
            using (BinaryReader aReader = new BinaryReader(new MemoryStream(theBytes), Encoding.UTF8))
            {
                int aCount = aReader.ReadInt32();
                for (int i = 0; i < aCount; i++)
                {
                    string aKey = aReader.ReadString();
                    aPairs[aKey] = aReader.ReadString();
                }
            }
            return aPairs;
        }
    }
}
