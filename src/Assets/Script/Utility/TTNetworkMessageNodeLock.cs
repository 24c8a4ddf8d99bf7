/*
 * Carries a list of node Guids and a network ID string. Both encodings write the count, then one
 * ShortGuid string per ID, then the network ID, and the readers use the count to know how many ID
 * strings to consume. An empty list gives a count of 0 and an empty decoded list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageNodeLock: ISerializable
{
	#region Variables

	public List<Guid> itsNodeIDs;
	public string itsNetworkID;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeLock()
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

	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		// The count key "c" and network ID key "i" are letters, while each ID uses its bare index
		// ("0", "1", ...), so the keys cannot collide; renaming "c" or "i" to a digit would break
		// that.
		info.AddValue("c", itsNodeIDs.Count, typeof(int));
		int i = 0;
		foreach(Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode( lNodeID );
			// For three IDs the keys are "0", "1" and "2", read back by the constructor's loop
			// from 0 to the stored count.
			info.AddValue( i.ToString(), lNodeIDString, typeof(string)) ;
			++i;
		}
		info.AddValue("i", itsNetworkID, typeof(string));
	}

	public TTNetworkMessageNodeLock( SerializationInfo info, StreamingContext context )
	{
		int lCount = (int) info.GetValue("c", typeof(int));
		itsNodeIDs = new List<Guid>();
		for (int i=0; i < lCount; ++i)
		{
			string lNodeIDString = (string) info.GetValue( i.ToString(), typeof(string));
			itsNodeIDs.Add( ShortGuid.Decode(lNodeIDString) );
		}
		itsNetworkID = (string)info.GetValue("i", typeof(string));
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Byte layout is int count, that many ID strings, then the network ID string; itsNodeIDs must
	/// be non-null.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		lConverter.Add( itsNodeIDs.Count );
		foreach( Guid lNodeID in itsNodeIDs)
		{
			string lNodeIDString = ShortGuid.Encode( lNodeID );
			lConverter.Add(lNodeIDString);
		}
		lConverter.Add( itsNetworkID );
		return lConverter.GetBytes();
	}

	public static TTNetworkMessageNodeLock Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		// The leading count decides how many strings are decoded as Guids before the remaining
		// string is taken as the network ID.
		int lCount = lConverter.ReadInt();
		List<Guid> lNodeIDs = new List<Guid>();
		for (int i=0; i < lCount; ++i)
		{
			Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
			lNodeIDs.Add(lNodeID);
		}
		string lNetworkID = lConverter.ReadString();
		TTNetworkMessageNodeLock lMessage = new TTNetworkMessageNodeLock();
		lMessage.Init( lNodeIDs, lNetworkID );
		return lMessage;
	}

	#endregion ByteConversion
}
