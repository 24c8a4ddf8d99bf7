/*
 * Defines the two payload structs for network discovery. The broadcast request carries no fields,
 * while the response carries a port and a server name, written in a fixed order.
 */
using Unity.Netcode;
using UnityEngine;

public struct DiscoveryBroadcastData : INetworkSerializable
{
    
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {

    }
}
public struct DiscoveryResponseData : INetworkSerializable
{
    public ushort Port;
    public string ServerName;
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        // Port is serialized before ServerName, and both ends must use this same order to read the
        // response correctly.
        serializer.SerializeValue(ref Port);
        serializer.SerializeValue(ref ServerName);
    }
}
