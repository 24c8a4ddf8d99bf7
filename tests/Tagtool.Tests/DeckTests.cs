using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Xunit;

// the E3 test's first start runs in this process
[Collection("in-process")]
public class DeckTests
{
    const string itsItem1 = "47a7e628-5707-4505-a540-9436840236bc";
    const string itsItem2 = "fa67d82b-da1b-4b36-9f8f-84faa32a191a";

    // the start: welcome menu closed, a stroke drawn, animation mode (the deck panel shows)
    public const string itsToAnimationMode = "frames 10\ntap itsButtonStart\ndown TTGUI/TTGuiWorkspaceDraw 800 500\nmove TTGUI/TTGuiWorkspaceDraw 880 560\nup TTGUI/TTGuiWorkspaceDraw 950 600\nframes 5\ntap TTGUI/itsButtonOK\nframes 10\n";
    public const string itsCards = "tree TTGUI/TTGuiPanelDecks/itsDeckItems/itsRectTransformScrollviewContent\n";

    static string GetMyDeck(PlayerRun thePlayer)
    {
        return Path.Combine(thePlayer.itsDataFolder, "Documents", "Tagtool", "Decks", "My Deck_" + TTDeckList.itsMyDeckID);
    }

    static int CountCards(string theOutput)
    {
        return Regex.Matches(theOutput, @"itsDeckItemTemplate\(Clone\)").Count;
    }

    static int GetOrder(string theItemFolder)
    {
        using (FileStream aFile = File.OpenRead(Path.Combine(theItemFolder, "data.dat")))
        {
            return ((TTDeckItem)new BinaryFormatter().Deserialize(aFile)).GetOrder();
        }
    }

    [Fact]
    public void TheFirstRunCreatesMyDeckWithThePreinstalledItems()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(itsToAnimationMode + itsCards + "tree TTGUI/TTGuiPanelDecks/itsToggleDecks\n");
            Assert.Equal(2, CountCards(anOutput));
            // other decks are Pro's: without a purchase the decks menu's toggle is hidden
            Assert.Contains("itsToggleDecks [off]", anOutput);
            foreach (string anItem in new[] { itsItem1, itsItem2 })
            {
                foreach (string aFile in new[] { "commands.dat", "preview.png" })
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "decks", anItem, aFile)), File.ReadAllBytes(Path.Combine(GetMyDeck(aPlayer), anItem, aFile)));
                }
                Assert.InRange(GetOrder(Path.Combine(GetMyDeck(aPlayer), anItem)), 1, 2);
            }
        }
    }

    [Fact]
    public void TheSelectionIsSavedAsADeckItemInsertedReorderedAndDeleted()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // save, then insert it at its original place: the newest card is the lowest (y 50)
            string anOutput;
            using (IsolatedPlayer aFirstStart = new IsolatedPlayer("--data", aPlayer.itsDataFolder))
            {
                anOutput = aFirstStart.Run(itsToAnimationMode + "tap TTGUI/TTGuiPanelDecks/itsButtonAddItem\nframes 5\n" + itsCards + "tree TTSceneGraph\n"
                    + "tap TTGUI/TTGuiPanelDecks/itsDeckItems 1870 50\nframes 2\ntap itsButtonInsert\nframes 10\ntree TTSceneGraph\n");
                // the inserted layer shows
                Assert.Equal(1f, (float)SceneInProcessTests.Invoke(SceneInProcessTests.GetLayer(aFirstStart, 1), "GetAlphaGlobal"));
            }
            string[] aNew = Directory.GetDirectories(GetMyDeck(aPlayer)).Where(aDir => !aDir.EndsWith(itsItem1) && !aDir.EndsWith(itsItem2)).ToArray();
            Assert.Single(aNew);
            foreach (string aFile in new[] { "commands.dat", "data.dat", "preview.png" })
            {
                Assert.True(new FileInfo(Path.Combine(aNew[0], aFile)).Length > 0, aFile);
            }
            Assert.Equal(3, CountCards(anOutput));
            string[] aTrees = anOutput.Split("TTSceneGraph (0, 0, 0)");
            Assert.Equal(1, Regex.Matches(aTrees[1], @"\n  layer_").Count);
            Assert.Equal(2, Regex.Matches(aTrees[2], @"\n  layer_").Count);
            Assert.Equal(3, GetOrder(aNew[0]));

            // the next start: drag the newest card out of the list and back in at the top; then delete it
            anOutput = aPlayer.Run("frames 10\ntap TTGUI/itsButtonOK\nframes 10\n"
                + "down TTGUI/TTGuiPanelDecks/itsDeckItems 1870 50\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 2000 50\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 1870 290\nup TTGUI/TTGuiPanelDecks/itsDeckItems 1870 290\nframes 5\n");
            Assert.Equal(1, GetOrder(aNew[0]));
            anOutput = aPlayer.Run("frames 10\ntap TTGUI/itsButtonOK\nframes 10\ntap TTGUI/TTGuiPanelDecks/itsDeckItems 1870 250\nframes 2\ntap itsButtonDelete\nframes 5\n" + itsCards);
            Assert.False(Directory.Exists(aNew[0]), anOutput);
            Assert.Equal(2, CountCards(anOutput));
        }
    }

    [Fact]
    public void ADeckItemDroppedOnTheCanvasIsInsertedWhereItWasDropped()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // the saved card dragged out of the deck column and dropped at (300, 300); a drag begun below the cards
            // brings nothing; then a stroke begun at (300, 300)
            string anOutput = aPlayer.Run(itsToAnimationMode + "tap TTGUI/TTGuiPanelDecks/itsButtonAddItem\nframes 5\n"
                + "down TTGUI/TTGuiPanelDecks/itsDeckItems 1870 50\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 300 300\nup TTGUI/TTGuiPanelDecks/itsDeckItems 300 300\nframes 10\n"
                + "down TTGUI/TTGuiPanelDecks/itsDeckItems 1870 900\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 600 600\nup TTGUI/TTGuiPanelDecks/itsDeckItems 600 600\nframes 10\n"
                + "tap TTGUI/TTGuiLayerArea/itsButtonLagacyPaint\n" + SceneTests.Stroke(300, 300) + "tap TTGUI/itsButtonOK\nframes 5\ntree TTSceneGraph\n");
            string[] aLayers = Regex.Matches(anOutput, @"\n  layer_\w+ (\([^,]*, [^,]*),").Select(theMatch => theMatch.Groups[1].Value).ToArray();
            Assert.Equal(3, aLayers.Length);
            Assert.Equal(aLayers[2], aLayers[1]);
            Assert.NotEqual(aLayers[0], aLayers[1]);
        }
    }

    [Fact]
    public void FavouritesInTheSelectedGroupAreListedAndSelectedOnTheFavouritesPanel()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // the setting as the debug menu leaves it (the stand-in's PlayerPrefs file: type, key, value a line)
            Directory.CreateDirectory(aPlayer.itsDataFolder);
            File.WriteAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"), "i\tUseFavourites\t1\n");
            const string aShowUngroup = "tree TTGUI/TTGuiInspectorActions/itsButtonUngroupNodes\n";
            const string aShowRows = "tree TTGUI/TTGuiInspectorAnimations/itsAnimationSlots\n";
            const string aShowSelection = "tree TTGUI/TTGuiFavouriteList/itsFavouriteControlTemplate(Clone)/itsImageSelection\n" + aShowUngroup + aShowRows;
            string anOutput = aPlayer.Run(SceneTests.TwoLayers + "tap TTGUI/TTGuiInspectorActions/itsButtonFavouriteTrue\nframes 3\ntree TTGUI/TTGuiInspectorActions/itsButtonFavouriteFalse\n"
                + SceneTests.BoxOnLayerArea + "tap TTGUI/TTGuiInspectorActions/itsButtonGroupNodeds\nframes 3\ntree TTGUI/TTGuiFavouriteList\n" + aShowUngroup
                + AnimationTests.itsRecordFreeHand + aShowRows
                + "tap TTGUI/itsPanelFavourites 50 50\nframes 3\n" + aShowSelection + "tap TTGUI/itsPanelFavourites 500 500\nframes 3\n" + aShowSelection);
            Assert.Contains("\nitsButtonFavouriteFalse (", anOutput);
            // the group holds one favourite: one control in the list, the inspector acts on the group (ungroup)
            Assert.Single(Regex.Matches(anOutput, @"itsFavouriteControlTemplate\(Clone\) "));
            // tapped on the panel, the favourite is selected and the inspector acts on it, a layer; empty space deselects it
            Assert.Equal(new[] { "", "(0.6, 1, 0, 1)", "[off]", "(0.5, 0.5, 0.5, 1)", "" }, Regex.Matches(anOutput, @"\n(itsImageSelection|itsButtonUngroupNodes) (\[off\] )?\([^)]*\)( color (\([^)]*\)))?")
                .Select(theMatch => theMatch.Groups[1].Value == "itsImageSelection" ? theMatch.Groups[4].Value : theMatch.Groups[2].Value.Trim()).ToArray());
            // the animation inspector's rows: the group's recording, none for the selected favourite, the group's again
            Assert.Equal(new[] { 1, 0, 1 }, anOutput.Split("\nitsAnimationSlots (").Skip(1).Select(theScreen => Regex.Matches(theScreen, @"itsGuiAnimationTemplate\(Clone\)").Count).ToArray());
        }
    }

    [Fact]
    public void AScreenshotIsSavedAsAPngInTheMediaFolder()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run("frames 10\ntap itsButtonStart\ntap TTGUI/TTGuiPanelMeta/itsButtonCaptureScreenshot\nframes 10\n");
            // the media folder is the SaveMediaLocation setting, by default the app's cache folder
            string[] aFiles = Directory.GetFiles(Path.Combine(aPlayer.itsDataFolder, "Cache"), "SavedScreen*.png");
            Assert.Single(aFiles);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(aFiles[0]).Take(4).ToArray());
            Assert.Contains("saved to path:" + aFiles[0], anOutput);
        }
    }
}

// Decks once Pro is bought: the test's own purchase through the store stand-in
[Collection("in-process")]
public class DeckProTests
{
    const string itsMenuDecks = "TTGUI/TTGuiMenuManager/itsPanelMenuDecks/";
    const string itsNewDeck = itsMenuDecks + "itsRectTransformScrollviewContent/#1";

    [Fact]
    public void WithProADeckIsCreatedSelectedRenamedAndDeleted()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            string aDecks = Path.Combine(aPlayer.itsDataFolder, "Documents", "Tagtool", "Decks");
            aPlayer.Run("frames 10\ntap itsButtonStart\ndown TTGUI/TTGuiWorkspaceDraw 800 500\nup TTGUI/TTGuiWorkspaceDraw 950 600\ntap TTGUI/itsButtonOK\nframes 10");
            Assert.True((bool)aPlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
            aPlayer.Run("frames 5\ntap TTGUI/TTGuiPanelDecks/itsToggleDecks\nframes 5\ntap " + itsMenuDecks + "itsButtonAddDeck\nframes 5\n"
                + "type TTGUI/TTGuiPanelInput/itsInputField Props\ntap TTGUI/TTGuiPanelInput/itsButtonConfirm\nframes 5");
            string aCreated = Assert.Single(Directory.GetDirectories(aDecks, "Props_*"));
            Assert.True(File.Exists(Path.Combine(aCreated, "data.dat")));

            // selected, its (empty) items replace My Deck's two
            string anOutput = aPlayer.Run("tap " + itsNewDeck + "\nframes 5\ntree TTGUI/TTGuiPanelDecks/itsDeckItems/itsRectTransformScrollviewContent");
            Assert.DoesNotContain("itsDeckItemTemplate(Clone)", anOutput);

            // renamed (after a rename to its own name, which changes nothing): the same deck under the new name
            anOutput = aPlayer.Run("tap " + itsNewDeck + "/itsButtonMore\ntap " + itsNewDeck + "/itsButtonRename\nframes 2\n"
                + "type TTGUI/TTGuiPanelInput/itsInputField Props\ntap TTGUI/TTGuiPanelInput/itsButtonConfirm\nframes 5\n"
                + "tap " + itsNewDeck + "/itsButtonMore\ntap " + itsNewDeck + "/itsButtonRename\nframes 2\n"
                + "type TTGUI/TTGuiPanelInput/itsInputField Shapes\ntap TTGUI/TTGuiPanelInput/itsButtonConfirm\nframes 5\ntree " + itsNewDeck + "/Label");
            Assert.Contains("\"Shapes\"", anOutput);
            Assert.Equal(new[] { Path.Combine(aDecks, "Shapes_" + aCreated.Substring(aCreated.IndexOf("Props_") + 6)) }, Directory.GetDirectories(aDecks, "*_*").Where(theDir => !theDir.Contains("My Deck_")));

            // deleted after the question: My Deck alone, selected again
            anOutput = aPlayer.Run("tap " + itsNewDeck + "/itsButtonMore\ntap " + itsNewDeck + "/itsButtonTrash\nframes 5\ntree TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsText\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsButtonYes\nframes 5\ntree " + itsMenuDecks + "itsRectTransformScrollviewContent\n" + DeckTests.itsCards);
            Assert.Contains("Shapes</b></color>?", anOutput);
            Assert.Empty(Directory.GetDirectories(aDecks, "Shapes_*"));
            Assert.Single(Regex.Matches(anOutput, @"itsButtonTemplate\(Clone\)"));
            Assert.Equal(2, Regex.Matches(anOutput, @"itsDeckItemTemplate\(Clone\)").Count);
        }
    }
}
