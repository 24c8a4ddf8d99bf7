/*
 * Defines the draw command that creates an image node, adding an image name, an image ID kept as a
 * string and a favourite flag to the shared create fields. Init sets the base values and then
 * these. GetBytes appends them to a shared DataConverter after the base output, and the static
 * Decode reads a stream back and builds a new command through Init. GetObjectDataInternal and the
 * SerializationInfo constructor store and reload the same values by key, and GetImageID/SetImageID
 * convert between the stored string and a Guid.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;


[Serializable]
public class TTDrawCommandNodeCreateImage : TTDrawCommandNodeCreate
{
    public string itsImage;			// image name
    /// <summary>
    /// Stored in Guid.ToString form. GetImageID parses it back, so it has to stay a valid Guid
    /// string.
    /// </summary>
    public string itsImageID;			// if we are a primary parent layer, the image id in the resources archive is here
    public bool itsIsFavourite;       // flag to denote if object is a hero layer

    public TTDrawCommandNodeCreateImage()
    {
    }

    /// <summary>
    /// Calls the base Init first, then sets the image type tag and the image fields. theImageID is
    /// converted to its string form for storage.
    /// </summary>
    public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Guid theImageID, bool theIsFavourite, Vector3 thePosition, float theScale,
        Quaternion theRotation, float theDepth, float theAlpha,
        float theAnimationSpeed, string theImage)
    {
        Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);
        itsType = eDrawCommandType.eTTDrawCommandNodeCreateImage;
        itsImage = theImage;
        itsImageID = theImageID.ToString();
        itsIsFavourite = theIsFavourite;
    }

    // network serialisation
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // get the base commands data first
        DataConverter aConverter = theConverter;
        // The base output comes first. The image fields are appended after it in the order below,
        // with the image name last.
        base.GetBytes(theConverter, theConvertForNetwork);

        // add our params
        aConverter.Add(itsRecordingNodeID);
        aConverter.Add(itsAnimationsNodeID);
        // The recording, animations and image IDs are written as their stored strings with no
        // ShortGuid step, whatever theConvertForNetwork says.
        aConverter.Add(itsImageID);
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
        // The image name is the final value written, so Decode reads it after the animation speed.
        aConverter.Add(itsImage);
        return aConverter.GetBytes();
    }

    // de-serialising
    public static TTDrawCommandNodeCreateImage Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        // In network mode a leading control byte is skipped; local mode has none.
        if(theConvertForNetwork)
            aConverter.ReadByte();    // control byte

        // convert the string back into a guid
        string aArchiveGuidString = aConverter.ReadString();
        // The first string becomes the node ID: it is ShortGuid-decoded in network mode and parsed
        // as a standard Guid string otherwise.
        Guid aArchiveGuid = new Guid();
        if(theConvertForNetwork)
            aArchiveGuid = ShortGuid.Decode(aArchiveGuidString);
        else
            aArchiveGuid = new Guid(aArchiveGuidString);

        // get the recording id
        Guid aImageID = new Guid(aConverter.ReadString());

        // get the animation id
        Guid aAnimationID = new Guid(aConverter.ReadString());

        // get the image id
        Guid aIsFavourite = new Guid(aConverter.ReadString());

        // get a bool
        bool aIsFavouriteBool = aConverter.ReadBool();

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
        // The image name is the last value read, matching its place at the end of GetBytes.
        string aImage = aConverter.ReadString();

        // build it
        TTDrawCommandNodeCreateImage aCmd = new TTDrawCommandNodeCreateImage();

        // The four Guids fill Init's node, recording, animations and image-ID slots in the order
        // they were read, and the bool fills the favourite flag. The three strings after the first
        // are parsed with the standard Guid constructor in both modes.
        aCmd.Init(aArchiveGuid, aImageID, aAnimationID, aIsFavourite, aIsFavouriteBool,
                    aPos, aScale, aRot, aDepth, aAlpha, aAnimationSpeed, aImage);
        return aCmd;
    }

    /// <summary>
    /// Parses itsImageID on each call. It throws if the string is null or not in Guid format.
    /// </summary>
    public Guid GetImageID()
    {
        return new Guid(itsImageID);
    }

    /// <summary>
    /// Stores the Guid in string form, keeping the field in the same format Init writes.
    /// </summary>
    public void SetImageID(Guid theGuid)
    {
        itsImageID = theGuid.ToString();
    }

    #region Serialisation Methods
    /// <summary>
    /// Base entries go first, then each image field under a key name that the SerializationInfo
    /// constructor reads back.
    /// </summary>
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectDataInternal(info, context);

        // add our extra values
        info.AddValue("itsRecordingNodeID", itsRecordingNodeID);
        info.AddValue("itsAnimationsNodeID", itsAnimationsNodeID);
        info.AddValue("itsImageID", itsImageID);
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
        info.AddValue("itsImage", itsImage);
    }

    /// <summary>
    /// Lets SerializationConstructor restore the base part, then parses itsNodeID and the stored ID
    /// strings as Guids and rebuilds the command through Init.
    /// </summary>
    public TTDrawCommandNodeCreateImage(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);

        // retrieve strings then convert back into Guids
        string aNodeIDString = itsNodeID;
        Guid aNodeIDGuid = new Guid(aNodeIDString);

        string aRecordingIDString = (string)info.GetValue("itsRecordingNodeID", typeof(string));
        Guid aRecordingGuid = new Guid(aRecordingIDString);

        string aAnimationString = (string)info.GetValue("itsAnimationsNodeID", typeof(string));
        Guid aAnimationGuid = new Guid(aAnimationString);

        // get the image id
        string aImageIDString = (string)info.GetValue("itsImageID", typeof(string));
        // The image ID is stored as a string and parsed to a Guid here, and Init turns it back
        // into a string.
        Guid aImageIDGuid = new Guid(aImageIDString);

        // get other params
        bool aIsFavourite = (bool)info.GetValue("itsIsFavourite", typeof(bool));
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
        string aImage = (string)info.GetValue("itsImage", typeof(string));
        // Init runs only after every value has been read, so a missing key throws before Init
        // changes any field.
        Init(aNodeIDGuid, aRecordingGuid, aAnimationGuid, aImageIDGuid, aIsFavourite, new Vector3(aPositionX, aPositionY, aPositionZ), aScale,
        new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw), aDepth, aAlpha, aAnimationSpeed, aImage);
    }
    #endregion
}
