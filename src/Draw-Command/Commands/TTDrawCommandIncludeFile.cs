/*
 * Carries an imported file's id and raw bytes as a draw command. GetBytes and Decode write and
 * read converter bytes, with a short guid in the network form and the full guid string in the file
 * form. The ISerializable pair writes and reads named values. Decode and the serialization
 * constructor both end in Init, so every rebuilt command has its type set again. The file id and
 * then the content follow the base bytes, and must be read back in that order.
 */
using System;
using System.Runtime.Serialization;

//------------------------------------------------------------------------------
//                          TTDrawCommandIncludeFile
//------------------------------------------------------------------------------
/// <summary>
/// Command carrying a file (an imported image) with its file id, so that image nodes
/// referring to that id can be built wherever the commands are loaded.
/// </summary>
[Serializable]
public class TTDrawCommandIncludeFile : TTDrawCommandBase
{
    public string itsFileID;
    public byte[] itsFileContent;

    public TTDrawCommandIncludeFile()
    {
    }

    public void Init(Guid theNodeID, string theFileID, byte[] theFileContent)
    {
        SetNodeID(theNodeID);
        // Init sets the type because the parameterless constructor leaves it at the enum's first
        // value, eTTDrawCommandAnimationAdd.
        itsType = eDrawCommandType.eTTDrawCommandIncludeFile;
        itsFileID = theFileID;
        itsFileContent = theFileContent;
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
        // The base writes the type byte and node id first, so the returned bytes hold those
        // followed by the file id and content.
        base.GetBytes(theConverter, theConvertForNetwork);

        aConverter.Add(itsFileID);
        aConverter.Add(itsFileContent);

        return aConverter.GetBytes();
    }

    //------------------------------------------------------------------------------
    //                          Decode()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a command from a byte array
    /// </summary>
    public static TTDrawCommandIncludeFile Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        if (theConvertForNetwork)
        {
            // In the network form the type byte is still in front; in the file form
            // BytesToCommands has already read it to choose this decoder.
            aConverter.ReadByte(); //type
        }

        string aStringNodeID = aConverter.ReadString();
        Guid aNodeID;
        // The node id's form must match the theConvertForNetwork used by GetBytes: a 22-character
        // short guid for the network, the full guid string in files.
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Decode(aStringNodeID);
        }
        else
        {
            aNodeID = new Guid(aStringNodeID);
        }

        string aFileID = aConverter.ReadString();
        byte[] aFileContent = aConverter.ReadData();

        TTDrawCommandIncludeFile result = new TTDrawCommandIncludeFile();
        result.Init(aNodeID, aFileID, aFileContent);
        return result;
    }

    //------------------------------------------------------------------------------
    //                          FileSerialization
    //------------------------------------------------------------------------------
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectDataInternal(info, context);

        info.AddValue("itsFileID", itsFileID, typeof(string));
        info.AddValue("itsFileContent", itsFileContent, typeof(byte[]));
    }

    public TTDrawCommandIncludeFile(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);

        // SerializationConstructor has filled itsNodeID; it is parsed back to a Guid so that Init
        // can take it, and Init also sets itsType again.
        Guid aNodeID = new Guid(itsNodeID);
        string aFileID = (string)info.GetValue("itsFileID", typeof(string));
        byte[] aFileContent = (byte[])info.GetValue("itsFileContent", typeof(byte[]));
        Init(aNodeID, aFileID, aFileContent);
    }
    //------------------------------------------------------------------------------
}
