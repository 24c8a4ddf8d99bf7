/*
 * Builds and maintains the drawable content of scene graph layers: it creates layer nodes with
 * their recording and animations children, creates lines and meshes under a layer's animations
 * node, routes point commands to lines, and bakes a layer's lines into combined meshes or unbakes
 * them back. Start resolves its collaborators through KGFAccessor and subscribes to network, scene
 * graph and data events, so the create, add and bake methods expect Start to have run. Three
 * dictionaries are shared across methods: each line's brush, each line's layer, and a running
 * depth counter per layer. CreateLine fills the first two, and AddPoint drops points for lines
 * missing from them. Entering animation mode bakes every unbaked, unlocked layer that has content.
 */
using KGF;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.Serialization;

/// <summary>
/// The layer manager stores shaders, creates layers, lines and meshes and bakes the lines of a layer into meshes.
/// </summary>
public class TTSceneGraphLayerManager : KGFObject
{
    /// <summary>
    /// Holds one line mesh (body or start cap) with the line's local x/y, its local depth as z, and
    /// the line's ID. BakeLinesToMeshInLayer collects these, one list per brush run.
    /// </summary>
    private struct TTMeshPosition
    {
        public Mesh itsMesh;
        public Vector3 itsPosition;
        public Guid itsID;
    }

    /// <summary>
    /// Per layer ID, a counter that GetZ reads and then increments. The entry is removed when the
    /// layer raises EventDestroy.
    /// </summary>
    volatile Dictionary<Guid, float> itsLayerCurrentDepth = new();
    
    /// <summary>
    /// Maps each line made by CreateLine to its layer ID. AddPoint uses it to forward the command
    /// to the layer, and GetZ uses it to find the layer's depth counter.
    /// </summary>
    volatile Dictionary<Guid, Guid> itsLineToLayer = new();

    /// <summary>
    /// Brush of each line made by CreateLine. AddPoint rejects lines missing here and ignores lines
    /// whose brush is neither eLine nor eEraser.
    /// </summary>
    volatile Dictionary<Guid, TTData.eBrush> itsDictLinesBrush = new();

    /// <summary>
    /// A queued point request: the command plus the loading flag that is passed on to the line.
    /// </summary>
    private struct AddPointCacheData
    {
        public TTDrawCommandLineAddPoint Command;
        public bool LoadingMode;

        public AddPointCacheData(TTDrawCommandLineAddPoint command, bool loadingMode)
        {
            Command = command;
            LoadingMode = loadingMode;
        }
    }

    /// <summary>
    /// Oldest entry first. An entry is removed only when AddPointFromCache reaches its last step
    /// for it.
    /// </summary>
    List<AddPointCacheData> _cachedAddPointsCommands = new();

    private TTData itsData;
    private TTDataStore itsDataStore;
    private TTDataStoreNodeDepthManager itsDataStoreNodeDepthManager;
    private TTSceneGraph itsSceneGraph;
    private TTUniverse itsUniverse;
    private TTSnapshotManager itsSnapshotManager;
    private TTSceneGraphColorManager itsColorManager;
    private TTNetworkClient itsNetworkClient;
    private TTNetwork itsNetwork;
    private TTGuiLayerArea itsLayerArea;
    private TTSceneGraphAnimationManager itsSceneGraphAnimationManager;

    /// <summary>
    /// Resolved once by name in Start and handed out through the getters. A failed lookup leaves
    /// the field null after logging an error.
    /// </summary>
    private Shader itsShaderMaterialLine;
    private Shader itsShaderMaterialLineAlphaMask;
    private Shader itsShaderMaterialImage;
    private Shader itsShaderMaterialImageAlphaMask;
    private Shader itsShaderMaterialRastergraphic;
    private Shader itsShaderMaterialRastergraphicAlphaMask;

    /// <summary>
    /// Filled from LayerMask.NameToLayer in KGFAwake, which returns -1 for a layer name that the
    /// project does not define. Because they are static, other classes can read them once this
    /// object has run its awake step.
    /// </summary>
    public static int itsRenderLayerDefault;
    public static int itsRenderLayerCollider;
    public static int itsRenderLayerMain;
    public static int itsRenderLayerSelectionCamera;
    public static int itsRenderLayerGUI;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        itsRenderLayerMain = LayerMask.NameToLayer("main");
        itsRenderLayerSelectionCamera = LayerMask.NameToLayer("selectioncamera");
        itsRenderLayerCollider = LayerMask.NameToLayer("content_collider");
        itsRenderLayerDefault = LayerMask.NameToLayer("Default");
        itsRenderLayerGUI = LayerMask.NameToLayer("UI");
    }

    /// <summary>
    /// Looks up the collaborators and subscribes the handlers. From then on, bake messages, point
    /// count messages, session joins, locking changes, GUI mode changes and node edits drive this
    /// manager.
    /// </summary>
    private void Start()
    {
        itsSnapshotManager = KGFAccessor.GetObject<TTSnapshotManager>();
        itsSnapshotManager.EventSnapshotFinished += OnFinishedSnapshot;

        itsColorManager = KGFAccessor.GetObject<TTSceneGraphColorManager>();
        
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageNodeBake += HandleEventReceivedBakeLayer;
        itsNetworkClient.EventReceivedMessageLayerSetPointCount += HandleEventReceivedLayerSetPointCount;
        itsNetworkClient.EventJoinedSession += HandleJoinedSession;
        

        itsDataStoreNodeDepthManager = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventLockingChanged += HandleEventLockingChanged;
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsData = KGFAccessor.GetObject<TTData>();

        itsData.EventGuiModeChanged += HandleModeChanged;
        itsData.EventNodeEdit += HandleNodeEdit;
        
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();

        itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
        itsSceneGraphAnimationManager = KGFAccessor.GetObject<TTSceneGraphAnimationManager>();

        // Shader.Find returns null when no shader of that name is available, and the manager
        // carries on with the null after logging.
        itsShaderMaterialLine = Shader.Find("tagtool/Brushes_Line");
        if (itsShaderMaterialLine == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/Brush_Line!", "TTSceneGraphLayerManager");
        }

        itsShaderMaterialLineAlphaMask = Shader.Find("tagtool/Brushes_Line_AlphaMask");
        if (itsShaderMaterialLineAlphaMask == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/Brushes_Line_AlphaMask!", "TTSceneGraphLayerManager");
        }

        itsShaderMaterialImage = Shader.Find("tagtool/Brushes_Image");
        if (itsShaderMaterialImage == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/BrushImage!", "TTSceneGraphLayerManager");
        }

        itsShaderMaterialImageAlphaMask = Shader.Find("tagtool/Brushes_Image_AlphaMask");
        if (itsShaderMaterialImageAlphaMask == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/Brush_Image_AlphaMask!", "TTSceneGraphLayerManager");
        }

        itsShaderMaterialRastergraphic = Shader.Find("tagtool/TextureColor");
        if (itsShaderMaterialRastergraphic == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/TextureColor!", "TTSceneGraphLayerManager");
        }

        itsShaderMaterialRastergraphicAlphaMask = Shader.Find("tagtool/TextureColor");
        if (itsShaderMaterialRastergraphicAlphaMask == null)
        {
            KGFDebug.LogError("cannot find shader tagtool/TextureColor!", "TTSceneGraphLayerManager");
        }
    }

    /// <summary>
    /// itsSceneGraph is assigned only in Start, so the guard keeps the gizmo pass from running
    /// outside play mode or before setup. Each layer draws its own gizmos.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph != null)
        {
            foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayers().Values)
            {
                aLayer.DrawGizmos();
            }
        }
    }


    /// <summary>
    /// Builds the three-node chain layer, then recording, then animations, and registers each node
    /// with the scene graph. It then applies the initial position, scale, rotation, depth, alpha
    /// and animation speed. Lines and meshes created later are parented under the animations node,
    /// so this must run before CreateLine or CreateMesh for the same layer ID. Hooking EventDestroy
    /// lets OnLayerDestroy drop the layer's depth counter.
    /// </summary>
    public void CreateLayer(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, bool theIsFavourite,
        Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha,
        float theAnimationSpeed)
    {
        TTSceneGraphLayer aLayer = new TTSceneGraphLayer(theNodeID, theIsFavourite, true, transform, itsSceneGraph,
            itsUniverse);
        itsSceneGraph.AddSceneGraphLayer(aLayer);

        aLayer.EventDestroy += OnLayerDestroy;

        TTSceneGraphRecording aSceneGraphRecording =
            new TTSceneGraphRecording(theRecordingNodeID, "recordingnode", itsSceneGraph, itsUniverse);
        aLayer.SetNodeRecording(aSceneGraphRecording);
        itsSceneGraph.AddSceneGraphRecording(aSceneGraphRecording);
        aSceneGraphRecording.SetParent(aLayer);
        aSceneGraphRecording.SetTransformToIdentity();

        TTSceneGraphAnimations aAnimationsNode = new TTSceneGraphAnimations(theAnimationsNodeID, aLayer.GetID(),
            "animationsnode", itsSceneGraph, itsUniverse);
        aLayer.SetNodeAnimations(aAnimationsNode);
        itsSceneGraph.AddSceneGraphAnimationsNode(aAnimationsNode, aSceneGraphRecording);
        aAnimationsNode.SetTransformToIdentity();

        aLayer.SetPositionLocal(thePosition, true);
        aLayer.SetScaleLocal(theScale);
        aLayer.SetRotationLocal(theRotation);
        aLayer.SetDepth(theDepth, false);
        aLayer.SetAlphaLocal(theAlpha);
        aLayer.SetAnimationSpeedLocal(theAnimationSpeed);
    }

    /// <summary>
    /// Orders two node IDs by the local depth reported by the depth manager. float.CompareTo ranks
    /// NaN below every number, so a node with NaN depth sorts first.
    /// </summary>
    public int CompareByDepth(Guid theID1, Guid theID2)
    {
        float aNodeDepth1 = itsDataStoreNodeDepthManager.GetNodeDepth(theID1);
        float aNodeDepth2 = itsDataStoreNodeDepthManager.GetNodeDepth(theID2);

        return aNodeDepth1.CompareTo(aNodeDepth2);
    }

    /// <summary>
    /// Same ordering as CompareByDepth, but on the values from GetNodeDepthWorld.
    /// </summary>
    public int CompareByWorldDepth(Guid theID1, Guid theID2)
    {
        float aNodeDepth1 = itsDataStoreNodeDepthManager.GetNodeDepthWorld(theID1);
        float aNodeDepth2 = itsDataStoreNodeDepthManager.GetNodeDepthWorld(theID2);

        return aNodeDepth1.CompareTo(aNodeDepth2);
    }

    /// <summary>
    /// Removes the destroyed layer's counter. A later GetZ for a line still mapped to that layer
    /// would start a new counter at zero.
    /// </summary>
    private void OnLayerDestroy(Guid theNodeID)
    {
        if (itsLayerCurrentDepth.ContainsKey(theNodeID))
        {
            itsLayerCurrentDepth.Remove(theNodeID);
        }
    }

    public Shader GetShaderMaterialLineAlphaMask()
    {
        return itsShaderMaterialLineAlphaMask;
    }

    public Shader GetShaderMaterialLine()
    {
        return itsShaderMaterialLine;
    }

    public Shader GetShaderMaterialImageAlphaMask()
    {
        return itsShaderMaterialImageAlphaMask;
    }

    public Shader GetShaderMaterialImage()
    {
        return itsShaderMaterialImage;
    }

    public Shader GetShaderMaterialRastergraphic()
    {
        return itsShaderMaterialRastergraphic;
    }

    public Shader GetShaderMaterialRastergraphicAlphaMask()
    {
        return itsShaderMaterialRastergraphicAlphaMask;
    }

    private void AdaptRenderQueues()
    {
    }

    /// <summary>
    /// Walks layers in depth order and refreshes the alpha of each layer's images and of its
    /// non-eraser meshes. Lines are refreshed only when the layer holds no meshes; baking moves a
    /// layer's lines into the nirvana node and leaves the combined meshes as its visible geometry.
    /// </summary>
    public void AdaptAlphas()
    {
        foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayersAsDepthsortedList())
        {
            foreach (TTSceneGraphImage aImage in aLayer.GetImages())
            {
                aImage.UpdateAlpha();
            }

            foreach (TTSceneGraphMesh aSceneGraphMesh in aLayer.GetMeshes())
            {
                if (aSceneGraphMesh.GetIsEraser())
                {
                    continue;
                }

                aSceneGraphMesh.UpdateAlpha();
            }

            if (aLayer.GetMeshes().Count == 0)
            {
                foreach (TTSceneGraphLine aLine in aLayer.GetLines())
                {
                    if (aLine.GetIsEraser())
                    {
                        continue;
                    }

                    aLine.UpdateAlpha();
                }
            }
        }
    }

    /// <summary>
    /// Bakes each layer that is unbaked, unlocked and has content. With theSendToNetwork true, it
    /// first tells peers through SendNodeBake(id, true). The local bake also cleans up empty lines
    /// and does not force a rebake.
    /// </summary>
    public void BakeAllLayers(bool theSendToNetwork)
    {
        foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayers().Values)
        {
            bool aVisIfLayerWasUnlocked = true;

            if (!aLayer.GetIsBaked() && !itsSceneGraph.GetNodeIsLocked(aLayer) && aLayer.GetHasContent() &&
                aVisIfLayerWasUnlocked)
            {
                if (theSendToNetwork)
                {
                    // The message goes out before the local bake. A peer handles it in
                    // HandleEventReceivedBakeLayer, which always forces a rebake.
                    itsNetworkClient.SendNodeBake(aLayer.GetID(), true);
                }

                BakeLinesToMeshInLayer(aLayer.GetID(), true, false, true);
            }
        }
    }

    /// <summary>
    /// Single-layer form of BakeAllLayers, with the same three eligibility checks.
    /// </summary>
    public void BakeLayer(TTSceneGraphLayer aLayer, bool theSendToNetwork)
    {
        if (!aLayer.GetIsBaked() && !itsSceneGraph.GetNodeIsLocked(aLayer) && aLayer.GetHasContent())
        {
            if (theSendToNetwork)
            {
                itsNetworkClient.SendNodeBake(aLayer.GetID(), true);
            }

            BakeLinesToMeshInLayer(aLayer.GetID(), true, false, true);
        }
    }

    /// <summary>
    /// Trims the layer's recorded point commands to the layer's visible point count, removing every
    /// command from that index onward. RemoveEmptyLines then runs on the layer's draw commands.
    /// Example: with 50 commands and 30 visible points, commands 30 to 49 are removed. A count
    /// above 50 clamps to 50 and removes nothing, and a negative count clamps to 0 and removes all
    /// 50.
    /// </summary>
    public void AdaptPointCountForLayer(TTSceneGraphLayer theLayer)
    {
        List<TTDrawCommandLineAddPoint> aPointCommands = itsDataStore.GetPointCommandsForLayer(theLayer.GetID());
        int aPointCommandCount = aPointCommands.Count;
        int aNumberOfVisiblePoints = Mathf.Clamp(theLayer.GetNumberOfVisiblePoints(), 0, aPointCommandCount);

        List<TTDrawCommandBase> aDrawCommands = itsDataStore.GetNodeDrawCommands(theLayer.GetID());


        for (int i = aNumberOfVisiblePoints; i < aPointCommandCount; i++)
        {
            TTDrawCommandLineAddPoint aPointCommand = aPointCommands[i];
            itsDataStore.RemoveCommand(aPointCommand);
        }

        // Fetched again after the removals, so RemoveEmptyLines works on the commands that remain
        // rather than the list read before deletion.
        aDrawCommands = itsDataStore.GetNodeDrawCommands(theLayer.GetID());
        itsDataStore.RemoveEmptyLines(aDrawCommands);
    }


    /// <summary>
    /// With theBake true, it bakes when the layer is unbaked (or theForceRebake is set) and has
    /// content. It trims points, finishes each line, merges the body and start-cap meshes of
    /// consecutive same-brush lines into one mesh per run, moves the lines to nirvana, and adds
    /// each merged mesh as a new node under the animations node. With theBake false on a baked
    /// layer, it destroys those meshes and moves the lines back. Any other combination only does
    /// the optional empty-line cleanup. An unknown layer ID logs an error and returns.
    /// </summary>
    public void BakeLinesToMeshInLayer(Guid theLayerID, bool theBake, bool theForceRebake = false,
        bool theCleanupEmptyLines = false)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);

        if (aLayer == null)
        {
            Debug.LogError("no layer with id: " + theLayerID);
            return;
        }

        if (theCleanupEmptyLines)
        {
            aLayer.CleanupEmptyLines();
        }

        if (theBake && (!aLayer.GetIsBaked() || theForceRebake) && aLayer.GetHasContent())
        {
            // Parallel lists: aMeshPositions[k] holds the meshes of the k-th brush run and
            // aBrushPositions[k] holds that run's brush. The brush decides whether the merged mesh
            // is created as an eraser.
            List<List<TTMeshPosition>> aMeshPositions = new List<List<TTMeshPosition>>();
            List<TTData.eBrush> aBrushPositions = new List<TTData.eBrush>();

            AdaptPointCountForLayer(aLayer);

            List<TTSceneGraphLine> aLines = aLayer.GetLines();

            // Starting from eNone makes the first line with any other brush open the first run.
            TTData.eBrush aLastBrush = TTData.eBrush.eNone;

            foreach (TTSceneGraphLine aLine in aLines)
            {
                aLine.Refinish();
                
                // Runs split only where the brush changes. Lines drawn as line, line, eraser, line
                // give three runs and therefore three merged meshes, in line order.
                if (aLastBrush != aLine.GetLineBrush())
                {
                    aMeshPositions.Add(new List<TTMeshPosition>());
                    aLastBrush = aLine.GetLineBrush();
                    aBrushPositions.Add(aLastBrush);
                }
                    
                // ^1 is the most recently opened run, which belongs to the current line's brush.
                List<TTMeshPosition> aCurrentMeshPositionList = aMeshPositions[^1];

                if (!aLine.IsFinished())
                {
                    aLine.Finish(false);
                }

                if (aLine.GetMesh() != null)
                {
                    // The body mesh and the start cap become separate entries of the same run. A
                    // line with neither mesh adds nothing, but it is still moved to nirvana.
                    TTMeshPosition aMeshPosition = new TTMeshPosition
                    {
                        itsMesh = aLine.GetMesh(),
                        itsPosition = new Vector3(aLine.GetPositionLocal().x, aLine.GetPositionLocal().y,
                            aLine.GetDepthLocal()),
                        itsID = aLine.GetID()
                    };

                    aCurrentMeshPositionList.Add(aMeshPosition);
                }

                if (aLine.GetMeshStartCap() != null)
                {
                    TTMeshPosition aMeshPosition = new TTMeshPosition
                    {
                        itsMesh = aLine.GetMeshStartCap(),
                        itsPosition = new Vector3(aLine.GetPositionLocal().x, aLine.GetPositionLocal().y,
                            aLine.GetDepthLocal()),
                        itsID = aLine.GetID()
                    };

                    aCurrentMeshPositionList.Add(aMeshPosition);
                }

                // Takes the line node out of the layer's hierarchy into the nirvana node. The
                // unbake branch reverses this by moving the lines back under the animations node.
                itsSceneGraph.MoveNodeToOrFromNirvana(aLine, itsSceneGraph.GetNirvana());
            }

            int layerListIndex = 0;
            // For each run, concatenates the vertices, UVs, colors and triangle indices of its
            // meshes. Every source mesh needs UV and color arrays as long as its vertex array, or
            // the merged arrays stop lining up with the vertices.
            foreach(var mps in aMeshPositions)
            {
                List<Vector3> lvs = new();
                List<Vector2> lvs_uvs = new();
                List<Color> lvs_colors = new();
                List<int> lts = new();
                int vertexCount = 0;
                foreach (TTMeshPosition p in mps)
                {
                    vertexCount += p.itsMesh.vertices.Length;
                    lvs.AddRange(p.itsMesh.vertices);
                    lvs_uvs.AddRange(p.itsMesh.uv);
                    lvs_colors.AddRange(p.itsMesh.colors);
                    lts.AddRange(p.itsMesh.triangles);
                }
                int[] trianglesAsArray = lts.ToArray();
                
                //offset the triangle indices of each single mesh into the combined mesh
                int trianglesIndex = 0;
                int vertexIndex = 0;
                foreach (TTMeshPosition p in mps)
                {
                    int subVertexCount = p.itsMesh.vertices.Length;
                    int triangleCount = p.itsMesh.triangles.Length;
                    // Shifts each mesh's indices by the vertex count of the meshes before it.
                    // Example: meshes with 4 and 3 vertices and 6 and 3 indices give 9 indices;
                    // indices 6 to 8 get +4, so the second mesh's vertex 0 becomes merged vertex
                    // 4.
                    for (int j = trianglesIndex; j < trianglesIndex + triangleCount; j++)
                    {
                        trianglesAsArray[j] += vertexIndex;
                    }
                    trianglesIndex += triangleCount;
                    vertexIndex += subVertexCount;
                }
                
                Mesh aMesh = new Mesh();
                // The 16-bit default index format limits how many vertices one mesh can address. A
                // long run of lines can go past that, so 32-bit indices are used.
                aMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // Vertices are assigned before triangles because Unity checks triangle indices
                // against the mesh's current vertex count.
                aMesh.vertices = lvs.ToArray();
                aMesh.uv = lvs_uvs.ToArray();
                aMesh.colors = lvs_colors.ToArray();
                aMesh.triangles = trianglesAsArray;
                aMesh.RecalculateBounds();
    
                // Each merged mesh gets a new node ID, so every bake creates fresh mesh nodes.
                Guid aNodeID = Guid.NewGuid();
                CreateMesh(aNodeID, aLayer.GetID(), aMesh, aBrushPositions[layerListIndex] == TTData.eBrush.eEraser);
                // Layer bounds are recalculated after each merged mesh is added, so they include
                // every mesh added so far.
                aLayer.CalculateBounds();
                layerListIndex++;
            }

            aLayer.SetIsBaked(true);
        }
        else if (theBake == false && aLayer.GetIsBaked())
        {
            // Iterates over a copy so the loop is not affected if Destroy changes the layer's mesh
            // list. The list is cleared explicitly afterwards.
            foreach (TTSceneGraphMesh aMesh in new List<TTSceneGraphMesh>(aLayer.GetMeshes()))
            {
                aMesh.Destroy();
            }

            aLayer.GetMeshes().Clear();

            foreach (TTSceneGraphLine aLine in aLayer.GetLines())
            {
                TTSceneGraphAnimations aAnimationsNode = aLayer.GetNodeAnimations();
                itsSceneGraph.MoveNodeToOrFromNirvana(aLine, aAnimationsNode);
            }

            aLayer.SetIsBaked(false);
        }
    }

    /// <summary>
    /// Hands the count and the layer's point commands to the layer. An unknown layer ID is ignored.
    /// The point count network message arrives here.
    /// </summary>
    public void SetLayerPointCount(Guid theLayerID, int thePointCount)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);

        if (aLayer != null)
        {
            aLayer.SetNumberOfVisiblePoints(thePointCount, itsDataStore.GetPointCommandsForLayer(theLayerID));
        }
    }

    /// <summary>
    /// Applies one point command immediately. It unpacks the point, RGBA color, thickness,
    /// timestamp and simple-mode flag, appends them to the line, and forwards the raw command to
    /// the line's layer. A line not created through CreateLine logs an error, and a brush other
    /// than eLine or eEraser is skipped silently.
    /// </summary>
    public void AddPoint(TTDrawCommandLineAddPoint theCommandAddPoint, bool theLoadingMode = false, bool gotFromNetwork = false)
    {
        Guid aLineGuid = theCommandAddPoint.GetNodeID();
        Vector3 aPoint = (Vector3)theCommandAddPoint.GetPoint();
        Color aColor = new Color(theCommandAddPoint.itsColorR, theCommandAddPoint.itsColorG, theCommandAddPoint.itsColorB, theCommandAddPoint.itsColorA);
        float aThickness = theCommandAddPoint.itsThickness;
        float aTimeStamp = theCommandAddPoint.itsTimeStamp;
        bool aIsSimpleMode = theCommandAddPoint.itsSimpleMode;

        if (!itsDictLinesBrush.ContainsKey(aLineGuid))
        {
            KGFDebug.LogError("Cannot add point to line: " + aLineGuid, GetType().ToString());
            Debug.LogError("Cannot add point to line: " + aLineGuid);
            return;
        }

        if (itsDictLinesBrush[aLineGuid] != TTData.eBrush.eLine && itsDictLinesBrush[aLineGuid] != TTData.eBrush.eEraser)
        {
            return;
        }

        itsSceneGraph.GetSceneGraphLine(aLineGuid).AddPoint(aPoint, aColor, aThickness, aTimeStamp, aIsSimpleMode, theLoadingMode);

        // The layer is told only when the line has a layer mapping and that layer still exists;
        // otherwise the line keeps the point alone.
        if (itsLineToLayer.ContainsKey(aLineGuid))
        {
            Guid aLayerID = itsLineToLayer[aLineGuid];
            TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(aLayerID);

            if (aLayer != null)
            {
                aLayer.AddPoint(theCommandAddPoint);
            }
        }
    }

    /// <summary>
    /// Polling loop: waits one frame plus 0.01 s, applies at most one cached point, then starts a
    /// new instance of itself. The queue therefore drains about one point per cycle.
    /// </summary>
    IEnumerator CheckPointCache()
    {
        yield return null;
        yield return new WaitForSeconds(0.01f);
        if (_cachedAddPointsCommands.Count > 0)
        {
            AddPointFromCache();
        }
        StartCoroutine(CheckPointCache());
    }

    /// <summary>
    /// Same steps as AddPoint for the oldest queued command, with an added null check on the line.
    /// Every early return leaves the entry at the front, so that entry is tried again on the next
    /// poll.
    /// </summary>
    void AddPointFromCache()
    {
        // Index 0 requires a non-empty queue; CheckPointCache checks Count before calling.
        AddPointCacheData cache = _cachedAddPointsCommands[0];
        TTDrawCommandLineAddPoint theCommandAddPoint = cache.Command;
        bool theLoadingMode = cache.LoadingMode;

        if (theCommandAddPoint == null)
        {
            return;
        }
        
        Guid aLineGuid = theCommandAddPoint.GetNodeID();
        Vector3 aPoint = (Vector3)theCommandAddPoint.GetPoint();
        Color aColor = new Color(theCommandAddPoint.itsColorR, theCommandAddPoint.itsColorG, theCommandAddPoint.itsColorB, theCommandAddPoint.itsColorA);
        float aThickness = theCommandAddPoint.itsThickness;
        float aTimeStamp = theCommandAddPoint.itsTimeStamp;
        bool aIsSimpleMode = theCommandAddPoint.itsSimpleMode;

        if (!itsDictLinesBrush.ContainsKey(aLineGuid))
        {
            KGFDebug.LogError("Cannot add point to line: " + aLineGuid, GetType().ToString());
            Debug.LogError("Cannot add point to line: " + aLineGuid);
            return;
        }

        if (itsDictLinesBrush[aLineGuid] != TTData.eBrush.eLine && itsDictLinesBrush[aLineGuid] != TTData.eBrush.eEraser)
        {
            return;
        }
        TTSceneGraphLine line = itsSceneGraph.GetSceneGraphLine(aLineGuid);
        
        if (line != null)
        {
            line.AddPoint(aPoint, aColor, aThickness, aTimeStamp, aIsSimpleMode, theLoadingMode);
        }
        else
        {
            return;
        }
        
        if (itsLineToLayer.ContainsKey(aLineGuid))
        {
            Guid aLayerID = itsLineToLayer[aLineGuid];
            TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(aLayerID);

            if (aLayer != null)
            {
                aLayer.AddPoint(theCommandAddPoint);
            }
        }

        _cachedAddPointsCommands.RemoveAt(0);
    }

    /// <summary>
    /// Creates the line only if its ID is not already in the scene graph, so repeated create
    /// commands for one ID are ignored. The brush and layer mappings used by AddPoint and GetZ are
    /// recorded here. The new line starts at (0,0,1) and is reset to identity under the layer's
    /// animations node, so the layer ID must resolve to an existing layer.
    /// </summary>
    public void CreateLine(Guid theNodeID, Guid theLayerID, bool theHasStartEnding, TTData.eBrush theBrush,
        bool theIsLoading, bool gotFromNetwork = false)
    {
        Guid aLayerID = theLayerID;
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(aLayerID);

        if (!itsSceneGraph.GetSceneGraphLines().ContainsKey(theNodeID))
        {
            itsDictLinesBrush[theNodeID] = theBrush;
            TTSceneGraphLine aSceneGraphLine = new TTSceneGraphLine(aLayer, theNodeID, new Vector3(0, 0, 1),
                theHasStartEnding, theBrush, itsSceneGraph,
                itsUniverse, GetShaderMaterialLine(), GetShaderMaterialLineAlphaMask());
            itsSceneGraph.AddSceneGraphLine(aSceneGraphLine);
            aSceneGraphLine.SetParent(aLayer.GetNodeAnimations());
            aSceneGraphLine.SetTransformToIdentity();
            
            // Cleanup and trimming run before AddLine, so the new line, which has no points yet,
            // is not among the lines the layer cleans up.
            aLayer.CleanupEmptyLines();
            
            AdaptPointCountForLayer(aLayer);

            aLayer.AddLine(aSceneGraphLine);

            itsLineToLayer[theNodeID] = aLayerID;
        }
    }

    /// <summary>
    /// Wraps a Unity mesh in a scene graph mesh node, registers it, parents it at identity under
    /// the layer's animations node, and adds it to the layer. The layer must exist because its
    /// animations node is dereferenced.
    /// </summary>
    public TTSceneGraphMesh CreateMesh(Guid theNodeID, Guid theLayerID, Mesh theMesh, bool theIsEraser)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);

        TTSceneGraphMesh aSceneGraphMesh = new TTSceneGraphMesh(theNodeID, theMesh, theIsEraser, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphMesh(aSceneGraphMesh);

        TTSceneGraphAnimations aSceneGraphAnimations = aLayer.GetNodeAnimations();
        aSceneGraphMesh.SetParent(aSceneGraphAnimations);
        aSceneGraphMesh.SetTransformToIdentity();

        aLayer.AddMesh(aSceneGraphMesh);
        return aSceneGraphMesh;
    }

    private void OnFinishedSnapshot(Texture2D theTextureColor, Texture2D theTextureGrayscale, Guid theNodeID)
    {
    }

    /// <summary>
    /// Finishes the line if it exists, then calls GetZ ten times. This advances the layer's depth
    /// counter by 10 and discards the values. For a line with no layer mapping, the calls change
    /// nothing.
    /// </summary>
    public void FinishLine(Guid theNodeID, bool theIsLoadingCommand)
    {
        TTSceneGraphLine aSceneGraphLine = itsSceneGraph.GetSceneGraphLine(theNodeID);

        if (aSceneGraphLine != null)
        {
            aSceneGraphLine.Finish(false);
        }

        for (int i = 0; i < 10; i++)
        {
            GetZ(theNodeID);
        }
    }

    /// <summary>
    /// Returns z = -0.1 * counter / 10000 and then increments the counter. Counter 0 gives 0, 10
    /// gives -0.0001, and 1000 gives -0.01. A line with no layer mapping yields 0.5 and touches no
    /// counter.
    /// </summary>
    private float GetZ(Guid theNodeID)
    {
        if (itsLineToLayer.ContainsKey(theNodeID))
        {
            Guid aLayerID = itsLineToLayer[theNodeID];

            if (!itsLayerCurrentDepth.ContainsKey(aLayerID))
            {
                itsLayerCurrentDepth[aLayerID] = 0;
            }

            float aZ = -0.1f * itsLayerCurrentDepth[aLayerID] / 10000;
            itsLayerCurrentDepth[aLayerID]++;
            return aZ;
        }

        return 0.5f;
    }

    /// <summary>
    /// Unknown line IDs report eLine, whereas AddPoint rejects them.
    /// </summary>
    public TTData.eBrush GetBrushOfLine(Guid theLineID)
    {
        if (itsDictLinesBrush.ContainsKey(theLineID))
        {
            return itsDictLinesBrush[theLineID];
        }
        return TTData.eBrush.eLine;
    }

    /// <summary>
    /// Applies a peer's bake or unbake as a forced rebake with empty-line cleanup, sets the layer
    /// to the locked color, and refreshes the node's snapshot when baking. The null-conditional
    /// skips the color for an unknown layer, which BakeLinesToMeshInLayer has already logged.
    /// </summary>
    private void HandleEventReceivedBakeLayer(TTNetworkMessageNodeBake theMessageNodeBake)
    {
        Guid aNodeID = theMessageNodeBake.itsNodeID;
        bool aBake = theMessageNodeBake.itsBake;
        BakeLinesToMeshInLayer(aNodeID, aBake, true, true);
        itsSceneGraph.GetSceneGraphLayer(aNodeID)?.SetColor(TTSceneGraphColorManager.itsColorLocked);

        if (aBake)
        {
            itsSnapshotManager.UpdateSnapshotForNode(aNodeID);
        }
    }

    private void HandleEventReceivedLayerSetPointCount(TTNetworkMessageLayerSetPointCount theMessageSetPointCount)
    {
        SetLayerPointCount(new Guid(theMessageSetPointCount.itsNodeID), theMessageSetPointCount.itsPointCount);
    }

    /// <summary>
    /// In animation mode, a locking change bakes layers that have become eligible. This is local
    /// only, so no bake message is sent.
    /// </summary>
    private void HandleEventLockingChanged()
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            BakeAllLayers(false);
        }
    }
    
    /// <summary>
    /// Set by HandleNodeEdit when a node is taken into editing. It is cleared on return to
    /// animation mode and when a client joins a session; itsLayerCreated is reset on the same two
    /// transitions.
    /// </summary>
    private bool itsIsEditingLayer;
    private bool itsLayerCreated;
    private bool _checkRunning = false;

    public bool GetIsEditingLayer()
    {
        return itsIsEditingLayer;
    }

    public void SetIsEditingLayer(bool value)
    {
        itsIsEditingLayer = value;
    }

    public bool GetLayerCreated()
    {
        return itsLayerCreated;
    }

    public void SetLayerCreated(bool value)
    {
        itsLayerCreated = value;
    }

    /// <summary>
    /// The node taken by HandleNodeEdit. HandleModeChanged reselects it and resumes its animations,
    /// so it must be set whenever itsIsEditingLayer is true.
    /// </summary>
    private TTSceneGraphNode aNodeToEdit;

    /// <summary>
    /// Only entering animation mode does layer work. It optionally vacuums empty layers, then hands
    /// back an edited node: selects it, makes it current, unpauses its animations and sends play
    /// and time sync to peers. It then bakes every eligible layer with network messages and fills
    /// missing snapshots. Color coding is refreshed on every mode change.
    /// </summary>
    public void HandleModeChanged(bool theVacuumLayers)
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            if (theVacuumLayers)
            {
                VacuumLayers();
            }

            if (itsIsEditingLayer)
            {
                itsIsEditingLayer = false;
                itsSceneGraph.SetNodeSelected(aNodeToEdit, true);
                itsData.SetCurrentLayerID(aNodeToEdit.GetID());
                
                //play animations
                aNodeToEdit.GetNodeAnimations().SetPaused(false);
                List<TTSceneGraphAnimations> aAnimations = new List<TTSceneGraphAnimations>();
                TTSceneGraphAnimations animations = aNodeToEdit.GetNodeAnimations();
                aAnimations.Add(animations);
                itsNetworkClient.SendAnimationPlayPause(aAnimations, true);
                
                //give it time sync
                itsNetworkClient.SendAnimationsTimeSync(animations.GetAnimations());
            }
            
            SetLayerCreated(false);

            BakeAllLayers(true);
            itsSnapshotManager.UpdateMissingSnapshots();
        }

        itsColorManager.UpdateColorCodingColors();
    }

    /// <summary>
    /// Takes the first selected node into editing and makes it the current layer. It unbakes the
    /// node locally and on peers, which returns its lines under the animations node. With nothing
    /// selected, the editing flag is reset and nothing else happens.
    /// </summary>
    private void HandleNodeEdit(bool theSaveAnimationStateOfCurrentNode)
    {
        itsIsEditingLayer = true;

        if (itsSceneGraph.GetSceneGraphNodesSelected().Count == 0)
        {
            itsIsEditingLayer = false;
            return;
        }

        aNodeToEdit = itsSceneGraph.GetSceneGraphNodesSelected()[0];
        itsData.SetCurrentLayerID(aNodeToEdit.GetID());

        // Alpha is read before the unbake and written back after it, so the node keeps the alpha
        // it had while baked.
        float aKeepAlpha = aNodeToEdit.GetAlphaLocal();
        BakeLinesToMeshInLayer(itsData.GetCurrentLayerID(), false);
        itsNetworkClient.SendNodeBake(itsData.GetCurrentLayerID(), false);

        aNodeToEdit.SetAlphaLocal(aKeepAlpha);
    }

    /// <summary>
    /// Collects unlocked layers that still have no content after empty-line cleanup and deletes
    /// them together through one node delete command in the data store. Locked layers are not
    /// checked, and no command is issued when nothing qualifies.
    /// </summary>
    public void VacuumLayers(params int[] theLayerIDs)
    {
        List<Guid> aNodeIDs = new List<Guid>();

        // Enumerates a list copy of the layer values rather than the scene graph's dictionary
        // itself.
        foreach (TTSceneGraphLayer aLayer in
                 new List<TTSceneGraphLayer>(itsSceneGraph.GetSceneGraphLayers().Values)
                     .ToDynList())
        {
            if (!itsSceneGraph.GetNodeIsLocked(aLayer))
            {
                aLayer.CleanupEmptyLines();
                
                if (!aLayer.GetHasContent())
                {
                    aNodeIDs.Add(aLayer.GetID());
                }
            }
        }

        if (aNodeIDs.Count > 0)
        {
            TTDrawCommandNodeDelete aCommandNodeDelete = new TTDrawCommandNodeDelete();
            aCommandNodeDelete.Init(aNodeIDs, true);
            itsDataStore.AddDrawCommand(aCommandNodeDelete, false, true);
        }
    }

    /// <summary>
    /// Lets every empty node, with its recording and animations, and every layer, with its
    /// recording, animations, meshes, lines and images, check whether it is flipped, then refreshes
    /// alphas. Empties are null-checked for recording and animations nodes. Layers are expected to
    /// have both, as CreateLayer gives them.
    /// </summary>
    public void UpdateMethod()
    {
        List<TTSceneGraphLayer> aLayers = itsSceneGraph.GetSceneGraphLayersAsDepthsortedList();

        foreach (TTSceneGraphEmpty aSceneGraphEmpty in itsSceneGraph.GetSceneGraphEmpties().Values)
        {
            aSceneGraphEmpty.CheckIfFlipped();
            if (aSceneGraphEmpty.GetNodeRecording() != null)
            {
                aSceneGraphEmpty.GetNodeRecording().CheckIfFlipped();
            }

            if (aSceneGraphEmpty.GetNodeAnimations() != null)
            {
                foreach (TTSceneGraphAnimation aAnimation in aSceneGraphEmpty.GetNodeAnimations().GetAnimations())
                {
                    aAnimation.CheckIfFlipped();
                }
            }
        }

        foreach (TTSceneGraphLayer aSceneGraphLayer in aLayers)
        {
            aSceneGraphLayer.CheckIfFlipped();
            aSceneGraphLayer.GetNodeRecording().CheckIfFlipped();

            foreach (TTSceneGraphAnimation aAnimation in aSceneGraphLayer.GetNodeAnimations().GetAnimations())
            {
                aAnimation.CheckIfFlipped();
            }

            foreach (TTSceneGraphMesh aMesh in aSceneGraphLayer.GetMeshes())
            {
                aMesh.CheckIfFlipped();
            }

            foreach (TTSceneGraphLine aLine in aSceneGraphLayer.GetLines())
            {
                aLine.CheckIfFlipped();
            }

            foreach (TTSceneGraphImage aImage in aSceneGraphLayer.GetImages())
            {
                aImage.CheckIfFlipped();
            }
        }

        AdaptRenderQueues();
        AdaptAlphas();

        itsSnapshotTimer += Time.deltaTime;
    }


    /// <summary>
    /// Joining a session as a client drops any local editing and layer-created state.
    /// </summary>
    private void HandleJoinedSession()
    {
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient)
        {
            SetIsEditingLayer(false);
            SetLayerCreated(false);
        }
    }

    private float itsSnapshotTimer = 0;
}
