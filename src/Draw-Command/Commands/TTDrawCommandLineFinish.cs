/*
 * Builds a line-finish command that carries only a node ID and its command type. GetBytes adds
 * nothing after what base.GetBytes writes, and Decode reads back the optional type byte and the
 * node ID. Decode and the serialization constructor both end in Init.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

//------------------------------------------------------------------------------
//                          TTDrawCommandLineFinish
//------------------------------------------------------------------------------
[Serializable]
public class TTDrawCommandLineFinish : TTDrawCommandBase
{
    public TTDrawCommandLineFinish()
    {
    }

    /// <summary>
    /// Every construction path ends here, so this sets the type tag for decoded and file-loaded
    /// commands alike.
    /// </summary>
    public void Init(Guid theNodeID)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandLineFinish;
    }

    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        base.GetBytes(theConverter, theConvertForNetwork);
        // With FileDataConverter this returns everything the converter holds, which is only what
        // base.GetBytes and any earlier writers added.
        return aConverter.GetBytes();
    }

    public static TTDrawCommandLineFinish Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        if (theConvertForNetwork)
        {
            aConverter.ReadByte(); //type
        }

        string aStringNodeID = aConverter.ReadString();
        Guid aNodeID;
        // ShortGuid-decoded in network mode and parsed as a full Guid string otherwise, so the
        // flag must match the one used when writing.
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Decode(aStringNodeID);
        }
        else
        {
            aNodeID = new Guid(aStringNodeID);
        }

        TTDrawCommandLineFinish result = new TTDrawCommandLineFinish();
        result.Init(aNodeID);

        return result;
    }

    //------------------------------------------------------------------------------
    //                          FileSerialization
    //------------------------------------------------------------------------------
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectDataInternal(info, context);
    }

    /// <summary>
    /// Rebuilds from the node ID text SerializationConstructor restored; new Guid throws
    /// FormatException if that text is not a valid Guid.
    /// </summary>
    public TTDrawCommandLineFinish(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);
        Guid aNodeID = new Guid(itsNodeID);
        Init(aNodeID);
    }
    //------------------------------------------------------------------------------
}
