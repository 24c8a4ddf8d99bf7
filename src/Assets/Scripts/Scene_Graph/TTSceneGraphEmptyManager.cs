/*
 * Builds and dismantles group nodes, called empties, in the scene graph. CreateEmpty wraps a set
 * of child nodes in a chain of nodes: the empty, then a recording node, then an animations node
 * that holds the children. New groups are placed at the children's average bounds centre and
 * depth, while loaded groups get their stored transform afterwards. Data-store events either
 * delete a group outright or ungroup it, moving its children to the group's parent before deleting
 * it. OnDrawGizmos draws each empty's gizmos in play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphEmptyManager : KGFObject
{
    private TTSceneGraph itsSceneGraph;
    private TTDataStoreNodeDepthManager itsDepthManager;
    private TTUniverse itsUniverse;
    private TTDataStore itsDataStore;

    // Start is called before the first frame update
    void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsDepthManager = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsDataStore.EventGroupDestroy += HandleEventGroupDestroy;
        itsDataStore.EventGroupUngroup += HandleEventGroupUngroup;
    }

    /// <summary>
    /// Unity also calls this in edit mode; the checks skip drawing until play mode has started and
    /// Start has run.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph != null)
        {
            foreach (TTSceneGraphEmpty empty in itsSceneGraph.GetSceneGraphEmpties().Values)
            {
                empty.DrawGizmos();
            }
        }
    }

    /// <summary>
    /// For new groups, position and depth come from the children before the empty is added. For
    /// loads, the passed transform, scale, rotation, depth, alpha and animation speed are applied
    /// at the end, after the bounds are calculated.
    /// </summary>
    public void CreateEmpty(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Boolean theIsFavourite,
        Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed,
        Guid[] theChildNodes, Boolean theIsLoadCommand)
    {

        Vector3 position = Vector3.zero;
        float depth = 0;

        // Computed from the children's current bounds, before they are attached to the new empty.
        CalculateEmptyPositionBasedOnChildren(theChildNodes, out position, out depth);

        List<TTSceneGraphNode> childNodes = itsSceneGraph.GetSceneGraphNodes(theChildNodes);
        TTSceneGraphEmpty empty = new TTSceneGraphEmpty(theNodeID, theIsFavourite, String.Format("empty", theNodeID), itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphEmpty(empty, childNodes);

        // New groups get the computed centre and depth straight after being added, before the
        // recording and animations nodes are built.
        if(!theIsLoadCommand)
        {
            empty.SetPositionLocal(position, true);
            empty.SetDepth(depth, false);
        }

        // The recording node sits under the empty with an identity transform, so it adds no offset
        // of its own.
        TTSceneGraphRecording recordingNode = new TTSceneGraphRecording(theRecordingNodeID, "recordingnode", itsSceneGraph, itsUniverse);
        empty.SetNodeRecording(recordingNode);
        itsSceneGraph.AddSceneGraphRecording(recordingNode);
        recordingNode.SetParent(empty);
        recordingNode.SetTransformToIdentity();

        // The animations node is attached under the recording node and gets the children,
        // completing the chain empty, recording node, animations node, children.
        TTSceneGraphAnimations animationsNode = new TTSceneGraphAnimations(theAnimationsNodeID, theNodeID, "animationsnode", itsSceneGraph, itsUniverse);
        empty.SetNodeAnimations(animationsNode);
        itsSceneGraph.AddSceneGraphAnimationsNode(animationsNode, recordingNode);
        animationsNode.SetTransformToIdentity();

        animationsNode.SetChildNodes(childNodes);

        // Bounds are calculated only after the children hang under the animations node.
        empty.CalculateBounds();

        if (theIsLoadCommand)
        {
            empty.SetPositionLocal(thePosition, true);
            empty.SetScaleLocal(theScale);
            empty.SetRotationLocal(theRotation);
            empty.SetDepth(theDepth, false);
            empty.SetAlphaLocal(theAlpha);
            empty.SetAnimationSpeedLocal(theAnimationSpeed);
        }
    }

    /// <summary>
    /// Depth is the depth manager's average for the children. Position is the mean of their bounds
    /// centres; for example, centres (0,0,0) and (2,4,0) give (1,2,0).
    /// </summary>
    private void CalculateEmptyPositionBasedOnChildren(Guid[] theChildNodes, out Vector3 thePosition, out float theDepth)
    {
        List<TTSceneGraphNode> childNodes = itsSceneGraph.GetSceneGraphNodes(theChildNodes);

        theDepth = 0;

        if (childNodes.Count != 0)
        {
            theDepth = itsDepthManager.GetAverageDepthOfNodes(childNodes);
        }

        Vector3 avgPosition = Vector3.zero;
        foreach (TTSceneGraphNode n in childNodes)
        {
            avgPosition += n.GetBoundsCenter();
        }
        avgPosition /= childNodes.Count;

        thePosition = avgPosition;
    }

    private void HandleEventGroupDestroy(Guid theGroupID)
    {
        itsSceneGraph.DeleteSceneGraphNode(theGroupID);
    }

    /// <summary>
    /// Moves each child out of the group, then deletes the group node.
    /// </summary>
    private void HandleEventGroupUngroup(Guid theGroupID)
    {
        TTSceneGraphEmpty empty = itsSceneGraph.GetSceneGraphEmpty(theGroupID);
        Boolean isFlippedX = empty.IsFlippedLocal();
        TTSceneGraphAnimations animations = empty.GetNodeAnimations();
        TTSceneGraphNode parent = empty.GetParent();
        // Copied so the loop runs over a fixed list even if re-parenting changes the animations
        // node's own list.
        List<TTSceneGraphNode> childNodes = new List<TTSceneGraphNode>(animations.GetChildNodes());

        for (int i = 0; i < childNodes.Count; i ++)
        {
            TTSceneGraphNode child = childNodes[i];

            // A group without a parent hands its children root status under its transform's
            // parent, and selects each of them.
            if (parent == null)
            {
                child.SetIsRootNode(empty.GetTransform().parent, animations);
                itsSceneGraph.SetNodeSelected(child, true);
            }
            else
            {
                child.SetParent(parent);
            }

            // If the group was flipped, each child's local flip is toggled so the flip carries
            // over once the group is gone.
            if(isFlippedX)
            {
                child.SetIsFlippedLocal(!child.IsFlippedLocal());
            }
        }

        itsSceneGraph.DeleteSceneGraphNode(theGroupID);
    }
}
