/*
 * Carries a list of node Guids, a network ID string and a freeze flag. Both encodings write the
 * list as a count followed by one ShortGuid string per entry, then the network ID and the flag;
 * readers use the count to know how many ID strings follow. An empty list writes a count of 0 and
 * decodes to an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageNodeFreeze: ISerializable
{
	#region Variables

	/// <summary>
	/// Must be non-null before GetObjectData or GetBytes, since both read its Count. Init stores
	/// the caller's list itself, not a copy.
	/// </summary>
	public List<Guid> itsNodeIDs;
	public string itsNetworkID;
	public bool itsFreeze;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeFreeze()
	{
		// Deliberately left blank
	}

	private void Init(List<Guid> theGuids, string theNetworkID, bool theFreeze)
	{
		itsNodeIDs = theGuids;
		itsNetworkID = theNetworkID;
		itsFreeze = theFreeze;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// With two IDs the named values are "0"=2, "a0", "a1", then "1" and "2". The "a" prefix
		// keeps index keys from colliding with the digit keys "0", "1" and "2".
		info.AddValue("0", itsNodeIDs.Count, typeof(int));
		int i = 0;
		foreach(Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode( lNodeID );
			info.AddValue( "a" + i.ToString(), lNodeIDString, typeof(string)) ;
			++i;
		}
		info.AddValue("1", itsNetworkID, typeof(string));
		info.AddValue("2", itsFreeze, typeof(bool));
	}

	public TTNetworkMessageNodeFreeze(SerializationInfo info, StreamingContext context)
	{
		// The count under "0" drives the loop, so keys "a0" up to "a" plus count minus one must
		// all be present.
		int lCount = (int)info.GetValue("0", typeof(int));
		itsNodeIDs = new List<Guid>();
		for (int i=0; i < lCount; ++i)
		{
			string lNodeIDString = (string) info.GetValue( "a" + i.ToString(), typeof(string));
			itsNodeIDs.Add( ShortGuid.Decode(lNodeIDString) );
		}
		itsNetworkID = (string) info.GetValue("1", typeof(string));
		itsFreeze = (bool)info.GetValue("2", typeof(bool));
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Byte layout is int count, that many ID strings, network ID string, then bool.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		lConverter.Add(itsNodeIDs.Count);
		foreach (Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode(lNodeID);
			lConverter.Add(lNodeIDString);
		}
		lConverter.Add(itsNetworkID);
		lConverter.Add(itsFreeze);
		return lConverter.GetBytes();
	}

	public static TTNetworkMessageNodeFreeze Decode(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		// The count read first fixes how many strings are consumed as IDs before the network ID is
		// read.
		int lCount = lConverter.ReadInt();
		List<Guid> lNodeIDs = new List<Guid>();
		for (int i = 0; i < lCount; ++i)
		{
			Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
			lNodeIDs.Add(lNodeID);
		}
		string lNetworkID = lConverter.ReadString();
		bool lFreeze = lConverter.ReadBool();
		TTNetworkMessageNodeFreeze lMessage = new TTNetworkMessageNodeFreeze();
		lMessage.Init(lNodeIDs, lNetworkID, lFreeze);
		return lMessage;
	}

	#endregion ByteConversion
}
