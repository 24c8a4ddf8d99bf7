/*
 * Wraps a single string in the same two encodings as the other messages: one ISerializable value
 * under key "0", or one string added to or read from a DataConverter.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
internal class TTNetworkMessageString : ISerializable
{
	#region Variables

	public string itsString;

	#endregion Variables
	#region Methods

	public TTNetworkMessageString()
	{
		// Deliberately left blank.
	}

	private void Init( string theString )
	{
		itsString = theString;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("0", itsString, typeof(string));
	}

	/// <summary>
	/// Protected, so outside code builds filled instances through Decode, while the formatter still
	/// reaches this constructor when deserializing.
	/// </summary>
	protected TTNetworkMessageString(SerializationInfo info, StreamingContext context)
	{
		itsString = (string)info.GetValue("0", typeof(string));
	}

	#endregion Serialization
	#region ByteConversion
	public byte[] GetBytes( DataConverter theConverter )
	{
		theConverter.Add( itsString );
		return theConverter.GetBytes();
	}

	/// <summary>
	/// Reads one string from the converter's current position and wraps it in a new message via
	/// Init.
	/// </summary>
	public static TTNetworkMessageString Decode( DataConverter theConverter )
	{
		string lString = theConverter.ReadString();
		TTNetworkMessageString lMessage = new TTNetworkMessageString();
		lMessage.Init( lString );
		return lMessage;
	}

	#endregion ByteConversion
}
