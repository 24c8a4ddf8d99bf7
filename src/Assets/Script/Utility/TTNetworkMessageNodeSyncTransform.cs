/*
 * Carries one node's position, rotation, a single uniform scale value and a smoothing flag, along
 * with the node's Guid. Both encodings hold eleven values in a fixed order: the ShortGuid string
 * of the ID, three position floats, four rotation floats, the scale float, then the bool. Decode
 * and the serialization constructor read them back in exactly that order, so adding or moving a
 * field means changing all four methods.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class TTNetworkMessageNodeSyncTransform : ISerializable
{
	#region Variables

	/// <summary>
	/// Sent as its ShortGuid string, not as the raw Guid.
	/// </summary>
	public Guid itsNodeID;
	public float itsPositionX;
	public float itsPositionY;
	public float itsPositionZ;
	public float itsRotationX;
	public float itsRotationY;
	public float itsRotationZ;
	public float itsRotationW;
	/// <summary>
	/// A single float, so only uniform scale is carried.
	/// </summary>
	public float itsScale;
	public bool itsAllowSmoothing;

	#endregion Variables
	#region Methods

	public TTNetworkMessageNodeSyncTransform()
	{
		// Deliberately left blank
	}

	/// <summary>
	/// Private; called only by Decode with values in field order. The last parameter is stored in
	/// itsAllowSmoothing.
	/// </summary>
	private void Init( Guid theNodeID, float thePositionX, float thePositionY, float thePositionZ, float theRotationX,
	                   float theRotationY, float theRotationZ, float theRotationW, float theScale, bool theAllowRotationSmoothing )
	{
		itsNodeID = theNodeID;
		itsPositionX = thePositionX;
		itsPositionY = thePositionY;
		itsPositionZ = thePositionZ;
		itsRotationX = theRotationX;
		itsRotationY = theRotationY;
		itsRotationZ = theRotationZ;
		itsRotationW = theRotationW;
		itsScale = theScale;
		itsAllowSmoothing = theAllowRotationSmoothing;
	}

	#endregion Methods
	#region Serialization

	/// <summary>
	/// Keys run "0" for the ID through "9" for the flag, each float under its own digit; the
	/// serialization constructor reads the same ten keys.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		string lNodeID = ShortGuid.Encode(itsNodeID);
		info.AddValue("0", lNodeID, typeof(string));
		info.AddValue("1", itsPositionX, typeof(float));
		info.AddValue("2", itsPositionY, typeof(float));
		info.AddValue("3", itsPositionZ, typeof(float));
		info.AddValue("4", itsRotationX, typeof(float));
		info.AddValue("5", itsRotationY, typeof(float));
		info.AddValue("6", itsRotationZ, typeof(float));
		info.AddValue("7", itsRotationW, typeof(float));
		info.AddValue("8", itsScale, typeof(float));
		info.AddValue("9", itsAllowSmoothing, typeof(bool));
	}

	public TTNetworkMessageNodeSyncTransform(SerializationInfo info, StreamingContext context)
	{
		string lNodeID = (string)info.GetValue("0", typeof(string));
		itsNodeID = ShortGuid.Decode(lNodeID);
		itsPositionX = (float)info.GetValue("1", typeof(float));
		itsPositionY = (float)info.GetValue("2", typeof(float));
		itsPositionZ = (float)info.GetValue("3", typeof(float));
		itsRotationX = (float)info.GetValue("4", typeof(float));
		itsRotationY = (float)info.GetValue("5", typeof(float));
		itsRotationZ = (float)info.GetValue("6", typeof(float));
		itsRotationW = (float)info.GetValue("7", typeof(float));
		itsScale = (float)info.GetValue("8", typeof(float));
		itsAllowSmoothing = (bool)info.GetValue("9", typeof(bool));
	}

	#endregion Serialization
	#region ByteConversion

	/// <summary>
	/// Byte layout is ID string, position X, Y, Z, rotation X, Y, Z, W, scale, then the bool, each
	/// added in turn to the caller's converter.
	/// </summary>
	public byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;

		string lNodeID = ShortGuid.Encode(itsNodeID);
		lConverter.Add(lNodeID);
		lConverter.Add(itsPositionX);
		lConverter.Add(itsPositionY);
		lConverter.Add(itsPositionZ);
		lConverter.Add(itsRotationX);
		lConverter.Add(itsRotationY);
		lConverter.Add(itsRotationZ);
		lConverter.Add(itsRotationW);
		lConverter.Add(itsScale);
		lConverter.Add(itsAllowSmoothing);
		return lConverter.GetBytes();
	}

	/// <summary>
	/// Nine ReadFloat calls in a row; since nothing marks which float is which, reading one too few
	/// or too many would shift every later value, including the final bool.
	/// </summary>
	public static TTNetworkMessageNodeSyncTransform Decode(DataConverter theConverter)
	{
		DataConverter lConverter = theConverter;
		Guid lNodeID = ShortGuid.Decode(lConverter.ReadString());
		float lPositionX = lConverter.ReadFloat();
		float lPositionY = lConverter.ReadFloat();
		float lPositionZ = lConverter.ReadFloat();
		float lRotationX = lConverter.ReadFloat();
		float lRotationY = lConverter.ReadFloat();
		float lRotationZ = lConverter.ReadFloat();
		float lRotationW = lConverter.ReadFloat();
		float lScale = lConverter.ReadFloat();
		bool lAllowSmoothing = lConverter.ReadBool();
		TTNetworkMessageNodeSyncTransform lMessage = new TTNetworkMessageNodeSyncTransform();
		// Arguments must follow Init's parameter order, which matches the field order read above.
		lMessage.Init(lNodeID, lPositionX, lPositionY, lPositionZ, lRotationX, lRotationY, lRotationZ, lRotationW, lScale, lAllowSmoothing );
		return lMessage;
	}

	#endregion ByteConversion
}
