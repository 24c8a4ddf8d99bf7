/*
 * Drives an animation inspector panel that lists the animations of the selected scene graph nodes
 * and turns touch gestures on the panel into animation edits. StartInternal looks up the shared
 * data, scene graph, animation, purchase and network objects and subscribes to their events. Most
 * of those events end in UpdateButtonStates, which refreshes the favourites flag, rebuilds the
 * animation rows and sets which buttons are interactable. Drags, taps and pointer presses then
 * read the current selection through the Get... helpers, change offsets, speeds, pause or
 * manual-control state on the animation nodes, and send each change to other clients through the
 * network client.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiInspectorAnimations : TTGuiButton
{
    /// <summary>
    /// Row limit checked in UpdateAnimationStates; because the check runs after the count is
    /// incremented, up to one more row than this value is created.
    /// </summary>
    private int itsMaxNumberOfAnimationsToDisplay = 10;
    public float itsSensitivityScratch = 2.0f;                  //How fast to animate.
    public float itsSensitivitySpeed = 2.0f;                    //How fast to speed up/down.
    public float itsSensitivityOffset = 1.0f;                   //How fast to change offset.
    /// <summary>
    /// Row objects created from itsGuiAnimationTemplate; UpdateAnimationStates destroys and
    /// recreates them on every rebuild.
    /// </summary>
    private List<TTGuiAnimation> itsGuiAnimations = new List<TTGuiAnimation>();
    /// <summary>
    /// Flat list of every animation under the selected nodes, in the order their rows are built.
    /// </summary>
    private List<TTSceneGraphAnimation> itsAnimations = new List<TTSceneGraphAnimation>();
    private TTData itsData = null;
    private TTSceneGraph itsSceneGraph;
    private TTAnimationManager itsAnimationManager;
    private TTIAPManager itsIAPManager;
    private TTNetworkClient itsNetworkClient;
    /// <summary>
    /// Set from whether any favourites are selected, in UpdatePlayPauseButton and
    /// UpdateButtonStates; the selection getters read the last stored value, so they switch to
    /// favourites only after one of those has run.
    /// </summary>
    private bool itsUseFavourites = false;
    public Sprite itsPatternSpriteShort;
    public Sprite itsPatternSpriteLong;
    public Image itsPatternImage;


    public RectTransform itsPanelAnimations;
    public RectTransform itsAnimationSlots;

    public TTGuiButton itsButtonRecordAnimation;
    public TTGuiButton itsButtonDeleteAnimation;
    public TTGuiButton itsButtonPlayPause;

    public TTGuiAnimation itsGuiAnimationTemplate;

    /// <summary>
    /// Three times the longest animation found in the last rebuild; drags scale their offset
    /// changes by it, and it keeps its old value when a rebuild finds no animations.
    /// </summary>
    float itsMaximumAnimationLength;

	/// <summary>
    /// Function for start.
    /// </summary>
    public override void StartInternal()
    {
        // The scene graph and data references are only assigned here, so every handler below
        // depends on this running before any event fires.
        base.StartInternal();
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += new System.Action<bool>(HandleEventGuiModeChanged);
        itsData.EventFinishDeletingNode += new System.Action(HandleEventFinishDeletingNode);
        itsData.EventSelectEnd += new System.Action(HandleEventSelectEnd);
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += new System.Action<int>(HandleEventSelectionChanged);
        itsSceneGraph.EventFavouriteSelectionChanged += new System.Action(HandleEventFavouriteSelectionChanged);
        itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();
        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();

        itsButtonRecordAnimation.EventPressed += new System.Action<TTGuiButton, UnityEngine.EventSystems.PointerEventData>(HandleEventButtonAnimatePressed);
        itsButtonRecordAnimation.EventReleased += new System.Action<TTGuiButton, UnityEngine.EventSystems.PointerEventData>(HandleEventButtonAnimateReleased);
        itsButtonPlayPause.EventTap += new System.Action<object, PointerEventData>(HandleButtonPlayPauseTapped);
        itsButtonDeleteAnimation.EventTap += new System.Action<object, PointerEventData>(HandleEventButtonDelteAnimationTap);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnEnable can run before StartInternal has assigned the scene graph; the null check skips
        // the refresh until then.
        if (itsSceneGraph != null)
        {
            UpdatePlayPauseButton();
        }
    }

    /// <summary>
    /// Function for update method.
    /// </summary>
    public void UpdateMethod()
    {
        // Forwards the per-frame update to each row; nothing in this class calls it, so the owner
        // must call it for the rows to advance.
        foreach (TTGuiAnimation aGuiAnimation in itsGuiAnimations)
        {
            aGuiAnimation.UpdateMethod();
        }
    }

	protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChanged(arg1, arg2);
        // Only these three settings change the panel's visibility or the deck-dependent size, so
        // other settings are ignored.
        if(arg2 == TTSetting.ShowAnimations || arg2 == TTSetting.ShowDeck || arg2 == TTSetting.IsPro)
        {
			RefreshVisibility();
		}
	}

    private void RefreshVisibility()
    {
        // The panel is hidden in paint mode and shown in every other mode; the size below is
        // computed either way.
        if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsPanelAnimations.gameObject.SetActive(false);
        }
        else
        {
            itsPanelAnimations.gameObject.SetActive(true);
        }

		float deviceWidth = Screen.width;
		float deviceHeight = Screen.height;
		float ratio = deviceWidth / deviceHeight;
		// Scales the reference height by the screen aspect ratio. For example, a 2048 by 1536
		// screen with a reference height of 1536 gives 2048.
		float viewportHeight = itsCanvasScaler.referenceResolution.y * ratio;
		float bottomPadding = 510;
		float topPadding = -1;

        TTGuiPanelDecks decksPanel = KGFAccessor.GetObject<TTGuiPanelDecks>();
        itsPatternImage.sprite = itsPatternSpriteLong;
        if(decksPanel.GetIsPanelDeckOpened())
        {
			// With the deck panel open the top padding grows from -1 to 169 and the shorter
			// pattern sprite is used. In the 2048 example the size drops from 2048 - 510 + 1 =
			// 1539 to 2048 - 510 - 169 = 1369.
			topPadding = 169;
            itsPatternImage.sprite = itsPatternSpriteShort;
		}

		float height = viewportHeight - bottomPadding - topPadding;
		// The computed value is applied as the size measured from the parent's left edge, with
		// zero inset.
		itsPanelAnimations.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, height);
	}

    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);

        // A tap anywhere on the inspector is passed to the play/pause button, so it acts like
        // tapping that button.
        itsButtonPlayPause.OnTap(theData);
        
	}

    public void HandleButtonPlayPauseTapped(object theObject, PointerEventData theData)
    {
        List<TTSceneGraphAnimation> anAnyChannelAnimations = new List<TTSceneGraphAnimation>();
        List<TTSceneGraphAnimations> selectedRootNodesAndChildrenAnimations = GetAnimationNodesInSelectedRootNodesAndChildren();

        foreach (TTSceneGraphAnimations animations in selectedRootNodesAndChildrenAnimations)
        {
            // The button's toggle state has already changed when this runs: toggled means resume
            // every animation node under the selection, untoggled means pause them all.
            if(itsButtonPlayPause.GetToggled())
            {
                itsData.SetAnimationContinue(animations.GetNodeID());
            }
            else
            {
                itsData.SetAnimationPause(animations.GetNodeID());

            }

            // Collects every animation of the affected nodes so one time-sync message covers them
            // all after the pause or continue messages.
            anAnyChannelAnimations.AddRange(animations.GetAnimations());
            
        }

        //Sync with other clients.
        itsNetworkClient.SendAnimationPlayPause(selectedRootNodesAndChildrenAnimations, itsButtonPlayPause.GetToggled());
        itsNetworkClient.SendAnimationsTimeSync(anAnyChannelAnimations);
        // Recomputes the toggle from the nodes' actual pause state, so the button shows "playing"
        // if any node is still running.
        UpdatePlayPauseButton();
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        Vector2 aCurrentPosition = GetNormalizedControlSpacePosition(theData.position);
        Vector2 aPreviousPosition = GetNormalizedControlSpacePosition(theData.position - theData.delta);
        // The sign is flipped so that dragging left gives a positive delta; positions are
        // normalised to the control, so the delta does not depend on screen size.
        float aDeltaX = -(aCurrentPosition.x - aPreviousPosition.x);

        //Animating a layer or layers.
        if (itsPointerIDs.Count == 1)
        {
            aDeltaX *= itsSensitivityScratch;

            List<TTSceneGraphAnimations> animations = GetAnimationNodesInSelectedRootNodesAndChildren();
            List<TTSceneGraphAnimation> anyChannelAnimations = new List<TTSceneGraphAnimation>();

            foreach (TTSceneGraphAnimations animation in animations)
            {
                // Only nodes put into manual control by OnPointerDown are scrubbed. The offset
                // sync still sends the full node list.
                if(animation.GetManualControlEnabled())
                {
                    animation.ModifyAnimationOffsetNormalized(aDeltaX, itsMaximumAnimationLength);
                    anyChannelAnimations.AddRange(animation.GetAnimations());
                }
            }

            
            itsNetworkClient.EnqueueNodeSyncAnimationOffset(animations);
        }
        //Sync speed of selected layer.
        else if (itsPointerIDs.Count == 2)
        {
            aDeltaX *= itsSensitivityScratch;

            // A two-finger drag changes the local speed of the first animations found under each
            // selected root, using the scratch sensitivity rather than the speed sensitivity.
            List<TTSceneGraphAnimation> aSelectedChildLayerAnimations = GetFirstAnimationsInTree();

            foreach (TTSceneGraphAnimation childLayer in aSelectedChildLayerAnimations)
            {
                float newSpeed = childLayer.GetAnimationSpeedLocal();
                newSpeed += aDeltaX;
                childLayer.SetAnimationSpeedLocal(newSpeed);

                itsNetworkClient.EnqueueNodeSyncAnimationSpeed(childLayer);
            }
        }
        //Make all deck items in this deck sync with this deck item.
        else if (itsPointerIDs.Count == 3 && itsIAPManager.GetPurchasedPro())
        {
            aDeltaX *= itsSensitivityOffset;
            aDeltaX /= 3f;
            List<TTSceneGraphAnimations> nodesSelected = GetAnimationNodesInSelectedRootNodes();

            float maxMultiplier = 1;
            // The multiplier falls linearly across the nodes. With 4 nodes the step is 0.25, so
            // the nodes get 1, 0.75, 0.5 and 0.25 of the delta. With no nodes the step would be
            // infinite, but the loop never runs.
            float minMultiplier = maxMultiplier / nodesSelected.Count;
            float multiplier = maxMultiplier;

            foreach (TTSceneGraphAnimations node in nodesSelected)
            {
                node.ModifyAnimationOffsetNormalized(aDeltaX * multiplier, itsMaximumAnimationLength);
                multiplier -= minMultiplier;
            }
            itsNetworkClient.EnqueueNodeSyncAnimationOffset(nodesSelected);
        }
    }



    public void Update()
    {
        // The A key raises the speed of the first animations by 0.5 through the shared data object
        // instead of setting the local speed directly as the two-finger drag does.
        if(Input.GetKeyDown(KeyCode.A))
        {
            List<TTSceneGraphAnimation> aSelectedChildLayerAnimations = GetFirstAnimationsInTree();
            foreach(TTSceneGraphAnimation aChildLayer in aSelectedChildLayerAnimations)
            {
                float aNewSpeed = aChildLayer.GetAnimationSpeedLocal();
                aNewSpeed += 0.5f;

                itsData.SetNodeAnimationSpeed(aChildLayer.GetID(), aNewSpeed);
            }
                
        }
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        //Set this animation to manual control.
        SetManuallyControlAnimationsEnabled(itsPointerIDs.Count == 1);
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        // Lifting any pointer ends manual control for all selected nodes, even if other fingers
        // stay down.
        SetManuallyControlAnimationsEnabled(false);
    }

    private void SetManuallyControlAnimationsEnabled(bool enable)
    {
        List<TTSceneGraphAnimations> animations = GetAnimationNodesInSelectedRootNodesAndChildren();
        List<TTSceneGraphAnimation> anyChannelAnimations = new List<TTSceneGraphAnimation>();

        foreach (TTSceneGraphAnimations animation in animations)
        {
            animation.SetManualControlEnabled(enable);
            anyChannelAnimations.AddRange(animation.GetAnimations());
        }

        // Other clients receive the new manual-control flags and a time sync for every affected
        // animation, so their playback lines up with the local state.
        itsNetworkClient.SendAnimationManualControl(animations);
        itsNetworkClient.SendAnimationsTimeSync(anyChannelAnimations);
    }

    /// <summary>
    /// Returns the animation nodes below one root that hold at least one animation; nodes with an
    /// empty animation list are skipped.
    /// </summary>
    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodeAndChildren(TTSceneGraphNode selectedRootNode)
    {
        List<TTSceneGraphAnimations> anAnimationNodes = new List<TTSceneGraphAnimations>();
        List<TTSceneGraphNode> aSceneGraphNodes = new List<TTSceneGraphNode>();
        //Recursive search in children only.
        itsSceneGraph.GetChildrenOfType<TTSceneGraphAnimations>(selectedRootNode, aSceneGraphNodes);

        foreach (TTSceneGraphAnimations n in aSceneGraphNodes)
        {
            if (n.GetAnimations().Count == 0)
            {
                continue;
            }
            anAnimationNodes.Add(n);
        }

        return anAnimationNodes;
    }

    private List<TTSceneGraphAnimation> GetFirstAnimationsInTree()
    {
        List<TTSceneGraphAnimation> someAnimationNodes = new List<TTSceneGraphAnimation>();
        // Selected root nodes are the default; when the favourites flag is set, the selected
        // favourites replace them.
        List<TTSceneGraphNode> someSceneGraphNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if(itsUseFavourites)
        {
            someSceneGraphNodes = itsSceneGraph.GetFavouritesSelected();
        }

        //Recursive search in children only.
        foreach (TTSceneGraphNode aRootNode in someSceneGraphNodes)
        {
            // Each root appends its results to the same list, so the result covers all roots in
            // selection order.
            aRootNode.GetFirstAnimationsInTree(someAnimationNodes);
        }

        return someAnimationNodes;
    }

    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodesAndChildren()
    {
        List<TTSceneGraphAnimations> anAnimationNodes = new List<TTSceneGraphAnimations>();
        List<TTSceneGraphNode> someRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if(itsUseFavourites)
        {
            someRootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        //Recursive search in children only.
        foreach(TTSceneGraphNode aRootNode in someRootNodes)
        {
            anAnimationNodes.AddRange(GetAnimationNodesInSelectedRootNodeAndChildren(aRootNode));
        }

        return anAnimationNodes;
    }

    /// <summary>
    /// Unlike the children search, this uses only each root's own animation node and skips roots
    /// whose animation list is empty.
    /// </summary>
    private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodes()
    {
        List<TTSceneGraphAnimations> animationNodes = new List<TTSceneGraphAnimations>();
        List<TTSceneGraphNode> rootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();

        if(itsUseFavourites)
        {
            rootNodes = itsSceneGraph.GetFavouritesSelected();
        }

        foreach(TTSceneGraphNode rootNode in rootNodes)
        {
            TTSceneGraphAnimations animation = rootNode.GetNodeAnimations();
            if(animation.GetAnimations().Count == 0)
            {
                continue;
            }
            animationNodes.Add(animation);
        }

        return animationNodes;
    }

    private void UpdatePlayPauseButton()
    {

        int favNodeCount = itsSceneGraph.GetFavouritesSelected().Count;
        itsUseFavourites = false;
        // This refresh of the favourites flag has to happen before the selection getters below,
        // because they read it.
        if (favNodeCount != 0)
        {
            itsUseFavourites = true;
        }

        // Outside animation mode only the favourites flag is refreshed; interactable and toggle
        // states are left unchanged.
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            bool paused = true;
            List<TTSceneGraphAnimations> animations = GetAnimationNodesInSelectedRootNodesAndChildren();
            if (animations.Count == 0)
            {
                // With no animations to control, both the play/pause button and the inspector
                // itself are disabled so that drags and taps do nothing.
                itsButtonPlayPause.SetInteractable(false);
                SetInteractable(false);
                return;
            }
            SetInteractable(true);
            itsButtonPlayPause.SetInteractable(true);
            foreach(TTSceneGraphAnimations animation in animations)
            {
                // A single running node is enough to show the button as playing; it shows paused
                // only if every node is paused.
                if(animation.GetIsPaused() == false)
                {
                    paused = false;
                    break;
                }
            }

            if(paused == true)
            {
                itsButtonPlayPause.SetToggled(false);
            }
            else
            {
                itsButtonPlayPause.SetToggled(true);
            }
        }
    }



    private void UpdateButtonStates()
    {
        // UpdatePlayPauseButton runs first so the favourites flag is current before
        // UpdateAnimationStates rebuilds the rows from the selection. The interactable calls below
        // then override the inspector's own state set there.
        UpdatePlayPauseButton();
        UpdateAnimationStates();
        int favNodeCount = itsSceneGraph.GetFavouritesSelected().Count;
        itsUseFavourites = false;
        if (favNodeCount != 0)
        {
            itsUseFavourites = true;
        }

        List<TTSceneGraphLayer> someRootLayers = itsSceneGraph.GetSceneGraphRootLayersSelected();
        if (itsUseFavourites)
        {
            someRootLayers = itsSceneGraph.GetSceneGraphFavouriteLayersSelected();
        }

        List<TTSceneGraphViewport> someRootViewports = itsSceneGraph.GetSceneGraphRootViewportsSelected();
        if(itsUseFavourites)
        {
            someRootViewports = itsSceneGraph.GetSceneGraphFavouriteViewportsSelected();
        }

        List<TTSceneGraphEmpty> someRootEmpties = itsSceneGraph.GetSceneGraphRootEmptiesSelected();
        if(itsUseFavourites)
        {
            someRootEmpties = itsSceneGraph.GetSceneGraphFavouriteEmptiesSelected();
        }

        // With no selected layer, viewport or empty, all three controls are disabled.
        if (someRootLayers.Count + someRootViewports.Count + someRootEmpties.Count == 0)
        {
            itsButtonRecordAnimation.SetInteractable(false);
            SetInteractable(false);
            itsButtonDeleteAnimation.SetInteractable(false);
            return;
        }

        // Recording, deleting and gestures are disabled while working with favourites. Otherwise
        // the inspector and delete button are enabled only when a selected root has its own
        // animations.
        itsButtonRecordAnimation.SetInteractable(!itsUseFavourites);

        if (GetAnimationNodesInSelectedRootNodes().Count != 0)
        {
            SetInteractable(!itsUseFavourites);
            itsButtonDeleteAnimation.SetInteractable(!itsUseFavourites);
        }
        else
        {
            SetInteractable(false);
            itsButtonDeleteAnimation.SetInteractable(false);
        }
    }

    private void UpdateAnimationStates()
    {
        foreach (TTGuiAnimation animation in itsGuiAnimations)
        {
            // Old rows are destroyed before the lists are cleared, so no row survives a rebuild.
            GameObject.Destroy(animation.gameObject);
        }
        itsGuiAnimations.Clear();
        itsAnimations.Clear();

        List<TTSceneGraphAnimations> selectedNodes = GetAnimationNodesInSelectedRootNodesAndChildren();
        if (selectedNodes.Count != 0)
        {
            itsMaximumAnimationLength = 0;
            foreach (TTSceneGraphAnimations animationNode in selectedNodes)
            {
                foreach (TTSceneGraphAnimation animation in animationNode.GetAnimations())
                {
                    itsAnimations.Add(animation);

                    if (animation.GetAnimationLength() > itsMaximumAnimationLength)
                    {
                        itsMaximumAnimationLength = animation.GetAnimationLength();
                    }
                }

            }

            //Increase Maximum Length Of Timeline.
            itsMaximumAnimationLength *= 3;

            int count = 0;
            foreach (TTSceneGraphAnimation animation in itsAnimations)
            {
                TTGuiAnimation guiAnimation = GameObject.Instantiate(itsGuiAnimationTemplate);
                guiAnimation.StartInternal();
                guiAnimation.gameObject.SetActive(true);
                guiAnimation.transform.SetParent(itsAnimationSlots);
                guiAnimation.transform.localPosition = Vector3.zero;
                guiAnimation.transform.localRotation = Quaternion.identity;
                guiAnimation.transform.localScale = Vector3.one;
                
                var aPadding = 2.0f;
                guiAnimation.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aPadding, GetRectTransform().rect.width - (aPadding * 2));
                guiAnimation.SetAnimation(animation, itsMaximumAnimationLength);
                itsGuiAnimations.Add(guiAnimation);
                count++;
                // Because the check runs after the increment, with a limit of 10 the loop stops
                // once the eleventh row has been added.
                if (count > itsMaxNumberOfAnimationsToDisplay)
                {
                    break;
                }
            }
        }

        //Set Inspector slot sizes.
        float anItemHeight = GetRectTransform().rect.height / itsGuiAnimations.Count;
        float aYOffset = 0;
        float aCellPadding = 0;
        float anItemHeightCell = anItemHeight - aCellPadding;
        // Keeps a row height of at least 1 when the division gives exactly zero.
        if(anItemHeightCell == 0)
        {
            anItemHeightCell = 1;
        }

        //If there is only one animation...
        if (itsGuiAnimations.Count == 1)
        {
            // A single row gets half the height and is centred. For example, with a height of 400
            // the row is 200 tall and starts 100 from the bottom.
            anItemHeightCell = GetRectTransform().rect.height / 2f;
            aYOffset = anItemHeightCell / 2;
        }
        
        //Add sizes of each inspector slots.
        foreach (TTGuiAnimation guiAnimation in itsGuiAnimations)
        {
            guiAnimation.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, aYOffset, anItemHeightCell);
            guiAnimation.AdjustHeight();
            // Rows stack upward from the bottom at full share steps. With a height of 400 and 4
            // rows, the offsets are 0, 100, 200 and 300.
            aYOffset += anItemHeight;
        }
    }

    private void HandleEventButtonAnimatePressed(TTGuiButton theButton, PointerEventData theData)
    {
        // Holding the record button with two pointers chooses linear recording; any other count
        // chooses normal recording.
        if (itsButtonRecordAnimation.GetPointerCount() == 2)
        {
            itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecordingLinear);
        }
        else
        {
            itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecording);
        }
    }

    private void HandleEventButtonAnimateReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Recording stops only when the last pointer leaves the button. The buttons are refreshed
        // on every release so new animations show up.
        if (itsButtonRecordAnimation.GetPointerCount() == 0)
        {
            itsAnimationManager.RecordAnimations(false);
            itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eNone);
        }
        UpdateButtonStates();
    }

    private void HandleEventButtonDelteAnimationTap(object theObject, PointerEventData theData)
    {
        // After deleting, the rebuild removes the deleted animation's row and re-checks whether
        // delete is still available.
        itsAnimationManager.DeleteLastAnimation();
        UpdateButtonStates();
    }

    private void HandleEventFinishDeletingNode()
    {
        UpdateButtonStates();
    }

    private void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }

    protected override void HandleEventSettingsChange(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChange(arg1, arg2);
        // Only the favourites setting changes which nodes the getters use, so only it triggers a
        // rebuild.
        if(arg2 == TTSetting.UseFavourites)
        {
            UpdateButtonStates();
        }
    }

    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        // The mode's bool argument is not used; a mode change both rebuilds the button states and
        // re-applies paint-mode visibility and sizing.
        UpdateButtonStates();
        RefreshVisibility();
    }

    private void HandleEventSelectionChanged(int theNumberOfSelectedObjects)
    {
        // The count argument is ignored; the selection is read again from the scene graph during
        // the rebuild.
        UpdateButtonStates();
    }

    private void HandleEventFavouriteSelectionChanged()
    {
        UpdateButtonStates();
    }
}
