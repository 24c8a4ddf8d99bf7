/*
 * Builds an animation-add command for a node and converts it to and from two formats. The command
 * holds an animation ID, a list of animation types, a timestamp, an array of key frames and
 * several playback values. GetObjectDataInternal and the SerializationInfo constructor handle file
 * serialization, where each value is stored under a name. GetBytes and Decode write and read a
 * positional byte stream through a shared DataConverter, so their field order must stay identical.
 * Every path that builds an instance ends in Init, which also sets the command type.
 * GetShallowCopy gives the copy its own key-frame array but shares the animation-type list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

//------------------------------------------------------------------------------
//                          TTDrawCommandAnimationAdd
//------------------------------------------------------------------------------
/// <summary>
/// Command to add an animation with the specifed parameters
/// </summary>
[Serializable]
public class TTDrawCommandAnimationAdd : TTDrawCommandBase
{
    /// <summary>
    /// Separate from the node ID set through SetNodeID; GetBytes sends it ShortGuid-encoded in
    /// network mode and as a plain Guid string otherwise.
    /// </summary>
    public Guid itsAnimationID;
    /// <summary>
    /// Written as a count followed by one int per entry, so order is kept through every round trip;
    /// Init stores the caller's list reference, not a copy.
    /// </summary>
    public List<TTAnimation.eAnimationType> itsAnimationTypes;
    public float itsTimeStamp;
    /// <summary>
    /// Each entry is flattened into ten floats in a fixed order: position x and y, time, scale,
    /// rotation x, y, z and w, depth and alpha.
    /// </summary>
    public TTAnimationKeyFrame[] itsKeyFrames;
    public float itsAnimationCreateTime;
    public float itsAnimationTimeOffset;
    public bool itsIsPaused;
    public float itsLinearAnimationStrength;
    /// <summary>
    /// The value 1 holds only for an instance made with the parameterless constructor that never
    /// goes through Init, since Init overwrites it with theSpeed; both serialization paths store it
    /// under the name itsSpeed.
    /// </summary>
    public float itsAnimationSpeedLocal = 1;

    /// <summary>
    /// Constructor
    /// </summary>
    public TTDrawCommandAnimationAdd()
    { }

    /// <summary>
    /// Initialise with specified values.
    /// </summary>
    public void Init(Guid theNodeID, Guid theAnimationID, List<TTAnimation.eAnimationType> theAnimationTypes, float theTimeStamp,
    TTAnimationKeyFrame[] theAnimationKeyFrames, float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused,
    float theSpeed, float theLinearAnimationStrength)
    {
        SetNodeID(theNodeID);
        // Decode, GetShallowCopy and the serialization constructor all end in Init, so this line
        // is what tags each decoded or copied command as an animation-add.
        itsType = eDrawCommandType.eTTDrawCommandAnimationAdd;
        itsAnimationID = theAnimationID;
        itsAnimationTypes = theAnimationTypes;
        itsTimeStamp = theTimeStamp;
        itsKeyFrames = theAnimationKeyFrames;
        itsAnimationCreateTime = theAnimationCreateTime;
        itsAnimationTimeOffset = theAnimationTimeOffset;
        itsIsPaused = theIsPaused;
        itsAnimationSpeedLocal = theSpeed;
        itsLinearAnimationStrength = theLinearAnimationStrength;
    }

    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context)
    {
        // Base fields go first; the serialization constructor reads them back through
        // SerializationConstructor before it reads the fields below.
        base.GetObjectDataInternal(info, context);

        // Animation ID
        info.AddValue("itsAnimationID", itsAnimationID.ToString(), typeof(string));

        //Animation Types
        info.AddValue("itsAnimationTypes", itsAnimationTypes.Count, typeof(int));

        // Each key is the literal text "itsAnimationTypes[i]" followed by the index, so the first
        // two entries land under "itsAnimationTypes[i]0" and "itsAnimationTypes[i]1"; the reader
        // builds the same strings, so the prefix must change on both sides together.
        for (int i = 0; i < itsAnimationTypes.Count; i++)
        {
            info.AddValue("itsAnimationTypes[i]" + i, (int)(itsAnimationTypes[i]), typeof(int));
        }

        info.AddValue("itsTimeStamp", itsTimeStamp, typeof(float));

        // Key Frames
        info.AddValue("itsKeyFrames", itsKeyFrames.Length, typeof(int));

        // Ten keys per frame, each the field text plus the index, e.g. "itsKeyFrames[i].itsScale2"
        // for the third frame's scale; the count stored just above tells the reader how many
        // indices to look up.
        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            info.AddValue("itsKeyFrames[i].itsPosition.x" + i, itsKeyFrames[i].itsPosition.x, typeof(float));
            info.AddValue("itsKeyFrames[i].itsPosition.y" + i, itsKeyFrames[i].itsPosition.y, typeof(float));
            info.AddValue("itsKeyFrames[i].GetTime()" + i, itsKeyFrames[i].GetTime(), typeof(float));
            info.AddValue("itsKeyFrames[i].itsScale" + i, itsKeyFrames[i].itsScale, typeof(float));
            info.AddValue("itsKeyFrames[i].itsRotation.x" + i, itsKeyFrames[i].itsRotation.x, typeof(float));
            info.AddValue("itsKeyFrames[i].itsRotation.y" + i, itsKeyFrames[i].itsRotation.y, typeof(float));
            info.AddValue("itsKeyFrames[i].itsRotation.z" + i, itsKeyFrames[i].itsRotation.z, typeof(float));
            info.AddValue("itsKeyFrames[i].itsRotation.w" + i, itsKeyFrames[i].itsRotation.w, typeof(float));
            info.AddValue("itsKeyFrames[i].itsDepth" + i, itsKeyFrames[i].itsDepth, typeof(float));
            info.AddValue("itsKeyFrames[i].itsAlpha" + i, itsKeyFrames[i].itsAlpha, typeof(float));
        }

        // For offsetting and pausing
        info.AddValue("itsAnimationCreateTime", itsAnimationCreateTime, typeof(float));
        info.AddValue("itsAnimationTimeOffset", itsAnimationTimeOffset, typeof(float));
        //for pausing after load
        info.AddValue("itsIsPaused", itsIsPaused, typeof(bool));
        //Speed up/slow
        info.AddValue("itsSpeed", itsAnimationSpeedLocal, typeof(float));
        //Strength
        info.AddValue("itsLinearAnimationStrength", itsLinearAnimationStrength, typeof(float));
    }

    /// <summary>
    /// Runs when loading from file: reads every named value into locals and hands them all to Init
    /// at the end; a missing key makes SerializationInfo.GetValue throw SerializationException
    /// before Init runs.
    /// </summary>
    public TTDrawCommandAnimationAdd(SerializationInfo info, StreamingContext context)
    {
        SerializationConstructor(info, context);

        itsType = (eDrawCommandType)info.GetValue("itsType", typeof(int));
        // itsNodeID is read right after SerializationConstructor, so that call must have filled
        // it; new Guid throws FormatException on text that is not a valid Guid.
        Guid aNodeID = new Guid(itsNodeID);

        string aAnimationID = (string)info.GetValue("itsAnimationID", typeof(string));
        Guid aParsedAnimationID = new Guid(aAnimationID);

        //how many animation types
        int aAnimationTypesCount = (int)info.GetValue("itsAnimationTypes", typeof(int));

        List<TTAnimation.eAnimationType> aParsedAnimationTypes = new List<TTAnimation.eAnimationType>();
        // A negative stored count makes this loop run zero times and gives an empty list, whereas
        // a negative key-frame count below is rejected.
        for (int i = 0; i < aAnimationTypesCount; i++)
        {
            TTAnimation.eAnimationType aAnimationType = (TTAnimation.eAnimationType)info.GetValue("itsAnimationTypes[i]" + i, typeof(int));
            aParsedAnimationTypes.Add(aAnimationType);
        }

        float aTimeStamp = (float)info.GetValue("itsTimeStamp", typeof(float));

        //how many key frames
        int aKeyFrameCount = (int)info.GetValue("itsKeyFrames", typeof(int));
        // A zero count is accepted and gives an empty key-frame array; only negative counts throw.
        if (aKeyFrameCount < 0)
        {
            throw new SerializationException("Invalid key frame count");
        }
        List<TTAnimationKeyFrame> aParsedAnimationKeyFrameList = new List<TTAnimationKeyFrame>();
        for (int i = 0; i < aKeyFrameCount; i++)
        {
            Vector2 aPosition = new Vector2((float)info.GetValue("itsKeyFrames[i].itsPosition.x" + i, typeof(float)),
            (float)info.GetValue("itsKeyFrames[i].itsPosition.y" + i, typeof(float)));

            float aTime = (float)info.GetValue("itsKeyFrames[i].GetTime()" + i, typeof(float));
            float aScale = (float)info.GetValue("itsKeyFrames[i].itsScale" + i, typeof(float));

            float rotationX = (float)info.GetValue("itsKeyFrames[i].itsRotation.x" + i, typeof(float));
            float rotationY = (float)info.GetValue("itsKeyFrames[i].itsRotation.y" + i, typeof(float));
            float rotationZ = (float)info.GetValue("itsKeyFrames[i].itsRotation.z" + i, typeof(float));
            float rotationW = (float)info.GetValue("itsKeyFrames[i].itsRotation.w" + i, typeof(float));

            // Components are passed in x, y, z, w order, the same order GetObjectDataInternal
            // wrote them.
            Quaternion aRotation = new Quaternion(rotationX, rotationY, rotationZ, rotationW);
            float aDepth = (float)info.GetValue("itsKeyFrames[i].itsDepth" + i, typeof(float));
            float aAlpha = (float)info.GetValue("itsKeyFrames[i].itsAlpha" + i, typeof(float));

            // The constructor takes time, position, rotation, scale, depth, alpha, which differs
            // from the order the values are stored in.
            aParsedAnimationKeyFrameList.Add(new TTAnimationKeyFrame(aTime, aPosition, aRotation, aScale, aDepth, aAlpha));
        }
        TTAnimationKeyFrame[] aParsedAnimationKeyFrames = aParsedAnimationKeyFrameList.ToArray();

        float aAnimationCreateTime = (float)info.GetValue("itsAnimationCreateTime", typeof(float));
        float aAnimationTimeOffset = (float)info.GetValue("itsAnimationTimeOffset", typeof(float));
        bool aIsPaused = (bool)info.GetValue("itsIsPaused", typeof(bool));
        float aSpeed = (float)info.GetValue("itsSpeed", typeof(float));
        float aLinearAnimationStrength = (float)info.GetValue("itsLinearAnimationStrength", typeof(float));
        // Init comes last, so the command's fields are only set once every value has been read.
        Init(aNodeID, aParsedAnimationID, aParsedAnimationTypes, aTimeStamp, aParsedAnimationKeyFrames, aAnimationCreateTime,
        aAnimationTimeOffset, aIsPaused, aSpeed, aLinearAnimationStrength);
    }

    //------------------------------------------------------------------------------
    //                          GetBytes()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Get the bytes for sending off over the network
    /// </summary>
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // The converter is shared with the caller and base.GetBytes writes into it first, so this
        // command's fields follow whatever base adds; Decode must read them back in exactly this
        // order.
        DataConverter aConverter = theConverter;
        base.GetBytes(theConverter, theConvertForNetwork);

        // Animation ID
        string aAnimationID = itsAnimationID.ToString();
        if (theConvertForNetwork)
        {
            // Decode applies ShortGuid.Decode under the same flag, so writer and reader must use
            // the same theConvertForNetwork value.
            aAnimationID = ShortGuid.Encode(aAnimationID);
        }
        aConverter.Add(aAnimationID);

        // Animation Type
        aConverter.Add(itsAnimationTypes.Count);
        // With FileDataConverter each type is 4 bytes after a 4-byte count, so two types take 12
        // bytes.
        for (int i = 0; i < itsAnimationTypes.Count; i++)
        {
            aConverter.Add((int)itsAnimationTypes[i]);
        }

        aConverter.Add(itsTimeStamp);

        // Key Frames
        aConverter.Add(itsKeyFrames.Length);
        // With FileDataConverter each frame adds ten 4-byte floats, so three frames add 120 bytes
        // after the 4-byte count.
        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            aConverter.Add(itsKeyFrames[i].itsPosition.x);
            aConverter.Add(itsKeyFrames[i].itsPosition.y);
            aConverter.Add(itsKeyFrames[i].GetTime());
            aConverter.Add(itsKeyFrames[i].itsScale);
            aConverter.Add(itsKeyFrames[i].itsRotation.x);
            aConverter.Add(itsKeyFrames[i].itsRotation.y);
            aConverter.Add(itsKeyFrames[i].itsRotation.z);
            aConverter.Add(itsKeyFrames[i].itsRotation.w);
            aConverter.Add(itsKeyFrames[i].itsDepth);
            aConverter.Add(itsKeyFrames[i].itsAlpha);
        }

        // For offsetting and pausing
        aConverter.Add(itsAnimationCreateTime);
        aConverter.Add(itsAnimationTimeOffset);
        // for pausing after load
        aConverter.Add(itsIsPaused);
        // Speed up/slow
        aConverter.Add(itsAnimationSpeedLocal);
        // Strength
        aConverter.Add(itsLinearAnimationStrength);
        // For FileDataConverter this returns every byte added since construction or the last
        // ResetToStart, including anything written before this command.
        return aConverter.GetBytes();
    }

    //------------------------------------------------------------------------------
    //                          Decode()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a command from a byte array
    /// </summary>
    public static TTDrawCommandAnimationAdd Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // Reads positionally, so fields must be consumed in exactly the order GetBytes wrote them;
        // one mismatch shifts every later value.
        DataConverter aConverter = theConverter;
        if (theConvertForNetwork)
        {
            // Read and discarded only in network mode; its value is not checked here.
            aConverter.ReadByte(); //type
        }

        string aStringNodeID = aConverter.ReadString();
        Guid aNodeID;
        // The node ID is ShortGuid-decoded in network mode and parsed as a full Guid string
        // otherwise, the same choice made for the animation ID below.
        if (theConvertForNetwork)
        {
            aNodeID = ShortGuid.Decode(aStringNodeID);
        }
        else
        {
            aNodeID = new Guid(aStringNodeID);
        }

        string aStringAnimationID = aConverter.ReadString();
        Guid aAnimationID;
        if (theConvertForNetwork)
        {
            aAnimationID = ShortGuid.Decode(aStringAnimationID);
        }
        else
        {
            aAnimationID = new Guid(aStringAnimationID);
        }

        int aAnimationTypesCount = aConverter.ReadInt();
        List<TTAnimation.eAnimationType> aParsedAnimationTypes = new List<TTAnimation.eAnimationType>();
        // Unlike the key-frame count, a negative types count is not rejected; the loop just runs
        // zero times.
        for (int i = 0; i < aAnimationTypesCount; i++)
        {
            TTAnimation.eAnimationType aAnimationType = (TTAnimation.eAnimationType)aConverter.ReadInt();
            aParsedAnimationTypes.Add(aAnimationType);
        }

        float aTimeStamp = aConverter.ReadFloat();

        int aKeyFrameCount = aConverter.ReadInt();
        // A negative count throws ArgumentOutOfRangeException; with FileDataConverter an oversized
        // count fails instead once a read runs past the end of the data.
        if (aKeyFrameCount < 0)
        {
            throw new ArgumentOutOfRangeException("aKeyFrameCount");
        }
        List<TTAnimationKeyFrame> aParsedAnimationKeyFrameList = new List<TTAnimationKeyFrame>();
        for (int i = 0; i < aKeyFrameCount; i++)
        {
            // C# evaluates arguments left to right, so the first float read becomes x and the
            // second y, matching the write order.
            Vector2 aPosition = new Vector2(aConverter.ReadFloat(), aConverter.ReadFloat());
            float aTime = aConverter.ReadFloat();
            float aScale = aConverter.ReadFloat();
            float rotationX = aConverter.ReadFloat();
            float rotationY = aConverter.ReadFloat();
            float rotationZ = aConverter.ReadFloat();
            float rotationW = aConverter.ReadFloat();
            Quaternion aRotation = new Quaternion(rotationX, rotationY, rotationZ, rotationW);
            float aDepth = aConverter.ReadFloat();
            float aAlpha = aConverter.ReadFloat();
            aParsedAnimationKeyFrameList.Add(new TTAnimationKeyFrame(aTime, aPosition, aRotation, aScale, aDepth, aAlpha));
        }
        TTAnimationKeyFrame[] aParsedAnimationKeyFrames = aParsedAnimationKeyFrameList.ToArray();

        float aAnimationCreateTime = aConverter.ReadFloat();
        float aAnimationTimeOffset = aConverter.ReadFloat();
        bool aIsPaused = aConverter.ReadBool();
        float aSpeed = aConverter.ReadFloat();
        float aLinearAnimationStrength = aConverter.ReadFloat();

        // Built through the parameterless constructor and then Init, the same route GetShallowCopy
        // takes.
        TTDrawCommandAnimationAdd result = new TTDrawCommandAnimationAdd();
        result.Init(aNodeID, aAnimationID, aParsedAnimationTypes, aTimeStamp, aParsedAnimationKeyFrames, aAnimationCreateTime,
        aAnimationTimeOffset, aIsPaused, aSpeed, aLinearAnimationStrength);
        return result;
    }

    //------------------------------------------------------------------------------
    //                          GetShallowCopy()
    //------------------------------------------------------------------------------
    /// <summary>
    /// Get a shalow copy of this command
    /// </summary>
    public override TTDrawCommandBase GetShallowCopy()
    {
        // The copy gets a new array filled through the key-frame copy constructor, so replacing an
        // entry in one command's array leaves the other's unchanged.
        TTAnimationKeyFrame[] aCopiedAnimationKeyFrames = new TTAnimationKeyFrame[itsKeyFrames.Length];
        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            TTAnimationKeyFrame aCopiedAnimationKeyFrame = itsKeyFrames[i];
            aCopiedAnimationKeyFrames[i] = new TTAnimationKeyFrame(aCopiedAnimationKeyFrame);
        }

        TTDrawCommandAnimationAdd result = new TTDrawCommandAnimationAdd();
        // itsAnimationTypes is passed by reference, so both commands share one list and a change
        // to it shows in both.
        result.Init(GetNodeID(), itsAnimationID, itsAnimationTypes, itsTimeStamp, aCopiedAnimationKeyFrames, itsAnimationCreateTime,
        itsAnimationTimeOffset, itsIsPaused, itsAnimationSpeedLocal, itsLinearAnimationStrength);
        return result;
    }
}
