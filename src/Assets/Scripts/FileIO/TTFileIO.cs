/*
 * Loads and saves decks and deck items on disk, and at startup gathers translation, version,
 * color, background, skin and settings text from streaming assets. Start fetches the shared deck
 * list, data store and converter, prepares the default media folders (seeding an own deck when
 * none exists), then launches one asynchronous reader object per file. Each reader callback stores
 * its content and bumps a finished counter. CheckIfFinishes fires the completion events only once
 * every started reader has reported and the data store has signalled a clear. Decks live as
 * folders named name_ID, each holding a serialized data.dat and one subfolder per item with
 * data.dat, preview.png and a compressed commands.dat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class TTFileIO : KGFObject
{
    /// <summary>
    /// Templates cloned with Instantiate for each file read; each clone runs its own coroutine and
    /// raises its own callback.
    /// </summary>
    public TTFileReader itsFileReaderTemplate = null;
    public TTFileReaderBytes itsFileReaderBytesTemplate = null;
    /// <summary>
    /// Skin text keyed by skin file name without extension, e.g. "default"; filled by
    /// HandleEventFinishedReadingSkin.
    /// </summary>
    private Dictionary<String, String> itsSkinData = new Dictionary<string, string>();

    /// <summary>
    /// Raw file contents, empty until the matching reader reports back; the getters return them as
    /// they are.
    /// </summary>
    private string itsEnPoData = "";
    private string itsDePoData = "";
    private string itsZhPoData = "";
    private string itsVersionData = "";
    private string itsColorData = "";
    private string itsBackgroundData = "";
    private string itsSettingsData = "";

    private static String itsDecksPath = "decks";
    private static String itsTranslationPath = "translations";
    private static String itsVersionPath = "version";
    private static String itsSkinPath = "skins";
    private static String itsColorsPath = "colors";
    private static String itsBackgroundPath = "backgrounds";
    private static String itsSettingsPath = "settings";

    private static String itsTxtFileExtension = "txt";
    private static String itsPoFileExtension = "po";


    /// <summary>
    /// Counters gating CheckIfFinishes: started rises as each reader is launched, finished as each
    /// callback runs. Startup launches eight text readers, plus six byte readers when the two
    /// preinstalled decks are copied, so the target is 8 or 14.
    /// </summary>
    private int itsNumberOfStartedFileReaders = 0;
    private int itsNumberOfFinishedFileReaders = 0;

    public Action EventFinishedReadingSkins;
    public Action EventFinishedReadingSettings;
    public Action EventFinishedReadingColors;
    public Action EventFinishedReadingBackgrounds;
    public Action EventFinishedReadingAllData;

    private TTDeckList itsDeckList;
    private TTDeckConverter itsDeckConverter;
    private TTDataStore itsDataStore;

    /// <summary>
    /// Set by the data store's clear event; final loading waits for this as well as for the
    /// readers.
    /// </summary>
    private bool itsDataStoreCleared;

    private int callCounter;


    /// <summary>
    /// The clear may arrive before or after the readers finish, so it re-runs the completion check
    /// too.
    /// </summary>
    void HandleDataStoreClear(object theSender, EventArgs theArgs)
    {
        itsDataStoreCleared = true;
        CheckIfFinishes();
    }

    // Use this for initialization
    private void Start()
    {
        // Dependencies are fetched before the media setup and reads below, which both use the deck
        // list and the converter.
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsDeckList = KGFAccessor.GetObject<TTDeckList>();
        itsDeckConverter = KGFAccessor.GetObject<TTDeckConverter>();
        // Completion requires this event, so it is hooked before any reader is launched.
        itsDataStore.EventCleared += HandleDataStoreClear;
        // Runs first so the own deck and any preinstalled copies are set up before ReadAllData
        // loads decks and starts its readers.
        InitializeDefaultMediaDirectories();
        ReadAllData();
    }

    public Dictionary<string, string> GetSkinData()
    {
        return itsSkinData;
    }

    public string GetVersion()
    {
        // Version text has the form "version;build", e.g. "1.4;230" gives "1.4"; before the
        // version file is read the text is empty and this returns an empty string.
        var versionNumber = itsVersionData.Split(';')[0];
        return versionNumber;
    }

    public int GetBuildNumber()
    {
        // Takes the second field, e.g. "1.4;230" gives 230; int.Parse throws if the field is
        // missing or not numeric, so this must only be called after the version file has loaded.
        var builOnNumber = int.Parse(itsVersionData.Split(';')[1]);
        return builOnNumber;
    }

    public String GetEnPoData()
    {
        return itsEnPoData;
    }

    public String GetDePoData()
    {
        return itsDePoData;
    }

    public String GetZhPoData()
    {
        return itsZhPoData;
    }

    public String GetColorData()
    {
        return itsColorData;
    }

    public String GetBackgroundData()
    {
        return itsBackgroundData;
    }

    public String GetSettingsData()
    {
        return itsSettingsData;
    }

    void CheckIfFinishes()
    {
        // All three must hold: every launched reader has reported, at least one reader was
        // launched (so the check cannot pass before ReadAllData starts them), and the data store
        // has cleared.
        if (itsNumberOfFinishedFileReaders == itsNumberOfStartedFileReaders && itsNumberOfStartedFileReaders != 0 && itsDataStoreCleared)
        {
            // The configured language is applied before anything else reacts to the finished data.
            TTGlobals.SetLanguage(TTGlobals.GetSettingLanguage());
            // Decks are reloaded here because deck items copied by the preinstalled-deck readers
            // are only written after the earlier loads in Start.
            LoadDecksFromFile();
            if (EventFinishedReadingSkins != null)
            {
                EventFinishedReadingSkins.Invoke();
            }

            // Settings text is parsed after the skins event and before the colors and backgrounds
            // events.
            TTGlobals.ReadSettingsFile(GetSettingsData());
            if (EventFinishedReadingColors != null)
            {
                EventFinishedReadingColors.Invoke();
            }

            if (EventFinishedReadingBackgrounds != null)
            {
                EventFinishedReadingBackgrounds.Invoke();
            }

            if (EventFinishedReadingAllData != null)
            {
                EventFinishedReadingAllData.Invoke();
            }
        }
    }

    public static String GetStreaminAssetPath()
    {
        return "file://" + Application.streamingAssetsPath;
    }

    public static String GetDecksPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsDecksPath);
    }

    public static String GetTranslationPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsTranslationPath);
    }

    public static String GetVersionPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsVersionPath);
    }

    public static String GetSkinPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsSkinPath);
    }

    public static String GetColorsPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsColorsPath);
    }

    public static String GetBackgroundsPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsBackgroundPath);
    }


    public static String GetSettingsPath()
    {
        return Path.Combine(GetStreaminAssetPath(), itsSettingsPath);
    }

    public static String GetTxtFileExtension()
    {
        return itsTxtFileExtension;
    }

    public static String GetPoFileExtension()
    {
        return itsPoFileExtension;
    }

    public static string GetPathToDeckListPreinstalled()
    {
        // Same folder as GetDecksPath; preinstalled decks are read from its subfolders by deck ID.
        return Path.Combine(GetStreaminAssetPath(), "decks");
    }

    private string GetPathToSaveData()
    {
        // Save data sits beside the deck folders, e.g. <deck path>/savedata.dat.
        return GetPathToDecks() + "/savedata.dat";
    }

    public string GetPathToDecks()
    {
        // Comes from settings, so every deck path below follows the chosen folder;
        // EnsureDeckPathIsValid swaps in the default folder when the configured one does not
        // exist.
        return TTGlobals.GetSettingDeckSavePath();
    }

    public string GetPathToDeck(TTDeck theDeck)
    {
        // The folder name joins deck name and ID, e.g. name "Demo" and ID "7" give <deck
        // path>/Demo_7. The directory is created as a side effect, so even reads and deletes
        // create it first.
        var path = GetPathToDecks() + "/" + theDeck.GetName() + "_" + theDeck.itsID;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    private string GetPathToDeckData(TTDeck theDeck)
    {
        // Same folder as GetPathToDeck, with the deck's serialized object stored as data.dat.
        var path = GetPathToDecks() + "/" + theDeck.GetName() + "_" + theDeck.itsID;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path + "/data.dat";
    }

    private string GetPathToDeckItem(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        // Unlike the other item getters, this one creates only the deck folder, not the item
        // folder.
        return GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
    }

    private string GetPathToDeckItemData(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        // The item folder is named by the item ID inside the deck folder and is created if
        // missing.
        var path = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path + "/data.dat";
    }

    private string GetPathToDeckItemPreview(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        var path = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path + "/preview.png";
    }
    private string GetPathToDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        var path = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path + "/commands.dat"; 
    }

    private void LoadSaveDataFromFile()
    {
        // A missing file leaves the deck list's save data untouched; ReadAllData then creates a
        // fresh one.
        if (!File.Exists(GetPathToSaveData()))
        {
            return;
        }

        using (FileStream file = File.OpenRead(GetPathToSaveData()))
        {
            BinaryFormatter bf = new BinaryFormatter();
            // The cast throws if the file holds another type, and the exception is not caught
            // here.
            itsDeckList.SetSaveData((TTDeckListSaveData)bf.Deserialize(file));
        }
    }

    public void SaveDeckData(TTDeck theDeck)
    {
        var path = GetPathToDeckData(theDeck);
        var binaryFormatter = new BinaryFormatter();
        // File.OpenWrite does not truncate, so the old file is removed first; otherwise a shorter
        // serialization would leave stale trailing bytes.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        using (var file = File.OpenWrite(path))
        {
            binaryFormatter.Serialize(file, theDeck);
        }
    }

    public void SaveDeckItemData(TTDeckItem theDeckItem)
    {
        TTDeck deck = theDeckItem.GetDeck();
        // An item without a deck is attached to the selected deck, so it is saved under that
        // deck's folder.
        if (deck == null)
        {
            deck = itsDeckList.GetSelectedDeck();
            theDeckItem.SetDeck(deck);
        }
        
        var path = GetPathToDeckItemData(deck, theDeckItem);
    
        var binaryFormatter = new BinaryFormatter();
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        using (var file = File.OpenWrite(path))
        {
            binaryFormatter.Serialize(file, theDeckItem);
        }
    }

    public void DeleteDeckFromFile(TTDeck theDeck)
    {
        // GetPathToDeck creates the folder if missing, so it exists by the time it is checked; it
        // is then removed together with all its items. Errors such as locked files are logged, not
        // thrown.
        string path = GetPathToDeck(theDeck);

        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("could not delete folder: " + path + ": " + e);
        }
    }

    public void DeleteDeckItemFromFile(TTDeckItem theDeckItem, TTDeck theDeck)
    {
        // Each getter recreates the item folder if missing; the files are removed one by one, then
        // the folder recursively.
        string path = GetPathToDeckItemCommands(theDeck, theDeckItem);

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        path = GetPathToDeckItemPreview(theDeck, theDeckItem);

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        path = GetPathToDeckItemData(theDeck, theDeckItem);

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        path = GetPathToDeckItem(theDeck, theDeckItem);

        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }

        // The deck object is written again after its item's files are gone.
        SaveDeckData(theDeck);

    }

    public void SaveScreenShot(TTDeck theDeck, TTDeckItem theDeckItem, byte[] theBytes)
    {
        // The raw bytes are written as given; no image format check happens here.
        var path = GetPathToDeckItemPreview(theDeck, theDeckItem);
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        File.WriteAllBytes(path, theBytes);
    }

    public byte[] LoadScreenshot(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        // File.ReadAllBytes throws if the preview does not exist.
        var path = GetPathToDeckItemPreview(theDeck, theDeckItem);
        return File.ReadAllBytes(path);
    }

    public void SaveDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem, byte[] theData)
    {
        var path = GetPathToDeckItemCommands(theDeck, theDeckItem);
        // The compressor fills outputData and outputSize; on failure nothing is written, and any
        // earlier commands file stays.
        byte[] outputData = new byte[0];
        ulong[] outputSize = new ulong[1];
        
        bool success = brotli.compressBuffer(theData, ref outputData, outputSize, true, 9, 19, 0, 0);
        if (!success)
        {
            return;
        }
        
        File.WriteAllBytes(path, outputData);
    }

    public void SaveCommands(TTDeck theDeck, TTDeckItem theDeckItem, List<TTDrawCommandBase> aListDrawCommands)
    {
        var converter = new FileDataConverter();
        // Commands are serialized to bytes and compressed into commands.dat, then the item's
        // data.dat is rewritten, so both files are saved together.
        var commands = TTDrawCommandBase.CommandsToBytes(aListDrawCommands, converter);
        SaveDeckItemCommands(theDeck, theDeckItem, commands);
        SaveDeckItemData(theDeckItem);
    }

    public void SaveDeckItemFromNetwork(string theDeckItemID, string theRootCommandID, byte[] theDataScreenshot, byte[] theDataDeckItem)
    {
        // Falls back to the own deck when nothing is selected.
        var deck = itsDeckList.GetSelectedDeck();
        if (deck == null)
        {
            deck = itsDeckList.GetMyDeck();
        }
        // The ID becomes a folder name inside the deck folder, so empty IDs, path separators,
        // invalid file-name characters and the names . and .. are rejected before anything touches
        // disk; otherwise the item path could resolve outside the deck folder.
        if (string.IsNullOrEmpty(theDeckItemID) || theDeckItemID.IndexOfAny(new[] { '/', '\\' }) >= 0 || theDeckItemID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || theDeckItemID == "." || theDeckItemID == "..")
        {
            Debug.LogError("invalid deck item id from network: " + theDeckItemID);
            return;
        }
        var deckItem = new TTDeckItem();
        deckItem.itsID = theDeckItemID;
        deckItem.SetDeck(deck);
        SaveScreenShot(deck, deckItem, theDataScreenshot);
        // The screenshot is read back from disk into a texture; LoadImage resizes the zero-sized
        // texture to fit the image.
        var image = new Texture2D(0, 0);
        image.LoadImage(LoadScreenshot(deck, deckItem));
        image.wrapMode = TextureWrapMode.Clamp;
        SaveDeckItemCommands(deck, deckItem, theDataDeckItem);
        // new Guid throws on a malformed string, and by then the screenshot and commands have
        // already been written.
        var guid = new Guid(theRootCommandID);
        var item = itsDeckList.AddDeckItemToSelectedDeck(theDeckItemID, guid, image);
        SaveDeckItemData(item);
        
    }

    public List<TTDrawCommandBase> LoadCommands(TTDeck theDeck, TTDeckItem theDeckItem, int theVersion)
    {
        var bytes = LoadDeckItemCommands(theDeck, theDeckItem);
        // Null means decompression failed; a missing commands file throws from File.ReadAllBytes
        // instead.
        if (bytes == null) return null;
        var converter = new FileDataConverter(bytes);
        var commands = TTDrawCommandBase.BytesToCommands(converter);
        return commands;
    }

    public byte[] LoadDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem)
    {
        byte[] input = File.ReadAllBytes(GetPathToDeckItemCommands(theDeck, theDeckItem));
        byte[] outputData = new byte[0];
        
        // Decompresses the whole file and returns null rather than throwing when the data cannot
        // be decompressed.
        bool success = brotli.decompressBuffer(input, ref outputData, true, 0);
        if (success)
        {
            return outputData;
        }

        return null;
    }

    public void RenameDeck(TTDeck theDeck, string theNewDeckName)
    {
        string oldPath = GetPathToDeck(theDeck);
        // Keeps the _ID suffix. Later paths are built from GetName, so the deck's name must equal
        // theNewDeckName afterwards for them to find the moved folder. Move errors, e.g. an
        // existing target, are logged.
        string newPath = GetPathToDecks() + "/" + theNewDeckName + "_" + theDeck.itsID;
        try
        {
            Directory.Move(oldPath, newPath);
        }
        catch (Exception e)
        {
            Debug.LogError("could rename file:" + oldPath + " to " + newPath + ": " + e);
        }
    }

    void EnsureDeckPathIsValid()
    {
        // A missing configured folder is replaced by the default decks folder, and a delayed
        // message is queued when the message system exists.
        if (!Directory.Exists(TTGlobals.GetSettingDeckSavePath()))
        {
            string newPath = GetDefaultDecksPath();
            TTGuiMessageSystem messageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
            if (messageSystem)
            {                
                TTGuiMessage message = new TTGuiMessage();
                messageSystem.AddMessageDelayed("MSG_DeckFolderNotFound", 1f, false, "", 4f);
            }

            TTGlobals.SetSettingDeckSavePath(newPath);
        }
    }
    public void LoadDecksFromFile()
    {
        // Clearing first lets this run several times during startup without duplicating decks.
        itsDeckList.ClearDecks();
        EnsureDeckPathIsValid();        

        // Every subfolder of the deck path is treated as a deck; one without a readable data.dat
        // is logged and leaves deck null.
        var deckDirs = Directory.GetDirectories(GetPathToDecks());
        
        for(int i = 0; i < deckDirs.Length; ++i)
        {
            TTDeck deck = null;
            var deckPath = deckDirs[i] + "/data.dat";
            try
            {
                var binaryFormatter = new BinaryFormatter();
                using (var file = File.OpenRead(deckPath))
                {
                    deck = (TTDeck)binaryFormatter.Deserialize(file);
                    itsDeckList.AddDeck(deck);
                    // A deck whose ID contains the reserved own-deck ID is flagged and registered
                    // as the own deck.
                    if (deck.itsID.Contains(TTDeckList.itsMyDeckID))
                    {
                        deck.IsMyDeck = true;
                        itsDeckList.SetMyDeck(deck);
                    }
                }

            }
            catch (Exception e)
            {
                 Debug.LogError("could not load deck from file:" + deckPath + "/" + e);
            }

            // Items are scanned even when the deck failed to load; any exception for an item,
            // including a missing preview, is swallowed and that item is skipped.
            var deckItemDirs = Directory.GetDirectories(deckDirs[i]);
            foreach(var deckItemDir in deckItemDirs )
            {
                var path = deckItemDir + "/data.dat";
                try
                {
                    var binaryFormatter = new BinaryFormatter();
                    using (var file = File.OpenRead(path))
                    {
                        var deckItem = (TTDeckItem)binaryFormatter.Deserialize(file);
                        var image = new Texture2D(0, 0);
                        image.LoadImage(LoadScreenshot(deck, deckItem));
                        image.wrapMode = TextureWrapMode.Clamp;
                        itsDeckList.InitDeckItem(deck, deckItem, image);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (deck != null)
            {
                // Renumbering runs only after all items have been added to the deck.
                RestoreOrder(deck);
            }
        }
    }

    public void RestoreOrder(TTDeck theDeck)
    {
        // Orders start at 1 in the order GetDeckItems returns, e.g. three items get 1, 2, 3, and
        // each item's data.dat is rewritten with its new order.
        int order = 1;
        foreach (var deckItem in theDeck.GetDeckItems())
        {
            deckItem.SetOrder(order);
            SaveDeckItemData(deckItem);
            ++order;
        }
    }

    private void MovePreinstalledDecksToCorrectLocation(string theDeckID)
    {
        string deckName = theDeckID;
        // Source files sit in streaming assets under decks/<id>; the ID is also passed on as the
        // item folder name for the write handlers.
        string basePath = Path.Combine(GetPathToDeckListPreinstalled(), theDeckID);
        

        string commandsPath = Path.Combine(basePath, "commands.dat");
        TTFileReaderBytes commandReader = Instantiate<TTFileReaderBytes>(itsFileReaderBytesTemplate);
        commandReader.EventFinishedReadingFile += HandleEventFinishedReadingDeckItem1Commands;
        commandReader.ReadFileContent(commandsPath, deckName);
        // Each launched reader adds one to the started count that CheckIfFinishes compares
        // against.
        itsNumberOfStartedFileReaders++;  

        string dataPath = Path.Combine(basePath, "data.dat");
        TTFileReaderBytes dataReader = Instantiate<TTFileReaderBytes>(itsFileReaderBytesTemplate);
        dataReader.EventFinishedReadingFile += HandleEventFinishedReadingDeckItem1Data;
        dataReader.ReadFileContent(dataPath, deckName);
        itsNumberOfStartedFileReaders++;

        string previewImagePath = Path.Combine(basePath, "preview.png");
        TTFileReaderBytes previewImageReader = Instantiate<TTFileReaderBytes>(itsFileReaderBytesTemplate);
        previewImageReader.EventFinishedReadingFile += HandleEventFinishedReadingDeckItem1Preview;
        previewImageReader.ReadFileContent(previewImagePath, deckName);
        itsNumberOfStartedFileReaders++;
    }

    public void SaveDataToFile()
    {
        var binaryFormatter = new BinaryFormatter();
        // Deleted first for the same truncation reason as in SaveDeckData.
        if (File.Exists(GetPathToSaveData()))
        {
            File.Delete(GetPathToSaveData());
        }

        using (FileStream file = File.OpenWrite(GetPathToSaveData()))
        {
            binaryFormatter.Serialize(file, itsDeckList.GetSaveData());
        }
    }

    private void ReadAllData()
    {
        // Fetches the dependencies if Start has not set them yet.
        if (itsDeckList == null)
        {
            itsDeckList = KGFAccessor.GetObject<TTDeckList>();
            itsDeckConverter = KGFAccessor.GetObject<TTDeckConverter>();
        }

        LoadSaveDataFromFile();
        // With no save file yet, a fresh save data object is created and written right away.
        if (itsDeckList.GetSaveData() == null)
        {
            TTDeckListSaveData saveData = new TTDeckListSaveData();
            itsDeckList.SetSaveData(saveData);
            SaveDataToFile();
        }

        LoadDecksFromFile();

        // Path.ChangeExtension adds the dot, e.g. translations/en becomes translations/en.po.
        string pathEn = Path.Combine(GetTranslationPath(), "en");
        pathEn = Path.ChangeExtension(pathEn, GetPoFileExtension());
        var readerEn = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerEn.EventFinishedReadingFile += HandleEventFinishedReadingEnPo;
        readerEn.ReadFileContent(pathEn);
        itsNumberOfStartedFileReaders++;



        string pathDe = Path.Combine(GetTranslationPath(), "de");
        pathDe = Path.ChangeExtension(pathDe, GetPoFileExtension());
        var readerDe = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerDe.EventFinishedReadingFile += HandleEventFinishedReadingDePo;
        readerDe.ReadFileContent(pathDe);
        itsNumberOfStartedFileReaders++;

        string pathZh = Path.Combine(GetTranslationPath(), "zh");
        pathZh = Path.ChangeExtension(pathZh, GetPoFileExtension());
        var readerZh = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerZh.EventFinishedReadingFile += HandleEventFinishedReadingZhPo;
        readerZh.ReadFileContent(pathZh);
        itsNumberOfStartedFileReaders++;

        string pathVersion = Path.Combine(GetVersionPath(), "version");
        pathVersion = Path.ChangeExtension(pathVersion, GetTxtFileExtension());
        var readerVers = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerVers.EventFinishedReadingFile += HandleEventFinishedReadingVersion;
        readerVers.ReadFileContent(pathVersion);
        itsNumberOfStartedFileReaders++;

        string pathColors = Path.Combine(GetColorsPath(), "colors");
        pathColors = Path.ChangeExtension(pathColors, GetTxtFileExtension());
        var readerColors = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerColors.EventFinishedReadingFile += HandleEventFinishedReadingColors;
        readerColors.ReadFileContent(pathColors);
        itsNumberOfStartedFileReaders++;

        string pathBackgrounds = Path.Combine(GetBackgroundsPath(), "backgrounds");
        pathBackgrounds = Path.ChangeExtension(pathBackgrounds, GetTxtFileExtension());
        var readerBackgrounds = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerBackgrounds.EventFinishedReadingFile += HandleEventFinishedReadingBackgrounds;
        readerBackgrounds.ReadFileContent(pathBackgrounds);
        itsNumberOfStartedFileReaders++;

        // A single skin file, default.txt; its content is stored under the key "default".
        string[] skinPaths = { Path.Combine(GetSkinPath(), "default") };
        skinPaths[0] = Path.ChangeExtension(skinPaths[0], GetTxtFileExtension());
        foreach (var skinPath in skinPaths)
        {
            var readerSkin = Instantiate<TTFileReader>(itsFileReaderTemplate);
            readerSkin.EventFinishedReadingFile += HandleEventFinishedReadingSkin;
            readerSkin.ReadFileContent(skinPath);
            itsNumberOfStartedFileReaders++;
        }

        string pathSettings = Path.Combine(GetSettingsPath(), "global");
        pathSettings = Path.ChangeExtension(pathSettings, GetTxtFileExtension());
        var readerSettings = Instantiate<TTFileReader>(itsFileReaderTemplate);
        readerSettings.EventFinishedReadingFile += HandleEventFinishedReadingSettings;
        readerSettings.ReadFileContent(pathSettings);

        // This is the last of the eight readers that ReadAllData starts.
        itsNumberOfStartedFileReaders++;
    }

    private void HandleEventFinishedReadingVersion(String theFileContent, String thePath)
    {
        // Stored before the counter rises, so the version getters work once the completion events
        // fire.
        itsVersionData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }


    private void HandleEventFinishedReadingDeckItem1Commands(byte[] theFileContent, String thePath, String theDeckItemName)
    {
        // Writes into the own deck, which InitializeDefaultMediaDirectories sets before it
        // launches this reader.
        var deckList = KGFAccessor.GetObject<TTDeckList>();
        var dir = Path.Combine(GetPathToDeck(deckList.GetMyDeck()), theDeckItemName);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        var path = Path.Combine(dir, "commands.dat");
        // FileMode.Create truncates an existing file, and BinaryWriter.Write(byte[]) adds no
        // length prefix, so the file is a byte-for-byte copy.
        using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
        {
            writer.Write(theFileContent);

        }

        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingDeckItem1Data(byte[] theFileContent, String thePath, String theDeckItemName)
    {
        // Same copy as the commands handler, here for data.dat.
        var deckList = KGFAccessor.GetObject<TTDeckList>();
        var dir = Path.Combine(GetPathToDeck(deckList.GetMyDeck()), theDeckItemName);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        var path = Path.Combine(dir, "data.dat");
        using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
        {
            writer.Write(theFileContent);

        }

        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingDeckItem1Preview(byte[] theFileContent, String thePath, String theDeckItemName)
    {
        // Same copy as the commands handler, here for preview.png.
        var deckList = KGFAccessor.GetObject<TTDeckList>();
        var dir = Path.Combine(GetPathToDeck(deckList.GetMyDeck()), theDeckItemName);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        var path = Path.Combine(dir, "preview.png");
        using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
        {
            writer.Write(theFileContent);

        }

        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    /// <summary>
    /// Each text handler stores its content, counts itself as finished, then checks for completion.
    /// </summary>
    private void HandleEventFinishedReadingEnPo(String theFileContent, String thePath)
    {
        itsEnPoData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingDePo(String theFileContent, String thePath)
    {
        itsDePoData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingZhPo(String theFileContent, String thePath)
    {
        itsZhPoData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingColors(String theFileContent, String thePath)
    {
        itsColorData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingBackgrounds(String theFileContent, String thePath)
    {
        itsBackgroundData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingSkin(String theFileContent, String thePath)
    {
        // Dictionary.Add throws on a repeated key, so two skin files with the same base name
        // cannot both be read.
        itsSkinData.Add(Path.GetFileNameWithoutExtension(thePath), theFileContent);
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private void HandleEventFinishedReadingSettings(string theFileContent, string thePath)
    {
        itsSettingsData = theFileContent;
        itsNumberOfFinishedFileReaders++;
        CheckIfFinishes();
    }

    private string GetDefaultMediaPath()
    {
        // Default media lives in a fixed subfolder of the user's Documents folder.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Tagtool");
    }

    public string GetDefaultDecksPath()
    {
        return Path.Combine(GetDefaultMediaPath(), "Decks");
    }

    public string GetDefaultScreenshotsPath()
    {
        return Path.Combine(GetDefaultMediaPath(), "Screenshots");
    }

    public string GetDefaultVideosPath()
    {
        return Path.Combine(GetDefaultMediaPath(), "Videos");
    }

    private void InitializeDefaultMediaDirectories()
    {
        string decksPath = GetDefaultDecksPath();

        // The default deck folder must exist before loading, since EnsureDeckPathIsValid may point
        // the deck path to it.
        if (!Directory.Exists(decksPath))
        {
            Directory.CreateDirectory(decksPath);

        }

        LoadDecksFromFile();
        // With no own deck found, the converter runs first; if it still yields none, a new empty
        // own deck with the reserved ID is created, saved and registered, and two preinstalled
        // decks are copied into it asynchronously.
        if (itsDeckList.GetMyDeck() == null)
        {
            itsDeckConverter.StartConversion();

            if (itsDeckList.GetMyDeck() != null)
            {
                SaveDeckData(itsDeckList.GetMyDeck());
            }
            else
            {
                TTDeck myDeck = new TTDeck();
                myDeck.itsID = TTDeckList.itsMyDeckID;
                myDeck.SetName("My Deck");
                myDeck.IsMyDeck = true;
                SaveDeckData(myDeck);
                itsDeckList.SetMyDeck(myDeck);
                // Each call launches three byte readers, adding six to the started count in total.
                MovePreinstalledDecksToCorrectLocation("47a7e628-5707-4505-a540-9436840236bc");
                MovePreinstalledDecksToCorrectLocation("fa67d82b-da1b-4b36-9f8f-84faa32a191a");
            }
        }
        
        string screenshotPath = GetDefaultScreenshotsPath();
        string videoPath = GetDefaultVideosPath();
        
        if (!Directory.Exists(screenshotPath))
        {
            Directory.CreateDirectory(screenshotPath);

        }

        if (!Directory.Exists(videoPath))
        {
            Directory.CreateDirectory(videoPath);

        }
    }
}
