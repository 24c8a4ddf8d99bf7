// Stand-in for the `brotli` compression plug-in (a native Brotli library behind a static class `brotli`).
// Written from its callers (TTFileIO, TTNetworkClient, TTNetworkServer): compressBuffer / decompressBuffer
// do real work through System.IO.Compression's BrotliEncoder / BrotliDecoder. With includeSize / hasSize
// the uncompressed size is kept as 4 bytes (little endian) in front of the compressed data.
using System;
using System.IO.Compression;

public static class brotli
{
    const int itsSizeHeaderLength = 4;

    /// <summary>
    /// Compresses theInBuffer into theOutBuffer. theProgress[0] receives the number of input bytes handled.
    /// theQuality is Brotli's quality (0-11), theWindow its window bits (10-24). Returns false on failure.
    /// </summary>
    public static bool compressBuffer(byte[] theInBuffer, ref byte[] theOutBuffer, ulong[] theProgress, bool theIncludeSize = false, int theQuality = 9, int theWindow = 19, int theUnused1 = 0, int theUnused2 = 0)
    {
        if (theInBuffer == null)
        {
            return false;
        }
        int aQuality = Math.Clamp(theQuality, 0, 11);
        int aWindow = Math.Clamp(theWindow, 10, 24);
        int aHeader = theIncludeSize ? itsSizeHeaderLength : 0;
        byte[] aBuffer = new byte[aHeader + BrotliEncoder.GetMaxCompressedLength(theInBuffer.Length)];
        int aWritten;
        if (!BrotliEncoder.TryCompress(theInBuffer, new Span<byte>(aBuffer, aHeader, aBuffer.Length - aHeader), out aWritten, aQuality, aWindow))
        {
            return false;
        }
        if (theIncludeSize)
        {
            BitConverter.TryWriteBytes(new Span<byte>(aBuffer, 0, itsSizeHeaderLength), theInBuffer.Length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(aBuffer, 0, itsSizeHeaderLength);
            }
        }
        theOutBuffer = new byte[aHeader + aWritten];
        Array.Copy(aBuffer, theOutBuffer, theOutBuffer.Length);
        if (theProgress != null && theProgress.Length > 0)
        {
            theProgress[0] = (ulong)theInBuffer.Length;
        }
        return true;
    }

    /// <summary>
    /// Decompresses theInBuffer into theOutBuffer. With theHasSize the uncompressed size is read from the
    /// 4 bytes in front; else theUnCompressedSize, when above 0, gives it. Returns false on failure.
    /// </summary>
    public static bool decompressBuffer(byte[] theInBuffer, ref byte[] theOutBuffer, bool theHasSize = false, int theUnCompressedSize = 0)
    {
        if (theInBuffer == null)
        {
            return false;
        }
        int aOffset = 0;
        int aSize = theUnCompressedSize;
        if (theHasSize)
        {
            if (theInBuffer.Length < itsSizeHeaderLength)
            {
                return false;
            }
            byte[] aSizeBytes = new byte[itsSizeHeaderLength];
            Array.Copy(theInBuffer, aSizeBytes, itsSizeHeaderLength);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(aSizeBytes);
            }
            aSize = BitConverter.ToInt32(aSizeBytes, 0);
            aOffset = itsSizeHeaderLength;
            if (aSize < 0)
            {
                return false;
            }
        }
        ReadOnlySpan<byte> aSource = new ReadOnlySpan<byte>(theInBuffer, aOffset, theInBuffer.Length - aOffset);
        if (aSize > 0 || theHasSize)
        {
            byte[] aResult = new byte[aSize];
            int aWritten;
            if (!BrotliDecoder.TryDecompress(aSource, aResult, out aWritten) || aWritten != aSize)
            {
                return false;
            }
            theOutBuffer = aResult;
            return true;
        }
        // size unknown: decode in steps into a growing buffer
        using (BrotliDecoder aDecoder = new BrotliDecoder())
        {
            byte[] aResult = new byte[Math.Max(256, aSource.Length * 4)];
            int aTotalRead = 0;
            int aTotalWritten = 0;
            while (true)
            {
                int aRead;
                int aWritten;
                System.Buffers.OperationStatus aStatus = aDecoder.Decompress(aSource.Slice(aTotalRead), new Span<byte>(aResult, aTotalWritten, aResult.Length - aTotalWritten), out aRead, out aWritten);
                aTotalRead += aRead;
                aTotalWritten += aWritten;
                if (aStatus == System.Buffers.OperationStatus.Done)
                {
                    break;
                }
                if (aStatus == System.Buffers.OperationStatus.DestinationTooSmall)
                {
                    Array.Resize(ref aResult, aResult.Length * 2);
                    continue;
                }
                return false;
            }
            Array.Resize(ref aResult, aTotalWritten);
            theOutBuffer = aResult;
            return true;
        }
    }
}
