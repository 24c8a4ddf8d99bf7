/*
 * Shows the items of the selected deck beside the scene and offers a button that stores the
 * selected scene nodes as a new deck item. Awake hooks the file-reading event so Init runs once
 * the saved data is loaded. StartInternal then fetches the shared message, data, scene graph and
 * menu services and subscribes to their events. It also restores the last opened deck. Most of
 * these events lead to AdaptButtonState, which lays out the scroll view and sets the pro icon and
 * add button, or to OpenDeckItems, which redraws the list of items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiPanelDecks : TTGuiControl
{
    public Action EventMenuOpen;
    private TTGuiMessageSystem itsMessageSystem;
    private TTSceneGraph itsSceneGraph;
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;
    public TTGuiMenuDecks itsMenuDecks;
    public TTGuiMenuManager itsPanelTop;
    public RectTransform itsPanelScrollview;
    public TTGuiButton itsToggleDecks;
    public GameObject itsLineBeneathToggleDecks;

    public TTGuiButton itsButtonAddItem;
    public GameObject itsIconPro;
    public TTGuiButton itsButtonEditDeck;

    private TTGuiButton itsLastPressedButton;

    public TTDeckList itsTTDeckList;
    public TTFileIO itsFileIO;

    private int itsDeckIndex;

    public TTGuiDeckItems itsDeckItems;

    protected override void KGFAwake()
    {
        base.KGFAwake();
        // Subscribing in Awake puts the handler in place before StartInternal runs.
        itsFileIO.EventFinishedReadingAllData += HandleEventFinishedReadingAllData;
    }

    public override void StartInternal()
    {
        base.StartInternal();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsData = KGFAccessor.GetObject<TTData>();

        itsData.EventSaveNode += HandleEventSaveNode;
        itsData.EventFinishLine += HandleEventFinishLine;
        itsData.EventSelectEnd += HandleEventSelectEnd;

        itsTTDeckList.EventDecksChanged += HandleDeckChange;
        itsTTDeckList.EventDeckSelectionChanged += HandleDeckSelectionChanged;
        itsTTDeckList.EventDecksItemsChanged += HandleDeckItemsChanged;
        itsToggleDecks.EventTap += HandleEventButtonDecksTapped;
        itsMenuDecks.EventClosed += HandleEventMenuDecksClosed;
        itsMenuDecks.EventCreateDeck += HandleEventMenuCreateDeck;
        itsButtonAddItem.EventTap += HandleEventButtonAddItemTap;

        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;

        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += HanldeEventSelectionChanged;

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        

        // An empty id leaves the selection as it is. Otherwise the stored deck is reselected only
        // when it still exists and Pro was purchased; in every other case the code falls back to
        // the deck from GetMyDeck.
        string id = itsTTDeckList.GetLastOpenedDeckID();

        if (id != string.Empty)
        {
            TTDeck deck = itsTTDeckList.GetDeckWithID(id);
            if (deck != null && TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
            {
                deck.SetSelected();
            }
            else
            {
                deck = itsTTDeckList.GetMyDeck();
                deck.SetSelected();
            }
        }
    }

    private void HandleEventFinishedReadingAllData()
    {
        Init();
    }

    private void UpdateIconPro()
    {
        if (GetIsAddingPossibleByVersion())
        {
            itsIconPro.SetActive(false);
        }
        else
        {
            itsIconPro.SetActive(true);
        }
    }

    /// <summary>
    /// Purchased Pro always allows adding. Without it, adding is allowed only in the deck from
    /// GetMyDeck, and only while its current items plus the selected root nodes total at most 10.
    /// For example, 8 items plus 3 selected nodes gives 11 and returns false, while 7 plus 3 gives
    /// 10 and returns true.
    /// </summary>
    private bool GetIsAddingPossibleByVersion()
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            return true;
        }
        else
        {
            TTDeck selected = itsTTDeckList.GetSelectedDeck();
            if (selected == itsTTDeckList.GetMyDeck())
            {
                if ((selected.GetDeckItems().Count + itsSceneGraph.GetSceneGraphRootNodesSelected().Count) > 10)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }

    private void HanldeEventSelectionChanged(int theInt)
    {
        AdaptButtonState();
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        if (arg2 == TTSetting.ShowDeck)
        {
            RefreshVisibility();
        }
        // When IsPro changes, the visibility is refreshed, SetSelected is called again on the
        // current deck, and the buttons are recomputed.
        if (arg2 == TTSetting.IsPro)
        {
            RefreshVisibility();

            TTDeck selected = itsTTDeckList.GetSelectedDeck();
            if (selected != null)
            {
                selected.SetSelected();
                AdaptButtonState();
            }
        }
    }

    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        RefreshVisibility();
        AdaptButtonState();
    }

    private void RefreshVisibility()
    {
        gameObject.SetActive(GetIsPanelDeckOpened());
    }

    /// <summary>
    /// The panel is hidden only in paint mode and shown in every other GUI mode.
    /// </summary>
    public bool GetIsPanelDeckOpened()
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            return false;
        }
        return true;
    }

    private void AdaptButtonState()
    {
        UpdateIconPro();
        // The scroll view fills the reference height minus the toggle row and a 170-unit bottom
        // bar. With a reference height of 1080 this gives 740 when the toggle is shown and 910
        // when the toggle row is removed. If IsPro is off but Pro was purchased, neither branch
        // runs: the toggle keeps its active state and 170 units are still reserved for it.
        float height = itsCanvasScaler.referenceResolution.y;
        float bottomBarHeight = 170;
        float buttonDecksHeight = 170;

        if (TTGlobals.GetSetting(TTSetting.IsPro, 0))
        {
            itsToggleDecks.gameObject.SetActive(true);
            itsLineBeneathToggleDecks.SetActive(true);
        }
        else if (!TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            buttonDecksHeight = 0;
            itsToggleDecks.gameObject.SetActive(false);
            itsLineBeneathToggleDecks.SetActive(false);
        }

        float scrollViewHeight = height - buttonDecksHeight - bottomBarHeight;
        itsPanelScrollview.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, buttonDecksHeight, scrollViewHeight);

        List<TTSceneGraphNode> newMid = itsSceneGraph.GetSceneGraphRootNodesSelected();

        // The add button is enabled when at least one selected root node is either a layer that
        // has content or an empty node. Other node types do not count. An empty selection leaves
        // the button disabled.
        bool allLayersRestricted = true;
        foreach (TTSceneGraphNode node in newMid)
        {
            if (node is TTSceneGraphLayer)
            {
                TTSceneGraphLayer layer = node as TTSceneGraphLayer;
                if (layer.GetHasContent())
                {
                    allLayersRestricted = false;
                    break;
                }
            }
            else if (node is TTSceneGraphEmpty)
            {
                allLayersRestricted = false;
                break;
            }
        }

        if (newMid.Count > 0 && !allLayersRestricted)
        {
            itsButtonAddItem.SetInteractable(true);
        }
        else
        {
            itsButtonAddItem.SetInteractable(false);
        }
    }

    private void HandleDeckChange()
    {
        AdaptButtonState();
    }

    private void HandleDeckSelectionChanged()
    {
        TTDeck deck = itsTTDeckList.GetSelectedDeck();
        itsDeckItems.OpenDeckItems(deck, false);
        PressLastPressedButtonAgain();
        AdaptButtonState();
    }

    /// <summary>
    /// Orders are 1-based, so an item with order n sits at index n-1. Example with orders 1 to 5,
    /// moving item 2 before item 5: removing it leaves [1,3,4,5]. The items whose order is below 5,
    /// [1,3,4], move to newList and [5] remains. Appending the moved item gives [1,3,4,2], then the
    /// remaining item gives [1,3,4,2,5]. Each item is then renumbered from 1 and saved. This relies
    /// on the stored orders matching the list positions.
    /// </summary>
    private void HandleEventDeckItemOrderChanged(int theDeckItemSelectedOrder, int theDeckItemToInsertBeforeOrder)
    {
        TTDeck selected = itsTTDeckList.GetSelectedDeck();
        List<TTDeckItem> list = selected.GetDeckItems();

        TTDeckItem deckItemToMove = list[theDeckItemSelectedOrder - 1];
        list.RemoveAt(theDeckItemSelectedOrder - 1);

        List<TTDeckItem> newList = new List<TTDeckItem>();

        foreach (TTDeckItem deckItem in list)
        {
            if (deckItem.GetOrder() < theDeckItemToInsertBeforeOrder)
            {
                newList.Add(deckItem);
            }
        }

        foreach (TTDeckItem deckItem in newList)
        {
            list.Remove(deckItem);
        }

        newList.Add(deckItemToMove);

        foreach (TTDeckItem deckItem in list)
        {
            newList.Add(deckItem);
        }

        // The list returned by GetDeckItems is cleared and refilled rather than replaced, so that
        // same list object ends up holding the new order.
        list.Clear();

        int order = 1;
        foreach (TTDeckItem deckItem in newList)
        {
            deckItem.SetOrder(order);
            itsFileIO.SaveDeckItemData(deckItem);
            list.Add(deckItem);
            order++;
        }

        itsDeckItems.OpenDeckItems(selected, true);
    }

    private void HandleDeckItemsChanged(bool theDeckItemWasDeleted)
    {
        TTDeck deck = itsTTDeckList.GetSelectedDeck();
        itsDeckItems.OpenDeckItems(deck, theDeckItemWasDeleted);

        UpdateIconPro();
    }

    private void HandleEventButtonDecksTapped(object theObject, PointerEventData theData)
    {
        itsMenuManager.OpenMenuDecks(true);
    }

    /// <summary>
    /// When no deck is selected, the deck from GetMyDeck is selected before the new item is
    /// created. The list is then redrawn without the deletion flag.
    /// </summary>
    private void HandleEventSaveNode()
    {
        if (itsTTDeckList.GetSelectedDeck() == null)
        {
            itsTTDeckList.GetMyDeck().SetSelected();
        }
        itsTTDeckList.CreateDeckItem(itsTTDeckList.GetSelectedDeck());
        itsDeckItems.OpenDeckItems(itsTTDeckList.GetSelectedDeck(), false);
    }

    private void HandleEventFinishLine()
    {        
        AdaptButtonState();
    }


    private void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }

    private void HandleEventYes()
    {
    }

    private void HandleEventButtonAddItemTap(object theObject, PointerEventData theData)
    {
        // SaveNode is called only after the version check passes. The deck item itself is created
        // in HandleEventSaveNode when itsData raises EventSaveNode.
        if (GetIsAddingPossibleByVersion())
        {
            itsData.SaveNode();
        }
        else if (itsTTDeckList.GetSelectedDeck() == itsTTDeckList.GetMyDeck())
        {
            itsMenuManager.CloseAll();
            itsMessageSystem.ShowTagtoolProMessage("MSG_ProLayers");
        }
        else
        {
            itsMenuManager.CloseAll();
            itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
        }
    }

    private void HandleEventMenuDecksClosed()
    {
        PressLastPressedButtonAgain();
    }

    private void HandleEventMenuCreateDeck(string deckName)
    {
        itsTTDeckList.CreateDeck(deckName, -1, "");
        itsMenuDecks.ScrollToTop();
        itsDeckIndex++;
    }

    /// <summary>
    /// The button is replayed by calling its pointer-down and pointer-up handlers with null event
    /// data. The reference is then cleared, so each stored press is replayed only once.
    /// </summary>
    public void PressLastPressedButtonAgain()
    {
        if (itsLastPressedButton != null)
        {
            itsLastPressedButton.OnPointerDown(null);
            itsLastPressedButton.OnPointerUp(null);
            itsLastPressedButton = null;
        }
    }

    /// <summary>
    /// The reorder handler is subscribed here, after the data has been read. When no last opened
    /// deck id is stored, the method returns before any deck items are opened and before the
    /// buttons are adapted.
    /// </summary>
    public void Init()
    {
        itsDeckItems.EventChangeDeckitemOrder += HandleEventDeckItemOrderChanged;
        string id = itsTTDeckList.GetLastOpenedDeckID();
        if (id == "")
        {
            return;
        }

        TTDeck deck = itsTTDeckList.GetDeckWithID(id);
        itsDeckItems.OpenDeckItems(deck, false);

        AdaptButtonState();
    }
}
