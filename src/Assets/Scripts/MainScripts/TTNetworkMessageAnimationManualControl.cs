/*
 * Carries a map from string keys to manual-control flags for animations and converts it in two
 * ways: through ISerializable, and through DataConverter as a count followed by key and flag
 * pairs. Decode reads in exactly the order GetBytes writes, so both must change together, and it
 * fills the message through the private Init.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/*
 * Network message for enabling/disabling automatic animation update.
 */

[Serializable]
public class TTNetworkMessageAnimationsManualControl : ISerializable
{
    public Dictionary<string, bool> itsManualControls;

    public TTNetworkMessageAnimationsManualControl() { }

    void Init(Dictionary<string, bool> theManualControls)
    {
        itsManualControls = theManualControls;
    }

    //Serializable interface implementation

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The count goes under "0" and pair t under "a"+t and "b"+t; the deserializing constructor
        // reads indices 0 to count-1 back the same way. With an empty map only "0" is written.
        info.AddValue("0", itsManualControls.Count, typeof(int));
        int t = 0;
        foreach (var item in itsManualControls)
        {
            info.AddValue("a" + t, item.Key, typeof(string));
            info.AddValue("b" + t, item.Value, typeof(bool));
            t++;
        }
    }

    public TTNetworkMessageAnimationsManualControl(SerializationInfo info, StreamingContext context)
    {
        int nAnimations = (int)info.GetValue("0", typeof(int));
        itsManualControls = new Dictionary<string, bool>();
        for (int i = 0; i < nAnimations; i++)
        {
            string guid = (string)info.GetValue("a" + i, typeof(string));
            bool ManualControl = (bool)info.GetValue("b" + i, typeof(bool));
            // Dictionary.Add throws ArgumentException if the same key appears twice in the stream.
            itsManualControls.Add(guid,ManualControl);
        }
    }

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsManualControls.Count);
        foreach (var item in itsManualControls) {
            aConverter.Add(item.Key);
            aConverter.Add(item.Value);
        }
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAnimationsManualControl Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;

        var aManualControls = new Dictionary<string, bool>();
        // An empty map is encoded as a count of 0 alone, and Decode then returns a message with an
        // empty dictionary.
        var aNAnimations = aConverter.ReadInt();
        for (int i = 0; i < aNAnimations; i++) {
            var aGuid = aConverter.ReadString();
            var aManualControl = aConverter.ReadBool();
            aManualControls.Add(aGuid, aManualControl);
        }
        TTNetworkMessageAnimationsManualControl aMessage = new TTNetworkMessageAnimationsManualControl();
        aMessage.Init(aManualControls);
        
        return aMessage;
    }

}
