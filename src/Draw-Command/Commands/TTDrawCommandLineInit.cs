/*
 * Builds a line-init command holding a node ID, layer ID, brush, RGBA colour, thickness and a
 * start-ending flag. Init flattens the colour into four floats and GetColor recombines them.
 * GetBytes and Decode write and read these positionally after the base fields through a
 * DataConverter. GetObjectDataInternal writes the common fields and these values under names for
 * file serialization. Every path ends in Init, which sets the command type.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

//------------------------------------------------------------------------------
//                          TTDrawCommandLineInit
//------------------------------------------------------------------------------
[Serializable]
public class TTDrawCommandLineInit : TTDrawCommandBase
{
    public TTDrawCommandLineInit()
    { }

    /// <summary>
    /// Unlike the node ID, the layer ID is written as a full Guid string in both modes, with no
    /// ShortGuid step.
    /// </summary>
    public Guid itsLayerID;
    /// <summary>
    /// Stored as one byte in the byte stream but as an int in file serialization, so only values 0
    /// to 255 come back unchanged through GetBytes and Decode.
    /// </summary>
    public TTData.eBrush itsBrush;
    public float itsR;
    public float itsG;
    public float itsB;
    public float itsA;
    public float itsThickness;
    public bool itsHasStartEnding;

    /// <summary>
    /// Returns a new Color built from the four stored channels, in the order they were split by
    /// Init.
    /// </summary>
    public Color GetColor()
    {
        return new Color(itsR, itsG, itsB, itsA);
    }

    public void Init(Guid theNodeID, Guid theLayerID, TTData.eBrush theBrush, Color theColor, float theThickness, bool theHasStartEnding)
    {
        SetNodeID(theNodeID);

        itsType = eDrawCommandType.eTTDrawCommandLineInit;
        itsLayerID = theLayerID;
        itsBrush = theBrush;
        itsR = theColor.r;
        itsG = theColor.g;
        itsB = theColor.b;
        itsA = theColor.a;
        itsThickness = theThickness;
        itsHasStartEnding = theHasStartEnding;
    }

    //------------------------------------------------------------------------------
    //                          GetBytes()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Get the bytes for sending off over the network
    /// </summary>
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
        base.GetBytes(theConverter, theConvertForNetwork);

        aConverter.Add(itsLayerID.ToString());
        // The byte cast keeps only the low 8 bits, so a brush value of 256 would decode as 0.
        aConverter.Add((byte)itsBrush);
        aConverter.Add(itsR);
        aConverter.Add(itsG);
        aConverter.Add(itsB);
        aConverter.Add(itsA);
        aConverter.Add(itsThickness);
        aConverter.Add(itsHasStartEnding);

        return aConverter.GetBytes();
    }

    //------------------------------------------------------------------------------
    //                          Decode()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a command from a byte array
    /// </summary>
    public static TTDrawCommandLineInit Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        // Read and discarded only in network mode; the node ID after it uses ShortGuid under the
        // same flag.
        if (theConvertForNetwork)
        {
            aConverter.ReadByte(); //type
        }

        string aStringNodeID = aConverter.ReadString();
        Guid aNodeID;
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Decode(aStringNodeID);
        }
        else
        {
            aNodeID = new Guid(aStringNodeID);
        }

        string aStringLayerID = aConverter.ReadString();
        // Parsed with new Guid whatever the network flag is, matching GetBytes; malformed text
        // throws FormatException.
        Guid aLayerID = new Guid(aStringLayerID);

        // Reads one byte to match the byte cast in GetBytes.
        TTData.eBrush aBrush = (TTData.eBrush)aConverter.ReadByte();
        float aR = aConverter.ReadFloat();
        float aG = aConverter.ReadFloat();
        float aB = aConverter.ReadFloat();
        float aA = aConverter.ReadFloat();
        float aThickness = aConverter.ReadFloat();
        bool aHasStartEnding = aConverter.ReadBool();

        TTDrawCommandLineInit result = new TTDrawCommandLineInit();
        result.Init(aNodeID, aLayerID, aBrush, new Color(aR, aG, aB, aA), aThickness, aHasStartEnding);
        return result;
    }
    //------------------------------------------------------------------------------

    //------------------------------------------------------------------------------
    //                          FileSerialization
    //------------------------------------------------------------------------------
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        // The common fields itsType, itsNodeID and itsIsLoadCommand are written here directly
        // rather than by calling base.GetObjectDataInternal.
        info.AddValue("itsType", (int)itsType, typeof(int));
        info.AddValue("itsNodeID", itsNodeID, typeof(string));
        info.AddValue("itsIsLoadCommand", itsIsLoadCommand, typeof(bool));

        // The key is the literal text "itsLayerID.ToString()", which the serialization constructor
        // uses verbatim to read the value back.
        info.AddValue("itsLayerID.ToString()", itsLayerID.ToString(), typeof(string));
        info.AddValue("itsBrush", (int)itsBrush, typeof(int));
        info.AddValue("itsR", itsR, typeof(float));
        info.AddValue("itsG", itsG, typeof(float));
        info.AddValue("itsB", itsB, typeof(float));
        info.AddValue("itsA", itsA, typeof(float));
        info.AddValue("itsThickness", itsThickness, typeof(float));
        info.AddValue("itsHasStartEnding", itsHasStartEnding, typeof(bool));
    }

    /// <summary>
    /// Reads each named value and passes them all to Init; the brush comes back from an int here,
    /// so it is not limited to a byte on this path.
    /// </summary>
    public TTDrawCommandLineInit(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);

        Guid aNodeID = new Guid(itsNodeID);
        string aLayerID = (string)info.GetValue("itsLayerID.ToString()", typeof(string));
        Guid aParsedID = new Guid(aLayerID);
        TTData.eBrush aBrush = (TTData.eBrush)info.GetValue("itsBrush", typeof(int));
        float aR = (float)info.GetValue("itsR", typeof(float));
        float aG = (float)info.GetValue("itsG", typeof(float));
        float aB = (float)info.GetValue("itsB", typeof(float));
        float aA = (float)info.GetValue("itsA", typeof(float));
        float aThickness = (float)info.GetValue("itsThickness", typeof(float));
        bool aHasStartEnding = (bool)info.GetValue("itsHasStartEnding", typeof(bool));
        Init(aNodeID, aParsedID, aBrush, new Color(aR, aG, aB, aA), aThickness, aHasStartEnding);
    }
    //------------------------------------------------------------------------------
}
