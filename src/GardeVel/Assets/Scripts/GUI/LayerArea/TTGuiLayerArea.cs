/*
 * Keeps one layer card in the UI for each layer, group (empty) or viewport node in the scene
 * graph, and drives the depth of selected root nodes from vertical drags on this area. Scene graph
 * events create and destroy cards through CreateCard and DestroyCard, which keep the three card
 * dictionaries in step. Color-manager events set each card's line color, material and scale.
 * Pointer down makes the selected nodes active, a drag shifts their depth and syncs it over the
 * network, and pointer up makes them selected again. The public UpdateMethod repositions the cards
 * by depth and reorders their siblings, and the class also switches to paint mode and saves
 * screenshots that the snapshot manager delivers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Klak.Syphon;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiLayerArea : TTGuiButton
{
    /// <summary>
    /// Card transforms keyed by node ID; a key here is the test used across the class for "this
    /// node has a card".
    /// </summary>
    private Dictionary<Guid, RectTransform> itsCardTransforms = new Dictionary<Guid, RectTransform>();
    /// <summary>
    /// Card components keyed by node ID; CreateCard and DestroyCard always add and remove them
    /// together with itsCardTransforms.
    /// </summary>
    private Dictionary<Guid, TTGuiLayerCard> itsCards = new Dictionary<Guid, TTGuiLayerCard>();
    /// <summary>
    /// Reverse lookup from node to card, used by GetLayerCardByNode and by the sibling ordering in
    /// UpdateMethod.
    /// </summary>
    private Dictionary<TTSceneGraphNode, TTGuiLayerCard> itsCardsBySceneGraphNode = new Dictionary<TTSceneGraphNode, TTGuiLayerCard>();

    //Clickable areas
    public LayerMask itsLayerCardsLayer;
    public Camera itsCameraLayercards;
  

    //Background Quad
    public Material itsCardBackgroundMaterialAvailable;
    public Material itsCardBackgroundMaterialSelected;
    public Texture2D itsTextureViewport;
    public TTGuiButton itsButtonOK;
    public TTGuiButton itsButtonLagacyPaint;
    public TTGuiButton itsButtonPaint;
    public TTGuiButton itsButtonDone;
    public TTGuiButton itsButtonNewLayer;

    [Header("Buttons Not Locking Layercards")]
    public List<TTGuiControl> itsControlsNotLocking;

    private TTData itsData;
    private TTDataStore itsDataStore;

    private TTDataStoreNodeDepthManager itsDataStoreDepthManager;

    private TTSceneGraphLayerManager itsLayerManager;
    private TTSceneGraphViewportManager itsViewportManager;

    private TTSceneGraphColorManager itsColorManager;
    private TTSceneGraph itsSceneGraph;

    private TTSnapshotManager itsSnapshotManager;
    private TTAnimationManager itsAnimationManager;

    private TTGuiWorkspaceSelection itsGuiWorkspaceSelection;
    private TTNetworkClient itsNetworkClient;
    private TTGuiMenuManager itsMenuManager;

    /// <summary>
    /// Filled and sorted by RemeberDepthOfSelectedRootNodes.
    /// </summary>
    private List<TTSceneGraphNode> itsSelectedRootNodesSortedByDepth = new List<TTSceneGraphNode>();
    /// <summary>
    /// Chooses which of the two paint buttons is shown in animation mode; updated from the
    /// UseLagacyUI setting.
    /// </summary>
    private bool _useLagacy;
    [Header("Layer Card Settings")]
    public GameObject itsLayerCardUITemplate;

    /// <summary>
    /// Card scale in pixels: the control's rect width times itsMaximumCardSize, recomputed on every
    /// card creation and on AdaptCardSizeToControlSize.
    /// </summary>
    private float itsLayerCardSize;
    private TTGuiSelectionLayerArea itsTTLayerAreaSelection;

    /// <summary>
    /// Maps the absolute vertical drag delta, in normalized control space, to a depth change;
    /// OnDrag reapplies the sign afterwards.
    /// </summary>
    public AnimationCurve itsCurve;

    /// <summary>
    /// Multiplies the normalized drag delta before it goes through itsCurve.
    /// </summary>
    public float itsSensitivity = 1;
    private bool itsIsLeftHanded;

    public UnityEngine.UI.Image itsBackground;
    public float itsMaximumCardSize;

    public Transform itsLayerCardContainer;

    /// <summary>
    /// When set, the next tap is swallowed and the flag is cleared, so only one tap is ever blocked
    /// per set.
    /// </summary>
    public bool itsLockTap;
    private Vector2 itsVectorCache;


    /// <summary>
    /// Looks up the shared singletons through KGFAccessor and subscribes to their events;
    /// destruction of empty, layer and viewport nodes all routes to the same handler.
    /// </summary>
    void Start()
    {
        itsTTLayerAreaSelection = GetComponent<TTGuiSelectionLayerArea>();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventCaptureScreenshot += HandleEventCaptureScreenshot;
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;

        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsDataStoreDepthManager = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();

        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();

        itsColorManager = KGFAccessor.GetObject<TTSceneGraphColorManager>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();

        itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();
        itsGuiWorkspaceSelection = KGFAccessor.GetObject<TTGuiWorkspaceSelection>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        itsSceneGraph.EventNodeCreated += HandleEventNodeCreated;
        itsSceneGraph.EventNodeDestroyedEmpty += HandleEventNodeDestroyed;
        itsSceneGraph.EventNodeDestroyedLayer += HandleEventNodeDestroyed;
        itsSceneGraph.EventNodeDestroyedViewport += HandleEventNodeDestroyed;

        itsSceneGraph.EventNodeMadeRoot += HandleEventNodeMadeRoot;

        itsButtonLagacyPaint.EventTap += HandleEventButtonAddTap;
        itsButtonPaint.EventTap += HandleEventButtonAddTap;

        itsDataStore.EventGroupUngroup += HandleEventGroupUngroup;

        itsSnapshotManager = KGFAccessor.GetObject<TTSnapshotManager>();
        itsSnapshotManager.EventSnapshotFinished += OnFinishedSnapshot;
        itsSnapshotManager.EventScreenshotFinished += OnFinishScreenshot;

        itsColorManager.EventNodeColorChanged += HandleEventColorCodingChanged;

        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
    }

    public override void StartInternal()
    {
        base.StartInternal();
        CreateBackgroundQuad();
    }


    public override void SetColor(Color theColor)
    {
        base.SetColor(theColor);
        itsBackground.color = theColor;
    }

    /// <summary>
    /// LeftHanded only refreshes the cached flag; UseLagacyUI reruns the GUI-mode handler so the
    /// visible paint button matches the new setting.
    /// </summary>
    protected override void HandleEventSettingsChanged(object theObject, TTSetting theSettings)
    {
        base.HandleEventSettingsChanged(theObject, theSettings);
        switch (theSettings)
        {
            case TTSetting.LeftHanded:
                itsIsLeftHanded = TTGlobals.GetSetting(TTSetting.LeftHanded);
                break;
            case TTSetting.UseLagacyUI:
                _useLagacy = TTGlobals.GetSetting(TTSetting.UseLagacyUI);
                // The handler does not read its bool argument, so false has no effect here.
                HandleEventGuiModeChanged(false);
                break;
            default: return;
        }
    }

    /// <summary>
    /// Example: rect width 800 and itsMaximumCardSize 0.1 give a card size of 80; Abs keeps the
    /// size positive if the product comes out negative.
    /// </summary>
    public void AdaptCardSizeToControlSize()
    {
        itsLayerCardSize = Mathf.Abs(GetComponent<RectTransform>().rect.width * itsMaximumCardSize);
        foreach (TTGuiLayerCard aCard in itsCards.Values)
        {
            aCard.SetScale(itsLayerCardSize);
        }
    }


    /// <summary>
    /// Only fetches this control type's style from the skin manager and tints the background image
    /// with its normal button color.
    /// </summary>
    void CreateBackgroundQuad()
    {
        TTGuiSkinManager aSkinManager = KGFAccessor.GetObject<TTGuiSkinManager>();

        itsControlStyle = aSkinManager.GetControlStyle(itsControlType);
        itsBackground.color = itsControlStyle.itsColorButtonNormal;
    }


    protected override void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// A vertical pinch on the area groups the selected layers; a vertical spread (below) ungroups
    /// them.
    /// </summary>
    public override void OnPinchVertical()
    {
        base.OnPinchVertical();

        itsData.GroupSelectedLayers();
    }

    public override void OnSpreadVertical()
    {
        base.OnSpreadVertical();


        itsData.UnGroupSelectedLayers();
    }

    /// <summary>
    /// A tap on free space clears the selection, except while OK, Done, New Layer or the workspace
    /// selection hold a pointer, or while itsLockTap is set.
    /// </summary>
    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);

        if (itsButtonOK.GetPointerCount() != 0)
        {
            return;
        }

        if (itsButtonDone.GetPointerCount() != 0)
        {
            return;
        }

        if (itsButtonNewLayer.GetPointerCount() != 0)
        {
            return;
        }

        if (itsGuiWorkspaceSelection.GetPointerCount() != 0)
        {
            return;
        }

        if (itsLockTap)
        {
            itsLockTap = false;
            return;
        }

     
        itsSceneGraph.DeselectNodesSelected();
    }

    /// <summary>
    /// Instantiates the card template under itsLayerCardContainer and registers it in all three
    /// dictionaries; the node must exist in the scene graph, because its color and the reverse map
    /// use it.
    /// </summary>
    private void CreateCard(Guid theNodeID)
    {
        // A duplicate is only reported here; the Add calls below still require theNodeID to be
        // new.
        if (itsCardTransforms.ContainsKey(theNodeID))
        {
            KGFDebug.LogError("Cannot create Layercard for node with id: " + theNodeID +
                              " cause card with this id already exists!", "TTGuiLayerArea");
        }

        GameObject aCardObject = (GameObject)Instantiate(itsLayerCardUITemplate);
        RectTransform aCardTransform = aCardObject.GetComponent<RectTransform>();
        aCardTransform.SetParent(itsLayerCardContainer);
        aCardObject.SetActive(true);
        itsCardTransforms.Add(theNodeID, aCardTransform);

        TTGuiLayerCard aLayerCard = aCardObject.GetComponent<TTGuiLayerCard>();
        aLayerCard.itsLayerID = theNodeID;
        aLayerCard.SetPosition(Vector2.zero);
        // Viewport cards get the fixed viewport texture instead of a snapshot.
        if (itsSceneGraph.GetSceneGraphViewport(theNodeID) != null)
        {
            aLayerCard.SetTexture(itsTextureViewport);
            aLayerCard.SetIsViewport();
        }

        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);

        itsCardsBySceneGraphNode.Add(aNode, aLayerCard);

        Color aColor = aNode.GetAlphaDependentColor(TTSceneGraphColorManager.itsColorAvailable);
        // Alpha is forced to 1 so the card outline stays opaque whatever the node's
        // alpha-dependent color is.
        aColor.a = 1;
        aLayerCard.SetLineColor(aColor);
        aLayerCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);

        itsCards.Add(theNodeID, aLayerCard);


        itsLayerCardSize = Mathf.Abs(GetComponent<RectTransform>().rect.width * itsMaximumCardSize);
        aLayerCard.SetScale(itsLayerCardSize);

        // Cards are registered as controls that must not be locked, here and in every control of
        // itsControlsNotLocking, so touching a card does not lock those controls; DestroyCard
        // undoes both.
        itsButtonToNotLock.Add(aLayerCard);

        itsControlsNotLocking.ForEach(control => control.AddControlNotToLock(aLayerCard));
    }

    /// <summary>
    /// Does nothing for an unknown ID; otherwise unregisters the card everywhere CreateCard
    /// registered it and destroys its GameObject.
    /// </summary>
    private void DestroyCard(Guid theNodeID)
    {
        if (itsCardTransforms.ContainsKey(theNodeID))
        {
            TTGuiLayerCard cardToDestroy = itsCards[theNodeID];
            Transform aCardTransform = itsCardTransforms[theNodeID];

            itsButtonToNotLock.Remove(cardToDestroy);
            itsControlsNotLocking.ForEach(control => control.RemoveButtonNotToLock(cardToDestroy));

            itsCardTransforms.Remove(theNodeID);
            itsCards.Remove(theNodeID);

            // The reverse map is searched by value because only the ID is known here.
            foreach (KeyValuePair<TTSceneGraphNode, TTGuiLayerCard> aPair in itsCardsBySceneGraphNode)
            {
                if (aPair.Value == cardToDestroy)
                {
                    itsCardsBySceneGraphNode.Remove(aPair.Key);
                    // The break must follow Remove at once, since changing a Dictionary
                    // invalidates the running enumerator.
                    break;
                }
            }

            Destroy(aCardTransform.gameObject);

            return;
        }
    }

    /// <summary>
    /// Card depth depends on the control's height, so every card is repositioned whenever the
    /// screen rect is recalculated.
    /// </summary>
    public override void CalculateScreenRect()
    {
        base.CalculateScreenRect();

        foreach (Guid aNodeID in itsCards.Keys)
        {
            UpdateCardDepth(aNodeID);
        }
    }

    /// <summary>
    /// Uses the depth including animation offsets, so animated nodes move their cards as well.
    /// </summary>
    private void UpdateCardDepth(Guid theNodeID)
    {
        if (!itsCards.ContainsKey(theNodeID))
            return;

        TTGuiLayerCard aCard = itsCards[theNodeID];
        float aNodeDepthModyfiedByAnimations = itsDataStoreDepthManager.GetNodeDepthModyfiedByAnimations(theNodeID);
        float aCardDepth = ConvertToCardDepth(aNodeDepthModyfiedByAnimations);
        aCard.SetCurrentDepth(aCardDepth);
    }

    /// <summary>
    /// Maps node depth 0..1 to a y position with a margin of one twelfth of the height at each end.
    /// Example: height 600 gives spacing 50, so depth 0 maps to 50, depth 1 to 550 and depth 0.5 to
    /// 50 + 500 × 0.5 = 300.
    /// </summary>
    public float ConvertToCardDepth(float theNodeDepth)
    {
        float aCanvaH = GetComponent<RectTransform>().rect.size.y;
        float aSpacing = aCanvaH / 12;
        return aSpacing + (aCanvaH - (2 * aSpacing)) * theNodeDepth;
    }

    /// <summary>
    /// Maps depth to a screen y inside this control with the inherited bottom-left corner and
    /// screen height; depth 0 is the bottom edge.
    /// </summary>
    public float ConvertToControlDepth(float theDepth)
    {
        return itsBottomLeftScreen.y + itsHeightScreen * theDepth;
    }

    /// <summary>
    /// Only the first pointer starts a depth drag: with any other pointer count the method stops
    /// after the base call.
    /// </summary>
    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        if (itsLockControl)
        {
            return;
        }


        if (itsPointerIDs.Count != 1)
        {
            return;
        }

        // The selected root IDs are stored before the drag begins.
        itsDataStore.SaveSelectedRootNodeIDsAtStart();

        Vector2 aNormalizedControlPos = GetNormalizedControlSpacePosition(theData.position);
        itsTTLayerAreaSelection.OnPointerDown(theData, aNormalizedControlPos);

        // Outside select mode the area becomes a depth dragger: the card area is shown pressed,
        // the selected nodes become active, and minimum depths are computed for them before any
        // drag.
        if (!itsData.GetSelectActive())
        {
            SetColorPressed();

            itsSceneGraph.MakeAllSelectedActive();

            itsDataStoreDepthManager.CalculateMinDepthsForSelectedNodes();
        }
    }

    /// <summary>
    /// Ignores pointers this control never registered, so stray up events don't reset the state.
    /// </summary>
    public override void OnPointerUp(PointerEventData theData)
    {
        if (!itsPointerIDs.Contains(theData.pointerId))
        {
            return;
        }

        base.OnPointerUp(theData);

        itsTTLayerAreaSelection.OnPointerUp(theData);

        // The active-to-selected switch is skipped while the workspace selection still holds a
        // pointer.
        if (!itsData.GetSelectActive())
        {
            if (itsGuiWorkspaceSelection.GetPointerCount() == 0)
            {
                SetColorNormal();
                itsSceneGraph.MakeAllActiveSelected();
            }
        }
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);


        // Only the first registered pointer drives the drag; other fingers are ignored.
        if (itsPointerIDs.Count == 0 || theData.pointerId != itsPointerIDs[0])
        {
            return;
        }

        Vector2 aNormalizedControlPos = GetNormalizedControlSpacePosition(theData.position);
        itsTTLayerAreaSelection.OnPointerDrag(theData, aNormalizedControlPos);


        if (itsData.GetSelectActive())
        {
            return;
        }


        // No depth change happens while any selected node is frozen.
        if (itsSceneGraph.GetCountOfFreezedSelectedNodes() > 0)
        {
            return;
        }


        // The previous position is rebuilt from the event delta so that both ends can be
        // normalized in control space.
        Vector2 aControlPositionOld = theData.position - theData.delta;

        Vector2 aNormalizedControlPosOld = GetNormalizedControlSpacePosition(aControlPositionOld);

        Vector2 aNormalizedControlSpaceDelta =
            GetNormalizedControlSpacePosition(theData.position) - aNormalizedControlPosOld;
        aNormalizedControlSpaceDelta *= itsSensitivity;

        // Example: a normalized y delta of -0.02 with sensitivity 1 evaluates itsCurve at 0.02,
        // and the sign flips the result, so the depths decrease by curve(0.02).
        float aDepthDelta = itsCurve.Evaluate(Mathf.Abs(aNormalizedControlSpaceDelta.y));
        float aMultiplicator = 1;
        if (aNormalizedControlSpaceDelta.y < 0)
        {
            aMultiplicator = -1;
        }

        aDepthDelta *= aMultiplicator;

        // Every selected root node moves by the same delta, and each new depth is queued for
        // network sync one node at a time.
        List<TTSceneGraphNode> aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode aRootNode in aSelectedRootNodes)
        {
            float aNewDepth = aRootNode.GetDepth();

            aNewDepth += aDepthDelta;
            itsDataStoreDepthManager.SetNodeDepth(aRootNode.GetID(), aNewDepth);
            itsNetworkClient.EnqueueNodeSyncDepth(aRootNode);
        }


        // Depth changes made in this drag step are recorded into the animations.
        itsAnimationManager.RecordAnimations();
    }

    /// <summary>
    /// Collects the selected root nodes plus any other root node whose depth is exactly 0, and
    /// sorts them with TTSceneGraphNode.CompareDepth.
    /// </summary>
    private void RemeberDepthOfSelectedRootNodes()
    {
        List<TTSceneGraphNode> aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();

        itsSelectedRootNodesSortedByDepth.Clear();
        itsSelectedRootNodesSortedByDepth.AddRange(aSelectedRootNodes);

        foreach (TTSceneGraphNode aRootNode in itsSceneGraph.GetSceneGraphRootNodes())
        {
            Guid aNodeID = aRootNode.GetID();
            if ((itsDataStoreDepthManager.GetNodeDepth(aNodeID) == 0) &&
                (!itsSelectedRootNodesSortedByDepth.Contains(aRootNode)))
            {
                itsSelectedRootNodesSortedByDepth.Add(aRootNode);
            }
        }

        itsSelectedRootNodesSortedByDepth.Sort(TTSceneGraphNode.CompareDepth);
    }

    /// <summary>
    /// Empties and layers always get a card; viewports get one only while the EnableViewports
    /// setting is on. Empties are flagged as groups.
    /// </summary>
    private void HandleEventNodeCreated(Guid theNodeID)
    {
        if ((itsSceneGraph.GetSceneGraphViewport(theNodeID) != null && TTGlobals.GetSetting(TTSetting.EnableViewports)) ||
            itsSceneGraph.GetSceneGraphEmpty(theNodeID) != null || itsSceneGraph.GetSceneGraphLayer(theNodeID) != null)
        {
            CreateCard(theNodeID);
            itsCards[theNodeID].SetIsGroup(itsSceneGraph.GetSceneGraphEmpty(theNodeID) != null);
        }
    }

    private void HandleEventNodeDestroyed(Guid theNodeID)
    {
        DestroyCard(theNodeID);
    }

    private void HandleEventGroupUngroup(Guid theGroupID)
    {
        // Calls the depth manager's MakeRoomForExpandingGroup for the group with a fixed amount of
        // 0.2.
        itsDataStoreDepthManager.MakeRoomForExpandingGroup(theGroupID, 0.2f);
    }

    /// <summary>
    /// Viewports are skipped. Other cards stay in place when their node stops being a root, but
    /// become invisible (alpha 0), and become visible again when it is a root once more.
    /// </summary>
    private void HandleEventNodeMadeRoot(Guid theNodeID, bool theMadeRoot)
    {
        if (itsSceneGraph.GetSceneGraphViewport(theNodeID) != null)
        {
            return;
        }

        bool aIsViewport = (itsSceneGraph.GetSceneGraphViewport(theNodeID) != null &&
                            TTGlobals.GetSetting(TTSetting.EnableViewports));
        if (itsCardTransforms.ContainsKey(theNodeID))
        {
            if (aIsViewport || itsSceneGraph.GetSceneGraphEmpty(theNodeID) != null ||
                itsSceneGraph.GetSceneGraphLayer(theNodeID) != null)
            {
                TTGuiLayerCard aCard = itsCardTransforms[theNodeID].GetComponent<TTGuiLayerCard>();

                if (theMadeRoot)
                {
                    aCard.SetAlpha(1.0f);
                }
                else
                {
                    aCard.SetAlpha(0.0f);
                }
            }
        }
    }

    /// <summary>
    /// The color is read before the card check, so the node must still exist in the scene graph
    /// even when it has no card.
    /// </summary>
    private void HandleEventColorCodingChanged(Guid theNodeID, TTSceneGraphColorManager.ColorType theColorType)
    {
        Color aNodeColor = itsSceneGraph.GetSceneGraphNode(theNodeID)
            .GetAlphaDependentColor(TTSceneGraphColorManager.itsColorByType[theColorType]);
        aNodeColor.a = 1;
        if (itsCardTransforms.ContainsKey(theNodeID))
        {
            TTGuiLayerCard aCard = itsCardTransforms[theNodeID].GetComponent<TTGuiLayerCard>();
            RectTransform aRectTransform = itsCardTransforms[theNodeID];
            if (theColorType == TTSceneGraphColorManager.ColorType.Active)
            {
                // Active enlarges the card to 1.1 while keeping the sign of x, so a mirrored card
                // stays mirrored; the early return skips the reset to scale 1 at the end.
                aRectTransform.localScale = new Vector3(1.1f * Mathf.Sign(aRectTransform.localScale.x), 1.1f, 1.1f);
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialSelected);
                return;
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.Selected)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialSelected);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.Locked)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.Freezed)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.FreezedAndSelected)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.SelectedFavourite)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialSelected);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.Available)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.SelectedRecording)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialAvailable);
            }
            else if (theColorType == TTSceneGraphColorManager.ColorType.Paint)
            {
                aCard.SetLineColor(aNodeColor);
                aCard.SetBackgroundMaterial(itsCardBackgroundMaterialSelected);
            }

            // Every non-Active type, and any type not listed above, restores the unit scale with
            // the same sign of x.
            aRectTransform.localScale = new Vector3( 1* Mathf.Sign(aRectTransform.localScale.x), 1, 1);
        }
    }


    public void HandleEventButtonAddTap(object theObject, PointerEventData theData)
    {
        SwitchToPaintMode();
    }

    /// <summary>
    /// When an unlocked root layer has no content, it is selected, its card bounces, and the method
    /// returns without entering paint mode; only when no such layer exists are animation states
    /// restored and the mode set to ePaint.
    /// </summary>
    public void SwitchToPaintMode()
    {
        // Already in paint mode, all layers are baked first.
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsLayerManager.BakeAllLayers(true);
        }

        itsSceneGraph.DeselectNodesSelected();
        itsSceneGraph.SelectionChanged();

        foreach (TTSceneGraphLayer aRootLayer in itsSceneGraph.GetSceneGraphRootLayers())
        {
            if ((!aRootLayer.GetHasContent()) &&
                (!itsSceneGraph.GetNodeIsLocked(aRootLayer)))
            {
                itsSceneGraph.DeselectNodesSelected();
                itsSceneGraph.SetNodeSelected(aRootLayer, true);
                itsSceneGraph.SelectionChanged();
                // Running tweens are stopped before the scale is reset so they cannot overwrite it
                // during the bounce.
                iTween.Stop(itsCards[aRootLayer.GetID()].gameObject);
                itsCardTransforms[aRootLayer.GetID()].GetComponent<TTGuiLayerCard>().SetScale(itsLayerCardSize);
                itsCardTransforms[aRootLayer.GetID()].localScale = Vector3.one;
                itsCards[aRootLayer.GetID()].Bounce();

                return;
            }
        }

        ResotreAnimationStates();

        TTGuiFlash.GenerateFlash(null);

        itsData.SetGuiMode(TTData.eGuiMode.ePaint);

        itsMenuManager.UpdateFPSCounterPosition();
    }

    /// <summary>
    /// Does nothing while any selected layer is empty; otherwise creates a layer and flags the
    /// layer manager as not editing and layer created.
    /// </summary>
    public void CreateNewLayer()
    {
        foreach (TTSceneGraphLayer aRootLayer in itsSceneGraph.GetSceneGraphLayersSelected())
        {
            if (!aRootLayer.GetHasContent())
            {
                return;
            }
        }

        itsData.CreateNewLayer();
        itsLayerManager.SetIsEditingLayer(false);
        itsLayerManager.SetLayerCreated(true);
    }

    /// <summary>
    /// Only acts when the current layer's animation state is set and a current layer exists (not
    /// itsCurrentLayerIDNULL): it continues that layer's animation and sends play and a time sync
    /// for its animations over the network.
    /// </summary>
    private void ResotreAnimationStates()
    {
        if (itsData.GetCurrentLayerAnimationState())
        {
            if (itsData.GetCurrentLayerID() != TTData.itsCurrentLayerIDNULL)
            {
                itsData.SetAnimationContinue(itsData.GetCurrentLayerID());

                TTSceneGraphAnimations aAnimationNode = itsSceneGraph
                    .GetSceneGraphNode(itsData.GetCurrentLayerID()).GetNodeAnimations();
                List<TTSceneGraphAnimations> aAnimationList = new List<TTSceneGraphAnimations>();
                aAnimationList.Add(aAnimationNode);
                itsNetworkClient.SendAnimationPlayPause(aAnimationList, true);


                itsNetworkClient.SendAnimationsTimeSync(aAnimationNode.GetAnimations());
            }
        }
    }

    /// <summary>
    /// Returns null for a node without a card instead of throwing.
    /// </summary>
    public TTGuiLayerCard GetLayerCardByNode(TTSceneGraphNode node)
    {
        if (!itsCardsBySceneGraphNode.ContainsKey(node))
        {
            return null;
        }

        return itsCardsBySceneGraphNode[node];
    }

    private void HandleEventCaptureScreenshot()
    {
        CreateScreenshot();
    }

    /// <summary>
    /// Entering paint mode ends any drag in progress by simulating pointer up for the first
    /// pointer, then hides both paint buttons; animation mode shows the button chosen by
    /// _useLagacy. Other modes change nothing here.
    /// </summary>
    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            if (GetFirstPointerEventData() != null)
            {
                OnPointerUp(GetFirstPointerEventData());
            }

            itsButtonLagacyPaint.gameObject.SetActive(false);
            itsButtonPaint.gameObject.SetActive(false);
        }
        else
        {
            if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
            {
                itsButtonLagacyPaint.gameObject.SetActive(_useLagacy);
                itsButtonPaint.gameObject.SetActive(!_useLagacy);
                ResotreAnimationStates();
            }
        }
    }

    /// <summary>
    /// Card depths are refreshed only for root nodes. Then every card updates itself, and sibling
    /// indices follow the depth-sorted list, so the later entries draw on top. Every node in that
    /// list must have an entry in itsCardsBySceneGraphNode.
    /// </summary>
    public void UpdateMethod()
    {
        foreach (TTSceneGraphNode aRootNode in itsSceneGraph.GetSceneGraphRootNodes())
        {
            UpdateCardDepth(aRootNode.GetID());
        }

        foreach (var aLayerCardKVP in itsCards)
        {
            aLayerCardKVP.Value.UpdateMethod();
        }

        int aSibling = 0;
        foreach (TTSceneGraphNode aNode in itsSceneGraph.GetSceneGraphLayersAndGroupsAsDepthsortedList())
        {
            itsCardsBySceneGraphNode[aNode].transform.SetSiblingIndex(aSibling);
            aSibling++;
        }
    }

    /// <summary>
    /// Requests a screenshot from the camera of the main viewport; the result arrives through
    /// EventScreenshotFinished in OnFinishScreenshot.
    /// </summary>
    public void CreateScreenshot()
    {
        TTSceneGraphViewport aMainViewport = itsViewportManager.GetMainViewport();
        bool aSettingTransparentBackground = TTGlobals.GetSettingTransparentBackground();

        Guid aCameraID = itsSceneGraph.GetSceneGraphViewport(aMainViewport.GetID()).GetCameraID();
        TTSceneGraphCamera aCamera = itsSceneGraph.GetSceneGraphCamera(aCameraID);
        itsSnapshotManager.CreateScreenshot(aCamera, aSettingTransparentBackground);
    }

    /// <summary>
    /// Puts the color snapshot onto the matching card; an unknown ID is only logged.
    /// </summary>
    private void OnFinishedSnapshot(Texture2D theTextureColor, Texture2D theTextureGrayscale, Guid theNodeID)
    {
        if (itsCardTransforms.ContainsKey(theNodeID))
        {
            TTGuiLayerCard aCard = itsCardTransforms[theNodeID].GetComponent<TTGuiLayerCard>();
            aCard.SetTexture(theTextureColor);
        }
        else
        {
            KGFDebug.LogError("Cannot find layercard with id: " + theNodeID);
        }
    }

    /// <summary>
    /// Writes the texture as a PNG named with a timestamp to the second (yyyy-MM-dd_HH-mm-ss) into
    /// the media folder from the settings. It then flashes and shows a message with the texture,
    /// which the message takes over until HandleEventHideMessage destroys it.
    /// </summary>
    public void OnFinishScreenshot(Texture2D theTextureColor, Guid theNodeID)
    {
        string fileName = "SavedScreen" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
        string dirPath = TTGlobals.GetSettingSaveMediaLocation();
        string filePath = System.IO.Path.Combine(dirPath, fileName);

        byte[] bytes = theTextureColor.EncodeToPNG();
        System.IO.File.WriteAllBytes(filePath, bytes);

        TTGuiFlash.GenerateFlash(null);
        TTGuiMessageSystem aMsgSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();

        TTGuiMessage aMsg = new TTGuiMessage();
        aMsg.itsShowBigTexture = true;
        aMsg.itsTexture = theTextureColor;
        aMsg.itsMessage = "MSG_SavedScreenshot";
        aMsg.itsEventHideMessage += HandleEventHideMessage;
        aMsgSystem.AddMessage(aMsg);

        Debug.Log("saved to path:" + filePath);
    }

   

    /// <summary>
    /// The texture is destroyed only when the message is hidden, because the message displays it
    /// until then.
    /// </summary>
    private void HandleEventHideMessage(TTGuiMessage theMessage)
    {
        Destroy(theMessage.itsTexture);
    }
}
