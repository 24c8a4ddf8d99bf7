/*
 * Carries play/pause flags keyed by string, one per animation, for sending to other clients. The
 * ISerializable members store the count under "0" and entry i under "a"+i and "b"+i, while
 * GetBytes and Decode write and read the count followed by key and flag in matching order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#pragma warning disable 0618

/*
 * Network message for pausing/restarting current animation.
 */

[Serializable]
public class TTNetworkMessageAnimationsPlayPause : ISerializable
{
    public Dictionary<string, bool> itsPlayPauseValues;

    public TTNetworkMessageAnimationsPlayPause() { }

    void Init(Dictionary<string, bool> thePlayPauses)
    {
        itsPlayPauseValues = thePlayPauses;
    }

    //Serializable interface implementation

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("0", itsPlayPauseValues.Count, typeof(int));
        int t = 0;
        foreach (var item in itsPlayPauseValues)
        {
            // Keys are written as given, with no Guid conversion, unlike the offset and sync-time
            // messages.
            info.AddValue("a" + t, item.Key, typeof(string));
            info.AddValue("b" + t, item.Value, typeof(bool));
            t++;
        }
    }

    public TTNetworkMessageAnimationsPlayPause(SerializationInfo info, StreamingContext context)
    {
        int nAnimations = (int)info.GetValue("0", typeof(int));
        itsPlayPauseValues = new Dictionary<string, bool>();
        for (int i = 0; i < nAnimations; i++)
        {
            string guid = (string)info.GetValue("a" + i, typeof(string));
            bool playPauseValue = (bool)info.GetValue("b" + i, typeof(bool));
            // A key repeated in the data makes Dictionary.Add throw ArgumentException.
            itsPlayPauseValues.Add(guid,playPauseValue);
        }
    }

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsPlayPauseValues.Count);
        foreach (var item in itsPlayPauseValues) {
            aConverter.Add(item.Key);
            aConverter.Add(item.Value);
        }
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAnimationsPlayPause Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;

        var aPlaypauses = new Dictionary<string, bool>();
        // A count of zero yields a message with an empty map; the count read here decides how many
        // pairs are consumed, so it must match what GetBytes wrote.
        var aNAnimations = aConverter.ReadInt();
        for (int i = 0; i < aNAnimations; i++) {
            var aGuid = aConverter.ReadString();
            var aPlayPause = aConverter.ReadBool();
            aPlaypauses.Add(aGuid, aPlayPause);
        }
        TTNetworkMessageAnimationsPlayPause aMessage = new TTNetworkMessageAnimationsPlayPause();
        aMessage.Init(aPlaypauses);
        
        return aMessage;
    }

}
