/*
 * Packs a node ID string and a point count into two encodings: named values for .NET ISerializable
 * formatting, and an ordered sequence on a DataConverter. GetBytes adds the fields and Decode
 * reads them back in the same order, so the two must change together.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageLayerSetPointCount : ISerializable
{
	#region Variables

	public string itsNodeID;
	public int itsPointCount;

	#endregion Variables
	#region Methods

	public TTNetworkMessageLayerSetPointCount()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Private, so a filled message comes only from Decode or the serialization constructor; the
	/// parameterless constructor leaves the ID null and the count 0.
	/// </summary>
	private void Init(string theGuid, int theAlpha)
	{
		itsNodeID = theGuid;
		itsPointCount = theAlpha;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Keys "1" and "2" must match what the serialization constructor reads. The ID is stored
		// as the raw string, with no ShortGuid step.
		info.AddValue("1", itsNodeID, typeof(string));
		info.AddValue("2", itsPointCount, typeof(int));
	}

	public TTNetworkMessageLayerSetPointCount(SerializationInfo info, StreamingContext context)
	{
		itsNodeID = (string)info.GetValue("1", typeof(string));
		itsPointCount = (int)info.GetValue("2", typeof(int));
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Adds the ID and then the count to the caller's converter and returns that converter's
	/// GetBytes result.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		theConverter.Add(itsNodeID);
		theConverter.Add(itsPointCount);
		return theConverter.GetBytes();
	}

	/// <summary>
	/// Reads a string and then an int from the converter's current position, matching the order
	/// GetBytes wrote them.
	/// </summary>
	public static TTNetworkMessageLayerSetPointCount Decode(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		string lNodeID = lConverter.ReadString();
		int lPointCount = lConverter.ReadInt();
		TTNetworkMessageLayerSetPointCount lMessage = new TTNetworkMessageLayerSetPointCount();
		lMessage.Init(lNodeID, lPointCount);
		return lMessage;
	}

	#endregion ByteConversion
}
