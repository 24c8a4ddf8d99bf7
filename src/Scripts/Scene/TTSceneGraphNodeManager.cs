/*
 * Applies node edits to the scene graph from two sources: messages from the network client and
 * events raised by the local data model. Network handlers look up nodes by ID and write local
 * values without sending anything back. Local flip, duplicate and freeze actions change the
 * selection and then send messages so other peers repeat the change. Start must run before any
 * handler fires, because every handler uses the references it fetches. Duplication goes through
 * DuplicateNode on both sides, and the ID map that the sender creates keeps copies matching across
 * peers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphNodeManager : KGFObject
{
    private TTSceneGraph itsSceneGraph;
    private TTData itsData;
    private TTAnimationManager itsAnimationManager;
    private TTDataStore itsDataStore;
    private TTGuiWorkspace itsGuiWorkspace;
    private TTGuiWorkspaceTransform itsGuiWorkspaceTransform;
    private TTNetworkClient itsNetworkClient;

    void Start()
    {
        //get references
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
       
        //register for network messages
        itsNetworkClient.EventReceivedMessageNodeSyncTransform += HandleEventNodeSyncTransform;
        itsNetworkClient.EventReceivedMessageNodeSyncDepth += HandleEventNodeSyncDepth;
        itsNetworkClient.EventReceivedMessageNodeSyncAlpha += HandleEventNodeSyncAlpha;
        itsNetworkClient.EventReceivedMessageAnimationSpeed += HandleEventNodeAnimationSpeed;
        itsNetworkClient.EventReceivedMessageAnimationStrength += HandleEventNodeAnimationStrength;
        itsNetworkClient.EventReceivedMessageNodeDuplicate += HandleEventNodeDuplicate;
        itsNetworkClient.EventReceivedMessageAnimationsPlayPause += HandleEventAnimationsPlayPause;
        itsNetworkClient.EventReceivedMessageAnimationsTimeSync += HandleEventAnimationsTimeSync;
        itsNetworkClient.EventReceivedMessageAnimationsOffset += HandleEventAnimationsOffset;
        itsNetworkClient.EventReceivedMessageAnimationManualControl += HandleEventAnimationManualControl;

        //register for GUI events
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventNodeAlphaChanged += SetNodeAlpha;
        itsData.EventNodeAnimationSpeedChanged += SetNodeAnimationSpeed;
        itsData.EventNodeAnimationOffsetChanged += SetNodeAnimationOffset;
        itsData.EventNodeLinearAnimationStrengthChanged += SetNodeLinearAnimationStrength;
        itsData.EventNodeFlip += HandleEventNodeFlip;
        itsData.EventDuplicateLayer += NodeDuplicate;
        itsData.EventFreezeSelection += FreezeSelection;

        //cache references
        itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();
        itsGuiWorkspace = KGFAccessor.GetObject<TTGuiWorkspace>();
        itsGuiWorkspaceTransform = KGFAccessor.GetObject<TTGuiWorkspaceTransform>();
    }

    /// <summary>
    /// Takes x, y, rotation and scale from the message but keeps the node's current local z, so
    /// depth is left to the separate depth message.
    /// </summary>
    void HandleEventNodeSyncTransform(TTNetworkMessageNodeSyncTransform theMessage)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theMessage.itsNodeID);
        Vector3 myCurrentPosition = myNode.GetPositionLocal();
        Vector3 myNewPosition = new Vector3(theMessage.itsPositionX, theMessage.itsPositionY, myCurrentPosition.z);
        Quaternion myRotation = new Quaternion(theMessage.itsRotationX, theMessage.itsRotationY, theMessage.itsRotationZ, theMessage.itsRotationW);

        myNode.SetPositionLocal(myNewPosition, false);
        myNode.SetRotationLocal(myRotation);
        myNode.SetScaleLocal(theMessage.itsScale);
    }

    void HandleEventNodeSyncAlpha(TTNetworkMessageNodeSyncAlpha theMessage)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theMessage.itsNodeID);
        myNode.SetAlphaLocal(theMessage.itsAlpha);
    }

    void HandleEventNodeSyncDepth(TTNetworkMessageNodeSyncDepth theMessage)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theMessage.itsNodeID);
        if (myNode == null) return;     //if the node does not exist, return
        myNode.SetDepth(theMessage.itsDepth);
    }

    /// <summary>
    /// Logs each speed received, then sets it on the node.
    /// </summary>
    void HandleEventNodeAnimationSpeed(TTNetworkMessageNodeSyncAnimationSpeed theMessage)
    {
        float myAnimationSpeed = theMessage.itsAnimationSpeed;
        Debug.Log("Message Animation Speed: " + myAnimationSpeed.ToString());

        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theMessage.itsNodeID);
        myNode.SetAnimationSpeedLocal(theMessage.itsAnimationSpeed);
    }

    void HandleEventNodeAnimationStrength(TTNetworkMessageLinearAnimationStrength theMessage)
    {
        // Reuses the local setter, so an unknown node ID is skipped the same way as for a GUI
        // change.
        SetNodeLinearAnimationStrength(theMessage.itsAnimationNodeID, theMessage.itsStrength);
    }

    /// <summary>
    /// Keys are GUID strings, and a true value means playing, hence the negation; nodes that are
    /// missing or are not animation containers are skipped by the null-conditional call.
    /// </summary>
    void HandleEventAnimationsPlayPause(TTNetworkMessageAnimationsPlayPause theMessage)
    {
        foreach (var myPair in theMessage.itsPlayPauseValues)
            (itsSceneGraph.GetSceneGraphNode(new System.Guid(myPair.Key)) as TTSceneGraphAnimations)?.SetPaused(!myPair.Value);
    }

    /// <summary>
    /// Nodes that are not single animations are skipped. Animate runs right after the time is set,
    /// so the pose updates at once and does not wait for the next tick.
    /// </summary>
    void HandleEventAnimationsTimeSync(TTNetworkMessageAnimationsSyncTime theMessage)
    {
        foreach (var myPair in theMessage.itsAnimationTimes)
        {
            TTSceneGraphAnimation myAnimation = itsSceneGraph.GetSceneGraphNode(new System.Guid(myPair.Key)) as TTSceneGraphAnimation;
            if (myAnimation == null) continue;     //if the animation does not exist, skip it
            myAnimation.SetAnimationTimeCurrent(myPair.Value);
            myAnimation.Animate();
        }
    }

    /// <summary>
    /// Unlike the other animation messages, these keys are passed to the lookup directly, with no
    /// conversion from string.
    /// </summary>
    void HandleEventAnimationsOffset(TTNetworkMessageAnimationsOffset theMessage)
    {
        foreach (var myPair in theMessage.itsOffsets)
            (itsSceneGraph.GetSceneGraphNode(myPair.Key) as TTSceneGraphAnimations)?.SetAnimationOffset(myPair.Value);
    }

    void HandleEventAnimationManualControl(TTNetworkMessageAnimationsManualControl theMessage)
    {
        foreach (var myPair in theMessage.itsManualControls)
            (itsSceneGraph.GetSceneGraphNode(new System.Guid(myPair.Key)) as TTSceneGraphAnimations)?.SetManualControlEnabled(myPair.Value);
    }

    /// <summary>
    /// The sender passes its own map of new IDs, so the copies made here get the same IDs as on the
    /// sending peer.
    /// </summary>
    void HandleEventNodeDuplicate(System.Guid theNodeID, Dictionary<System.Guid, System.Guid> theNewIDs)
    {
        DuplicateNode(theNodeID, theNewIDs);
        itsSceneGraph.SelectionChanged();
    }

    public void SetNodeAlpha(System.Guid theNodeID, float theAlpha)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (myNode == null) return;         //if the node does not exist, return
        myNode.SetAlphaLocal(theAlpha);
    }

    void SetNodeAnimationSpeed(System.Guid theNodeID, float theSpeed)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (myNode == null) return;         //if the node does not exist, return
        myNode.SetAnimationSpeedLocal(theSpeed);
    }

    /// <summary>
    /// The offset is normalized, and it goes to the node's animation set.
    /// </summary>
    void SetNodeAnimationOffset(System.Guid theNodeID, float theOffsetNormalized)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (myNode == null) return;         //if the node does not exist, return
        myNode.GetNodeAnimations().SetAnimationOffsetNormalized(theOffsetNormalized);
    }

    void SetNodeLinearAnimationStrength(System.Guid theNodeID, float theStrength)
    {
        TTSceneGraphNode myNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (myNode == null) return;         //if the node does not exist, return
        myNode.GetNodeAnimations()?.SetLinearAnimationStrength(theStrength);
    }

    void HandleEventNodeFlip()
    {
        NodeFlip();
    }

    /// <summary>
    /// Flips every selected root node about an axis given by the cursor position and the direction
    /// between two pointers, then sends each new transform.
    /// </summary>
    public void NodeFlip()
    {
        //flip selections
        List<TTSceneGraphNode> mySelectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        Vector3 myAxisPosition = itsGuiWorkspace.GetCursorPosition();
        Vector3 myAxisDirection = itsGuiWorkspace.GetDirectionBetweenTwoPointers();

        // Read before the first RecordAnimations call, so the flip uses the recording state from
        // before this action.
        bool myIsRecording = itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording;

        itsAnimationManager.RecordAnimations();

        foreach (var myNode in mySelectedNodes)
        {
            //when cursor is disabled use node center for flipping (while in multi touch mode)
            if (itsGuiWorkspace.GetPointerCount() == 0)
                myAxisPosition = myNode.GetBoundsCenter();

            //flip the node
            myNode.Flip(myAxisPosition, myAxisDirection, myIsRecording);

            //sync transform
            itsNetworkClient.SendNodeSyncTransform(myNode);
        }

        // Runs once after the loop, when every selected node has its final transform.
        itsGuiWorkspaceTransform.RecreateDummyTransforms();     //recreate node transform, because node was flipped

        itsAnimationManager.RecordAnimations();    //force records, because nodes were edited
    }

    /// <summary>
    /// Duplicates each selected root node locally, generating fresh IDs, and sends the old-to-new
    /// ID map so peers make the same copies.
    /// </summary>
    public void NodeDuplicate()
    {
        List<TTSceneGraphNode> mySelection = new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodesSelected()); //copy list (otherwhise it will change during loop)
        foreach (var myNode in mySelection)
        {
            System.Guid myNodeID = myNode.GetID();
            // Passing null lets the data store create the new IDs and return them as old-to-new
            // pairs.
            Dictionary<System.Guid, System.Guid> myNewIDs = DuplicateNode(myNodeID, null);

            //translate dictionary for message
            List<string> myNewIDStringsKeys = new List<string>();
            List<string> myNewIDStringsValues = new List<string>();
            foreach (var myPair in myNewIDs)
            {
                myNewIDStringsKeys.Add(myPair.Key.ToString());
                myNewIDStringsValues.Add(myPair.Value.ToString());
            }

            itsNetworkClient.SendNodeDuplicate(myNodeID.ToString(), myNewIDStringsKeys, myNewIDStringsValues);

            // A depth update over the network is started once for each duplicated node.
            StartCoroutine(itsDataStore.UpdateNodeDepthOverNetwork());
        }
        itsSceneGraph.SelectionChanged();
    }

    /// <summary>
    /// Toggles freezing for the whole selection. If any node is unfrozen, all are frozen; only when
    /// every node is already frozen are all unfrozen. With no selected nodes the flag stays true,
    /// so the unfreeze loop runs over nothing.
    /// </summary>
    private void FreezeSelection()
    {
        // Uses all selected nodes, not only the root nodes that flip and duplicate use.
        List<TTSceneGraphNode> mySelectedNodes = itsSceneGraph.GetSceneGraphNodesSelected();

        //find wheter all nodes are freezed
        bool myIsAllFreezed = true;
        foreach (var myNode in mySelectedNodes)
        {
            if (!itsSceneGraph.GetNodeIsFreezed(myNode))
            {
                myIsAllFreezed = false;
                break;
            }
        }

        if (!myIsAllFreezed) foreach (TTSceneGraphNode myNode in mySelectedNodes) itsSceneGraph.FreezeNode(myNode, true);
        else foreach (TTSceneGraphNode myNode in mySelectedNodes) itsSceneGraph.FreezeNode(myNode, false);

        //throw event
        itsSceneGraph.EventFreezingChanged?.Invoke();

        // The flag sent is the new frozen state; nothing is sent for an empty selection or when
        // not connected.
        if (mySelectedNodes.Count != 0 && itsNetworkClient.GetIsConnected())
            itsNetworkClient.SendNodesFreeze(mySelectedNodes, !myIsAllFreezed);
    }

    /// <summary>
    /// Used for both local and network duplication; a null map asks the data store for new IDs, and
    /// a given map reuses the sender's IDs.
    /// </summary>
    Dictionary<System.Guid, System.Guid> DuplicateNode(System.Guid theNodeID, Dictionary<System.Guid, System.Guid> theNewIDs)
    {
        List<TTDrawCommandBase> myCommands = itsDataStore.GetNodeDrawCommands(theNodeID);
        // Adds the dependency commands to the same list, so they are duplicated together with the
        // node's own commands.
        itsDataStore.GetLayerDrawCommandsDependencies(myCommands);               //append dependencies loaded from file

        //load and duplicate
        Dictionary<System.Guid, System.Guid> myDictionary = null;
        itsDataStore.LoadCommandsDuplicate(theNodeID, myCommands, out myDictionary, theNewIDs);   //load commands from layer dictionary
        return myDictionary;
    }
}
