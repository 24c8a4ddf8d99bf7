/*
 * Lets the user move, rotate and scale the selected root nodes in animation mode by dragging on
 * the workspace. For two fingers, an empty child "dummy" transform is made for each selected node
 * under the shared itsTransformer. The transformer is then placed at the first finger's world
 * point and turned along the line between the two fingers, and each drag copies the dummies' world
 * poses back onto their nodes. One finger moves the nodes directly by the pointer's world delta.
 * Every change is queued for network sync, and while recording is running the nodes' recording
 * nodes are used instead of the nodes themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// This class handles all the transforms in the workspace

public class TTGuiWorkspaceTransform : TTGuiGestureHandler
{
    // Variables

    public static float itsMinObjectSize = .05f;

    /// <summary>
    /// These references are all resolved once in Start through KGFAccessor and are used by every
    /// gesture handler below.
    /// </summary>
    private TTData itsData;
    private TTSceneGraph itsSceneGraph;
    private TTCameraGraphics itsCameraGraphics;
    private TTUniverse itsUniverse;
    private TTAnimationManager itsAnimationManager;
    private TTNetworkClient itsNetworkClient;

    // For transforming with one finger
    private bool itsOneFingerTransformEnabled = true;

    // The transformer transform
    public Transform itsTransformer;

    // The dummy transforms for the selected scenegraphnodes
    // Child transforms to itsTransformer
    // Create itsDummyTransforms when starting a manipulation
    // Delete itsDummyTransforms when stopping a manipulation
    private Dictionary<TTSceneGraphNode, Transform> itsDummyTransforms = new Dictionary<TTSceneGraphNode, Transform>();

    // Setup
    private void Start()
    {
        //---
        // Setup access
        //---

        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsData = KGFAccessor.GetObject<TTData>();
        // Starting or stopping recording rebuilds or clears the dummies, so they always refer to
        // the nodes that are really being moved.
        itsData.EventRecordingAnimationStatusChanged += HandleRecordingAnimationStatusChanged;
        // The end of a zoom is handled by HandleEventTagtoolEnd, which realigns the transformer
        // and rebuilds the dummies for the camera view after the zoom.
        itsData.EventZoomEnd += HandleEventTagtoolEnd;
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsCameraGraphics = itsCameraManager.GetCameraGraphics();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();

        // Setup default variables
        itsTransformer.name = "transformer";

        // Other inits
        InitTransformer();
    }

    // One finger transform
    public void SetOneFingerTransformEnabled(bool theEnabled)
    {
        // When false, OnDrag ignores single-pointer drags, and only the two-finger move, rotate
        // and scale path stays active.
        itsOneFingerTransformEnabled = theEnabled;
    }
    
    // Reset transformer after eventTagtool ends
    private void HandleEventTagtoolEnd(PointerEventData theData)
    {
        // With no active root nodes there is nothing to realign, so the transformer and the
        // dummies are left as they are.
        if (itsSceneGraph.GetSceneGraphRootNodesActive().Count != 0)
        {
            ApplyPositionAndRotation();
            RecreateDummyTransforms();
        }
    }

    // Tapping flips the objects
    public override void OnTap(PointerEventData theData)
    {
        // Standard gesture handling
        base.OnTap(theData);

        // A tap with three pointers down in animation mode flips the node; other pointer counts
        // and GUI modes only get the base gesture handling.
        if (GetPointerCount() == 3 && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsData.FlipNode();
        }
    }
    
    // Called by OnPointerDown in parent
    public override void OnPointerDown(PointerEventData theData)
    {
        // Standard gesture handling
        base.OnPointerDown(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // The transformer is positioned before the dummies are made, so each dummy is parented at
        // its node's current world pose relative to the fingers' start position and then follows
        // the transformer rigidly.
        if (!itsData.GetSelectActive() && !itsData.GetZoomActive() && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            // Calculate position and rotation
            ApplyPositionAndRotation();
            CreateDummyTransforms();
        }
    }
   
    // Clears itsDummyTransforms
    private void DeleteDummyTransforms()
    {
        // Destroy transforms and let them be cleaned up
        foreach (var myNode in itsDummyTransforms.Keys)
        {
            // Each dummy GameObject is destroyed, not only the Transform, so that no empty objects
            // stay under itsTransformer.
            Destroy(itsDummyTransforms[myNode].gameObject);
        }

        // Clear itsDummyTransforms
        itsDummyTransforms.Clear();
    }
    
    // HandleEventRecordingModeStatus
    private void HandleRecordingAnimationStatusChanged()
    {
        // Only the eRecording state rebuilds the dummies; every other status, including linear
        // recording, clears them.
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
        {
            CreateDummyTransforms();
        }
        else
        {
            DeleteDummyTransforms();
        }
    }

    // Used for renumbering of recorded nodes
    public void RecreateDummyTransforms()
    {
        // Rebuilding picks up the current selection and, while recording, the current recording
        // nodes.
        CreateDummyTransforms();
    }

    // Create dummy transforms for selected nodes
    private void CreateDummyTransforms()
    {
        // Clear itsDummyTransforms
        DeleteDummyTransforms();

        // Any dummies from an earlier gesture are removed first, so the dictionary holds exactly
        // one entry per selected root node.
        foreach (var myNode in itsSceneGraph.GetSceneGraphRootNodesSelected())
        {
            var myNodeToUse = myNode;

            // Use recording node when necessary
            if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
            {
                // While recording, the key becomes the recording node, so AdaptDummyTransforms
                // writes to the node being recorded rather than to the original.
                myNodeToUse = myNodeToUse.GetNodeRecording();
            }

            var myTransformOrig = myNodeToUse.GetTransform();
            // The dummy copies the node's world position, rotation and scale before SetParent;
            // SetParent keeps the world pose by default, so the dummy starts exactly on top of the
            // node.
            var myTransformDummy = new GameObject("dummytransform: " + myNodeToUse.GetID()).transform;
            myTransformDummy.position = myTransformOrig.position;
            myTransformDummy.rotation = myTransformOrig.rotation;
            myTransformDummy.localScale = myTransformOrig.localScale;
            myTransformDummy.SetParent(itsTransformer);

            // Add to Dictionary
            itsDummyTransforms.Add(myNodeToUse, myTransformDummy);
        }
    }

    // PointerUp
    public override void OnPointerUp(PointerEventData theData)
    {
        // Standard gesture handling
        base.OnPointerUp(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // Recalculate the transforms after removal of multiple fingers
        if (itsPointerIDs.Count == 1)
        {
            // When only one pointer is left, the transformer returns to identity, so the scale
            // multiplied by ApplyScale does not carry into the next two-finger gesture.
            InitTransformer();
        }
    }

    // Apply position and rotation
    private void ApplyPositionAndRotation()
    {
        // Runs only with exactly two pointers; with any other count the transformer is not moved.
        if (itsPointerIDs.Count == 2)
        {
            var myPointer0 = itsPointerPositions[itsPointerIDs[0]];
            var myPointer1 = itsPointerPositions[itsPointerIDs[1]];

            var myTouchPointZero = itsCameraGraphics.ScreenPointToWorld(myPointer0);
            var myTouchPointOne = itsCameraGraphics.ScreenPointToWorld(myPointer1);

            // Both points are flattened to z = 0, so the rotation is worked out in the screen
            // plane only.
            myTouchPointZero.z = 0;
            myTouchPointOne.z = 0;

            var mySelectedVector = myTouchPointOne - myTouchPointZero;
            mySelectedVector.Normalize();

            // Get angle in degrees
            var myAngle = Vector3.Angle(Vector3.up, mySelectedVector);

            if (mySelectedVector.x > 0)
            {
                myAngle *= -1;
            }

            // Set position of handlePivot
            itsTransformer.position = myTouchPointZero;
            itsTransformer.eulerAngles = new Vector3(0, 0, myAngle);
        }
    }

    /// <summary>
    /// Writes each dummy's world position and rotation back to its node and queues a sync; scale is
    /// not copied here because ApplyScale sets node scales itself.
    /// </summary>
    private void AdaptDummyTransforms()
    {
        // Update transforms of scenegraphnodes with transforms
        foreach (KeyValuePair<TTSceneGraphNode, Transform> myEntry in itsDummyTransforms)
        {
            TTSceneGraphNode myNode = myEntry.Key;
            Transform myTransform = myEntry.Value;

            myNode.SetPositionGlobal(myTransform.position);
            myNode.SetRotationGlobal(myTransform.rotation);
            itsNetworkClient.EnqueueNodeSyncTransform(myNode);
        }
    }

    // Apply scale gesture
    private void ApplyScale(PointerEventData theData)
    {
        // Invert data
        var myDataID = theData.pointerId;
        // The moving pointer's previous screen position is rebuilt as position minus delta, so the
        // factor reflects only this drag step.
        var myData = theData.position;
        var myPreviousData = myData - theData.delta;

        // Get the other finger's position
        var myOtherData = itsPointerPositions[itsPointerIDs[0]];

        // The other finger is whichever of the first two pointer IDs is not the one that caused
        // this event.
        if (myDataID == itsPointerIDs[0])
        {
            myOtherData = itsPointerPositions[itsPointerIDs[1]];
        }

        // Calculate distance from the most recently changed other data
        var myPreviousDistance = Vector2.Distance(myPreviousData, myOtherData);
        // Scale factor is the new finger distance over the old one: 100 px apart before and 120 px
        // now gives 1.2.
        var myScaleFactor = Vector2.Distance(myData, myOtherData) / myPreviousDistance;

        float myScaleMax = float.MaxValue;
        float myScaleMin = float.MinValue;
        var mySelectedEntities = itsSceneGraph.GetSceneGraphRootNodesActive();

        // The starting values above are replaced by the limits from GetMinMaxScale, which depend
        // on the active root nodes' bounds.
        GetMinMaxScale(mySelectedEntities, out myScaleMin, out myScaleMax);

        if (myScaleFactor < myScaleMin)
        {
            myScaleFactor = myScaleMin;
        }

        if (myScaleFactor > myScaleMax)
        {
            myScaleFactor = myScaleMax;
        }
        
        if (myScaleFactor < 0)
        {
            Debug.Log("scale factor smaller than 0!!: " + myScaleMin + "/" + myScaleMax);
        }
        
        // Scaling the transformer also moves the dummies' positions toward or away from the pivot
        // finger, while each node's own scale is multiplied by the same factor in the loop below.
        itsTransformer.localScale *= myScaleFactor;

        // Update scales of dummy transforms dependent on scale reset and multiplication
        foreach (KeyValuePair<TTSceneGraphNode, Transform> myEntry in itsDummyTransforms)
        {
            TTSceneGraphNode myNode = myEntry.Key;
            var myScale = myNode.GetScaleLocal() * myScaleFactor;
            myNode.SetScaleLocal(myScale);
        }
    }

    // Reset the transformer
    private void InitTransformer()
    {
        // Puts the transformer back at its parent's origin with no rotation and unit scale.
        itsTransformer.localPosition = Vector3.zero;
        itsTransformer.localRotation = Quaternion.identity;
        itsTransformer.localScale = Vector3.one;
    }

    // Called by OnDrag in parent
    public override void OnDrag(PointerEventData theData)
    {
        // Standard gesture handling
        base.OnDrag(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // Only react to it when there is some content
        if ((itsSceneGraph.GetSceneGraphRootNodesActive().Count != 0)
            && itsSceneGraph.GetCountOfFreezedSelectedNodes() == 0 // try and do animation transforms within recording                                                              
            && !itsData.GetSelectActive()
            && !itsData.GetZoomActive()
            && itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eRecordingLinear // try and do animation transforms within recording
            && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            // One pointer moves the nodes, two pointers move, rotate and scale them; any other
            // pointer count changes no transform but still reaches RecordAnimations.
            if (itsPointerIDs.Count == 1 && itsOneFingerTransformEnabled)
            {
                DoOneFingerTransform();
            }
            else if (itsPointerIDs.Count == 2)
            {
                // Calculate position and rotation
                ApplyPositionAndRotation();

                // Calculate scaling
                ApplyScale(theData);

                // Update the transforms
                AdaptDummyTransforms();
            }
            // record animations after transform
            itsAnimationManager.RecordAnimations(theForceCreateKeyFrames: false);
        }
    }

    /// <summary>
    /// Returns the length of the total delta of the first entry the dictionary enumerates, or 0
    /// when no pointer is tracked.
    /// </summary>
    public float GetPointerTotalDelta()
    {
        if (itsPointerTotalDeltas.Count != 0)
        {
            foreach (var myEntry in itsPointerTotalDeltas)
            {
                // Get the first value
                var myValue = myEntry.Value;
                return myValue.magnitude;
            }
        }

        return 0;
    }

    /// <summary>
    /// Moves every selected root node, or its recording node while recording, by the world distance
    /// the first pointer moved since its last drag event.
    /// </summary>
    private void DoOneFingerTransform()
    {
        // Move the objects
        foreach (var myNode in itsSceneGraph.GetSceneGraphRootNodesSelected())
        {
            var myNodeToTransform = myNode;

            // Use recording node when necessary
            if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
            {
                myNodeToTransform = myNodeToTransform.GetNodeRecording();
            }

            var myCurrentPosition = (Vector3)myNodeToTransform.GetPositionGlobal();
            Vector3 myPreviousPointerPosition = (Vector3)itsPointerDeltas[itsPointerIDs[0]];
            Vector3 myNewPointerPosition = (Vector3)itsPointerPositions[itsPointerIDs[0]];
            // itsPointerDeltas holds the last screen step, so current position minus delta gives
            // the pointer's previous screen position.
            Vector3 myPreviousPosition = myNewPointerPosition - myPreviousPointerPosition;
            Vector3 myNewPosition = itsCameraGraphics.GetCamera().ScreenToWorldPoint(myNewPointerPosition);
            Vector3 myPreviousPositionOfBrush = itsCameraGraphics.GetCamera().ScreenToWorldPoint(myPreviousPosition);
            Vector3 myNewDelta = myNewPosition - myPreviousPositionOfBrush;
            // Z is cleared so nodes only move within their plane, whatever depth the
            // screen-to-world conversion returns.
            myNewDelta.z = 0;

            myCurrentPosition += myNewDelta;
            myNodeToTransform.SetPositionGlobal(myCurrentPosition);
            itsNetworkClient.EnqueueNodeSyncTransform(myNodeToTransform);
        }
    }

    /// <summary>
    /// Finds the scale factor limits that keep every node's largest bounds side within
    /// [itsMinObjectSize, universe height]; across all nodes, it keeps the smallest maximum and the
    /// largest minimum.
    /// </summary>
    private void GetMinMaxScale(List<TTSceneGraphNode> theNodes, out float theScaleMin, out float theScaleMax)
    {
        float myScaleMax = float.MaxValue;
        float myScaleMin = .00001f;

        foreach (var myNode in theNodes)
        {
            var myBounds = myNode.GetBounds();
            // Size is the larger of the bounds' width and height.
            var mySize = myBounds.Value.size.x;

            if (myBounds.Value.size.y > mySize)
            {
                mySize = myBounds.Value.size.y;
            }

            float myUniverseScaleMax = itsUniverse.WorldSize.y;

            if (myUniverseScaleMax / mySize < myScaleMax)
            {
                // Example: a node 2 units wide in a world 10 units high may grow by at most 5; the
                // maximum is never taken below 1, so a node already larger than the world can
                // still keep its size.
                myScaleMax = myUniverseScaleMax / mySize;
                myScaleMax = Mathf.Clamp(myScaleMax, 1f, float.MaxValue);
            }

            if ((itsMinObjectSize / mySize) > myScaleMin)
            {
                // Example: with the default 0.05 and a node of size 2, the minimum factor is
                // 0.025; it is clamped to [0.00001, 1], so shrinking is never forced.
                myScaleMin = itsMinObjectSize / mySize;
                myScaleMin = Mathf.Clamp(myScaleMin, .00001f, 1f);
            }
        }
        theScaleMin = myScaleMin;
        theScaleMax = myScaleMax;
    }
}
