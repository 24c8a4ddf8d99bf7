using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Its is the data manager. It handles the database and the database processing.
/// </summary>
public class TTDataStore : KGFObject
{  
    /// <summary>
    /// Simple dictionary for storing draw commands. 
    /// </summary>
    private Dictionary<Guid, List<TTDrawCommandBase>> itsDatabase = new Dictionary<Guid, List<TTDrawCommandBase>>();
    /// <summary>
    /// Simple dictionary for storing nodes with unique id.
    /// </summary>
    private Dictionary<Guid, Node> itsNodes = new Dictionary<Guid, Node>();
    /// <summary>
    /// Simple dictionary for storing file contents with file ids.
    /// </summary>
    private Dictionary<string, byte[]> itsFiles = new Dictionary<string, byte[]>();
    /// <summary>
    /// Simple dictionary for storing the parent id with draw object id.
    /// </summary>
    private Dictionary<Guid, Guid> itsDrawObject2Layer = new Dictionary<Guid, Guid>();


    /// <summary>
    /// Scenegraph access
    /// </summary>
    private TTSceneGraph itsSceneGraph;
    /// <summary>
    /// CameraManager access
    /// </summary>
    private TTCameraManager itsCameraManager;
    /// <summary>
    /// SceneGraphNodeManager access
    /// </summary>
    private TTSceneGraphNodeManager itsSceneGraphNodeManager;
    /// <summary>
    /// SceneGraphLayerManager access
    /// </summary>
    private TTSceneGraphLayerManager itsSceneGraphLayerManager;
    /// <summary>
    /// SceneGraphViewportManager access
    /// </summary>
    private TTSceneGraphViewportManager itsSceneGraphViewportManager;
    /// <summary>
    /// SceneGraphEmptyManager access
    /// </summary>
    private TTSceneGraphEmptyManager itsSceneGraphEmptyManager;
    /// <summary>
    /// SceneGraphImageManager access
    /// </summary>
    private TTSceneGraphImageManager itsSceneGraphImageManager;
    /// <summary>
    /// SceneGraphAnimationManager access
    /// </summary>
    private TTSceneGraphAnimationManager itsSceneGraphAnimationManager;
    /// <summary>
    /// AnimationManager access
    /// </summary>
    private TTAnimationManager itsAnimationManager;

    /// <summary>
    /// Data access
    /// </summary>
    private TTData itsData;
    /// <summary>
    /// DepthManager access
    /// </summary>
    private TTDataStoreNodeDepthManager itsDepthManager;
    /// <summary>
    /// SnapShotManager access
    /// </summary>
    private TTSnapshotManager itsSnapShotManager;
    /// <summary>
    /// Update access
    /// </summary>
    private TTUpdate itsUpdate;
    /// <summary>
    /// NetworkClient access
    /// </summary>
    private TTNetworkClient itsNetworkClient;
    /// <summary>
    /// Network access
    /// </summary>
    private TTNetwork itsNetwork;
    /// <summary>
    /// NetworkServer access
    /// </summary>
    private TTNetworkServer itsNetworkServer;
    /// <summary>
    /// TTDisplayManager access
    /// </summary>
    private TTDisplayManager itsDisplayManager;
    /// <summary>
    /// DeckList access
    /// </summary>
    private TTDeckList itsDeckList;


    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        // get the access
        itsSceneGraph               = KGFAccessor.GetObject<TTSceneGraph>();
        itsCameraManager            = KGFAccessor.GetObject<TTCameraManager>();
        itsSceneGraphNodeManager    = KGFAccessor.GetObject<TTSceneGraphNodeManager>();
        itsSceneGraphLayerManager   = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsSceneGraphViewportManager= KGFAccessor.GetObject<TTSceneGraphViewportManager>();
        itsSceneGraphEmptyManager   = KGFAccessor.GetObject<TTSceneGraphEmptyManager>();
        itsSceneGraphImageManager   = KGFAccessor.GetObject<TTSceneGraphImageManager>();
        itsSceneGraphAnimationManager = KGFAccessor.GetObject<TTSceneGraphAnimationManager>();
        itsAnimationManager         = KGFAccessor.GetObject<TTAnimationManager>();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventNewLayer += HandleEventGUIDataNewLayer;
        itsData.EventGroupSelectedLayers += HandleEventGroupSelectedLayers;
        itsData.EventUnGroupSelectedLayers += HandleEventUnGroupSelectedLayers;

        itsDepthManager             = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsSnapShotManager          = KGFAccessor.GetObject<TTSnapshotManager>();
        
        itsDeckList = KGFAccessor.GetObject<TTDeckList>();
        itsDeckList.EventLoadCommands += HandleLoadCommands;

        TTController.EventImageChosen += HandleEventImageChosen;

        itsUpdate                   = KGFAccessor.GetObject<TTUpdate>();
        itsNetworkClient            = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedDrawCommand += HandleEventReceivedDrawCommand;
        itsNetwork                  = KGFAccessor.GetObject<TTNetwork>();
        itsNetworkServer            = KGFAccessor.GetObject<TTNetworkServer>();
        itsNetworkServer.EventReceivedClientConnect += HandleEventHostReceivedClientConnect;
        itsDisplayManager           = KGFAccessor.GetObject<TTDisplayManager>();

        // Every accessor object above must exist by Start. The event subscriptions dereference the
        // returned objects directly.
        StartCoroutine(StartSystem());
    }


    /// <summary>
    /// Start System: Clear DataStore.
    /// </summary>
    /// <returns></returns>
    private IEnumerator StartSystem()
    {
        // Clearing runs half a second after Start, not inside it. Anything listening to
        // EventCleared must have subscribed by then.
        yield return new WaitForSeconds(0.5f);

        ClearDatabase();

        yield return null;
    }


    
    /// <summary>
    /// Event for destroying all nodes
    /// </summary>
    public event Action<object, EventArgs> EventCleared;

    /// <summary>
    /// Event for destroying a group.
    /// </summary>
    public event Action<Guid> EventGroupDestroy;

    /// <summary>
    /// Event for un grouping.
    /// </summary>
    public event Action<Guid> EventGroupUngroup;




    /// <summary>
    /// LoadType for inserting deck cards.
    /// </summary>
    public enum eLoadType
    {
        /// <summary>
        /// eInsertOriginal keeps the stored position and scale. eInsertAtPosition rescales the deck
        /// to card size and moves it to the given point.
        /// </summary>
        eInsertOriginal = 0,
        eInsertAtPosition = 1,
    }

    /// <summary>
    /// This function is called from the deck loader when a new map is added.
    /// </summary>
    /// <param name="theRootCommandID">id of the map</param>
    /// <param name="theCommands">map content</param>
    private void HandleLoadCommands(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, Vector2 thePositionWorld, eLoadType theLoadType)
    {
       Guid theNewRootID = LoadCommandsDeck(theRootCommandID, theCommands, thePositionWorld, theLoadType);

        // select top node
        TTSceneGraphNode theNewRootNode = itsSceneGraph.GetSceneGraphNode(theNewRootID);
        // Any previous selection is dropped, then the whole new tree is selected.
        itsSceneGraph.DeselectNodesSelected();
        itsSceneGraph.SetTreeSelected(theNewRootNode, true);

        itsSceneGraph.SelectionChanged();
    }

    /// <summary>
    /// This function creates a copy of the commands.
    /// </summary>
    /// <param name="theRootCommandID">the id of the commands to be copied.</param>
    /// <param name="theCommands">the commands to be copied.</param>
    /// <param name="theDuplicatedNodeIDs">a dictionary for saving the old ids and the new ids.</param>
    /// <returns></returns>
    public Guid LoadCommandsDuplicate(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, out Dictionary<Guid, Guid> theDuplicatedNodeIDs, Dictionary<Guid, Guid> theNewIDs)
    {
        // store states of all scenegraphnodes on the commands
        StoreCurrentNodeStates(theCommands);

        // new commands
        Guid tmpSceneRootID;
        List<TTDrawCommandBase> tmpCommands = CloneCommands(theRootCommandID, theCommands, out tmpSceneRootID, out theDuplicatedNodeIDs, theNewIDs);

        // GetNewCreationDepth for the duplicated layers. get the real new id from the old one. else we get the wrong depth for viewports.
        bool isViewport = itsSceneGraph.GetSceneGraphViewport(tmpSceneRootID) != null;
        // A new creation depth is given only when fresh ids are generated. With caller-supplied
        // ids, the depth stored in the commands is kept.
        if (theNewIDs == null)
        {
            float tmpDepthNew = itsDepthManager.GetNewCreationDepth(isViewport, true);
            itsDepthManager.SetNodeDepth(tmpSceneRootID, tmpDepthNew, false);
        }


        // finishes stuff
        StopLoadingCommands(tmpSceneRootID);

        // store states of all scenegraphnodes on the commands
        StoreCurrentNodeStates(tmpCommands);

        // update changes before making snapshots.
        itsUpdate.Update();

        // create snapshot from scene
        itsSnapShotManager.UpdateSnapshotForNode(tmpSceneRootID);

        // return new unique id of the new scenegraphnode for next steps
        return tmpSceneRootID;
    }

    /// <summary>
    /// This function adds a set of draw commands from the deck list to scenegraph.
    /// </summary>
    /// <param name="theRootCommandID">Root id of the command set.</param>
    /// <param name="theCommands">Content of the draw commands.</param>
    /// <param name="thePositionWorld">The position of the new commands.</param>
    /// <param name="theLoadType">tell us if we should use a special position or not.</param>
    /// <returns></returns>
    public Guid LoadCommandsDeck(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, Vector2 thePositionWorld, eLoadType theLoadType)
    {
        // new commands
        Guid tmpDeckRootID;
        Dictionary<Guid,Guid> tmpDuplicatedNodeIDs;
        List<TTDrawCommandBase> tmpCommands = CloneCommands(theRootCommandID, theCommands, out tmpDeckRootID, out tmpDuplicatedNodeIDs);

        // make him invisible, so he will not flash.
        float tmpAlpha = itsSceneGraph.GetSceneGraphNode(tmpDeckRootID).GetAlphaLocal();
        itsSceneGraphNodeManager.SetNodeAlpha(tmpDeckRootID, 0f);
        itsSceneGraph.UpdateAlphaOnRootNodes();

        // GetNewCreationDepth
        bool isViewport = itsSceneGraph.GetSceneGraphViewport(tmpDeckRootID) != null;
        float tmpDepthNew = itsDepthManager.GetNewCreationDepth(isViewport, false);
        itsDepthManager.SetNodeDepth(tmpDeckRootID, tmpDepthNew, false);

        // finishes stuff
        StopLoadingCommands(tmpDeckRootID);

       // in animation gui mode so the user can see the new animations
        itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);

        // insert cards of deck list to specific position
        if (theLoadType == eLoadType.eInsertAtPosition)
        {
            TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(tmpDeckRootID);
            AdaptSizeToDeckCardSize(theNode, thePositionWorld);
        }

        // placed: visible again, with his own alpha
        itsSceneGraphNodeManager.SetNodeAlpha(tmpDeckRootID, tmpAlpha);
        itsSceneGraph.UpdateAlphaOnRootNodes();

        // store states of all scenegraphnodes on the commands
        StoreCurrentNodeStates(tmpCommands);

        // convert command array to bytes for sending
        FileDataConverter tmpConvert = new FileDataConverter();
        byte[] tmpBytes = TTDrawCommandBase.CommandsToBytes(tmpCommands, tmpConvert);

        // copy decklist to scenegraph and send to network
        SendCommandsAsBytesToClient(tmpBytes, "no ip needed, send to all clients is true", true); 

        // update changes before making snapshots.
        itsUpdate.Update();

        // create snapshot from scene
        itsSnapShotManager.UpdateSnapshotForNode(tmpDeckRootID);

        // return new unique id of the new scenegraphnode for next steps
        return tmpDeckRootID;
    }
    
    /// <summary>
    /// This function returns the index of the last LineInit command which was never finished by a LineFinish command.
    /// If such a LineInit command is found, it needs to be loaded differently when a client connects, which is why we want to retrieve it.
    /// This function returns 0 if no such command is found.
    /// </summary>
    /// <param name="theDrawCommands">List of TTDrawCommands to search in.</param>
    public int FindInxedOfLastNotFinishedLine(List<TTDrawCommandBase> theDrawCommands)
    {
        // Example: Layer, LineInit, AddPoint, LineFinish, LineInit, AddPoint returns 4. If every
        // LineInit is followed by a LineFinish, the result is 0. Only exact types count, not
        // subclasses.
        int tmpResult = 0;
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            TTDrawCommandBase theCommand = theDrawCommands[i];
            // if we have a LineInit command, we reset the index, because we want the last not finished LineInit that we find
            if (theCommand.GetType() == typeof(TTDrawCommandLineInit))
            {
                tmpResult = i;
            }
            // if we find the End of a line, we dont need to store the index
            // since we only have 1 stroke it is enough to check for LineInit and LineFinish. For more than one strokes per layer, a list / dictionary of the indices would be necessary.
            if (theCommand.GetType() == typeof(TTDrawCommandLineFinish))
            {
                tmpResult = 0;
            }
        }
        return tmpResult;
    }

    
    /// <summary>
    /// This function loads a set of draw commands and adds them to the scenegraph.
    /// </summary>
    /// <param name="theDrawCommands">The draw commands to be added.</param>
    public void LoadCommandsFromNetwork(List<TTDrawCommandBase> theDrawCommands)
    {
        // store index of uncomplete lines, if they should exist
        int indexOfLastNotFinishedLine = FindInxedOfLastNotFinishedLine(theDrawCommands);
        // Commands before the open line are replayed as load commands. From the open line's
        // LineInit onward they are processed as live drawing, so the stroke can still be
        // continued. Example: with an index of 4, commands 0 to 3 load and 4 onward are live. An
        // index of 0 means every command loads.
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            // set LoadCommand flag to true
            TTDrawCommandBase theDrawCommand = theDrawCommands[i]; 
            theDrawCommand.SetIsLoadCommand(true);
            // if we have a not finished line, we need to treat it differently
            if (( i  >= indexOfLastNotFinishedLine) && (indexOfLastNotFinishedLine != 0))
            {
                theDrawCommand.SetIsLoadCommand(false);
            }
            // Add draw commands to database 
            AddDrawCommand(theDrawCommand, theDrawCommand.GetIsLoadCommand(), false, false);
        }

        // bake baked layers
        // we need to bake layers which are stored as baked on disc.
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            TTDrawCommandNodeCreateLayer theCommandLayer = theDrawCommands[i] as TTDrawCommandNodeCreateLayer;

            // check if the commands are of type TTDrawCommandNodeCreateLayer.
            if (theCommandLayer != null)
            {
                if (theCommandLayer.itsIsBaked == true)
                {
                    // bake layer into mesh
                    itsSceneGraphLayerManager.BakeLinesToMeshInLayer(theCommandLayer.GetNodeID(), true, true, false);
                }
            }
        }

        // bake layers which contain images
        Dictionary<Guid, TTSceneGraphLayer> tmpSceneGraphLayers = itsSceneGraph.GetSceneGraphLayers();
        // The loop runs over a list copy of the layer dictionary's values, not over the live
        // values.
        List<TTSceneGraphLayer> tmpSceneGraphLayerList = KGFUtility.ToDynList(tmpSceneGraphLayers.Values);
        foreach (TTSceneGraphLayer theLayer in tmpSceneGraphLayerList)
        {
            if (theLayer.GetImages().Count > 0)
                itsSceneGraphLayerManager.BakeLinesToMeshInLayer(theLayer.GetID(), true, false, false);
        }

        // update changes before making snapshots.
        itsUpdate.Update();

        // create snapshots from scene
        List<TTSceneGraphNode> tmpSceneGraphNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach (TTSceneGraphNode theNode in tmpSceneGraphNodes)
        {
            itsSnapShotManager.UpdateSnapshotForNode(theNode.GetID());
        }
    }

    
    /// <summary>
    /// Deactivates WaitForBake property of layers and declares LoadCommand = false so all nodes are treated as normal ones.
    /// </summary>
    /// <param name="theRootNodeID">Root id of a scene.</param>
    private void StopLoadingCommands(Guid theRootNodeID)
    {
        // get all children of the root node
        TTSceneGraphNode tmpSceneGraphNode     = itsSceneGraph.GetSceneGraphNode(theRootNodeID);
        // All nodes under the root are gathered, and every layer among them is baked. This
        // releases the layers that were waiting during loading.
        List<TTSceneGraphNode> tmpSceneNodeTree = new List<TTSceneGraphNode>();
        itsSceneGraph.GetNodeTree(tmpSceneGraphNode, ref tmpSceneNodeTree);

        // close all active layers
        foreach (TTSceneGraphNode theNode in tmpSceneNodeTree)
        {
            TTSceneGraphLayer theLayer = theNode as TTSceneGraphLayer;

            // we found a layer, bake lines into mesh to release waiting mode
            if (theLayer != null)
            {
                itsSceneGraphLayerManager.BakeLinesToMeshInLayer(theLayer.GetID(), true, false, false);
            }
        }


        // open mouse interaction at current viewport and layer
        itsData.SetCurrentLayerID(theRootNodeID);

        // sort children of each root node after loading commands are complete
        List<TTSceneGraphNode> allSceneGraphRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach(TTSceneGraphNode node in allSceneGraphRootNodes)
        {
            TTSceneGraphNode.SortChildrenByDepth(node);
        }
    }

    /// <summary>
    /// This function calculates the scale for a scenegraph node so that its closer to the real card layout size.
    /// </summary>
    /// <param name="theNode">the node you want to scale.</param>
    /// <param name="thePositionWorld">the new node position.</param>
    private void AdaptSizeToDeckCardSize(TTSceneGraphNode theNode, Vector2 thePositionWorld)
    {
        // get world size of bounds
        Bounds tmpBounds = theNode.GetBounds().Value;
        float tmpSize = tmpBounds.size.y;
        if (tmpBounds.size.x > tmpSize)
            tmpSize = tmpBounds.size.x;

        // to which percentage to you want to scale it?
        float tmpCanvasWidthPixel   = 1536f;
        float tmpDeckCardSizePixel  = 120f;
        // Target fraction of the view: 120 / 1536 = 0.078125.
        float tmpScaleMin = tmpDeckCardSizePixel / tmpCanvasWidthPixel;

        // scale to the card size we want
        float tmpScale = (itsCameraManager.GetCameraGraphics().GetCamera().orthographicSize * 2) * tmpScaleMin / tmpSize * theNode.GetScaleLocal();
        theNode.SetScaleLocal(tmpScale);  
        
        // set the local position of the rotation centre so that we can see the whole card
        theNode.SetPositionLocal(thePositionWorld, true);
    }

    
    /// <summary>
    /// This function stores the current parameters of scenegraphnodes in the commands.
    /// </summary>
    /// <param name="theCommands">The commands we want to store the scenegraphnode states in.</param>
    /// <returns></returns>
    public List<TTDrawCommandBase> StoreCurrentNodeStates(List<TTDrawCommandBase> theCommands)
    {
        List<TTDrawCommandBase> tmpCommands = theCommands;
        // The commands are changed in place, and the same list is returned. Each command of the
        // handled types needs a live scene graph node under its id. For layer commands that node
        // must be a TTSceneGraphLayer.
        foreach (TTDrawCommandBase theCommand in tmpCommands)
        {
            // get the node id of the command
            Guid theID = theCommand.GetNodeID();

            // check if its a TTDrawCommandAnimationAdd.
            TTDrawCommandAnimationAdd theCommandAnimationAdd = theCommand as TTDrawCommandAnimationAdd;
            if (theCommandAnimationAdd != null)
            {
                // get scenegraphnode of the command
                TTSceneGraphNode theTTSceneGraphNode = itsSceneGraph.GetSceneGraphNode(theID);

                // get animation of the scenegraphnode
                Guid theAnimationID = theCommandAnimationAdd.itsAnimationID;
                // Animation state is copied only when the node has animations and the animation id
                // still resolves in the scene graph. Otherwise the stored values stay.
                if (theTTSceneGraphNode.GetNodeAnimations().GetAnimations().Count > 0)
                { 
                    TTSceneGraphAnimation theSceneGraphAnimation = itsSceneGraph.GetSceneGraphAnimation(theAnimationID);
                    if (theSceneGraphAnimation != null)
                    {
                        theCommandAnimationAdd.itsAnimationCreateTime   = theSceneGraphAnimation.GetAnimationTimeCurrent();
                        theCommandAnimationAdd.itsAnimationTimeOffset   = theSceneGraphAnimation.GetAnimationTimeOffset();
                        theCommandAnimationAdd.itsIsPaused              = theSceneGraphAnimation.GetIsPaused();
                        theCommandAnimationAdd.itsAnimationSpeedLocal   = theSceneGraphAnimation.GetAnimationSpeedLocal();
                        theCommandAnimationAdd.itsLinearAnimationStrength = theSceneGraphAnimation.GetLinearAnimationStrength();
                    }
                }
            }

            // check if its a TTDrawCommandNodeCreate.
            TTDrawCommandNodeCreate theCommandNodeCreate = theCommand as TTDrawCommandNodeCreate;
            if (theCommandNodeCreate != null)
            {
                TTSceneGraphNode theTTSceneGraphNode = itsSceneGraph.GetSceneGraphNode(theID);

                theCommandNodeCreate.itsPosition        = theTTSceneGraphNode.GetPositionLocal();
                theCommandNodeCreate.itsScale           = theTTSceneGraphNode.GetScaleLocal();
                theCommandNodeCreate.itsRotation        = theTTSceneGraphNode.GetRotationLocal();
                theCommandNodeCreate.itsDepth           = theTTSceneGraphNode.GetDepth();
                theCommandNodeCreate.itsAlpha           = theTTSceneGraphNode.GetAlphaLocal();
                theCommandNodeCreate.itsAnimationSpeed  = theTTSceneGraphNode.GetAnimationSpeedLocal();
            }

            // check if its a TTDrawCommandNodeCreateGroup.
            TTDrawCommandNodeCreateGroup theCommandNodeCreateGroup = theCommand as TTDrawCommandNodeCreateGroup;
            if (theCommandNodeCreateGroup != null)
            {
                TTSceneGraphNode theTTSceneGraphNode = itsSceneGraph.GetSceneGraphNode(theID);

                theCommandNodeCreateGroup.itsIsFavourite    = theTTSceneGraphNode.GetIsFavourite();
            }

            // check if its a TTDrawCommandNodeCreateLayer.
            TTDrawCommandNodeCreateLayer theCommandNodeCreateLayer = theCommand as TTDrawCommandNodeCreateLayer;
            if (theCommandNodeCreateLayer != null)
            {
                TTSceneGraphNode  theTTSceneGraphNode     = itsSceneGraph.GetSceneGraphNode(theID);
                TTSceneGraphLayer theTTSceneGraphLayer    = theTTSceneGraphNode as TTSceneGraphLayer;

                theCommandNodeCreateLayer.itsIsFavourite  = theTTSceneGraphNode.GetIsFavourite();
                theCommandNodeCreateLayer.itsIsBaked      = theTTSceneGraphLayer.GetIsBaked();
            }

            // check if its a TTDrawCommandNodeCreateImage.
            TTDrawCommandNodeCreateImage theCommandNodeCreateImage = theCommand as TTDrawCommandNodeCreateImage;
            if (theCommandNodeCreateImage != null)
            {
                TTSceneGraphNode theTTSceneGraphNode        = itsSceneGraph.GetSceneGraphNode(theID);

                theCommandNodeCreateImage.itsIsFavourite    = theTTSceneGraphNode.GetIsFavourite();
            }

            // check if its a TTDrawCommandNodeCreateViewport.
            TTDrawCommandNodeCreateViewport theCommandNodeCreateViewport = theCommand as TTDrawCommandNodeCreateViewport;
            if (theCommandNodeCreateViewport != null)
            {
                // Viewport commands take the current global canvas settings, not values from the
                // node.
                theCommandNodeCreateViewport.itsCanvasWidth = TTGlobals.GetSettingCanvasResolution();
                theCommandNodeCreateViewport.itsCanvasAspect = TTGlobals.GetSettingCanvasAspect();
            }

        }

        return tmpCommands;
    }

    /// <summary>
    /// This function clones a set of draw commands.
    /// </summary>
    /// <param name="theRootCommandID">theCommands id equal to the root node id</param>
    /// <param name="theCommands">the commands you want to clone.</param>
    /// <param name="theNodeIDsNew">dictionary from old ids to new ids.</param>
    /// <param name="theNewIDs">overrides the new created ids.</param>
    /// <returns></returns>
    public List<TTDrawCommandBase> CloneCommands(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, out Guid theCloneRootID, out Dictionary<Guid, Guid> theNodeIDsNew, Dictionary<Guid, Guid> theNewIDs = null)
    {
        List<TTDrawCommandBase> tmpCommands = new List<TTDrawCommandBase>();

        // save the new model root id for return 
        // this id should be the same than the root id.
        theNodeIDsNew = new Dictionary<Guid, Guid>();
        // The root id is mapped first, so the returned clone root always comes from this entry.
        // Keys already present are never given a second new id.
        if (theNewIDs != null)
        {
            theNodeIDsNew[theRootCommandID] = theNewIDs[theRootCommandID];
        }
        else
        {
            theNodeIDsNew[theRootCommandID] = System.Guid.NewGuid();
        }
        
        // save all new ids for all nodes with old ids
        for (int i = 0; i < theCommands.Count; i++)
        {
            TTDrawCommandBase theCommand = theCommands[i];
            // debug messages
            if (theCommand.GetNodeID().ToString().Contains("e7d64cf1"))
            {
                Debug.LogError("Command e7d64cf1: " + theCommand.GetType());
            }
            // if id is there, we have already created a corresponding new id.
            if (!theNodeIDsNew.ContainsKey(theCommand.GetNodeID()))
            {
                // save new ids in dictionary
                // 1. new guid handling: new guid for all nodes is calculated here
                if (theNewIDs != null)
                {
                    theNodeIDsNew[theCommand.GetNodeID()] = theNewIDs[theCommand.GetNodeID()];
                }
                else
                {
                    theNodeIDsNew[theCommand.GetNodeID()] = System.Guid.NewGuid();
                }
            }
            // 2. new guid handling: check if there is a command with special ids
            // check if its a TTDrawCommandNodeCreate.
            TTDrawCommandNodeCreate theCommandNodeCreate = theCommand as TTDrawCommandNodeCreate;
            if (theCommandNodeCreate != null)
            {
                Guid theAnimationsNodeID = theCommandNodeCreate.GetAnimationsNodeID();
                Guid theRecordingNodeID = theCommandNodeCreate.GetRecordingNodeID();
                // save new ids in dictionary
                if (theNewIDs != null)
                {                        
                    theNodeIDsNew[theAnimationsNodeID]  = theNewIDs[theAnimationsNodeID];
                    theNodeIDsNew[theRecordingNodeID]   = theNewIDs[theRecordingNodeID];
                }
                else
                {
                    theNodeIDsNew[theAnimationsNodeID]  = System.Guid.NewGuid();
                    theNodeIDsNew[theRecordingNodeID]   = System.Guid.NewGuid();
                }
            }
            // 3. new guid handling: check if there is a command with special image ids
            // check if its a TTDrawCommandNodeCreateImage.
            TTDrawCommandNodeCreateImage theCommandNodeCreateImage = theCommand as TTDrawCommandNodeCreateImage;
            if (theCommandNodeCreateImage != null)
            {
                Guid theImageID = theCommandNodeCreateImage.GetImageID();
                // save new ids in dictionary
                if (theNewIDs != null)
                {
                    theNodeIDsNew[theImageID] = theNewIDs[theImageID];
                }
                else
                {
                    theNodeIDsNew[theImageID] = System.Guid.NewGuid();
                }
            }
            // 4. check if there is an animation add command to modify the ids
            // check if its a TTDrawCommandAnimationAdd.
            TTDrawCommandAnimationAdd theCommandAnimationAdd = theCommand as TTDrawCommandAnimationAdd;
            if (theCommandAnimationAdd != null)
            {
                // save new ids in dictionary
                if (theNewIDs != null)
                {
                    theNodeIDsNew[theCommandAnimationAdd.itsAnimationID] = theNewIDs[theCommandAnimationAdd.itsAnimationID];
                }
                else
                {
                    theNodeIDsNew[theCommandAnimationAdd.itsAnimationID] = System.Guid.NewGuid();
                }
            }
        }

        // the main cloning operation
        for (int i = 0; i < theCommands.Count; i++)
        {
            TTDrawCommandBase theDrawCommand = theCommands[i];
            TTDrawCommandBase theDrawCommandNew = theDrawCommand.GetShallowCopy();
            // now give the command a new id
            theDrawCommandNew.SetNodeID(theNodeIDsNew[theDrawCommand.GetNodeID()]);            
            // now treat normal commands like animation, emitter ids
            // check if its a TTDrawCommandNodeCreate.
            TTDrawCommandNodeCreate theDrawCommandNewNodeCreate = theDrawCommandNew as TTDrawCommandNodeCreate;
            if (theDrawCommandNewNodeCreate != null)
            {
                (theDrawCommandNew as TTDrawCommandNodeCreate).SetAnimationsNodeID(theNodeIDsNew[theDrawCommandNewNodeCreate.GetAnimationsNodeID()]);
                (theDrawCommandNew as TTDrawCommandNodeCreate).SetRecordingNodeID(theNodeIDsNew[theDrawCommandNewNodeCreate.GetRecordingNodeID()]);
            }
            // check if its a TTDrawCommandNodeCreateImage.
            TTDrawCommandNodeCreateImage theDrawCommandNewNodeCreateImage = theDrawCommandNew as TTDrawCommandNodeCreateImage;
            if (theDrawCommandNewNodeCreateImage != null)
            {
                (theDrawCommandNew as TTDrawCommandNodeCreateImage).SetImageID(theNodeIDsNew[theDrawCommandNewNodeCreateImage.GetImageID()]);
            }
            
            // change the animation id in animation commands
            if (theDrawCommandNew.GetType() == typeof(TTDrawCommandAnimationAdd))
            {
                // The lookup reads the id from the source command. It holds the same old id as the
                // copy, because the id is replaced only on the next line.
                TTDrawCommandAnimationAdd theDrawCommandNewAnimationAdd = theDrawCommand as TTDrawCommandAnimationAdd;
                (theDrawCommandNew as TTDrawCommandAnimationAdd).itsAnimationID = theNodeIDsNew[theDrawCommandNewAnimationAdd.itsAnimationID];
            }

            // change the layer id in lines
            if (theDrawCommandNew.GetType() == typeof(TTDrawCommandLineInit))
            {
                TTDrawCommandLineInit theDrawCommandNewLineInit = theDrawCommand as TTDrawCommandLineInit;
                (theDrawCommandNew as TTDrawCommandLineInit).itsLayerID = theNodeIDsNew[theDrawCommandNewLineInit.itsLayerID];
            }

            // change the nodeids in nodecreategroup
            if (theDrawCommandNew.GetType() == typeof(TTDrawCommandNodeCreateGroup))
            {
                TTDrawCommandNodeCreateGroup theDrawCommandNewNodeCreateGroup = theDrawCommandNew as TTDrawCommandNodeCreateGroup;
                if (theDrawCommandNewNodeCreateGroup.itsSubObjects != null)
                {
                    for (int j = 0; j < theDrawCommandNewNodeCreateGroup.itsSubObjects.Length; j++)
                    {
                        Guid oldSubObjId = theDrawCommandNewNodeCreateGroup.itsSubObjects[j];

                        // Every sub object must have been mapped in the first pass. The lookup
                        // below needs the key to exist.
                        if(!theNodeIDsNew.ContainsKey(oldSubObjId))
                        {
                            Debug.LogError("No new id for guid: " + oldSubObjId);
                        }

                        Guid newSubObjId = theNodeIDsNew[oldSubObjId];
                        theDrawCommandNewNodeCreateGroup.itsSubObjects[j] = newSubObjId;
                    }
                }
            }
           

            // finish it by loading the new commands and set its LoadCommand variable
            theDrawCommandNew.SetIsLoadCommand(true);
            AddDrawCommand(theDrawCommandNew, true, false);
            tmpCommands.Add(theDrawCommandNew);

        }

        // find the new id for the scene root node
        theCloneRootID = theNodeIDsNew[theRootCommandID];

        // return the new commands
        return tmpCommands;
    }

    /// <summary>
    /// This function returns true if node is group; else returns false.
    /// </summary>
    /// <param name="theNodeID"></param>
    /// <returns></returns>
    public bool GetNodeIsGroup(Guid theNodeID)
    {
        // Unknown ids return false.
        if (!(GetNode(theNodeID) is Group))
            return false;        
        return true;
    }

    private List<TTSceneGraphNode> itsRootNodesSelectedAtStart = new List<TTSceneGraphNode>();
    
    /// <summary>
    /// This function returns a list of root nodes which are selected in the scenegraph.
    /// </summary>
    /// <returns></returns>
    public List<TTSceneGraphNode> GetSelectedRootNodeIDsAtStart()
    {
        return itsRootNodesSelectedAtStart;
    }

    /// <summary>
    /// This function stores the list of selected ndoes in the scenegraph.
    /// </summary>
    public void SaveSelectedRootNodeIDsAtStart()
    {
        // The saved list is refilled, not replaced, so references returned earlier see the new
        // contents.
        itsRootNodesSelectedAtStart.Clear();
        itsRootNodesSelectedAtStart.AddRange(itsSceneGraph.GetSceneGraphRootNodesSelected());
    }

    /// <summary>
    /// This function checks if the list of selected nodes has changed.
    /// </summary>
    public void CompareSelectedRootNodeIDsAtEnd()
    {      
        // The selection event fires only when the set of selected roots differs from the one saved
        // at the start.
        if (CompareLists(itsSceneGraph.GetSceneGraphRootNodesSelected(), itsRootNodesSelectedAtStart) == false)
        {
            // if it has changed, we should fire off this event to change our focus to the current layer
            itsSceneGraph.SelectionChanged();
        }
    }

    
    
    /// <summary>
    /// This function compares the two given ID-lists and returns them equal, when the lists contain the same amount of elements, in any order.
    /// Returns false if the list elements differ
    /// </summary>
    /// <param name="theList1">first list to compare</param>
    /// <param name="theList2">second list to compare</param>
    /// <returns></returns>
    public static bool CompareLists(List<Guid> theList1, List<Guid> theList2)
    {
        // Equal counts and mutual containment, regardless of order. Duplicates are not counted, so
        // [a, a, b] and [a, b, b] compare as equal.
        if (theList1.Count != theList2.Count)
            return false;

        foreach (Guid id in theList1)
        {
            if (!theList2.Contains(id))
                return false;
        }

        foreach (Guid id in theList2)
        {
            if (!theList1.Contains(id))
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// This function compares the two given lists and returns them equal, when the lists contain the same amount of elements, in any order.
    /// Returns false if the list elements differ
    /// </summary>
    /// <param name="theList1">first list to compare</param>
    /// <param name="theList2">second list to compare</param>
    /// <returns></returns>
    public static bool CompareLists(List<TTSceneGraphNode> theList1, List<TTSceneGraphNode> theList2)
    {
        // Equal counts and mutual containment by list lookup, regardless of order. Repeated nodes
        // are not counted separately.
        if (theList1.Count != theList2.Count)
            return false;

        foreach (TTSceneGraphNode node in theList1)
        {
            if (!theList2.Contains(node))
                return false;
        }

        foreach (TTSceneGraphNode node in theList2)
        {
            if (!theList1.Contains(node))
                return false;
        }

        return true;
    }

    /// <summary>
    /// This function compares the two given lists and returns them equal, when the lists contain the same amount of elements in the same order
    /// Returns false if the list elements differ or their order changes
    /// </summary>
    /// <param name="theArray1"></param>
    /// <param name="theArray2"></param>
    /// <returns></returns>
    public static bool CompareLists(int[] theArray1, int[] theArray2)
    {
        if (theArray1.Length != theArray2.Length)
            return false;

        // This version is order-sensitive: [1, 2] and [2, 1] differ.
        for (int i = 0; i < theArray1.Length; ++i)
        {
            if (theArray1[i] != theArray2[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// This function returns the array of child nodes for a given object id.
    /// </summary>
    /// <param name="theObjectID"></param>
    /// <returns></returns>
    public Guid[] GetChildren (Guid theObjectID)
    {
        Node theNode = GetNode(theObjectID);
        // Unknown ids and non-group nodes both give an empty array, never null.
        if (theNode != null)
        {
            Group theGroup = theNode as Group;
            if (theGroup != null)
                return theGroup.GetChildNodes();
            return new Guid[0];
        }
        return new Guid[0];
    }

    /// <summary>
    /// This function adds all the includefile files which are in the layer command lists.
    /// This needs to be done so we are able to get the file ids.
    /// </summary>
    /// <param name="theList">the list of draw commands.</param>
    public void GetLayerDrawCommandsDependencies(List<TTDrawCommandBase> theList)
    {
        for (int i = 0; i < theList.Count; ++i)
        {
            if (theList[i].GetType() == typeof(TTDrawCommandIncludeFile))
            {
                TTDrawCommandIncludeFile theCommand = theList[i] as TTDrawCommandIncludeFile;
                string tmpID = theCommand.itsFileID;

                // Each include command is re-initialised with the content held in the file store.
                // Its file id must be a key there, or the indexer throws.
                if (!string.IsNullOrEmpty(tmpID) )
                {
                    theCommand.Init(theCommand.GetNodeID(), tmpID, itsFiles[tmpID]);
                }
            }
        }
    }

    

    /// <summary>
    /// This function returns the list of all draw commands.
    /// </summary>
    /// <returns></returns>
    public List<TTDrawCommandBase> GetAllDrawCommands()
    {
        List<TTDrawCommandBase> tmpAllCommands = new List<TTDrawCommandBase>();
        // Only root nodes are walked here. Nested nodes come in through the recursion in
        // GetNodeDrawCommands.
        List<TTSceneGraphNode> tmpSceneRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach (TTSceneGraphNode tmpRootNode in tmpSceneRootNodes)
        {
            List<TTDrawCommandBase> tmpCommands = GetNodeDrawCommands(tmpRootNode.GetID());
            tmpAllCommands.AddRange(tmpCommands);
        }
        return tmpAllCommands;
    }
     
    /// <summary>
    /// This function returns all draw commands as byte array.
    /// </summary>
    /// <returns></returns>
    public byte[] GetAllDrawCommandsAsBytes(bool excludeViewports = false)
    {
        FileDataConverter tmpConvert = new FileDataConverter();
        List<TTDrawCommandBase> tmpCommands = GetAllDrawCommands();

        // Viewport creation commands are filtered by their type field before node states are
        // written onto the remaining commands.
        if( excludeViewports)
        {
            List<TTDrawCommandBase> newCommands = new List<TTDrawCommandBase>();
            foreach (TTDrawCommandBase command in tmpCommands)
                if (command.itsType != eDrawCommandType.eTTDrawCommandNodeCreateViewport)
                    newCommands.Add(command);
            tmpCommands = newCommands;
        }

        // store states of all scenegraphnodes on the commands
        StoreCurrentNodeStates(tmpCommands);
        
        return TTDrawCommandBase.CommandsToBytes(tmpCommands, tmpConvert);
    }

    /// <summary>
    /// This function is called when a new client connects to the host.
    /// </summary>
    /// <param name="theClientIP">ip of the client.</param>
    private void HandleEventHostReceivedClientConnect(string theClientIP)
    {
        // Client asks for all drawcommands we have so far
        Debug.Log("<b>Host received new client connect! Connected Clients: " + itsNetworkServer.GetNumberOfConnectedClients() + "</b>");

        // The full state goes only to the connecting client through the server, followed by the
        // current background colour.
        if (itsNetworkClient.GetSendPrerequisitesForHost() == true)
        {
            // Get Game State as byte array and send to the new client
            byte[] tmpCommands = GetAllDrawCommandsAsBytes(false);
            Debug.Log("<b>Asking for DrawCommands...</b>");
            Debug.Log("<b>DrawCommands found: " + tmpCommands.Length + "</b>");

            // send them to the specified client ip
            SendCommandsAsBytesToClient(tmpCommands, theClientIP, false);

            // send background color
            Color tmpAllLayerBackgroundColor = itsData.GetBackgroundColorHSLA(true);
            itsNetworkClient.SendChangeBackgroundColor(tmpAllLayerBackgroundColor);
        }
        else
        {
            Debug.LogError("<b>SendPrerequisitesForHost == false</b>");
        }
    }

    /// <summary>
    /// This function is called when we connect to a host.
    /// </summary>
    public void HandleEventClientConnect()
    {
        // Only a client sends its state on connect. Viewports are left out, and an empty result is
        // not sent at all.
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient)
        {
            // Get game state as byte array and send to the new client
            byte[] tmpCommands = GetAllDrawCommandsAsBytes(true);

            Debug.Log("length of draw commands: " + tmpCommands.Length);

            if (tmpCommands.Length > 0)
            {
                SendCommandsAsBytesToClient(tmpCommands, "no ip needed, send to all clients is true", true, false);
            }
        }
    }

    /// <summary>
    /// This function sends the draw commands to one particular client.
    /// </summary>
    /// <param name="theBytes">the commands as byte array.</param>
    /// <param name="theClientIP">the ip of the client to send to.</param>
    /// <param name="theSendToAllClients">if we want to send to all clients.</param>
    /// <param name="theShowMessage">if we want to net log the action.</param>
    public void SendCommandsAsBytesToClient(byte[] theBytes, string theClientIP, bool theSendToAllClients, bool theShowMessage = true)
    {
        // Sending to all goes through the client's big data channel. A single target goes through
        // the server by address.
        if (theSendToAllClients)
        {
            itsNetworkClient.SendBigData(TTNetworkMessageBigData.eBigDataType.eAllSceneData, theClientIP, theBytes, "", theSendToAllClients, theShowMessage);
        }
        else
        {
            itsNetworkServer.SendBigData(theClientIP, theBytes);
        }
        // Every send also schedules a depth sync for the root nodes.
        StartCoroutine(UpdateNodeDepthOverNetwork());
    }

    /// <summary>
    /// This function sends the data for the depth order to the network.
    /// </summary>
    /// <returns></returns>
    public IEnumerator UpdateNodeDepthOverNetwork()
    {
        // We need to wait here so the depth is really set at all nodes and is not just calculated and send out
        yield return new WaitForSeconds(0.2f);
        // The depth sync runs 0.2 seconds later. Viewport roots are skipped, so only non-viewport
        // roots are queued.
        List<TTSceneGraphNode> sceneGraphNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach (TTSceneGraphNode node in sceneGraphNodes)
        {
            if (node is TTSceneGraphViewport)
                continue;
            itsNetworkClient.EnqueueNodeSyncDepth(node);
        }
        yield return null;
    }

    /// <summary>
    /// This function removes all empty lines between lines init and lines finish.
    /// </summary>
    /// <param name="theListOfCommands">list of commands to clean up.</param>
    public void RemoveEmptyLines(List<TTDrawCommandBase> theListOfCommands)
    {
        List<TTDrawCommandBase> lineCommandsToRemove = new List<TTDrawCommandBase>();
        TTDrawCommandLineInit tmpLastInitCommand = null;
        TTDrawCommandLineFinish tmpLastFinishCommand = null;
        List<TTDrawCommandBase> pointCommandsInBetween = new List<TTDrawCommandBase>();
        
        // The counter and the point list reset at every LineInit, so each count belongs to the
        // most recent line.
        int tmpPointCommandCounter = 0;
        for (int i = 0; i < theListOfCommands.Count; ++i)
        {
            TTDrawCommandBase tmpCommand = theListOfCommands[i];
            if (tmpCommand.GetType() == typeof(TTDrawCommandLineInit))
            {
                tmpLastInitCommand = tmpCommand as TTDrawCommandLineInit;
                tmpPointCommandCounter = 0;
                pointCommandsInBetween.Clear();
            }
            else if (tmpCommand.GetType() == typeof(TTDrawCommandLineAddPoint))
            {
                tmpPointCommandCounter++;
                pointCommandsInBetween.Add(tmpCommand);
            }
            else if (tmpCommand.GetType() == typeof(TTDrawCommandLineFinish))
            {
                tmpLastFinishCommand = tmpCommand as TTDrawCommandLineFinish;
                switch (tmpPointCommandCounter)
                {
                    case 0:
                    // Only lines with exactly 0, 2 or 3 point commands are removed, together with
                    // their init and finish commands. Any other count is kept. A LineInit without
                    // a LineFinish is never removed.
                    case 2:
                    case 3:
                        // Lines that have these point commands have less than two points and not significant enough to show up
                        lineCommandsToRemove.Add(tmpLastInitCommand);
                        lineCommandsToRemove.AddRange(pointCommandsInBetween);
                        lineCommandsToRemove.Add(tmpLastFinishCommand);
                        pointCommandsInBetween.Clear();
                        break;
                    default:
                        break;
                }
            }
        }
       
        // Removal happens after the scan, so the index loop above runs over an unchanged list.
        foreach (TTDrawCommandBase removeCommand in lineCommandsToRemove)
        {
            theListOfCommands.Remove(removeCommand);
        }
    }

    /// <summary>
    /// This function returns the pointcommands for a layer.
    /// </summary>
    /// <param name="theLayerID">layer which contains point commands.</param>
    /// <returns></returns>
    public List<TTDrawCommandLineAddPoint> GetPointCommandsForLayer(Guid theLayerID)
    {
        List<TTDrawCommandBase> layerCommands = GetNodeDrawCommands(theLayerID);
        List<TTDrawCommandLineAddPoint> result = new List<TTDrawCommandLineAddPoint>();

        foreach (TTDrawCommandBase command in layerCommands)
        {
            // Only the exact point command type is collected.
            if (command.GetType() == typeof(TTDrawCommandLineAddPoint))
            {
                result.Add((TTDrawCommandLineAddPoint)command);
            }
        }

        return result;
    }

    /// <summary>
    /// This function returns all draw commands for a specific node.
    /// </summary>
    /// <param name="theNodeID">the id of the node.</param>
    /// <returns></returns>
    public List<TTDrawCommandBase> GetNodeDrawCommands(Guid theNodeID)
    {
        List<TTDrawCommandBase> tmpResult = new List<TTDrawCommandBase>();
        if (GetNode(theNodeID) != null)
        {
            Node tmpNode = itsNodes[theNodeID];
            if (tmpNode is Viewport && itsDatabase.ContainsKey(theNodeID))
            {
                tmpResult.AddRange(itsDatabase[theNodeID]);
            }
            // A layer returns its own commands first, then the commands stored under each child
            // id, such as its lines. This way a layer is created before the LineInit commands that
            // add children to it.
            if (tmpNode is Layer)
            {
                if (itsDatabase.ContainsKey(theNodeID))
                {
                    tmpResult.AddRange(itsDatabase[theNodeID]);
                }

                List<Guid> tmpNodeChildren = tmpNode.GetChildren();
                for (int i = 0; i < tmpNodeChildren.Count; ++i)
                {
                    if (itsDatabase.ContainsKey(tmpNodeChildren[i]))
                    {
                        tmpResult.AddRange(itsDatabase[tmpNodeChildren[i]]);
                    }
                }
            }
            // A group returns its children's commands before its own. When the list is replayed,
            // the sub objects exist before CreateGroup sorts them by depth through the scene
            // graph. Example: a group G over layers A and B yields A's commands, then B's, then
            // G's.
            Group tmpGroup = tmpNode as Group;
            if (tmpGroup != null)
            {
                Guid[] tmpNodeChildren = tmpGroup.GetChildNodes();
                for (int i = 0; i < tmpNodeChildren.Length; ++i)
                {
                    tmpResult.AddRange(GetNodeDrawCommands(tmpNodeChildren[i]));
                }
                if (itsDatabase.ContainsKey(theNodeID))
                {
                    tmpResult.AddRange(itsDatabase[theNodeID]);
                }
            }
        }
        return tmpResult;
    }

    /// <summary>
    /// This function returns the parent id of a specific node.
    /// </summary>
    /// <param name="theNodeID">id of the child node.</param>
    /// <param name="theParentID">id of the parent node.</param>
    /// <returns></returns>
    public bool GeParentNode(Guid theNodeID, out Guid theParentID)
    {
        Node tmpNode = GetNode(theNodeID);
        if (tmpNode != null)
        {
            if (tmpNode.GetParent().HasValue)
            {
                theParentID = tmpNode.GetParent().Value;
                return true;
            }
        }
        // Without a parent, the out value is the node's own id and the result is false.
        theParentID = theNodeID;
        return false;
    }

    /// <summary>
    /// This function clears the database by removing all nodes and commands from dictionaries.
    /// </summary>
    public void ClearDatabase()
    {
        itsDatabase.Clear();
        itsNodes.Clear();

        // Files in the file store survive a clear. Only nodes and their commands are dropped.
        if (EventCleared != null)
            EventCleared(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// This function returns the node with a specific id.
    /// </summary>
    /// <param name="theNodeID">the id of the node.</param>
    /// <returns></returns>
    public Node GetNode(Guid theNodeID)
    {
        // Unknown ids give null rather than throwing.
        if (itsNodes.ContainsKey(theNodeID))
            return itsNodes[theNodeID];
        else
            return null;
    }

    /// <summary>
    /// This function adds a new file to the filestore.
    /// </summary>
    /// <param name="theFileID">file id.</param>
    /// <param name="theFileData">file content.</param>
    public void AddFile(string theFileID, byte[] theFileData)
    {
        // Storing under an existing id replaces that file's content.
        itsFiles[theFileID] = theFileData;
    }


    /// <summary>
    /// This function processes the commands and performs operations on scenegraph, layers, engine or nodes.
    /// </summary>
    /// <param name="theCommand">the command which should be processed.</param>
    /// <param name="theIsLoading">tells us if its currently loading a file.</param>
    /// /// <param name="gotFromNetwork">tells us that the command came from the network so while loading it from there shouldnt try to send it again</param>
    private void ProcessCommand(TTDrawCommandBase theCommand, bool theIsLoading = false, bool gotFromNetwork = false)
    {
        // assign generic command to more specialised command
        TTDrawCommandBase tmpDrawCommand = theCommand;
        if (tmpDrawCommand.GetType() == typeof(TTDrawCommandLineInit))
        {
            // The layer named by itsLayerID must already be in the node store as a Layer. The line
            // is registered as its child before the line object is created.
            TTDrawCommandLineInit tmpDrawCommandLineInit = tmpDrawCommand as TTDrawCommandLineInit;
            (itsNodes[tmpDrawCommandLineInit.itsLayerID] as Layer).AddChild(tmpDrawCommand.GetNodeID());

            // store parent ids of draw commands
            itsDrawObject2Layer[tmpDrawCommand.GetNodeID()] = tmpDrawCommandLineInit.itsLayerID;

            // create line
            itsSceneGraphLayerManager.CreateLine(tmpDrawCommandLineInit.GetNodeID(), tmpDrawCommandLineInit.itsLayerID, tmpDrawCommandLineInit.itsHasStartEnding, tmpDrawCommandLineInit.itsBrush, tmpDrawCommandLineInit.GetIsLoadCommand(), gotFromNetwork);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateLayer))
        {
            TTDrawCommandNodeCreateLayer tmpDrawCommandNodeCreateLayer = tmpDrawCommand as TTDrawCommandNodeCreateLayer;
            CreateLayer(tmpDrawCommandNodeCreateLayer);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateGroup))
        {
            TTDrawCommandNodeCreateGroup tmpDrawCommandNodeCreateGroup = tmpDrawCommand as TTDrawCommandNodeCreateGroup;
            CreateGroup(tmpDrawCommandNodeCreateGroup);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateViewport))
        {
            TTDrawCommandNodeCreateViewport tmpDrawCommandNodeCreateViewport = tmpDrawCommand as TTDrawCommandNodeCreateViewport;
            CreateViewport(tmpDrawCommandNodeCreateViewport);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateImage))
        {
            TTDrawCommandNodeCreateImage tmpDrawCommandNodeCreateImage = tmpDrawCommand as TTDrawCommandNodeCreateImage;
            CreateImage(tmpDrawCommandNodeCreateImage);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandNodeDelete))
        {
            TTDrawCommandNodeDelete theCommandNodeDelete = tmpDrawCommand as TTDrawCommandNodeDelete;
            foreach (Guid theID in theCommandNodeDelete.itsNodeIDs)
            {
                TTSceneGraphNode theSceneNode = itsSceneGraph.GetSceneGraphNode(theID);

                // its a group node -- check what we want
                if (theSceneNode is TTSceneGraphEmpty)
                {
                    // check how we want to delete empty
                    if (theCommandNodeDelete.itsRecursive == true)
                    {
                        GroupDelete(theID);
                    }
                    else
                    {
                        GroupUngroup(theID);
                    }
                }

                // its a layer or viewport node
                else if (theSceneNode is TTSceneGraphViewport || theSceneNode is TTSceneGraphLayer)
                {
                    LayerDelete(theID);
                }
                
                // we have some other node
                else
                {
                    Debug.LogError("cannot delete node with id: " + theID);
                }


            }
            // After any delete the current layer is reset, because the deleted node may have been
            // it.
            itsData.SetCurrentLayerID(TTData.itsCurrentLayerIDNULL);

            // This event is probably not necessary any more. but there are times when "AllCleared" event is not called. for example when spawn visual content via climb.
            itsSceneGraph.SelectionChanged();

            // Avoid bit of the CPU spike
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandIncludeFile))
        {
            // set filecontent if user just added image
            TTDrawCommandIncludeFile tmpDrawCommandIncludeFile = tmpDrawCommand as TTDrawCommandIncludeFile;
            
            // Content arriving with the command is stored under its file id. Otherwise the content
            // is taken from the store, and that file id must already be present.
            if (tmpDrawCommandIncludeFile.itsFileContent != null)
                itsFiles[tmpDrawCommandIncludeFile.itsFileID] = tmpDrawCommandIncludeFile.itsFileContent;
            // -> get filecontent if image was loaded from file
            else
                tmpDrawCommandIncludeFile.itsFileContent = itsFiles[tmpDrawCommandIncludeFile.itsFileID];
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandAnimationAdd))
        {
            TTDrawCommandAnimationAdd tmpDrawCommandAnimationAdd = tmpDrawCommand as TTDrawCommandAnimationAdd;
            itsSceneGraphAnimationManager.AddAnimation(
                theCommand.GetNodeID(),
                tmpDrawCommandAnimationAdd.itsAnimationID,
                tmpDrawCommandAnimationAdd.itsKeyFrames,
                tmpDrawCommandAnimationAdd.itsAnimationTypes,
                tmpDrawCommandAnimationAdd.itsAnimationSpeedLocal,
                tmpDrawCommandAnimationAdd.itsLinearAnimationStrength,
                tmpDrawCommandAnimationAdd.itsAnimationCreateTime,
                tmpDrawCommandAnimationAdd.itsAnimationTimeOffset,
                tmpDrawCommandAnimationAdd.itsIsPaused
                );
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandAnimationDelete))
        {
            ProcessCommandAnimationDelete(tmpDrawCommand as TTDrawCommandAnimationDelete);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandLineAddPoint))
        {
            TTDrawCommandLineAddPoint tmpDrawCommandLineAddPoint = tmpDrawCommand as TTDrawCommandLineAddPoint;
            itsSceneGraphLayerManager.AddPoint(tmpDrawCommandLineAddPoint, theIsLoading, gotFromNetwork);
            return;
        }
        else if (tmpDrawCommand.GetType() == typeof(TTDrawCommandLineFinish))
        {
            // The scene graph finishes the line first, then the data object finishes its own
            // state.
            itsSceneGraphLayerManager.FinishLine(tmpDrawCommand.GetNodeID(), tmpDrawCommand.GetIsLoadCommand());
            itsData.FinishLine();
            return;
        }
    }
    private void ProcessCommandAnimationDelete(TTDrawCommandAnimationDelete theCommandAnimationDelete)
    {
        // remove it from list
        RemoveAnimationCommands(theCommandAnimationDelete);

        // delete the animation
        itsSceneGraphAnimationManager.DeleteAnimation(theCommandAnimationDelete.GetNodeID(), theCommandAnimationDelete.IsGroup);
    }

    private void RemoveAnimationCommands(TTDrawCommandAnimationDelete theCommand)
    {
        // The copy is taken before the delete command is removed, then reversed, so the scan finds
        // the most recent AnimationAdd for this node. The delete command sits at the front of the
        // reversed copy and is skipped, because it is not an AnimationAdd. If no add command
        // exists, Remove(null) finds nothing and the list stays as it is.
        List<TTDrawCommandBase> theDrawCommandList = new List<TTDrawCommandBase>(itsDatabase[theCommand.GetNodeID()]);
                
        itsDatabase[theCommand.GetNodeID()].Remove(theCommand);

        theDrawCommandList.Reverse();
        TTDrawCommandAnimationAdd theAddCommand = null;

        foreach (TTDrawCommandBase c in theDrawCommandList)
        {
            TTDrawCommandAnimationAdd tmpDrawCommand = c as TTDrawCommandAnimationAdd;
            if (tmpDrawCommand != null)
            {
                theAddCommand = tmpDrawCommand;
                break;
            }
        }
        itsDatabase[theCommand.GetNodeID()].Remove(theAddCommand);

    }

    /// <summary>
    /// This function destroys the node from the scenegraph and the dictionaries.
    /// </summary>
    /// <param name="theGroupID">the id of the node which we want to destroy.</param>
    private void GroupUngroup(Guid theGroupID)
    {
        Group theGroup = GetNode(theGroupID) as Group;
        if (theGroup != null)
        {
            // Only a root group is ungrouped. A group that still has a parent is left untouched.
            // The event fires before the children lose their parent link.
            if (!theGroup.GetParent().HasValue)
            {
                if (EventGroupUngroup != null)
                {
                    EventGroupUngroup(theGroupID);
                }
                foreach (Guid id in theGroup.GetChildNodes())
                {
                    Node tmpNode = GetNode(id);
                    if (tmpNode != null)
                        tmpNode.ClearParent();
                }
                itsNodes.Remove(theGroupID);
            }
        }
        itsSnapShotManager.UpdateMissingSnapshots();
    }

    /// <summary>
    /// This function destroys the node from the scenegraph and the dictionaries.
    /// </summary>
    /// <param name="theGroupID">the id of the node which we want to destroy.</param>
    private void GroupDelete(Guid theGroupID)
    {
        Group theGroup = GetNode(theGroupID) as Group;
        if (theGroup != null)
        {
            if (!theGroup.GetParent().HasValue)
            {
                // Each child has its parent cleared before deletion, because LayerDelete and
                // GroupDelete only act on nodes without a parent. Nested groups are deleted depth
                // first, before EventGroupDestroy fires for this group.
                foreach (Guid id in theGroup.GetChildNodes())
                {
                    // the child goes with its group: it is deleted as a root, before the group
                    GetNode(id)?.ClearParent();
                    // check if node is group
                    if (GetNodeIsGroup(id))
                    {
                        GroupDelete(id); // recursive call
                    }
                    else
                    {
                        LayerDelete(id);
                    }
                }
                if (EventGroupDestroy != null)
                {
                    EventGroupDestroy(theGroupID);
                }

                itsNodes.Remove(theGroupID);
            }
        }
    }

    /// <summary>
    /// This function destroys the node and all its children from the scenegraph and dictionaries.
    /// </summary>
    /// <param name="theNodeID">the id of the node which we want to destroy.</param>
    public void LayerDelete(Guid theNodeID)
    {
        // if we have the node, delete it and all children
        if (itsNodes.ContainsKey(theNodeID))
        {
            Node theNode = GetNode(theNodeID);
            if (theNode != null)
            {
                // Only parentless nodes are deleted. The commands stored under the node and under
                // each of its children are dropped with it.
                if (!theNode.GetParent().HasValue)
                {
                    // Delete node
                    itsNodes.Remove(theNodeID);
                    if (itsDatabase.ContainsKey(theNodeID))
                    {
                        itsDatabase.Remove(theNodeID);
                    }

                    // Delete all children of the node
                    List<Guid> theChildrenNodes = theNode.GetChildren();
                    for (int i = 0; i < theChildrenNodes.Count; ++i)
                    {
                        if (itsDatabase.ContainsKey(theChildrenNodes[i]))
                        {
                            itsDatabase.Remove(theChildrenNodes[i]);
                        }
                    }

                    // now delete node from scenegraph
                    itsSceneGraph.DeleteSceneGraphNode(theNodeID);
                }
            }
        } 
    }

    /// <summary>
    /// This function creates a group in scenegraph by using the info of draw command.
    /// </summary>
    /// <param name="theCommand">the command used for creating the group.</param>
    private void CreateGroup(TTDrawCommandNodeCreateGroup theCommand)
    {
        // sort subobjects by depth
        List<Guid> theSubObjects = new List<Guid>(theCommand.itsSubObjects);
        // Sub objects are ordered by ascending depth before the group is stored and created.
        // CompareByDepth needs their scene graph nodes, so they must exist already.
        theSubObjects.Sort(CompareByDepth);
        
        // save group as node in datastore dictionary
        itsNodes[theCommand.GetNodeID()] = new Group(
            theCommand.GetNodeID(),
            theSubObjects.ToArray()
            );

        // create group empty node in scenegraph
        Debug.Log("group animation speed: " + theCommand.itsAnimationSpeed);
        itsSceneGraphEmptyManager.CreateEmpty(
            theCommand.GetNodeID(), 
            theCommand.GetRecordingNodeID(),
            theCommand.GetAnimationsNodeID(),            
            theCommand.itsIsFavourite,
            theCommand.itsPosition, 
            theCommand.itsScale, 
            theCommand.itsRotation, 
            theCommand.itsDepth, 
            theCommand.itsAlpha, 
            theCommand.itsAnimationSpeed,
            theSubObjects.ToArray(),
            theCommand.GetIsLoadCommand()
            );

        // When a command is loaded, no snapshot is taken here. The load paths take one snapshot
        // per root after all commands have been applied.
        if (!theCommand.GetIsLoadCommand())
        {
            itsSnapShotManager.UpdateSnapshotForNode(theCommand.GetNodeID());
        }
    }

    /// <summary>
    /// This function creates a viewport in scenegraph and dictionary.
    /// </summary>
    /// <param name="theCommand">draw command to create a viewport node.</param>
    private void CreateViewport(TTDrawCommandNodeCreateViewport theCommand)
    {
        // create a viewport node in datastore database
        itsNodes[theCommand.GetNodeID()] = 
            new Viewport(theCommand.GetNodeID());

        // create a viewport node in scenegraph with camera
        itsSceneGraphViewportManager.CreateViewportWithCamera(
            theCommand.GetNodeID(),
            theCommand.GetRecordingNodeID(),
            theCommand.GetAnimationsNodeID(),
            theCommand.itsPosition,
            theCommand.itsScale,
            theCommand.itsRotation,
            theCommand.itsDepth,
            theCommand.itsAlpha,
            theCommand.itsAnimationSpeed,
            theCommand.itsCanvasWidth,
            theCommand.itsCanvasAspect
            );
    }

    /// <summary>
    /// This function creates an image in scenegraph and dictionary.
    /// </summary>
    /// <param name="theCommand"></param>
    private void CreateImage(TTDrawCommandNodeCreateImage theCommand)
    {
        // get the file id from command
        string tmpFileID = theCommand.itsImage;

        // check if file for image was loaded into database previously
        if (itsFiles.ContainsKey(tmpFileID))
        {
            // create a layer in datastore database
            itsNodes[theCommand.GetNodeID()] = new Layer(theCommand.GetNodeID());

            // create a layer in scenegraph
            itsSceneGraphLayerManager.CreateLayer(
                theCommand.GetNodeID(),
                theCommand.GetRecordingNodeID(),
                theCommand.GetAnimationsNodeID(),
                theCommand.itsIsFavourite,
                theCommand.itsPosition,
                theCommand.itsScale,
                theCommand.itsRotation,
                theCommand.itsDepth,
                theCommand.itsAlpha,
                theCommand.itsAnimationSpeed
                );

            // create image node in datastore scenegraph
            Guid tmpImageID = new Guid(theCommand.itsImageID);
            itsSceneGraphImageManager.CreateImage(
                tmpImageID,
                theCommand.GetNodeID(), 
                itsFiles[tmpFileID],
                theCommand.GetIsLoadCommand()
                );
        }
        else
        {
            KGFDebug.LogError("<b>DataStore files do not contain Key with name " + tmpFileID + "!</b>");
        }
    }
    
    
    /// <summary>
    /// This function creates a layer in scenegraph and dictionary.
    /// </summary>
    /// <param name="theCommand"></param>
    public void CreateLayer(TTDrawCommandNodeCreateLayer theCommand)
    {
        // create a wrapping layer (this needs to be done independent of image, to make sure we have all nodes)
        // scenegraph.exportassdrawings creates a guid belonging to the wrapping layer and then looks for a node belonging to this guid
        itsNodes[theCommand.GetNodeID()] = new Layer(theCommand.GetNodeID());

        // create a layer in scenegraph
        itsSceneGraphLayerManager.CreateLayer(
            theCommand.GetNodeID(),
            theCommand.GetRecordingNodeID(),
            theCommand.GetAnimationsNodeID(),
            theCommand.itsIsFavourite,
            theCommand.itsPosition,
            theCommand.itsScale,
            theCommand.itsRotation,
            theCommand.itsDepth,
            theCommand.itsAlpha,
            theCommand.itsAnimationSpeed
            );
    }

    /// <summary>
    /// This function compares two ids by using depth and return the value.
    /// </summary>
    /// <param name="theID1">id of the first node.</param>
    /// <param name="theID2">id of the second node.</param>
    /// <returns></returns>
    public int CompareByDepth(Guid theID1, Guid theID2)
    {
        TTSceneGraphNode node1 = itsSceneGraph.GetSceneGraphNode(theID1);
        TTSceneGraphNode node2 = itsSceneGraph.GetSceneGraphNode(theID2);
        if (node1 != null && node2 != null)
        {
            // Lower depth sorts first.
            return node1.GetDepth().CompareTo(node2.GetDepth());
        }
        return -1;
    }

    /// <summary>
    /// This function removes the commands by using the id.
    /// </summary>
    /// <param name="theNodeID">id of the node.</param>
    public void RemoveCommands(Guid theNodeID)
    {
        // The list is emptied but its key stays, so later adds reuse it.
        if (itsDatabase.ContainsKey(theNodeID))
        {
            itsDatabase[theNodeID].Clear();
        }
    }

    /// <summary>
    /// Removes the specified DrawCommand of the command-list with the same NodeId.
    /// </summary>
    /// <param name="theCommand">Command to be removed from the list.</param>
    public void RemoveCommand(TTDrawCommandBase theCommand)
    {
        // The node must have a command list, because the dictionary indexer throws for an unknown
        // id.
        if (itsDatabase[theCommand.GetNodeID()].Contains(theCommand))
        {
            itsDatabase[theCommand.GetNodeID()].Remove(theCommand);
        }
        else
        {
            Debug.LogError("Cannot remove command: " + theCommand.GetNodeID() + "/" + theCommand.GetType());
        }
    }

    private void ReplaceCommand(ref List<TTDrawCommandBase> theListCommands, TTDrawCommandBase theCommand)
    {
        // The search runs from the end, so only the last command of the same exact type is
        // replaced. Without such a command, the new one is appended.
        for (int i = theListCommands.Count - 1; i >= 0; --i)
        {
            if (theListCommands[i].GetType() == theCommand.GetType())
            {
                theListCommands[i] = theCommand;
                return;
            }
        }
        theListCommands.Add(theCommand);
    }


    /// <summary>
    /// This function adds a command and processes or sends it.
    /// </summary>
    /// <param name="theCommand">the command which we want to add.</param>
    /// <param name="theIsLoading">tells us if its currently loading a file.</param>
    /// <param name="theSendToNetwork">sends the command to the network if true.</param>
    /// <param name="theGotFromNetwork">tells us that the command came from the network.</param>
    public void AddDrawCommand(TTDrawCommandBase theCommand, bool theIsLoading = false, bool theSendToNetwork = true, bool theGotFromNetwork = false)
    {
        // The command goes out to the network before it is stored and processed locally. Pass
        // false for commands that came in from the network or from bulk loads, because those paths
        // send their data themselves.
        if (theSendToNetwork)
        {
            itsNetworkClient.SendDrawCommand(theCommand);
        }
        if (!itsDatabase.ContainsKey(theCommand.GetNodeID()))
        {
            itsDatabase[theCommand.GetNodeID()] = new List<TTDrawCommandBase>();
        }
        itsDatabase[theCommand.GetNodeID()].Add(theCommand);
        // Processing comes after the command is stored under its node id. Handlers such as
        // RemoveAnimationCommands rely on finding the command itself in that list.
        ProcessCommand(theCommand, theIsLoading, theGotFromNetwork);
    }


    /// <summary>
    /// This function handles the event of grouping selected layers correctly based and get the selection
    /// </summary>
    private void HandleEventGroupSelectedLayers()
    {
        GroupAllSelected();
    }
    
    /// <summary>
    /// This function handles the event of ungrouping selected layers correctly based and get the selection
    /// </summary>
    private void HandleEventUnGroupSelectedLayers()
    {
        UnGroupAllSelected();
    }

    /// <summary>
    /// This function sends the commands for a new layer node over network.
    /// </summary>
    private void HandleEventGUIDataNewLayer()
    {
        // The new layer gets a fresh creation depth, and the command is sent to the network by
        // default.
        float tmpDepthNew = itsDepthManager.GetNewCreationDepth(false, false);

        Guid tmpLayerID = Guid.NewGuid();
        Guid tmpAnimationsID = Guid.NewGuid();
        Guid tmpRecordingID = Guid.NewGuid();
        TTDrawCommandNodeCreateLayer tmpLayerCommand = new TTDrawCommandNodeCreateLayer();
        tmpLayerCommand.Init(tmpLayerID, tmpAnimationsID, tmpRecordingID, false, false, Vector3.zero, 1f, Quaternion.identity, tmpDepthNew, 1f, 1f);
        AddDrawCommand(tmpLayerCommand);

        // select new layer node in scenegraph
        itsSceneGraph.DeselectNodesSelected();
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(tmpLayerID);
        itsSceneGraph.SetNodeSelected(theNode, true);

        itsSceneGraph.SelectionChanged();

    }

    /// <summary>
    /// This function sends the commands for a new image node over network by using file content.
    /// </summary>
    /// <param name="theData"></param>
    private void HandleEventImageChosen(byte[] theData)
    {
        // build file id from timestamp
        string tmpFileID = System.DateTime.Now.ToString();
        
        Guid tmpImageNodeID = Guid.NewGuid();
        Guid tmpAnimationsNodeID = Guid.NewGuid();
        Guid tmpRecordingNodeID = Guid.NewGuid();
        Guid tmpImageID = Guid.NewGuid();
        
        // prepare include file command for export
        TTDrawCommandIncludeFile tmpFileCommand = new TTDrawCommandIncludeFile();
        // The include command and the image node share one node id. The network metadata is that
        // id, a semicolon and the file id.
        tmpFileCommand.Init(tmpImageNodeID, tmpFileID, theData);

        // send asset file over network, but highest priority to file
        string tmpData = "";
        tmpData += tmpImageNodeID.ToString();
        tmpData += ";";
        tmpData += tmpFileID;

        itsNetworkClient.SendBigData(TTNetworkMessageBigData.eBigDataType.eFile, "no ip needed, send to all clients is true", theData, tmpData, true, true);

        // add command - the sending in addcommand will be called a second time = duplicate message in log that we can ignore from host.
        AddDrawCommand(tmpFileCommand);

        // prepare image node command for export
        TTDrawCommandNodeCreateImage tmpImageNodeCommand = new TTDrawCommandNodeCreateImage();
        // An image node is created at depth 0, not at a new creation depth.
        tmpImageNodeCommand.Init(tmpImageNodeID, tmpAnimationsNodeID, tmpRecordingNodeID, tmpImageID, false, Vector3.zero, 1f, Quaternion.identity, 0f, 1f, 1f, tmpFileID);

        // add command
        AddDrawCommand(tmpImageNodeCommand);

        // select new layer node in scenegraph
        itsSceneGraph.DeselectNodesSelected();
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(tmpImageNodeID);
        itsSceneGraph.SetNodeSelected(theNode, true);

        itsSceneGraph.SelectionChanged();
    }
    
    /// <summary>
    /// This function handles the event of newly received draw commands.
    /// </summary>
    /// <param name="theDrawCommand"></param>
    private void HandleEventReceivedDrawCommand(TTDrawCommandBase theDrawCommand)
    {
        // do not send again over network because this leads to a race condition.
        AddDrawCommand(theDrawCommand, false, false, true);
    }




    /// <summary>
    /// This function grouping all selected scenegraphnodes and creates the drawcommands for it.
    /// </summary>
    /// <returns></returns>
    public Guid GroupAllSelected()
    {
        // get ids
        Guid tmpGroupID = Guid.NewGuid();
        Guid tmpAnimationsNodeID = Guid.NewGuid();
        Guid tmpRecordingNodeID = Guid.NewGuid();

        // get subnodes
        List<TTSceneGraphNode> selectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        // Sub ids follow the selection order. CreateGroup re-sorts them by depth.
        Guid[] theSubIDs = new Guid[selectedRootNodes.Count];
        for (int i = 0; i < selectedRootNodes.Count; ++i)
        {
            theSubIDs[i] = selectedRootNodes[i].GetID();
        }

        // command 
        TTDrawCommandNodeCreateGroup tmpCommand = new TTDrawCommandNodeCreateGroup();
        tmpCommand.Init(tmpGroupID, tmpAnimationsNodeID, tmpRecordingNodeID, false, Vector3.zero, 1f, Quaternion.identity, 0f, 1f, 1f, theSubIDs);
        AddDrawCommand(tmpCommand);

        // select it in scenegraph
        TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode(tmpGroupID);
        itsSceneGraph.SetNodeSelected(theNode, true);

        itsSceneGraph.SelectionChanged();
        
        return tmpGroupID;
    }


    /// <summary>
    /// This function ungrouping all selected scenegraphnodes and creates the drawcommands for it.
    /// </summary>
    public void UnGroupAllSelected()
    {
        // get nodes and sort out animation-layers
        List<TTSceneGraphNode> selectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        // Only empties are ungrouped. Their animations are cleared first, and the delete command
        // is issued in the callback once that is done.
        List<TTSceneGraphNode> nodesToRemoveAnimations = new List<TTSceneGraphNode>();

        foreach (TTSceneGraphNode node in selectedRootNodes)
        {
            if (node is TTSceneGraphEmpty)
                nodesToRemoveAnimations.Add(node);
        }

        // remove animations first
        itsAnimationManager.ClearAnimationsAll(nodesToRemoveAnimations, OnReadyForUnGroup, 10000);

        itsSceneGraph.SelectionChanged();
    }
    
    /// <summary>
    /// This function sends the commands to delete the group afters its animations are deleted.
    /// </summary>
    /// <param name="theNodes"></param>
    private void OnReadyForUnGroup(List<TTSceneGraphNode> theNodes)
    {
        // find ids
        List<Guid> selectedNodeIDs = new List<Guid>();
        foreach (TTSceneGraphNode node in theNodes)
        {
            selectedNodeIDs.Add(node.GetID());
        }
        // Nothing is sent when no groups were selected.
        if (selectedNodeIDs.Count == 0)
        {
            return;
        }

        // create new delete command
        TTDrawCommandNodeDelete tmpCommand = new TTDrawCommandNodeDelete();
        // A non-recursive delete ungroups rather than deleting the children.
        tmpCommand.Init(selectedNodeIDs, false);
        AddDrawCommand(tmpCommand);
    }
    
    /// <summary>
    /// Eventargs for events fired when a user groups layers together
    /// </summary>
    public class GroupEventArgs : EventArgs
    {
        public readonly Guid GroupID;
        public readonly Guid[] SubItems;
        public readonly bool Recursive;

        /// <summary>
        /// Basic constructor for GroupEventArgs
        /// </summary>
        /// <param name="theGroupID">ID of the newly created group</param>
        /// <param name="theSubItems">Array of layer or group IDs that are subordinate to the group</param>
        /// <param name="theRecursive">Boolean that defines whether subordinate items of a group are destroyed too, or if they separate at low hierarchy levels</param>
        public GroupEventArgs(Guid theGroupID, Guid[] theSubItems, bool theRecursive)
        {
            this.GroupID = theGroupID;
            this.SubItems = theSubItems;
            this.Recursive = theRecursive;
        }
    }
    
    /// <summary>
    /// Basic class for Eventargs for events fired when an animation is added
    /// </summary>
    public class AnimationAddedBaseEventArgs : EventArgs
    {
        public AnimationAddedBaseEventArgs()
        {
        }
    }

    /// <summary>
    /// Eventhandler fired when an animation is added
    /// </summary>
    public class AnimationAddedEventArgs : AnimationAddedBaseEventArgs
    {
        public readonly int itsNodeID;
        public readonly int itsAnimationID;
        public readonly TTAnimationKeyFrame[] itsKeyFrames;
        public readonly float itsAnimationTimeCurrent;
        public readonly float itsAnimationTimeOffset;
        public readonly bool itsIsPaused;


        /// <summary>
        /// Basic constructor for AnimationAddedEventArgs
        /// </summary>
        /// <param name="theNodeID">ID of the node the animation is being added to</param>
        /// <param name="theAnimationID">ID of the animation that is being added</param>
        /// <param name="theKeyFrames">Array of keyframes stored in the animation that is being added</param>
        /// <param name="theAnimationTimeCurrent">Value for the current animation time</param>
        /// <param name="theAnimationTimeOffset">Value for the animation time offset</param>
        /// <param name="theIsPaused">Boolean that defines whether the animation is paused</param>
        public AnimationAddedEventArgs(int theNodeID, int theAnimationID, TTAnimationKeyFrame[] theKeyFrames,
            float theAnimationTimeCurrent, float theAnimationTimeOffset, bool theIsPaused)
        {
            itsNodeID = theNodeID;
            itsAnimationID = theAnimationID;
            itsKeyFrames = theKeyFrames;
            itsAnimationTimeCurrent = theAnimationTimeCurrent;
            itsAnimationTimeOffset = theAnimationTimeOffset;
            itsIsPaused = theIsPaused;
        }
    }

    /// <summary>
    /// Eventargs for synchronising times of a node fired periodically by the host
    /// </summary>
    public class SyncEventArgs : EventArgs
    {
        public readonly int itsObjectID;
        public readonly float[] itsTimestamps;
        public readonly float itsSessionTime;

        /// <summary>
        /// Basic constructor for SyncEventArgs
        /// </summary>
        /// <param name="theObjectID">ID of the node to be synchronised</param>
        /// <param name="theTimestamps">Array of individual timestamps for all animations belonging to the node</param>
        /// <param name="theSessionTime">Current time of the active session</param>
        public SyncEventArgs(int theObjectID, float[] theTimestamps, float theSessionTime)
        {
            itsObjectID = theObjectID;
            itsTimestamps = theTimestamps;
            itsSessionTime = theSessionTime;
        }
    }
}
