namespace KGF.Network
{
    //------------------------------------------------------------------------------
    //                            NetworkDataConverter
    //------------------------------------------------------------------------------

    // The DataConverter of the network messages: the byte layout of FileDataConverter.
    public class NetworkDataConverter : FileDataConverter
    {
        // Write constructor
        public NetworkDataConverter()
        {
        }

        // Read constructor
        public NetworkDataConverter(byte[] theBytes) : base(theBytes)
        {
        }
    }
}
