// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): only the serialization interface that
// Runtime/TTNetworkDiscoveryBroadcastData.cs implements (nothing in src calls it). BufferSerializer hands
// the values to its reader or writer.
namespace Unity.Netcode
{
    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        void SerializeValue(ref ushort value);
        void SerializeValue(ref string s, bool oneByteChars = false);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter itsImplementation;

        public BufferSerializer(TReaderWriter theImplementation)
        {
            itsImplementation = theImplementation;
        }

        public bool IsReader
        {
            get { return itsImplementation.IsReader; }
        }

        public bool IsWriter
        {
            get { return itsImplementation.IsWriter; }
        }

        public void SerializeValue(ref ushort value)
        {
            itsImplementation.SerializeValue(ref value);
        }

        public void SerializeValue(ref string s, bool oneByteChars = false)
        {
            itsImplementation.SerializeValue(ref s, oneByteChars);
        }
    }
}
