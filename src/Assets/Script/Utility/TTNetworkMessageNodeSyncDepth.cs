/*
 * Carries a node Guid and a float depth, encoded as ISerializable named values or as an ordered
 * DataConverter sequence. The Guid travels as its ShortGuid string in both, and Decode reads
 * fields in the order GetBytes wrote them.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TTNetworkMessageNodeSyncDepth : ISerializable
{
	#region Variables

	public Guid itsNodeID;
	public float itsDepth;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeSyncDepth()
	{
		// Deliberately left blank
	}

	private void Init( Guid theGuid, float theDepth)
	{
		itsNodeID = theGuid;
		itsDepth = theDepth;
	}

	#endregion Methods
	#region Serialization

	/// <summary>
	/// Key "1" holds the encoded ID and "2" the depth, matching the keys the serialization
	/// constructor reads.
	/// </summary>
	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = ShortGuid.Encode( itsNodeID );
		info.AddValue("1", lNodeID, typeof(string));
		info.AddValue("2", itsDepth, typeof(float));
	}

	public TTNetworkMessageNodeSyncDepth( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = (string) info.GetValue("1", typeof(string));
		itsNodeID = ShortGuid.Decode(lNodeID);
		itsDepth = (float)info.GetValue( "2", typeof(float) );
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Writes the encoded ID string and then the float depth, returning the converter's GetBytes
	/// result.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsDepth);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Reads string then float; any change to GetBytes' order must be made here too.
	/// </summary>
	public static TTNetworkMessageNodeSyncDepth Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		float lDepth = lConverter.ReadFloat();
		TTNetworkMessageNodeSyncDepth lMessage = new TTNetworkMessageNodeSyncDepth();
		lMessage.Init( lNodeID, lDepth );
		return lMessage;
	}

	#endregion ByteConversion
}
