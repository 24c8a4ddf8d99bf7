/*
 * Carries per-animation time offsets keyed by Guid and converts them in two ways. The
 * ISerializable path writes each Guid in its standard string form and parses it back with the Guid
 * constructor, while GetBytes and Decode use ShortGuid encoding, so data written by one path
 * cannot be read by the other. Both paths lead with the entry count and then write a key and an
 * offset per entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#pragma warning disable 0618

/*
 * Network message for setting the animations offset.
 * This is useful to have different positions in time when playing animations on multiple clients.
 * This network message is mainly used for synchronizing to the host/first client when joining a session.
 */

[Serializable]
public class TTNetworkMessageAnimationsOffset : ISerializable
{
    public Dictionary<Guid, float> itsOffsets;

    public TTNetworkMessageAnimationsOffset() { }

    void Init(Dictionary<Guid, float> theOffsets)
    {
        itsOffsets = theOffsets;
    }

    //Serializable interface implementation

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("0", itsOffsets.Count, typeof(int));
        int t = 0;
        foreach (var item in itsOffsets)
        {
            // Guid.ToString gives the standard hyphenated form, which new Guid(string) on the
            // reading side accepts.
            info.AddValue("a" + t, item.Key.ToString(), typeof(string));
            info.AddValue("b" + t, item.Value, typeof(float));
            t++;
        }
    }

    public TTNetworkMessageAnimationsOffset(SerializationInfo info, StreamingContext context)
    {
        int nAnimations = (int)info.GetValue("0", typeof(int));
        itsOffsets = new Dictionary<Guid, float>();
        for (int i = 0; i < nAnimations; i++)
        {
            string guid = (string)info.GetValue("a" + i, typeof(string));
            float Offset = (float)info.GetValue("b" + i, typeof(float));
            // Throws FormatException if the stored text is not a Guid.
            System.Guid aGUID = new System.Guid(guid);
            itsOffsets.Add(aGUID,Offset);
        }
    }

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsOffsets.Count);
        foreach (var item in itsOffsets) {
            // The short form is meaningful only to ShortGuid.Decode, which Decode applies to each
            // key it reads.
            string aGuid = ShortGuid.Encode(item.Key);
            aConverter.Add(aGuid);
            aConverter.Add(item.Value);
        }
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAnimationsOffset Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        var aOffsets = new Dictionary<Guid, float>();
        var aNAnimations = aConverter.ReadInt();
        for (int i = 0; i < aNAnimations; i++) {
            var aGuidString = aConverter.ReadString();
            var aOffset = aConverter.ReadFloat();
            var aGuid = ShortGuid.Decode(aGuidString);
            // Add throws on a repeated Guid, so every key in the data must be distinct.
            aOffsets.Add(aGuid, aOffset);
        }
        TTNetworkMessageAnimationsOffset aMessage = new TTNetworkMessageAnimationsOffset();
        aMessage.Init(aOffsets);

        return aMessage;
    }

}
