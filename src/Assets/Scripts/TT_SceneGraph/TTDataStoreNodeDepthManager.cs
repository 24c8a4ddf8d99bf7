/*
 * Keeps the depths of scene-graph root nodes between 0 and 1 and spaces them out over time.
 * GetNewCreationDepth picks a starting depth for a new node from the selection. SetNodeDepth
 * clamps each value it writes and creates animation key frames only for changes that are not from
 * flocking, and only while recording. UpdateMethod pushes neighbouring roots apart in steps scaled
 * by Time.deltaTime, or spreads them evenly once there are too many, then pulls nodes back from
 * the 0 and 1 edges. MakeRoomForExpandingGroup squeezes the other roots aside and spreads a
 * group's children into the band it frees. Start must run first, as it fetches the shared data
 * store, data and scene graph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TTDataStoreNodeDepthManager : KGFObject
{
    /// <summary>
    /// Worked values: line thickness is 5000 / (2500 * 200) = 0.01 and point thickness is 0.01 /
    /// 10000 = 0.000001.
    /// </summary>
    public static readonly float itsUniverseSize = 5000f;
    public static readonly float itsLineThickness = itsUniverseSize / (2500f * 200f);
    public static readonly float itsPointThickness = itsLineThickness / 10000f;
    public static readonly int itsMaxNumberOfRootLayers = 100;

    private TTDataStore itsDataStore;
    private TTData itsData;
    private TTSceneGraph itsSceneGraph;
    private TTGuiSpriteManager itsSpriteManager;
    /// <summary>
    /// Remembers whether flocking was last on, so the too-many-layers message is shown once per
    /// switch and not on every call.
    /// </summary>
    private bool itsFlockingEnabled = true;
    public float itsFlockingSpeed = 20f;
    /// <summary>
    /// At or above this many root nodes UpdateMethod stops flocking; the value also sets the
    /// spacing in GetMinDistanceBetweenNodes.
    /// </summary>
    public int itsMaximalNodeCountForFlocking = 50;
    /// <summary>
    /// Per-node clamp bands filled by CalculateMinDepthsForSelectedNodes; when a node has an entry,
    /// SetNodeDepth clamps to that band instead of 0 to 1.
    /// </summary>
    Dictionary<Guid, float> itsMinDepthsForSelectedNodes = new Dictionary<Guid, float>();
    Dictionary<Guid, float> itsMaxDepthsForSelectedNodes = new Dictionary<Guid, float>();

    void Start()
    {
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
    }

    /// <summary>
    /// When roots are selected, the new node is placed beside the first matching selected node in
    /// depth order; otherwise the choice depends on whether it is a viewport and on how many roots
    /// exist.
    /// </summary>
    public float GetNewCreationDepth(bool theCreatedNodeIsViewport, bool theCreateBehind)
    {
        float theResult = 0.5f;

        List<TTSceneGraphNode> thSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if (thSelectedRootNodes.Count != 0)
        {
            // search for group or layer
            List<TTSceneGraphNode> thNodesSortedByDepth = new List<TTSceneGraphNode>(thSelectedRootNodes);
            thNodesSortedByDepth.Sort(TTSceneGraphNode.CompareDepth);
            List<TTSceneGraphNode> theSelectedViewportsSortedByDepth = new List<TTSceneGraphNode>();
            foreach (TTSceneGraphNode theNode in thNodesSortedByDepth)
            {
                if (theNode is TTSceneGraphViewport)
                {
                    theSelectedViewportsSortedByDepth.Add(theNode);
                }
            }
            // Layers and empty nodes share one list, so a new layer or group lands next to the
            // first of either kind in sorted order.
            List<TTSceneGraphNode> theSelectedLayersAndEmptyNodesSortedByDepth = new List<TTSceneGraphNode>();
            foreach (TTSceneGraphNode theNode in thNodesSortedByDepth)
            {
                if (theNode is TTSceneGraphLayer)
                {
                    theSelectedLayersAndEmptyNodesSortedByDepth.Add(theNode);
                }

                if (theNode is TTSceneGraphEmpty)
                {
                    theSelectedLayersAndEmptyNodesSortedByDepth.Add(theNode);
                }
            }

            // adjust depth
            if (theCreatedNodeIsViewport)
            {
                //depth for viewports
                theResult = GetDefaultViewportDepth();
                if (theSelectedViewportsSortedByDepth.Count != 0)
                {
                    // Places the new viewport just ahead of the first selected viewport in sorted
                    // order: for example, 0.3 becomes 0.29.
                    theResult = theSelectedViewportsSortedByDepth[0].GetDepth() - 0.01f;
                }

            }
            else
            {
                //depth for layers and groups
                theResult = 0.5f;
                if (theSelectedLayersAndEmptyNodesSortedByDepth.Count != 0)
                {
                    // Behind means a larger depth here: a selected node at 0.4 gives 0.405 behind
                    // or 0.395 in front.
                    if (theCreateBehind)
                    {
                        theResult = theSelectedLayersAndEmptyNodesSortedByDepth[0].GetDepth() + 0.005f;
                    }
                    else
                    {
                        theResult = theSelectedLayersAndEmptyNodesSortedByDepth[0].GetDepth() - 0.005f;
                    }
                }
            }
        }
        else // no selected root nodes
        {
            if (theCreatedNodeIsViewport)
            {
                theResult = GetDefaultViewportDepth();

            }
            else //a layer or a group
            {
                // With more than one root, the new node goes a random 0.01 to 0.02 below the depth
                // of the last node in the depth-sorted root list; a result of -1 from
                // GetLowestDepth means that list was empty.
                if (itsSceneGraph.GetSceneGraphRootNodes().Count > 1)
                {
                    if (GetLowestDepth() == -1)
                    {
                        theResult = 0.5f;
                    }
                    else
                    {
                        float thRandomAdjustment = UnityEngine.Random.Range(0.01f, 0.02f);
                        theResult = GetLowestDepth() - thRandomAdjustment;
                    }
                }
                else
                {
                    // With zero or one root, start at 0.5. Move down by 0.01 to 0.02 if a
                    // depth-relevant root already sits exactly at 0.5, otherwise move up by 0.005
                    // to 0.01, so the two do not share a depth.
                    theResult = 0.5f;
                    if (GetHasNodeAlreadyDepthOf(theResult))
                    {
                        float thRandomAdjustment = UnityEngine.Random.Range(0.01f, 0.02f);
                        theResult -= thRandomAdjustment;
                    }
                    else
                    {
                        float thRandomAdjustment = UnityEngine.Random.Range(0.005f, 0.01f);
                        theResult += thRandomAdjustment;
                    }
                }
            }
        }

        return theResult;
    }

    bool GetHasNodeAlreadyDepthOf(float theDepth)
    {
        foreach (TTSceneGraphNode theNode in itsSceneGraph.GetSceneGraphRootNodes())
        {
            // Uses exact float equality, so only a node at precisely the given depth counts.
            if (theNode.GetIsImportantForDepth() && theNode.GetDepth() == theDepth)
            {
                return true;
            }
        }
        return false;
    }

    float GetDefaultViewportDepth()
    {
        return -0.1f;
    }

    /// <summary>
    /// Starts at 1, so with no frozen nodes, or only frozen nodes at 1 or above, it returns 1.
    /// </summary>
    private float GetSmallestDepthOfFreezedNodes()
    {
        float theResult = 1f;
        foreach (TTSceneGraphNode theNode in itsSceneGraph.GetSceneGraphNodesFreezed())
        {
            if (theNode.GetDepth() < theResult)
            {
                theResult = theNode.GetDepth();
            }
        }
        return theResult;
    }

    public void SetNodeDepth(Guid theNodeID, float theDepth, bool theFromFlocking = false)
    {
        // Example: with a band of 0.2 to 0.8, a request of 0.9 becomes 0.8; without a band it is
        // only clamped to 0 to 1.
        float thDepthRange = Mathf.Clamp(theDepth, 0, 1);
        if (itsMinDepthsForSelectedNodes.ContainsKey(theNodeID))
        {
            thDepthRange = Mathf.Clamp(theDepth, itsMinDepthsForSelectedNodes[theNodeID], itsMaxDepthsForSelectedNodes[theNodeID]);
        }
        // When a frozen node lies below 0.01, no value may go to or below it: a frozen node at
        // 0.005 turns a request of 0.002 into 0.006.
        if (GetSmallestDepthOfFreezedNodes() < 0.01f && thDepthRange <= GetSmallestDepthOfFreezedNodes())
        {
            thDepthRange = GetSmallestDepthOfFreezedNodes() + 0.001f;
        }
        TTSceneGraphNode theLayer = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (theLayer != null)
        {
            if (theLayer.GetDepth() != thDepthRange)
            {
                // Calls made with theFromFlocking set never create key frames; other changes
                // create one only while recording.
                bool theCreateKeyFrame = itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording && theFromFlocking == false;
                theLayer.SetDepth(thDepthRange, theCreateKeyFrame);
            }
        }
        else
        {
            Debug.LogError("no layer or group with id=" + theNodeID.ToString());
        }
    }

    /// <summary>
    /// Orders ascending by depth, with unknown ids counting as depth 0; it is used as a List.Sort
    /// comparison.
    /// </summary>
    public int CompareNodesByDepth(Guid theID1, Guid theID2)
    {
        float theDepth1 = GetNodeDepth(theID1);
        float theDepth2 = GetNodeDepth(theID2);
        return theDepth1.CompareTo(theDepth2);
    }

    public void UpdateMethod()
    {
        List<TTSceneGraphNode> theRootNodes = itsSceneGraph.GetSceneGraphRootNodesSortedByDepth();
        // Below the limit (50 by default) neighbours are pushed apart gradually; at or above it
        // the roots are spaced evenly instead.
        if (theRootNodes.Count < itsMaximalNodeCountForFlocking)
        {
            if (itsFlockingEnabled == false)
            {
                itsFlockingEnabled = true;
            }
            ApplyMinDistancesToRootNodes(theRootNodes);
        }
        else // we need to reduce the number of layers
        {
            if (itsFlockingEnabled == true)
            {
                TTGuiMessageSystem.AddMessageStatic("MSG_ReduceNumberOfLayers", false, TTSceneGraphColorManager.itsColorRed);
                itsFlockingEnabled = false;
            }
            ApplyDepthEquallytoAllLayers();
        }
        ApplyMinDistanceToEdges(itsSceneGraph.GetSceneGraphRootNodesSortedByDepth());
    }

    void ApplyDepthEquallytoAllLayers()
    {
        List<TTSceneGraphNode> thRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        // Orders by animation-adjusted depth before assigning the fixed steps.
        thRootNodes.Sort(TTSceneGraphNode.CompareDepthModyfiedByAnimations);
        float thCurrentDepth = 1;
        // The step divides by all roots, viewports and skipped nodes included, but only eligible
        // nodes use up a step: with 4 roots, the eligible ones get 1, 0.75, 0.5 and 0.25 in order.
        float thDepthStep = 1.0f / thRootNodes.Count;
        foreach (TTSceneGraphNode theNode in thRootNodes)
        {
            if (theNode.GetType() != typeof(TTSceneGraphViewport) && CheckFlockingDependencies(theNode))
            {
                SetNodeDepth(theNode.GetID(), thCurrentDepth);
                thCurrentDepth -= thDepthStep;
            }
        }
    }

    float GetMinDistanceBetweenNodes()
    {
        // Spreads 0.7 of the range over the flocking limit: 0.7 / 49 ≈ 0.0143 with the default of
        // 50.
        return 0.7f / (itsMaximalNodeCountForFlocking - 1);
    }

    void ApplyMinDistanceToEdges(List<TTSceneGraphNode> depthSortedRootNodes)
    {
        // Twice the flocking step: 0.02 s * 20 * 2 = 0.8, which SetNodeDepth then clamps.
        float thStepSize = Time.deltaTime * itsFlockingSpeed *2 ;

        int i = 0;
        // Walks from the start of the list while nodes stay within half a spacing of 1 (above
        // about 0.9929 by default) and pushes each one down; the loop stops at the first node
        // outside that band.
        while (i < depthSortedRootNodes.Count &&
            depthSortedRootNodes[i].GetDepth() > 1 - GetMinDistanceBetweenNodes() / 2)
        {
            if (CheckFlockingDependencies(depthSortedRootNodes[i]))
            {
                SetNodeDepth(depthSortedRootNodes[i].GetID(), depthSortedRootNodes[i].GetDepth() - thStepSize, true);
            }
            ++i;
        }

        i = depthSortedRootNodes.Count - 1;
        // Does the same from the end of the list for nodes below about 0.0071 and pushes them up,
        // skipping viewports.
        while (i >= 0 &&
            depthSortedRootNodes[i].GetDepth() < GetMinDistanceBetweenNodes() / 2)
        {
            if (depthSortedRootNodes[i].GetType() != typeof(TTSceneGraphViewport) && CheckFlockingDependencies(depthSortedRootNodes[i]))
            {
                SetNodeDepth(depthSortedRootNodes[i].GetID(), depthSortedRootNodes[i].GetDepth() + thStepSize, true);
            }
            --i;
        }
    }

    /// <summary>
    /// Runs two passes over adjacent pairs of a depth-sorted list: the first pushes the second node
    /// of a pair that is too close down, and the second walks back and pushes it up. Each move is
    /// one step of deltaTime * itsFlockingSpeed and is flagged as flocking, so the spacing settles
    /// over several calls.
    /// </summary>
    public void ApplyMinDistancesToRootNodes(List<TTSceneGraphNode> rootNodes)
    {
        float thStepSize = Time.deltaTime * itsFlockingSpeed;

        float thTargetRangeForNode = GetMinDistanceBetweenNodes();

        for (int i = 0; i < rootNodes.Count - 1; ++i)
        {
            TTSceneGraphNode theNode1 = rootNodes[i];
            TTSceneGraphNode theNode2 = rootNodes[i + 1];
            float theDepth2 = GetNodeDepth(theNode2.GetID());

            // Leaves a frozen node alone when it rests at the smallest frozen depth.
            if (!itsSceneGraph.GetNodeIsFreezed(theNode2) || !Mathf.Approximately(theDepth2, GetSmallestDepthOfFreezedNodes()))
            {
                if (CheckFlockingDependencies(theNode1) && CheckFlockingDependencies(theNode2))
                {
                    float theDepth1 = GetNodeDepth(theNode1.GetID());
                    int numNodesAfterNode2 = rootNodes.Count - 1 - i;

                    // Stops once the lower node has no room left below it: with 5 roots and i = 1
                    // the count is 3, and the limit is 3 * 0.0143 + 0.0071 ≈ 0.05.
                    if (theDepth2 < thTargetRangeForNode * numNodesAfterNode2 + thTargetRangeForNode / 2)
                    {
                        break;
                    }

                    // Only the second node of the pair moves: a gap under one spacing (about
                    // 0.0143) pushes it one step lower.
                    if (theDepth1 - theDepth2 < thTargetRangeForNode)
                    {
                        SetNodeDepth(theNode2.GetID(), theDepth2 - thStepSize, true);
                    }
                }
            }
        }

        for (int i = rootNodes.Count - 1; i > 0; --i)
        {
            TTSceneGraphNode theNode1 = rootNodes[i];
            TTSceneGraphNode theNode2 = rootNodes[i - 1];
            float theDepth2 = GetNodeDepth(theNode2.GetID());
            if (!itsSceneGraph.GetNodeIsFreezed(theNode2) || !Mathf.Approximately(theDepth2, GetSmallestDepthOfFreezedNodes()))
            {
                if (CheckFlockingDependencies(theNode1) && CheckFlockingDependencies(theNode2))
                {
                    float theDepth1 = GetNodeDepth(theNode1.GetID());
                    int numNodesBeforeNode2 = i - 1;

                    // Mirrors the forward limit, measured from 1: for example, i = 3 gives 1 -
                    // 0.0071 - 2 * 0.0143 ≈ 0.964.
                    if (theDepth2 > 1 - thTargetRangeForNode / 2 - thTargetRangeForNode * numNodesBeforeNode2)
                    {
                        break;
                    }

                    if (theDepth2 - theDepth1 < thTargetRangeForNode)
                    {
                        SetNodeDepth(theNode2.GetID(), theDepth2 + thStepSize, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves a node out of flocking if it is active, locked active, selected while recording is
    /// not stopped, has depth animations attached, or is a registered viewport.
    /// </summary>
    private bool CheckFlockingDependencies(TTSceneGraphNode theNode)
    {
        if (itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode))
        {
            return false;
        }

        if (itsSceneGraph.GetNodeIsLockedActive(theNode))
        {
            return false;
        }

        if (itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eStop && itsSceneGraph.GetSceneGraphRootNodesSelected().Contains(theNode))
        {
            return false;
        }

        if (theNode.GetNodeAnimations().GetDepthAnimationsAttached())
        {
            return false;
        }

        if (itsSceneGraph.GetSceneGraphViewports().ContainsKey(theNode.GetID()))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves a group to open a band of theSpaceForExpandingGroup for its children, compressing the
    /// other roots toward 0 behind it and toward 1 in front of it. Example: a group at 0.6 with
    /// space 0.2 gets a band from 0.48 to 0.68.
    /// </summary>
    public void MakeRoomForExpandingGroup(Guid theGroupID, float theSpaceForExpandingGroup)
    {
        float theParentDepth = GetNodeDepth(theGroupID);


        List<TTSceneGraphNode> theRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        List<Guid> theSortedRootNodeIDs = new List<Guid>();
        foreach (TTSceneGraphNode theNode in theRootNodes)
        {
            theSortedRootNodeIDs.Add(theNode.GetID());
        }
        theSortedRootNodeIDs.Sort(CompareNodesByDepth);
        // Removes the group and its own children, so only the other roots are squeezed.
        theSortedRootNodeIDs.Remove(theGroupID);
        foreach (Guid theChildID in itsDataStore.GetChildren(theGroupID))
        {
            theSortedRootNodeIDs.Remove(theChildID);
        }

        List<Guid> theNodesBehindGroup = new List<Guid>();
        List<Guid> theNodesInFrontOfGroup = new List<Guid>();
        foreach (Guid theNodeID in theSortedRootNodeIDs)
        {
            // A node at the same depth as the group counts as behind it.
            if (GetNodeDepth(theNodeID) <= theParentDepth)
            {
                theNodesBehindGroup.Add(theNodeID);
            }
            else
            {
                theNodesInFrontOfGroup.Add(theNodeID);
            }
        }

        float theMaxDepthOfNodesBehindGroup = 0;
        if (theNodesBehindGroup.Count != 0)
        {
            // The list is ascending, so its last entry is the largest depth behind the group, and
            // the first entry in front is the smallest.
            theMaxDepthOfNodesBehindGroup = GetNodeDepth(theNodesBehindGroup[theNodesBehindGroup.Count - 1]);
        }
        float theMinDepthOfNodesInFrontOfGroup = 1f;
        if (theNodesInFrontOfGroup.Count != 0)
        {
            theMinDepthOfNodesInFrontOfGroup = GetNodeDepth(theNodesInFrontOfGroup[0]);
        }

        // calculate new pos in Down-Front
        float thPushValueFront = -Mathf.Lerp(0, theSpaceForExpandingGroup, theParentDepth);
        // The band start moves down in proportion to the group's depth: the push is -space *
        // depth, so -0.2 * 0.6 = -0.12 turns 0.6 into 0.48.
        float thNewDepthFront = theParentDepth + thPushValueFront;
        thNewDepthFront = Mathf.Clamp(thNewDepthFront, 0, 1);


        // calculate new pos in Down-En
        float thPushValueEnd = thPushValueFront;
        // The band end is the start plus the space: 0.48 + 0.2 = 0.68 in the example.
        float thNewDepthEnd = theParentDepth + thPushValueEnd + theSpaceForExpandingGroup;
        thNewDepthEnd = Mathf.Clamp(thNewDepthEnd, 0, 1);


        //make room behind the group
        if (theMaxDepthOfNodesBehindGroup > thNewDepthFront)
        {
            // Scales the nodes behind toward 0 so the largest lands on the band start: a maximum
            // of 0.55 gives the factor 0.48 / 0.55 and becomes 0.48.
            float thPushStepBehind = thNewDepthFront / theMaxDepthOfNodesBehindGroup;
            foreach (Guid theNodeID in theNodesBehindGroup)
            {
                float thDepth = GetNodeDepth(theNodeID);
                thDepth = thDepth * thPushStepBehind;
                SetNodeDepth(theNodeID, thDepth);
            }
        }

        //make room in front of the group
        if (theMinDepthOfNodesInFrontOfGroup < thNewDepthEnd)
        {
            float thFrontStart = 1;
            float thFrontEnd = thNewDepthEnd;
            // Scales distances from 1 so the smallest front node lands on the band end: a minimum
            // of 0.65 gives the factor 0.32 / 0.35, turning 0.65 into 0.68 and leaving 1 at 1.
            float thPushStepInFront = (thFrontStart - thFrontEnd) / (thFrontStart - theMinDepthOfNodesInFrontOfGroup);
            foreach (Guid theNodeID in theNodesInFrontOfGroup)
            {
                float theDepth = GetNodeDepth(theNodeID);
                theDepth = 1 - theDepth;
                theDepth *= thPushStepInFront;
                theDepth = 1 - theDepth;
                SetNodeDepth(theNodeID, theDepth);
            }
        }

        //adjust childDepths as well
        Guid[] theChildren = itsDataStore.GetChildren(theGroupID);
        List<Guid> theSortedChildIDs = new List<Guid>(theChildren);
        theSortedChildIDs.Sort(CompareNodesByDepth);
        // Expects at least one child. Children keep their relative order: each is mapped by
        // InverseLerp over the children's minimum and maximum, then into the band inset by the
        // 0.01 margin, 0.49 to 0.67 in the example. If all children share one depth, InverseLerp
        // gives 0 and all of them go to the band start plus the margin.
        float theMin = GetNodeDepth(theSortedChildIDs[0]);
        float theMax = GetNodeDepth(theSortedChildIDs[theSortedChildIDs.Count - 1]);
        float theMargin = 0.01f;
        foreach (Guid theChildID in theChildren)
        {
            float theDepth = GetNodeDepth(theChildID);
            theDepth = Mathf.InverseLerp(theMin, theMax, theDepth);
            theDepth *= theSpaceForExpandingGroup - theMargin * 2.0f;
            theDepth += thNewDepthFront + theMargin;
            SetNodeDepth(theChildID, theDepth);
        }
    }

    public float GetNodeDepthWorld(Guid theObjectID)
    {
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(theObjectID);
        if (theNode != null)
        {
            return theNode.GetDepthWorld();
        }
        // Unknown ids report 0 here and in the two getters below.
        return 0;
    }

    public float GetNodeDepth(Guid theObjectID)
    {
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(theObjectID);
        if (theNode != null)
        {
            return theNode.GetDepth();
        }
        return 0;
    }

    public float GetNodeDepthModyfiedByAnimations(Guid theObjectID)
    {
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(theObjectID);
        if (theNode != null)
        {
            return theNode.GetDepthModyfiedByAnimations();
        }
        return 0;
    }

    public float GetAverageDepthOfNodes(List<TTSceneGraphNode> theNodes)
    {
        float theDepth = 0;
        foreach (TTSceneGraphNode theNode in theNodes)
        {
            theDepth += theNode.GetDepth();
        }
        // An empty list divides 0 by 0 and yields NaN.
        theDepth /= theNodes.Count;

        return theDepth;
    }

    /// <summary>
    /// Gives each selected root a clamp band that leaves room for the other selected roots. The
    /// k-th node in sorted order gets a minimum of k * range, and the k-th from the end a maximum
    /// of 1 - k * range, where range is one fifth of a spacing (about 0.00286). With 3 nodes, the
    /// minimums are 0, 0.00286 and 0.00571, and the maximums, from the last node back, are 1,
    /// 0.99714 and 0.99429.
    /// </summary>
    public void CalculateMinDepthsForSelectedNodes()
    {
        itsMinDepthsForSelectedNodes.Clear();
        itsMaxDepthsForSelectedNodes.Clear();
        List<TTSceneGraphNode> theRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        theRootNodes.Sort(itsSceneGraph.CompareNodesByDepth);
        float theRange = GetMinDistanceBetweenNodes() / 5;

        float theCurrentSetDepth = 0;
        foreach (TTSceneGraphNode theRootNode in theRootNodes)
        {
            itsMinDepthsForSelectedNodes.Add(theRootNode.GetID(), theCurrentSetDepth);
            theCurrentSetDepth += theRange;
        }

        theRootNodes.Reverse();
        theCurrentSetDepth = 1;
        foreach (TTSceneGraphNode theRootNode in theRootNodes)
        {
            itsMaxDepthsForSelectedNodes.Add(theRootNode.GetID(), theCurrentSetDepth);
            theCurrentSetDepth -= theRange;
        }
    }

    /// <summary>
    /// Returns the depth of the last entry in the depth-sorted root list, or -1 when the list is
    /// empty.
    /// </summary>
    private float GetLowestDepth()
    {
        List<TTSceneGraphNode> theDepthSortedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSortedByDepth();
        if (theDepthSortedRootNodes.Count > 0)
        {
            return theDepthSortedRootNodes[theDepthSortedRootNodes.Count -1].GetDepth();
        }
        else
        {
            return -1;
        }
    }
}
