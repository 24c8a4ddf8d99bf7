/*
 * Animates a scene-graph node from a set of keyframes. The constructor turns the requested
 * animation types into flags and picks one of several frame builders, which fill
 * itsKeyFramesOptimizedForward: a circular path for linear rotation, a straight path for linear
 * horizontal, vertical or scale, and a Catmull-Rom resampling or a plain copy for the other types.
 * Each update, UpdateAnimations advances itsAnimationTimeCurrent unless the animation is paused or
 * under manual control. Animate then wraps the current time plus the offset into the animation
 * length and picks the two frames around that time. It blends them and writes alpha, transform and
 * depth through the setters inherited from TTSceneGraphNode. A global settings event keeps the
 * Catmull-Rom and animation-pause flags current after construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphAnimation : TTSceneGraphNode
{
    /// <summary>
    /// Mirrors the EnableCatmullRom setting: at construction it decides whether non-linear frames
    /// are resampled, and in Animate it decides whether the frame index comes from the frame rate
    /// or from the fraction of the length.
    /// </summary>
    private bool itsDoCatmullRomInterpolation;
    /// <summary>
    /// When true, Animate finds frames by their stored times instead of by index, so frames that
    /// share a time are honoured.
    /// </summary>
    private bool itsIncludeAnimationPauses;
    private TTNetwork itsNetwork;

    /// <summary>
    /// Node whose ID this animation reports; the pose itself is written to this object through the
    /// inherited setters.
    /// </summary>
    private TTSceneGraphNode itsNode;
    /// <summary>
    /// Source keyframes; the time of the last one is the animation length, and the linear builders
    /// overwrite some of these times with 1.
    /// </summary>
    private TTAnimationKeyFrame[] itsKeyFrames;
    /// <summary>
    /// Frames that Animate samples from: either a copy of itsKeyFrames or a dense resampling spaced
    /// by 1 / itsFramesPerSecond.
    /// </summary>
    private TTAnimationKeyFrame[] itsKeyFramesOptimizedForward;

    private bool itsManualControlEnabled = false;

    /// <summary>
    /// Added to the current time before sampling, so animations can share a clock and still be
    /// phase-shifted.
    /// </summary>
    private float itsAnimationTimeOffset;
    private float itsAnimationTimeCurrent;

    /// <summary>
    /// Starts paused, so UpdateAnimations does nothing until StartAnimation or SetPaused(false)
    /// clears it.
    /// </summary>
    private bool itsPaused = true;

    /// <summary>
    /// Sampling rate of the resampled frames; Animate multiplies time by it to get an index, so it
    /// must match the rate used to build the array.
    /// </summary>
    private int itsFramesPerSecond = 60;
    private int itsFramesPerSecondLinearRotation = 90;
    private List<TTAnimation.eAnimationType> itsAnimationTypes = new List<TTAnimation.eAnimationType>();

    private bool itsHasAlphaAnimation;
    private bool itsHasTransformAnimation;
    private bool itsHasLinearAnimation;
    private bool itsHasDepthAnimation;

    /// <summary>
    /// Multiplies the time advance, but only for linear animation types.
    /// </summary>
    private float itsLinearAnimationStrength = 0;
    private Vector2 itsLinearTransformDirectionLocal = Vector2.zero;

    /// <summary>
    /// Scratch vector for the circle offset in CalculateLinearRotationKeyFrame; its contents carry
    /// no meaning between calls.
    /// </summary>
    private Vector3 aVectorCache;

    public TTAnimationKeyFrame[] GetKeyFramesOptimizedForward()
    {
        return itsKeyFramesOptimizedForward;
    }

    public Guid GetNodeID()
    {
        return itsNode.GetID();
    }

    public TTSceneGraphAnimation(Guid theNodeID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse,
        TTSceneGraphNode theNode, TTAnimationKeyFrameBase[] theKeyFrames, List<TTAnimation.eAnimationType> theAnimationTypes,
        float theSpeed, float theLinearAnimationStrength)
        : base(theNodeID, false, theName, false, theSceneGraph, theUniverse)
    {
        // The network type read here is used in ProgressAnimationTime to choose between fixed-step
        // and real-time advancing.
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsDoCatmullRomInterpolation = TTGlobals.GetSetting(TTSetting.EnableCatmullRom);
        itsIncludeAnimationPauses = TTGlobals.GetSettingIncludeAnimationPauses();
        TTGlobals.EventSettingsChange += HandleSettingsChanged;

        itsIsImportantForDepth = false;

        itsUniverse = KGFAccessor.GetObject<TTUniverse>();

        // The array cast succeeds only if the runtime array really is a TTAnimationKeyFrame[];
        // otherwise it throws InvalidCastException.
        itsKeyFrames = (TTAnimationKeyFrame[])theKeyFrames;
        itsAnimationTypes = theAnimationTypes;

        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha))
        {
            itsHasAlphaAnimation = true;
        }

        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eDepth))
        {
            itsHasDepthAnimation = true;
        }

        // The four linear types also set the transform flag, because their frames carry position
        // and rotation that Animate must apply.
        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eTransform) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale))
        {
            itsHasTransformAnimation = true;
        }

        // Only this flag lets itsLinearAnimationStrength scale the time advance in
        // ProgressAnimationTime.
        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) ||
           itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale))
        {
            itsHasLinearAnimation = true;
        }

        // This must run before any frame builder, so that Animate's time-to-index mapping uses the
        // same 90 fps as the linear rotation array.
        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation))
        {
            itsFramesPerSecond = itsFramesPerSecondLinearRotation;
        }
        SetAnimationSpeedLocal(theSpeed);

        itsLinearAnimationStrength = theLinearAnimationStrength;

        itsNode = theNode;

        // Linear rotation is checked first, so it wins when it is combined with other linear
        // types.
        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation))
        {
            CalculateFramesForLinearRotation();
        }
        else if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) ||
            itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) ||
            itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale))
        {
            CalculateFramesForLinearTransform();
        }
        else if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale))
        {
            CalculateFramesForLinearScale();
        }
        else
        {
            // Reached for alpha, depth and free transform animations.
            CalculateHighResolutionOptimizedAnimationKeyFrames();
        }
    }

    public List<TTAnimation.eAnimationType> GetAnimationTypes()
    {
        return itsAnimationTypes;
    }

    public void StartAnimation(float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused)
    {
        // For linear types, a zero offset leaves the offset in place;
        // CalculateFramesForLinearTransform has already set a start offset in the constructor, and
        // this keeps it from being overwritten.
        itsAnimationTimeCurrent = theAnimationCreateTime;
        if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal)
            || itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical)
            || itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation)
            || itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale))
        {
            if (theAnimationTimeOffset != 0)
            {
                itsAnimationTimeOffset = theAnimationTimeOffset;
            }
        }
        else
        {
            itsAnimationTimeOffset = theAnimationTimeOffset;
        }
        itsPaused = theIsPaused;

        // Applies the pose at once, so a paused animation still shows its frame at the start time.
        Animate();
    }

    public bool GetIsPaused()
    {
        return itsPaused;
    }

    public void SetPaused(bool thePaused)
    {
        itsPaused = thePaused;
    }

    public float GetDepthChange()
    {
        return 0;
    }

    public float GetPercent()
    {
        // Animate keeps the current time inside [0, length), so this normally lies in [0, 1); a
        // zero length gives a non-finite float result.
        return GetAnimationTimeCurrent() / GetAnimationLength();
    }

    public void ModifyAnimationOffsetNormalized(float theDifference, float theLongestAnimationTime)
    {
        // The offset shift scales with the absolute speed. Mathf.Lerp clamps its factor to [0, 1],
        // so the shift never exceeds theLongestAnimationTime. Example: difference -0.1, speed 2,
        // longest 5: factor 0.2, distance 1, offset decreases by 1.
        float aTimeOffset = Mathf.Abs(theDifference);
        aTimeOffset *= Mathf.Abs(GetAnimationSpeedTotal());

        float aTimeDistance = Mathf.Lerp(0, theLongestAnimationTime, aTimeOffset);

        float aSign = 1;
        if (theDifference < 0)
        {
            aSign = -1;
        }

        itsAnimationTimeOffset += aSign * aTimeDistance;

        Animate();
    }

    public void SetAnimationOffsetNormalized(float theNormalizedOffset)
    {
        float anAbsTimeOffset = Mathf.Abs(theNormalizedOffset);
        anAbsTimeOffset = anAbsTimeOffset % GetAnimationLength();

        if (anAbsTimeOffset > 0)
        {
            itsAnimationTimeOffset = anAbsTimeOffset;
        }
        else
        {
            itsAnimationTimeOffset = -anAbsTimeOffset;
        }

        Animate();
    }

    public float GetAnimationTimeCurrent()
    {
        return itsAnimationTimeCurrent;
    }

    public void SetAnimationTimeCurrent(float theAnimationTimeCurrent)
    {
        itsAnimationTimeCurrent = theAnimationTimeCurrent;
    }

    public float GetAnimationTimeOffset()
    {
        return itsAnimationTimeOffset;
    }

    public void SetAnimationTimeOffset(float theOffset)
    {
        itsAnimationTimeOffset = theOffset;
        Animate();
    }

    public float GetAnimationLength()
    {
        // Returns 0 once DestroyStuff has nulled the array; a non-null array needs at least one
        // frame.
        if (itsKeyFrames == null)
        {
            return 0;
        }
        return itsKeyFrames[itsKeyFrames.Length - 1].GetTime();
    }

    public void SetManualControlEnabled()
    {
        itsManualControlEnabled = true;
    }

    public bool GetManualControlEnabled()
    {
        return itsManualControlEnabled;
    }

    public void SyncAnimation(float theAnimationTimeCurrent, float theSessionTime)
    {

    }

    public void SetManualControlDisabled()
    {
        itsManualControlEnabled = false;
    }

    private void CalculateHighResolutionOptimizedAnimationKeyFrames()
    {
        // With fewer than two frames there is nothing to interpolate between, so the source frames
        // are used as they are.
        if (itsKeyFrames.Length < 2)
        {
            itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[itsKeyFrames.Length];
            itsKeyFrames.CopyTo(itsKeyFramesOptimizedForward, 0);
            return;
        }

        float anAnimationLength = GetAnimationLength();
        // Example: length 2.5 s at 60 fps gives 150 frames spaced 1/60 s apart, so frame i sits at
        // time i/60 and Animate's time * fps lands on index i.
        int aNumberOfKeyFrames = Mathf.CeilToInt(anAnimationLength * itsFramesPerSecond);
        float aTimeBetweenKeyFrames = anAnimationLength / aNumberOfKeyFrames;

        // Without Catmull-Rom, the raw frames are kept, and Animate maps time to them by the
        // fraction of the length instead of by frame rate.
        if (!itsDoCatmullRomInterpolation)
        {
            itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[itsKeyFrames.Length];
            itsKeyFrames.CopyTo(itsKeyFramesOptimizedForward, 0);
            return;
        }

        itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aNumberOfKeyFrames];
        float anAnimationTime = 0;

        for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
        {
            TTAnimationKeyFrame aKeyFrame = CatmullRomInterpolateKeyFrame(anAnimationTime);
            itsKeyFramesOptimizedForward[i] = aKeyFrame;
            anAnimationTime += aTimeBetweenKeyFrames;
        }

        // Runs on the resampled frames only, because their rotations are what Animate blends.
        AdaptTimeForFlips();
    }

    private void AdaptTimeForFlips()
    {
        // Where the forward axis crosses to the other side between neighbours, the next frame gets
        // the same time as the current one. Animate's equal-time checks then jump to the next
        // frame instead of blending through the flip. The times change in place, so a run of flips
        // shares one time.
        for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
        {
            TTAnimationKeyFrame aKeyFrame = itsKeyFramesOptimizedForward[i];
            if (i + 1 < itsKeyFramesOptimizedForward.Length - 1)
            {
                TTAnimationKeyFrame aNextKeyFrame = itsKeyFramesOptimizedForward[i + 1];

                if (CheckForFlip(aKeyFrame.itsRotation, aNextKeyFrame.itsRotation))
                {
                    aNextKeyFrame.SetTime(aKeyFrame.GetTime());
                }
            }
        }
    }

    private void CalculateFramesForLinearRotation()
    {
        // Forcing the last frame's time to 1 makes one orbit last exactly one second at the 90 fps
        // rotation rate.
        if (itsKeyFrames.Length > 1)
        {
            itsKeyFrames[itsKeyFrames.Length - 1].SetTime(1);
        }
        else
        {
            itsKeyFrames[0].SetTime(1);
        }
        float anAnimationLength = GetAnimationLength();
        int aNumberOfKeyFrames = Mathf.CeilToInt(anAnimationLength * itsFramesPerSecondLinearRotation);
        // Example: length 1 at 90 fps gives 90 frames spaced 1/90 s apart, from 0 up to 89/90.
        float aTimeBetweenKeyFrames = 1 / (float)itsFramesPerSecondLinearRotation;
        itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aNumberOfKeyFrames];
        float anAnimationTime = 0;
        Vector2 aPivotPosition = itsKeyFrames[0].itsPosition;       // @MARK: Remember: Pivot was translated to itsKeyFrames[0].itsPosition!
        Vector2 aDirectionToPivot = -1 * aPivotPosition;
        // Vector3.Angle is unsigned (0 to 180); mirroring negative x gives a clockwise angle from
        // +y in [0, 360), which matches x = sin and y = cos below. Example: direction (-1, 0)
        // gives 90, mirrored to 270, and sin/cos then rebuild (-1, 0).
        float aStartAngle = Vector3.Angle(Vector3.up, aDirectionToPivot);
        if (aDirectionToPivot.x < 0)
        {
            aStartAngle = 360 - aStartAngle;
        }
        float aRadius = aDirectionToPivot.magnitude;
        for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
        {
            TTAnimationKeyFrame aKeyFrame = CalculateLinearRotationKeyFrame(anAnimationTime, aPivotPosition, aRadius, aDirectionToPivot, aStartAngle);
            itsKeyFramesOptimizedForward[i] = aKeyFrame;
            anAnimationTime += aTimeBetweenKeyFrames;
        }

        // One more frame at the full 360 degrees closes the circle, giving 91 frames, so the last
        // interval blends back to the starting pose.
        TTAnimationKeyFrame aLastKeyFrame = CalculateLinearRotationKeyFrame(anAnimationTime, aPivotPosition, aRadius,
           aDirectionToPivot, aStartAngle);
        TTAnimationKeyFrame[] anExpandedKeyFrameList = new TTAnimationKeyFrame[itsKeyFramesOptimizedForward.Length + 1];
        itsKeyFramesOptimizedForward.CopyTo(anExpandedKeyFrameList, 0);
        anExpandedKeyFrameList[anExpandedKeyFrameList.Length - 1] = aLastKeyFrame;
        itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[anExpandedKeyFrameList.Length];
        anExpandedKeyFrameList.CopyTo(itsKeyFramesOptimizedForward, 0);
    }

    private void CalculateFramesForLinearTransform()
    {
        // Needs at least three source frames; frames 1 and 2 are the end points of the straight
        // path.
        Vector3 aStartTranslation = itsKeyFrames[1].itsPosition;
        Vector3 anEndTranslation = itsKeyFrames[2].itsPosition;
        float aTotalDistance = Vector3.Distance(anEndTranslation, aStartTranslation);
        float aStartDistanceToOriginRelative = aStartTranslation.magnitude / aTotalDistance; 
        // With exactly three source frames this makes the animation length 1 second, giving 60
        // frames at the default rate.
        itsKeyFrames[2].SetTime(1);
        float anAnimationLength = GetAnimationLength();
        int aNumberOfKeyFrames = Mathf.CeilToInt(anAnimationLength * itsFramesPerSecond);
        // Dividing by count minus one puts the first frame on the start point and the last frame
        // exactly on the end point.
        float aTimeBetweenKeyFrames = 1 / (float)(aNumberOfKeyFrames - 1);
        itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aNumberOfKeyFrames];
        float anAnimationTime = 0;
        for (int i = 0; i < aNumberOfKeyFrames; i++)
        {
            float aRatio = (float)i / (float)(aNumberOfKeyFrames - 1);
            Vector3 aPosition = Vector3.Lerp(aStartTranslation, anEndTranslation, aRatio);
            // Linear frames carry only position; rotation is identity, scale 1, depth 0 and alpha
            // 1.
            TTAnimationKeyFrame aKeyFrame = new TTAnimationKeyFrame(anAnimationTime, aPosition, Quaternion.identity, 1, 0, 1);
            itsKeyFramesOptimizedForward[i] = aKeyFrame;
            anAnimationTime += aTimeBetweenKeyFrames;
        }
        // Starts playback at the point on the path nearest the origin. Example: start (-3, 0), end
        // (7, 0): distance 10, ratio 0.3, and a Lerp factor of 0.3 gives position 0.
        itsAnimationTimeOffset = GetAnimationLength() * aStartDistanceToOriginRelative;
    }

    private void CalculateFramesForLinearScale()
    {

    }

    private TTAnimationKeyFrame CalculateLinearRotationKeyFrame(float theAnimationTime, Vector3 thePivot,
        float theRadius, Vector3 theDirectionToPivot, float theStartAngle)
    {
        // Angle travelled is proportional to time over the length. Example: time 0.25 of length 1
        // gives 90 degrees.
        float aAngularDistance = 360 * theAnimationTime / GetAnimationLength();
        float anAngle = aAngularDistance + theStartAngle;
        float anX = Mathf.Sin(anAngle * Mathf.Deg2Rad) * theRadius;
        float anY = Mathf.Cos(anAngle * Mathf.Deg2Rad) * theRadius;

        aVectorCache.x = anX;
        aVectorCache.y = anY;
        aVectorCache.z = 0f;

        // The offset is the vector from the pivot to the local origin, turned by the angle and
        // added back to the pivot. At time 0 this gives the origin itself, so the node orbits the
        // pivot starting where it stands.
        Vector3 aCirclePoint = aVectorCache + thePivot;
        // The node is also turned about z by the angle it has travelled around the circle.
        float aRotationAngle = 360 - aAngularDistance;
        Quaternion aRotationBack = Quaternion.Euler(0, 0, aRotationAngle);

        return new TTAnimationKeyFrame(theAnimationTime, aCirclePoint, aRotationBack, 1, 0, 1);
    }

    /// <summary>
    /// Two control point Catmull-Rom Interpolation
    /// </summary>
    /// <param name="theAnimationTime"></param>
    /// <returns></returns>
    private TTAnimationKeyFrame CatmullRomInterpolateKeyFrame(float theAnimationTime)
    {
        TTAnimationKeyFrame aKeyFramePre = null;
        TTAnimationKeyFrame aKeyFrameA = null;
        TTAnimationKeyFrame aKeyFrameB = null;
        TTAnimationKeyFrame aKeyFramePost = null;

        if (itsKeyFrames.Length == 1)
        {
            aKeyFrameA = itsKeyFrames[0];
            aKeyFrameB = itsKeyFrames[0];
        }
        else if (itsKeyFrames.Length == 2)
        {
            aKeyFrameA = itsKeyFrames[0];
            aKeyFrameB = itsKeyFrames[1];
        }
        else
        {
            // Finds the first source frame later than the requested time; A is the frame before
            // it.
            for (int i = 1; i < itsKeyFrames.Length; i++)
            {
                TTAnimationKeyFrame aKeyFrame = itsKeyFrames[i];
                if (aKeyFrame.GetTime() > theAnimationTime)
                {
                    aKeyFrameB = aKeyFrame;
                    aKeyFrameA = itsKeyFrames[i-1];
                    // Neighbours for the spline exist only from the third segment on and when a
                    // frame follows B; other segments fall back to a straight Lerp. Example: times
                    // 0..4 and t = 2.5 give pre 1, A 2, B 3, post 4, lerp 0.5.
                    if ((itsKeyFrames.Length - i >= 2) && i > 2)
                    {
                        aKeyFramePost = itsKeyFrames[i + 1];
                        aKeyFramePre = itsKeyFrames[i - 2];
                    }
                    break;
                }
            }
        }

        // A time at or past the last source frame finds no B, so callers must stay below the
        // animation length; the resampling loop does.
        float aTotalAnimationTimeBetweenFrames = aKeyFrameB.GetTime() - aKeyFrameA.GetTime();
        float aLerp = (theAnimationTime - aKeyFrameA.GetTime()) / aTotalAnimationTimeBetweenFrames;

        // Rotation, scale, depth and alpha are always blended linearly; only the position uses the
        // spline.
        Quaternion aRotation = Quaternion.Lerp(aKeyFrameA.itsRotation, aKeyFrameB.itsRotation, aLerp);

        Vector2 aPosition = Vector2.zero;
        if (aKeyFramePre != null && aKeyFramePost != null)
        {
            aPosition = CatmullPointOnCurve(aKeyFramePre.itsPosition, aKeyFrameA.itsPosition, aKeyFrameB.itsPosition, aKeyFramePost.itsPosition, aLerp);
        }
        else
        {
            aPosition = Vector2.Lerp(aKeyFrameA.itsPosition, aKeyFrameB.itsPosition, aLerp);
        }

        float aScale = Mathf.Lerp(aKeyFrameA.itsScale, aKeyFrameB.itsScale, aLerp);
        float aDepth = Mathf.Lerp(aKeyFrameA.itsDepth, aKeyFrameB.itsDepth, aLerp);
        float aAlpha = Mathf.Lerp(aKeyFrameA.itsAlpha, aKeyFrameB.itsAlpha, aLerp);
        TTAnimationKeyFrame anInterpolatedKeyFrame = new TTAnimationKeyFrame(theAnimationTime, aPosition, aRotation, aScale, aDepth, aAlpha);
        return anInterpolatedKeyFrame;
    }

    private bool CheckForFlip(Quaternion theRotationKeyFrame1, Quaternion theRotationKeyFrame2)
    {
        // Compares which side of the XY plane each rotated forward axis points to; an exact zero
        // counts as no flip.
        Vector3 aForward1 = theRotationKeyFrame1 * Vector3.forward;
        Vector3 aForward2 = theRotationKeyFrame2 * Vector3.forward;
        float aDot1 = Vector3.Dot(aForward1, Vector3.forward);
        float aDot2 = Vector3.Dot(aForward2, Vector3.forward);
        if (aDot1 > 0 && aDot2 < 0 || aDot1 < 0 && aDot2 > 0)
        {
            return true;
        }
        return false;
    }

    private void RemoveInterpolationForKeyFrames(List<float> theListOfStartTimes, List<Vector3> theListOfPositions,
        List<Quaternion> theListOfRotations, List<float> theListOfEndTimes)
    {
        for(int i = 0; i < theListOfStartTimes.Count; i++)
        {
            float aStartTime = theListOfStartTimes[i];
            Vector3 aPosition = theListOfPositions[i];
            Quaternion aRotation = theListOfRotations[i];
            float anEndTime = theListOfEndTimes[i];

            for (int j = 0; j < itsKeyFramesOptimizedForward.Length; j++)
            {
                if (j > 0)
                {
                    TTAnimationKeyFrame aKeyFrame = itsKeyFramesOptimizedForward[j];
                    if (aKeyFrame.GetTime() > aStartTime && aKeyFrame.GetTime() < anEndTime)
                    {
                        aKeyFrame.itsPosition = aPosition;
                        aKeyFrame.itsRotation = aRotation;
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Returns a point on a CatmullRom curve based on the magnitude parameter. 0 is
    /// at the specified point while 1 is the point before the end of the segment.
    /// Tweening over multiple segments requires a list of control points.
    /// </summary>
    /// <remarks>
    /// <para>Implementation of Catmull-Rom spline interpolation</para>
    /// </remarks>
    public static Vector2 CatmullPointOnCurve(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t, bool theNormalized = false)
    {
        // Uses the uniform Catmull-Rom weights with the 0.5 factor; they sum to 1 for every t.
        Vector2 position = Vector2.zero;

        //then compute the required point based on this magnitude
        float t1 = ((-t + 2f) * t - 1f) * t * 0.5f;
        // Check: t = 0 gives weights (0, 1, 0, 0), which is p1; t = 1 gives (0, 0, 1, 0), which is
        // p2.
        float t2 = ((3f * t - 5f) * t * t + 2f) * 0.5f;
        float t3 = ((-3f * t + 4f) * t + 1f) * t * 0.5f;
        float t4 = (t - 1f) * t * t * 0.5f;

        position.x = p0.x * t1 + p1.x * t2 + p2.x * t3 + p3.x * t4;
        position.y = p0.y * t1 + p1.y * t2 + p2.y * t3 + p3.y * t4;
        return position;
    }

    public void DrawGizmos(Vector3 theParentPosition)
    {
        // Resampled frames are drawn small; source frames from the second on are drawn large,
        // yellow where a flip lies between consecutive frames.
        if (itsKeyFramesOptimizedForward != null)
        {
            foreach (TTAnimationKeyFrame aKeyFrame in itsKeyFramesOptimizedForward)
            {
                Gizmos.DrawSphere( GetParent().GetTransform().localToWorldMatrix.MultiplyPoint(aKeyFrame.itsPosition), 0.1f);
            }

            Color aColor = Gizmos.color;

            for (int i = 0; i < itsKeyFrames.Length - 1; i++)
            {
                TTAnimationKeyFrame aKeyFrame1 = itsKeyFrames[i];
                TTAnimationKeyFrame aKeyFrame2 = itsKeyFrames[i + 1];

                Vector3 aWorldPosition = GetParent().GetTransform().localToWorldMatrix.MultiplyPoint(aKeyFrame2.itsPosition);

                Gizmos.color = Color.black;
                if (CheckForFlip(aKeyFrame1.itsRotation, aKeyFrame2.itsRotation))
                {
                    Gizmos.color = Color.yellow;
                }
                Gizmos.DrawSphere(aWorldPosition, 0.3f);
            }

            // Restores the previous gizmo colour so that later gizmo drawing is unaffected.
            Gizmos.color = aColor;
        }
    }

    public void SetLinearAnimationStrength(float theStrength)
    {
        itsLinearAnimationStrength = theStrength;
    }

    public float GetLinearAnimationStrength()
    {
        return itsLinearAnimationStrength;
    }

    public void UpdateAnimations()
    {
        // When manual control or pause is on, only outside calls to the time setters move the
        // animation.
        if (!itsManualControlEnabled && !itsPaused)
        {
            ProgressAnimationTime();
        }
    }

    private void ProgressAnimationTime()
    {
        float aLinearAnimationMultiplier = 1;
        if (itsHasLinearAnimation)
        {
            aLinearAnimationMultiplier = itsLinearAnimationStrength;
        }

        // When recording offline and not in real time, time advances by exactly one video frame
        // per update, so the recorded playback rate does not depend on render speed. Example: 30
        // fps gives 1/30 s per update.
        float aDeltaTime = !TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording) && itsData.GetRecording() && itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eNone ? (1f / (float)TTGlobals.GetSettingVideoRecordingFramerate()) : Time.deltaTime;

        // The total speed may make the time go down; Animate wraps negative times back into range.
        itsAnimationTimeCurrent += aDeltaTime * GetAnimationSpeedTotal() * aLinearAnimationMultiplier;

        Animate();
    }

    private bool GetIsClosedLoop()
    {
        return itsKeyFrames[0].IsTheSameAs(itsKeyFrames[itsKeyFrames.Length - 1]);
    }

    private float CalculateCorrectTime(float theTime)
    {
        float anAnimationTime = theTime;
        // Adds whole lengths until the time is not negative, then takes the remainder. Example:
        // length 2, time -4.5 becomes -2.5, then -0.5, then 1.5; time 5 becomes 1.
        while (anAnimationTime < 0)
        {
            anAnimationTime += GetAnimationLength();
        }
        anAnimationTime %= GetAnimationLength();
        return anAnimationTime;
    }

    protected Vector2 RestrictAnimationPosition(Vector3 thePosition)
    {
        // Works in world space so that the wrap uses the universe size; the result goes back into
        // parent-local space.
        Vector2 aWorldPosition = GetParent().GetTransform().localToWorldMatrix.MultiplyPoint(thePosition);
        Vector2 aReturnPosition = aWorldPosition;
        Vector2 anXOffset = new Vector2(itsUniverse.WorldSize.x, 0);
        Vector2 aYOffset = new Vector2(0, itsUniverse.WorldSize.y);

        // At most one axis is shifted, by one world size, per call. Example: width 100 and x = 60
        // gives -40.
        if (aWorldPosition.x < -itsUniverse.WorldSize.x / 2)
        {
            aReturnPosition += anXOffset;
        }
        else if (aWorldPosition.x > itsUniverse.WorldSize.x / 2)
        {
            aReturnPosition -= anXOffset;
        }
        else if (aWorldPosition.y < -itsUniverse.WorldSize.y / 2)
        {
            aReturnPosition += aYOffset;
        }
        else if (aWorldPosition.y > itsUniverse.WorldSize.y / 2)
        {
            aReturnPosition -= aYOffset;
        }

        return GetParent().GetTransform().worldToLocalMatrix.MultiplyPoint(aReturnPosition);
    }

    public void Animate()
    {
        // Wrapping the stored time keeps it bounded, and the sum with the offset is wrapped again.
        itsAnimationTimeCurrent = CalculateCorrectTime(itsAnimationTimeCurrent);

        float anAnimationTime = itsAnimationTimeCurrent + itsAnimationTimeOffset;
        anAnimationTime = CalculateCorrectTime(anAnimationTime);
        float aKeyFrameTime = anAnimationTime * itsFramesPerSecond;

        float aLerp = 0f;
        TTAnimationKeyFrame aPrevKeyFrame, aNextKeyFrame;
        // Index mode assumes evenly spaced frames. Example: time 1.255 at 60 fps gives 75.3, so
        // frames 75 and 76 with lerp 0.3.
        if (!itsIncludeAnimationPauses)
        {
            if (!itsDoCatmullRomInterpolation)
            {
                if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eTransform)
                    || itsAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha)
                    || itsAnimationTypes.Contains(TTAnimation.eAnimationType.eDepth))
                {
                    // @MARK: This does intentionally not work for linear animations!
                    aKeyFrameTime = anAnimationTime / GetAnimationLength() * itsKeyFrames.Length;
                }
            }

            int aLowerIndex = Mathf.FloorToInt(aKeyFrameTime);

            if (aLowerIndex < 0)
            {
                aLowerIndex = 0;
            }

            int anUpperIndex = aLowerIndex + 1;
            // At the last frame the upper index equals the lower one, so there is nothing after it
            // to blend toward.
            if (anUpperIndex > itsKeyFramesOptimizedForward.Length - 1)
            {
                anUpperIndex = itsKeyFramesOptimizedForward.Length - 1;
            }

            aLerp = aKeyFrameTime - aLowerIndex;

            aPrevKeyFrame = itsKeyFramesOptimizedForward[aLowerIndex];
            aNextKeyFrame = itsKeyFramesOptimizedForward[anUpperIndex];
        }
        else
        {
            // Time mode: a linear search from frame 1 for the first frame later than t; past the
            // last frame, the next frame wraps to frame 0.
            var anIndex = 1;
            while (anIndex < itsKeyFramesOptimizedForward.Length &&
                    anAnimationTime >= itsKeyFramesOptimizedForward[anIndex].GetTime())
            {
                anIndex++;
            }

            aPrevKeyFrame = itsKeyFramesOptimizedForward[anIndex - 1];
            aNextKeyFrame = itsKeyFramesOptimizedForward[(anIndex < itsKeyFramesOptimizedForward.Length ? anIndex : 0)];

            var lower = aPrevKeyFrame.GetTime();
            var upper = aNextKeyFrame.GetTime();

            aLerp = (anAnimationTime - lower) / (upper - lower);
        }


        if (itsHasAlphaAnimation)
        {
            float aAlpha = Mathf.Lerp(aPrevKeyFrame.itsAlpha, aNextKeyFrame.itsAlpha, aLerp);

            // Frames that share a time (pauses or flip-adjusted frames) jump straight to the next
            // value instead of blending.
            if (aPrevKeyFrame.GetTime() == aNextKeyFrame.GetTime())
            {
                aAlpha = aNextKeyFrame.itsAlpha;
            }

            SetAlphaLocal(aAlpha);
        }

        if (itsHasTransformAnimation)
        {
            float aScale = Mathf.Lerp(aPrevKeyFrame.itsScale, aNextKeyFrame.itsScale, aLerp);
            Vector3 aPosition = Vector3.Lerp(aPrevKeyFrame.itsPosition, aNextKeyFrame.itsPosition, aLerp);
            Quaternion aRotation = Quaternion.Lerp(aPrevKeyFrame.itsRotation, aNextKeyFrame.itsRotation, aLerp);

            if (aPrevKeyFrame.GetTime() == aNextKeyFrame.GetTime())
            {
                aScale = aNextKeyFrame.itsScale;
                aPosition = aNextKeyFrame.itsPosition;
                aRotation = aNextKeyFrame.itsRotation;
            }
            SetScaleLocal(aScale);
            SetPositionLocal(aPosition);
            SetRotationLocal(aRotation);
        }

        if (itsHasDepthAnimation)
        {
            // Depth is not blended; it steps to the earlier frame's value.
            SetDepth(aPrevKeyFrame.itsDepth);
        }
    }

    private void HandleSettingsChanged(object theObject, TTSetting theSetting)
    {
        // Only the flags change here; the frame arrays built in the constructor stay as they are.
        if (theSetting == TTSetting.IncludeAnimationPauses)
        {
            itsIncludeAnimationPauses = TTGlobals.GetSettingIncludeAnimationPauses();
            return;
        }

        if (theSetting == TTSetting.EnableCatmullRom)
        {
            itsDoCatmullRomInterpolation = TTGlobals.GetSetting(TTSetting.EnableCatmullRom);
            return;
        }
    }

    public override void SetDepthWorld(float theDepth)
    {
        base.SetDepthWorld(theDepth);
    }

    // @MARK: Poolable

    protected override void DestroyStuff()
    {
        // Clears the frame arrays after the base cleanup so a pooled instance holds no frames;
        // GetAnimationLength returns 0 afterwards.
        base.DestroyStuff();
        Array.Clear(itsKeyFrames, 0, itsKeyFrames.Length);
        itsKeyFrames = null;
        Array.Clear(itsKeyFramesOptimizedForward, 0, itsKeyFramesOptimizedForward.Length);
        itsKeyFramesOptimizedForward = null;
    }
}
