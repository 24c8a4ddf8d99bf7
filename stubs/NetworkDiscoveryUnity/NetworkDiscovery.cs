// Stand-in for NetworkDiscoveryUnity (NetworkDiscoveryUnity.NetworkDiscovery): LAN discovery by UDP request
// and response. Real UDP, but only to this machine and the hosts it made itself: requests go to the one address
// that SendToAddress names (never a broadcast: the sockets do not enable it), on ServerPort; the server socket listens on ServerPort of the same
// address and answers the asker. The address taken: a loopback one, or an IPv4 one on the subnet of an interface of this
// machine (its network namespace) that has no gateway, i.e. a link to a host of its own such as a test's veth
// pair, not a way out. Answers are raised on the main thread, from Update.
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

        /// <summary>Setting: the address requests are sent to and the server listens on: loopback, or IPv4 on the subnet of an own interface without a gateway.</summary>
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

        /// <summary>SendToAddress, if it is a loopback address or an IPv4 address on the subnet of one of this
        /// machine's own interfaces that has no gateway; nothing goes elsewhere.</summary>
        private static IPAddress GetLocalAddress()
        {
            IPAddress anAddress;
            if (!IPAddress.TryParse(SendToAddress, out anAddress) || !(IPAddress.IsLoopback(anAddress) || IsOnOwnLink(anAddress)))
            {
                Debug.LogError("NetworkDiscovery: SendToAddress '" + SendToAddress + "' is neither loopback nor on a link of this machine's own");
                return null;
            }
            return anAddress;
        }

        private static bool IsOnOwnLink(IPAddress theAddress)
        {
            foreach (NetworkInterface anInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (anInterface.GetIPProperties().GatewayAddresses.Count > 0)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation anAddress in anInterface.GetIPProperties().UnicastAddresses)
                {
                    if (anAddress.Address.AddressFamily == AddressFamily.InterNetwork && theAddress.AddressFamily == AddressFamily.InterNetwork && GetPrefix(anAddress.Address, anAddress.PrefixLength).Equals(GetPrefix(theAddress, anAddress.PrefixLength)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // the address with all bits after the first theLength cleared
        private static IPAddress GetPrefix(IPAddress theAddress, int theLength)
        {
            byte[] aBytes = theAddress.GetAddressBytes();
            for (int i = 0; i < aBytes.Length; i++)
            {
                int aKept = Math.Clamp(theLength - i * 8, 0, 8);
                aBytes[i] &= (byte)(0xFF << (8 - aKept));
            }
            return new IPAddress(aBytes);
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
                // any own address: the system picks the one on the way to anAddress, the only address sent to
                itsClientUdpClient = new UdpClient(new IPEndPoint(anAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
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
