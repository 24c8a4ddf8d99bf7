/*
 * Keeps a registry of every scene graph node by ID. Alongside it are per-type dictionaries and
 * root, selection, favourite, activation, lock and freeze lists, and all of these are kept
 * consistent as nodes are added, change root status and are destroyed. The Add methods subscribe
 * AddRemoveRootNode to each node's root-status event and a type-specific handler to its destroy
 * event; those handlers strip the node from every collection. Local selection and activation are
 * sent to other session members as lock messages, while incoming lock and freeze messages fill
 * sets keyed by the sender's network ID. RecalculateRealWorldDepthValues orders the roots, assigns
 * descending world depths and re-sorts the layer lists, and a hidden empty, the nirvana, holds
 * nodes that are parked inactive instead of destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Collaborators are looked up through KGFAccessor in Start, so any method that uses the network
/// client, the depth manager or the nirvana needs Start to have run first. This component's
/// transform is what SetIsRootNode receives when layers, empties, viewports and cameras are
/// registered.
/// </summary>
public class TTSceneGraph : KGFObject
{
    /// <summary>
    /// Generated once per run. Node IDs are compared against it to keep the nirvana out of creation
    /// events, root events and the layer-and-group depth list.
    /// </summary>
    public static Guid itsIDNirvana = Guid.NewGuid();

    /// <summary>
    /// Master index of every registered node, whatever its type. The typed dictionaries below hold
    /// the same objects again so per-type lookups need no cast, and GetSceneGraphNode and the
    /// generic delete path go through this one.
    /// </summary>
    private Dictionary<Guid, TTSceneGraphNode> itsSceneGraphNodes = new Dictionary<Guid, TTSceneGraphNode>();
    private Dictionary<Guid, TTSceneGraphLayer> itsSceneGraphLayers = new Dictionary<Guid, TTSceneGraphLayer>();
    /// <summary>
    /// Layers in the order of the last depth recalculation. New layers are appended at the end and
    /// only get their proper place when RecalculateRealWorldDepthValues re-sorts.
    /// </summary>
    private List<TTSceneGraphLayer> itsSceneGraphLayersDepthsortedList = new List<TTSceneGraphLayer>();
    /// <summary>
    /// Like the layer list, but it also holds empties, except the nirvana, which AddSceneGraphEmpty
    /// never appends.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphLayersAndGroupsDepthsortedList = new List<TTSceneGraphNode>();
    private Dictionary<Guid, TTSceneGraphEmpty> itsSceneGraphEmpties = new Dictionary<Guid, TTSceneGraphEmpty>();
    private Dictionary<Guid, TTSceneGraphViewport> itsSceneGraphViewports = new Dictionary<Guid, TTSceneGraphViewport>();
    private Dictionary<Guid, TTSceneGraphCamera> itsSceneGraphCameras = new Dictionary<Guid, TTSceneGraphCamera>();
    private Dictionary<Guid, TTSceneGraphAnimations> itsSceneGraphAnimationNodes = new Dictionary<Guid, TTSceneGraphAnimations>();
    private Dictionary<Guid, TTSceneGraphAnimation> itsSceneGraphAnimations = new Dictionary<Guid, TTSceneGraphAnimation>();
    private Dictionary<Guid, TTSceneGraphRecording> itsSceneGraphRecordings = new Dictionary<Guid, TTSceneGraphRecording>();
    private Dictionary<Guid, TTSceneGraphLine> itsSceneGraphLines = new Dictionary<Guid, TTSceneGraphLine>();
    private Dictionary<Guid, TTSceneGraphImage> itsSceneGraphImages = new Dictionary<Guid, TTSceneGraphImage>();
    private Dictionary<Guid, TTSceneGraphMesh> itsSceneGraphMeshes = new Dictionary<Guid, TTSceneGraphMesh>();

    /// <summary>
    /// Nodes that are currently roots. AddRemoveRootNode, CreateNirvana and the delete handlers
    /// maintain it, and the depth recalculation re-sorts it in place on every call.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphRootNodes = new List<TTSceneGraphNode>();
    private List<TTSceneGraphLayer> itsSceneGraphRootLayers = new List<TTSceneGraphLayer>();
    /// <summary>
    /// Root subset of the selection. SelectionChanged sends this list as the local lock set, and
    /// its count is what EventSelectionChanged reports.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphRootNodesSelected = new List<TTSceneGraphNode>();
    /// <summary>
    /// The favourite selection is kept apart from the normal one and is emptied by every
    /// SelectionChanged call.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphFavouritesSelected = new List<TTSceneGraphNode>();
    private List<TTSceneGraphLayer> itsSceneGraphRootLayersSelected = new List<TTSceneGraphLayer>();
    private List<TTSceneGraphLayer> itsSceneGraphFavouriteLayersSelected = new List<TTSceneGraphLayer>();
    private List<TTSceneGraphEmpty> itsSceneGraphRootEmptiesSelected = new List<TTSceneGraphEmpty>();
    private List<TTSceneGraphEmpty> itsSceneGraphFavouriteEmptiesSelected = new List<TTSceneGraphEmpty>();
    private List<TTSceneGraphViewport> itsSceneGraphRootViewportsSelected = new List<TTSceneGraphViewport>();
    private List<TTSceneGraphViewport> itsSceneGraphFavouriteViewportsSelected = new List<TTSceneGraphViewport>();
    /// <summary>
    /// Active nodes that were roots when activated; root status loss removes them here as well.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphRootNodesActive = new List<TTSceneGraphNode>();
    /// <summary>
    /// Every locally selected node. SetNodeSelected is the only method that adds to it, and it adds
    /// only layers, empties and viewports.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphNodesSelected = new List<TTSceneGraphNode>();
    /// <summary>
    /// Nodes selected by another session member, mapped to that member's network ID so all of its
    /// locks can be dropped when it disconnects or sends a new lock set. A node present here cannot
    /// be selected or deselected locally.
    /// </summary>
    private Dictionary<TTSceneGraphNode,string> itsSceneGraphNodesLocked = new Dictionary<TTSceneGraphNode,string>();
    /// <summary>
    /// Active-state locks of other members, keyed the same way. In this class they block nothing
    /// and are only reported through GetNodeIsLockedActive.
    /// </summary>
    private Dictionary<TTSceneGraphNode, string> itsSceneGraphNodesLockedActive = new Dictionary<TTSceneGraphNode, string>();
    /// <summary>
    /// Frozen nodes, filled from freeze messages or direct FreezeNode calls. Unlike locks, entries
    /// are not tied to a sender.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphNodesFreezed = new List<TTSceneGraphNode>();
    private List<TTSceneGraphLayer> itsSceneGraphLayersSelected = new List<TTSceneGraphLayer>();
    private List<TTSceneGraphEmpty> itsSceneGraphEmptiesSelected = new List<TTSceneGraphEmpty>();
    private List<TTSceneGraphViewport> itsSceneGraphViewportsSelected = new List<TTSceneGraphViewport>();
    private List<TTSceneGraphNode> itsSceneGraphNodesActive = new List<TTSceneGraphNode>();

    /// <summary>
    /// Rebuilt on each depth recalculation: every root, followed by whatever its
    /// RecalculateWorldDepth appends, in sorted root order.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphNodesSortedByDepth = new List<TTSceneGraphNode>();
    /// <summary>
    /// Root nodes in the order world depths were handed out, with viewports left out.
    /// </summary>
    private List<TTSceneGraphNode> itsSceneGraphRootNodesSortedByDepth = new List<TTSceneGraphNode>();

    public Text itsTextDebug1;
    public Text itsTextDebug2;

    private TTDataStoreNodeDepthManager itsDataStoreNodeDepthManager;
    private TTUniverse itsUniverse;
    private TTNetwork itsNetwork;
    private TTNetworkClient itsNetworkClient;
    private TTNetworkServer itsNetworkServer;
    private TTDisplayManager itsDisplayManager;

    /// <summary>
    /// Raised with the node's ID after registration. It is also raised when most Add methods meet
    /// an ID that is already registered, but not for layers, and never for the nirvana.
    /// </summary>
    public Action<Guid> EventNodeCreated;
    public Action<Guid> EventNodeDestroyedViewport;
    public Action<Guid> EventNodeDestroyedEmpty;
    public Action<Guid> EventNodeDestroyedLayer;
    /// <summary>
    /// Carries the number of selected root nodes, not the size of the whole selection.
    /// </summary>
    public Action<int> EventSelectionChanged;
    public Action EventLockingChanged;
    public Action EventFreezingChanged; 
    public Action EventFavouriteSelectionChanged;
    public Action<Guid> EventNodeSelected;
    public Action<Guid> EventNodeDeselected;
    public Action<Guid> EventNodeActivated;
    public Action<Guid> EventNodeDeactivated;

    /// <summary>
    /// The flag is true when the node became a root and false when it stopped being one. It is
    /// never raised for the nirvana.
    /// </summary>
    public Action<Guid, bool> EventNodeMadeRoot;


    /// <summary>
    /// Hidden empty created in Start and kept out of the root list; MoveNodeToOrFromNirvana
    /// disables nodes parented under it.
    /// </summary>
    private TTSceneGraphNode itsNirvana;
    private TTSceneGraphLayerManager itsLayerManager;
    private TTDataStore itsDataStore;
// Use this for initialization

    void Start()
    {
        // itsUniverse must be resolved before CreateNirvana runs at the end of Start, because the
        // nirvana's constructor receives it.
        itsDataStoreNodeDepthManager = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        // Incoming lock, freeze, connection and session events from the client keep the lock and
        // freeze sets in step with other session members.
        itsNetworkClient.EventReceivedMessageNodeLock += HandleEventReceivedNodeLock;
        itsNetworkClient.EventReceivedMessageNodesFreeze += HandleEventReceivedNodeFreeze;
        itsNetworkClient.EventReceivedMessageNodeLockActive += HandleEventReceivedNodeLockActive;
        itsNetworkClient.EventReceivedClientConnected += HandleEventReceivedClientConnected;
        itsNetworkClient.EventReceivedClientDisconnected += HandleEventReceivedClientDisconnected;
        itsNetworkClient.EventReceivedClientDisconnect += HandleEventReceivedClientDisconnect;
        itsNetworkClient.EventJoinedSession += HandleEventJoinedSession;
        itsNetworkClient.EventLeftSession += HandleEventLeftSession;
        itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();
        // Stopping a session clears all locks, the same as leaving or losing the connection.
        itsNetworkServer.EventStopSession += HandleEventStopSession;

        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        // init nirvana - parent of all nodes not on speaker monitor
        CreateNirvana();
    }

    /// <summary>
    /// Logs the size of each collection to the Unity console. The frozen list and the root
    /// depth-sorted list are not among them.
    /// </summary>
    private void PrintData()
    {
        Debug.Log("itsSceneGraphNodes: " + itsSceneGraphNodes.Count);
        Debug.Log("itsSceneGraphLayers: " + itsSceneGraphLayers.Count);
        Debug.Log("itsSceneGraphEmpties: " + itsSceneGraphEmpties.Count);
        Debug.Log("itsSceneGraphViewports: " + itsSceneGraphViewports.Count);
        Debug.Log("itsSceneGraphCameras: " + itsSceneGraphCameras.Count);
        Debug.Log("itsSceneGraphAnimationNodes: " + itsSceneGraphAnimationNodes.Count);
        Debug.Log("itsSceneGraphAnimations: " + itsSceneGraphAnimations.Count);
        Debug.Log("itsSceneGraphRecordings: " + itsSceneGraphRecordings.Count);
        Debug.Log("itsSceneGraphLines: " + itsSceneGraphLines.Count);
        Debug.Log("itsSceneGraphImages: " + itsSceneGraphImages.Count);
        Debug.Log("itsSceneGraphMeshes: " + itsSceneGraphMeshes.Count);
        Debug.Log("itsSceneGraphRootNodes: " + itsSceneGraphRootNodes.Count);
        Debug.Log("itsSceneGraphRootLayers: " + itsSceneGraphRootLayers.Count);
        Debug.Log("itsSceneGraphRootNodesSelected: " + itsSceneGraphRootNodesSelected.Count);
        Debug.Log("itsSceneGraphFavouritesSelected: " + itsSceneGraphFavouritesSelected.Count);
        Debug.Log("itsSceneGraphRootLayersSelected: " + itsSceneGraphRootLayersSelected.Count);
        Debug.Log("itsSceneGraphFavouriteLayersSelected: " + itsSceneGraphFavouriteLayersSelected.Count);
        Debug.Log("itsSceneGraphRootEmptiesSelected: " + itsSceneGraphRootEmptiesSelected.Count);
        Debug.Log("itsSceneGraphFavouriteEmptiesSelected: " + itsSceneGraphFavouriteEmptiesSelected.Count);
        Debug.Log("itsSceneGraphRootViewportsSelected: " + itsSceneGraphRootViewportsSelected.Count);
        Debug.Log("itsSceneGraphFavouriteViewportsSelected: " + itsSceneGraphFavouriteViewportsSelected.Count);
        Debug.Log("itsSceneGraphRootNodesActive: " + itsSceneGraphRootNodesActive.Count);
        Debug.Log("itsSceneGraphNodesSelected: " + itsSceneGraphNodesSelected.Count);
        Debug.Log("itsSceneGraphNodesLocked: " + itsSceneGraphNodesLocked.Count);
        Debug.Log("itsSceneGraphNodesLockedActive: " + itsSceneGraphNodesLockedActive.Count);
        Debug.Log("itsSceneGraphLayersSelected: " + itsSceneGraphLayersSelected.Count);
        Debug.Log("itsSceneGraphEmptiesSelected: " + itsSceneGraphEmptiesSelected.Count);
        Debug.Log("itsSceneGraphViewportsSelected: " + itsSceneGraphViewportsSelected.Count);
        Debug.Log("itsSceneGraphNodesActive: " + itsSceneGraphNodesActive.Count);
        Debug.Log("itsSceneGraphNodesSortedByDepth: " + itsSceneGraphNodesSortedByDepth.Count);
    }

    /// <summary>
    /// creates an empty the has the function of a nirvana where all non on speakerdisplay visible elements can go to be able to be deactivated without being destroyed
    /// </summary>
    private void CreateNirvana()
    {
        // Registering through AddSceneGraphEmpty with this ID skips the layer-and-group depth list
        // and EventNodeCreated, because both are guarded against itsIDNirvana.
        TTSceneGraphEmpty aEmpty = new TTSceneGraphEmpty(itsIDNirvana,false,"nirvana",this, itsUniverse);
        AddSceneGraphEmpty(aEmpty, null);

        // Read back from the empty dictionary, so itsNirvana is the very instance that was
        // registered.
        itsNirvana = GetSceneGraphEmpty(itsIDNirvana);
        // Dropped from the root list so that DeleteAllSceneGraphNodes, UpdateAlphaOnRootNodes and
        // the depth recalculation never reach it. List.Remove just returns false if it was not
        // there.
        itsSceneGraphRootNodes.Remove(itsNirvana);
    }

    public TTSceneGraphNode GetNirvana()
    {
        return itsNirvana;
    }

    //
    // Handling Node
    //

    /// <summary>
    /// called when a node is deleted
    /// removes the Node from all lists it might be contained in
    /// </summary>
    /// <param name="theNodeID"></param>
    private void OnSceneGraphAnimationsNodeDeleted(Guid theNodeID)
    {
        // Each type-specific handler first removes the node from its own typed collections and
        // then calls OnSceneGraphNodeDeleted. That call still needs the node in itsSceneGraphNodes
        // to turn the ID into an object.
        if (itsSceneGraphAnimationNodes.ContainsKey(theNodeID))
        {
            itsSceneGraphAnimationNodes.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphRecordingNodeDeleted(Guid theNodeID)
    {
        if (itsSceneGraphRecordings.ContainsKey(theNodeID))
        {
            itsSceneGraphRecordings.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphLayerDeleted(Guid theNodeID)
    {
        // A layer sits in both depth lists, the root and root-selected lists, the favourite and
        // selected lists, and the layer dictionary, so all of them are cleared here.
        if (itsSceneGraphLayers.ContainsKey(theNodeID))
        {
            TTSceneGraphLayer aLayer = itsSceneGraphLayers[theNodeID];
            itsSceneGraphLayersDepthsortedList.Remove(aLayer);
            itsSceneGraphLayersAndGroupsDepthsortedList.Remove(aLayer);
            itsSceneGraphRootLayers.Remove(aLayer);
            itsSceneGraphRootLayersSelected.Remove(aLayer);
            itsSceneGraphFavouriteLayersSelected.Remove(aLayer);
            itsSceneGraphLayers.Remove(theNodeID);
            itsSceneGraphLayersSelected.Remove(aLayer);
        }

        // EventNodeDestroyedLayer fires only after both typed and generic cleanup, so listeners
        // see a graph that no longer contains the layer.
        OnSceneGraphNodeDeleted(theNodeID);

        if (EventNodeDestroyedLayer != null) EventNodeDestroyedLayer(theNodeID);
    }

    private void OnSceneGraphEmptyDeleted(Guid theNodeID)
    {
        // Empties have no typed root list; the generic root list is handled in
        // OnSceneGraphNodeDeleted.
        if (itsSceneGraphEmpties.ContainsKey(theNodeID))
        {
            TTSceneGraphEmpty aEmpty = itsSceneGraphEmpties[theNodeID];
            itsSceneGraphLayersAndGroupsDepthsortedList.Remove(aEmpty);
            itsSceneGraphRootEmptiesSelected.Remove(aEmpty);
            itsSceneGraphFavouriteEmptiesSelected.Remove(aEmpty);
            itsSceneGraphEmptiesSelected.Remove(aEmpty);
            itsSceneGraphEmpties.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);

        if (EventNodeDestroyedEmpty != null) EventNodeDestroyedEmpty(theNodeID);
    }

    private void OnSceneGraphViewportDeleted(Guid theNodeID)
    {
        // Viewports are not in any depth-sorted list, so only selection lists and the dictionary
        // need clearing.
        if (itsSceneGraphViewports.ContainsKey(theNodeID))
        {
            TTSceneGraphViewport aViewport = itsSceneGraphViewports[theNodeID];
            itsSceneGraphRootViewportsSelected.Remove(aViewport);
            itsSceneGraphFavouriteViewportsSelected.Remove(aViewport);
            itsSceneGraphViewportsSelected.Remove(aViewport);
            itsSceneGraphViewports.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);

        if (EventNodeDestroyedViewport != null) EventNodeDestroyedViewport(theNodeID);
    }

    private void OnSceneGraphCameraDeleted(Guid theNodeID)
    {
        if (itsSceneGraphCameras.ContainsKey(theNodeID))
        {
            itsSceneGraphCameras.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphLineDeleted(Guid theNodeID)
    {
        if (itsSceneGraphLines.ContainsKey(theNodeID))
        {
            itsSceneGraphLines.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphAnimationDeleted(Guid theNodeID)
    {
        if (itsSceneGraphAnimations.ContainsKey(theNodeID))
        {
            itsSceneGraphAnimations.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphImageDeleted(Guid theNodeID)
    {
        if (itsSceneGraphImages.ContainsKey(theNodeID))
        {
            itsSceneGraphImages.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphMeshDeleted(Guid theNodeID)
    {
        if (itsSceneGraphMeshes.ContainsKey(theNodeID))
        {
            itsSceneGraphMeshes.Remove(theNodeID);
        }

        OnSceneGraphNodeDeleted(theNodeID);
    }

    private void OnSceneGraphNodeDeleted(Guid theNodeID)
    {
        // The lookup must come before the removal on the next line. With the two swapped, the
        // lookup would fail and the node would stay in every list below.
        TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);
        itsSceneGraphNodes.Remove(theNodeID);
        // Every shared list and lock map is cleared of the node. Removing a node that is absent
        // from a list changes nothing.
        itsSceneGraphRootNodes.Remove(aNode);
        itsSceneGraphRootNodesSelected.Remove(aNode);
        itsSceneGraphFavouritesSelected.Remove(aNode);
        itsSceneGraphRootNodesActive.Remove(aNode);
        itsSceneGraphNodesSelected.Remove(aNode);
        itsSceneGraphNodesFreezed.Remove(aNode);
        itsSceneGraphNodesLocked.Remove(aNode);
        itsSceneGraphNodesLockedActive.Remove(aNode);
        itsSceneGraphNodesActive.Remove(aNode);
    }

    /// <summary>
    /// move node between nirvana and another node
    /// </summary>
    /// <param name="theNode"></param>
    /// <param name="theParent"></param>
    public void MoveNodeToOrFromNirvana(TTSceneGraphNode theNode, TTSceneGraphNode theParent)
    {
        // Parking a node in the nirvana disables its GameObject, and moving it to any other parent
        // enables it again.
        Transform aTransform = theNode.GetTransform();
        
        if (theParent == itsNirvana)
        {
            aTransform.gameObject.SetActive(false);
        }
        else
        {
            aTransform.gameObject.SetActive(true);
        }

        // Local position, rotation and scale are captured before SetParent and written back
        // afterwards, so the node keeps the same local pose under its new parent. For example, a
        // local position of (1,0,0) stays (1,0,0) under the new parent.
        Vector3 aPosition = aTransform.localPosition;
        Quaternion aRotation = aTransform.localRotation;
        Vector3 aScale = aTransform.localScale;

        theNode.SetParent(theParent);

        aTransform.localPosition = aPosition;
        aTransform.localRotation = aRotation;
        aTransform.localScale = aScale;
    }


   

    /// <summary>
    /// adds a node to a list of root nodes or removes it from the list depending on the bool
    /// </summary>
    /// <param name="theNode"></param>
    /// <param name="theIsRoot"></param>
    private void AddRemoveRootNode(TTSceneGraphNode theNode, bool theIsRoot)
    {
        // Called through each node's EventChangeRootStatus, which the Add methods subscribe.
        // Becoming root fills only the root list and, for layers, the root-layer list. Root
        // selection lists are filled by SetNodeSelected, and only if the node is root when it is
        // selected.
        if (theIsRoot)
        {
            // set up root lists

            itsSceneGraphRootNodes.Add(theNode);
            if (theNode is TTSceneGraphLayer)
            {
                this.AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayers, theNode as TTSceneGraphLayer, "RootLayers");
            }

            // The nirvana's own root changes are kept silent for listeners.
            if (theNode.GetID() != itsIDNirvana && EventNodeMadeRoot != null)
                EventNodeMadeRoot(theNode.GetID(), true);
        }
        else
        {
            // Losing root status also removes the node from the root selected and root active
            // lists, including their typed variants, so those lists only contain current roots.
            itsSceneGraphRootNodes.Remove(theNode);
            this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
            this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");

            if (theNode is TTSceneGraphLayer)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayers, theNode as TTSceneGraphLayer, "RootLayers");
                this.RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
            }
            else if (theNode is TTSceneGraphEmpty)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
            }
            else if (theNode is TTSceneGraphViewport)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
            }

            if (theNode.GetID() != itsIDNirvana && EventNodeMadeRoot != null)
                EventNodeMadeRoot(theNode.GetID(), false);
        }
    }




    /// <summary>
    /// determines if a depth node has content inside
    /// </summary>
    public bool GetNodeHasContent(TTSceneGraphNode theRootNode)
    {
        // Walks the whole subtree including the root node itself. Only layers can report content,
        // so a tree made only of empties or viewports yields false. The walk stops at the first
        // layer that has content.
        List<TTSceneGraphNode> aNodesInTree = new List<TTSceneGraphNode>();
        GetNodeTree(theRootNode, ref aNodesInTree);

        foreach (TTSceneGraphNode aNode in aNodesInTree)
        {
            TTSceneGraphLayer aLayer = aNode as TTSceneGraphLayer;
            if (aLayer != null)
            {
                if (aLayer.GetHasContent())
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// get all child nodes of theNode in local hierarchy depthfirst, inc theNode self
    /// </summary>
    /// <param name="theRoot"></param>
    /// <param name="theListOfNodesInTree"></param>
    public void GetNodeTree(TTSceneGraphNode theRoot, ref List<TTSceneGraphNode> theListOfNodesInTree)
    {
        // Pre-order depth-first: a node is appended before its children. For root A with children
        // B (which has child C) and D, the result is A, B, C, D. The list is appended to, not
        // cleared, so pass an empty one.
        theListOfNodesInTree.Add(theRoot);

        foreach (TTSceneGraphNode aNode in theRoot.GetChildNodes())
        {
            GetNodeTree(aNode, ref theListOfNodesInTree);
        }
    }


    /// <summary>
    /// Activates each selected node, then broadcasts the whole active set as this member's active
    /// locks.
    /// </summary>
    public void MakeAllSelectedActive()
    {
        foreach (TTSceneGraphNode aNode in GetSceneGraphNodesSelected())
        {
            SetNodeActive(aNode, true);
        }

        itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
    }

    /// <summary>
    /// Deactivates every selected node but leaves it selected, then broadcasts the remaining active
    /// set.
    /// </summary>
    public void MakeAllActiveSelected()
    {
        foreach (TTSceneGraphNode aNode in GetSceneGraphNodesSelected())
        {
            SetNodeActive(aNode, false);
        }

        itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
    }

    /// <summary>
    /// selects all the children of theRootNode or deselects it
    /// </summary>
    /// <param name="theRootNode"></param>
    /// <param name="theSelect"></param>
    public void SetTreeSelected(TTSceneGraphNode theRootNode, bool theSelect)
    {
        // Only the root's state is checked. If the root already has the requested state, its
        // children are left untouched even if theirs differs.
        if ((GetSceneGraphNodesSelected().Contains(theRootNode) == theSelect))
            return;

        List<TTSceneGraphNode> aTree = new List<TTSceneGraphNode>();
        GetNodeTree(theRootNode, ref aTree);

        // SetNodeSelected skips nodes locked by other members, so a partly locked tree is only
        // partly changed.
        foreach (TTSceneGraphNode aNode in aTree)
        {
            SetNodeSelected(aNode, theSelect);
        }

        // Deselecting also deactivates nodes, so the active lock set is resent. Selecting leaves
        // the active set unchanged, so nothing is sent then.
        if (!theSelect)
            itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
    }

    /// <summary>
    /// deselect nodes that are currently selected
    /// </summary>
    public void DeselectNodesSelected()
    {
        // This is the live selection list. The loop reads index 0 each time and runs for the count
        // taken at the start, relying on SetNodeSelected(…, false) removing that entry from this
        // same list so the next node shifts to index 0.
        List<TTSceneGraphNode> aListOfNodes = GetSceneGraphNodesSelected();

        for (int i = 0, aCount = aListOfNodes.Count; i < aCount; i++)
        {
            SetNodeSelected(aListOfNodes[0], false);
        }

        itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
    }

    /// <summary>
    /// call when depth selection list has changed to setup selections correctly
    /// </summary>
    public void SelectionChanged()
    {
        // Favourite selections are reset on every ordinary selection change.
        // FavouriteSelectionChanged is the path that leaves them intact.
        itsSceneGraphFavouritesSelected.Clear();
        itsSceneGraphFavouriteLayersSelected.Clear();
        itsSceneGraphFavouriteEmptiesSelected.Clear();
        itsSceneGraphFavouriteViewportsSelected.Clear();

        List<TTSceneGraphNode> aSelectedNodes = GetSceneGraphRootNodesSelected();

        // Only root selected nodes are sent. Receivers expand each ID to its whole subtree in
        // HandleEventReceivedNodeLock.
        itsNetworkClient.SendNodesLock(aSelectedNodes);

        if (EventSelectionChanged != null) 
            EventSelectionChanged(GetSceneGraphRootNodesSelected().Count);
    }

    /// <summary>
    /// call when favourites are selected to not reset favourites list
    /// </summary>
    public void FavouriteSelectionChanged()
    {
        if (EventFavouriteSelectionChanged != null)
            EventFavouriteSelectionChanged();
    }

    /// <summary>
    /// just clears the favourites list
    /// </summary>
    public void ClearFavouritesSelected()
    {
        itsSceneGraphFavouritesSelected.Clear();
        itsSceneGraphFavouriteLayersSelected.Clear();
        itsSceneGraphFavouriteEmptiesSelected.Clear();
        itsSceneGraphFavouriteViewportsSelected.Clear();
    }

    /// <summary>
    /// get all selected favourite nodes, independent of id
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphNode> GetFavouritesSelected()
    {
        return itsSceneGraphFavouritesSelected;
    }

    /// <summary>
    /// checks if a favourite node is selected. 
    /// </summary>
    /// <param name="theFavourite"></param>
    /// <returns></returns>
    public bool GetIsFavouriteSelected(TTSceneGraphNode theFavourite)
    {
        return itsSceneGraphFavouritesSelected.Contains(theFavourite);
    }

    /// <summary>
    /// select or deselect favourites
    /// </summary>
    /// <param name="theNode"></param>
    /// <param name="theIsSelected"></param>
    public void SetFavouriteSelected(TTSceneGraphNode theNode, bool theIsSelected)
    {
        // Keeps the combined favourites list and the one typed list that matches the node's type
        // in step. Nodes of any other type go only into the combined list.
        if (theIsSelected)
        {
            this.AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphFavouritesSelected, theNode, "FavouritesSelected");

            if (theNode is TTSceneGraphLayer)
            {
                this.AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphFavouriteLayersSelected, theNode as TTSceneGraphLayer, "FavouriteLayersSelected");
            }
            else if (theNode is TTSceneGraphEmpty)
            {
                this.AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphFavouriteEmptiesSelected, theNode as TTSceneGraphEmpty, "FavouriteEmptiesSelected");
            }
            else if (theNode is TTSceneGraphViewport )
            {
                this.AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphFavouriteViewportsSelected, theNode as TTSceneGraphViewport, "FavouriteViewportsSelected");
            }
        }
        else
        {
            this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphFavouritesSelected, theNode, "FavouritesSelected");

            if (theNode is TTSceneGraphLayer)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphFavouriteLayersSelected, theNode as TTSceneGraphLayer, "FavouriteLayersSelected");
            }
            else if (theNode is TTSceneGraphEmpty)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphFavouriteEmptiesSelected, theNode as TTSceneGraphEmpty, "FavouriteEmptiesSelected");
            }
            else if (theNode is TTSceneGraphViewport)
            {
                this.RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphFavouriteViewportsSelected, theNode as TTSceneGraphViewport, "FavouriteViewportsSelected");
            }
        }
    }

    private void HandleEventReceivedClientConnected(string theNetworkID)
    {
        // When another member connects, this member resends its full selection, not just the
        // roots, as locks, and also its frozen nodes, so the newcomer learns the current state.
        itsNetworkClient.SendNodesLock(GetSceneGraphNodesSelected());
        itsNetworkClient.SendNodesFreeze(itsSceneGraphNodesFreezed, true);

        // Resolution and aspect come from settings unless auto mode is on, in which case they come
        // from the display manager's preview. For example, 1920×1080 gives resolution 1920 and
        // aspect 1920 / 1080 ≈ 1.78; dividing the int by the float y yields a float.
        int aResolution = TTGlobals.GetSettingCanvasResolution();
        float aAspect = TTGlobals.GetSettingCanvasAspect();

        if (TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto))
        {
            Vector2 aResolutionPreview = itsDisplayManager.GetCanvasResolutionForAutoMode();
            aResolution = Mathf.RoundToInt(aResolutionPreview.x);
            aAspect = aResolution / aResolutionPreview.y;
        }

        // Only the host pushes the canvas size and the point counts of rewound layers to the
        // session.
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
        {
            itsNetworkClient.SendCanvasChanged(aResolution, aAspect);
            SyncLayerPointCount();
        }
    }


    public void SyncLayerPointCount()
    {
        // Point counts are sent only for layers whose IsRewinded is true; all other layers are
        // skipped.
        foreach (TTSceneGraphLayer aLayer in GetSceneGraphLayers().Values)
        {
            if (!aLayer.IsRewinded)
                continue;

            int aCount = aLayer.GetNumberOfVisiblePoints();
            itsNetworkClient.SendLayerSetPointCount(aLayer, aCount);
        }
    }

    /// <summary>
    /// Sends the given count for one layer directly, without checking IsRewinded.
    /// </summary>
    public void SyncLayerPointCount(TTSceneGraphLayer itsLayer, int count)
    {
        itsNetworkClient.SendLayerSetPointCount(itsLayer, count);
        
    }
    
    /// <summary>
    /// A specific member went away, so only its selection locks and active locks are removed. Locks
    /// held by others stay.
    /// </summary>
    private void HandleEventReceivedClientDisconnected(string theNetworkID)
    {
        RemoveLocksForNetworkID(theNetworkID);
        RemoveLocksActiveForNetworkID(theNetworkID);

        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    /// <summary>
    /// Fired when this member's own connection ends. Every lock from every member is cleared,
    /// including active locks.
    /// </summary>
    private void HandleEventReceivedClientDisconnect()
    {
        RemoveLocks();
        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    private void HandleEventStopSession(bool isOnlineSession)
    {
        RemoveLocks();
        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    /// <summary>
    /// After all locks are dropped, the CanvasResolution setting-changed event is raised so
    /// listeners of that setting run again.
    /// </summary>
    private void HandleEventLeftSession()
    {
        RemoveLocks();
        Debug.Log("Left session, trigger resolution change");
        TTGlobals.OnEventSettingChanged(TTSetting.CanvasResolution);
        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    /// <summary>
    /// Joining as a non-host wipes the local graph through DeleteAllSceneGraphNodes; a host keeps
    /// its nodes.
    /// </summary>
    private void HandleEventJoinedSession()
    {
        if (itsNetwork.GetNetworkType() != TTNetwork.eNetworkType.eHost)
        {
            Debug.Log("Delete all scene graph nodes!");
            DeleteAllSceneGraphNodes();
        }
    }

    /// <summary>
    /// Matches are collected first and removed in a second pass, because a Dictionary cannot be
    /// modified while it is being enumerated.
    /// </summary>
    private void RemoveLocksForNetworkID(string theNetworkID)
    {
        List<TTSceneGraphNode> aNodesToRemove = new List<TTSceneGraphNode>();
        foreach (KeyValuePair<TTSceneGraphNode,string> aKVP in itsSceneGraphNodesLocked)
        {
            if (aKVP.Value == theNetworkID)
            {
                aNodesToRemove.Add(aKVP.Key);
            }
        }

        foreach (TTSceneGraphNode aNode in aNodesToRemove)
        {
            itsSceneGraphNodesLocked.Remove(aNode);
        }
    }

    private void RemoveLocks()
    {
        itsSceneGraphNodesLocked.Clear();
        itsSceneGraphNodesLockedActive.Clear();
    }

    private void RemoveLocksActiveForNetworkID(string theNetworkID)
    {
        List<TTSceneGraphNode> aNodesToRemove = new List<TTSceneGraphNode>();
        foreach (KeyValuePair<TTSceneGraphNode, string> aKVP in itsSceneGraphNodesLockedActive)
        {
            if (aKVP.Value == theNetworkID)
            {
                aNodesToRemove.Add(aKVP.Key);
            }
        }

        foreach (TTSceneGraphNode aNode in aNodesToRemove)
        {
            itsSceneGraphNodesLockedActive.Remove(aNode);
        }
    }




    private void HandleEventReceivedNodeFreeze(TTNetworkMessageNodeFreeze theMessage)
    {


        // Unknown IDs are logged and skipped. The rest receive the message's freeze flag, and then
        // one EventFreezingChanged is raised for the whole batch.
        foreach (Guid aNodeID in theMessage.itsNodeIDs)
        {
            TTSceneGraphNode aNode = GetSceneGraphNode(aNodeID);

            if (aNode == null)
            {
                Debug.LogError("aNode: " + aNodeID);
                continue;
            }

            FreezeNode(aNode, theMessage.itsFreeze);
        }

        if (EventFreezingChanged != null)
            EventFreezingChanged();

    }

    public void FreezeNode(TTSceneGraphNode theNode, bool theFreeze)
    {



        // Freezing an already frozen node, or unfreezing one that is not frozen, changes nothing.
        // No event is raised and nothing is sent here.
        if (theFreeze)
        {
            if (!itsSceneGraphNodesFreezed.Contains(theNode))
                itsSceneGraphNodesFreezed.Add(theNode);
        }
        else
        {
            if (itsSceneGraphNodesFreezed.Contains(theNode))
                itsSceneGraphNodesFreezed.Remove(theNode);
        }
    }

    /// <summary>
    /// Counts frozen nodes only among the local selection.
    /// </summary>
    public int GetCountOfFreezedSelectedNodes()
    {
        int aCount = 0;
        foreach (TTSceneGraphNode aNode in itsSceneGraphNodesSelected)
        {
            if(GetNodeIsFreezed(aNode))
                aCount++;
        }

        return aCount;
    }

    /// <summary>
    /// Each message carries the sender's complete lock set, so that sender's previous locks are
    /// dropped first and rebuilt from the message.
    /// </summary>
    private void HandleEventReceivedNodeLock(TTNetworkMessageNodeLock theMessage)
    {   
        RemoveLocksForNetworkID(theMessage.itsNetworkID);

        foreach (Guid aNodeID in theMessage.itsNodeIDs)
        {
            TTSceneGraphNode aRoot = GetSceneGraphNode(aNodeID);

            List<TTSceneGraphNode> aListOfNodes = new List<TTSceneGraphNode>();

            if (aRoot == null)
            {
                Debug.LogError("theRootIsNull: " + aNodeID);
                continue;
            }

            // Locking a root locks its whole subtree, as collected by GetNodeTree.
            GetNodeTree(aRoot, ref aListOfNodes);

            foreach (TTSceneGraphNode aNodeInTree in aListOfNodes)
            {
                // If this member has a node of the locked subtree selected, the remote lock wins.
                // The node is deselected locally and the reduced selection is resent at once, but
                // the node is not added to the locked map in this pass.
                if (itsSceneGraphNodesSelected.Contains(aNodeInTree))
                {
                    SetNodeSelected(aNodeInTree, false);
                    itsNetworkClient.SendNodesLock(GetSceneGraphNodesSelected());
                }
                else
                {
                    // A node already locked by another member keeps that member's entry, so a
                    // second member's lock on the same node is not recorded.
                    if (!itsSceneGraphNodesLocked.ContainsKey(aNodeInTree))
                        itsSceneGraphNodesLocked.Add(aNodeInTree, theMessage.itsNetworkID);
                }
            }
        }
        
        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    /// <summary>
    /// Same replace-then-rebuild pattern for active locks, but with no local conflict handling, and
    /// unknown IDs are skipped without a log.
    /// </summary>
    private void HandleEventReceivedNodeLockActive(TTNetworkMessageNodeLockActive theMessage)
    {
        RemoveLocksActiveForNetworkID(theMessage.itsNetworkID);

        foreach (Guid aNodeID in theMessage.itsNodeIDs)
        {
            TTSceneGraphNode aRoot = GetSceneGraphNode(aNodeID);

            List<TTSceneGraphNode> aListOfNodes = new List<TTSceneGraphNode>();

            if (aRoot == null)
                continue;

            GetNodeTree(aRoot, ref aListOfNodes);

            foreach (TTSceneGraphNode aNodeInTree in aListOfNodes)
            {
                if (!itsSceneGraphNodesLockedActive.ContainsKey(aNodeInTree))
                    itsSceneGraphNodesLockedActive.Add(aNodeInTree, theMessage.itsNetworkID);
            }
        }

        if (EventLockingChanged != null)
            EventLockingChanged();
    }

    /// <summary>
    /// The null check avoids the ArgumentNullException that Dictionary.ContainsKey throws for a
    /// null key.
    /// </summary>
    public bool GetNodeIsLocked(TTSceneGraphNode theNode)
    {
        if (theNode == null) return false;

        return itsSceneGraphNodesLocked.ContainsKey(theNode);
    }

    public bool GetNodeIsFreezed(TTSceneGraphNode theNode)
    {
        return itsSceneGraphNodesFreezed.Contains(theNode);
    }

    public List<TTSceneGraphNode> GetSceneGraphNodesFreezed()
    {
        return itsSceneGraphNodesFreezed;
    }

    public bool GetNodeIsLockedActive(TTSceneGraphNode theNode)
    {
        if (theNode == null) return false;

        return itsSceneGraphNodesLockedActive.ContainsKey(theNode);
    }

    /// <summary>
    /// A node locked by another member can be neither selected nor deselected locally.
    /// </summary>
    public void SetNodeSelected(TTSceneGraphNode theNode, bool theIsSelected)
    {
        if (itsSceneGraphNodesLocked.ContainsKey(theNode))
            return;

        // Only layers, empties and viewports take part in selection. A call for any other node
        // type does nothing and raises no event.
        if (theNode is TTSceneGraphLayer || theNode is TTSceneGraphEmpty || theNode is TTSceneGraphViewport)
        {
            if (theIsSelected)
            {
                // adding to selected lists
                this.AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesSelected, theNode, "NodesSelected");
                if (theNode is TTSceneGraphLayer)
                    this.AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphLayersSelected, theNode as TTSceneGraphLayer, "LayersSelected");
                else if (theNode is TTSceneGraphEmpty)
                    this.AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
                else if (theNode is TTSceneGraphViewport)
                    this.AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");

                // adding to root lists
                if (itsSceneGraphRootNodes.Contains(theNode))
                {
                    // Root selection lists are updated only if the node is a root at the time of
                    // this call.
                    this.AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
                    if (theNode is TTSceneGraphLayer)
                        this.AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
                    else if (theNode is TTSceneGraphEmpty)
                        this.AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "RootEmptiesSelected");
                    else if (theNode is TTSceneGraphViewport)
                        this.AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "RootViewportsSelected");
                }

                if (EventNodeSelected != null) EventNodeSelected(theNode.GetID());
            }
            else
            {              
                // Deselecting first deactivates the node, so EventNodeDeactivated is raised before
                // EventNodeDeselected.
                SetNodeActive(theNode, false);

                // removing from selected lists
                this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesSelected, theNode, "NodesSelected");
                if (theNode is TTSceneGraphLayer)
                    this.RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphLayersSelected, theNode as TTSceneGraphLayer, "LayersSelected");
                else if (theNode is TTSceneGraphEmpty)
                    this.RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
                else if (theNode is TTSceneGraphViewport)
                    this.RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");

                // removing from root lists
                if (itsSceneGraphRootNodes.Contains(theNode))
                {
                    this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
                    if (theNode is TTSceneGraphLayer)
                        this.RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
                    else if (theNode is TTSceneGraphEmpty)
                        this.RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
                    else if (theNode is TTSceneGraphViewport)
                        this.RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
                }

                if (EventNodeDeselected != null) EventNodeDeselected(theNode.GetID());
            }
        }
    }

    /// <summary>
    /// Adds only when the node is absent, which keeps the lists free of duplicates; Contains is a
    /// linear scan.
    /// </summary>
    private void AddNodeToListSecure<T>(ref List<T> theList, T theNode, string theListName) where T : TTSceneGraphNode
    {
        if (!theList.Contains(theNode))
        {
            theList.Add(theNode);
        }
    }

    /// <summary>
    /// Removes only when the node is present, so absent nodes are ignored.
    /// </summary>
    private void RemoveNodeFromListSecure<T>(ref List<T> theList, T theNode, string theListName) where T : TTSceneGraphNode
    {
        if (theList.Contains(theNode))
        {
            theList.Remove(theNode);
        }
    }

    /// <summary>
    /// Checks neither selection nor locks. Activation events are raised even when the node already
    /// had the requested state.
    /// </summary>
    public void SetNodeActive(TTSceneGraphNode theNode, bool theIsActive)
    {
        // adding to active lists
        if (theIsActive)
        {
            this.AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesActive, theNode, "NodesActive");

            // The root active list is touched only if the node is a root right now.
            if (itsSceneGraphRootNodes.Contains(theNode))
            {
                this.AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");
            }

            if (EventNodeActivated != null) EventNodeActivated(theNode.GetID());
        }
        else
        {
            // removing from active lists
            this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesActive, theNode, "NodesActive");
            if (itsSceneGraphRootNodes.Contains(theNode))
            {
                this.RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");
            }

            if (EventNodeDeactivated != null) EventNodeDeactivated(theNode.GetID());
        }
    }


    /// <summary>
    /// depthworld
    /// </summary>
    /// <param name="theNode1"></param>
    /// <param name="theNode2"></param>
    /// <returns></returns>
    public int CompareNodesByDepth(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        // Comparison for List.Sort in ascending world depth. For example, depths 3998 and 4000
        // give −1, so the 3998 node comes first.
        float aDepth1 = theNode1.GetDepthWorld();
        float aDepth2 = theNode2.GetDepthWorld();

        return aDepth1.CompareTo(aDepth2);
    }

    /// <summary>
    /// adds an animations node and sets it's parent and root node status
    /// </summary>
    /// <param name="theAnimationsNode"></param>
    /// <param name="theParent"></param>
    public void AddSceneGraphAnimationsNode(TTSceneGraphAnimations theAnimationsNode, TTSceneGraphNode theParent)
    {
        // The root-status handler is subscribed before the duplicate check, while the destroy
        // handler is subscribed only on first registration.
        theAnimationsNode.EventChangeRootStatus += AddRemoveRootNode;

        if (!itsSceneGraphAnimationNodes.ContainsKey(theAnimationsNode.GetID()))
        {
            // An animations node is placed under its parent here. With a null parent an error is
            // logged, but the node is still registered.
            if (theParent != null)
            {
                theAnimationsNode.SetParent(theParent);
            }
            else
            {
                KGFDebug.LogError("TTSceneGraphAnimations node must not be set as root node! ", "TTSceneGraph");
            }
           


            itsSceneGraphAnimationNodes[theAnimationsNode.GetID()] = theAnimationsNode;
            itsSceneGraphNodes[theAnimationsNode.GetID()] = theAnimationsNode;

            theAnimationsNode.EventDestroy += OnSceneGraphAnimationsNodeDeleted;

        }

        // Raised even when the ID was already registered.
        if (EventNodeCreated != null) EventNodeCreated(theAnimationsNode.GetID());
    }

    /// <summary>
    /// Registers the recording and its handlers only; this method sets neither a parent nor root
    /// status.
    /// </summary>
    public void AddSceneGraphRecording(TTSceneGraphRecording theRecording)
    {
        theRecording.EventChangeRootStatus += AddRemoveRootNode;

        if (!itsSceneGraphRecordings.ContainsKey(theRecording.GetID()))
        {
            itsSceneGraphRecordings[theRecording.GetID()] = theRecording;
            itsSceneGraphNodes[theRecording.GetID()] = theRecording;


            theRecording.EventDestroy += OnSceneGraphRecordingNodeDeleted;

        }

        if (EventNodeCreated != null) EventNodeCreated(theRecording.GetID());
    }

    /// <summary>
    /// adds a layer and sets it as root node
    /// </summary>
    /// <param name="theSceneGraphLayer"></param>
    public void AddSceneGraphLayer(TTSceneGraphLayer theSceneGraphLayer)
    {
        // Registration, depth-list appending and root placement happen only for an unknown ID.
        // EventNodeCreated fires before SetIsRootNode, and the layer gets its sorted place on the
        // next depth recalculation.
        theSceneGraphLayer.EventChangeRootStatus += AddRemoveRootNode;

        if (!itsSceneGraphLayers.ContainsKey(theSceneGraphLayer.GetID()))
        {
            Guid aNodeID = theSceneGraphLayer.GetID();

            itsSceneGraphLayers[aNodeID] = theSceneGraphLayer;
            itsSceneGraphLayersDepthsortedList.Add(theSceneGraphLayer);
            itsSceneGraphLayersAndGroupsDepthsortedList.Add(theSceneGraphLayer);
            itsSceneGraphNodes[aNodeID] = theSceneGraphLayer;

            theSceneGraphLayer.EventDestroy += OnSceneGraphLayerDeleted;

            if (EventNodeCreated != null) EventNodeCreated(theSceneGraphLayer.GetID());

            theSceneGraphLayer.SetIsRootNode(transform, null);
        }
    }

    /// <summary>
    /// adds an empty to the scene graph.
    /// </summary>
    /// <param name="theEmpty"></param>
    public void AddSceneGraphEmpty(TTSceneGraphEmpty theEmpty, List<TTSceneGraphNode> theChildNodes)
    {
        Guid aNewID = theEmpty.GetID();
        
        // The nirvana is kept out of the layer-and-group depth list.
        if(theEmpty.GetID() != itsIDNirvana)
            itsSceneGraphLayersAndGroupsDepthsortedList.Add(theEmpty);

        theEmpty.EventChangeRootStatus += AddRemoveRootNode;
        // The dictionary indexer overwrites any entry with the same ID.
        itsSceneGraphEmpties[aNewID] = theEmpty;
        itsSceneGraphNodes[aNewID] = theEmpty;

        theEmpty.EventDestroy += OnSceneGraphEmptyDeleted;

        if (aNewID != itsIDNirvana && EventNodeCreated != null) EventNodeCreated(aNewID);

        theEmpty.SetIsRootNode(transform, null);
    }

    /// <summary>
    /// adds a viewport node and sets it as root
    /// </summary>
    /// <param name="theViewport"></param>
    public void AddSceneGraphViewport(TTSceneGraphViewport theViewport)
    { 
        theViewport.EventChangeRootStatus += AddRemoveRootNode;
        Guid aNewID = theViewport.GetID();
        


        // A new creation depth is fetched from the depth manager and stored on the viewport before
        // registration. The depth recalculation still pins a viewport's world depth at 10.
        float aDepthValue = itsDataStoreNodeDepthManager.GetNewCreationDepth(true, false);
        theViewport.SetDepth(aDepthValue);
        itsSceneGraphViewports[theViewport.GetID()] = theViewport;
        itsSceneGraphNodes[theViewport.GetID()] = theViewport;

        theViewport.EventDestroy += OnSceneGraphViewportDeleted;

        if (EventNodeCreated != null) EventNodeCreated(aNewID);

        theViewport.SetIsRootNode(transform, null);
    }

    /// <summary>
    /// adds a camera node and sets it as root
    /// </summary>
    /// <param name="theCamera"></param>
    public void AddSceneGraphCamera(TTSceneGraphCamera theCamera)
    {
        // Cameras become roots under this component's transform, like viewports, but get no
        // creation depth.
        Guid aNewID = theCamera.GetID();

        theCamera.EventChangeRootStatus += AddRemoveRootNode;
        itsSceneGraphCameras[theCamera.GetID()] = theCamera;
        itsSceneGraphNodes[theCamera.GetID()] = theCamera;

        theCamera.EventDestroy += OnSceneGraphCameraDeleted;

        if (EventNodeCreated != null) EventNodeCreated(aNewID);

        theCamera.SetIsRootNode(transform, null);
    }

    /// <summary>
    /// adds a line node to the Scene graph
    /// </summary>
    /// <param name="theSceneGraphLine"></param>
    public void AddSceneGraphLine(TTSceneGraphLine theSceneGraphLine)
    {
        // Lines, animations and meshes are registered without a creation depth or root placement.
        theSceneGraphLine.EventChangeRootStatus += AddRemoveRootNode;

        itsSceneGraphLines[theSceneGraphLine.GetID()] = theSceneGraphLine;
        itsSceneGraphNodes[theSceneGraphLine.GetID()] = theSceneGraphLine;

        theSceneGraphLine.EventDestroy += OnSceneGraphLineDeleted;

        if (EventNodeCreated != null) EventNodeCreated(theSceneGraphLine.GetID());
    }

    public void AddSceneGraphAnimation(TTSceneGraphAnimation theSceneGraphAnimation)
    {
        theSceneGraphAnimation.EventChangeRootStatus += AddRemoveRootNode;

        itsSceneGraphAnimations[theSceneGraphAnimation.GetID()] = theSceneGraphAnimation;
        itsSceneGraphNodes[theSceneGraphAnimation.GetID()] = theSceneGraphAnimation;

        theSceneGraphAnimation.EventDestroy += OnSceneGraphAnimationDeleted;

        if (EventNodeCreated != null) EventNodeCreated(theSceneGraphAnimation.GetID());
    }

    public void AddSceneGraphImage(TTSceneGraphImage theSceneGraphImage)
    {
        theSceneGraphImage.EventChangeRootStatus += AddRemoveRootNode;

        Guid aNewID = theSceneGraphImage.GetID();
        // Images get a creation depth from the depth manager before they are registered.
        theSceneGraphImage.SetDepth(itsDataStoreNodeDepthManager.GetNewCreationDepth(false, false), false);
        itsSceneGraphImages[aNewID] = theSceneGraphImage;
        itsSceneGraphNodes[aNewID] = theSceneGraphImage;


        theSceneGraphImage.EventDestroy += OnSceneGraphImageDeleted;

        if (EventNodeCreated != null) EventNodeCreated(theSceneGraphImage.GetID());
    }

    public void AddSceneGraphMesh(TTSceneGraphMesh theSceneGraphMesh)
    {
        theSceneGraphMesh.EventChangeRootStatus += AddRemoveRootNode;

        itsSceneGraphMeshes[theSceneGraphMesh.GetID()] = theSceneGraphMesh;
        itsSceneGraphNodes[theSceneGraphMesh.GetID()] = theSceneGraphMesh;

        theSceneGraphMesh.EventDestroy += OnSceneGraphMeshDeleted;

        if (EventNodeCreated != null) EventNodeCreated(theSceneGraphMesh.GetID());
    }

    /// <summary>
    /// get a root node by its index in the root node list
    /// </summary>
    /// <param name="theNodeID"></param>
    /// <returns></returns>
    public TTSceneGraphNode GetSceneGraphRootNode(int theNodeID)
    {
        // The argument is an index into the root list, not an ID. That list is re-sorted on every
        // depth recalculation, so an index does not stay tied to one node, and an out-of-range
        // index throws ArgumentOutOfRangeException.
        return itsSceneGraphRootNodes[theNodeID];
    }

    /// <summary>
    /// list of all root nodes of the scene graph
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphNode> GetSceneGraphRootNodes()
    {
        // Returns the live internal list, as do the other list and dictionary getters below, so a
        // caller that changes it changes this graph's state.
        return itsSceneGraphRootNodes;
    }

    /// <summary>
    /// list of all root nodes depth sorted
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphNode> GetSceneGraphRootNodesSortedByDepth()
    {
        // Filled by the last depth recalculation and empty until the first one runs.
        return itsSceneGraphRootNodesSortedByDepth;
    }

    /// <summary>
    /// returns all layers that are root nodes
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphLayer> GetSceneGraphRootLayers()
    {
        return itsSceneGraphRootLayers;
    }

    /// <summary>
    /// nodes that are root nodes and which are selected but can include non selected child nodes
    /// </summary>
    public List<TTSceneGraphNode> GetSceneGraphRootNodesSelected()
    {
        return itsSceneGraphRootNodesSelected;
    }

    /// <summary>
    /// layers that are selected and root layers
    /// </summary>
    public List<TTSceneGraphLayer> GetSceneGraphRootLayersSelected()
    {
        return itsSceneGraphRootLayersSelected;
    }

    /// <summary>
    /// favourite layers that are selected
    /// </summary>
    public List<TTSceneGraphLayer> GetSceneGraphFavouriteLayersSelected()
    {
        return itsSceneGraphFavouriteLayersSelected;
    }

    public List<TTSceneGraphEmpty> GetSceneGraphRootEmptiesSelected()
    {
        return itsSceneGraphRootEmptiesSelected;
    }

    public List<TTSceneGraphEmpty> GetSceneGraphFavouriteEmptiesSelected()
    {
        return itsSceneGraphFavouriteEmptiesSelected;
    }

    public List<TTSceneGraphViewport> GetSceneGraphRootViewportsSelected()
    {
        return itsSceneGraphRootViewportsSelected;
    }

    public List<TTSceneGraphViewport> GetSceneGraphFavouriteViewportsSelected()
    {
        return itsSceneGraphFavouriteViewportsSelected;
    }

    /// <summary>
    /// nodes that are root and set as active meaning they are displayed on the speaker
    /// </summary>
    public List<TTSceneGraphNode> GetSceneGraphRootNodesActive()
    {
        return itsSceneGraphRootNodesActive;
    }

    public List<TTSceneGraphNode> GetSceneGraphNodesSelected()
    {
        return itsSceneGraphNodesSelected;
    }

    public List<TTSceneGraphNode> GetSceneGraphNodesLocked()
    {
        // Exposes which nodes are locked, but not which member holds each lock.
        return KGFUtility.ToDynList(itsSceneGraphNodesLocked.Keys);
    }

    /// <summary>
    /// all nodes that are layers and selected - may contain double entries if child layer is selected
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphLayer> GetSceneGraphLayersSelected()
    {
        return itsSceneGraphLayersSelected;
    }

    /// <summary>
    /// all nodes that are empties and selected - may contain double entries if empty is selected
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphEmpty> GetSceneGraphEmptiesSelected()
    {
        return itsSceneGraphEmptiesSelected;
    }


    public List<TTSceneGraphViewport> GetSceneGraphViewportsSelected()
    {
        return itsSceneGraphViewportsSelected;
    }


    public List<TTSceneGraphNode> GetSceneGraphNodesActive()
    {
        return itsSceneGraphNodesActive;
    }

    /// <summary>
    /// access any node in the scene graph by its object id
    /// </summary>
    /// <param name="theObjectID"></param>
    /// <returns></returns>
    public TTSceneGraphNode GetSceneGraphNode(Guid theObjectID)
    {
        // An unknown ID logs a warning and returns null, so callers must check the result.
        if (itsSceneGraphNodes.ContainsKey(theObjectID))
        {
            return itsSceneGraphNodes[theObjectID];
        }
        else
        {
            KGFDebug.LogWarning("cannot find node with id: " + theObjectID, "TTSceneGraph");
        }

        return null;
    }


    /// <summary>
    /// deletes scene graph node wioth theNodeID from scene graph and destroys gameobject and data - will be removed from all you lists too
    /// </summary>
    /// <param name="theNodeID"></param>
    public void DeleteSceneGraphNode(Guid theNodeID)
    {
        // A root is destroyed together with its subtree; a non-root node goes through Destroy.
        TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);
        if (aNode.GetIsRootNode())
        {
            aNode.DestroyTree();
        }
        else
        {
            aNode.Destroy();
        }
    }

    public void DeleteAllSceneGraphNodes()
    {
        // The root list is copied first because the destroy handlers remove nodes from
        // itsSceneGraphRootNodes while the loop runs, which would break a foreach over the live
        // list. The nirvana is not in that list and is not destroyed.
        foreach (TTSceneGraphNode aNode in new List<TTSceneGraphNode>(GetSceneGraphRootNodes()))
        {
            aNode.DestroyTree();
        }
    }

    /// <summary>
    /// returns all layer nodes in the scene graph
    /// </summary>
    /// <returns></returns>
    public Dictionary<Guid, TTSceneGraphLayer> GetSceneGraphLayers()
    {
        return itsSceneGraphLayers;
    }

    public List<TTSceneGraphLayer> GetSceneGraphLayersAsDepthsortedList()
    {
        return itsSceneGraphLayersDepthsortedList;
    }
    
    public List<TTSceneGraphNode> GetSceneGraphLayersAndGroupsAsDepthsortedList()
    {
        return itsSceneGraphLayersAndGroupsDepthsortedList;
    }

    public TTSceneGraphLayer GetSceneGraphLayer(Guid theID)
    {
        if (itsSceneGraphLayers.ContainsKey(theID))
        {
            return itsSceneGraphLayers[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphEmpty> GetSceneGraphEmpties()
    {
        return itsSceneGraphEmpties;
    }

    public TTSceneGraphEmpty GetSceneGraphEmpty(Guid theID)
    {
        if (itsSceneGraphEmpties.ContainsKey(theID))
        {
            return itsSceneGraphEmpties[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphViewport> GetSceneGraphViewports()
    {
        return itsSceneGraphViewports;
    }


    public TTSceneGraphViewport GetSceneGraphViewport(Guid theID)
    {
        if (itsSceneGraphViewports.ContainsKey(theID))
        {
            return itsSceneGraphViewports[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphCamera> GetSceneGraphCameras()
    {
        return itsSceneGraphCameras;
    }

    public List<TTSceneGraphCamera> GetOrderedSceneGraphCameras()
    {
        
        // Copies the camera dictionary's values in enumeration order; no sorting is applied.
        List<TTSceneGraphCamera> aOrderedSGCameras = new List<TTSceneGraphCamera>();

        foreach (KeyValuePair<Guid, TTSceneGraphCamera> aCameraKVP in GetSceneGraphCameras())
        {
            aOrderedSGCameras.Add(aCameraKVP.Value);
        }

        return aOrderedSGCameras;
    }

    public TTSceneGraphCamera GetSceneGraphCamera(Guid theID)
    {
        if (itsSceneGraphCameras.ContainsKey(theID))
        {
            return itsSceneGraphCameras[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphAnimations> GetSceneGraphAnimationsNodes()
    {
        return itsSceneGraphAnimationNodes;
    }

    public TTSceneGraphAnimations GetSceneGraphAnimationsNode(Guid theID)
    {
        if (itsSceneGraphAnimationNodes.ContainsKey(theID))
        {
            return itsSceneGraphAnimationNodes[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphAnimation> GetSceneGraphAnimations()
    {
        return itsSceneGraphAnimations;
    }

    public TTSceneGraphAnimation GetSceneGraphAnimation(Guid theID)
    {
        if (itsSceneGraphAnimations.ContainsKey(theID))
        {
            return itsSceneGraphAnimations[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphRecording> GetSceneGraphRecordings()
    {
        return itsSceneGraphRecordings;
    }

    public TTSceneGraphRecording GetSceneGraphRecording(Guid theID)
    {
        if (itsSceneGraphRecordings.ContainsKey(theID))
        {
            return itsSceneGraphRecordings[theID];
        }
        return null;
    }

    public Dictionary<Guid, TTSceneGraphLine> GetSceneGraphLines()
    {
        return itsSceneGraphLines;
    }

    public Dictionary<Guid, TTSceneGraphImage> GetSceneGraphImages()
    {
        return itsSceneGraphImages;
    }

    public Dictionary<Guid, TTSceneGraphMesh> GetSceneGraphMeshes()
    {
        return itsSceneGraphMeshes;
    }

    public TTSceneGraphLine GetSceneGraphLine(Guid theID)
    {
        if (itsSceneGraphLines.ContainsKey(theID))
        {
            return itsSceneGraphLines[theID];
        }
        return null;
    }

    public TTSceneGraphImage GetSceneGraphImage(Guid theID)
    {
        if (itsSceneGraphImages.ContainsKey(theID))
        {
            return itsSceneGraphImages[theID];
        }
        return null;
    }

    public TTSceneGraphMesh GetSceneGraphMesh(Guid theID)
    {
        if (itsSceneGraphMeshes.ContainsKey(theID))
        {
            return itsSceneGraphMeshes[theID];
        }
        return null;
    }
    

    public List<TTSceneGraphNode> GetSceneGraphNodes(Guid[] theNodeIDs)
    {
        // A null ID array returns null rather than an empty list. Unknown IDs are left out after
        // GetSceneGraphNode's warning.
        if (theNodeIDs != null)
        {
            List<TTSceneGraphNode> aNodes = new List<TTSceneGraphNode>();

            foreach (Guid aNodeID in theNodeIDs)
            {
                TTSceneGraphNode aNode = GetSceneGraphNode(aNodeID);
                if (aNode != null)
                    aNodes.Add(aNode);
            }
            return aNodes;
        }
        return null;
    }

    public void UpdateMethod()
    {
        // Only recomputes depths; UpdateAlphaOnRootNodes is a separate call.
        RecalculateRealWorldDepthValues();
    }

    /// <summary>
	//call lateupdate after transparencty has been filtered using points visible
	//has to be called when mask filter has filtered point count because otherwise a mask alpha could write over child alpha because parent is set once and then child alpha is multiplied onto it in loop
	/// </summary>
	public void UpdateAlphaOnRootNodes()
    {
        // Each root adapts its children's alpha. The nirvana's children are not reached, because
        // the nirvana is not in the root list.
        foreach (TTSceneGraphNode aNode in itsSceneGraphRootNodes)
        {
            aNode.AdaptAlphaChildren();
        }
    }

    /// <summary>
    /// gets through the local hierarchy back to the root node until it finds a parent node of the passed type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="theNodeID"></param>
    /// <returns></returns>
    public TTSceneGraphNode GetFirstParentOfType<T>(Guid theNodeID)
    {
        // Only the exact runtime type matches, so a subclass of T does not count. The starting
        // node is tested first, and climbing past the root without a match logs an error and
        // returns null.
        TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);
        if (aNode.GetType() == typeof(T))
        {
            return aNode;
        }

        TTSceneGraphNode aParentNode = aNode.GetParent();

        if (aParentNode == null)
        {
            Debug.LogError("aParentNode is null: " + theNodeID);
            return null;
        }
        // Climbs one level by resolving the parent's ID again through the node dictionary.
        return GetFirstParentOfType<T>(aParentNode.GetID());

    }

    /// <summary>
    /// searches all children of the passed root for nodes of passed type and adds them to the passed list
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="theRootNode"></param>
    /// <param name="theListOfChildren"></param>
    public void GetChildrenOfType<T>(TTSceneGraphNode theRootNode, List<TTSceneGraphNode> theListOfChildren)
    {
        // Excludes theRootNode itself, requires an exact type match and appends in pre-order
        // without clearing the list.
        foreach (TTSceneGraphNode aNode in theRootNode.GetChildNodes())
        {
            if (aNode.GetType() == typeof(T))
            {
                theListOfChildren.Add(aNode);
            }

            GetChildrenOfType<T>(aNode, theListOfChildren);
        }
    }

    /// <summary>
    /// follows a node up the local hierarchy to find it's root node
    /// </summary>
    /// <param name="theNode"></param>
    /// <returns></returns>
    public TTSceneGraphNode GetRootNode(TTSceneGraphNode theNode)
    {
        // Follows parents recursively until a node has none. A node without a parent is its own
        // root.
        TTSceneGraphNode aParent = theNode.GetParent();
        if (aParent == null)
        {
            return theNode;
        }

        return GetRootNode(aParent);
    }

    private void PrintSceneGraphToConsole(TTSceneGraphNode theNode, int theSpace)
    {
        int aSpace = theSpace;
        string aSpaces = "";
        for (int i = 0; i < aSpace; i++)
        {
            aSpaces += "-";
        }

        aSpace++;

        foreach (TTSceneGraphNode aNode in theNode.GetChildNodes())
        {
            PrintSceneGraphToConsole(aNode, aSpace);
        }

    }

    /// <summary>
    /// Both depth-sorted node lists are rebuilt from scratch on every call.
    /// </summary>
    private void RecalculateRealWorldDepthValues()
    {
        itsSceneGraphRootNodesSortedByDepth.Clear();
        itsSceneGraphNodesSortedByDepth.Clear();

        // Roots are sorted by depth as modified by animations. Each root, plus whatever its
        // RecalculateWorldDepth appends, then forms one flat ordered list.
        itsSceneGraphRootNodes.Sort(TTSceneGraphNode.CompareDepthModyfiedByAnimations);
        foreach (TTSceneGraphNode aRootNode in itsSceneGraphRootNodes)
        {
            itsSceneGraphNodesSortedByDepth.Add(aRootNode);
            aRootNode.RecalculateWorldDepth(itsSceneGraphNodesSortedByDepth);
        }

        // World depths count down from 4000 by each node's thickness. For example, three
        // consecutive nodes with thicknesses 2, 3 and 1 get 4000, 3998 and 3995. Viewports are
        // pinned at 10, use up no thickness and are left out of the root depth list.
        float aDepthCount = 4000;
        foreach (TTSceneGraphNode aNode in itsSceneGraphNodesSortedByDepth)
        {
            if (aNode is TTSceneGraphViewport)
            {
                aNode.SetDepthWorld(10);
            }
            else
            {
                aNode.SetDepthWorld(aDepthCount);
                aDepthCount -= aNode.GetThickness();

                if (aNode.GetIsRootNode())
                {
                    itsSceneGraphRootNodesSortedByDepth.Add(aNode);
                }
            }

        }

        // With new world depths assigned, both layer lists are re-sorted to match them.
        itsSceneGraphLayersDepthsortedList.Sort(TTSceneGraphNode.CompareDeptWorld);
        itsSceneGraphLayersAndGroupsDepthsortedList.Sort(TTSceneGraphNode.CompareDeptWorld);

    }


}
