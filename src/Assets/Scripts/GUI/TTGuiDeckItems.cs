/*
 * Shows a deck's items as a vertical list of buttons inside a scroll view, tracks which of them
 * are selected, and lets the user drag one out to reorder it or drop it into the scene.
 * OpenDeckItems or RefreshButtons rebuild the buttons from a list of deck items, and pointer
 * handlers select a button on release. Once a drag leaves the control, a half-transparent clone
 * follows the pointer; while it exists, Update auto-scrolls near the top and bottom areas and
 * OnDrag shows an insert line. OnPointerUp then raises EventChangeDeckitemOrder, inserts the item
 * at the drop point, or discards the clone. Deck selection is kept exclusive with the scene graph
 * selection: a scene selection change clears it, and selecting a deck item deselects scene nodes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class TTGuiDeckItems : TTGuiButton
{
    /// <summary>
    /// Raised on a drop inside the list with the dragged item's order and a target order, which is
    /// the order of the item to insert before, or the item count plus one when none is found.
    /// </summary>
    public Action<int, int> EventChangeDeckitemOrder;
    public RectTransform itsScrollStarterTop = null;
    public RectTransform itsScrollStarterBottom = null;
    public RectTransform itsLineInsertPosition = null;
    public TTGuiButton itsButtonSelectBasic = null;
    public TTGuiButton itsButtonSelect = null;

    /// <summary>
    /// One GUI button per shown deck item, in the order they were laid out from the bottom edge
    /// upward; RefreshButtons rebuilds it completely.
    /// </summary>
    private List<TTGuiDeckItem> itsDeckItems = new List<TTGuiDeckItem>();
    /// <summary>
    /// Currently toggled buttons, a subset of itsDeckItems; emptied whenever the list is rebuilt.
    /// </summary>
    private List<TTGuiDeckItem> itsDeckItemsSelected = new List<TTGuiDeckItem>();
    private TTData itsData = null;
    private TTSceneGraph itsSceneGraph = null;
    private TTGuiWorkspaceDraw itsWorkspaceDraw = null;
    public TTGuiDeckItem itsDeckItemTemplate = null;
    public TTGuiControl itsRectTransformScrollviewContent = null;
    public TTGuiScrollRect itsScrollRect = null;
    private TTGUI itsTTGui = null;
    /// <summary>
    /// Button under the pointer at the last pointer down, or null; it is the source for the drag
    /// clone and the item moved or inserted on release.
    /// </summary>
    private TTGuiDeckItem itsSelectedDeckItem = null;
    /// <summary>
    /// Drag clone; non-null only from the moment a drag leaves the control until the pointer
    /// release handles it.
    /// </summary>
    private TTGuiDeckItem itsClone = null;
    /// <summary>
    /// Last pointer position of the clone, read by Update for auto-scrolling.
    /// </summary>
    private Vector2 itsClonePositionInScreenSpace;
    public RectTransform itsDropZone = null;
    /// <summary>
    /// Set by GetInsertLineInset during a drag; null when the pointer is below the midpoint of the
    /// first button.
    /// </summary>
    private TTGuiDeckItem itsDeckItemToInsertBefore = null;

    private TTIAPManager itsIapManager = null;


    /// <summary>
    /// Looks up shared objects and subscribes to selection and touch-count events; must run before
    /// RefreshButtons or any pointer handling, which use these references.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();
        itsData = KGFAccessor.GetObject<TTData>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsWorkspaceDraw = KGFAccessor.GetObject<TTGuiWorkspaceDraw>();
        itsWorkspaceDraw.EventTouchCountChanged += HandleEventTouchCountChanged;
        itsIapManager = KGFAccessor.GetObject<TTIAPManager>();
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsLineInsertPosition.gameObject.SetActive(false);
    }


    private void Update()
    {
        //to simulate a dragging movement, the pointer is resting within the scroller area, to make it really intituive 
        //I have added a 'sensitive' area on the top and the bottom instead of only having effect at the screen borders.
        if(itsClone != null)
        {
            // Units of normalized scroll position per second, so resting one second in the top
            // area moves the position from 0.2 to 0.7, for example.
            float theScrollingSpeed = 0.5f;
            if(RectTransformUtility.RectangleContainsScreenPoint(itsScrollStarterTop, itsClonePositionInScreenSpace))
            {
                Debug.LogWarning("Yes");
                itsScrollRect.verticalNormalizedPosition += Time.deltaTime * theScrollingSpeed;
            }
            else if(RectTransformUtility.RectangleContainsScreenPoint(itsScrollStarterBottom, itsClonePositionInScreenSpace))
            {
                Debug.LogWarning("Yes 2");
                itsScrollRect.verticalNormalizedPosition -= Time.deltaTime * theScrollingSpeed;
            }
            // Keeps the scroll position inside 0..1 after this frame's step.
            itsScrollRect.verticalNormalizedPosition = Mathf.Clamp(itsScrollRect.verticalNormalizedPosition, 0, 1);
        }
    }


    /// <summary>
    /// Rebuilds every button from theListOfDeckItems; with theKeepPosition the previous scroll
    /// position is restored after the content has been resized.
    /// </summary>
    public void RefreshButtons(List<TTDeckItem> theListOfDeckItems, bool theKeepPosition = false)
    {
        // Read before anything is destroyed or resized, because resizing the content can move the
        // scroll position.
        float theIncomingVerticalNormalizedPositon = itsScrollRect.verticalNormalizedPosition;

        foreach (TTGuiDeckItem guiDeckItem in itsDeckItems)
        {
            // Each button is removed from the not-to-lock lists before it is destroyed, so those
            // lists keep no destroyed controls.
            if (itsButtonToNotLock.Contains(guiDeckItem))
            {
                itsButtonToNotLock.Remove(guiDeckItem);
                itsButtonSelect.GetControlsNotToLock().Remove(guiDeckItem);
                itsButtonSelectBasic.GetControlsNotToLock().Remove(guiDeckItem);
            }
            GameObject.Destroy(guiDeckItem.gameObject);
        }
        itsDeckItems.Clear();

        // A null list leaves the view empty without resizing the content or clearing the
        // selection.
        if(theListOfDeckItems == null)
        {
            return;
        }

        //theSpace is the what kind of space is between the rows
        float theSpace = 0;

        // Items are stacked from the bottom edge and the inset grows by one item height per item,
        // so with height 80 the third item sits at inset 160.
        float theInset = theSpace;

        //theHeight is the width because rectangle is turned
        float theHeight = itsDeckItemTemplate.GetComponent<RectTransform>().rect.width;

        int theItemCount = 0;



        // Evaluated once, so the cutoff at ten items below matches the content height chosen
        // afterwards.
        bool theShouldRestrictDeckItems = ShouldRestrictDeckItems(theListOfDeckItems);

        // Laid out bottom-up, so the last entry of the list ends up topmost.
        foreach (TTDeckItem theDeckItem in theListOfDeckItems)
        {   
            TTGuiDeckItem theGuiDeckItem = GameObject.Instantiate<TTGuiDeckItem>(itsDeckItemTemplate);
            theGuiDeckItem.StartInternal();
            theGuiDeckItem.gameObject.SetActive(true);
            theGuiDeckItem.SetScrollRect(itsScrollRect);
            theGuiDeckItem.SetDeckItem(theDeckItem);


            RectTransform theRectTransform = theGuiDeckItem.gameObject.GetComponent<RectTransform>();
            theRectTransform.SetParent(itsRectTransformScrollviewContent.GetRectTransform(), false);
            theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, theInset, theHeight);

            KGFUtility.SetScaleRecursively(theRectTransform, Vector3.one);
            KGFUtility.SetLPZ((theRectTransform), 0);

            itsDeckItems.Add(theGuiDeckItem);

            theItemCount++;
            theInset += theHeight + theSpace;

            // Added to this control's not-to-lock list and to those of both select buttons; the
            // next rebuild removes it again.
            itsButtonToNotLock.Add(theGuiDeckItem);
            itsButtonSelect.GetControlsNotToLock().Add(theGuiDeckItem);
            itsButtonSelectBasic.GetControlsNotToLock().Add(theGuiDeckItem);

            if(theShouldRestrictDeckItems && theItemCount == 10)
            {
                break;
            }
        }

        // Example with item height 80 and zero spacing: a restricted list is 800 high, and an
        // unrestricted list of 15 items is 1200 high.
        float theRestrictedAmountHeight = 10 * theHeight + (11) * theSpace;
        float theTotalHeight = theListOfDeckItems.Count * theHeight + (theListOfDeckItems.Count + 1) * theSpace;
        float theFinalHeight = theShouldRestrictDeckItems ? theRestrictedAmountHeight : theTotalHeight;


        // Content taller than this control is sized to the items so it can scroll; otherwise it is
        // sized to a viewport derived from the canvas reference height.
        if(theFinalHeight > GetRectTransform().rect.height)
        {
            itsRectTransformScrollviewContent.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, theFinalHeight);
        }
        else
        {
            // Example: a reference height of 1920 gives a viewport of 1580 with both insets, or
            // 1750 when the IsPro setting is off and the top inset becomes 0.
            float theReferenceResolution = itsCanvasScaler.referenceResolution.y;
            float theBottomInset = 170;
            float theTopInset = 170;

            bool theDialogCloseButtonEnable = TTGlobals.GetSetting(TTSetting.IsPro);
            if (!theDialogCloseButtonEnable)
            {
                theTopInset = 0;
            }
            float theHeightOfViewport = theReferenceResolution - theTopInset - theBottomInset;


            itsRectTransformScrollviewContent.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, theTopInset, theHeightOfViewport);
        }
        // Also notifies the data through ChangeDeckItems, since the rebuilt buttons start
        // untoggled.
        DeselectAllDeckItems();
        
        // Restored last, once the content size is final.
        if(theKeepPosition)
        {
            itsScrollRect.verticalNormalizedPosition = theIncomingVerticalNormalizedPositon;
        }
    }


    /// <summary>
    /// True only when Pro is not purchased, the first item's deck reports IsMyDeck, and the list
    /// holds more than ten items. The first item's deck stands for the whole list, and an empty
    /// list gives false.
    /// </summary>
    private bool ShouldRestrictDeckItems(List<TTDeckItem> theListOfDeckItems)
    {
        bool theShouldRestrictDeckItems = false;
        if(!itsIapManager.GetPurchasedPro())
        {
            int theAmountOfDeckItems = theListOfDeckItems.Count;
            
            TTDeck theDeck = theAmountOfDeckItems > 0 ? theListOfDeckItems[0].GetDeck() : null;


            if(theAmountOfDeckItems > 0 && theDeck != null)
            {
                theShouldRestrictDeckItems = theDeck.IsMyDeck && theAmountOfDeckItems > 10;
            }
        }
        return theShouldRestrictDeckItems; 
    }


    /// <summary>
    /// Untoggles every button, empties the selection and notifies the data through ChangeDeckItems.
    /// </summary>
    private void DeselectAllDeckItems()
    {
        foreach(TTGuiDeckItem theDeckItem in itsDeckItems)
        {
            theDeckItem.SetToggled(false);
        }
        itsDeckItemsSelected.Clear();
        itsData.ChangeDeckItems();
    }


    /// <summary>
    /// A change in the workspace touch count clears a non-empty deck selection; an empty selection
    /// is left alone, without a further ChangeDeckItems call.
    /// </summary>
    private void HandleEventTouchCountChanged(int theTouchCount)
    {
        if (itsDeckItemsSelected.Count != 0)
        {
            DeselectAllDeckItems();
        }
    }


    /// <summary>
    /// Any scene graph selection change clears the deck selection, keeping the two selections
    /// exclusive.
    /// </summary>
    private void HandleEventSelectionChanged(int theCount)
    {
        DeselectAllDeckItems();
    }


    /// <summary>
    /// Toggles the released button. Outside the data's select mode, all other buttons are untoggled
    /// first, so only one stays selected.
    /// </summary>
    private void HandleEventDeckItemReleased(TTGuiDeckItem theGuiDeckItem)
    {
        if (!itsData.GetSelectActive())
        {
            foreach (TTGuiDeckItem theDeckItem in itsDeckItems)
            {
                if (theDeckItem != theGuiDeckItem)
                {
                    theDeckItem.SetToggled(false);
                }
            }
            itsDeckItemsSelected.Clear();
        }
        // After the single-select clearing above, Remove does nothing because the list is already
        // empty.
        if (theGuiDeckItem.GetToggled())
        {
            theGuiDeckItem.SetToggled(false);
            itsDeckItemsSelected.Remove(theGuiDeckItem);
        }
        else
        {
            // The scene graph selection is cleared before this button is toggled. If
            // SelectionChanged raises EventSelectionChanged, HandleEventSelectionChanged empties
            // the deck selection at this point, and toggling afterwards keeps this button
            // selected.
            itsSceneGraph.DeselectNodesSelected();
            itsSceneGraph.SelectionChanged();

            theGuiDeckItem.SetToggled(true);
            itsDeckItemsSelected.Add(theGuiDeckItem);
        }
        // Notifies the data of the new selection in both branches.
        itsData.ChangeDeckItems();
    }


    public void ScrollToTop()
    {
        // 1 is the top end of a vertical scroll rect's normalized position.
        itsScrollRect.verticalNormalizedPosition = 1;
    }


    /// <summary>
    /// Reverses a copy of the deck's items so the deck's first item is laid out topmost; a null
    /// deck logs an error and leaves the list unchanged.
    /// </summary>
    public void OpenDeckItems(TTDeck theSelectedDeck, bool theKeepPosition = false)
    {
        if (theSelectedDeck != null)
        {
            // The new list keeps Reverse from reordering the sequence returned by the deck.
            var theDeckItemList = new List<TTDeckItem>(theSelectedDeck.GetDeckItems());
            theDeckItemList.Reverse();

            RefreshButtons(theDeckItemList, theKeepPosition);
        }
        else
        {
            Debug.LogError("Selected Deck is null");
        }
    }


    /// <summary>
    /// Remembers the button under the pointer; when buttons overlap, the last one in itsDeckItems
    /// wins, and no button leaves it null.
    /// </summary>
    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        itsSelectedDeckItem = null;
        foreach (TTGuiDeckItem theDeckItem in itsDeckItems)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(theDeckItem.GetRectTransform(), theData.position))
            {
                itsSelectedDeckItem = theDeckItem;
            }
        }
    }


    /// <summary>
    /// Tests two probe points offset along x by half an item height, converted from
    /// reference-resolution units to screen pixels, and either point inside this control counts.
    /// Example: item height 100, reference height 1000 and a 2000-pixel screen give 200 pixels, so
    /// the probes lie 100 pixels on each side.
    /// </summary>
    private bool GetElementInsideScrollview(PointerEventData theData)
    {
        float theHeight = itsDeckItemTemplate.GetComponent<RectTransform>().rect.width;

        Vector2 upper = theData.position;
        Vector2 lower = theData.position;

        float insetAsScreenSize = theHeight / itsCanvasScaler.referenceResolution.y * Screen.height;

        upper.x += insetAsScreenSize / 2;
        lower.x -= insetAsScreenSize / 2;

        bool areInside = RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), lower) ||
                         RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), upper);

        if (areInside)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// A release selects a touched button or clears the selection. If a drag clone exists, its drop
    /// location then decides between reordering, inserting into the scene, or discarding.
    /// </summary>
    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);
        // The insert line is shown only during a drag.
        itsLineInsertPosition.gameObject.SetActive(false);
        bool theTouchedOnDeckItem = false;
        foreach (TTGuiDeckItem theDeckItem in itsDeckItems)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(theDeckItem.GetRectTransform(), theData.position))
            {
                HandleEventDeckItemReleased(theDeckItem);
                theTouchedOnDeckItem = true;
            }
        }

        if(!theTouchedOnDeckItem)
        {
            DeselectAllDeckItems();
        }


        // Checked against the release point before the clone is handled.
        bool theTouchedInDropZone = RectTransformUtility.RectangleContainsScreenPoint(itsDropZone, theData.position);
        if (itsClone != null)
        {
            if(GetElementInsideScrollview(theData))
            {
                //inside scrollview
                TTDeckItem theDeckItem = itsSelectedDeckItem.GetDeckItem();
                if(EventChangeDeckitemOrder != null)
                {
                    // Default target when no insert-before button was found, that is, a drop below
                    // the first button's midpoint.
                    int theRangeMax = itsDeckItems.Count + 1;

                    if(itsDeckItemToInsertBefore != null)
                    {
                        theRangeMax = itsDeckItemToInsertBefore.GetDeckItem().GetOrder();
                    }

                    EventChangeDeckitemOrder.Invoke(theDeckItem.GetOrder(),theRangeMax);
                    Destroy(itsClone.gameObject);
                    itsClone = null;

                    DeselectAllDeckItems();
                }
            }
            else if (theTouchedInDropZone)
            {
                // The release point is converted to a world point with the graphics camera and
                // used as the insertion position.
                Vector3 theScreenOffset = KGFAccessor.GetObject<TTCameraManager>().GetCameraGraphics().GetCamera().ScreenToWorldPoint(theData.position);

                itsSelectedDeckItem.GetDeckItem().Select(theScreenOffset, TTDataStore.eLoadType.eInsertAtPosition);
                Destroy(itsClone.gameObject);
                itsClone = null;
            }
            else
            {
                //outside of scrollview and dropzone
                Destroy(itsClone.gameObject);
                itsClone = null;

                DeselectAllDeckItems();
            }
        }
        // Re-enables the scroll rect that CreateClone disabled for the drag.
        gameObject.GetComponent<TTGuiScrollRect>().enabled = true;
    }


    /// <summary>
    /// Maps a position in content units, measured from the bottom, to the inset of the insert line.
    /// It snaps to the boundary above the last button whose midpoint the position passes, and that
    /// button becomes itsDeckItemToInsertBefore. Example with height 100 and position 230:
    /// midpoints 50 and 150 are passed but 250 is not, so the inset is 200 and the button at index
    /// 1 is chosen.
    /// </summary>
    private float GetInsertLineInset(float thePosition)
    {
        float theHeight = itsDeckItemTemplate.GetComponent<RectTransform>().rect.width;
        int  theItemCount = itsDeckItems.Count;
        float theInset = 0;
        itsDeckItemToInsertBefore = null;
        for (int i = 0; i < theItemCount; i++)
        {
            if(thePosition > (i+1) * theHeight - (theHeight/2))
            {
                theInset = (i+1) * theHeight;
                itsDeckItemToInsertBefore = itsDeckItems[i];
            }
        }
        return theInset;
    }


    /// <summary>
    /// During a drag, shows the insert line while the clone is over the list, creates the clone
    /// once the pointer leaves this control, and moves the clone to the pointer.
    /// </summary>
    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);
        if(itsClone != null && GetElementInsideScrollview(theData) && itsDeckItems.Count != 0)
        {
            //inside scrollview

            itsLineInsertPosition.gameObject.SetActive(true);
            Vector2 thePosition = theData.position;

            var normalizeScreenSpace = GetNormalizedControlSpacePosition(thePosition);
            // Flips the normalized y and scales it to the control height; subtracting the
            // content's scroll offset below turns it into a position in content units.
            var cloneSpace = (1.0f - normalizeScreenSpace.y) * GetRectTransform().rect.height;


            var scrollViewContentCurrentOffset = Mathf.Abs(itsRectTransformScrollviewContent.GetRectTransform().anchoredPosition.y) - itsRectTransformScrollviewContent.GetRectTransform().rect.height;

            var normalizedSpace = cloneSpace - scrollViewContentCurrentOffset;

            var inset = GetInsertLineInset(normalizedSpace);

            // The line is 2 units tall and placed at the snapped inset from its parent's bottom
            // edge.
            itsLineInsertPosition.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, inset, 2);
        }
        else
        {
            itsLineInsertPosition.gameObject.SetActive(false);
        }

        // A clone is created only after the pointer has left this control, and only when a button
        // was under the pointer at pointer down; CreateClone ignores further calls while a clone
        // exists.
        if (!RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), theData.position))
        {
            if (itsSelectedDeckItem != null)
            {
                CreateClone(itsSelectedDeckItem);
            }
        }
        if (itsClone != null)
        {
            Vector3 theGuiPosition = TransformPointToGui(theData.position);
            itsClone.transform.position = theGuiPosition;
            KGFUtility.SetLPZ(itsClone.GetRectTransform(), 0);
            // Stored for Update's auto-scrolling.
            itsClonePositionInScreenSpace = theData.position;
        }
    }


    /// <summary>
    /// Converts a screen point into canvas-local coordinates with no camera, then into world space
    /// through the canvas transform, so it can be assigned to a transform's position.
    /// </summary>
    private Vector2 TransformPointToGui(Vector2 thePoint)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(itsTTGui.GetCanvas().GetComponent<RectTransform>(), thePoint, null, out localPoint);
        localPoint = itsTTGui.GetCanvas().transform.TransformPoint(localPoint);
        return localPoint;
    }


    /// <summary>
    /// Builds the drag clone from the template once per drag and disables the scroll rect so the
    /// drag does not also scroll the list.
    /// </summary>
    private void CreateClone(TTGuiDeckItem theDeckItem)
    {
        if (itsClone == null)
        {
            gameObject.GetComponent<TTGuiScrollRect>().enabled = false;
            itsClone = GameObject.Instantiate(itsDeckItemTemplate);
            // Parenting to the source button first lets the edge insets below align the clone's
            // top-left corner with that button.
            itsClone.transform.SetParent(theDeckItem.transform);
            itsClone.transform.localScale = Vector3.one;

            itsClone.gameObject.SetActive(true);

            itsClone.StartInternal();

            itsClone.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0 , itsClone.GetRectTransform().sizeDelta.x);
            itsClone.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0 , itsClone.GetRectTransform().sizeDelta.y);

            // SetParent keeps the world position by default, so the clone stays over the source
            // button but is no longer part of the list content.
            itsClone.transform.SetParent(itsTTGui.GetCanvas().transform);


            itsClone.gameObject.SetActive(true);

            itsClone.SetDeckItem(itsSelectedDeckItem.GetDeckItem());

            var theColor = itsClone.GetColor();
            // Half alpha sets the clone apart from the list buttons.
            theColor.a = 0.5f;
            itsClone.SetColor(theColor);
        }
    }


    void OnDisable()
    {
    }


    /// <summary>
    /// Returns the live list, not a copy, so callers see later changes.
    /// </summary>
    public List<TTGuiDeckItem> GetDeckItemsSelected() { return itsDeckItemsSelected; }


    public void DeleteSelectedDeckItems()
    {
        // Iterates over a copy so the loop is unaffected if destroying a deck item changes the
        // selection list.
        foreach (TTGuiDeckItem theDeckItem in new List<TTGuiDeckItem>(itsDeckItemsSelected))
        {
            theDeckItem.GetDeckItem().Destroy();
        }
    }


    public void LoadSelectedDeckItems()
    {
        foreach (TTGuiDeckItem theDeckItem in new List<TTGuiDeckItem>(itsDeckItemsSelected))
        {
            // Each selected item is loaded with the original insert type and a zero offset.
            theDeckItem.GetDeckItem().Select(Vector2.zero, TTDataStore.eLoadType.eInsertOriginal);
        }
    }
}
