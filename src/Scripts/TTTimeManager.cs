/*
 * Counts a shared clock from 0 up to just under 100 seconds, wrapping around; the host sends its
 * value to clients every itsSyncInterval seconds, and clients overwrite their own clock with each
 * value received.
 */
using UnityEngine;

public class TTTimeManager : KGFObject
{
    public int itsSyncInterval = 10;
    TTNetwork itsNetwork;
    TTNetworkClient itsNetworkClient;
    float itsLastSyncTime;
    float itsTime = 0;


    void Start()
    {
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();

        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageTimeSync += HandleEventReceivedTimeSync;
    }

    /// <summary>
    /// Must be called every frame from outside; it is not one of Unity's own update callbacks.
    /// </summary>
    public void UpdateMethod()
    {
        itsTime += Time.deltaTime;
        // Wraps the clock, so 99.9 + 0.2 becomes 0.1.
        itsTime = itsTime % 100;

        if (Time.time > itsLastSyncTime + itsSyncInterval)
        {
            // The timer resets on every peer, but only the host sends.
            itsLastSyncTime = Time.time;
            if(itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
            {
                //sync to clients
                itsNetworkClient.SendTimeSync(itsTime);
            }
        }
    }

    public void SetTime(float theTime)
    {
        itsTime = theTime;
    }

    public float GetTime()
    {
        return itsTime;
    }


    void HandleEventReceivedTimeSync(TTNetworkMessageFloat theMessage)
    {
        SetTime(theMessage.itsFloat);
    }
}
