/*
 * Turns pointer gestures made in animation mode into selection of whole scene graph trees. A
 * pointer down spawns one trigger cube for that pointer at mid depth, and dragging stretches the
 * cube between its start point and the current point while a matching GUI selection box and the
 * selection camera follow. Cube trigger callbacks record a true or false state for each parent
 * layer in itsSelectionStatesDuringOneAction, skipping layers hidden by an eraser. Once a pointer
 * has been held longer than itsSelectionDelay, UpdateMethod applies those states to root trees and
 * requests locks. A tap instead picks one tree by world depth and cycles through overlapping trees
 * on repeated taps. EndAction destroys the cube and lets the data store compare the roots it saved
 * at pointer down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SRF;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;


public class TTGuiWorkspaceSelection : TTGuiGestureHandler
{
    public Action EventActivateSelected;
    private TTGuiLayerArea itsLayerArea;
    private TTSceneGraph itsSceneGraph;
    private TTDataStore itsDataStore;
    private TTUniverse itsUniverse;
    private TTData itsData;
    private TTSceneGraphLayerManager itsLayerManager;
    private Camera itsCamera;
    public TTSelectionBoxManager itsModuleSelection;
    public TTNetworkClient itsNetworkClient;
    /// <summary>
    /// One cube per pointer ID, added in CreateNewSelectionCube and removed in
    /// DestroySelectionCube.
    /// </summary>
    Dictionary<int, TTSceneGraphSelectionCube> itsSelectionCubes = new Dictionary<int, TTSceneGraphSelectionCube>();
    public TTSceneGraphSelectionCube itsSelectionCubeTemplate;
    /// <summary>
    /// Fixed corner of each pointer's cube; OnDrag stretches the cube from here to the current
    /// point.
    /// </summary>
    private Dictionary<int, Vector3> itsSelectionCubeStartPositions = new Dictionary<int, Vector3>();
    /// <summary>
    /// Maps pointer ID to the ID returned by itsModuleSelection.AddBox, so drags and removal reach
    /// the right GUI box.
    /// </summary>
    private Dictionary<int, int> itsSelectionBoxIDs = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by parent layer ID, true when the layer counts as inside the cube; cleared on every
    /// new pointer down and read by the tap logic and by UpdateMethod.
    /// </summary>
    private Dictionary<Guid, bool> itsSelectionStatesDuringOneAction = new Dictionary<Guid, bool>();
    public float itsSelectionDelay = 1.0f;
    /// <summary>
    /// Time.time of the pointer down; 0 means no hold is pending, which UpdateMethod checks.
    /// </summary>
    private float itsPointerDownTime;
    private Dictionary<int, float> itsSelectionCubeCreationTimes = new Dictionary<int, float>();
    private PointerEventData itsDataFirst;
    /// <summary>
    /// Root of the tree picked by the last tap; null restarts tap cycling at the front of the depth
    /// order.
    /// </summary>
    private TTSceneGraphNode itsLastSelectedRootNode;
    /// <summary>
    /// Cached collider state, so ActivateColliders walks meshes and images only when the state
    /// changes.
    /// </summary>
    private bool itsActivateColliders;
    /// <summary>
    /// Z scale for every cube; stays 1 unless CalculateScaleFactorForPositionCuve finds a camera.
    /// </summary>
    private float itsScaleZFactor = 1;
    /// <summary>
    /// Layer under eraser test, set right before the selection camera renders in
    /// IsSelectionHiddenByErasor.
    /// </summary>
    public TTSceneGraphLayer itsLayersWithEraserCheckedForSelection;

    void Start()
    {
        itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsModuleSelection = KGFAccessor.GetObject<TTSelectionBoxManager>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsData.EventSelectEnd += HandleEventSelectEnd;
        itsData.EventZoomStart += HandleZoomStart;
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        TTCameraGraphics cameraGraphics = itsCameraManager.GetCameraGraphics();
        if (cameraGraphics != null)
        {
            itsCamera = cameraGraphics.GetCamera();
        }

        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        
        // Needs itsCamera from above; with no camera graphics the z scale keeps its default.
        CalculateScaleFactorForPositionCuve();
    }


    void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        // Switching to paint mode turns active nodes back into selected ones.
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            MakeAllActiveSelected();
        }
    }

    void HandleEventSelectEnd()
    {
        // Only when a pointer is still tracked; ends the first pointer's action so its cube goes
        // away.
        if (itsPointerIDs.Count > 0)
        {
            EndAction(GetFirstPointerEventData().pointerId);
        }
    }

    void HandleZoomStart()
    {
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) return;
        // Ignore when ColorPicker is open
        if (GetLockControl() !=null) return;

        // A pointer is already down: the second one ends the first action instead of starting
        // another, and resetting the hold time stops UpdateMethod from applying it.
        if (itsPointerIDs.Count == 1)
        {
            this.itsPointerDownTime = 0f;
            EndAction(itsDataFirst.pointerId);
        }
        else
        {
            this.itsDataFirst = theData;
            this.itsPointerDownTime = Time.time;
            base.OnPointerDown(theData);
            if (!CheckPrerequisites()) return;
            // Snapshot used by CompareSelectedRootNodeIDsAtEnd in EndAction and by the
            // trigger-exit handler.
            itsDataStore.SaveSelectedRootNodeIDsAtStart();

            if (itsSceneGraph.GetSceneGraphNodesSelected().Count > 0)
            {
                MakeAllSelectedActive();
            }

            // Drops the states of the previous action before the new cube starts reporting.
            itsSelectionStatesDuringOneAction.Clear();
            CreateNewSelectionCube(theData);
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) return;
        // Ignore when ColorPicker is open
        if (GetLockControl() !=null) return;
        {
            // Cancels any pending delayed selection before the action ends.
            this.itsPointerDownTime = 0;
            if (itsPointerIDs.Contains(theData.pointerId))
            {
                EndAction(theData.pointerId);
            }

            base.OnPointerUp(theData);
        }

        // Only when neither this handler nor the layer area holds a pointer do active nodes become
        // selected again.
        if (itsPointerIDs.Count == 0 && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && itsLayerArea.GetPointerCount() == 0)
        {
            MakeAllActiveSelected();
        }
    }

    private void MakeAllSelectedActive()
    {

        // Skipped while a selection or a zoom is running.
        if (!itsData.GetSelectActive() && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetZoomActive())
        {
            itsSceneGraph.MakeAllSelectedActive();
            
        }
    }
    

    private void MakeAllActiveSelected()
    {
        if (!itsData.GetSelectActive())
        {
                itsSceneGraph.MakeAllActiveSelected();
        }
    }

    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);

        // Ignored while the layer area holds any pointer; EndAction below removes this pointer's
        // cube and runs the end compare.
        if (itsLayerArea.GetPointerCount() != 0) return;

        if (!CheckPrerequisites()) return;
        SelectNodeDepenginOnDepth();
        EndAction(theData.pointerId);

    }
    
    private void SelectNodeDepenginOnDepth()
    {
        // Only layers marked true during the action are candidates for the tap.
        Dictionary<Guid, bool> selectedNodes = new Dictionary<Guid, bool>();
        foreach (KeyValuePair<Guid, bool> idValuePair in itsSelectionStatesDuringOneAction)
        {
            if (idValuePair.Value)
            {
                selectedNodes.Add(idValuePair.Key, idValuePair.Value);
            }
        }
        if (selectedNodes.Count > 0)
        {
            //sort by drawing/world order
            List<Guid> idsSortedByDepth = KGFUtility.ToDynList(selectedNodes.Keys);
            // After sorting, index 0 is the first layer in drawing/world order.
            idsSortedByDepth.Sort(itsLayerManager.CompareByWorldDepth);
            Guid first = idsSortedByDepth[0];
            TTSceneGraphNode selNode = itsSceneGraph.GetSceneGraphNode(first);
            TTSceneGraphNode selRoot = itsSceneGraph.GetRootNode(selNode);

            if (!itsData.GetSelectActive())
            {
                // Without an active selection a tap clears everything first, leaving one tree
                // selected or none.
                itsSceneGraph.DeselectNodesSelected();
                if (itsLastSelectedRootNode == null)
                {
                    itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selNode);
                    // The stored value is always true here, so selection is forced; null means no
                    // lock list is collected.
                    SelectTreeContainingLayer(first, selectedNodes[first], null);
                }
                else
                {
                    //if the same tree gets tapped multiple times, select another tree
                    List<TTSceneGraphNode> lastSelectedTree = new List<TTSceneGraphNode>();
                    itsSceneGraph.GetNodeTree(itsLastSelectedRootNode, ref lastSelectedTree);
                    //search the deepest index of the last selected tree -> inverted, includes dispatch layers, etc.
                    int? key = GetDeepestIndexOfTree(lastSelectedTree, idsSortedByDepth);
                    
                    // The last picked tree has no layer under the tap, so cycling starts over at
                    // index 0.
                    if (key.HasValue == false)
                    {
                        itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selNode);
                        SelectTreeContainingLayer(first, selectedNodes[first], null);
                        return;
                    }
                    //take the next
                    int newKey = (key.Value + 1) % idsSortedByDepth.Count;
                    first = idsSortedByDepth[newKey];
                    selNode = itsSceneGraph.GetSceneGraphNode(first);
                    //if there is the same tree, deselect tree
                    if (itsSceneGraph.GetRootNode(selNode) == itsLastSelectedRootNode)
                    {
                        foreach (TTSceneGraphNode node in lastSelectedTree)
                        {
                            itsSceneGraph.SetNodeSelected(node, false);
                            selectedNodes.Remove(node.GetID());
                        }
                        
                        itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
                        
                        itsLastSelectedRootNode = null;
                    
                    //else select that tree
                    }else{
                        itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selNode);
                        SelectTreeContainingLayer(first, selectedNodes[first], null);
                    }
                }
            }
            else if (itsSceneGraph.GetSceneGraphNodesSelected().Contains(selNode))
            {
                TTSceneGraphNode lastSelRoot = itsSceneGraph.GetRootNode(selNode);
                List<TTSceneGraphNode> selTree = new List<TTSceneGraphNode>();
                itsSceneGraph.GetNodeTree(lastSelRoot, ref selTree);
                foreach (TTSceneGraphNode node in selTree)
                {
                    itsSceneGraph.SetNodeSelected(node, false);
                    selectedNodes.Remove(node.GetID());
                }
                itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
            }
            else
            {
                // Otherwise the tapped tree is added to the current selection.
                itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selNode);
                SelectTreeContainingLayer(first, selectedNodes[first], null);
            }
        }
        else
        {
            //no mesh was selected -> delete all selections
            itsSceneGraph.DeselectNodesSelected();
            itsLastSelectedRootNode = null;
        }
    }

    /// <summary>
    /// Returns the largest index in the sorted list of any layer in the tree, or null when none of
    /// its layers is listed.
    /// </summary>
    private int? GetDeepestIndexOfTree(List<TTSceneGraphNode> theLastSelectedTree,List<Guid> theLayerIDsSortedByDepth)
    {
        //search the deepest index of the last selected tree -> inverted, includes dispatch layers, etc.
        int? key = null;
        foreach (TTSceneGraphNode node in theLastSelectedTree)
        {
            if (node is TTSceneGraphLayer layer)
            {
                Guid id = layer.GetID();
                if (theLayerIDsSortedByDepth.Contains(id))
                {
                    int depth = theLayerIDsSortedByDepth.IndexOf(id);
                    // A comparison with a null int? is false, so the null check is what stores the
                    // first match.
                    if (depth > key || key == null)
                    {
                        key = depth;
                    }
                }
            }
        }
        return key;
    }
    
    public override void OnDrag(PointerEventData theData)
    {
        if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) return;
        if (GetLockControl() !=null) return;
        

        if (itsData.GetSelectActive() == false)
        {
            // Colliders go off whenever no selection is running.
            ActivateColliders(false);
        }

        if (itsPointerIDs.Count == 1)
        {
            base.OnDrag(theData);
            if (itsPointerIDs.Contains(theData.pointerId))
            {
                if (!CheckPrerequisites())
                {
                    return;
                }

                // Only the single tracked pointer that owns a cube resizes it.
                if (itsData.GetSelectActive() && itsSelectionCubes.ContainsKey(theData.pointerId))
                {
                    Vector3? pos = CalculatePositionForSelectionCube(theData);
                    if (pos != null)
                    {
                        Vector3 containerStart = itsSelectionCubeStartPositions[theData.pointerId];
                        // Example: start (0,0) and current (4,2) give centre (2,1) and scale (4,
                        // 2, itsScaleZFactor).
                        Vector3 containerCenter = (containerStart + pos.Value) / 2;
                        TTSceneGraphSelectionCube cont = itsSelectionCubes[theData.pointerId];
                        cont.SetPosition(containerCenter);

                        //scale the selectionbox according to the cube
                        float widthCube = Mathf.Abs(containerStart.x - pos.Value.x);
                        float heightCube = Mathf.Abs(containerStart.y - pos.Value.y);
                        Vector3 vectorCube = new Vector3(widthCube, heightCube, itsScaleZFactor);
                        cont.SetScale(vectorCube);

                        //move the gui selectionbox
                        Vector3 wpoint = itsCamera.ScreenToWorldPoint(theData.position);
                        // The GUI box follows the pointer in corrected world space.
                        wpoint = itsUniverse.CorrectWorldPoint(wpoint);
                        int key = itsSelectionBoxIDs[theData.pointerId];
                        itsModuleSelection.UpdateBox(key, wpoint);

                        // The selection camera is moved over the cube's area.
                        itsCameraManager.CameraSelectionMove(containerCenter, widthCube, heightCube );
                    }
                }
            }
        }
    }

    /// <summary>
    /// A node counts as hidden only when its layer has an eraser or images and the selection camera
    /// render for that layer contains no pixel other than black.
    /// </summary>
    bool IsSelectionHiddenByErasor(Guid theNodeID)
    {

        TTSceneGraphLayer layer = GetLayerForMeshID(theNodeID) as TTSceneGraphLayer;
        if (layer == null)
        {
            // This may be a timing problem where the layer got
            // deleted; but the selection cube still exists
            KGFDebug.LogError("Cannot get parent layer for node: " + theNodeID.ToString());
            // Unknown layer is treated as not hidden so the trigger is still recorded.
            return false;
            
        }
        if (!layer.GetHasEraser() && layer.GetImages().Count == 0)
        {
            return false;
        }

        itsLayersWithEraserCheckedForSelection = layer;
        itsCameraManager.CameraSelectionRender();        
        return !CanFindNontransparentPixelInRenderTexture();
    }
    
    bool CanFindNontransparentPixelInRenderTexture()
    {
        Color black = Color.black;
        // Returns on the first pixel that differs from Color.black; a full scan means none was
        // found.
        Color32[] _colors32 = itsCameraManager.GetCameraSelectionTexture().GetPixels32();
        foreach (Color32 _col32 in _colors32)
        {
            if(_col32 != black)
            {
                return true;
            }
        }
    
        return false;
    
    }


    private void EndAction(int theFingerID)
    {
        // The end compare runs even when this pointer owned no cube.
        if (itsSelectionCubes.ContainsKey(theFingerID))
        {
            DestroySelectionCube(theFingerID);
        }
        
        itsDataStore.CompareSelectedRootNodeIDsAtEnd();
    }

    private void DestroySelectionCube(int theFingerID)
    {
        if (itsSelectionCubes.ContainsKey(theFingerID))
        {
            TTSceneGraphSelectionCube cube = itsSelectionCubes[theFingerID];
            cube.EventTriggerEntered -= HandleEventSelectionCubeTriggerEntered;
            cube.EventTriggerEntered -= HandleEventSelectionCubeTriggerExited;

            Destroy(cube.gameObject);
            itsSelectionCubes.Remove(theFingerID);
            // Start position, GUI box and box ID mapping are dropped together with the cube.
            itsSelectionCubeStartPositions.Remove(theFingerID);

            int key = itsSelectionBoxIDs[theFingerID];
            itsModuleSelection.RemoveBox(key);
            itsSelectionBoxIDs.Remove(theFingerID);
        }
        



        // Colliders stay on while any cube is alive.
        if (itsSelectionCubes.Count == 0)
        {
            ActivateColliders(false);
        }
    }

    private bool CheckPrerequisites()
    {

        // True only in animation mode.
        if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) return false;


        return true;
    }

    private void CreateNewSelectionCube(PointerEventData theData)
    {
        // Colliders are switched on first so the new cube's triggers can hit meshes and images.
        ActivateColliders(true);
        itsSelectionCubeCreationTimes[theData.pointerId] = Time.time;
        TTSceneGraphSelectionCube container = Instantiate(itsSelectionCubeTemplate);
        container.gameObject.name = "SelectionCube_" + theData.pointerId.ToString();
        // Placed on the "selectioncube" render layer and parented under the scene graph.
        container.gameObject.layer = LayerMask.NameToLayer("selectioncube");
        container.transform.SetParent(itsSceneGraph.transform);

        container.EventTriggerEntered += HandleEventSelectionCubeTriggerEntered;
        container.EventTriggerExit += HandleEventSelectionCubeTriggerExited;
        container.EventTriggerStay += HandleEventSelectionCubeTriggerStay;
        itsSelectionCubes.Add(theData.pointerId, container);
        
        Vector3? worldPos = CalculatePositionForSelectionCube(theData);
        
        float scale;
        if (worldPos != null)
        {
            itsSelectionCubeStartPositions[theData.pointerId] = worldPos.Value;
            container.SetPosition(worldPos.Value);
            
            //set the scale of the selection cube (NOT DYNAMIC!!!!!)
            float factor = itsCameraManager.GetCameraGraphics().GetOrthographicSize()/45f;

            container.SetScale(new Vector3(factor, factor, itsScaleZFactor));
            Vector3 wpoint = itsCamera.ScreenToWorldPoint(theData.position);

            // Registered as a workspace box on the main render layer, not a layer card box.
            int id = itsModuleSelection.AddBox(wpoint,TTSceneGraphLayerManager.itsRenderLayerMain, false);
            itsSelectionBoxIDs.Add(theData.pointerId, id);
        }

        scale = container.GetScale();
        // The x scale stands for both width and height of the camera area.
        itsCameraManager.CameraSelectionMove(worldPos.Value, scale, scale );

        
    }
    
    private void ActivateColliders(bool theActivate)
    {
        // No-op when the state is unchanged.
        if (itsActivateColliders != theActivate)
        {
            itsActivateColliders = theActivate;
            foreach (TTSceneGraphMesh meshe in itsSceneGraph.GetSceneGraphMeshes().Values)
            {
                meshe.ActivateCollider(theActivate);
            }

            foreach (TTSceneGraphImage image in itsSceneGraph.GetSceneGraphImages().Values)
            {
                image.ActivateCollider(theActivate);
            }
        }
    }

    private Vector3? CalculatePositionForSelectionCube(PointerEventData theData)
    {
        //the selection cubes shall be in the middle between start and far clip plane
        
        Vector2 v2 = theData.position;
        // Centre is the midpoint of the pointer's world points on the near and far clip planes.
        Vector3 min = itsCamera.ScreenToWorldPoint(new Vector3(v2.x, v2.y, itsCamera.nearClipPlane));
        Vector3 max = itsCamera.ScreenToWorldPoint(new Vector3(v2.x, v2.y, itsCamera.farClipPlane));
        return (min + max) / 2;
    }
    
    private void CalculateScaleFactorForPositionCuve()
    {
        if (itsCamera != null)
        {
            Vector3 be = itsCamera.ScreenToWorldPoint(new Vector3(0, 0, itsCamera.nearClipPlane));
            Vector3 af = itsCamera.ScreenToWorldPoint(new Vector3(0, 0, itsCamera.farClipPlane));
            // For an orthographic camera this distance is far minus near clip distance.
            itsScaleZFactor = Vector3.Distance(be, af);
            // Slightly under full depth, so a cube centred at mid depth keeps both faces inside
            // the clip range.
            itsScaleZFactor *= 0.9999f;   
        }
    }

    void HandleEventSelectionCubeTriggerEntered(Guid theNodeID)
    {
        // Entering marks the layer selected unless an eraser hides it.
        if (!IsSelectionHiddenByErasor(theNodeID))
        {
            SaveSelectionStates(theNodeID, true);
        }
    }


    void HandleEventSelectionCubeTriggerExited(Guid theNodeID)
    {
        // Drops any pending dispatched call for this node before recording the exit.
        itsData.ClearDispatch(theNodeID);
        TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode(theNodeID);
        TTSceneGraphNode root = itsSceneGraph.GetRootNode(node);
        // Exiting never records false for a tree that was selected when the pointer went down.
        if (!itsDataStore.GetSelectedRootNodeIDsAtStart().Contains(root))
        {
            SaveSelectionStates(theNodeID, false);
        }
    }

    void HandleEventSelectionCubeTriggerStay(Guid theNodeID)
    {
        void SelectFunction()
        {
            if (!IsSelectionHiddenByErasor(theNodeID))
            {
                SaveSelectionStates(theNodeID, true);
            }
            else
            {
                SaveSelectionStates(theNodeID, false);
            }
        } 
        // The check runs through itsData.Dispatch keyed by node ID, the same key ClearDispatch
        // uses on exit.
        itsData.Dispatch(theNodeID, SelectFunction);
        

    }

    private void SaveSelectionStates(Guid theMeshID, bool theSelect)
    {
        // States are kept per parent layer, so meshes of one layer share an entry and the last
        // write wins; nodes without a layer are ignored.
        TTSceneGraphNode parentLayer = GetLayerForMeshID(theMeshID);
        if (parentLayer == null) return;

        itsSelectionStatesDuringOneAction[parentLayer.GetID()] = theSelect;
    }

    private void SelectTreeContainingLayer(Guid theLayerID, bool theForceSelect, List<TTSceneGraphNode> theNodesToLock)
    {
        // Recorded state or forced selection decides the initial target.
        bool select = itsSelectionStatesDuringOneAction[theLayerID] || theForceSelect;
        TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode(theLayerID);
        TTSceneGraphNode root = itsSceneGraph.GetRootNode(node);
        
        // Available roots being selected are collected for locking when a list is given.
        if (select && theNodesToLock != null && root.GetInteractionState() == TTSceneGraphNode.InteractionState.Available)
        {
            theNodesToLock.Add(root);
        }
        // Nothing to do when the node's selection already matches.
        if (itsSceneGraph.GetSceneGraphNodesSelected().Contains(node) == select) return;

        List<TTSceneGraphNode> selTree = new List<TTSceneGraphNode>();
        itsSceneGraph.GetNodeTree(root, ref selTree);
        // Any layer of the tree marked true keeps the whole tree selected.
        foreach (TTSceneGraphNode childNode in selTree)
        {
            if (itsSelectionStatesDuringOneAction.ContainsKey(childNode.GetID()) &&
                itsSelectionStatesDuringOneAction[childNode.GetID()])
            {
                select = true;
                break;
            }
        }

        // The tree changes only when the root's selection differs, and then every node in it is
        // set.
        if (itsSceneGraph.GetSceneGraphRootNodesSelected().Contains(root) != select)
        {
            foreach (TTSceneGraphNode child in selTree)
            {
                itsSceneGraph.SetNodeSelected(child, select);
            }

            if (!select)
            {
                // Deselecting sends the active nodes as the lock set.
                itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
            }
        }
    }

    /// <summary>
    /// only generators, meshes or images can be selected. if a generator
    /// is child of a mesh can have nodeID that is not instance of layerequivalent, for ex
    /// </summary>
    private TTSceneGraphNode GetLayerForMeshID(Guid theNodeID)
    {
        TTSceneGraphNode nodeItWasMade = itsSceneGraph.GetSceneGraphNode(theNodeID);

        if (nodeItWasMade == null)
        {
            Debug.Log("GetLayerForMeshID: " + theNodeID);
            return null;
        }
        
        // Null node IDs are logged above; otherwise the layer is found from GetFirstParentOfType
        // with the node's own ID.
        return itsSceneGraph.GetFirstParentOfType<TTSceneGraphLayer>(nodeItWasMade.GetID());
    }
    
   

    void LockNodes(Guid theLayerID)
    {


    }

    //after one second, select the layers that are supposed to be selected
    public void UpdateMethod()
    {
        // Example: pointer down at 10.0 with a 1.0 delay acts on every call after 11.0 until a
        // pointer up or a second pointer resets the time.
        if (itsPointerDownTime != 0 && Time.time > itsPointerDownTime + itsSelectionDelay)
        {
            if (itsData.GetSelectActive())
            {
                List<TTSceneGraphNode> nodesToLock = new List<TTSceneGraphNode>();
                // Node count before applying, used to detect any change.
                int count = itsSceneGraph.GetSceneGraphNodesSelected().Count;
                foreach (Guid node in itsSelectionStatesDuringOneAction.Keys)
                {
                    SelectTreeContainingLayer(node, false, nodesToLock);
                }
            
                // Locks are sent only when selection changed and the client is connected.
                if (count != itsSceneGraph.GetSceneGraphNodesSelected().Count)
                {
                        if (itsNetworkClient.GetIsConnected())
                        {
                            itsNetworkClient.SendNodesLock(itsSceneGraph.GetSceneGraphNodesSelected());
                        }
                }
            }
        }
    }
}
