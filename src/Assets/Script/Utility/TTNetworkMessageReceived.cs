/*
 * Carries a receiver IP string and a float send time, encoded as ISerializable named values or as
 * an ordered DataConverter sequence. Decode reads the IP before the time, matching GetBytes.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class TTNetworkMessageReceived : ISerializable
{
	#region Variables

	public string itsReceiverIP;	// This is the IP of the device that received/ responded to the message
	/// <summary>
	/// Copied straight through both encodings as a float; neither method changes it.
	/// </summary>
	public float itsSendTime;

	#endregion Variables
	#region Methods

	public TTNetworkMessageReceived()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Public, unlike most of the other messages' Init, so callers can fill a message directly
	/// before encoding it.
	/// </summary>
	public void Init( string theReceiverIP, float theSendTime )
	{
		itsReceiverIP = theReceiverIP;
		itsSendTime = theSendTime;
	}

	#endregion Methods
	#region Serialization

	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		info.AddValue("1", itsReceiverIP, typeof(string));
		info.AddValue("2", itsSendTime, typeof(float));
	}

	public TTNetworkMessageReceived( SerializationInfo info, StreamingContext context )
	{
		itsReceiverIP = (string) info.GetValue("1", typeof(string));
		itsSendTime = (float) info.GetValue("2", typeof(float) );
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Adds the IP string and then the time to the caller's converter and returns its GetBytes
	/// result.
	/// </summary>
	public byte[] GetBytes( DataConverter theConverter )
	{
		theConverter.Add( itsReceiverIP );
		theConverter.Add( itsSendTime );
		return theConverter.GetBytes();
	}

	/// <summary>
	/// Reads string then float in GetBytes' order and fills a new message through Init.
	/// </summary>
	public static TTNetworkMessageReceived Decode( DataConverter theConverter )
	{
		DataConverter lConverter = theConverter;
		string lReceiverIP = lConverter.ReadString();
		float lSendTime = lConverter.ReadFloat();
		TTNetworkMessageReceived lMessage = new TTNetworkMessageReceived();
		lMessage.Init( lReceiverIP, lSendTime );
		return lMessage;
	}

	#endregion ByteConversion
}
