/*
 * Carries a node Guid and a float animation speed, encoded as ISerializable named values or as an
 * ordered DataConverter sequence. The Guid travels as its ShortGuid string in both paths and is
 * rebuilt with ShortGuid.Decode. Decode reads fields in the same order GetBytes writes them.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TTNetworkMessageNodeSyncAnimationSpeed : ISerializable
{
	#region Variables

	public Guid itsNodeID;
	public float itsAnimationSpeed;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeSyncAnimationSpeed()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Private, so filled messages come only from Decode or the serialization constructor; the
	/// parameterless constructor leaves the Guid empty and the speed 0.
	/// </summary>
	private void Init( Guid theGuid, float theAnimationSpeed)
	{
		itsNodeID = theGuid;
		itsAnimationSpeed = theAnimationSpeed;
	}

	#endregion Methods
	#region Serialization

	/// <summary>
	/// Key "1" holds the encoded ID and "2" the speed, the same keys the serialization constructor
	/// reads back.
	/// </summary>
	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = ShortGuid.Encode( itsNodeID );
		info.AddValue("1", lNodeID, typeof(string));
		info.AddValue("2", itsAnimationSpeed, typeof(float));
	}

	public TTNetworkMessageNodeSyncAnimationSpeed( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = (string) info.GetValue("1", typeof(string));
		itsNodeID = ShortGuid.Decode(lNodeID);
		itsAnimationSpeed = (float)info.GetValue( "2", typeof(float) );
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Writes the encoded ID string before the float speed and returns the converter's GetBytes
	/// result.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsAnimationSpeed);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Reads string then float, matching GetBytes; a change of field order on one side must be made
	/// on the other.
	/// </summary>
	public static TTNetworkMessageNodeSyncAnimationSpeed Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		float lAnimationSpeed = lConverter.ReadFloat();
		TTNetworkMessageNodeSyncAnimationSpeed lMessage = new TTNetworkMessageNodeSyncAnimationSpeed();
		lMessage.Init( lNodeID, lAnimationSpeed );
		return lMessage;
	}

	#endregion ByteConversion
}
