/*
 * Deck selection menu that builds one scrollable entry button per deck, sized so that at most
 * itsMaxEntries rows are visible before scrolling. RefreshButtons is the single rebuild path: it
 * destroys the previous entries, instantiates new ones from a template, stacks them top-down and
 * resizes the menu through ResizeMenu. OnEnable and the deck list's change event feed it a list
 * sorted by each deck's order, with the last opened deck marked as selected. Choosing a new save
 * folder reloads the decks from disk. Creating a deck goes through a shared text input panel and
 * ends by raising EventCreateDeck with the entered name.
 */
using UnityEngine.Localization.Settings;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Crosstales.FB;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

public class TTGuiMenuDecks : TTGuiControl
{
    public GameObject itsIconPro;

    public System.Action EventClosed;
    public System.Action<string> EventCreateDeck;
    public TTGuiButton itsButtonAddDeck;
    public TTGuiButton itsButtonSavePath;

    public RectTransform itsRectTransformMenu;
    private TTGuiToggleGroup itsToggleGroup;
    private TTGuiPanelInput itsPanelInput;
    public TTGuiButtonDeckMenuEntry itsButtonTemplate;
    public RectTransform itsRectTransformScrollview;
    public RectTransform itsRectTransformScrollviewContent;
    public RectTransform itsRectTransformFooter;

    public TTGuiScrollRect itsScrollRect;
    private TTGuiScrollViewDecks itsScrollviewDecks;
    private TTGuiMessageSystem itsMessageSystem;

    public Scrollbar itsScrollbar;

    /// <summary>
    /// Entry buttons owned by this menu. RefreshButtons destroys and replaces all of them on every
    /// call.
    /// </summary>
    private List<TTGuiButtonDeckMenuEntry> itsButtons = new List<TTGuiButtonDeckMenuEntry>();

    private TTDeckList itsDeckList;
    private TTGuiDeckItems itsGuiDeckItems;
    private TTGuiSpriteManager itsSpriteManager;
    private TTFileIO itsFileIO;

    /// <summary>
    /// Number of rows shown before the menu stops growing and scrolling takes over. ResizeMenu and
    /// the scrollbar check in RefreshButtons both read it.
    /// </summary>
    public int itsMaxEntries = 3;

    public override void StartInternal()
    {
        base.StartInternal();
        itsButtonAddDeck.EventTap += HandleEventButtonAddDeckReleased;
        itsButtonSavePath.EventTap += HandleEventButtonSavePathReleased;

        itsDeckList = KGFAccessor.GetObject<TTDeckList>();
        itsPanelInput = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();

        // Deck list changes reach the parameterless HandleDeckChange, which defers the rebuild to
        // the end of the frame.
        itsDeckList.EventDecksChanged += HandleDeckChange;

        itsScrollviewDecks = itsScrollRect.GetComponent<TTGuiScrollViewDecks>();

        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsGuiDeckItems = KGFAccessor.GetObject<TTGuiDeckItems>();

        // Starting from an empty list clears any entries and passes null to the deck items view,
        // so the menu stays empty until OnEnable or a deck change supplies data.
        RefreshButtons(new List<TTDeck>(), null);
    }

    private void HandleEventButtonSavePathReleased(object button, PointerEventData data)
    {
        string tempSavePath = TTGlobals.GetSettingDeckSavePath();
        string tempDir = FileBrowser.Instance.OpenSingleFolder("Deck Save Location", tempSavePath);
        // Both a null and an empty result count as no folder chosen, and the only effect is a log
        // line.
        if (tempDir != null && tempDir != "")
        {
            TTGlobals.SetSettingDeckSavePath(tempDir);
            // Decks are reloaded from the new folder. If any exist, the last one in the returned
            // list is selected and the buttons are rebuilt with no toggled entry. Otherwise the
            // new-deck dialogue is started, which does nothing without PurchasedPro.
            itsFileIO.LoadDecksFromFile();
            int i = itsDeckList.GetDecks().Count;
            if(i > 0)
            {
                var tempDeck = itsDeckList.GetDecks()[i - 1];
                tempDeck.SetSelected();
                HandleDeckChange(false);
            }
            else
            {
                StartNewDeckDialogue();
            }
        }
        else
        {
            Debug.Log("No or invalid path chosen!");
        }
    }

    private void UpdateIconPro()
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            itsIconPro.SetActive(false);
        }
        else
        {
            itsIconPro.SetActive(true);
        }
    }

    private void HandleDeckChange()
    {
        StartCoroutine(HandleDeckChangeDelayed());
        
    }

    private IEnumerator HandleDeckChangeDelayed()
    {
        // The rebuild runs at the end of the current frame rather than inside the change event. It
        // then reselects the last opened deck and scrolls to the top.
        yield return new WaitForEndOfFrame();
        var tempList = itsDeckList.GetDecks();
        tempList.Sort(SortDecks);

        TTDeck tempSelectedDeck = itsDeckList.GetDeckWithID(itsDeckList.GetLastOpenedDeckID());
        RefreshButtons(tempList, tempSelectedDeck, true);
    }

    /// <summary>
    /// Immediate rebuild. With reselectLast false, no entry is toggled as selected.
    /// </summary>
    private void HandleDeckChange(bool reselectLast)
    {
        var tempList = itsDeckList.GetDecks();
        tempList.Sort(SortDecks);
        
        if (reselectLast)
        {
            TTDeck tempSelectedDeck = itsDeckList.GetDeckWithID(itsDeckList.GetLastOpenedDeckID());
            RefreshButtons(tempList, tempSelectedDeck);
        }
        else
        {
            RefreshButtons(tempList, null);
        }
    }

    public void RefreshButtons(List<TTDeck> theListOfDeck, TTDeck theSelectedDeck, bool scrollToTop = false)
    {
        //Clear Deck List
        foreach (TTGuiButtonDeckMenuEntry tempButton in itsButtons)
        {
            Destroy(tempButton.gameObject);
        }

        itsButtons.Clear();

        //Clear ScrollView ButtonList
        itsScrollviewDecks.ClearButtons();
        // The toggle group is fetched from this object on every rebuild and emptied, along with
        // the scroll view's list, before new entries are added.
        itsToggleGroup = GetComponent<TTGuiToggleGroup>();
        itsToggleGroup.ClearButtons();


        // index stays 0, so each entry's top inset is buttonheight times its position. With a
        // 100-high template, the third deck (i = 2) sits 200 below the content top.
        float index = 0;
        float buttonheight = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        float buttonwidth = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.x;

        int i = 0;

        if(theListOfDeck.Count == 0)
        {
            Debug.Log("No decks in directory!");
            // With no decks, the deck items view is refreshed with null. The loop then adds
            // nothing, and ResizeMenu(0) collapses the list area.
            itsGuiDeckItems.RefreshButtons(null);
        }

        foreach (TTDeck tempDeck in theListOfDeck)
        {
            
            TTGuiButtonDeckMenuEntry tempButton = GameObject.Instantiate(itsButtonTemplate);
            // The clone's StartInternal is run by hand before the clone is activated and given its
            // deck.
            tempButton.StartInternal();
            tempButton.gameObject.SetActive(true);
            tempButton.SetDeck(tempDeck);
            tempButton.SetScrollRect(itsScrollRect);
            // This is a reference comparison: only the entry for the same TTDeck instance starts
            // toggled, and a null selection toggles none.
            if (tempDeck == theSelectedDeck)
            {
                tempButton.SetToggled(true);
            }
            tempButton.EventTap += HandleEventButtonDeckReleased;
            RectTransform tempRect = tempButton.gameObject.GetComponent<RectTransform>() as RectTransform;
            tempRect.SetParent(itsRectTransformScrollviewContent, false);

            tempRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, index + (buttonheight * i), buttonheight);
            tempRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, buttonwidth);
            // The parent is set with worldPositionStays false, and scale and local z are reset, so
            // the clone takes its layout from the content rect.
            tempRect.SetScaleRecursively(Vector3.one);
            tempRect.SetLPZ(0);

            itsButtons.Add(tempButton);
            itsScrollviewDecks.AddButton(tempButton);
            itsToggleGroup.AddButton(tempButton);

            i++;
        }

        // The scrollbar appears once the deck count reaches itsMaxEntries. With the default of 3,
        // two decks hide it and three show it.
        if ((theListOfDeck.Count + 1) > itsMaxEntries)
        {
            itsScrollbar.gameObject.SetActive(true);
        }
        else
        {
            itsScrollbar.gameObject.SetActive(false);
        }


        ResizeMenu(i);

        if (scrollToTop)
        { 
            ScrollToTop();
        }
    }

    public void ScrollToTop()
    {
        // A normalized position of 1 is the top of a vertical scroll rect.
        itsScrollRect.verticalNormalizedPosition = 1;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateIconPro();

        // Before StartInternal has run there is no deck list, so enabling at that point only
        // updates the pro icon.
        if (itsDeckList == null)
        {
            return;
        }

        var tempList = itsDeckList.GetDecks();
        tempList.Sort(SortDecks);

        TTDeck tempSelectedDeck = itsDeckList.GetDeckWithID(itsDeckList.GetLastOpenedDeckID());
        // Without a recorded last opened deck, the menu falls back to GetMyDeck and records its
        // ID. If that is null too, the menu is left unchanged.
        if (tempSelectedDeck == null)
        {
            tempSelectedDeck = itsDeckList.GetMyDeck();

            if (tempSelectedDeck == null)
            {
                return;
            }

            itsDeckList.SetLastSelectedDeckID(tempSelectedDeck.itsID);
        }
        
        RefreshButtons(tempList, tempSelectedDeck);

        // FindIndex searches the sorted list, so i is the selected deck's row. It is -1 if the
        // deck is absent, which ScrollToSelectedDeck treats as already visible.
        int i = tempList.FindIndex((TTDeck a) =>
        {
            return (a == tempSelectedDeck);
        });

        Debug.Log("Selected Deck index: " + i);

        ScrollToSelectedDeck(i);
    }

    private int SortDecks(TTDeck theItem1, TTDeck theItem2)
    {
        // Sorts ascending by order, so lower values appear higher in the menu.
        return theItem1.GetOrder().CompareTo(theItem2.GetOrder());
    }

    private void ResizeMenu(int theNumberOfButtons)
    {
        Vector2 tempSizesMenu = itsRectTransformFooter.sizeDelta;

        float tempButtonY = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        // Menu height is 170 plus the visible rows. Example: itsMaxEntries 3, five decks and a
        // 100-high template give tempMaxButtons 3, a menu height and footer offset of 470, a
        // scroll view of 300 and a content height of 500.
        float tempFooterY = 170;

        int tempMaxButtons = itsMaxEntries;

        if(theNumberOfButtons < itsMaxEntries)
        {
            tempMaxButtons = theNumberOfButtons;
        }

        float tempMenuHeight = tempFooterY + (tempMaxButtons * tempButtonY);
        itsRectTransformMenu.sizeDelta = new Vector2(itsRectTransformMenu.sizeDelta.x, tempMenuHeight);
        itsRectTransformScrollview.sizeDelta = new Vector2(itsRectTransformScrollview.sizeDelta.x, (tempMaxButtons * tempButtonY));

        itsRectTransformScrollviewContent.sizeDelta = new Vector2(itsRectTransformScrollviewContent.sizeDelta.x, theNumberOfButtons * tempButtonY);

        float tempFooterX = itsRectTransformFooter.anchoredPosition.x;

        // The footer is anchored just below the resized menu by placing it at minus the menu
        // height.
        itsRectTransformFooter.anchoredPosition = new Vector2(tempFooterX, -tempMenuHeight);
    }

    private void OnDisable()
    {
        // EventClosed fires whenever this menu object is disabled, however it was closed.
        if(EventClosed != null)
        {
            EventClosed();
        }
    }

    private void HandleEventButtonDeckReleased(object theObject, PointerEventData theData)
    {
        TTGuiButtonDeckMenuEntry tempButton = theObject as TTGuiButtonDeckMenuEntry;

        // Selection is handed to the deck itself. This handler does not rebuild the buttons.
        tempButton.GetDeck().SetSelected();
    }

    private void StartNewDeckDialogue()
    {
        // Without PurchasedPro the dialogue does not open and nothing happens.
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            string localizedDefaultDeckName = "";
            AsyncOperationHandle<string> localizationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", "M_NewDeck");

            // If the localized default name is ready, it is passed to Open. Otherwise Open gets an
            // empty name, and the completion callback writes the result into the input field
            // later.
            if (localizationHandle.IsDone)
            {
                localizedDefaultDeckName = localizationHandle.Result;
            }
            else
            {
                localizationHandle.Completed += (AsyncOperationHandle<string> op) => { localizedDefaultDeckName = op.Result; itsPanelInput.itsInputField.text = localizedDefaultDeckName; };
            }

            // Whichever of the finish or cancel handlers runs removes both of these subscriptions.
            itsPanelInput.EventFinishedInput += HandleEventPanelDeckRenameFinishedInput;
            itsPanelInput.EventCanceledInput += HandleEventInputCanceled;

            itsPanelInput.Open(itsSpriteManager.GetSpriteDeck(), localizedDefaultDeckName, "M_EnterDeckName", "M_EnterDeckName");
        }
    }

    private void HandleEventButtonAddDeckReleased(object theObject, PointerEventData theData)
    {
        StartNewDeckDialogue();
    }

    private void HandleEventInputCanceled()
    {
        itsPanelInput.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;
        itsPanelInput.EventCanceledInput -= HandleEventInputCanceled;
    }

    /// <summary>
    /// EventCreateDeck receives the name exactly as entered. Creating the deck is left to its
    /// subscribers.
    /// </summary>
    private void HandleEventPanelDeckRenameFinishedInput(string name)
    {
        if (EventCreateDeck != null)
        {
            EventCreateDeck(name);
        }

        itsPanelInput.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;
        itsPanelInput.EventCanceledInput -= HandleEventInputCanceled;
    }

    private void HandleEventYes()
    {
    }

    private void ScrollToSelectedDeck(int index)
    {
        // Eight rows count as the first view here.
        int tempMaxButtons = 8;
        float tempButtonY = itsButtonTemplate.GetComponent<RectTransform>().rect.height;

        //we do not need to scroll when the selected button is visible in the first view
        if(index <= tempMaxButtons)
        {
            itsRectTransformScrollviewContent.anchoredPosition = Vector2.zero;
            return;
        }

        //move the view so that the selected deck is the last visible entry
        int tempMoveDistance = (index + 1 - tempMaxButtons);
        float tempDistancePosition = tempMoveDistance * tempButtonY;

        itsRectTransformScrollviewContent.anchoredPosition = new Vector2(0, -tempDistancePosition);
    }
}
