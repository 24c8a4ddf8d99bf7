/*
 * Carries an animation node's Guid and a float strength, encoded either as ISerializable named
 * values or as an ordered DataConverter sequence. In both paths the Guid travels as the string
 * from ShortGuid.Encode and is rebuilt by ShortGuid.Decode. The write order in GetBytes must match
 * the read order in Decode.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageLinearAnimationStrength : ISerializable
{
	#region Variables

	public Guid itsAnimationNodeID;
	public float itsStrength;

	#endregion Variables
	#region Methods

	public TTNetworkMessageLinearAnimationStrength()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Private setter used only by Decode; the public parameterless constructor leaves the Guid
	/// empty and the strength 0.
	/// </summary>
	private void Init( Guid theGuid, float theStrength )
	{
		itsAnimationNodeID = theGuid;
		itsStrength = theStrength;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		// The Guid is stored under key "1" in its ShortGuid string form and decoded again by the
		// serialization constructor, so both sides must use the same encoding.
		string lNodeID = ShortGuid.Encode( itsAnimationNodeID );
		info.AddValue("1", lNodeID, typeof(string));
		info.AddValue("2", itsStrength, typeof(float));
	}

	public TTNetworkMessageLinearAnimationStrength( SerializationInfo info, StreamingContext context )
	{
		string lNodeID = (string) info.GetValue("1", typeof(string));
		itsAnimationNodeID = ShortGuid.Decode(lNodeID);
		itsStrength = (float)info.GetValue( "2", typeof(float) );
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Writes the encoded ID string and then the float, and returns the converter's GetBytes
	/// result.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsAnimationNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsStrength);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Reads a string and then a float, the order GetBytes wrote them; any mismatch in field order
	/// would misread every later field.
	/// </summary>
	public static TTNetworkMessageLinearAnimationStrength Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		float lStrength = lConverter.ReadFloat();
		TTNetworkMessageLinearAnimationStrength lMessage = new TTNetworkMessageLinearAnimationStrength();
		lMessage.Init( lNodeID, lStrength );
		return lMessage;
	}

	#endregion ByteConversion
}
