/*
 * Defines a reader and writer for flat binary streams of primitives, with an implementation backed
 * by an in-memory byte buffer. A writer calls Add repeatedly and then GetBytes to get the array. A
 * reader is built from a byte array and calls Read methods in the same order, while one index
 * moves forward through the data. No type tags or field names are stored, so correct results
 * depend on reading in exactly the order of writing.
 */
using System;
using System.Collections.Generic;
using System.Text;

//------------------------------------------------------------------------------
//                            DataConverter
//------------------------------------------------------------------------------

public abstract class DataConverter
{
    public abstract void Add(bool theBool);
    public abstract void Add(byte theNumber);
    public abstract void Add(byte[] theData);
    public abstract void Add(int theNumber);
    public abstract void Add(long theNumber);
    public abstract void Add(double theNumber);
    public abstract void Add(float theNumber);
    public abstract void Add(string theString);
    public abstract void ResetToStart();
    public abstract bool ReadBool();
    public abstract byte ReadByte();
    public abstract byte[] ReadData();
    public abstract int ReadInt();
    public abstract long ReadLong();
    public abstract string ReadString();
    public abstract float ReadFloat();
    public abstract double ReadDouble();
    public abstract byte[] GetBytes();
    public abstract bool HasBytesLeft();
    public abstract long GetByteIndex();
}

//------------------------------------------------------------------------------
//                            FileDataConverter
//------------------------------------------------------------------------------

public class FileDataConverter : DataConverter
{
    /// <summary>
    /// Source for int, long, float, double and string reads; set only by the read constructor and
    /// empty in write mode.
    /// </summary>
    private byte[] itsDataArr;
    /// <summary>
    /// Collects written bytes in write mode and holds a copy of the input in read mode; bool, byte
    /// and raw-data reads and HasBytesLeft use it.
    /// </summary>
    private List<byte> itsData;
    /// <summary>
    /// Read position shared by every Read method; starts at 0 and only moves forward until
    /// ResetToStart.
    /// </summary>
    private int itsIndex;

    // Write constructor
    public FileDataConverter()
    {
        itsData = new List<byte>();
        itsDataArr = new byte[] { };
    }

    // Read Constructor
    public FileDataConverter(byte[] theBytes)
    {
        // new List<byte>(theBytes) copies the input, while the array field keeps the caller's
        // reference.
        itsData = new List<byte>(theBytes);
        itsDataArr = theBytes;
    }

    public override void Add(bool theBool)
    {
        // One byte per bool; ReadBool treats any non-zero byte as true.
        if (theBool == true)
        {
            itsData.Add(1);
        }
        else
        {
            itsData.Add(0);
        }
    }

    public override void Add(byte theNumber)
    {
        itsData.Add(theNumber);
    }

    public override void Add(byte[] theData)
    {
        // The 4-byte length prefix tells ReadData how many bytes to take, so a 3-byte array writes
        // 7 bytes.
        Add(theData.Length);
        itsData.AddRange(theData);
    }

    public override void Add(int theNumber)
    {
        // BitConverter uses the machine's byte order, so the bytes read back correctly on a
        // machine with the same byte order.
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
        // Some recordings may be longer then what we can store in 4 bytes (add extra byte)
        // Shorten here if needed as a bandaid
        int aMaxBytes = Int32.MaxValue / 2;
        // Int32.MaxValue / 2 is 1073741823 characters; at two bytes per character that is
        // 2147483646 bytes, which still fits the int length prefix.
        if (theString.Length > aMaxBytes)
        {
            theString = theString.Substring(0, aMaxBytes);
        }

        // Big-endian UTF-16, so "ab" becomes 4 bytes, written after a 4-byte prefix holding 4, the
        // byte count rather than the character count.
        byte[] aBytes = Encoding.BigEndianUnicode.GetBytes(theString);
        Add(aBytes.Length);
        itsData.AddRange(aBytes);
    }

    public override void ResetToStart()
    {
        // Clears the written bytes and the read position so the same writer can be reused for
        // another message.
        itsIndex = 0;
        itsData.Clear();
    }

    public override bool ReadBool()
    {
        byte aData = itsData[itsIndex];
        itsIndex++;
        if (aData == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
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
        // Rejects negative or oversized lengths before allocating, so a corrupt prefix cannot
        // request more bytes than remain.
        if (aLength < 0 || aLength > itsData.Count - itsIndex)
        {
            throw new ArgumentOutOfRangeException("aLength");
        }
        byte[] aData = new byte[aLength];
        itsData.CopyTo(itsIndex, aData, 0, aLength);
        itsIndex += aLength;

        return aData;
    }

    public override int ReadInt()
    {
        // Reading past the end throws from BitConverter rather than returning a default value.
        int aData = BitConverter.ToInt32(itsDataArr, itsIndex);
        itsIndex += 4;
        return aData;
    }

    public override long ReadLong()
    {
        long aData = BitConverter.ToInt64(itsDataArr, itsIndex);
        itsIndex += 8;
        return aData;
    }

    public override string ReadString()
    {
        int aLength = ReadInt();
        // The prefix is a byte count and is checked against the remaining bytes before decoding.
        if (aLength < 0 || aLength > itsDataArr.Length - itsIndex)
        {
            throw new ArgumentOutOfRangeException("aLength");
        }
        string aData = Encoding.BigEndianUnicode.GetString(itsDataArr, itsIndex, aLength);
        itsIndex += aLength;
        return aData;
    }

    public override float ReadFloat()
    {
        float aData = BitConverter.ToSingle(itsDataArr, itsIndex);
        itsIndex += 4;
        return aData;
    }

    public override double ReadDouble()
    {
        double aData = BitConverter.ToDouble(itsDataArr, itsIndex);
        itsIndex += 8;
        return aData;
    }

    public override byte[] GetBytes()
    {
        return itsData.ToArray();
    }

    public override bool HasBytesLeft()
    {
        // Uses the list count; with the read constructor it equals the input length.
        return itsIndex < itsData.Count;
    }

    public override long GetByteIndex()
    {
        return itsIndex;
    }
}
