/*
 * Defines the draw command that creates a group node: it carries the shared create fields of the
 * base class plus a favourite flag and an array of sub-object Guids. Init fills the base values
 * first and then the group fields. GetBytes appends the group fields to a shared DataConverter
 * after whatever the base writes, and the static Decode reads a stream field by field into a new
 * instance through Init. GetShallowCopy gives its clone a separate sub-object array.
 * GetObjectDataInternal and the SerializationInfo constructor store and reload the same values
 * under named keys for .NET serialisation.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

// support for cloning overrides

[Serializable]
public class TTDrawCommandNodeCreateGroup : TTDrawCommandNodeCreate
{
    public bool itsIsFavourite;		// flag to denote if object is a hero layer
    /// <summary>
    /// Held as Guids but written out in Guid.ToString form by both GetBytes and
    /// GetObjectDataInternal. GetBytes, GetShallowCopy and GetObjectDataInternal all read its
    /// Length, so it has to be non-null before any of them is called.
    /// </summary>
    public Guid[] itsSubObjects;		// array of subobjects		

    /// <summary>
    /// Leaves every field at its default value; Decode and GetShallowCopy call Init straight after
    /// creating an instance.
    /// </summary>
    public TTDrawCommandNodeCreateGroup ()
    {
       
    }

    /// <summary>
    /// Runs the base Init with the shared values, then sets the group type tag and the group
    /// fields. The array is kept by reference, so a caller that later changes theSubObjects also
    /// changes this command.
    /// </summary>
    public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, bool theIsFavourite, Vector3 thePosition, float theScale, 
        Quaternion theRotation, float theDepth, float theAlpha, 
        float theAnimationSpeed, Guid[] theSubObjects)
    {
        Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);

        // Set after the base Init, so the group tag is what remains in itsType.
        itsType = eDrawCommandType.eTTDrawCommandNodeCreateGroup;
        itsSubObjects = theSubObjects;
        itsIsFavourite = theIsFavourite;
    }
	
    // network serialisation
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // get the base commands data first
        DataConverter aConverter = theConverter;
        // The base part is written into the same converter first and the group fields are appended
        // after it, so a reader has to consume the base part before these values.
        base.GetBytes(theConverter, theConvertForNetwork);

        // The recording ID is held as a string. For network output it is re-encoded through
        // ShortGuid; for local output the stored string is written unchanged. The animations ID
        // below follows the same rule.
        string aRecordingNodeIDString = itsRecordingNodeID;
        if (theConvertForNetwork)
            aRecordingNodeIDString = ShortGuid.Encode(itsRecordingNodeID);

        aConverter.Add(aRecordingNodeIDString);

        // add our params
        string aAnimationsNodeIDString = itsAnimationsNodeID;
        if (theConvertForNetwork)
            aAnimationsNodeIDString = ShortGuid.Encode(itsAnimationsNodeID);

        aConverter.Add(aAnimationsNodeIDString);
        // From here the order is fixed: favourite flag, position X/Y/Z, scale, rotation x/y/z/w,
        // depth, alpha and animation speed. Decode reads the flag and floats in this order, so
        // moving one value on either side shifts every value after it.
        aConverter.Add(itsIsFavourite);
        aConverter.Add(itsPositionX);
        aConverter.Add(itsPositionY);
        aConverter.Add(itsPositionZ);
        aConverter.Add(itsScale);
        aConverter.Add(itsRotation.x);
        aConverter.Add(itsRotation.y);
        aConverter.Add(itsRotation.z);
        aConverter.Add(itsRotation.w);
        aConverter.Add(itsDepth);
        aConverter.Add(itsAlpha);
        aConverter.Add(itsAnimationSpeed);

        // no need to sort out shortguid in this array, as this is a group of TTDrawCommandNodeCreateGroup objects,
        // which handle their own shortguid conversion
        aConverter.Add(itsSubObjects.Length);
        // The count goes before the entries so a reader knows how many strings follow. For
        // example, two sub-objects give the count 2 and then two full Guid strings, with no
        // ShortGuid encoding in either mode.
        for (int i = 0; i < itsSubObjects.Length; ++i)
            aConverter.Add(itsSubObjects[i].ToString());

        // Returns everything accumulated in the shared converter, including the base part written
        // above.
        return aConverter.GetBytes();
    }

    // de-serialising
    public static TTDrawCommandNodeCreateGroup Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // Each Read call consumes the converter in sequence, so the order and type of every read
        // here decide which written value lands in which variable.
        DataConverter aConverter = theConverter;

        // In network mode a leading control byte is skipped before the ID strings; local mode
        // reads no such byte.
        if (theConvertForNetwork)
            aConverter.ReadByte();    // control byte

        // convert the strings back into guids
        string aAnimationString = aConverter.ReadString();

        // The first string is decoded as a ShortGuid in network mode and parsed as a standard Guid
        // string otherwise. It is passed to Init as the first argument, which is the node ID
        // parameter.
        Guid aRecordingNodeID = new Guid();
        if (theConvertForNetwork)
            aRecordingNodeID = ShortGuid.Decode(aAnimationString);
        else
            aRecordingNodeID = new Guid(aAnimationString);

        string aAnimationsString = aConverter.ReadString();

        Guid aAnimationsNodeID = new Guid();
        if (theConvertForNetwork)
            aAnimationsNodeID = ShortGuid.Decode(aAnimationsString);
        else
            aAnimationsNodeID = new Guid(aAnimationsString);

        // get other params
        string aIsFavouriteString = aConverter.ReadString();
        // A third ID string is read and decoded the same way. In the Init call the second string
        // goes to the recording-node slot and this one to the animations-node slot.
        Guid aIsFavouriteGuid = new Guid();
        if (theConvertForNetwork)
            aIsFavouriteGuid = ShortGuid.Decode(aIsFavouriteString);
        else
            aIsFavouriteGuid = new Guid(aIsFavouriteString);

        // The favourite flag follows the three ID strings, then the floats come in position,
        // scale, rotation, depth, alpha and speed order.
        bool isFavourite = aConverter.ReadBool();

        float aPositionX = aConverter.ReadFloat();
        float aPositionY = aConverter.ReadFloat();
        float aPositionZ = aConverter.ReadFloat();
        Vector3 aPos = new Vector3(aPositionX, aPositionY, aPositionZ);

        float aScale = aConverter.ReadFloat();

        float aRotationx = aConverter.ReadFloat();
        float aRotationy = aConverter.ReadFloat();
        float aRotationz = aConverter.ReadFloat();
        float aRotationw = aConverter.ReadFloat();
        // Unity's Quaternion constructor takes the four components as given, so the rotation is
        // restored exactly as stored, without normalising.
        Quaternion aRot = new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw);
        float aDepth = aConverter.ReadFloat();

        float aAlpha = aConverter.ReadFloat();
        float aAnimationSpeed = aConverter.ReadFloat();

        // no need to convert shortguids for this array, as this is a group of TTDrawCommandNodeCreateGroup objects,
        // which handle their own shortguid conversion
        int aSubObjectCount = aConverter.ReadInt();
        // A negative count is rejected with FormatException before any entry is read. A count of
        // zero gives an empty sub-object array.
        if (aSubObjectCount < 0)
            throw new FormatException("Invalid sub object count: " + aSubObjectCount);
        System.Collections.Generic.List<Guid> aSubObjectList = new System.Collections.Generic.List<Guid>();
        for (int i = 0; i < aSubObjectCount; ++i)
            aSubObjectList.Add(new Guid(aConverter.ReadString()));
        Guid[] aSubObjects = aSubObjectList.ToArray();

        // build it
        TTDrawCommandNodeCreateGroup aCmd = new TTDrawCommandNodeCreateGroup();

        aCmd.Init(aRecordingNodeID, aAnimationsNodeID, aIsFavouriteGuid, isFavourite,
                  aPos, aScale, aRot, aDepth, aAlpha, aAnimationSpeed, aSubObjects);
        return aCmd;
    }
	
    // copy this interface
    public override TTDrawCommandBase GetShallowCopy ()
	{
		// Copies the sub-object Guids into a new array so that the clone and the original don't
		// share one. The remaining values are value types or come from the getters.
		Guid[] newSubObjects = new Guid[itsSubObjects.Length];
		itsSubObjects.CopyTo(newSubObjects, 0);
		
		TTDrawCommandNodeCreateGroup aClone = new TTDrawCommandNodeCreateGroup();
        // Init on the clone sets the group type tag again and takes the IDs from the base getters,
        // so the clone reports the same IDs as this command.
        aClone.Init(GetNodeID(), GetRecordingNodeID(), GetAnimationsNodeID(), itsIsFavourite, 
                    itsPosition, itsScale, itsRotation, itsDepth, itsAlpha, itsAnimationSpeed, newSubObjects);
		return aClone;
	}
	
	#region Serialisation Methods
	
	/// <summary>
	/// Writes the base entries first, then one named entry per group field. The SerializationInfo
	/// constructor reads back the same key names, so renaming a key on one side stops that value
	/// from loading.
	/// </summary>
	protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context) 
	{
        base.GetObjectDataInternal(info, context);
		
		// add our extra values
        info.AddValue("itsRecordingNodeID", itsRecordingNodeID);
        info.AddValue("itsAnimationsNodeID", itsAnimationsNodeID);
        info.AddValue("itsIsFavourite", itsIsFavourite);
		info.AddValue("itsPositionX", itsPositionX);
		info.AddValue("itsPositionY", itsPositionY);
		info.AddValue("itsPositionZ", itsPositionZ);
		info.AddValue("itsScale", itsScale);
		info.AddValue("itsRotation.x", itsRotation.x);
		info.AddValue("itsRotation.y", itsRotation.y);
		info.AddValue("itsRotation.z", itsRotation.z);
		info.AddValue("itsRotation.w", itsRotation.w);
		info.AddValue("itsDepth", itsDepth);
		info.AddValue("itsAlpha", itsAlpha);
		info.AddValue("itsAnimationSpeed", itsAnimationSpeed);
		// The count is stored first. Each Guid string is stored under the literal key text with
		// its index appended; for example, index 2 uses the key itsSubObjects[i].ToString()2.
		info.AddValue("itsSubObjects.Length", itsSubObjects.Length);
		for (int i = 0; i < itsSubObjects.Length; i++)
			info.AddValue("itsSubObjects[i].ToString()" + i.ToString(), itsSubObjects[i].ToString());
	}
	
	/// <summary>
	/// SerializationConstructor runs first. itsNodeID is then read and parsed as a Guid, so it has
	/// to hold a Guid string by this point. The group values are pulled by key and passed to Init.
	/// </summary>
	public TTDrawCommandNodeCreateGroup(SerializationInfo info, StreamingContext context): base() 
	{
        SerializationConstructor(info, context);

        // retrieve strings then convert back into Guids
        string aNodeIDString = itsNodeID;
        Guid aNodeIDGuid = new Guid(aNodeIDString);

        string aRecordingIDString = (string)info.GetValue("itsRecordingNodeID", typeof(string));
        Guid aRecordingGuid = new Guid(aRecordingIDString);

        string aAnimationString = (string)info.GetValue("itsAnimationsNodeID", typeof(string));
        Guid aAnimationGuid = new Guid(aAnimationString);

        // get other params
        bool isFavourite = (bool)info.GetValue("itsIsFavourite", typeof(bool));
        float aPositionX = (float)info.GetValue("itsPositionX", typeof(float));
		float aPositionY = (float)info.GetValue("itsPositionY", typeof(float));
		float aPositionZ = (float)info.GetValue("itsPositionZ", typeof(float));
		float aScale = (float)info.GetValue("itsScale", typeof(float));
		float aRotationx = (float)info.GetValue("itsRotation.x", typeof(float));
		float aRotationy = (float)info.GetValue("itsRotation.y", typeof(float));
		float aRotationz = (float)info.GetValue("itsRotation.z", typeof(float));
		float aRotationw = (float)info.GetValue("itsRotation.w", typeof(float));
		float aDepth = (float)info.GetValue("itsDepth", typeof(float));
		float aAlpha = (float)info.GetValue("itsAlpha", typeof(float));
		float aAnimationSpeed = (float)info.GetValue("itsAnimationSpeed", typeof(float));
		int count = (int)info.GetValue("itsSubObjects.Length", typeof(int));
		// A negative stored count raises SerializationException. Otherwise exactly count keyed
		// entries are read, and a missing key makes info.GetValue throw.
		if (count < 0)
			throw new SerializationException("Invalid sub object count: " + count);
		System.Collections.Generic.List<Guid> aSubObjectList = new System.Collections.Generic.List<Guid>();
		for (int i = 0; i < count; i++)
		{
            // aAnimationString is reused as a scratch variable here; its earlier value has already
            // been turned into aAnimationGuid.
            aAnimationString = (string)info.GetValue("itsSubObjects[i].ToString()" + i.ToString(), typeof(string));
            aSubObjectList.Add(new Guid(aAnimationString));
		}
		Guid[] newSubObjects = aSubObjectList.ToArray();
		
		// Init runs last and applies the parsed node ID together with every other restored value.
		Init(aNodeIDGuid, aRecordingGuid, aAnimationGuid, isFavourite, new Vector3(aPositionX, aPositionY, aPositionZ), aScale, 
        new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw), aDepth, aAlpha, aAnimationSpeed, newSubObjects);
	}
	#endregion
}
