/*
 * Defines the draw command that creates a layer node, adding a favourite flag and a baked flag to
 * the shared create fields. Init fills the base values, sets the recording and animations IDs
 * again through their setters, then sets the type tag and both flags. GetBytes appends the layer
 * fields to a shared DataConverter after the base output, and the static Decode reads a stream
 * back into a new command via Init. GetObjectDataInternal and the SerializationInfo constructor
 * save and restore the same values by key name.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

// managed networking
using Unity.Netcode;

// support for cloning overrides


[Serializable]
public class TTDrawCommandNodeCreateLayer : TTDrawCommandNodeCreate
{
    public bool itsIsFavourite;       // flag to denote if object is a hero layer
    public bool itsIsBaked;		// this layer has been baked to a skateable material, so doesn't need recorded/created/animtes

    public TTDrawCommandNodeCreateLayer ()
    {
       
    }

    /// <summary>
    /// Takes both flags after the three IDs, with favourite before baked, matching the order used
    /// in every read and write below.
    /// </summary>
    public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, bool theIsFavourite, bool theIsBaked, 
        Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed)
    {
        // call base
        Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);

        // The recording and animations IDs go to the base Init and are then set again through
        // SetRecordingNodeID and SetAnimationsNodeID, so whatever those setters store is the final
        // value.
        SetRecordingNodeID(theRecordingNodeID);
        SetAnimationsNodeID(theAnimationsNodeID);
        itsType = eDrawCommandType.eTTDrawCommandNodeCreateLayer;
        itsIsFavourite = theIsFavourite;
        itsIsBaked = theIsBaked;
    }

    // network serialisation
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // get the base commands data first
        DataConverter aConverter = theConverter;
        // The base output comes first, then the recording ID, animations ID, favourite, baked and
        // the float block. The IDs are written as their stored strings in both modes.
        base.GetBytes(theConverter, theConvertForNetwork);

        // add our params
        aConverter.Add(itsRecordingNodeID);
        aConverter.Add(itsAnimationsNodeID);
        // Favourite is written before baked. Decode reads the two bools in this same order, so
        // swapping them here would swap the flags on the reading side.
        aConverter.Add(itsIsFavourite);
        aConverter.Add(itsIsBaked);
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

        // Returns everything accumulated in the shared converter, including the base part.
        return aConverter.GetBytes();
    }

    // de-serialising
    public static TTDrawCommandNodeCreateLayer Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;

        // In network mode a leading control byte is skipped before the first string.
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
        // modes, so they must arrive in full Guid string form.
        Guid aAnimationID = new Guid(aConverter.ReadString());

        // get params
        bool aIsFavourite = aConverter.ReadBool();
        bool aIsBaked = aConverter.ReadBool();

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
        // The quaternion is rebuilt from the four raw components without normalising.
        Quaternion aRot = new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw);
        float aDepth = aConverter.ReadFloat();

        float aAlpha = aConverter.ReadFloat();
        float aAnimationSpeed = aConverter.ReadFloat();

        // build it
        TTDrawCommandNodeCreateLayer aCmd = new TTDrawCommandNodeCreateLayer();

        // The node ID read first takes Init's first slot, followed by the recording and animations
        // IDs, both flags and the transform values.
        aCmd.Init(aNodeID, aRecordingID, aAnimationID, aIsFavourite, aIsBaked, aPos, aScale, 
                  aRot, aDepth, aAlpha, aAnimationSpeed);

        return aCmd;
    }

    #region Serialisation Methods
    /// <summary>
    /// Base entries first, then each layer field under a key that the SerializationInfo constructor
    /// reads back by the same name.
    /// </summary>
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectDataInternal(info, context);

        // add our extra values
        info.AddValue("itsRecordingNodeID", itsRecordingNodeID);
        info.AddValue("itsAnimationsNodeID", itsAnimationsNodeID);
        info.AddValue("itsIsFavourite", itsIsFavourite);
        info.AddValue("itsIsBaked", itsIsBaked);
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
    }

    /// <summary>
    /// Reads the three base entries itsType, itsNodeID and itsIsLoadCommand straight from info
    /// instead of calling SerializationConstructor, then reads the layer values by key and rebuilds
    /// the command through Init.
    /// </summary>
    public TTDrawCommandNodeCreateLayer(SerializationInfo info, StreamingContext context)
    {
        // itsType is fetched as an int and cast to eDrawCommandType; Init below sets it to the
        // layer tag again regardless.
        itsType = (eDrawCommandType)info.GetValue("itsType", typeof(int));
        itsNodeID = (string)info.GetValue("itsNodeID", typeof(string));
        itsIsLoadCommand = (bool)info.GetValue("itsIsLoadCommand", typeof(bool));

        // retrieve strings then convert back into Guids
        string aNodeIDString = itsNodeID;
        // itsNodeID has to be a Guid string here, or the Guid constructor throws.
        Guid aNodeIDGuid = new Guid(aNodeIDString);

        string aRecordingIDString = (string)info.GetValue("itsRecordingNodeID", typeof(string));
        Guid aRecordingGuid = new Guid(aRecordingIDString);

        string aAnimationString = (string)info.GetValue("itsAnimationsNodeID", typeof(string));
        Guid aAnimationGuid = new Guid(aAnimationString);

        // get params
        bool aIsFavourite = (bool)info.GetValue("itsIsFavourite", typeof(bool));
        bool aIsBaked = (bool)info.GetValue("itsIsBaked", typeof(bool));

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
        // Init is called last with all restored values, so the transform, IDs and flags are set in
        // one place.
        Init(aNodeIDGuid, aRecordingGuid, aAnimationGuid, aIsFavourite, aIsBaked, new Vector3(aPositionX, aPositionY, aPositionZ), aScale,
        new Quaternion(aRotationx, aRotationy, aRotationz, aRotationw), aDepth, aAlpha, aAnimationSpeed);
    }
    #endregion
}
