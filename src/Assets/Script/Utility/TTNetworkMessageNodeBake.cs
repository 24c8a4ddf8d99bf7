/*
 * Carries a node Guid and a bake flag in two encodings, ISerializable named values and an ordered
 * DataConverter sequence. The Guid is always sent as its ShortGuid string, and Decode reads fields
 * in the order GetBytes wrote them.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TTNetworkMessageNodeBake : ISerializable
{
	#region Variables

	public Guid itsNodeID;
	public bool itsBake;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeBake()
	{
		// Deliberately left blank
	}

	private void Init( Guid theGuid, bool theBake )
	{
		itsNodeID = theGuid;
		itsBake = theBake;
	}

	#endregion Methods
	#region Serialization

	/// <summary>
	/// Keys "1" for the encoded ID and "2" for the flag must match those the serialization
	/// constructor reads back.
	/// </summary>
	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = ShortGuid.Encode( itsNodeID );
		info.AddValue("1", lNodeID, typeof(string));
		info.AddValue("2", itsBake, typeof(bool));
	}

	public TTNetworkMessageNodeBake( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = (string) info.GetValue("1", typeof(string));
		itsNodeID = ShortGuid.Decode(lNodeID);
		itsBake = (bool)info.GetValue( "2", typeof(bool) );
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Writes the encoded ID string before the bool and returns the converter's GetBytes result.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsBake);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Reads string then bool, rebuilding the Guid with ShortGuid.Decode before filling a new
	/// message through Init.
	/// </summary>
	public static TTNetworkMessageNodeBake Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		bool lBake = lConverter.ReadBool();
		TTNetworkMessageNodeBake lMessage = new TTNetworkMessageNodeBake();
		lMessage.Init( lNodeID, lBake );
		return lMessage;
	}

	#endregion ByteConversion
}
