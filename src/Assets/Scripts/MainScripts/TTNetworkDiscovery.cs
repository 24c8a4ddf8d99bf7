/*
 * Finds servers on the local network through the discovery base class and keeps a table of the
 * ones currently answering. A server registers its BroadcastData string under the key
 * "BroadcastData". A client broadcasts at once and then every _broadcastRate seconds, storing each
 * response by sender IP along with its arrival time. The owner must call CheckForTimeouts
 * repeatedly to drop silent servers, and joining a session through TTNetworkClient stops the
 * client broadcasts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTNetworkDiscovery : NetworkDiscoveryUnity.NetworkDiscovery
{

    /// <summary>
    /// Raised when a server enters or leaves the table; a known server that only refreshes its data
    /// does not raise it.
    /// </summary>
    public System.Action EventBroadcastsChanged;
    public System.Action<String> EventServerIsNotBroadcastingAnymore;

    public string BroadcastData;

    private TTNetworkClient itsNetworkClient;

    [SerializeField]
    private float _broadcastRate = 0.33f;
    public bool IsRunning { get; private set; }

    private int itsTimeOut = 3; //after 3 seconds without new broadcast message, message will be deleted
    /// <summary>
    /// Both dictionaries are keyed by the responder's IP text and hold the same keys: one keeps the
    /// announced data, the other the Time.time of its latest response.
    /// </summary>
    private Dictionary<string, string> itsReceivedBroadcastMessages = new Dictionary<string, string>();
    private Dictionary<string, float> itsReceivedBroadcastMessageTimes = new Dictionary<string, float>();

    private List<string> itsMessagesToDelete = new List<string>();
    private bool _listeningOnSessionJoin;

    void Start()
    {
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    public Dictionary<string, string> GetBroadcastMessages()
    {
        return itsReceivedBroadcastMessages;
    }

    public void CheckForTimeouts()
    {
        // Expired keys are collected first because removing from a dictionary while iterating it
        // throws. Example: a last response at Time.time 10.0 is dropped by the first call after
        // 13.0.
        foreach (var entry in itsReceivedBroadcastMessageTimes)
        {
            if (Time.time > entry.Value + itsTimeOut)
            {
                itsMessagesToDelete.Add(entry.Key);
            }
        }
        foreach (var message in itsMessagesToDelete)
        {
            ServerNotBroadcastingAnymore(message);
        }
        itsMessagesToDelete.Clear();
    }

    void ServerNotBroadcastingAnymore(String theMessage)
    {
        itsReceivedBroadcastMessages.Remove(theMessage);
        itsReceivedBroadcastMessageTimes.Remove(theMessage);
        if (EventBroadcastsChanged != null)
        {
            EventBroadcastsChanged();
        }
        if (EventServerIsNotBroadcastingAnymore != null)
        {
            EventServerIsNotBroadcastingAnymore(theMessage);
        }
    }

    public void Stop()
    {
        ClearBroadcastmessages();

        ShutdownUdpClients();
        StopBroadcasting();
    }

    private void ClearBroadcastmessages()
    {
        itsMessagesToDelete.Clear();
        itsReceivedBroadcastMessages.Clear();
        itsReceivedBroadcastMessageTimes.Clear();
    }

    public void StartServer()
    {
        // The key must match the one ReceivedServerResponse reads from KeyValuePairs.
        RegisterResponseData("BroadcastData", BroadcastData);
        EnsureServerIsInitialized();
    }

    public void StartClient()
    {
        // Stopping first keeps a repeated StartClient from stacking a second repeating invoke or
        // response listener.
        StopBroadcasting();
        ClearBroadcastmessages();

        SendBroadcast();

        onReceivedServerResponse.AddListener(ReceivedServerResponse);

        // Together with the immediate call above, broadcasts go out at 0, 0.33, 0.66 seconds and
        // so on with the default rate.
        InvokeRepeating("SendBroadcast", _broadcastRate, _broadcastRate);

        IsRunning = true;
    }

    void ReceivedServerResponse(DiscoveryInfo discoveryInfo)
    {
        Debug.Log("Received server response: " + discoveryInfo.EndPoint.Address.ToString());
        
        // Subscribes to the join event once, however many responses arrive; StopBroadcasting
        // unsubscribes and resets the flag.
        if (!_listeningOnSessionJoin)
        {
            itsNetworkClient.EventJoinedSession += StopBroadcasting;
            _listeningOnSessionJoin = true;
        }

        string aKey = discoveryInfo.EndPoint.Address.ToString();
        string aData = discoveryInfo.KeyValuePairs["BroadcastData"];
        if (!itsReceivedBroadcastMessages.ContainsKey(aKey))
        {
            itsReceivedBroadcastMessages.Add(aKey, aData);
            itsReceivedBroadcastMessageTimes.Add(aKey, Time.time);
            if (EventBroadcastsChanged != null)
            {
                EventBroadcastsChanged();
            }
        }
        else
        {
            // A known server only gets its data and timestamp refreshed, which keeps it from
            // timing out.
            itsReceivedBroadcastMessages[aKey] = aData;
            itsReceivedBroadcastMessageTimes[aKey] = Time.time;
        }
    }

    void StopBroadcasting()
    {
        CancelInvoke("SendBroadcast");

        onReceivedServerResponse.RemoveAllListeners();
        
        IsRunning = false;

        if (_listeningOnSessionJoin)
        {
            itsNetworkClient.EventJoinedSession -= StopBroadcasting;
            _listeningOnSessionJoin = false;
        }
    }
}
