/*
 * Carries the current playback time for each animation, keyed by string, so other clients can be
 * synchronized. The ISerializable path stores keys unchanged, whereas GetBytes passes each key
 * through ShortGuid.Encode and Decode turns it back into a Guid and then into its string form.
 * Both formats write the entry count first, then one key and one float per entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
/*
 * Network message for setting the animations time.
 * This is useful to have different positions in time when playing animations on multiple clients.
 * This network message is mainly used for synchronizing to the host/first client when joining a session.
 */

[Serializable]
public class TTNetworkMessageAnimationsSyncTime : ISerializable
{
    public Dictionary<string,float> itsAnimationTimes;

    public TTNetworkMessageAnimationsSyncTime() { }

    void Init(Dictionary<string,float> theAnimationTimes)
    {
        itsAnimationTimes = theAnimationTimes;
    }

    //Serializable interface implementation

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("0", itsAnimationTimes.Count, typeof(int));
        int t = 0;
        foreach (var item in itsAnimationTimes)
        {
            // The key is stored here exactly as held, with no short encoding.
            info.AddValue("a" + t, item.Key, typeof(string));
            info.AddValue("b" + t, item.Value, typeof(float));
            t++;
        }
    }

    public TTNetworkMessageAnimationsSyncTime(SerializationInfo info, StreamingContext context)
    {
        int nAnimations = (int)info.GetValue("0", typeof(int));
        itsAnimationTimes = new Dictionary<string, float>();
        for (int i = 0; i < nAnimations; i++)
        {
            string guid = (string)info.GetValue("a" + i, typeof(string));
            float AnimationTime = (float)info.GetValue("b" + i, typeof(float));
            // Add throws if the same key appears twice.
            itsAnimationTimes.Add(guid, AnimationTime);
        }
    }

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsAnimationTimes.Count);
        foreach (var item in itsAnimationTimes)
        {
            string aGuid = ShortGuid.Encode(item.Key);
            aConverter.Add(aGuid);
            aConverter.Add(item.Value);
        }
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAnimationsSyncTime Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        var aAnimationTimes = new Dictionary<string, float>();
        // The count read first sets how many key/time pairs are consumed.
        var aNAnimations = aConverter.ReadInt();
        for (int i = 0; i < aNAnimations; i++)
        {
            // After a network round trip each key is in Guid.ToString form, so it compares equal
            // to the sender's key only if the sender also used that form.
            string aGuid = ShortGuid.Decode(aConverter.ReadString()).ToString();
            var aAnimationTime = aConverter.ReadFloat();
            aAnimationTimes.Add(aGuid, aAnimationTime);
        }
        TTNetworkMessageAnimationsSyncTime aMessage = new TTNetworkMessageAnimationsSyncTime();
        aMessage.Init(aAnimationTimes);
        
        return aMessage;
    }

}
