/*
 * Carries a node Guid and a float alpha, encoded as ISerializable named values or as an ordered
 * DataConverter sequence. The Guid is sent as its ShortGuid string and rebuilt with
 * ShortGuid.Decode on read.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TTNetworkMessageNodeSyncAlpha : ISerializable
{
	#region Variables

	public Guid itsNodeID;
	public float itsAlpha;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeSyncAlpha()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Private, so filled messages come from Decode or the serialization constructor; the
	/// parameterless constructor leaves the Guid empty and alpha 0.
	/// </summary>
	private void Init( Guid theGuid, float anAlplha)
	{
		itsNodeID = theGuid;
		itsAlpha = anAlplha;
	}

	#endregion Methods
	#region Serialization

	/// <summary>
	/// Key "1" holds the encoded ID and "2" the alpha; the serialization constructor reads the same
	/// keys.
	/// </summary>
	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = ShortGuid.Encode( itsNodeID );
		info.AddValue("1", lNodeID, typeof(string));
		info.AddValue("2", itsAlpha, typeof(float));
	}

	public TTNetworkMessageNodeSyncAlpha( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = (string) info.GetValue("1", typeof(string));
		itsNodeID = ShortGuid.Decode(lNodeID);
		itsAlpha = (float)info.GetValue( "2", typeof(float) );
	}

	#endregion Serialization
	#region ByteConversion

	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsAlpha);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Reads string then float, the order GetBytes wrote them, and fills a new message through
	/// Init.
	/// </summary>
	public static TTNetworkMessageNodeSyncAlpha Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		float lAlpha = lConverter.ReadFloat();
		TTNetworkMessageNodeSyncAlpha lMessage = new TTNetworkMessageNodeSyncAlpha();
		lMessage.Init( lNodeID, lAlpha );
		return lMessage;
	}

	#endregion ByteConversion
}
