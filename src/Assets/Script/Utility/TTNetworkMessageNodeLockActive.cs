/*
 * Carries a network ID string and a list of node Guids. Unlike NodeLock, which holds the same
 * fields, both encodings write the network ID first, then the count, then one ShortGuid string per
 * ID, so the two byte layouts are not interchangeable. Decode and the serialization constructor
 * read in that same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageNodeLockActive: ISerializable
{
	#region Variables

	public List<Guid> itsNodeIDs;
	public string itsNetworkID;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeLockActive()
	{
		// Deliberately left blank
	}

	private void Init(List<Guid> theGuids, string theNetworkID)
	{
		itsNodeIDs = theGuids;
		itsNetworkID = theNetworkID;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Keys "1" for the network ID and "2" for the count; IDs use "a0", "a1" and so on, so with
		// two IDs the keys are "1", "2", "a0", "a1".
		info.AddValue("1", itsNetworkID, typeof(string));
		info.AddValue("2", itsNodeIDs.Count, typeof(int));
		int i = 0;
		foreach(Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode( lNodeID );
			info.AddValue( "a" + i.ToString(), lNodeIDString, typeof(string)) ;
			++i;
		}
	}

	public TTNetworkMessageNodeLockActive(SerializationInfo info, StreamingContext context)
	{
		itsNetworkID = (string)info.GetValue("1", typeof(string));
		int lCount = (int)info.GetValue("2", typeof(int));
		itsNodeIDs = new List<Guid>();
		for (int i=0; i < lCount; ++i)
		{
			string lNodeIDString = (string) info.GetValue( "a" + i.ToString(), typeof(string));
			itsNodeIDs.Add( ShortGuid.Decode(lNodeIDString) );
		}
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Byte layout is network ID string, int count, then that many ID strings; itsNodeIDs must be
	/// non-null because its Count is read.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		lConverter.Add(itsNetworkID);
		lConverter.Add(itsNodeIDs.Count);
		foreach (Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode(lNodeID);
			lConverter.Add(lNodeIDString);
		}
		return lConverter.GetBytes();
	}

	public static TTNetworkMessageNodeLockActive Decode(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		// The network ID is read before the count, mirroring GetBytes; a count of 0 yields an
		// empty list.
		string lNetworkID = lConverter.ReadString();
		int lCount = lConverter.ReadInt();
		List<Guid> lNodeIDs = new List<Guid>();
		for (int i = 0; i < lCount; ++i)
		{
			Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
			lNodeIDs.Add(lNodeID);
		}
		TTNetworkMessageNodeLockActive lMessage = new TTNetworkMessageNodeLockActive();
		lMessage.Init(lNodeIDs, lNetworkID);
		return lMessage;
	}

	#endregion ByteConversion
}
