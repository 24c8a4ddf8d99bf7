using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

//------------------------------------------------------------------------------
//                          eDrawCommandType
//------------------------------------------------------------------------------
/// <summary>
/// The type of a draw command. It is the first byte of every command's bytes.
/// </summary>
public enum eDrawCommandType
{
    eTTDrawCommandAnimationAdd,
    eTTDrawCommandAnimationDelete,
    eTTDrawCommandIncludeFile,
    eTTDrawCommandLineAddPoint,
    eTTDrawCommandLineFinish,
    eTTDrawCommandLineInit,
    eTTDrawCommandNodeCreateGroup,
    eTTDrawCommandNodeCreateImage,
    eTTDrawCommandNodeCreateLayer,
    eTTDrawCommandNodeCreateViewport,
    eTTDrawCommandNodeDelete
}

//------------------------------------------------------------------------------
//                          TTDrawCommandBase
//------------------------------------------------------------------------------
/// <summary>
/// Base of all draw commands: the command type, the id of the node it works on
/// and whether it was loaded (deck, network scene data) instead of drawn.
/// Bytes of a command: the type byte, the node id (short guid for the network,
/// the full guid string for files), then the fields of the command.
/// </summary>
[Serializable]
public class TTDrawCommandBase : ISerializable
{
    public eDrawCommandType itsType;
    public string itsNodeID;
    public bool itsIsLoadCommand;

    public TTDrawCommandBase()
    {
    }

    public void SetNodeID(Guid theNodeID)
    {
        itsNodeID = theNodeID.ToString();
    }

    public Guid GetNodeID()
    {
        return new Guid(itsNodeID);
    }

    public void SetIsLoadCommand(bool theIsLoadCommand)
    {
        itsIsLoadCommand = theIsLoadCommand;
    }

    public bool GetIsLoadCommand()
    {
        return itsIsLoadCommand;
    }

    //------------------------------------------------------------------------------
    //                          GetBytes()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Write the type byte and the node id. The network decoders skip the type byte,
    /// BytesToCommands reads it to choose the decoder.
    /// </summary>
    public virtual byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add((byte)itsType);

        string aNodeID = itsNodeID;
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Encode(aNodeID);
        }
        aConverter.Add(aNodeID);

        return aConverter.GetBytes();
    }

    //------------------------------------------------------------------------------
    //                          GetShallowCopy()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Get a shallow copy of this command
    /// </summary>
    public virtual TTDrawCommandBase GetShallowCopy()
    {
        return (TTDrawCommandBase)MemberwiseClone();
    }

    //------------------------------------------------------------------------------
    //                          CommandsToBytes() / BytesToCommands()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Write a list of commands one after the other (file form: full guid strings).
    /// </summary>
    public static byte[] CommandsToBytes(List<TTDrawCommandBase> theCommands, DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        foreach (TTDrawCommandBase aCommand in theCommands)
        {
            aCommand.GetBytes(aConverter, false);
        }
        return aConverter.GetBytes();
    }

    /// <summary>
    /// Read the commands written by CommandsToBytes: each one's type byte chooses its decoder.
    /// </summary>
    public static List<TTDrawCommandBase> BytesToCommands(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        List<TTDrawCommandBase> aCommands = new List<TTDrawCommandBase>();

        while (aConverter.HasBytesLeft())
        {
            eDrawCommandType aType = (eDrawCommandType)aConverter.ReadByte();
            switch (aType)
            {
                case eDrawCommandType.eTTDrawCommandAnimationAdd:
                    aCommands.Add(TTDrawCommandAnimationAdd.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandAnimationDelete:
                    aCommands.Add(TTDrawCommandAnimationDelete.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandIncludeFile:
                    aCommands.Add(TTDrawCommandIncludeFile.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandLineAddPoint:
                    aCommands.Add(TTDrawCommandLineAddPoint.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandLineFinish:
                    aCommands.Add(TTDrawCommandLineFinish.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandLineInit:
                    aCommands.Add(TTDrawCommandLineInit.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandNodeCreateGroup:
                    aCommands.Add(TTDrawCommandNodeCreateGroup.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandNodeCreateImage:
                    aCommands.Add(TTDrawCommandNodeCreateImage.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandNodeCreateLayer:
                    aCommands.Add(TTDrawCommandNodeCreateLayer.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandNodeCreateViewport:
                    aCommands.Add(TTDrawCommandNodeCreateViewport.Decode(aConverter, false));
                    break;
                case eDrawCommandType.eTTDrawCommandNodeDelete:
                    aCommands.Add(TTDrawCommandNodeDelete.Decode(aConverter, false));
                    break;
                default:
                    throw new FormatException("Unknown draw command type: " + (int)aType);
            }
        }

        return aCommands;
    }

    //------------------------------------------------------------------------------
    //                          FileSerialization
    //------------------------------------------------------------------------------
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        GetObjectDataInternal(info, context);
    }

    protected virtual void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("itsType", (int)itsType, typeof(int));
        info.AddValue("itsNodeID", itsNodeID, typeof(string));
        info.AddValue("itsIsLoadCommand", itsIsLoadCommand, typeof(bool));
    }

    protected void SerializationConstructor(SerializationInfo info, StreamingContext context)
    {
        itsType = (eDrawCommandType)info.GetValue("itsType", typeof(int));
        itsNodeID = (string)info.GetValue("itsNodeID", typeof(string));
        itsIsLoadCommand = (bool)info.GetValue("itsIsLoadCommand", typeof(bool));
    }
    //------------------------------------------------------------------------------
}
