/*
 * Checks that a FileDataConverter reads back, in the same order and leaving no bytes over, each
 * kind of value another one wrote, and that ReadData throws when the length it reads reaches past
 * the end of the buffer.
 */
using Xunit;

public class DataConverterTests
{
    [Fact]
    public void FileDataConverterReadsBackEveryKindOfValue()
    {
        DataConverter aWriter = new FileDataConverter();
        aWriter.Add(true);
        aWriter.Add((byte)7);
        aWriter.Add(new byte[] { 1, 2, 3 });
        aWriter.Add(-42);
        aWriter.Add(1234567890123L);
        aWriter.Add(2.5d);
        aWriter.Add(0.25f);
        aWriter.Add("Tagtool äß");

        DataConverter aReader = new FileDataConverter(aWriter.GetBytes());
        Assert.True(aReader.ReadBool());
        Assert.Equal(7, aReader.ReadByte());
        Assert.Equal(new byte[] { 1, 2, 3 }, aReader.ReadData());
        Assert.Equal(-42, aReader.ReadInt());
        Assert.Equal(1234567890123L, aReader.ReadLong());
        Assert.Equal(2.5d, aReader.ReadDouble());
        Assert.Equal(0.25f, aReader.ReadFloat());
        Assert.Equal("Tagtool äß", aReader.ReadString());
        Assert.False(aReader.HasBytesLeft());
    }

    [Fact]
    public void FileDataConverterRefusesALengthPastTheEnd()
    {
        DataConverter aWriter = new FileDataConverter();
        // The int 1000 is read back as the data's length, but only one byte follows it, so reading
        // that much data would run past the end.
        aWriter.Add(1000);
        aWriter.Add((byte)1);
        Assert.Throws<System.ArgumentOutOfRangeException>(() => new FileDataConverter(aWriter.GetBytes()).ReadData());
    }
}
