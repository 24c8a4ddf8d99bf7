/*
 * A deck list entry that shows the deck's name and has a More button that reveals Trash and Rename
 * sub-buttons. SetDeck binds the deck and hides the sub-buttons for the deck whose ID is
 * TTDeckList.itsMyDeckID. Pressing More expands this entry and collapses its siblings. Trash asks
 * through a yes/no menu before destroying the deck. Rename opens the input panel, copies every
 * item's screenshot and commands into a new deck that has the same order and ID, and then destroys
 * the old deck.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

public class TTGuiButtonDeckMenuEntry : TTGuiButton {
    private TTGuiSpriteManager itsSpriteManager;
    private TTGuiMenuManager itsMenuManager;
    public bool itsShowSubbuttons = true;

    public TTGuiButton itsButtonMore;
    public TTGuiButton itsButtonTrash;
    public TTGuiButton itsButtonRename;
    private TTDeck itsDeck;
    private TTGUI itsTTGui;
    private TTGuiPanelInput itsPanelDeckRename;

    public override void StartInternal() {
        // Trash and Rename start hidden, so More is the only sub-button shown until
        // ExpandSubButtons(true).
        itsButtonTrash.gameObject.SetActive(false);
        itsButtonTrash.EventReleased += HandleButtonTrashReleased;
        itsButtonRename.gameObject.SetActive(false);
        itsButtonRename.EventReleased += HandleButtonRenameReleased;
        itsButtonMore.EventReleased += HandleButtonMoreReleased;

        base.StartInternal();

        if (!itsShowSubbuttons) {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }

        // The managers are fetched only here, so the sub-button handlers that use them depend on
        // StartInternal having run.
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
    }

    private void HandleEventPanelDeckRenameFinishedInput(string theText) {
         
        // Input equal to the placeholder, empty, or equal to the current name means no change;
        // unsubscribing keeps a later use of the shared panel from renaming this deck.
        bool isPlaceholder = theText == itsPanelDeckRename.itsInputFieldPlaceholder.text;
        bool isEmpty       = theText == "";
        bool isSame        = theText == itsDeck.itsName;

        if (isPlaceholder || isEmpty || isSame) {
            itsPanelDeckRename.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;
            return;
        }
        TTFileIO aFileIO = KGFAccessor.GetObject<TTFileIO>();
        TTDeckList aDeckList = KGFAccessor.GetObject<TTDeckList>();
        // The new deck reuses the old deck's order and ID.
        TTDeck aDeck = aDeckList.CreateDeck(theText, itsDeck.GetOrder(), itsDeck.itsID);
        // Selected before copying, because items are added through AddDeckItemToSelectedDeck.
        aDeck.SetSelected();
        //add all deckitems:
        foreach (TTDeckItem item in itsDeck.GetDeckItems()) {
            TTDeckItem aDeckItem = new TTDeckItem();
            aDeckItem.itsID = item.itsID;
            aDeckItem.SetDeck(aDeck);
            aFileIO.SaveScreenShot(aDeck, aDeckItem, item.GetTexture().EncodeToPNG());

            Texture2D aTexture = new Texture2D(0, 0);
            aTexture.LoadImage(aFileIO.LoadScreenshot(aDeck, aDeckItem));
            aTexture.wrapMode = TextureWrapMode.Clamp;
            byte[] commandsBytes = aFileIO.LoadDeckItemCommands(item.GetDeck(), item);
            aFileIO.SaveDeckItemCommands(aDeck, aDeckItem, commandsBytes);
            TTDeckItem aDeckItemSelected = aDeckList.AddDeckItemToSelectedDeck(item.itsID, item.itsRootCommandID, aTexture);
            aFileIO.SaveDeckItemData(aDeckItemSelected);
        }
        // Destroys the old deck and reopens the decks menu, the same path a confirmed delete
        // takes.
        HandleEventDeleteDeck();
        KGFAccessor.GetObject<TTGuiMenuDecks>().RefreshButtons(aDeckList.GetDecks(), aDeck, false);
        itsPanelDeckRename.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;

        //save deck after adding, becauce of order:
        aFileIO.SaveDeckData(aDeck);
        // Selected again after the old deck has been destroyed.
        aDeck.SetSelected();
    }

    private void HandleButtonMoreReleased(TTGuiButton theButton, PointerEventData theData) {

        //close others:
        foreach (TTGuiButtonDeckMenuEntry aButtonDeck in transform.parent.GetComponentsInChildren<TTGuiButtonDeckMenuEntry>()) {
            if (aButtonDeck == this) {
                aButtonDeck.ExpandSubButtons(true);              
            } else {
                aButtonDeck.ExpandSubButtons(false);    
            }
        }
    }

    public void HandleButtonRenameReleased(TTGuiButton theButton, PointerEventData theData) {
        itsPanelDeckRename = KGFAccessor.GetObject<TTGuiPanelInput>();
        // Subscribes on each open; finishing or cancelling removes the finish handler again.
        itsPanelDeckRename.EventFinishedInput += HandleEventPanelDeckRenameFinishedInput;
        itsPanelDeckRename.EventCanceledInput += HandleEventRenameCanceled;
        itsPanelDeckRename.Open(itsSpriteManager.GetSpriteDeck(), itsDeck.GetName(), "M_EnterDeckName", "M_EnterDeckName", false);
    }

    private void HandleEventRenameCanceled() {
        itsPanelDeckRename = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsPanelDeckRename.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;
    }

    public void ExpandSubButtons(bool theExpand) {
        // An entry with sub-buttons turned off hides all three, whatever theExpand says.
        if (!itsShowSubbuttons) {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
            return;
        }

        if (theExpand) {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(true);
            itsButtonRename.gameObject.SetActive(true);
        }
        else {
            itsButtonMore.gameObject.SetActive(true);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }
    }

    private void HandleButtonTrashReleased(TTGuiButton theButton, PointerEventData theData) {
        //close menu
        itsMenuManager.OpenMenuDecks(false);
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(true);

        AsyncOperationHandle<string> aOp = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", "M_DeleteDeck");

        // The localized text may already be loaded; otherwise the menu opens when the async lookup
        // completes.
        if (aOp.IsDone) {
            OpenMenuDeleteDeck(aOp.Result);
        }
        else {
            aOp.Completed += (AsyncOperationHandle<string> op) => { OpenMenuDeleteDeck(op.Result); };
        }
    }

    private void OpenMenuDeleteDeck(string theLocalizedString) {
        string aDeckName = "<color=#ffffff><b>" + itsDeck.GetName() + "</b></color>";
        // Any {0} in the localized message receives the deck name in bold white.
        var aText = string.Format(theLocalizedString, aDeckName);

        itsMenuManager.GetPanelMenuYesNo().ForceMenuClose = false;
        itsMenuManager.OpenMenuYesNo(true, aText, HandleEventDeleteDeck, HandleEventDoNotDeleteDeck, false);
    }

    private void HandleEventDeleteDeck() {
        itsDeck.Destroy();
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        itsMenuManager.OpenMenuDecks(true);
    }
    private void HandleEventDoNotDeleteDeck() {
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        itsMenuManager.OpenMenuDecks(true);
    }

    public void SetDeck(TTDeck theDeck) {
        itsDeck = theDeck;
        // The deck with itsMyDeckID gets no sub-buttons here, and ExpandSubButtons keeps them
        // hidden.
        if (theDeck.itsID == TTDeckList.itsMyDeckID) {
            itsShowSubbuttons = false;
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }

        // Only the exact name My Deck is localized; if the lookup is still running, the label is
        // set empty first and filled in by the completion callback.
        if (itsDeck.GetName() == "My Deck") {
            //localize my deck
            string aLocalizedText = "";
            AsyncOperationHandle<string> aOp = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", "M_MyDeck");

            if (aOp.IsDone) {
                aLocalizedText = aOp.Result;
            }
            else {
                aOp.Completed += (AsyncOperationHandle<string> op) => {
                    aLocalizedText = op.Result;
                    itsLabel.text = aLocalizedText;
                };
            }
            itsLabel.text = aLocalizedText;
        }
        else {
            itsLabel.text = itsDeck.GetName();
        }
    }

    public TTDeck GetDeck() {
        return itsDeck;
    }
}
