using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace KGF.Network
{
    //------------------------------------------------------------------------------
    //                            NetworkDataConverter
    //------------------------------------------------------------------------------

    // The DataConverter of the network messages: the same byte layout as FileDataConverter
    // (little-endian numbers, length-prefixed byte arrays, strings as length-prefixed UTF-16 big endian),
    // kept in one byte store that Add writes to and the Read methods read from.
    public class NetworkDataConverter : DataConverter
    {
        private List<byte> itsData;
        private int itsIndex;

        // Write constructor
        public NetworkDataConverter()
        {
            itsData = new List<byte>();
        }

        // Read constructor
        public NetworkDataConverter(byte[] theBytes)
        {
            itsData = new List<byte>(theBytes);
        }

        public override void Add(bool theBool)
        {
            itsData.Add(theBool ? (byte)1 : (byte)0);
        }

        public override void Add(byte theNumber)
        {
            itsData.Add(theNumber);
        }

        public override void Add(byte[] theData)
        {
            Add(theData.Length);
            itsData.AddRange(theData);
        }

        public override void Add(int theNumber)
        {
            itsData.AddRange(BitConverter.GetBytes(theNumber));
        }

        public override void Add(long theNumber)
        {
            itsData.AddRange(BitConverter.GetBytes(theNumber));
        }

        public override void Add(double theNumber)
        {
            itsData.AddRange(BitConverter.GetBytes(theNumber));
        }

        public override void Add(float theNumber)
        {
            itsData.AddRange(BitConverter.GetBytes(theNumber));
        }

        public override void Add(string theString)
        {
            byte[] aBytes = Encoding.BigEndianUnicode.GetBytes(theString);
            Add(aBytes.Length);
            itsData.AddRange(aBytes);
        }

        // empties the store and starts again at its beginning
        public override void ResetToStart()
        {
            itsIndex = 0;
            itsData.Clear();
        }

        public override bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public override byte ReadByte()
        {
            byte aData = itsData[itsIndex];
            itsIndex += 1;
            return aData;
        }

        public override byte[] ReadData()
        {
            int aLength = ReadInt();
            byte[] aData = ReadBytes(aLength).ToArray();
            return aData;
        }

        public override int ReadInt()
        {
            int aData = BitConverter.ToInt32(ReadBytes(4));
            return aData;
        }

        public override long ReadLong()
        {
            long aData = BitConverter.ToInt64(ReadBytes(8));
            return aData;
        }

        public override string ReadString()
        {
            int aLength = ReadInt();
            string aData = Encoding.BigEndianUnicode.GetString(ReadBytes(aLength));
            return aData;
        }

        public override float ReadFloat()
        {
            float aData = BitConverter.ToSingle(ReadBytes(4));
            return aData;
        }

        public override double ReadDouble()
        {
            double aData = BitConverter.ToDouble(ReadBytes(8));
            return aData;
        }

        public override byte[] GetBytes()
        {
            return itsData.ToArray();
        }

        public override bool HasBytesLeft()
        {
            return itsIndex < itsData.Count;
        }

        public override long GetByteIndex()
        {
            return itsIndex;
        }

        // the next theLength bytes of the store; moves the read index past them
        private ReadOnlySpan<byte> ReadBytes(int theLength)
        {
            if (theLength < 0 || theLength > itsData.Count - itsIndex)
            {
                throw new ArgumentOutOfRangeException("theLength");
            }
            ReadOnlySpan<byte> aBytes = CollectionsMarshal.AsSpan(itsData).Slice(itsIndex, theLength);
            itsIndex += theLength;
            return aBytes;
        }
    }
}
