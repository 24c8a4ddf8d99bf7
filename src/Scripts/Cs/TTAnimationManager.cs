/*
 * Records keyframe animations for the selected scene-graph root nodes and turns them into draw
 * commands when recording stops. While recording, RecordAnimations and AddKeyFrame append
 * throttled keyframes per root ID into itsAnimations. When the recording status changes, the
 * recording nodes are reset; on stop, SendCurrentAnimation filters out unchanged animations, tags
 * each with its animation types, may close its loop, and stores an animation draw command.
 * RecordLinearTransform builds a three-keyframe straight-line animation from camera-clamped
 * borders and sends it at once. Start must run before any recording call, because it looks up the
 * data, scene graph, time manager and network client those methods use.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

public class TTAnimationManager : KGFObject
{  
    public TTFileIO itsFileIO;
    private TTDataStore itsDataStore;

    private const float itsTimeClick = 0.3f;
    /// <summary>
    /// Minimum seconds between throttled keyframes, equal to 1 / itsFrameRate: 0.05 at the default
    /// rate of 20.
    /// </summary>
    private float itsTimePerFrame;

    private int itsFrameRate = 20;

    /// <summary>
    /// Time.time of the last accepted keyframe per root ID, used by the throttle in AddKeyFrame and
    /// reset to 0 after each send.
    /// </summary>
    private Dictionary<Guid, float> itsTimeAddedLastKeyFrame = new Dictionary<Guid, float>();

    /// <summary>
    /// Time.time when the most recent animation in itsAnimations was created; keyframe times are
    /// measured from it, and it is shared by all objects.
    /// </summary>
    private float itsTimeAnimationStarted = 0f;
    /// <summary>
    /// Animations in progress, keyed by the root ID passed to AddKeyFrame and cleared after each
    /// send.
    /// </summary>
    private Dictionary<Guid, TTAnimation> itsAnimations = new Dictionary<Guid, TTAnimation>();

    /// <summary>
    /// Node flips seen while recording; its parity decides whether a loop may be closed.
    /// </summary>
    private int itsFlipCountDuringAnimation = 0;

    TTData itsData;
    TTSceneGraph itsSceneGraph;
    TTTimeManager itsTimeManager;
    TTNetworkClient itsNetworkClient;

    public TTCameraGraphics itsCameraMain;

    public event Action<object, Guid> EventObjectAnimationStatusChanged;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        // The frame rate is read from settings only once all data has been read.
        itsFileIO.EventFinishedReadingAllData += new Action(FinishedReadingAllData);
    }

    private void FinishedReadingAllData()
    {
        itsFrameRate = TTGlobals.GetSettingsAnimationFrameRate();
        // A setting of 25, for example, gives 0.04 seconds per keyframe.
        itsTimePerFrame = 1.0f / itsFrameRate;
    }

    /// <summary>
    /// Meant to be called repeatedly while recording, and does nothing in any other status;
    /// theForceCreateKeyFrames bypasses the frame throttle in AddKeyFrame.
    /// </summary>
    public void RecordAnimations(bool theForceCreateKeyFrames = false)
    {
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
        {
            var aSceneNodeList = itsSceneGraph.GetSceneGraphRootNodesSelected();
            
            foreach(var aSceneGraphNode in aSceneNodeList)
            {
                var aRecording = aSceneGraphNode.GetNodeRecording();

                var aPos = aRecording.GetPositionLocal();
                var aRotation = aRecording.GetRotationLocal();
                var aScale = aRecording.GetScaleLocal();
                // The transform comes from the node's recording child in local space, but the
                // alpha and the key come from its parent, so the animation is stored under the
                // parent's ID.
                var aAlpha = aRecording.GetParent().GetAlphaLocal();
                var aDepth = aRecording.GetDepth();

                AddKeyFrame(aRecording.GetParent().GetID(), aPos, aRotation, aScale, aAlpha, aDepth, false, theForceCreateKeyFrames);
            }
        }
    }

    /// <summary>
    /// For each selected root, adds three keyframes (the pivot, then the two border points from
    /// CalculateBorders), sends them as a single-type animation and then clears them from
    /// itsAnimations.
    /// </summary>
    public void RecordLinearTransform(Vector2 thePivot, TTAnimation.eAnimationType theAnimationType)
    {
        ResetRecordingNodes();
        var aNodeList = itsSceneGraph.GetSceneGraphRootNodesSelected();

        foreach (var aNode in aNodeList)
        {
            var aRecording = aNode.GetNodeRecording();

            var aPivot = thePivot;

            // A zero pivot means none was given, so the recording node's bounds center is used
            // instead.
            if(aPivot == Vector2.zero)
            {
                aPivot = aRecording.GetBoundsCenter();
            }
            
            // The pivot is converted into the parent's local space, the same space the recorded
            // keyframes use.
            var aPosInGroup = aRecording.GetParent().GetTransform().worldToLocalMatrix.MultiplyPoint(aPivot);

            Vector2 aUniversePosBorderOne, aUniversePosBorderTwo;
            CalculateBorders(aNode, 0f, out aUniversePosBorderOne, out aUniversePosBorderTwo, theAnimationType);

            var aDepth = aRecording.GetDepth();

            // The first keyframe goes through the frame throttle; the two border keyframes ignore
            // it.
            AddKeyFrame(aRecording.GetParent().GetID(), aPosInGroup, Quaternion.identity, 1f, 1f, aDepth, false);
            AddKeyFrame(aRecording.GetParent().GetID(), aUniversePosBorderOne, Quaternion.identity, 1f, 1f, aDepth, true);
            AddKeyFrame(aRecording.GetParent().GetID(), aUniversePosBorderTwo, Quaternion.identity, 1f, 1f, aDepth, true);
        }

        SendAnimationLinearTransform(theAnimationType);

        // Clearing here keeps these frames out of the next recording sent by SendCurrentAnimation.
        itsAnimations.Clear();
    }

    /// <summary>
    /// Fills the two out points with the ends of the visible line through the node, clamped to the
    /// universe and converted into the node's local space; for any type other than horizontal,
    /// vertical or scale, both stay zero. Horizontal example: camera x 8, orthographic size 2.5 and
    /// aspect 2 give a half-width of 5 and a range of 3 to 13; with WorldSize.x 20 the maximum is
    /// clamped to 10, giving world points (3, y) and (10, y).
    /// </summary>
    private void CalculateBorders(TTSceneGraphNode theNode, float aDepth, out Vector2 theUniverseBorderOne, out Vector2 theUniverseBorderTwo, TTAnimation.eAnimationType theAnimationType)
    {
        var aCameraGraphics = KGFAccessor.GetObject<TTCameraManager>().GetCameraGraphics();
        var aCameraPosition = aCameraGraphics.transform.position;
        var aCameraSize = aCameraGraphics.GetOrthographicSize();
        // Orthographic size is half the view height, so multiplying by the aspect gives half the
        // view width.
        var aCameraWidth = aCameraSize * aCameraGraphics.GetCamera().aspect;

        var aUniverse = KGFAccessor.GetObject<TTUniverse>();

        theUniverseBorderOne = Vector2.zero;
        theUniverseBorderTwo = Vector2.zero;

        if (theAnimationType == TTAnimation.eAnimationType.eLinearTransformHorizontal)
        {
            var aMaxUniverseHorizontal = aUniverse.WorldSize.x / 2.0f;

            var aCameraHorizontalMax = aCameraPosition.x + aCameraWidth;
            if (aCameraHorizontalMax > aMaxUniverseHorizontal)
            {
                aCameraHorizontalMax = aMaxUniverseHorizontal;
            }

            var aCameraHorizontalMin = aCameraPosition.x - aCameraWidth;
            if (aCameraHorizontalMin < -aMaxUniverseHorizontal)
            {
                aCameraHorizontalMin = -aMaxUniverseHorizontal;
            }

            // The node's current world y is kept, so the line runs horizontally through the node.
            var aY = theNode.GetTransform().position.y;

            var aPointWorldMin = new Vector3(aCameraHorizontalMin, aY, aDepth);
            theUniverseBorderOne = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(aPointWorldMin);

            var aPointWorldMax = new Vector3(aCameraHorizontalMax, aY, aDepth);
            theUniverseBorderTwo = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(aPointWorldMax);

            return;
        }
        else if(theAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical || theAnimationType == TTAnimation.eAnimationType.eLinearTransformScale)
        {
            var aMaxUniverseVertical = aUniverse.WorldSize.y / 2.0f;

            var aCameraVerticalMax = aCameraPosition.y + aCameraSize;
            if (aCameraVerticalMax > aMaxUniverseVertical)
            {
                aCameraVerticalMax = aMaxUniverseVertical;
            }

            var aCameraVerticalMin = aCameraPosition.y - aCameraSize;
            if (aCameraVerticalMin < -aMaxUniverseVertical)
            {
                aCameraVerticalMin = -aMaxUniverseVertical;
            }

            // The node's current world x is kept, so the line runs vertically through the node.
            var aX = theNode.GetTransform().position.x;
            var aPointWorldMin = new Vector3(aX, aCameraVerticalMin, aDepth);
            theUniverseBorderOne = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(aPointWorldMin);

            var aPointWorldMax = new Vector3(aX, aCameraVerticalMax, aDepth);
            theUniverseBorderTwo = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(aPointWorldMax);
        }
    }
    /// <summary>
    /// On stop (status eNone), the recording nodes are reset and the collected animation is sent;
    /// on any other change they are only reset. Clearing itsAnimations and the flip count must come
    /// after the send, which reads both.
    /// </summary>
    private void HandleRecordAnimationChanged()
    {
        if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eNone)
        {
            ResetRecordingNodes();

            SendCurrentAnimation();
        }
        else
        {
            ResetRecordingNodes();
        }

        itsAnimations.Clear();

        itsFlipCountDuringAnimation = 0;
    }
    public void DeleteLastAnimation()
    {
        // Iterates over a copy of the selection, so changes to the selection during the deletes do
        // not affect the loop.
        var aSelectedRoots = new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodesSelected());

        foreach(var aSelectedRoot in aSelectedRoots)
        {
            var aAnimations = aSelectedRoot.GetNodeAnimations();
            itsData.DeleteAnimation(aAnimations.GetNodeID());
        }
    }

    /// <summary>
    /// Puts each selected root's recording node back to an identity transform and sends a transform
    /// sync for it over the network.
    /// </summary>
    private void ResetRecordingNodes()
    {
        var aNodesRecording = itsSceneGraph.GetSceneGraphRootNodesSelected();

        foreach (var aNode in aNodesRecording)
        {
            var aRecording = aNode.GetNodeRecording();

            aRecording.SetTransformToIdentity();
            itsNetworkClient.SendNodeSyncTransform(aRecording, true);
        }
    }
    /// <summary>
    /// Sets each selected root's recording parent back to alpha 1 and queues an alpha sync for it.
    /// </summary>
    private void ResetAlpha()
    {
        var aNodesRecording = itsSceneGraph.GetSceneGraphRootNodesSelected();

        foreach (var aNode in aNodesRecording)
        {
            var aRecording = aNode.GetNodeRecording();

            aRecording.GetParent().SetAlphaLocal(1.0f);
            itsNetworkClient.EnqueueNodeSyncAlpha(aRecording.GetParent());
        }
    }

    private void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventRecordingAnimationStatusChanged += new Action(HandleRecordAnimationChanged);
        itsData.EventAnimationDelete += new Action<Guid>(HandleSetAnimationDelete);
        itsData.EventNodeFlip += new Action(HandleEventNodeFlip);

        itsDataStore = KGFAccessor.GetObject<TTDataStore>();

        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsTimeManager = KGFAccessor.GetObject<TTTimeManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();

        // Uses the default rate of 20 here; if the settings were already read, itsFrameRate
        // already holds the setting, and the result matches FinishedReadingAllData.
        itsTimePerFrame = 1.0f / itsFrameRate;
    }

    /// <summary>
    /// Bends the recorded path so its end meets its start, then appends a closing keyframe equal to
    /// the first. The first-minus-last difference is spread linearly: with 5 keyframes, frame i is
    /// shifted by i/4 of it, so frame 4 gets the full difference and lands on the first frame's
    /// position, scale and alpha. Nothing changes with fewer than 2 keyframes or with an odd flip
    /// count.
    /// </summary>
    private void CloseAnimationLoop(TTAnimation theAnimation)
    {
        if (theAnimation.itsKeyFrames.Count < 2)
        {
            return;
        }
        if (itsFlipCountDuringAnimation % 2 != 0)
        {
            return;
        }

        var aFirstKeyFrame = theAnimation.itsKeyFrames[0];
        var aLastKeyFrame = theAnimation.itsKeyFrames[theAnimation.itsKeyFrames.Count - 1];

        var aPosDiff = aFirstKeyFrame.itsPosition - aLastKeyFrame.itsPosition;
        var aScaleDiff = aFirstKeyFrame.itsScale - aLastKeyFrame.itsScale;
        var aAlphaDiff = aFirstKeyFrame.itsAlpha - aLastKeyFrame.itsAlpha;
        // Rotations are compared by where they point Vector2.right, and the turn between the two
        // directions is blended in with the same fraction as the other values.
        var aFirstKeyFrameDirection = (Vector2)(aFirstKeyFrame.itsRotation * Vector2.right);
        var aLastKeyFrameDirection = (Vector2)(aLastKeyFrame.itsRotation * Vector2.right);
        var aRotationDirectionDiff = Quaternion.FromToRotation(aLastKeyFrameDirection, aFirstKeyFrameDirection);

        for (int i = 1; i < theAnimation.itsKeyFrames.Count; i++)
        {
            var aLerp = (float)i / (float)(theAnimation.itsKeyFrames.Count - 1);
            theAnimation.itsKeyFrames[i].itsPosition += (aPosDiff) * aLerp;
            theAnimation.itsKeyFrames[i].itsRotation *= Quaternion.Lerp(Quaternion.identity, aRotationDirectionDiff, aLerp);
            theAnimation.itsKeyFrames[i].itsScale += (aScaleDiff) * aLerp;
            theAnimation.itsKeyFrames[i].itsAlpha += (aAlphaDiff) * aLerp;
        }

        // The closing frame reuses the last frame's time, so it adds no extra duration.
        var aCloseKeyFrame = new TTKeyFrame(aLastKeyFrame.GetTime(), aFirstKeyFrame.itsPosition, aFirstKeyFrame.itsRotation, aFirstKeyFrame.itsScale, 
                                            aFirstKeyFrame.itsDepth, aFirstKeyFrame.itsAlpha);
        theAnimation.AddKeyFrame(aCloseKeyFrame);
    }
    /// <summary>
    /// Compares each keyframe with the next, and the last with the first, adding every type
    /// IsSameAs reports to the animation. With keyframes A, B and C, the pairs are A-B, B-C and
    /// C-A.
    /// </summary>
    private void DetermineAnimationTypes(TTAnimation theAnimation)
    {
        var aAnimationTypes = new List<TTAnimation.eAnimationType>();

        for (int aIndex = 0; aIndex < theAnimation.itsKeyFrames.Count; aIndex++)
        {
            int aIndex2 = aIndex + 1;

            if (aIndex2 == theAnimation.itsKeyFrames.Count)
            {
                aIndex2 = 0;
            }

            var aKeyFrame1 = theAnimation.itsKeyFrames[aIndex];
            var aKeyFrame2 = theAnimation.itsKeyFrames[aIndex2];

            aKeyFrame1.IsSameAs(aKeyFrame2, aAnimationTypes);
        }

        foreach(var aType in aAnimationTypes)
        {
            theAnimation.AddAnimationType(aType);
        }
    }

    /// <summary>
    /// Marks leading frames that equal their successor until the first differing frame, removes the
    /// marked frames, and shifts every time back by the gap. Example: times 0, 0.05, 0.10, 0.15
    /// with frame 0 equal to frame 1 and frame 1 differing from frame 2; frame 0 is removed and
    /// 0.05 is subtracted, so the rest start at 0. The type list here is scratch and is discarded.
    /// </summary>
    private void RemoveIdleFramesAtBeginning(TTAnimation theAnimation)
    {
        float aTimeOfFirstKeyFrame = theAnimation.itsKeyFrames[0].GetTime();
        float aTimeOfSecondKeyFrame = 0f;
        var aIndicesToRemove = new List<TTKeyFrame>();
        var aAnimationTypes = new List<TTAnimation.eAnimationType>();

        for (int aIndex = 0; aIndex < theAnimation.itsKeyFrames.Count; aIndex++)
        {
            int aIndex2 = aIndex + 1;

            if (aIndex2 == theAnimation.itsKeyFrames.Count)
            {
                aIndex2 = 0;
            }

            var aKeyFrame1 = theAnimation.itsKeyFrames[aIndex];
            var aKeyFrame2 = theAnimation.itsKeyFrames[aIndex2];

            if(aKeyFrame1.IsSameAs(aKeyFrame2, aAnimationTypes))
            {
                if(aTimeOfSecondKeyFrame == 0f)
                {
                    aIndicesToRemove.Add(aKeyFrame1);
                }
            }
            else
            {
                if(aTimeOfSecondKeyFrame == 0f)
                {
                    aTimeOfSecondKeyFrame = aKeyFrame1.GetTime();
                }
            }
        }

        foreach(var aKeyFrame in aIndicesToRemove)
        {
            theAnimation.itsKeyFrames.Remove(aKeyFrame);
        }

        float aAmountToSubtractFromTime = aTimeOfSecondKeyFrame - aTimeOfFirstKeyFrame;

        foreach (var aKeyFrame in theAnimation.itsKeyFrames)
        {
            aKeyFrame.SetTime(aKeyFrame.GetTime() - aAmountToSubtractFromTime);
        }
    }

    /// <summary>
    /// Appends a placeholder keyframe, timed from itsTimeAnimationStarted with identity transform,
    /// depth 0 and alpha 1, and returns it for the caller to overwrite. An object's first keyframe
    /// also creates its TTAnimation from the node's current global transform and alpha and raises
    /// EventObjectAnimationStatusChanged.
    /// </summary>
    private TTKeyFrame CreateKeyFrame(Guid theObjectID)
    {
        if (itsAnimations.ContainsKey(theObjectID) == false)
        {
            var aNodeSelected = itsSceneGraph.GetSceneGraphNode(theObjectID);

            itsAnimations[theObjectID] = new TTAnimation(aNodeSelected.GetPositionGlobal(), 
                                                         aNodeSelected.GetRotationGlobal(), aNodeSelected.GetScaleGlobal(), 
                                                         aNodeSelected.GetAlphaGlobal());

            // This start time is shared, so starting a second object's animation moves the time
            // origin for later keyframes of the first.
            itsTimeAnimationStarted = Time.time;

            EventObjectAnimationStatusChanged?.Invoke(this, theObjectID);
        }
        
        var aPosition = Vector2.zero;
        var aTime = Time.time - itsTimeAnimationStarted;
        var aScale = 1f;
        var aRotate = Quaternion.identity;
        var aDepth = 0f;
        var aAlpha = 1f;
        var aKeyFrame = new TTKeyFrame(aTime, aPosition, aRotate, aScale, aDepth, aAlpha);
        itsAnimations[theObjectID].AddKeyFrame(aKeyFrame);

        return itsAnimations[theObjectID].GetKeyFrameLast();
    }
    /// <summary>
    /// Keeps only animations in which at least one keyframe differs from the one before it in
    /// alpha, position, rotation, scale or depth; single-keyframe and motionless recordings are
    /// dropped. The kept entries go into a new dictionary that replaces itsAnimations.
    /// </summary>
    private void FilterEmptyAnimations()
    {
        Dictionary<Guid, TTAnimation> aAnimations = new Dictionary<Guid, TTAnimation>();

        if (itsAnimations.Count > 0)
        {
            foreach(var aAnimationsKey in itsAnimations.Keys)
            {
                TTKeyFrame aPrevKeyFrame = null;

                foreach(var aKeyFrame in itsAnimations[aAnimationsKey].itsKeyFrames)
                {
                    if (aPrevKeyFrame != null)
                    {
                        if (aKeyFrame.itsAlpha != aPrevKeyFrame.itsAlpha || aKeyFrame.itsPosition != aPrevKeyFrame.itsPosition ||
                            aKeyFrame.itsRotation != aPrevKeyFrame.itsRotation || aKeyFrame.itsScale != aPrevKeyFrame.itsScale ||
                            aKeyFrame.itsDepth != aPrevKeyFrame.itsDepth)
                        {
                            aAnimations.Add(aAnimationsKey, itsAnimations[aAnimationsKey]);
                            break;
                        }
                    }

                    aPrevKeyFrame = aKeyFrame;
                }
            }
        }

        itsAnimations = aAnimations;
    }

    /// <summary>
    /// Turns each kept animation with at least 3 keyframes into an animation-add draw command,
    /// stamped with the time manager's time and a new GUID. Shorter animations are skipped, but
    /// their throttle times are still reset at the end.
    /// </summary>
    private void SendCurrentAnimation()
    {
        FilterEmptyAnimations();

        if (itsAnimations.Count > 0)
        {
            var aTimeAnimationSent = itsTimeManager.GetTime();
            List<TTKeyFrame> aKeyFrames = new List<TTKeyFrame>();

            var aPaintIndicator = KGFAccessor.GetObject<TTGuiWorkspaceCrosshair>();

            var aLastCrossHairWasMatching = aPaintIndicator.GetWasCrossHairMatching();
            var aCrosshairLeavedMatchAtLeastOnce = aPaintIndicator.GetCrosshairLeavedMatchAtLeastOnce();

            foreach (var aAnimationsKey in itsAnimations.Keys)
            {
                // This is the animation's own list, so a closing keyframe appended by
                // CloseAnimationLoop is included in the ToArray below.
                aKeyFrames = itsAnimations[aAnimationsKey].itsKeyFrames;

                if (aKeyFrames.Count >= 3)
                {
                    // Types are determined before any loop closing, from the keyframes as
                    // recorded.
                    DetermineAnimationTypes(itsAnimations[aAnimationsKey]);

                    var aTimeOfNewStart = 0f;

                    // The loop is closed only when the crosshair last matched; after flips, the
                    // crosshair must also have left the match at least once, and
                    // CloseAnimationLoop still refuses an odd flip count.
                    if (aLastCrossHairWasMatching)
                    {
                        if (itsFlipCountDuringAnimation == 0)
                        {
                            CloseAnimationLoop(itsAnimations[aAnimationsKey]);
                        }
                        else
                        {
                            if (aCrosshairLeavedMatchAtLeastOnce)
                            {
                                CloseAnimationLoop(itsAnimations[aAnimationsKey]);
                            }
                        }
                    }
                    var aAnimationTypes = itsAnimations[aAnimationsKey].GetAnimationTypes();
                    // When alpha is animated, the selected roots' recording parents are set back
                    // to alpha 1 and synced before the command is stored.
                    if (aAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha))
                    {
                        ResetAlpha();
                    }

                    var aKeyframeIdentifier = Guid.NewGuid();

                    TTDrawCommandAnimationAdd aAddAnimation = new TTDrawCommandAnimationAdd();
                    aAddAnimation.Init(aAnimationsKey,
                                   aKeyframeIdentifier,
                                   aAnimationTypes,
                                   aTimeAnimationSent,
                                   aKeyFrames.ToArray(),
                                   aTimeOfNewStart,
                                   0f,
                                   false,
                                   1f,
                                   0f);

                    itsDataStore.AddDrawCommand(aAddAnimation, false, true, false);
                }
            }
            // Reset once per send, and only when there was something to send.
            aPaintIndicator.SetWasCrossHairMatching(false);
        }

        // Zeroing the per-root last times lets the first keyframe of the next recording pass the
        // throttle as soon as Time.time exceeds one frame period.
        itsTimeAnimationStarted = 0f;

        foreach (var aAnimationsKey in itsAnimations.Keys)
        {
            itsTimeAddedLastKeyFrame[aAnimationsKey] = 0f;
        }
    }

    /// <summary>
    /// Returns the time of the keyframe closest to the given position, or 0 for an empty list.
    /// Keyframe positions become Vector3 with z 0, and only a strictly smaller distance replaces
    /// the best, so ties keep the earlier keyframe.
    /// </summary>
    private float GetTimeOfKeyframeNearestToEndPositionBeforeClosing(List<TTKeyFrame> theKeyFrames, Vector3 aPositionOfKeyFrameBeforeClosing)
    {
        var aMinDiff = float.MaxValue;
        float aTimeOfKeyFireNearestToCLosing = 0f;

        foreach (var aKeyFrame in theKeyFrames)
        {
            var aDiff = Vector3.Distance(aPositionOfKeyFrameBeforeClosing, aKeyFrame.itsPosition);

            if (aDiff < aMinDiff)
            {
                aMinDiff = aDiff;
                aTimeOfKeyFireNearestToCLosing = aKeyFrame.GetTime();
            }
        }

        return aTimeOfKeyFireNearestToCLosing;
    }

    /// <summary>
    /// Sends every animation in itsAnimations as it stands, tagged with only the given type and
    /// stamped with Time.time, without filtering or loop closing.
    /// </summary>
    public void SendAnimationLinearTransform(TTAnimation.eAnimationType theAnimationType)
    {
        foreach (var aAnimationsKey in itsAnimations.Keys)
        {
            var aKeyFrames = itsAnimations[aAnimationsKey].itsKeyFrames;
            var aTime = Time.time;

            var aKeyframeIdentifier = Guid.NewGuid();

            var aAnimationTypes = new List<TTAnimation.eAnimationType>();
            aAnimationTypes.Add(theAnimationType);

            TTDrawCommandAnimationAdd aAddAnimation = new TTDrawCommandAnimationAdd();
            aAddAnimation.Init(aAnimationsKey,
                           aKeyframeIdentifier,
                           aAnimationTypes,
                           aTime,
                           aKeyFrames.ToArray(),
                           0f,
                           0f,
                           false,
                           1,
                           0f);

            itsDataStore.AddDrawCommand(aAddAnimation, false, true, false);
        }
    }

    /// <summary>
    /// Throttled per root: a keyframe is added only when Time.time is past the root's last keyframe
    /// time plus itsTimePerFrame, or when either flag is set. With a last time of 1.00 and 0.05 per
    /// frame, a call at 1.03 is dropped and one at 1.06 adds a keyframe and stores 1.06. A root
    /// with no entry counts as a last time of 0.
    /// </summary>
    public void AddKeyFrame(Guid theRootID, Vector2 thePosition, Quaternion theRotation, float theScale, float theAlpha, float theDepth, bool theIgnoreTime = false, bool theForceCreateKeyFrames = false)
    {
        float aTimeLastKeyFrame = 0f;

        if (itsTimeAddedLastKeyFrame.ContainsKey(theRootID))
        {
            aTimeLastKeyFrame = itsTimeAddedLastKeyFrame[theRootID];
        }

        if (Time.time > (aTimeLastKeyFrame + itsTimePerFrame) || theIgnoreTime || theForceCreateKeyFrames)
        {
            var aKeyFrame = CreateKeyFrame(theRootID);
            aKeyFrame.itsPosition = thePosition;
            aKeyFrame.itsRotation = theRotation;
            aKeyFrame.itsScale = theScale;
            aKeyFrame.itsAlpha = theAlpha;
            aKeyFrame.itsDepth = theDepth;

            if (theIgnoreTime)
            {
                // Ignoring time advances the stored time by one frame period from its previous
                // value instead of jumping to the current time.
                itsTimeAddedLastKeyFrame[theRootID] = aTimeLastKeyFrame + itsTimePerFrame;
            }
            else
            {
                itsTimeAddedLastKeyFrame[theRootID] = Time.time;
            }
        }
    }

    public TTAnimation GetAnimation(Guid theObjectID)
    {
        return itsAnimations[theObjectID];
    }

    /// <summary>
    /// Queues a delete draw command for the node's animation, then syncs the node's transform over
    /// the network.
    /// </summary>
    private void HandleSetAnimationDelete(Guid theNodeID)
    {
        var aDrawDeleteAnimationCommand = new TTDrawCommandAnimationDelete();
        aDrawDeleteAnimationCommand.Init(theNodeID);
        itsDataStore.AddDrawCommand(aDrawDeleteAnimationCommand, false, true, false);

        var aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        itsNetworkClient.SendNodeSyncTransform(aNode, true);
    }

    private void HandleEventNodeFlip()
    {
        // Flips outside recording are not counted.
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
        {
            itsFlipCountDuringAnimation += 1;
        }
    }

    /// <summary>
    /// For each node, first moves it to the global transform held by its animation container, then
    /// queues one delete command and one transform sync per animation it holds. Finally passes the
    /// same node list to theHandlerReady, if one is given.
    /// </summary>
    public void ClearAnimationsAll(List<TTSceneGraphNode> theNodes, Action<List<TTSceneGraphNode>> theHandlerReady, int theNumberDelete = 10000)
    {
        foreach (var aNode in theNodes)
        {
            var aAnimationContainer = aNode.GetNodeAnimations();

            var aPosition = aAnimationContainer.GetPositionGlobal();
            var aRotation = aAnimationContainer.GetRotationGlobal();
            var aScale = aAnimationContainer.GetScaleGlobal();

            var aValidNodeFound = itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording;

            aNode.SetTransformGlobal(aPosition, aRotation, aScale, aValidNodeFound);

            // A copy of the animation list is iterated, so changes to the container during the
            // deletes do not affect the loop.
            var aAnimations = new List<TTSceneGraphAnimation>(aAnimationContainer.GetAnimations());

            foreach (var aAnimation in aAnimations)
            {
                var aDrawDeleteAnimationCommand = new TTDrawCommandAnimationDelete(true);
                // Each delete command names only the node, not a particular animation.
                aDrawDeleteAnimationCommand.Init(aNode.GetID());
                itsDataStore.AddDrawCommand(aDrawDeleteAnimationCommand, false, true, false);

                itsNetworkClient.SendNodeSyncTransform(aNode, true);
            }

        }

        theHandlerReady?.Invoke(theNodes);
    }
}
