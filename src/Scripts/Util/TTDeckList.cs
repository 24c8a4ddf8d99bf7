/*
 * Keeps an ordered list of decks plus a separate trash deck, and creates, copies, removes and
 * selects the deck items they hold. New items are built from the selected scene-graph nodes. Each
 * item's snapshot is written as a PNG and its draw commands are saved through the file I/O object.
 * The PNG is then read back so the item holds its own texture. Deck and item events are wired to
 * private handlers here, which keep selection exclusive and a main item present, save changes and
 * raise the public change events. Start fetches the collaborators, and SetSaveData supplies the
 * save data; both are needed before creating items or selecting a deck.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

// Class to keep track of deckitems.

[System.Serializable]
public class TTDeckListSaveData
{
    public void SetLastOpenedDeckID(string theLastOpenedDeckID)
    {
        itsLastOpenedDeckID = theLastOpenedDeckID;
    }

    public string GetLastOpenedDeckID()
    {
        return itsLastOpenedDeckID;
    }

    /// <summary>
    /// Starts empty, so fresh save data reports no deck until one is selected.
    /// </summary>
    private string itsLastOpenedDeckID = "";
}

public class TTDeckList : KGFObject
{
    // -------------------------------------------------------------------
    public static string itsMyDeckID = "a7jsl6523akj0981vb12";

    /// <summary>
    /// The trash deck is kept outside itsDecks, so it is never sorted, saved or removed together
    /// with the listed decks. GetSelectedDeck falls back to it when no listed deck is selected.
    /// </summary>
    private TTDeck itsMyDeck; // trash deck

    public Action EventDecksChanged;
    /// <summary>
    /// Raised with true after a removal through RemoveDeckItem. It is raised with false after items
    /// are added or the main item changes.
    /// </summary>
    public Action<bool> EventDecksItemsChanged;
    public Action EventDeckSelectionChanged;

    // list of decks
    private List<TTDeck> itsDecks = new List<TTDeck>();

    /// <summary>
    /// Returns the live list, not a copy. Callers that add to it directly bypass the sorting and
    /// event wiring done by AddDeck.
    /// </summary>
    public List<TTDeck> GetDecks()
    {
        return itsDecks;
    }

    // data store
    private TTDeckListSaveData itsSaveData = null;

    public TTDataStore itsDataStore = null;
    private TTSceneGraph itsSceneGraph = null;
    private TTSnapshotManager itsSnapshotManager = null;
    private TTGuiSpriteManager itsSpriteManager = null;
    private TTDeckConverter itsDeckConverter = null;
    private TTFileIO itsFileIO = null;

    /// <summary>
    /// Raised by HandleDeckItemSelect with the item's root command ID, the commands read from disk,
    /// and the world position and load type passed in.
    /// </summary>
    public Action<Guid, List<TTDrawCommandBase>, Vector2, TTDataStore.eLoadType> EventLoadCommands; // Deckitem select

    // Start is called before the first frame update
    private void Start()
    {
        // Util
        itsDataStore   = KGFAccessor.GetObject<TTDataStore>();
        // These lookups happen in Start, so creating items, saving or handling a selection before
        // the first frame would find these fields still null.
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSnapshotManager = KGFAccessor.GetObject<TTSnapshotManager>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
    }

    public TTDeck GetMyDeck()
    {
        return itsMyDeck;
    }

    public void SetMyDeck(TTDeck theDeck)
    {
        itsMyDeck = theDeck;
        // Unsubscribing before subscribing keeps the handler attached once, even if the same deck
        // is passed again. The trash deck's destroy event is not hooked here, so HandleDeckDestroy
        // never receives it.
        itsMyDeck.ActionSelect -= HandleDeckSelect;
        itsMyDeck.ActionSelect += HandleDeckSelect;
    }

    public TTDeckListSaveData GetSaveData()
    {
        return itsSaveData;
    }

    public void SetSaveData(TTDeckListSaveData theSaveData)
    {
        itsSaveData = theSaveData;
    }

    public void TrashSelectedWorkspaceItems()
    {
        // Copies the selected workspace nodes into the trash deck as new items. The nodes
        // themselves are not changed.
        CreateDeckItem(itsMyDeck);
    }

    public void AddDeck(TTDeck theDeck)
    {
        // Unlike SetMyDeck, these handlers are not removed first, so adding the same deck twice
        // lists it twice and attaches its handlers twice.
        theDeck.ActionDestroy += HandleDeckDestroy;
        theDeck.ActionSelect += HandleDeckSelect;

        // Add the deck
        itsDecks.Add(theDeck);
        // Sorting after each add keeps the list ascending by order. List.Sort is unstable, so
        // decks with equal order may swap places.
        itsDecks.Sort(CompareDecks);

        if (EventDecksChanged != null)
        {
            EventDecksChanged();
        }
    }

    /// <summary>
    /// Registers an item that was built elsewhere: it takes the given texture, hooks the three item
    /// events and inserts the item sorted by order. It saves nothing, picks no main item and raises
    /// no event.
    /// </summary>
    public void InitDeckItem(TTDeck theDeck, TTDeckItem theDeckItem, Texture2D theTexture)
    {
        theDeckItem.SetTexture(theTexture);
        theDeckItem.ActionDestroy += HandleDestroyDeckItem;
        theDeckItem.ActionSelect += HandleDeckItemSelect;
        theDeckItem.ActionSetMain += HandleDeckItemSetMain;

        theDeckItem.SetDeck(theDeck);
        theDeck.GetDeckItems().Add(theDeckItem);
        theDeck.GetDeckItems().Sort(CompareDeckItems);
    }

    private int CompareDecks(TTDeck theDeck1, TTDeck theDeck2)
    {
        return theDeck1.GetOrder().CompareTo(theDeck2.GetOrder());
    }

    private int CompareDeckItems(TTDeckItem theDeckItem1, TTDeckItem theDeckItem2)
    {
        return theDeckItem1.GetOrder().CompareTo(theDeckItem2.GetOrder());
    }

    private int GetHighestDeckOrder()
    {
        // Starting from 0 makes an empty list yield 0, so CreateDeck gives the first deck order 1.
        int highest = 0;
        foreach (TTDeck d in itsDecks)
        {
            if (d.GetOrder() > highest)
                highest = d.GetOrder();
        }
        return highest;
    }
    private int GetHighestTrashOrder()
    {
        // Same scan over the trash items, so itsMyDeck must be set before this runs.
        int highest = 0;
        foreach (TTDeckItem di in itsMyDeck.GetDeckItems())
        {
            if (di.GetOrder() > highest)
                highest = di.GetOrder();
        }
        return highest;
    }

    private void RemoveDeck(TTDeck theDeck)
    {
        itsDecks.Remove(theDeck);
        itsDecks.Sort(CompareDecks);
        // Sorting ascending and then reversing leaves the list descending, so the highest-order
        // remaining deck is at index 0 and gets selected. For example, orders 1, 3 and 2 with 3
        // removed become 2, 1, and deck 2 is selected. The list stays descending until the next
        // AddDeck sorts it again.
        itsDecks.Reverse();
        if (itsDecks.Count != 0)
        {
            itsDecks[0].SetSelected();
        }
        else
        {
            // With no listed decks left, selection falls to the trash deck, so itsMyDeck must be
            // set here.
            itsMyDeck.SetSelected();
        }
    }

    /// <summary>
    /// theDestroying is true when the item's files are being deleted as well. The main-item repair
    /// below runs only when it is false.
    /// </summary>
    private void RemoveDeckItem(TTDeckItem theDeckItem, TTDeck theDeck, bool theDestroying)
    {
        if (theDeck.GetDeckItems().Contains(theDeckItem))
        {
            theDeck.GetDeckItems().Remove(theDeckItem);
        }
        if (!theDestroying)
        {
            // A single remaining item becomes main. With several items, the first in order becomes
            // main only if none of them is main already.
            if (theDeck.GetDeckItems().Count == 1)
            {
                theDeck.GetDeckItems()[0].SetMain(true);
            }
            else if (theDeck.GetDeckItems().Count > 1)
            {
                bool _mainFound = false;
                foreach (TTDeckItem di in theDeck.GetDeckItems())
                {
                    if (di.GetIsMain())
                    {
                        _mainFound = true;
                    }
                }
                if (!_mainFound)
                {
                    // Select first item as main
                    theDeck.GetDeckItems()[0].SetMain(true);
                }
            }
        }
        // The event fires even when the item was not in the deck.
        if (EventDecksItemsChanged != null)
        {
            EventDecksItemsChanged(true);
        }
    }

    public void ClearDecks()
    {
        itsDecks.Clear();
    }

    /// <summary>
    /// Writes each listed deck. The trash deck is not in itsDecks and is saved separately.
    /// </summary>
    public void SaveDecksToFiles()
    {
        for (int i = 0; i < itsDecks.Count; i++)
        {
            itsFileIO.SaveDeckData(itsDecks[i]);
        }
    }

    /// <summary>
    /// With the defaults (order -1 and an empty guiID) a brand-new deck gets a fresh GUID and the
    /// order after the current highest; existing orders 1 and 4 give 5. Passing a stored order and
    /// ID recreates a saved deck. Each call also saves all listed decks and selects the new deck.
    /// </summary>
    public TTDeck CreateDeck(string theName, int order = -1, string guiID = "")
    {
        // Create Deck
        TTDeck _deck = new TTDeck();

        // Create a new guid if we are not loading the deck with an existing one
        if (guiID != "")
        {
            _deck.itsID = guiID;
        }
        else
        {
            _deck.itsID = GetGUID();
        }

        // Set the name of the deck
        _deck.itsName = theName;

        // Set the position
        if (order >= 0)
        {
            _deck.SetOrder(order);
        }
        else
        {
            int _order = GetHighestDeckOrder();
            _deck.SetOrder(_order + 1);
        }

        // Add the deck
        AddDeck(_deck);

        SaveDecksToFiles();
        _deck.SetSelected();

        return _deck;
    }

    public string[] CreateDeckItem(TTDeck theDeck)
    {
        // Get the selected node
        List<TTSceneGraphNode> _selectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
            
            // Iterate over the selected nodes
        string[] _newDeckThumbnailIDs = new string[_selectedNodes.Count];
        for (int i = 0; i < _selectedNodes.Count; i++)
        {
            TTSceneGraphLayer _layer = _selectedNodes[i] as TTSceneGraphLayer;
            // && binds tighter than ||, so for the trash deck this skips empty layers and all
            // viewports. Those slots in the returned array stay null.
            if (theDeck == itsMyDeck && (_layer != null && !_layer.GetHasContent() || _selectedNodes[i] is TTSceneGraphViewport))
            {
                continue;
            }

            // update the thumbnail
            itsSnapshotManager.UpdateSnapshotForNode(_selectedNodes[i].GetID());

            // get the snapshot
            Texture2D _thumbnail = itsSnapshotManager.GetSnapshotColorsReal(_selectedNodes[i].GetID());
            // A null snapshot is only logged. The item is still created, but no PNG is written for
            // it.
            if (_thumbnail == null)
            {
                Debug.LogError("aScreenshot: is null!");
            }

            // aggregate the draw commands for the texture
            List<TTDrawCommandBase> _drawCommandsToStore = new List<TTDrawCommandBase>();
            // The empty list created above is replaced by the data store's list, and that same
            // list is then passed to the dependency call.
            _drawCommandsToStore = itsDataStore.GetNodeDrawCommands(_selectedNodes[i].GetID());
            itsDataStore.GetLayerDrawCommandsDependencies(_drawCommandsToStore);

            TTDeck _addToDeck = theDeck;
            if(_addToDeck != null)
            {
                // Create deck item
                TTDeckItem _item = new TTDeckItem();
                _item.itsID = GetGUID();
                _item.SetVersion(TTDeckItem.itsSerializerVersion);
                // The order is one past the highest order in the target deck, taken before the
                // add, so each new item sorts last.
                _item.SetOrder(GetNextDeckitemOrderNumber(theDeck));
                _item.itsRootCommandID = _selectedNodes[i].GetID();
                _item.ActionDestroy += HandleDestroyDeckItem;
                _item.ActionSelect += HandleDeckItemSelect;
                _item.ActionSetMain += HandleDeckItemSetMain;

                // Create thumbnail
                _item.SetTexture(_thumbnail); // stays until RemoveDeckitem() does Destroy()
                _item.SetDeck(_addToDeck);

                // save thumbnail
                if(_thumbnail != null)
                    itsFileIO.SaveScreenShot(_addToDeck, _item, _thumbnail.EncodeToPNG());

                // reload thumbnail, prevent to destroy the original thumbnail when destroy _item, but remove from deck
                Texture2D _thumbnailReloaded = new Texture2D(0, 0);
                // A Texture2D created at size 0 by 0 is resized by LoadImage to the dimensions of
                // the PNG it loads.
                _thumbnailReloaded.LoadImage(itsFileIO.LoadScreenshot(_addToDeck, _item));
                _thumbnailReloaded.wrapMode = TextureWrapMode.Clamp; // please do not ask why - but redder is not complete if a new texture hasn't the clamp flag set
                _item.SetTexture(_thumbnailReloaded);

                // Add deckitem
                _addToDeck.GetDeckItems().Add(_item);
                _addToDeck.GetDeckItems().Sort(CompareDeckItems);

                // Check to set main
                if (_addToDeck.GetDeckItems().Count == 1 && theDeck != itsMyDeck)
                {
                    _addToDeck.GetDeckItems()[0].SetMain(true);
                }

                // Save deck
                itsFileIO.SaveDeckData(_addToDeck);

                // Store the current node state within the command for the save
                itsDataStore.StoreCurrentNodeStates(_drawCommandsToStore);

                // Save the deck items drawcommands
                itsFileIO.SaveCommands(_addToDeck, _item, _drawCommandsToStore);

                _newDeckThumbnailIDs[i] = _item.itsID;
            }
        }

        // Raised once after the loop, with false, even if every node was skipped.
        if (EventDecksItemsChanged != null)
        {
            EventDecksItemsChanged(false);
        }

        return _newDeckThumbnailIDs;
    }

    /// <summary>
    /// Unlike CreateDeckItem, the copy keeps the source item's ID and root command ID. It writes
    /// the source texture as the copy's screenshot and reads the commands from the data store by
    /// the source's root ID. No change event is raised.
    /// </summary>
    public void CopyDeckItemToDeck(TTDeck theDeck, TTDeckItem theItem)
    {
        // Create deck item
        TTDeckItem _item = new TTDeckItem();
        _item.itsID = theItem.itsID;
        _item.SetVersion(TTDeckItem.itsSerializerVersion);
        _item.SetOrder(GetNextDeckitemOrderNumber(theDeck));
        _item.itsRootCommandID = theItem.itsRootCommandID;
        _item.ActionDestroy += HandleDestroyDeckItem;
        _item.ActionSelect += HandleDeckItemSelect;
        _item.ActionSetMain += HandleDeckItemSetMain;

        // Create thumbnail
        _item.SetTexture(theItem.GetTexture()); // stays until RemoveDeckitem() does Destroy()
        _item.SetDeck(theDeck);
        if(theItem.GetTexture() != null)
            itsFileIO.SaveScreenShot(theDeck, _item, theItem.GetTexture().EncodeToPNG());

        // reload thumbnail, prevent to destroy the original thumbnail when destroy _item, but remove from deck
        Texture2D _thumbnail = new Texture2D(0, 0);
        _thumbnail.LoadImage(itsFileIO.LoadScreenshot(theDeck, _item));
        _thumbnail.wrapMode = TextureWrapMode.Clamp; // please do not ask why - but redder is not complete if a new texture hasn't the clamp flag set
        _item.SetTexture(_thumbnail);

        // Add deckitem
        theDeck.GetDeckItems().Add(_item);
        theDeck.GetDeckItems().Sort(CompareDeckItems);

        // Check to set main
        if (theDeck.GetDeckItems().Count == 1 && theDeck != itsMyDeck)
        {
            theDeck.GetDeckItems()[0].SetMain(true);
        }

        List<TTDrawCommandBase> _drawCommandsToStore = new List<TTDrawCommandBase>();
        _drawCommandsToStore = itsDataStore.GetNodeDrawCommands(theItem.itsRootCommandID);
        itsDataStore.GetLayerDrawCommandsDependencies(_drawCommandsToStore);

        // Save deck and Deckitem
        itsFileIO.SaveDeckData(theDeck);

        // Store the current node state within the command for the save
        itsDataStore.StoreCurrentNodeStates(_drawCommandsToStore);

        itsFileIO.SaveCommands(theDeck, _item, _drawCommandsToStore);
    }

    /// <summary>
    /// Adds an item whose ID, root command and texture come from the caller to the selected deck.
    /// Only the deck data is saved, not a screenshot or commands.
    /// </summary>
    public TTDeckItem AddDeckItemToSelectedDeck(string theDeckItemID, Guid theRootCommandID, Texture2D theTexture)
    {
        // Create deck item
        TTDeckItem _item = new TTDeckItem();
        _item.itsID = theDeckItemID;
        _item.SetTexture(theTexture);
        _item.SetMain(false);
        _item.itsRootCommandID = theRootCommandID;
        _item.ActionDestroy += HandleDestroyDeckItem;
        _item.ActionSelect += HandleDeckItemSelect;
        _item.ActionSetMain += HandleDeckItemSetMain;

        // Set deckitem into selected Deck
        TTDeck _selectedDeck = GetSelectedDeck();
        if (_selectedDeck == null)
        {
            _selectedDeck = itsMyDeck;
        }

        // The order is taken before the add, so the item sorts last in the chosen deck.
        _item.SetOrder(GetNextDeckitemOrderNumber(_selectedDeck));
        _selectedDeck.GetDeckItems().Add(_item);
        _selectedDeck.GetDeckItems().Sort(CompareDeckItems);

        if (_selectedDeck.GetDeckItems().Count == 1 && _selectedDeck != itsMyDeck)
        {
            _selectedDeck.GetDeckItems()[0].SetMain(true);
        }

        itsFileIO.SaveDeckData(_selectedDeck);

        if (EventDecksItemsChanged != null)
        {
            EventDecksItemsChanged(false);
        }

        return _item;
    }

    /// <summary>
    /// An empty deck gives 1, and orders 2 and 7 give 8. Orders of 0 or below count as 0.
    /// </summary>
    private int GetNextDeckitemOrderNumber(TTDeck theDeck)
    {
        var _maxOrder = 0;
        foreach (var deckItem in theDeck.GetDeckItems())
        {
            if (deckItem.GetOrder() > _maxOrder)
                _maxOrder = deckItem.GetOrder();
        }

        return _maxOrder + 1;
    }


    private void HandleDeckDestroy(TTDeck theDeck)
    {
        DestroyDeck(theDeck);
    }

    private void HandleDestroyDeckItem(TTDeckItem theDeckItem, TTDeck theDeck)
    {
        DestroyDeckItem(theDeckItem, theDeck);
    }

    /// <summary>
    /// Makes selection exclusive by deselecting every other listed deck, and the trash deck unless
    /// it is the chosen one. The choice is then saved through SetLastSelectedDeckID, which needs
    /// save data set.
    /// </summary>
    private void HandleDeckSelect(TTDeck theDeck)
    {
        // Deselect all decks
        foreach (TTDeck d in itsDecks)
        {
            if (theDeck != d)
                d.SetDeselected();
        }
        if (theDeck != itsMyDeck && itsMyDeck != null)
            itsMyDeck.SetDeselected();

        SetLastSelectedDeckID(theDeck.itsID);

        if (EventDeckSelectionChanged != null)
        {
            EventDeckSelectionChanged();
        }
    }

    public void SetLastSelectedDeckID(string theLastSelectedDeckID)
    {
        itsSaveData.SetLastOpenedDeckID(theLastSelectedDeckID);
        // Each selection change writes the save file.
        itsFileIO.SaveDataToFile();
    }

    public string GetLastOpenedDeckID()
    {
        // Returns empty when no save data has been set.
        if (itsSaveData == null)
            return string.Empty;

        return itsSaveData.GetLastOpenedDeckID();
    }

    //Find a deck with a specific name
    public TTDeck GetDeckWithName(string theName)
    {
        // Only listed decks are searched, not the trash deck. The first name match wins; with no
        // match it logs and returns null.
        foreach (TTDeck deck in itsDecks)
        {
            if (deck.itsName == theName)
                return deck;
        }

        Debug.LogError("No Deck with id: " + theName + " found!");
        return null;
    }

    public TTDeck GetDeckWithID(string theID)
    {
        // The trash deck is checked before the listed decks.
        if (itsMyDeck != null && itsMyDeck.itsID == theID)
            return itsMyDeck;

        foreach (TTDeck deck in itsDecks)
        {
            if (deck.itsID == theID)
                return deck;
        }

        Debug.LogError("No Deck with id: " + theID + " found!");
        return null;
    }

    private void HandleDeckItemSetMain(TTDeckItem theDeckItem)
    {
        // Clears the main flag on the other items of the currently selected deck, not of the
        // item's own deck, so the item is expected to belong to the selected deck. All listed
        // decks are saved afterwards.
        List<TTDeckItem> _deckItems = GetSelectedDeck().GetDeckItems();
        foreach (TTDeckItem di in _deckItems)
        {
            if (di != theDeckItem)
            {
                di.SetMain(false);
            }
        }

        if (EventDecksItemsChanged != null)
        {
            EventDecksItemsChanged(false);
        }

        SaveDecksToFiles();
    }

    private void HandleDeckItemSelect(TTDeckItem theDeckItem, Vector2 theWorldPosition, TTDataStore.eLoadType theLoadType)
    {
        // Items written by a newer serializer version are refused with a GUI message key instead
        // of being loaded.
        if (theDeckItem.GetVersion() > TTDeckItem.itsSerializerVersion)
        {
            // cannot load deckitem version!
            TTGuiMessageSystem _guiMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
            TTGuiMessage _message = new TTGuiMessage();
            _message.itsShowBigTexture = false;
            _message.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
            _message.itsMessage = "MSG_CannotLoadDeckItem";
            _guiMessageSystem.AddMessage(_message, false, "");
            return;
        }

        List<TTDrawCommandBase> _drawCommands = itsFileIO.LoadCommands(theDeckItem.GetDeck(), theDeckItem, theDeckItem.GetVersion());
        // A null result is ignored silently, while an empty list is logged and stops the load.
        if (_drawCommands != null)
        {
            if (_drawCommands.Count == 0)
            {
                Debug.LogError("No commands to load in deckitem with id: " + theDeckItem.itsID);
                return;
            }
            if (EventLoadCommands != null)
            {
                EventLoadCommands(theDeckItem.itsRootCommandID, _drawCommands, theWorldPosition, theLoadType);
            }
        }
    }

    /// <summary>
    /// Returns the first selected listed deck, or the trash deck when none is selected. The result
    /// is null only if itsMyDeck is unset.
    /// </summary>
    public TTDeck GetSelectedDeck()
    {
        foreach (TTDeck d in itsDecks)
        {
            if (d.GetSelected())
                return d;
        }
        return itsMyDeck;
    }

    /// <summary>
    /// Items are destroyed first, each one deleting its own files. Then the deck is removed,
    /// another deck is selected, and the deck's own files are deleted.
    /// </summary>
    private void DestroyDeck(TTDeck theDeck)
    {
        // Destroy all deckitems make sure to copy the list as it is changed while we iterate
        foreach (TTDeckItem di in theDeck.GetDeckItems().ToArray())
        {
            DestroyDeckItem(di, theDeck);
        }

        RemoveDeck(theDeck);

        itsFileIO.DeleteDeckFromFile(theDeck);
    }

    private void DestroyDeckItem(TTDeckItem theDeckItem, TTDeck theDeck)
    {
        // Remove the item
        RemoveDeckItem(theDeckItem, theDeck, true);

        // Restore order
        itsFileIO.RestoreOrder(theDeck);

        // Destroy files
        itsFileIO.DeleteDeckItemFromFile(theDeckItem, theDeck);
    }

    /// <summary>
    /// Removes items from index 0 until 29 remain; after sorting, index 0 holds the lowest order.
    /// For example, 32 items lose 3. It runs before MoveDeckItemToTrash appends an item, so the
    /// trash then holds at most 30. These removals raise no event.
    /// </summary>
    private void AdaptTrashSize()
    {
        List<TTDeckItem> _deckItems = itsMyDeck.GetDeckItems();
        int _toMuchItems = _deckItems.Count - 29;
        if (_toMuchItems > 0)
        {
            for (int i = 0; i < _toMuchItems; i++)
            {
                TTDeckItem _firstItem = _deckItems[0];
                _deckItems.Remove(_firstItem);
                itsFileIO.DeleteDeckItemFromFile(_firstItem, itsMyDeck);
            }
        }
    }

    /// <summary>
    /// Removes the item from its deck with the main-item repair and trims the trash. It then
    /// appends the item to the trash with order one past the trash's highest and saves both decks.
    /// The item's own deck reference is not changed here.
    /// </summary>
    private void MoveDeckItemToTrash(TTDeckItem theDeckItem, TTDeck theDeck)
    {
        // Remove the item
        RemoveDeckItem(theDeckItem, theDeck, false);

        // Limit Size of Trash to 30
        AdaptTrashSize();

        List<TTDeckItem> _deckItems = itsMyDeck.GetDeckItems();

        int _order = 0;
        if (_deckItems.Count == 0)
        {
            // An empty trash starts at 0, whereas GetHighestTrashOrder + 1 would give 1.
            _order = 0;
        }
        else
        {
            _order = GetHighestTrashOrder() + 1;
        }

        // Set the new Order
        theDeckItem.SetOrder(_order);
        itsMyDeck.GetDeckItems().Add(theDeckItem);

        // Sort
        itsMyDeck.GetDeckItems().Sort(CompareDeckItems);

        // Save 
        itsFileIO.SaveDeckData(theDeck);
        itsFileIO.SaveDeckData(itsMyDeck);
    }

    private string GetGUID()
    {
        // A new random GUID string per call, used for the IDs of new decks and items.
        return System.Guid.NewGuid().ToString();

    }

    /// <summary>
    /// Copies each file of the source directory into the destination, creating the destination if
    /// needed, and recurses into subdirectories when copySubDirs is true. A missing source throws
    /// before anything is created. CopyTo with overwrite false throws when a file of that name
    /// already exists.
    /// </summary>
    private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // Subdirectories are listed before any files are copied.
        DirectoryInfo[] dirs = dir.GetDirectories();

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string tempPath = Path.Combine(destDirName, file.Name);
            file.CopyTo(tempPath, false);
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
            }
        }
    }
}
