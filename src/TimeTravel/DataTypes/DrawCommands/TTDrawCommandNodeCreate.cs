using System;
using UnityEngine;

/// <summary>
/// Base of the node creating commands (layer, group, image, viewport): the ids of the
/// node's recording and animations nodes and the node's state (position, scale, rotation,
/// depth, alpha, animation speed). Each subclass writes these fields itself.
/// </summary>
[Serializable]
public class TTDrawCommandNodeCreate : TTDrawCommandBase
{
    public string itsRecordingNodeID;       // id of the recording node below the node
    public string itsAnimationsNodeID;      // id of the animations node below the recording node
    public float itsPositionX;
    public float itsPositionY;
    public float itsPositionZ;
    public float itsScale;
    public Quaternion itsRotation;
    public float itsDepth;
    public float itsAlpha;
    public float itsAnimationSpeed;

    public Vector3 itsPosition
    {
        get
        {
            return new Vector3(itsPositionX, itsPositionY, itsPositionZ);
        }
        set
        {
            itsPositionX = value.x;
            itsPositionY = value.y;
            itsPositionZ = value.z;
        }
    }

    public TTDrawCommandNodeCreate()
    {
    }

    public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale,
        Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed)
    {
        SetNodeID(theNodeID);
        SetRecordingNodeID(theRecordingNodeID);
        SetAnimationsNodeID(theAnimationsNodeID);
        itsPosition = thePosition;
        itsScale = theScale;
        itsRotation = theRotation;
        itsDepth = theDepth;
        itsAlpha = theAlpha;
        itsAnimationSpeed = theAnimationSpeed;
    }

    public Guid GetRecordingNodeID()
    {
        return new Guid(itsRecordingNodeID);
    }

    public void SetRecordingNodeID(Guid theRecordingNodeID)
    {
        itsRecordingNodeID = theRecordingNodeID.ToString();
    }

    public Guid GetAnimationsNodeID()
    {
        return new Guid(itsAnimationsNodeID);
    }

    public void SetAnimationsNodeID(Guid theAnimationsNodeID)
    {
        itsAnimationsNodeID = theAnimationsNodeID.ToString();
    }
}
