/*
 * Turns touches into strokes while in paint mode. Each pointer gets its own line, identified by a
 * new Guid: a line-init draw command opens it on pointer down, add-point commands extend it while
 * dragging, and a finish command closes it on pointer up. Points are converted into the current
 * layer's local space, thinned by a minimum distance and smoothed by a per-pointer double
 * exponential filter, and a stroke's first points are drawn thinner. Per-pointer state lives in
 * four dictionaries keyed by pointer ID. Aiming, colour picking and eraser events end or restart
 * the open strokes through AllPointersUp and AllPointersDown.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class TTGuiWorkspaceDraw : TTGuiGestureHandler
{

    /// <summary>
    /// Multiplier on the minimum distance between consecutive stroke points; larger values record
    /// fewer points.
    /// </summary>
    public float itsMinDistMulti = 1.0f;

    /// <summary>
    /// Raised with the pointer count after each press or release that is not blocked by the lock.
    /// </summary>
    public Action<int> EventTouchCountChanged;

    TTData itsData;
    TTCameraGraphics itsCameraGraphics;
    TTDataStore itsDataStore;
    TTSceneGraph itsSceneGraph;
    TTInputPressure itsInputPressure;
    public TTNetworkClient itsNetworkClient;
    TTGuiLayerArea itsLayerArea;
    TTSceneGraphLayerManager itsLayerManager;

    /// <summary>
    /// Smoothing filter per pointer, created on the first press and reset, not removed, on release.
    /// </summary>
    public Dictionary<int, DoubleExponentialFilterVector2> itsPointerToFilterMapping = new Dictionary<int, DoubleExponentialFilterVector2>();
    /// <summary>
    /// Pointer ID to the Guid of its open line; added on press and removed when the line is
    /// finished.
    /// </summary>
    private Dictionary<int, Guid> itsPointerToLineMapping = new Dictionary<int, Guid>();
    /// <summary>
    /// Last recorded layer-space point per pointer; absent until the first point of a stroke.
    /// </summary>
    private Dictionary<int, Vector3> itsPointerToLastPositionMapping = new Dictionary<int, Vector3>();
    /// <summary>
    /// Thickness ramp per pointer, restarted at 0.001 on each press and raised by 0.1 per added
    /// point.
    /// </summary>
    private Dictionary<int, float> itsPointerToThicknessMapping = new Dictionary<int, float>();

    void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
        // Aiming and colour picking close every open stroke; aiming end opens new ones for the
        // pointers still down.
        itsData.EventAimingStart += AllPointersUp;
        itsData.EventAimingEnd += AllPointersDown;
        itsData.EventEraserStart += HandleEventEraserStart;
        itsData.EventEraserEnd += HandleEventEraserEnd;
        itsData.EventColorPickingStart += AllPointersUp;
        itsData.EventNodeScaleUp += HandleEventNodeScaleUp;
        itsData.EventNodeScaleDown += HandleEventNodeScaleDown;
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsCameraGraphics = itsCameraManager.GetCameraGraphics();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsInputPressure = KGFAccessor.GetObject<TTInputPressure>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
    }

    /// <summary>
    /// Closing and reopening the strokes makes each held pointer continue with a new line whose
    /// brush reflects the new eraser state.
    /// </summary>
    private void HandleEventEraserStart()
    {
        if (itsPointerIDs.Count != 0)
        {
            AllPointersUp();
            AllPointersDown();
        }
    }

    private void HandleEventEraserEnd()
    {
        if (itsPointerIDs.Count != 0)
        {
            AllPointersUp();
            AllPointersDown();
        }
    }

    /// <summary>
    /// Passes null data, so no final point is added before each finish command.
    /// </summary>
    public void AllPointersUp()
    {
        foreach (int aPointerID in itsPointerIDs)
        {
            DoOnPointerUp(null, aPointerID);
        }
    }

    public void AllPointersDown()
    {
        foreach (int aPointerID in itsPointerIDs)
        {
            DoOnPointerDown(aPointerID);
        }
    }

    /// <summary>
    /// Makes the first selected root node the current layer; an empty selection leaves the current
    /// layer unchanged.
    /// </summary>
    private void HandleEventSelectionChanged(int theCountOfSelectedLayers)
    {
        List<TTSceneGraphNode> aNewLayers = itsSceneGraph.GetSceneGraphRootNodesSelected();

        if (aNewLayers.Count != 0)
        {
            SetCurrentLayerID(aNewLayers[0].GetID());
        }
    }

    /// <summary>
    /// The factors 1.2 and 0.8333333 are reciprocal, so one scale-up followed by one scale-down
    /// returns to about the original scale.
    /// </summary>
    private void HandleEventNodeScaleUp()
    {
        List<TTSceneGraphNode> aRootNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode aNode in aRootNodesSelected)
        {
            float aScaleGlobal = aNode.GetScaleGlobal();
            aNode.SetScaleLocal(aScaleGlobal * 1.2f);
        }
    }

    private void HandleEventNodeScaleDown()
    {
        List<TTSceneGraphNode> aRootNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode aNode in aRootNodesSelected)
        {
            float aScaleGlobal = aNode.GetScaleGlobal();
            aNode.SetScaleLocal(aScaleGlobal * 0.8333333f);
        }
    }

    public void SetCurrentLayerID(Guid theLayerID)
    {
        itsData.SetCurrentLayerID(theLayerID);
    }

    /// <summary>
    /// Drawing requires paint mode with no zoom, aiming or colour picking active; checked on press
    /// and again for every point.
    /// </summary>
    bool CheckPrerequisites()
    {
        return !itsData.GetZoomActive() &&
                itsData.GetGuiMode() == TTData.eGuiMode.ePaint &&
                !itsData.GetAimingActive() &&
                !itsData.GetColorPickingActive();
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        // In pencil mode, a pointer reporting a pressure of exactly 1.0 is ignored before the base
        // class registers it, so it neither draws nor counts as a touch.
        if (TTGlobals.GetSetting(TTSetting.PencilMode, 0) && itsInputPressure.GetPreassureForFinger(theData.pointerId) == 1.0f)
        {
            return;
        }

        base.OnPointerDown(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // The count already includes this pointer, since the base class registered it above.
        if (EventTouchCountChanged != null)
        {
            EventTouchCountChanged(itsPointerIDs.Count);
        }
        DoOnPointerDown(theData.pointerId);
    }

    /// <summary>
    /// Selects the first root layer without content and makes it current; if every layer has
    /// content nothing changes.
    /// </summary>
    private void SelectEmptyLayersIfAvailable()
    {
        List<TTSceneGraphLayer> aLayers = itsSceneGraph.GetSceneGraphRootLayers();
        TTSceneGraphLayer aEmptyLayer = null;
        foreach (TTSceneGraphLayer aLayer in aLayers)
        {
            if (!aLayer.GetHasContent())
            {
                aEmptyLayer = aLayer;
                break;
            }
        }

        if (aEmptyLayer != null)
        {
            itsSceneGraph.SetNodeSelected(aEmptyLayer, true);
            itsSceneGraph.SelectionChanged();
            itsData.SetCurrentLayerID(aEmptyLayer.GetID());
        }
    }

    private void DoOnPointerDown(int thePointerID)
    {
        if (CheckPrerequisites())
        {
            Vector2 aPosition = itsPointerPositions[thePointerID];
            Vector3 aPointerPositionWorld = itsCameraGraphics.ScreenPointToWorld(aPosition);

            // With no layer selected, an empty layer is reused before a new one is considered.
            if (itsSceneGraph.GetSceneGraphLayersSelected().Count == 0)
            {
                SelectEmptyLayersIfAvailable();
            }

            // A new layer is created only when none is being edited and none has already been
            // created.
            if (!itsLayerManager.GetIsEditingLayer() && !itsLayerManager.GetLayerCreated())
            {
                itsLayerArea.CreateNewLayer();
            }

            // A pointer that already has an open line keeps it instead of starting a second one.
            if (!itsPointerToLineMapping.ContainsKey(thePointerID))
            {
                Guid aLineId = Guid.NewGuid();

                Color aColor = itsData.GetBrushColorHSLA(true);
                float aThickness = GetThickness(thePointerID, true);

                TTData.eBrush aBrush = TTData.eBrush.eLine;
                // Eraser strokes go through the same line commands and differ only in brush type.
                if (itsData.GetEraserActive())
                {
                    aBrush = TTData.eBrush.eEraser;
                }

                TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(itsData.GetCurrentLayerID());
                // The first stroke on an empty layer moves the layer's origin to the touch point
                // and sends that transform over the network.
                if (!aLayer.GetHasContent())
                {
                    aLayer.SetPositionLocal(new Vector2(aPointerPositionWorld.x, aPointerPositionWorld.y), true);
                    itsNetworkClient.SendNodeSyncTransform(aLayer, true);
                }

                TTDrawCommandLineInit aLineInit = new TTDrawCommandLineInit();
                aLineInit.Init(aLineId, itsData.GetCurrentLayerID(), aBrush, aColor, aThickness, false);
                itsDataStore.AddDrawCommand(aLineInit, false, true, false);

                itsPointerToLineMapping.Add(thePointerID, aLineId);

            }

            if (!itsPointerToFilterMapping.ContainsKey(thePointerID))
            {
                itsPointerToFilterMapping.Add(thePointerID, new DoubleExponentialFilterVector2(1.0f));
                // The line filter setting supplies the filter's alpha.
                itsPointerToFilterMapping[thePointerID].set_alpha(TTGlobals.GetSettingLineFilter());
            }

            // Restarts the thickness ramp so each stroke begins thin and widens over its first
            // points.
            itsPointerToThicknessMapping[thePointerID] = 0.001f;
        }
    }

    /// <summary>
    /// Asks the data object for a new layer only when no root node is selected.
    /// </summary>
    private void CreateNewLayerIfNeccessary(Vector3 thePositionWorld)
    {
        if (itsSceneGraph.GetSceneGraphRootNodesSelected().Count != 0)
        {
            Guid aLayerID = itsData.GetCurrentLayerID();
            itsSceneGraph.GetSceneGraphLayer(aLayerID);
        }

        if (itsSceneGraph.GetSceneGraphRootNodesSelected().Count == 0)
        {
            itsData.CreateNewLayer();
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        if (EventTouchCountChanged != null)
        {
            EventTouchCountChanged(itsPointerIDs.Count);
        }
        DoOnPointerUp(theData, theData.pointerId);
    }

    /// <summary>
    /// A real release passes its data and adds a final point first; AllPointersUp passes null and
    /// skips it.
    /// </summary>
    private void DoOnPointerUp(PointerEventData theData, int thePointerID)
    {
        if (itsPointerToLineMapping.ContainsKey(thePointerID))
        {
            if (theData != null)
            {
                AddPoint(theData, true);
            }

            Guid aLayerID = itsPointerToLineMapping[thePointerID];
            TTDrawCommandLineFinish aLineFinish = new TTDrawCommandLineFinish();
            aLineFinish.Init(aLayerID);
            itsDataStore.AddDrawCommand(aLineFinish, false, true, false);

            itsPointerToLineMapping.Remove(thePointerID);
        }

        if (itsPointerToFilterMapping.ContainsKey(thePointerID))
        {
            // The filter is kept for the pointer's next stroke, but its history is cleared so that
            // separate strokes are not smoothed into each other.
            itsPointerToFilterMapping[thePointerID].reset();
        }

        if (itsPointerToLastPositionMapping.ContainsKey(thePointerID))
        {
            itsPointerToLastPositionMapping.Remove(thePointerID);
        }
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        AddPoint(theData, false);
    }

    private void AddPoint(PointerEventData theData, bool thePointerUp)
    {
        int aPointerId = theData.pointerId;
        if (CheckPrerequisites())
        {
            if (itsPointerToLineMapping.ContainsKey(theData.pointerId))
            {
                Guid aLineId = itsPointerToLineMapping[aPointerId];

                Vector2 aPosition = theData.position;

                // Converted at a screen depth of 10, then into the current layer's local space
                // through CoordinateTransformToLayer.
                Vector3 aPointerPositionWorld = itsCameraGraphics.ScreenPointToWorld(new Vector3(aPosition.x, aPosition.y, 10f));
                Vector3 aPointerPosition = CoordinateTransformToLayer(aPointerPositionWorld);

                bool aFirstPoint = false;
                // The first point of a stroke is always recorded and becomes the reference for
                // spacing.
                if (!itsPointerToLastPositionMapping.ContainsKey(aPointerId))
                {
                    itsPointerToLastPositionMapping[aPointerId] = aPointerPosition;
                    aFirstPoint = true;
                }
                else
                {
                    // On release after at least one point nothing more is added; a tap with no
                    // drag adds its single point in the first-point branch instead.
                    if (thePointerUp)
                    {
                        return;
                    }
                    Vector3 aLastPosition = itsPointerToLastPositionMapping[aPointerId];

                    float aDistance = Vector3.Distance(aPointerPosition, aLastPosition);
                    // Example: brush size 0.02, orthographic size 10 and multiplier 1 give 0.02 *
                    // 5 * 1 = 0.1, so moves shorter than 0.1 are dropped.
                    float aMinDistance = itsData.GetBrushSize() * (itsCameraManager.GetOrthographicSize() / 2.0f) * itsMinDistMulti;

                    if (aDistance < aMinDistance)
                    {
                        return;
                    }

                    itsPointerToLastPositionMapping[aPointerId] = aPointerPosition;
                }

                Color aColor = itsData.GetBrushColorHSLA(true);
                float aThickness = GetThickness(aPointerId, true);

                // Ramp trace: 0.001 gives a scale of about 0.03, 0.101 about 0.32, 0.201 about
                // 0.45, and from the eleventh point the value clamps to 1 for full thickness.
                itsPointerToThicknessMapping[aPointerId] = Mathf.Clamp(itsPointerToThicknessMapping[aPointerId], 0.0f, 1.0f);
                float aScale = Mathf.Sqrt(itsPointerToThicknessMapping[aPointerId]);
                // A tap that ends on its first point gets full thickness instead of the thin start
                // of the ramp.
                if (thePointerUp && aFirstPoint)
                {
                    aScale = 1.0f;
                }

                aThickness = aThickness * aScale;

                itsPointerToThicknessMapping[aPointerId] += 0.1f;

                // Observing and then predicting with no lookahead yields the smoothed position; z
                // is restored from the raw point.
                itsPointerToFilterMapping[aPointerId].observe(aPointerPosition);
                Vector3 aFilteredPointerPosition = itsPointerToFilterMapping[aPointerId].predict(0.0f);
                aFilteredPointerPosition.z = aPointerPosition.z;

                TTDrawCommandLineAddPoint aLineAddPoint = new TTDrawCommandLineAddPoint();
                aLineAddPoint.Init(aLineId, aFilteredPointerPosition, aThickness, aColor, Time.time, !TTGlobals.GetIsPro());
                itsDataStore.AddDrawCommand(aLineAddPoint, false, true, false);
            }
        }
    }

    public Vector3 CoordinateTransformToLayer(Vector3 theV)
    {
        // Inverts the current layer's global animated position, rotation and x-y scale, turning
        // world points into the layer's local coordinates.
        TTSceneGraphAnimations aAnimations = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID()).GetNodeAnimations();
        float aScaleGlobal = aAnimations.GetScaleGlobal();
        Matrix4x4 aTrafo = Matrix4x4.TRS(aAnimations.GetPositionGlobal(), aAnimations.GetRotationGlobal(), new Vector3(aScaleGlobal, aScaleGlobal, 1)).inverse;
        return aTrafo.MultiplyPoint(theV);
    }

    /// <summary>
    /// Example: pressure 0.5, brush size 0.02, orthographic size 10 and layer scale 2 give 0.5 *
    /// 0.02 * 5 / 2 = 0.025; dividing by the layer scale keeps the drawn width independent of the
    /// layer's scale when points are stored in layer-local units.
    /// </summary>
    public float GetThickness(int thePointerID, bool theIncludeLayerScale)
    {
        float aPressure = itsInputPressure.GetPreassureForFinger(thePointerID);
        float aLayerScale = 1.0f;
        if (theIncludeLayerScale)
        {
            aLayerScale = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID()).GetScaleGlobal();
        }
        return aPressure * itsData.GetBrushSize() * (itsCameraManager.GetOrthographicSize() / 2.0f) * 1.0f / aLayerScale;
    }

}
