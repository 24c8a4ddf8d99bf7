/*
 * Defines the message payloads exchanged between server and clients: an empty base type, a
 * large-data container, a batch of draw commands, and small messages for canvas size, colors,
 * floats and aim-trail creation, removal and movement. Each payload class pairs GetBytes, which
 * writes its fields into a caller-supplied DataConverter, with a static Decode that reads them
 * back in the same order and builds a new instance; most also implement ISerializable with named
 * keys. The reader must already know which class to decode, because the field sequences carry no
 * type marker apart from the format byte the draw-command message skips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;

#pragma warning disable 0618

/*
 * Base class for a network message.
 * Message concept is used for communication between server and clients.
 */

public class TTNetworkMessageBase {
	
	public TTNetworkMessageBase() {}

}


/*
 * Network message for sending big data.
 * It is cut into multiple packets and then joined again.
 */

[Serializable]
public class TTNetworkMessageBigData : ISerializable {

    /// <summary>
    /// Static, so one value is shared by every instance and writing it affects all of them.
    /// </summary>
    public static int itsChunkSize = 5000;

	/// <summary>
	/// Members are sent as their int values in declaration order (eDeckItem 0, eAllSceneData 1,
	/// eDuplicate 2, eFile 3), so inserting or reordering members changes what existing receivers
	/// decode.
	/// </summary>
	public enum eBigDataType {
		eDeckItem,
		eAllSceneData,
		eDuplicate,
        eFile
	}

	public eBigDataType itsBigDataType;
	public String itsAdditionalData;
	/// <summary>
	/// Receiver and sender are held as IP text; GetIPReveiver and GetIPSender return them
	/// unchanged.
	/// </summary>
	public String itsIPReceiver;
	public string itsIPSender;
	/// <summary>
	/// Filled only by the deserializing constructor; Init and Decode leave it at its default of 0.
	/// </summary>
	public int itsPayloadSize;
	public byte[] itsPayload;

	public bool itsSendToAllTargets;
	
	public TTNetworkMessageBigData() {}

	/// <summary>
	/// Keeps the payload array reference as passed, so later changes to the caller's array show up
	/// in the message.
	/// </summary>
	public void Init(eBigDataType theType, String theAdditionalData, String theIPReceiver, String theIPSender, byte[] thePayload) {
		itsBigDataType = theType;
		itsAdditionalData = theAdditionalData;
		itsIPReceiver = theIPReceiver;
		itsIPSender = theIPSender;
		itsPayload = thePayload;
	}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		// Keys are the field names; the enum is stored as an int and the payload length separately
		// under itsPayloadSize.
		info.AddValue("itsBigDataType", (int)itsBigDataType, typeof(int));
		info.AddValue("itsAdditionalData", itsAdditionalData, typeof(String));
		info.AddValue("itsIPReceiver", itsIPReceiver, typeof(String));
		info.AddValue("itsIPSender", itsIPSender, typeof(String));
		// The size is taken from itsPayload.Length, so the payload must not be null when
		// serializing.
		info.AddValue("itsPayloadSize", itsPayload.Length, typeof(int));
		info.AddValue("itsPayload", itsPayload, typeof(byte[]));
	}
	
	public TTNetworkMessageBigData(SerializationInfo info, StreamingContext context) {
		// Any stored int is cast to eBigDataType without a range check, so an unknown number
		// yields an enum value with no named member.
		itsBigDataType = (eBigDataType)info.GetValue("itsBigDataType", typeof(int));
		itsAdditionalData = (String)info.GetValue("itsAdditionalData", typeof(String));
		itsIPReceiver = (String)info.GetValue("itsIPReceiver", typeof(String));
		itsIPSender = (String)info.GetValue("itsIPSender", typeof(String));
		itsPayloadSize = (int)info.GetValue("itsPayloadSize", typeof(int));
		itsPayload = (byte[])info.GetValue("itsPayload", typeof(byte[]));
	}

	public String GetIPReveiver() {
		return itsIPReceiver;
	}

	public String GetIPSender() {
		return itsIPSender;
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        // Order on the wire is the type as an int, additional data, receiver IP, sender IP and
        // payload; Decode consumes exactly this sequence.
        aConverter.Add((int)itsBigDataType);
        aConverter.Add(itsAdditionalData);
        aConverter.Add(itsIPReceiver);
        aConverter.Add(itsIPSender);
        aConverter.Add(itsPayload);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageBigData Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;

        var aType = aConverter.ReadInt();
        var aAdditionalData = aConverter.ReadString();
        var aReceiverIP = aConverter.ReadString();
        var aSenderIP = aConverter.ReadString();
        var aPayload = aConverter.ReadData();
        // Built through Init, so itsSendToAllTargets stays false and itsPayloadSize stays 0 on a
        // decoded message.
        TTNetworkMessageBigData aResult = new TTNetworkMessageBigData();
        aResult.Init((eBigDataType)aType, aAdditionalData, aReceiverIP, aSenderIP, aPayload);
        return aResult;
    }
}

/*
 * Network message for sending draw commands to the network.
 */

[Serializable]
public class TTNetworkMessageByteArrays : TTDrawCommandBase {
	/// <summary>
	/// Parallel lists: itsTypes[i] labels itsCommands[i], and AddCommand and Clear keep their
	/// lengths equal.
	/// </summary>
	public List<int> itsTypes = new List<int>();
	public List<byte[]> itsCommands = new List<byte[]>();


    public TTNetworkMessageByteArrays()
    {
        // Every construction, Decode's included, draws a fresh random id for the inherited
        // itsNodeID.
        itsNodeID = Guid.NewGuid().ToString();
    }
    

    public void AddCommand(int theType, byte[] theCommand) {
		itsTypes.Add(theType);
		itsCommands.Add(theCommand);
	}

	void Init(List<int> theTypes, List<byte[]> theCommands) {
		itsTypes = theTypes;
		itsCommands = theCommands;
	}

	//Serialization methods

    public override byte[] GetBytes(DataConverter theConverter,bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
        // The base class writes its own fields first; Decode expects them as a format byte, in
        // network form only, followed by the id string.
        base.GetBytes(theConverter, theConvertForNetwork);
        // The count comes from itsCommands while the loop runs over itsTypes, so the two lists
        // must have equal length for the count to describe the entries that follow.
        aConverter.Add(itsCommands.Count);
        for (int i = 0; i < itsTypes.Count; i++) {
            aConverter.Add(itsTypes[i]);
            aConverter.Add(itsCommands[i]);
        }
        return aConverter.GetBytes();
    }

    /// <summary>
    /// theConvertForNetwork must match the flag used when writing, since it decides whether a
    /// format byte is skipped and how the id text is read.
    /// </summary>
    public static TTNetworkMessageByteArrays Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
        if (theConvertForNetwork) {
            //first byte indates format - should be ignored here because this format is already checked.
            aConverter.ReadByte();
        }
        var aIDString = aConverter.ReadString();
        // The id is checked as ShortGuid text for network data and as standard Guid text
        // otherwise; Guid.Parse throws FormatException on text that is not a Guid.
        if (theConvertForNetwork) {
            ShortGuid.Decode(aIDString);
        } else {

            Guid.Parse(aIDString);
        }
        
        List<int> aTypes = new List<int>();
        List<byte[]> aCommands = new List<byte[]>();
        // Each command is a type int followed by a byte block read with ReadData, repeated as many
        // times as the count read here.
        int aCommandCount = aConverter.ReadInt();
        for (int i = 0; i < aCommandCount; i++) {
            int aType = aConverter.ReadInt();
            byte[] aCommand = aConverter.ReadData();
            aTypes.Add(aType);
            aCommands.Add(aCommand);
        }
        // The decoded lists replace the empty ones created by the constructor.
        TTNetworkMessageByteArrays aMessage = new TTNetworkMessageByteArrays();
        aMessage.Init(aTypes, aCommands);
        return aMessage;
    }

	/// <summary>
	/// Empties both lists together so they stay aligned; the node id is kept.
	/// </summary>
	public void Clear() {
		itsTypes.Clear();
		itsCommands.Clear();
	}

}

/*
 * Network message for telling all clients that the resolution has changed.
 */

[Serializable]
public class TTNetworkMessageCanvasChanged : ISerializable {

	/// <summary>
	/// Width as an int and aspect as a float; GetBytes writes them in this order and Decode reads
	/// the int first, then the float.
	/// </summary>
	public int itsCanvasWidth;
	public float itsCanvasAspect;

	public TTNetworkMessageCanvasChanged() {}


	/// <summary>
	/// Private, so instances are filled by Decode, the serialization constructor or the public
	/// fields.
	/// </summary>
	void Init(int theCanvasWidth, float theCanvasAspect) {
		itsCanvasWidth = theCanvasWidth;
		itsCanvasAspect = theCanvasAspect;
	}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		// The numeric key names must match those read in the deserializing constructor.
		info.AddValue("1", itsCanvasWidth, typeof(int));
		info.AddValue("2", itsCanvasAspect, typeof(float));
	}
	
	public TTNetworkMessageCanvasChanged(SerializationInfo info, StreamingContext context) {
		itsCanvasWidth = (int)info.GetValue("1", typeof(int));
		itsCanvasAspect = (float)info.GetValue("2", typeof(float));
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsCanvasWidth);
        aConverter.Add(itsCanvasAspect);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageCanvasChanged Decode(DataConverter theConverter)
    {
        var aConverter = theConverter;

        var aWidth = aConverter.ReadInt();
        // The float read here is handed to Init as the aspect.
        var aHeight = aConverter.ReadFloat();
        var aResult = new TTNetworkMessageCanvasChanged();
        aResult.Init(aWidth, aHeight);
        return aResult;
    }
}

/*
 * Network message for synchronizing colors on clients.
 */

[Serializable]
public class TTNetworkMessageColor : ISerializable {
	/// <summary>
	/// Color components are held as plain floats so the message can be serialized; SetColor and
	/// GetColor convert from and to a Unity Color.
	/// </summary>
	public float itsR;
	public float itsG;
	public float itsB;
	public float itsA;

	public TTNetworkMessageColor() {}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
		info.AddValue("r", itsR, typeof(float));
		info.AddValue("g", itsG, typeof(float));
		info.AddValue("b", itsB, typeof(float));
		info.AddValue("a", itsA, typeof(float));
	}
	
	public TTNetworkMessageColor(SerializationInfo info, StreamingContext context) {
		itsR = (float)info.GetValue("r", typeof(float));
		itsG = (float)info.GetValue("g", typeof(float));
		itsB = (float)info.GetValue("b", typeof(float));
		itsA = (float)info.GetValue("a", typeof(float));
	}

	public void SetColor(Color theColor) {
		itsR = theColor.r;
		itsG = theColor.g;
		itsB = theColor.b;
		itsA = theColor.a;
	}

	public Color GetColor() {
		return new Color(itsR, itsG, itsB, itsA);
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        // Written as R, G, B, A; Decode reads them in the same order.
        aConverter.Add(itsR);
		aConverter.Add(itsG);
		aConverter.Add(itsB);
		aConverter.Add(itsA);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageColor Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        float aR = aConverter.ReadFloat();
        float aG = aConverter.ReadFloat();
        float aB = aConverter.ReadFloat();
        float aA = aConverter.ReadFloat();
        TTNetworkMessageColor aResult = new TTNetworkMessageColor();
        // Goes through SetColor, leaving the same four fields set as direct assignment would.
        aResult.SetColor(new Color(aR, aG, aB, aA));
        return aResult;
    }
}

/*
 * Network message for synchronizing a float on clients.
 */

[Serializable]
public class TTNetworkMessageFloat : ISerializable {
	public float itsFloat;

	public TTNetworkMessageFloat() { }

	void Init(float theFloat) {
		itsFloat = theFloat;
	}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("f", itsFloat, typeof(float));
	}
	
	public TTNetworkMessageFloat(SerializationInfo info, StreamingContext context) {
		itsFloat = (float)info.GetValue("f", typeof(float));
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        {
            // The inner braces only form a scope; the output is a single float.
            aConverter.Add(itsFloat);
        }
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageFloat Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        {
            float aFloat = aConverter.ReadFloat();
            TTNetworkMessageFloat aResult = new TTNetworkMessageFloat();
            aResult.Init(aFloat);
            return aResult;
        }
    }
}


/*
 * Network message for creating an aim trail.
 * This is used for synchronizing positions in aim mode.
 */

[Serializable]
public class TTNetworkMessageAimTrailCreate : ISerializable {

	/// <summary>
	/// Written as a string then an int; the destroy message uses the same layout.
	/// </summary>
	public string itsNetworkID;
	public int itsFingerID;

	public TTNetworkMessageAimTrailCreate() {}

	void Init(string theNetworkID, int theFingerID) {
		itsNetworkID = theNetworkID;
		itsFingerID = theFingerID;
	}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("1", itsNetworkID, typeof(string));
		info.AddValue("2", itsFingerID, typeof(int));
	}
	
	public TTNetworkMessageAimTrailCreate(SerializationInfo info, StreamingContext context) {
		itsNetworkID = (string)info.GetValue("1", typeof(string));
		itsFingerID = (int)info.GetValue("2", typeof(int));
	}

    /// <summary>
    /// Writes the network id, then the finger id; Decode reads them back in that order.
    /// </summary>
    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsNetworkID);
        aConverter.Add(itsFingerID);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAimTrailCreate Decode(DataConverter theConverter)
    {
        var aConverter = theConverter;
        var aNetworkID = aConverter.ReadString();
        var aFingerID = aConverter.ReadInt();
        var aMessage = new TTNetworkMessageAimTrailCreate();
        aMessage.Init(aNetworkID, aFingerID);
        return aMessage;
    }
}

/*
 * Network message for destroying an aim trail.
 * This is used for synchronizing positions in aim mode.
 */

[Serializable]
public class TTNetworkMessageAimTrailDestroy : ISerializable {

	/// <summary>
	/// Same field layout as the create message, so bytes from one decode as the other, and the
	/// right class must be known before decoding.
	/// </summary>
	public string itsNetworkID;
	public int itsFingerID;

	public TTNetworkMessageAimTrailDestroy() {}

	void Init(string theNetworkID, int theFingerID) {
		itsNetworkID = theNetworkID;
		itsFingerID = theFingerID;
	}

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("1", itsNetworkID, typeof(string));
		info.AddValue("2", itsFingerID, typeof(int));
	}
	
	public TTNetworkMessageAimTrailDestroy(SerializationInfo info, StreamingContext context) {
		itsNetworkID = (string)info.GetValue("1", typeof(string));
		itsFingerID = (int)info.GetValue("2", typeof(int));
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsNetworkID);
        aConverter.Add(itsFingerID);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAimTrailDestroy Decode(DataConverter theConverter)
    {
        var aConverter = theConverter;

        var aNetworkID = aConverter.ReadString();
        int aFingerID = aConverter.ReadInt();
        var aMessage = new TTNetworkMessageAimTrailDestroy();
        aMessage.Init(aNetworkID, aFingerID);
        return aMessage;
    }
}

/*
 * Network message for setting the position of an aim trail.
 */

[Serializable]
public class TTNetworkMessageAimTrailSetPosition : ISerializable {

	/// <summary>
	/// Network id and finger id come first, then color RGBA, position XYZ and the brush value;
	/// GetBytes, Decode and the ISerializable members all keep this order.
	/// </summary>
	public string itsNetworkID;
	public int itsFingerID;
	public float itsR;
	public float itsG;
	public float itsB;
	public float itsA;
	public float itsX;
	public float itsY;
	public float itsZ;
	public float itsBrushSizeTimesPressure;

	public TTNetworkMessageAimTrailSetPosition() { }

	//Serializable interface implementation

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("1", itsNetworkID, typeof(string));
		info.AddValue("2", itsFingerID, typeof(int));
		info.AddValue("3", itsR, typeof(float));
		info.AddValue("4", itsG, typeof(float));
		info.AddValue("5", itsB, typeof(float));
		info.AddValue("6", itsA, typeof(float));
		info.AddValue("7", itsX, typeof(float));
		info.AddValue("8", itsY, typeof(float));
		info.AddValue("9", itsZ, typeof(float));
        // The brush value uses key "0", after "1" to "9"; the deserializing constructor reads the
        // same keys.
        info.AddValue("0", itsBrushSizeTimesPressure, typeof(float));
    }
	
	public TTNetworkMessageAimTrailSetPosition(SerializationInfo info, StreamingContext context) {
		itsNetworkID = (string)info.GetValue("1", typeof(string));
		itsFingerID = (int)info.GetValue("2", typeof(int));
		itsR = (float)info.GetValue("3", typeof(float));
		itsG = (float)info.GetValue("4", typeof(float));
		itsB = (float)info.GetValue("5", typeof(float));
		itsA = (float)info.GetValue("6", typeof(float));
		itsX = (float)info.GetValue("7", typeof(float));
		itsY = (float)info.GetValue("8", typeof(float));
		itsZ = (float)info.GetValue("9", typeof(float));
        itsBrushSizeTimesPressure = (float)info.GetValue("0", typeof(float));
    }

	public void SetColor(Color theColor) {
		itsR = theColor.r;
		itsG = theColor.g;
		itsB = theColor.b;
		itsA = theColor.a;
	}

	public Color GetColor() {
		return new Color(itsR, itsG, itsB, itsA);
	}

	/// <summary>
	/// SetPosition and GetPosition convert between the three floats and a Vector3.
	/// </summary>
	public void SetPosition(Vector3 thePosition) {
		itsX = thePosition.x;
		itsY = thePosition.y;
		itsZ = thePosition.z;
	}

	public Vector3 GetPosition() {
		return new Vector3(itsX, itsY, itsZ);
	}

    public byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        aConverter.Add(itsNetworkID);
        aConverter.Add(itsFingerID);
        aConverter.Add(itsR);
        aConverter.Add(itsG);
        aConverter.Add(itsB);
        aConverter.Add(itsA);
        aConverter.Add(itsX);
        aConverter.Add(itsY);
        aConverter.Add(itsZ);
        aConverter.Add(itsBrushSizeTimesPressure);
        return aConverter.GetBytes();
    }

    public static TTNetworkMessageAimTrailSetPosition Decode(DataConverter theConverter)
    {
        DataConverter aConverter = theConverter;
        var aNetworkID = aConverter.ReadString();
        var aFingerID = aConverter.ReadInt();
        float aR = aConverter.ReadFloat();
        float aG = aConverter.ReadFloat();
        float aB = aConverter.ReadFloat();
        float aA = aConverter.ReadFloat();
        float aX = aConverter.ReadFloat();
        float aY = aConverter.ReadFloat();
        float aZ = aConverter.ReadFloat();
        // Read last, matching its place at the end of GetBytes.
        float aBrushSizeTimesPressure = aConverter.ReadFloat();
        var aResult = new TTNetworkMessageAimTrailSetPosition();
        // The ids are assigned directly while position and color go through their setters, which
        // set the same fields direct assignment would.
        aResult.itsNetworkID = aNetworkID;
        aResult.itsFingerID = aFingerID;
        aResult.SetPosition(new Vector3(aX, aY, aZ));
        aResult.SetColor(new Color(aR, aG, aB, aA));
        aResult.itsBrushSizeTimesPressure = aBrushSizeTimesPressure;
        return aResult;
    }
}
