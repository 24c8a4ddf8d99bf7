/*
 * Defines the draw command that creates a viewport node, adding canvas width and aspect, display
 * width and height, and a display ID string to the shared create fields. Init sets the base values
 * and then these. GetBytes appends them after the base output in a shared DataConverter, and the
 * static Decode reads the IDs, floats and viewport values back in that order into a new command
 * via Init. GetObjectDataInternal and the SerializationInfo constructor keep the same values under
 * named keys for .NET serialisation.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

// support for cloning overrides

/// <summary>
/// Create Viewport command is only used for creating new imagers in a recorded timeline
/// For creating new viewport commands at runtime, a client sends a ADD Layer command with a ViewportTexture or AnimatorTexture 
/// nodetype
/// </summary>
[Serializable]
public class TTDrawCommandNodeCreateViewport : TTDrawCommandNodeCreate
{
    public int itsCanvasWidth;		// image viewport width
    public float itsCanvasAspect;  // imager camera aspect ratio
    public int itsDisplayWidth;		// displayed width
    public int itsDisplayHeight;	// display height
    /// <summary>
    /// Kept as a plain string rather than a Guid; Init, GetBytes and both deserialising paths pass
    /// it through without parsing it.
    /// </summary>
    public string itsDisplayID;		// the shared imager ID if we are recording an imager image

    public TTDrawCommandNodeCreateViewport ()
    {
       
    }

    /// <summary>
    /// Calls the base Init with the shared values first, then sets the viewport type tag and the
    /// five viewport fields. These are stored as given, with no range checks.
    /// </summary>
    public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, 
        Quaternion theRotation, float theDepth, float theAlpha, 
        float theAnimationSpeed, int theCanvasWidth, float theCanvasAspect, int theDisplayWidth, int theDisplayHeight, string theDisplayID)
    {
        Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);

        itsType = eDrawCommandType.eTTDrawCommandNodeCreateViewport;
        itsCanvasWidth = theCanvasWidth;
        itsCanvasAspect = theCanvasAspect;
        itsDisplayWidth = theDisplayWidth;
        itsDisplayHeight = theDisplayHeight;
        itsDisplayID = theDisplayID;
    }

    // network serialisation
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // get the base commands data first
        DataConverter aConverter = theConverter;
        // The base output comes first. The viewport values follow the animation speed as int,
        // float, int, int and string, and Decode must use the matching Read calls, because an int
        // and a float read as each other give wrong values.
        base.GetBytes(theConverter, theConvertForNetwork);

        // add our params
        aConverter.Add(itsRecordingNodeID);
        aConverter.Add(itsAnimationsNodeID);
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
        // Canvas width and both display sizes are ints, while the aspect is a float. For example,
        // a width of 1920 and an aspect of 1.5 are written as one int followed by one float.
        aConverter.Add(itsCanvasWidth);
        aConverter.Add(itsCanvasAspect);
        aConverter.Add(itsDisplayWidth);
        aConverter.Add(itsDisplayHeight);
        aConverter.Add(itsDisplayID);

        // Returns everything accumulated in the shared converter, including the base part.
        return aConverter.GetBytes();
    }

    // de-serialising
    public static TTDrawCommandNodeCreateViewport Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        // In network mode a leading control byte is skipped; local mode has none.
        if (theConvertForNetwork)
            aConverter.ReadByte();    // control byte

        string aAnimationString = aConverter.ReadString();

        // The first string becomes the node ID: it is ShortGuid-decoded in network mode and parsed
        // as a standard Guid string otherwise.
        Guid aNodeID = new Guid();
        if (theConvertForNetwork)
            aNodeID = ShortGuid.Decode(aAnimationString);
        else
            aNodeID = new Guid(aAnimationString);

        // get the recording and animation ids
        Guid aRecordingID = new Guid(aConverter.ReadString());
        // The recording and animations IDs are parsed with the standard Guid constructor in both
        // modes, so they need the full Guid string form.
        Guid aAnimationID = new Guid(aConverter.ReadString());

        // get other params
        float aPositionX = aConverter.ReadFloat();
        float aPositionY = aConverter.ReadFloat();
        float aPositionZ = aConverter.ReadFloat();
        Vector3 aPos = new Vector3(aPositionX, aPositionY, aPositionZ);

        float aScale = aConverter.ReadFloat();

        float aRotationx = aConverter.ReadFloat();
        float aRotationy = aConverter.ReadFloat();
        float aRotationz = aConverter.ReadFloat();
        float aRotationw = aConverter.ReadFloat();
        Quaternion aRot = new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw);
        float aDepth = aConverter.ReadFloat();

        float aAlpha = aConverter.ReadFloat();
        float aAnimationSpeed = aConverter.ReadFloat();
        // The viewport values are read with ReadInt, ReadFloat, ReadInt, ReadInt and ReadString,
        // matching the types GetBytes added.
        int aCanvasWidth = aConverter.ReadInt();
        float aCanvasAspect = aConverter.ReadFloat();
        int aDisplayWidth = aConverter.ReadInt();
        int aDisplayHeight = aConverter.ReadInt();
        // The display ID is the last value read, matching its place at the end of GetBytes.
        string aDisplayID = aConverter.ReadString();

        // build it
        TTDrawCommandNodeCreateViewport aCmd = new TTDrawCommandNodeCreateViewport();

        // The node ID read first takes Init's first slot, and the viewport values are passed in
        // the same order they were read.
        aCmd.Init(aNodeID, aRecordingID, aAnimationID, aPos, aScale, 
                  aRot, aDepth, aAlpha, aAnimationSpeed, 
                  aCanvasWidth, aCanvasAspect, aDisplayWidth, aDisplayHeight, aDisplayID);

        return aCmd;
    }

    #region Serialisation Methods
    /// <summary>
    /// Base entries go first, then each viewport field under a key that the SerializationInfo
    /// constructor reads back by the same name.
    /// </summary>
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context) 
	{
        base.GetObjectDataInternal(info, context);
		
		// add our extra values
        info.AddValue("itsRecordingNodeID", itsRecordingNodeID);
        info.AddValue("itsAnimationsNodeID", itsAnimationsNodeID);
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
        // The viewport values are stored under their own keys after the shared ones; the int
        // fields are read back with an int cast.
        info.AddValue("itsCanvasWidth", itsCanvasWidth);
        info.AddValue("itsCanvasAspect", itsCanvasAspect);
        info.AddValue("itsDisplayWidth", itsDisplayWidth);
        info.AddValue("itsDisplayHeight", itsDisplayHeight);
        info.AddValue("itsDisplayID", itsDisplayID);
    }
	
	/// <summary>
	/// SerializationConstructor restores the base part first. itsNodeID is then parsed as a Guid,
	/// and the remaining values are read by key and passed to Init.
	/// </summary>
	public TTDrawCommandNodeCreateViewport(SerializationInfo info, StreamingContext context): base() 
	{
        SerializationConstructor(info, context);

        // retrieve strings then convert back into Guids
        string aNodeIDString = itsNodeID;
        // itsNodeID has to hold a Guid string here, or the Guid constructor throws.
        Guid aNodeIDGuid = new Guid(aNodeIDString);

        string aRecordingIDString = (string)info.GetValue("itsRecordingNodeID", typeof(string));
        Guid aRecordingGuid = new Guid(aRecordingIDString);

        string aAnimationString = (string)info.GetValue("itsAnimationsNodeID", typeof(string));
        Guid aAnimationGuid = new Guid(aAnimationString);

        // get other params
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
        // Each GetValue asks for the same type that its cast expects, so unboxing succeeds as long
        // as the stored value converts to that type; a missing key throws.
        int aCanvasWidth = (int)info.GetValue("itsCanvasWidth", typeof(int));
        float aCanvasAspect = (float)info.GetValue("itsCanvasAspect", typeof(float));
        int aDisplayWidth = (int)info.GetValue("itsDisplayWidth", typeof(int));
        int aDisplayHeight = (int)info.GetValue("itsDisplayHeight", typeof(int));
        string aDisplayID = (string)info.GetValue("itsDisplayID", typeof(string));

        // Init runs only after every value has been read, so a missing key throws before Init
        // changes any field.
        Init(aNodeIDGuid, aRecordingGuid, aAnimationGuid, new Vector3(aPositionX, aPositionY, aPositionZ), aScale, 
            new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw), aDepth, aAlpha, aAnimationSpeed, 
            aCanvasWidth, aCanvasAspect, aDisplayWidth, aDisplayHeight, aDisplayID);
	}
	#endregion
}
