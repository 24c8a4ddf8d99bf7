/*
 * Builds an animation-delete command that carries a node ID and an IsGroup flag. GetBytes and
 * Decode carry the flag as one bool after the base fields, and Decode passes it to the constructor
 * before Init sets the node and type. File serialization goes through the base fields and Init
 * alone.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

//------------------------------------------------------------------------------
//                          TTDrawCommandAnimationDelete
//------------------------------------------------------------------------------
[Serializable]
public class TTDrawCommandAnimationDelete : TTDrawCommandBase
{
    public TTDrawCommandAnimationDelete()
    {
    }

    /// <summary>
    /// IsGroup has no setter and Init leaves _isGroup alone, so this constructor is the only place
    /// the flag is set; Decode calls it before Init.
    /// </summary>
    public TTDrawCommandAnimationDelete(bool isGroup)
    {
        _isGroup = isGroup;
    }

    private bool _isGroup;
    public bool IsGroup
    {
        get { return _isGroup; }
    }

    public void Init(Guid theNodeID)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandAnimationDelete;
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
        // With FileDataConverter this is one byte, 1 for true and 0 for false.
        aConverter.Add(_isGroup);

        return aConverter.GetBytes();
    }

    //------------------------------------------------------------------------------
    //                          Decode()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a command from a byte array
    /// </summary>
    public static TTDrawCommandAnimationDelete Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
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

        // The bool is read after the node ID because GetBytes adds it after base.GetBytes.
        TTDrawCommandAnimationDelete result = new TTDrawCommandAnimationDelete(aConverter.ReadBool());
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
    /// Runs when loading from file: rebuilds the node ID from the text SerializationConstructor
    /// restored, and Init sets the delete type.
    /// </summary>
    public TTDrawCommandAnimationDelete(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);
        Guid aNodeID = new Guid(itsNodeID);
        Init(aNodeID);
    }
    //------------------------------------------------------------------------------
}
