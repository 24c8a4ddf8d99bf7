/*
 * Drives an inspector panel of node-action buttons and transparency and rewind sliders, rebuilding
 * which controls are shown and usable from the current selection, GUI mode, favourites and
 * settings. StartInternal looks up shared services through KGFAccessor and subscribes to
 * selection, mode, deck, freezing and favourite events. Every handler only calls
 * UpdateButtonStates, which sets a dirty flag, and LateUpdate does one full rebuild per frame:
 * hide everything, disable everything, then re-enable per case in UpdateButtonStatesDefault. That
 * rebuild ends by stacking the visible top buttons evenly in UpdateTopButtonsSizes. Slider changes
 * write node alpha or layer point counts to the data layer and send them through the network
 * client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiInspectorActions : TTGuiControl {

    /// <summary>
    /// Rebuilt from scratch on each UpdateTopButtonsSizes call, in top-to-bottom order. Its count
    /// before the rebuild is compared with the new count to decide whether ResizeSliderArea runs.
    /// </summary>
    private List<TTGuiButton> itsActiveButtons = new List<TTGuiButton>();

    public Sprite itsSpriteSliderLong;
    public Sprite itsSpriteSliderShort;
    /// <summary>
    /// Vertical space split equally among the active top buttons. It is also the top inset of the
    /// slider area. Example: 432 with three buttons gives 144 per button.
    /// </summary>
    public float itsTotalButtonHeight=432;

    /// <summary>
    /// These images get the short slider sprite when more than two top buttons are active and the
    /// long one otherwise. The swap is done in ResizeSliderArea.
    /// </summary>
    public Image[] itsSliderImages;

    /// <summary>
    /// Set in UpdateButtonStatesDefault to true whenever any favourite is selected. While true, the
    /// selected favourites replace the selected root nodes in the slider and animation queries, and
    /// the paint-style layout is used even in animation mode.
    /// </summary>
    private bool itsUseFavourites = false;

    private TTData itsData;
    private TTSceneGraph itsSceneGraph;
    private TTSceneGraphLayerManager itsLayerManager;

    private TTNetworkClient itsNetworkClient;

    private TTDataStore itsDataStore;
    private TTAnimationManager itsAnimationManager;

    private TTGuiWorkspaceTransform itsGuiWorkspaceTransform;

    private TTGuiDeckItems itsGuiDeckItems;

    public TTGuiMenuManager itsPanelTop;

    public GameObject itsIconRewind;
    public GameObject itsIconTransparency;

    /// <summary>
    /// Both icon positions are computed in ResizeSliderArea from the slider area's rect center.
    /// Until that first runs they hold the default zero vector.
    /// </summary>
    private Vector3 itsIconPosition;
    /// <summary>
    /// Same as itsIconPosition but 15 units higher. It is used when button labels are shown.
    /// </summary>
    private Vector3 itsIconPositionIncButtonLabel;

    public GameObject itsLabelRewindBackground;
    public GameObject itsLabelTransparencyBackground;

    public TTGuiButton itsButtonErasor;
    public TTGuiButton itsButtonAim;
    public TTGuiButton itsButtonCut;
    public TTGuiButton itsButtonEditLayer;
    public TTGuiButton itsButtonGroupNodeds;
    public TTGuiButton itsButtonUngroupNodes;
    public TTGuiButton itsButtonDeleteNode;
    public TTGuiButton itsButtonDuplicateNode;
    public TTGuiButton itsButtonFlipNode;
    public TTGuiButton itsButtonFavouriteTrue;
    public TTGuiButton itsButtonFavouriteFalse;

    public RectTransform itsButtonsTop;
    public RectTransform itsSliderLineTop;
    public RectTransform itsSliderArea;

    public TTGuiSlider itsSliderTransparency;
    public TTGuiControl itsSliderTransparencyRectTransform;

    public TTGuiSliderMulti itsSliderTransparencyMulti;
    public TTGuiControl itsSliderTransparencyMultiRectTransform;

    public TTGuiSlider itsSliderRewind;
    public TTGuiControl itsSliderRewindRectTransform;

    public TTGuiInspectorDecks itsInspectorDecks;

    public enum eSliderType {
        eDefault,
        eAnimation
    }

    /// <summary>
    /// When non-null, OnDisable sends it as a pointer-up to both transparency sliders.
    /// UpdateButtonStatesDefault clears it on every rebuild.
    /// </summary>
    private PointerEventData itsSliderData;

    /////////////////////////////////////////
    public override void StartInternal() {
        // The base start runs first, then every service reference is fetched before any handler
        // can fire. The final UpdateButtonStates only marks the panel dirty, so the first real
        // layout happens in the next LateUpdate.
        base.StartInternal();
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsData.EventFinishDeletingNode += HandleEventFinishDeletingNode;
        itsData.EventRecordingAnimationStatusChanged += HandleEventRecordAnimationStatusChanged;
        itsData.EventChangeDeckItems += HandleEventDeckItemsChanged;
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsSceneGraph.EventFreezingChanged += HandleEventFreezingChanged;
        itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;

        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();

        itsGuiWorkspaceTransform = KGFAccessor.GetObject<TTGuiWorkspaceTransform>();
        itsGuiWorkspaceTransform.EventPointerDown += HandleEventGuiWorkspacePointerDown;
        itsGuiWorkspaceTransform.EventPointerUp += HandleEventGuiWorkspacePointerUp;

        itsGuiDeckItems = KGFAccessor.GetObject<TTGuiDeckItems>();

        itsButtonEditLayer.EventTap += HandleEventButtonEditLayer;
        itsButtonGroupNodeds.EventTap += HandleEventButtonAM_GroupLayersReleased;
        itsButtonUngroupNodes.EventTap += HandleEventButtonAM_UnGroupLayersReleased;
        itsButtonDeleteNode.EventTap += HandleEventButtonAM_DeleteLayerReleased;
        itsButtonDuplicateNode.EventTap += HandleEventButtonAM_DuplicateLayerReleased;
        itsButtonFlipNode.EventTap += HandleEventButtonFlip;
        itsButtonFavouriteTrue.EventTap += HandleEventButtonAnimationFavoriteTrue;
        itsButtonFavouriteFalse.EventTap += HandleEventButtonAnimationFavoriteFalse;

        itsSliderTransparency.EventValueChanged += HandleEventSliderTransparencyValueChanged;
        // The single and multi transparency sliders share one handler. That handler decides which
        // slider to read from the number of selected nodes.
        itsSliderTransparencyMulti.EventValueChanged += HandleEventSliderTransparencyValueChanged;
        itsSliderRewind.EventValueChanged += HandleEventSliderRewindValueChanged;

        // The eraser reacts to press and release rather than tap, so the data layer is told when
        // erasing starts and when it ends.
        itsButtonErasor.EventPressed += HandleEventButtonEraserPressed;
        itsButtonErasor.EventReleased += HandleEventButtonEraserReleased;

        UpdateButtonStates();
    }

    private void HandleEventFinishDeletingNode() {
        UpdateButtonStates();
    }

    private void HandleEventRecordAnimationStatusChanged() {
        UpdateButtonStates();
    }

    /// <summary>
    /// UseFavourites and IsPro only change which controls appear, so they just trigger a rebuild.
    /// ShowButtonLabels also moves the slider icons before the rebuild.
    /// </summary>
    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2) {
        base.HandleEventSettingsChanged(arg1, arg2);
        if ( arg2 == TTSetting.UseFavourites ) {
            UpdateButtonStates();
            return;
        } else if ( arg2 == TTSetting.IsPro ) {
            UpdateButtonStates();            
            return;
        } else if ( arg2 == TTSetting.ShowButtonLabels ) {
            AdaptIconPositions();
            UpdateButtonStates();            
        }
    }

    /// <summary>
    /// Places both slider icons at the label or no-label position, depending on the
    /// ShowButtonLabels setting.
    /// </summary>
    private void AdaptIconPositions() {
        if ( TTGlobals.GetSetting( TTSetting.ShowButtonLabels ) ) {
            itsIconRewind.transform.localPosition = itsIconPositionIncButtonLabel;
            itsIconTransparency.transform.localPosition = itsIconPositionIncButtonLabel;
        } else {
            itsIconRewind.transform.localPosition = itsIconPosition;
            itsIconTransparency.transform.localPosition = itsIconPosition;
        }
    }

    /// <summary>
    /// Besides the deferred rebuild, the rewind slider is re-evaluated immediately, because it is
    /// only shown in paint mode.
    /// </summary>
    private void HandleEventGuiModeChanged( bool theVacuumLayers ) {
        UpdateButtonStates();
        ActivateSlidersRewind();
    }

    private void HandleEventSelectionChanged( int theNumberOfSelectedObjects ) {
        UpdateButtonStates();
    }

    private void HandleEventFreezingChanged() {
        UpdateButtonStates();
    }

    private void HandleEventFavouriteSelectionChanged() {
        UpdateButtonStates();
    }

    private void HandleEventDeckItemsChanged() {
        UpdateButtonStates();
    }

    /// <summary>
    /// Tests whether a pointer lies horizontally inside a control. GetWorldCorners fills
    /// bottom-left, top-left, top-right, bottom-right, so corners 0 and 3 give the left and right
    /// edges. The null camera maps world to screen as for an overlay canvas. Only x is checked,
    /// with strict bounds. Example: edges at 100 and 300 make x=150 true and x=300 false, whatever
    /// y is.
    /// </summary>
    private bool GetIsPointerInSlider( PointerEventData theData, TTGuiControl theControl ) {
        Vector3[] corners = new Vector3[ 4 ];
        theControl.GetRectTransform().GetWorldCorners( corners );

        Vector2[] screenCornersIn2D = new Vector2[ 4 ];
        screenCornersIn2D[ 0 ] = RectTransformUtility.WorldToScreenPoint( null, corners[ 0 ] );
        screenCornersIn2D[ 1 ] = RectTransformUtility.WorldToScreenPoint( null, corners[ 1 ] );
        screenCornersIn2D[ 2 ] = RectTransformUtility.WorldToScreenPoint( null, corners[ 2 ] );
        screenCornersIn2D[ 3 ] = RectTransformUtility.WorldToScreenPoint( null, corners[ 3 ] );

        Vector2 position = theData.position;
        if ( position.x < screenCornersIn2D[ 3 ].x &&
            position.x > screenCornersIn2D[ 0 ].x ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ends any slider drag in progress when the panel is disabled, so neither transparency slider
    /// is left in a pressed state. The stored pointer data is then dropped.
    /// </summary>
    private void OnDisable() {
        if ( itsSliderData != null ) {
            itsSliderTransparency.OnPointerUp( itsSliderData );
            itsSliderTransparencyMulti.OnPointerUp( itsSliderData );
            itsSliderData = null;
        }
    }

    /// <summary>
    /// Lets many events in one frame collapse into a single rebuild in LateUpdate.
    /// </summary>
    bool _buttonStateDirty = false;

    /// <summary>
    /// Builds the ordered list of visible top buttons for the current mode. In animation mode,
    /// selected deck items switch the list to the deck inspector's delete, share and insert
    /// buttons. Otherwise the list is delete, then the first active one of edit, group or ungroup,
    /// then duplicate for Pro. In paint mode it is aim for Pro, then eraser. Any other mode leaves
    /// the list empty.
    /// </summary>
    private void UpdateTopButtonsSizes() {
        int buttonCount = itsActiveButtons.Count;

        itsActiveButtons.Clear();

        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {

            if ( itsGuiDeckItems.GetDeckItemsSelected().Count > 0 ) {
                itsActiveButtons.Add( itsInspectorDecks.itsButtonDelete );
                itsActiveButtons.Add( itsInspectorDecks.itsButtonShare );
                itsActiveButtons.Add( itsInspectorDecks.itsButtonInsert );
            } else {
                itsActiveButtons.Add( itsButtonDeleteNode );
                // This relies on UpdateButtonStatesDefault having already set the visibility of
                // these three buttons, which is why this method is called at its end.
                if ( itsButtonEditLayer.gameObject.activeInHierarchy ) {
                    itsActiveButtons.Add( itsButtonEditLayer );
                } else if ( itsButtonGroupNodeds.gameObject.activeInHierarchy ) {
                    itsActiveButtons.Add( itsButtonGroupNodeds );
                } else if ( itsButtonUngroupNodes.gameObject.activeInHierarchy ) {
                    itsActiveButtons.Add( itsButtonUngroupNodes );

                }
                if ( TTGlobals.GetIsPro() ) {
                    itsActiveButtons.Add( itsButtonDuplicateNode );
                }
            }
        } else if ( itsData.GetGuiMode() == TTData.eGuiMode.ePaint ) {

            if ( TTGlobals.GetIsPro() ) {
                itsActiveButtons.Add( itsButtonAim );
            }
            itsActiveButtons.Add( itsButtonErasor );
        }

        // With zero buttons the division gives infinity, but the loop below then has nothing to
        // lay out. Example: 432 over 2 buttons gives cells of 216, with the second button inset
        // 216 from the top.
        float space = itsTotalButtonHeight;
        float cellCount = itsActiveButtons.Count;
        float cellSize = space / cellCount;
        int cellIndex = 0;

        foreach ( TTGuiButton b in itsActiveButtons ) {
            RectTransform t = b.GetRectTransform();
            t.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, cellIndex * cellSize, cellSize );
            // The bool cast uses UnityEngine.Object's existence test, so a missing or destroyed
            // label is skipped. The label takes the bottom of its cell: with a 216 cell it is 98
            // high.
            if ( (bool)b.itsLegendeText ) {
                RectTransform tL = b.itsLegendeText.rectTransform;
                tL.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, 0, cellSize/2f - 10 );
            }

            cellIndex++;
        }

        // The slider area, icons and sprites are recomputed only when the number of buttons
        // changes. The list count starts at 0, so the first non-empty layout always triggers it.
        if ( buttonCount != itsActiveButtons.Count ) {
            ResizeSliderArea();
        }
    }

    /// <summary>
    /// Splits the panel into a top button band, a 2-unit separator line and the slider area below.
    /// Example: a panel 1000 high with 432 of buttons puts the line at 431 to 433 and the slider
    /// area at inset 433 with height 567. The icon positions are then re-derived from the new
    /// slider area.
    /// </summary>
    void ResizeSliderArea() {
        float height;
        float heightPart;
        height = GetRectTransform().rect.height - itsTotalButtonHeight;

        itsButtonsTop.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, itsTotalButtonHeight );
        itsSliderLineTop.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, itsTotalButtonHeight - 1, 2 );

        itsSliderArea.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, itsTotalButtonHeight + 1, height -1 );

        itsIconPosition = itsSliderArea.rect.center;
        itsIconPositionIncButtonLabel = itsIconPosition;
        itsIconPositionIncButtonLabel.y += 15;

        AdaptIconPositions();

        if ( itsActiveButtons.Count > 2 ) {
            foreach ( Image i in itsSliderImages ) {
                i.sprite = null;
                i.sprite = itsSpriteSliderShort;
            }
        } else {
            foreach ( Image i in itsSliderImages ) {
                i.sprite = null;
                i.sprite = itsSpriteSliderLong;
            }
        }
    }


    /// <summary>
    /// Shows one transparency slider in animation mode only. It returns early, leaving both sliders
    /// hidden from the earlier reset, when nothing is selected, any selected node is frozen, or
    /// deck items are selected. One node shows the single slider at that node's local alpha.
    /// Several nodes show the multi slider, reset and seeded with one value per node ID.
    /// </summary>
    private void ActivateSlidersTransparency() {
        if ( itsData != null && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            List<TTSceneGraphNode> myRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
            // The frozen count always comes from the scene graph's own selection, even when
            // favourites replace the node list below.
            int myDeprecatedLayersCount = itsSceneGraph.GetCountOfFreezedSelectedNodes();
            if ( itsUseFavourites ) {
                myRootNodes = itsSceneGraph.GetFavouritesSelected();
            }

            if ( myRootNodes.Count == 0 || myDeprecatedLayersCount != 0 ) {
                return;
            }

            if ( itsGuiDeckItems.GetDeckItemsSelected().Count > 0 ) {
                return;            
            }

            bool anyNoneSimpleFilterActive = false;

            if ( myRootNodes.Count > 1 ) {
                anyNoneSimpleFilterActive = true;
            }

            float generalTransparency=0;
            if (!anyNoneSimpleFilterActive) {
                TTSceneGraphNode myNode = myRootNodes[0];
                ActivateControl( itsSliderTransparencyRectTransform, true, true );
                generalTransparency = myNode.GetAlphaLocal();
                itsSliderTransparency.SetValue( generalTransparency, false );
            } else {
                ActivateControl( itsSliderTransparencyMultiRectTransform, true, true );
                itsSliderTransparencyMulti.RemoveAllValues();
                
                foreach (TTSceneGraphNode myNode in myRootNodes) {
                    float myLocalTransparency = myNode.GetAlphaLocal();
                    itsSliderTransparencyMulti.InitValue( myNode.GetID(), myLocalTransparency );
                    generalTransparency += myLocalTransparency;
                }
            }
        }
    }


    /// <summary>
    /// Always hides the rewind slider first, so every early return leaves it hidden. It is shown
    /// only in paint mode when the first selected root node, or favourite, is a layer that has
    /// content. Resetting it to 1 corresponds to keeping every point in
    /// HandleEventSliderRewindValueChanged.
    /// </summary>
    private void ActivateSlidersRewind() {

        ActivateControl( itsSliderRewindRectTransform, false, false );
        if ( itsData != null && itsData.GetGuiMode() == TTData.eGuiMode.ePaint ) {
            List<TTSceneGraphNode> myRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
            if ( itsUseFavourites ) {
                myRootNodes = itsSceneGraph.GetFavouritesSelected();
            }

            if ( myRootNodes.Count == 0 ) {
                return;
            }

            if ( itsGuiDeckItems.GetDeckItemsSelected().Count > 0 ) {
                return;
            }

            TTSceneGraphLayer mySceneGraphLayer = (myRootNodes[ 0 ] as TTSceneGraphLayer);
            if ( mySceneGraphLayer == null ) {
                return;

            }

            if ( !mySceneGraphLayer.GetHasContent() ) {
                return;
            }

            ActivateControl( itsSliderRewindRectTransform, true, true );
            itsSliderRewind.SetValue( 1, false );
        }
    }

    /// <summary>
    /// Hides all buttons and sliders, then shows only the given control as interactable.
    /// </summary>
    private void DeactivateAllBut( TTGuiControl theControl ) {
        DeactivateAllButtons();
        ActivateControl( theControl, true, true );
    }

    /// <summary>
    /// Defers the rebuild to LateUpdate instead of doing it here. Handlers can therefore call this
    /// freely, several times per frame.
    /// </summary>
    private void UpdateButtonStates() {
        _buttonStateDirty = true;
    }

    /// <summary>
    /// The order matters: every control is hidden and made non-interactable first. The
    /// ActivateButtons methods only switch on what applies, so anything they skip stays off.
    /// </summary>
    void LateUpdate() {
        if ( _buttonStateDirty ) {
            DeactivateAllButtons();
            MakeAllButtonsInteractable( false );
            UpdateButtonStatesDefault();

            _buttonStateDirty = false;
        }
    }

    /// <summary>
    /// Picks the control set from the selection and mode. Favourites, when any are selected, stand
    /// in for the normal selection. Only layers, viewports and empty group nodes are counted as
    /// selected objects. Frozen nodes or an empty selection lead to the placeholder set. One object
    /// picks a set by its kind, and several objects pick a set by which kinds are mixed.
    /// Mode-specific overrides follow, and then the top button layout.
    /// </summary>
    private void UpdateButtonStatesDefault() {
        itsSliderData = null;
        // Without a data store the method stops after the reset in LateUpdate, leaving all
        // controls hidden.
        if ( itsDataStore == null ) {
            return;
        }

        int myFavouriteCount = itsSceneGraph.GetFavouritesSelected().Count;
        itsUseFavourites = false;
        if ( myFavouriteCount != 0 ) {
            itsUseFavourites = true;
        }

        List<TTSceneGraphLayer> mySelectedLayerIDs = itsSceneGraph.GetSceneGraphRootLayersSelected();
        if ( itsUseFavourites ) {
            mySelectedLayerIDs = itsSceneGraph.GetSceneGraphFavouriteLayersSelected();
        }

        List<TTSceneGraphViewport> mySelectedViewportNodes = itsSceneGraph.GetSceneGraphRootViewportsSelected();
        if ( itsUseFavourites ) {
            mySelectedViewportNodes = itsSceneGraph.GetSceneGraphFavouriteViewportsSelected();
        }

        List<TTSceneGraphEmpty> mySelectedGroupNodes = itsSceneGraph.GetSceneGraphRootEmptiesSelected();
        if ( itsUseFavourites ) {
            mySelectedGroupNodes = itsSceneGraph.GetSceneGraphFavouriteEmptiesSelected();
        }

        int mySelectedObjectCount = mySelectedLayerIDs.Count + mySelectedViewportNodes.Count + mySelectedGroupNodes.Count;

        int myFreezedSceneGraphNodesCount = itsSceneGraph.GetCountOfFreezedSelectedNodes();

        bool anyLayerSelected = mySelectedLayerIDs.Count != 0;
        bool anyViewportSelected = mySelectedViewportNodes.Count != 0;
        bool anyGroupSelected = mySelectedGroupNodes.Count != 0;

        // Any frozen selected node also skips both branches below, because each requires a frozen
        // count of zero.
        if ( mySelectedObjectCount == 0 || myFreezedSceneGraphNodesCount > 0 ) {
            MakeAllButtonsInteractable( false );
            ActivateButtonsForNothing();
        }

        if ( mySelectedObjectCount == 1 && myFreezedSceneGraphNodesCount == 0 ) {
            if ( anyLayerSelected ) {
                ActivateButtonsForOneLayer();
            } else if ( anyViewportSelected ) {
                ActivateButtonsForOneViewport();
            } else if ( anyGroupSelected ) {
                ActivateButtonsForOneGroup();
            }
        } else if ( mySelectedObjectCount > 1 && myFreezedSceneGraphNodesCount == 0 ) {
            if ( anyLayerSelected && anyViewportSelected && anyGroupSelected ) {
                ActivateButtonsForLayersViewportsAndGroups();
            } else if ( anyLayerSelected && anyViewportSelected ) {
                ActivateButtonsForLayersViewports();
            } else if ( anyLayerSelected && anyGroupSelected ) {
                ActivateButtonsForLayersGroups();
            } else if ( anyViewportSelected && anyGroupSelected ) {
                ActivateButtonsForViewportGroups();
            } else if ( anyLayerSelected ) {
                ActivateButtonsForLayers();
            } else if ( anyViewportSelected ) {
                ActivateButtonsForViewports();
            } else if ( anyGroupSelected ) {
                ActivateButtonsForGroups();
            }
        }

        ActivateButtonFavourite();

        ActivateSlidersTransparency();

        // In animation mode without favourites, the transparency icon replaces the rewind icon.
        // The edit button's final state is decided here and overrides the earlier per-selection
        // choice.
        if (	
			itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && 
			!itsUseFavourites 
		) {

            itsIconRewind.SetActive( false );
            itsLabelRewindBackground.SetActive( false );

            itsLabelTransparencyBackground.SetActive( TTGlobals.GetSetting( TTSetting.ShowButtonLabels ) );
            itsIconTransparency.SetActive( true );
            // && binds tighter than ||, so this reads as (pointer down and something selected) or
            // any frozen node. In either case edit is shown disabled and group/ungroup are hidden.
            // HandleEventGuiWorkspacePointerUp rebuilds when the last pointer lifts, which clears
            // this state.
            if ( itsGuiWorkspaceTransform.GetPointerCount() > 0 && mySelectedObjectCount > 0 ||
                    myFreezedSceneGraphNodesCount != 0 ) {

                ActivateControl( itsButtonEditLayer, true, false );
                itsButtonGroupNodeds.gameObject.SetActive( false );
                itsButtonUngroupNodes.gameObject.SetActive( false );
            } else {
                // Edit is enabled only for exactly one layer, shown disabled with nothing
                // selected, and hidden for every other selection.
                itsButtonEditLayer.gameObject.SetActive( true );

                if ( mySelectedObjectCount == 1 && anyLayerSelected ) {
                    ActivateControl( itsButtonEditLayer, true, true );
                } else if ( mySelectedObjectCount == 0 ) {
                    ActivateControl( itsButtonEditLayer, true, false );
                } else {
                    itsButtonEditLayer.gameObject.SetActive( false );
                }
            }
        } else if ( itsData.GetGuiMode() == TTData.eGuiMode.ePaint || itsUseFavourites ) {

            if ( !TTGlobals.GetIsPro() ) {
                ActivateControl( itsButtonCut, false, false );
                ActivateControl( itsButtonErasor, true, true );

                ActivateControl( itsButtonAim, false, false );
            } else {
                ActivateControl( itsButtonCut, false, false );
                ActivateControl( itsButtonErasor, true, true );
                ActivateControl( itsButtonAim, true, true );
            }

            itsLabelRewindBackground.SetActive( TTGlobals.GetSetting( TTSetting.ShowButtonLabels ) );
            itsIconRewind.SetActive( true );

            itsLabelTransparencyBackground.SetActive( false );
            itsIconTransparency.SetActive( false );

            itsButtonEditLayer.gameObject.SetActive( false );
            itsButtonGroupNodeds.gameObject.SetActive( false );
            itsButtonUngroupNodes.gameObject.SetActive( false );
            itsButtonDeleteNode.gameObject.SetActive( false );
        }

        // Must run after all visibility changes above, because it reads activeInHierarchy of the
        // edit, group and ungroup buttons.
        UpdateTopButtonsSizes();
    }


    /// <summary>
    /// Calls SetActive only when the state differs. activeInHierarchy is also false under an
    /// inactive parent, so in that case SetActive(true) is still issued. Interactability is always
    /// applied, even to a control that was just hidden.
    /// </summary>
    private void ActivateControl( TTGuiControl theControl, bool theActive, bool theInteractable ) {
        if ( theControl.gameObject.activeInHierarchy != theActive ) {
            theControl.gameObject.SetActive( theActive );
        }
        theControl.SetInteractable( theInteractable );

    }

    /// <summary>
    /// Shows the control only for Pro. Otherwise it is hidden regardless of theActive.
    /// </summary>
    private void ActivateControlExceptInSimpleMode( TTGuiControl theControl, bool theActive, bool theInteractable ) {
        ActivateControl( theControl, TTGlobals.GetIsPro() && theActive, theInteractable );
    }

    /// <summary>
    /// The inverse of ActivateControlExceptInSimpleMode: the control is shown only when not Pro.
    /// </summary>
    private void ActivateControlOnlyInSimpleMode( TTGuiControl theControl, bool theActive, bool theInteractable ) {
        ActivateControl( theControl, !TTGlobals.GetIsPro() && theActive, theInteractable );
    }

    /// <summary>
    /// Hides every action button and both transparency sliders. The rewind slider is handled
    /// separately by ActivateSlidersRewind.
    /// </summary>
    private void DeactivateAllButtons() {
        ActivateControl( itsButtonEditLayer, false, false );
        ActivateControl( itsButtonGroupNodeds, false, false );
        ActivateControl( itsButtonUngroupNodes, false, false );
        ActivateControl( itsButtonDeleteNode, false, false );
        ActivateControl( itsButtonDuplicateNode, false, false );

        ActivateControl( itsButtonErasor, false, false );
        ActivateControl( itsButtonAim, false, false );
        ActivateControl( itsButtonCut, false, false );

        ActivateControl( itsButtonFavouriteTrue, false, false );
        ActivateControl( itsButtonFavouriteFalse, false, false );

        ActivateControl( itsSliderTransparencyRectTransform, false, false );
        ActivateControl( itsSliderTransparencyMultiRectTransform, false, false );
    }

    private void MakeAllButtonsInteractable( bool theInteractable ) {
        itsButtonEditLayer.SetInteractable( theInteractable );
        itsButtonGroupNodeds.SetInteractable( theInteractable );
        itsButtonUngroupNodes.SetInteractable( theInteractable );
        itsButtonDeleteNode.SetInteractable( theInteractable );
        itsButtonDuplicateNode.SetInteractable( theInteractable );

        itsButtonErasor.SetInteractable( theInteractable );
        itsButtonAim.SetInteractable( theInteractable );
        itsButtonCut.SetInteractable( theInteractable );

        itsButtonFavouriteTrue.SetInteractable( theInteractable );
        itsButtonFavouriteFalse.SetInteractable( theInteractable );

        itsSliderTransparencyRectTransform.SetInteractable( theInteractable );
        itsSliderTransparencyMultiRectTransform.SetInteractable( theInteractable );
        itsSliderRewindRectTransform.SetInteractable( theInteractable );
    }

    /// <summary>
    /// With nothing usable selected, duplicate and delete (animation mode), add-favourite and edit
    /// are shown but not interactable. ActivateButtonFavourite and the edit logic later may
    /// override the last two.
    /// </summary>
    private void ActivateButtonsForNothing() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
        }

        ActivateControl( itsButtonFavouriteTrue, true, false );

        ActivateControl( itsButtonEditLayer, true, false );
    }

    /// <summary>
    /// Hidden entirely when the UseFavourites setting is off. Otherwise, in animation mode with no
    /// favourites selected, add is offered unless every selected root node is already a favourite,
    /// in which case remove is offered. An empty selection leaves the all-favourites flag true, so
    /// it gets its own branch that shows add as disabled.
    /// </summary>
    private void ActivateButtonFavourite() {
        if ( TTGlobals.GetSetting( TTSetting.UseFavourites ) ) {
            if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsUseFavourites ) {
                bool allSelectedItemsAreInFavourites = true;

                List<TTSceneGraphNode> myRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
                foreach ( TTSceneGraphNode myRootNode in myRootNodes ) {
                    if ( !myRootNode.GetIsFavourite() ) {
                        allSelectedItemsAreInFavourites = false;
                        break;
                    }
                }

                if ( myRootNodes.Count > 0 ) {
                    ActivateControl( itsButtonFavouriteTrue, !allSelectedItemsAreInFavourites, true );
                    ActivateControl( itsButtonFavouriteFalse, allSelectedItemsAreInFavourites, true );
                } else {
                    ActivateControl( itsButtonFavouriteTrue, true, false );
                    ActivateControl( itsButtonFavouriteFalse, false, false );
                }
            } else {
                ActivateControl( itsButtonFavouriteTrue, true, false );
                ActivateControl( itsButtonFavouriteFalse, false, false );
            }
        } else {
            ActivateControl( itsButtonFavouriteTrue, false, false );
            ActivateControl( itsButtonFavouriteFalse, false, false );
        }


    }
    /// <summary>
    /// Collects, over every selected root node or favourite, the animation nodes in its subtree
    /// that hold at least one animation.
    /// </summary>
    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodesAndChildren() {
        List<TTSceneGraphAnimations> myAnimationNodes = new List<TTSceneGraphAnimations>();

        List<TTSceneGraphNode> mySelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if ( itsUseFavourites ) {
            mySelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        foreach ( TTSceneGraphNode myRootNode in mySelectedRootNodes ) {
            myAnimationNodes.AddRange( GetAnimationNodesInSelectedRootNodeAndChildren( myRootNode ) );
        }

        return myAnimationNodes;
    }

    /// <summary>
    /// Keeps only the selected root nodes whose subtree contains at least one non-empty animation
    /// node.
    /// </summary>
    private List<TTSceneGraphNode> GetSelectedRootNodesWithAnimationsInTree() {
        List<TTSceneGraphNode> myAnimationNodes = new List<TTSceneGraphNode>();

        List<TTSceneGraphNode> mySelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if ( itsUseFavourites ) {
            mySelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        foreach ( TTSceneGraphNode myRootNode in mySelectedRootNodes ) {
            if ( GetAnimationNodesInSelectedRootNodeAndChildren( myRootNode ).Count > 0 ) {
                myAnimationNodes.Add( myRootNode );
            }
        }

        return myAnimationNodes;
    }

    /// <summary>
    /// GetChildrenOfType fills the passed list. The foreach then casts each collected node to
    /// TTSceneGraphAnimations and keeps those with at least one animation.
    /// </summary>
    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodeAndChildren( TTSceneGraphNode theSelectedRootNode ) {
        List<TTSceneGraphAnimations> myAnimationNodes = new List<TTSceneGraphAnimations>();

        List<TTSceneGraphNode> myChildAnimationNodes = new List<TTSceneGraphNode>();
        itsSceneGraph.GetChildrenOfType<TTSceneGraphAnimations>( theSelectedRootNode, myChildAnimationNodes );

        foreach ( TTSceneGraphAnimations myChildAnimationNode in myChildAnimationNodes ) {
            if ( myChildAnimationNode.GetAnimations().Count > 0 ) {
                myAnimationNodes.Add( myChildAnimationNode );
            }
        }

        return myAnimationNodes;
    }

    /// <summary>
    /// Unlike the subtree variants, this looks only at each selected node's own animations node.
    /// </summary>
    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodes() {
        List<TTSceneGraphAnimations> myAnimationNodes = new List<TTSceneGraphAnimations>();

        List<TTSceneGraphNode> mySelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if ( itsUseFavourites ) {
            mySelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        foreach ( TTSceneGraphNode myRootNode in mySelectedRootNodes ) {
            TTSceneGraphAnimations myChildAnimationNode = myRootNode.GetNodeAnimations();
            if ( myChildAnimationNode.GetAnimations().Count > 0 ) {
                myAnimationNodes.Add( myChildAnimationNode );
            }
        }

        return myAnimationNodes;
    }

    /// <summary>
    /// A single group enables ungroup in every mode. Duplicate (Pro only) and delete are enabled
    /// only in animation mode.
    /// </summary>
    private void ActivateButtonsForOneGroup() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, true );
            ActivateControl( itsButtonDeleteNode, true, true );
        }
        ActivateControl( itsButtonUngroupNodes, true, true );

    }
    private void ActivateButtonsForOneLayer() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, true );
            ActivateControl( itsButtonDeleteNode, true, true );
        }
    }

    /// <summary>
    /// A single viewport shows duplicate, delete and edit only as disabled controls.
    /// </summary>
    private void ActivateButtonsForOneViewport() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
            ActivateControl( itsButtonEditLayer, true, false );
        }
    }

    /// <summary>
    /// Any mix containing viewports shows duplicate, delete and edit disabled. Here group is also
    /// disabled.
    /// </summary>
    private void ActivateButtonsForLayersViewportsAndGroups() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
            ActivateControl( itsButtonEditLayer, true, false );
        }

        ActivateControl( itsButtonGroupNodeds, true, false );
    }

    private void ActivateButtonsForLayersViewports() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
            ActivateControl( itsButtonEditLayer, true, false );
        }

        ActivateControl( itsButtonGroupNodeds, true, false );
    }

    /// <summary>
    /// Layers with groups enable duplicate, delete and group.
    /// </summary>
    private void ActivateButtonsForLayersGroups() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, true );
            ActivateControl( itsButtonDeleteNode, true, true );
        }
        ActivateControl( itsButtonGroupNodeds, true, true );
    }

    /// <summary>
    /// Viewports with groups keep the node buttons disabled but leave group interactable.
    /// </summary>
    private void ActivateButtonsForViewportGroups() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
            ActivateControl( itsButtonEditLayer, true, false );
        }

        ActivateControl( itsButtonGroupNodeds, true, true );
    }

    private void ActivateButtonsForLayers() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, true );
            ActivateControl( itsButtonDeleteNode, true, true );
        }

        ActivateControl( itsButtonGroupNodeds, true, true );
    }

    /// <summary>
    /// Viewports alone show every button, including group, as disabled.
    /// </summary>
    private void ActivateButtonsForViewports() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, false );
            ActivateControl( itsButtonDeleteNode, true, false );
            ActivateControl( itsButtonEditLayer, true, false );
        }

        ActivateControl( itsButtonGroupNodeds, true, false );
    }

    private void ActivateButtonsForGroups() {
        if ( itsData.GetGuiMode() == TTData.eGuiMode.eAnimation ) {
            ActivateControlExceptInSimpleMode( itsButtonDuplicateNode, true, true );
            ActivateControl( itsButtonDeleteNode, true, true );
        }

        ActivateControl( itsButtonGroupNodeds, true, true );
    }

    private void HandleEventButtonAssignDisplayReleased( object theObject, PointerEventData theData ) {
        itsPanelTop.CloseAll();
    }

    /// <summary>
    /// Switches to paint mode and then starts editing the selected node, in that order.
    /// </summary>
    private void HandleEventButtonEditLayer( object theObject, PointerEventData theData ) {
        itsData.SetGuiMode( TTData.eGuiMode.ePaint, true );
        itsData.NodeEdit( true );
    }

    /// <summary>
    /// Re-evaluates the rewind slider on touch unless zooming or aiming is active. The rewind
    /// method itself hides the slider outside paint mode.
    /// </summary>
    private void HandleEventGuiWorkspacePointerDown( PointerEventData theData ) {
        if ( !itsData.GetZoomActive() && !itsData.GetAimingActive() ) {
            ActivateSlidersRewind();
        }
    }

    private void HandleEventGuiWorkspacePointerUp( PointerEventData theData ) {
        if ( !itsData.GetZoomActive() && !itsData.GetAimingActive() ) {
            if ( itsData.GetGuiMode() == TTData.eGuiMode.ePaint ) {
                ActivateSlidersRewind( );
            }
        }

        // Lifting the last pointer outside paint mode triggers a rebuild.
        // UpdateButtonStatesDefault disables edit while a pointer is down, so this restores it.
        if ( itsGuiWorkspaceTransform.GetPointerCount() == 0 && itsData.GetGuiMode() != TTData.eGuiMode.ePaint ) {
            UpdateButtonStates();
        }
    }


    private void HandleEventButtonAM_GroupLayersReleased( object theObject, PointerEventData theData ) {
        itsData.GroupSelectedLayers();
        itsPanelTop.CloseAll();
    }

    private void HandleEventButtonAM_UnGroupLayersReleased( object theObject, PointerEventData theData ) {
        itsData.UnGroupSelectedLayers();
        itsPanelTop.CloseAll();
    }

    /// <summary>
    /// Deletion is followed by FinishDeletingNode and then closing the top panel, in that order.
    /// </summary>
    private void HandleEventButtonAM_DeleteLayerReleased( object theObject, PointerEventData theData ) {
        itsData.DeleteNode();
        itsData.FinishDeletingNode();
        itsPanelTop.CloseAll();
    }

    private void HandleEventButtonAM_DuplicateLayerReleased( object theObject, PointerEventData theData ) {
        itsData.DuplicateLayer();
        itsPanelTop.CloseAll();
    }

    private void HandleEventButtonFlip( object theObject, PointerEventData theData ) {
        itsData.FlipNode();
    }

    private void HandleEventButtonAnimationFavoriteTrue( object theObject, PointerEventData theData ) {
        // The selection is copied before iterating, so any change to the scene graph's list while
        // flags are set cannot break the loop. The rebuild flag is set before the data layer is
        // told that favourites changed.
        foreach ( TTSceneGraphNode mySceneGraphNode in new List<TTSceneGraphNode>( itsSceneGraph.GetSceneGraphRootNodesSelected() ) ) {
            mySceneGraphNode.SetIsFavourite( true );
        }

        UpdateButtonStates();
        itsData.ChangeFavourites();
    }

    private void HandleEventButtonAnimationFavoriteFalse( object theObject, PointerEventData theData ) {
        foreach ( TTSceneGraphNode mySceneGraphNode in new List<TTSceneGraphNode>( itsSceneGraph.GetSceneGraphRootNodesSelected() ) ) {
            mySceneGraphNode.SetIsFavourite( false );
        }

        UpdateButtonStates();
        itsData.ChangeFavourites();
    }

    private void HandleEventSliderReleased() {
        itsPanelTop.CloseAll();
    }

    /// <summary>
    /// Uses the same one-versus-many rule as ActivateSlidersTransparency, so the value is read from
    /// the slider that was shown. Each affected node's alpha is set locally and queued for network
    /// sync, and animations are recorded once afterwards.
    /// </summary>
    private void HandleEventSliderTransparencyValueChanged() {
        List<TTSceneGraphNode> myRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if ( itsUseFavourites ) {
            myRootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        bool anyNoneSimpleFilterActive = false;

        if ( myRootNodes.Count > 1 ) {
            anyNoneSimpleFilterActive = true;
        }

        if ( !anyNoneSimpleFilterActive ) {
            float alpha = itsSliderTransparency.GetValue();

            itsData.SetNodeAlpha( myRootNodes[ 0 ].GetID(), alpha );
            itsNetworkClient.EnqueueNodeSyncAlpha( myRootNodes[ 0 ] );
        } else {
            float val = 0;
            foreach (TTSceneGraphNode myRootNode in myRootNodes) {
                float alpha = itsSliderTransparencyMulti.GetValue( myRootNode.GetID() );

                itsData.SetNodeAlpha( myRootNode.GetID(), alpha );
                itsNetworkClient.EnqueueNodeSyncAlpha( myRootNode );

                val += alpha;
            }
        }
        itsAnimationManager.RecordAnimations( false );
    }

    /// <summary>
    /// Maps the slider ratio onto the current layer's point commands, rounding up. Example: 10
    /// commands at 0.35 give ceil(3.5) = 4 points and mark the layer rewound. 1.0 gives 10 points
    /// and clears the mark, and 0 gives 0 points. The new count is applied locally and sent to the
    /// network client.
    /// </summary>
    private void HandleEventSliderRewindValueChanged() {
        float ratio = itsSliderRewind.GetValue();

        TTSceneGraphLayer myLayer = itsSceneGraph.GetSceneGraphLayer( itsData.GetCurrentLayerID() );
        if ( myLayer != null ) {
            int pointCmdCount = itsDataStore.GetPointCommandsForLayer( myLayer.GetID() ).Count;
            int myPointDataIndexTo = Mathf.CeilToInt( pointCmdCount * ratio );
            myLayer.IsRewinded = myPointDataIndexTo < pointCmdCount;
            itsLayerManager.SetLayerPointCount( myLayer.GetID(), myPointDataIndexTo );
            itsNetworkClient.SendLayerSetPointCount( myLayer, myPointDataIndexTo );
        }
    }


    /// <summary>
    /// Pressing and releasing the eraser bracket one erasing action in the data layer.
    /// </summary>
    private void HandleEventButtonEraserPressed( TTGuiButton theButton, PointerEventData theData ) {
        itsData.SetEraserStart();
    }

    private void HandleEventButtonEraserReleased( TTGuiButton theButton, PointerEventData theData ) {
        itsData.SetEraserEnd();
    }

    //################################## 
    //PRO EVENTS
    //################################## 
    protected void HandleEventProChanged() {
        // A Pro status change only alters which controls appear, so a deferred rebuild is enough.
        UpdateButtonStates();
    }

}
