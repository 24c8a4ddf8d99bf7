/*
 * Defines the keyframe type and the per-object animation container used while recording. A
 * TTAnimation keeps the object's transform and alpha from when recording began, an ordered list of
 * keyframes and a set of animation types. TTKeyFrame.IsSameAs compares two keyframes and records
 * in a caller-supplied list which kind of change separates them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TTKeyFrame : TTAnimationKeyFrame
{
    public TTKeyFrame(float theTime, Vector2 thePosition, Quaternion theRotation, float theScale, float theDepth, float theAlpha) 
                     :base(theTime, thePosition, theRotation, theScale, theDepth, theAlpha)
    {
        
    }

    /// <summary>
    /// Returns true only when position, rotation, scale, depth and alpha all match exactly;
    /// otherwise it adds one type to theAnimationTypes, without duplicates, and returns false.
    /// Alpha is checked first, then depth, then the remaining transform, so a pair differing in
    /// both alpha and position records only eAlpha. The argument is cast with as, so it is expected
    /// to be a TTKeyFrame.
    /// </summary>
    public bool IsSameAs(object obj, List<TTAnimation.eAnimationType> theAnimationTypes)
    {
        var aKeyFrame = obj as TTKeyFrame;

        if (itsAlpha != aKeyFrame.itsAlpha)
        {
            if (!theAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha))
            {
                theAnimationTypes.Add(TTAnimation.eAnimationType.eAlpha);
            }
            return false;
        }
        else if (itsDepth != aKeyFrame.itsDepth)
        {
            if(!theAnimationTypes.Contains(TTAnimation.eAnimationType.eDepth))
            {
                theAnimationTypes.Add(TTAnimation.eAnimationType.eDepth);
            }
            return false;
        }
        else if (itsPosition.x == aKeyFrame.itsPosition.x && itsPosition.y == aKeyFrame.itsPosition.y
         && itsRotation == aKeyFrame.itsRotation && itsScale == aKeyFrame.itsScale && itsDepth == aKeyFrame.itsDepth
         && itsAlpha == aKeyFrame.itsAlpha)
        {
            return true;
        }
        else
        {
            if (!theAnimationTypes.Contains(TTAnimation.eAnimationType.eTransform))
            {
                theAnimationTypes.Add(TTAnimation.eAnimationType.eTransform);
            }
            return false;
        }
    }

    // override object.GetHashCode
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}


public class TTAnimation : UnityEngine.Object
{
    public enum eAnimationType
    {
        eTransform,
        eAlpha,
        eTransformAlpha,
        eDepth,
        eLinearTransformHorizontal,
        eLinearTransformVertical,
        eLinearTransformRotation,
        eLinearTransformScale,
        eLinearAlpha,
        eLinearDepth,
    }

    /// <summary>
    /// Global position, rotation, scale and alpha of the object when its recording began, set once
    /// in the constructor.
    /// </summary>
    public readonly Vector2 itsPosition;
    public readonly Quaternion itsRotation;
    public readonly float itsScale;
    public readonly float itsAlpha;

    /// <summary>
    /// Kept free of duplicates by AddAnimationType.
    /// </summary>
    private List<eAnimationType> itsAnimationTypes = new List<eAnimationType>();
    /// <summary>
    /// Public, and changed in place by the animation manager, which shifts, appends and removes
    /// keyframes directly.
    /// </summary>
    public List<TTKeyFrame> itsKeyFrames = new List<TTKeyFrame>();

    public TTAnimation(Vector2 thePos, Quaternion theRotation, float theScale, float theAlpha)
    {
        itsPosition = thePos;
        itsRotation = theRotation;
        itsScale = theScale;
        itsAlpha = theAlpha;
    }

    public void AddAnimationType(eAnimationType theAnimationType)
    {
        if(!itsAnimationTypes.Contains(theAnimationType))
        {
            itsAnimationTypes.Add(theAnimationType);
        }
    }

    public List<eAnimationType> GetAnimationTypes()
    {
        return itsAnimationTypes;
    }

    public int GetNumberOfKeyFrames()
    {
        return itsKeyFrames.Count;
    }

    public TTKeyFrame GetKeyFrame(int theKey)
    {
        return itsKeyFrames[theKey];
    }

    /// <summary>
    /// Throws if the list is empty; CreateKeyFrame calls it right after adding a keyframe.
    /// </summary>
    public TTKeyFrame GetKeyFrameLast()
    {
        return itsKeyFrames[itsKeyFrames.Count - 1];
    }

    public void AddKeyFrame(TTKeyFrame anElement)
    {
        itsKeyFrames.Add(anElement);
    }
}
