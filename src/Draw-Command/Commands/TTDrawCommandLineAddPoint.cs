/*
 * Builds a command that adds one point to a line on a node, with position, thickness, RGBA colour,
 * timestamp and a simple-mode flag. Init splits the Vector2 and Color into separate floats, which
 * GetPoint recombines, so the stored form is a flat set of primitives. GetBytes and Decode write
 * these values positionally after the base fields through a DataConverter. GetObjectDataInternal
 * and the SerializationInfo constructor store them under names for file serialization. Each path
 * ends in Init, which also sets the command type.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

//------------------------------------------------------------------------------
//                          TTDrawCommandLineAddPoint
//------------------------------------------------------------------------------
[Serializable]
public class TTDrawCommandLineAddPoint : TTDrawCommandBase
{
    public TTDrawCommandLineAddPoint()
    { }

    /// <summary>
    /// Point and colour are kept as separate floats so both serialization paths can write them as
    /// plain primitives; GetPoint rebuilds the Vector2 on demand.
    /// </summary>
    public float itsX;
    public float itsY;
    public float itsThickness;
    public float itsColorR;
    public float itsColorG;
    public float itsColorB;
    public float itsColorA;
    public float itsTimeStamp;
    public bool itsSimpleMode;

    /// <summary>
    /// Decode and the serialization constructor both end here, so this is where the type tag is set
    /// for every instance.
    /// </summary>
    public void Init(Guid theNodeID, Vector2 thePoint, float theThickness, Color theColor, float theTimeStamp, bool theSimpleMode)
    {
        SetNodeID(theNodeID);

        itsType = eDrawCommandType.eTTDrawCommandLineAddPoint;
        itsX = thePoint.x;
        itsY = thePoint.y;
        itsThickness = theThickness;
        itsColorR = theColor.r;
        itsColorG = theColor.g;
        itsColorB = theColor.b;
        itsColorA = theColor.a;
        itsTimeStamp = theTimeStamp;
        itsSimpleMode = theSimpleMode;
    }

    /// <summary>
    /// Returns a new Vector2 each call, so changing the result leaves the stored coordinates
    /// unchanged.
    /// </summary>
    public Vector2 GetPoint()
    {
        return new Vector2(itsX, itsY);
    }

    /// <summary>
    /// With FileDataConverter this adds eight 4-byte floats and one bool byte, 33 bytes after the
    /// base fields; Decode reads the same nine values in the same order.
    /// </summary>
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
        base.GetBytes(theConverter, theConvertForNetwork);

        aConverter.Add(itsX);
        aConverter.Add(itsY);
        aConverter.Add(itsThickness);
        aConverter.Add(itsColorR);
        aConverter.Add(itsColorG);
        aConverter.Add(itsColorB);
        aConverter.Add(itsColorA);
        aConverter.Add(itsTimeStamp);
        aConverter.Add(itsSimpleMode);
        return aConverter.GetBytes();
    }

    public static TTDrawCommandLineAddPoint Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        if (theConvertForNetwork)
        {
            // Read and discarded only in network mode, so the flag must match the one used when
            // the bytes were written.
            aConverter.ReadByte(); //type
        }

        string aStringNodeID = aConverter.ReadString();
        Guid aNodeID;
        // ShortGuid-decoded in network mode and parsed as a full Guid string otherwise; a
        // mismatched flag makes the parse fail.
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Decode(aStringNodeID);
        }
        else
        {
            aNodeID = new Guid(aStringNodeID);
        }

        float aX = aConverter.ReadFloat();
        float aY = aConverter.ReadFloat();
        float aThickness = aConverter.ReadFloat();
        float aR = aConverter.ReadFloat();
        float aG = aConverter.ReadFloat();
        float aB = aConverter.ReadFloat();
        float aA = aConverter.ReadFloat();
        // Channels are read in R, G, B, A order, the order GetBytes wrote them.
        Color aColor = new Color(aR, aG, aB, aA);
        float aTimeStamp = aConverter.ReadFloat();
        bool aSimpleMode = aConverter.ReadBool();

        TTDrawCommandLineAddPoint result = new TTDrawCommandLineAddPoint();
        result.Init(aNodeID, new Vector2(aX, aY), aThickness, aColor, aTimeStamp, aSimpleMode);
        return result;
    }

    //------------------------------------------------------------------------------
    //                          FileSerialization
    //------------------------------------------------------------------------------
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectDataInternal(info, context);

        // Keys equal the field names, and the serialization constructor reads the same names, so
        // renaming one side alone makes GetValue throw on load.
        info.AddValue("itsX", itsX, typeof(float));
        info.AddValue("itsY", itsY, typeof(float));
        info.AddValue("itsThickness", itsThickness, typeof(float));
        info.AddValue("itsColorR", itsColorR, typeof(float));
        info.AddValue("itsColorG", itsColorG, typeof(float));
        info.AddValue("itsColorB", itsColorB, typeof(float));
        info.AddValue("itsColorA", itsColorA, typeof(float));
        info.AddValue("itsTimeStamp", itsTimeStamp, typeof(float));
        info.AddValue("itsSimpleMode", itsSimpleMode, typeof(bool));
    }

    /// <summary>
    /// Reads each named value, then passes them all through Init so the type tag and node ID are
    /// set the same way as in Decode.
    /// </summary>
    public TTDrawCommandLineAddPoint(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);

        Guid aNodeID = new Guid(itsNodeID);
        float aX = (float)info.GetValue("itsX", typeof(float));
        float aY = (float)info.GetValue("itsY", typeof(float));
        float aThickness = (float)info.GetValue("itsThickness", typeof(float));
        float aR = (float)info.GetValue("itsColorR", typeof(float));
        float aG = (float)info.GetValue("itsColorG", typeof(float));
        float aB = (float)info.GetValue("itsColorB", typeof(float));
        float aA = (float)info.GetValue("itsColorA", typeof(float));
        float aTimeStamp = (float)info.GetValue("itsTimeStamp", typeof(float));
        bool aSimpleMode = (bool)info.GetValue("itsSimpleMode", typeof(bool));
        Init(aNodeID, new Vector2(aX, aY), aThickness, new Color(aR, aG, aB, aA), aTimeStamp, aSimpleMode);
    }
    //------------------------------------------------------------------------------
}
