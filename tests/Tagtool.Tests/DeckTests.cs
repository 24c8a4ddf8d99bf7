using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Xunit;

public class DeckTests
{
    const string itsItem1 = "47a7e628-5707-4505-a540-9436840236bc";
    const string itsItem2 = "fa67d82b-da1b-4b36-9f8f-84faa32a191a";

    // the start: welcome menu closed, a stroke drawn, animation mode (the deck panel shows)
    const string itsToAnimationMode = "frames 10\ntap itsButtonStart\ndown TTGUI/TTGuiWorkspaceDraw 800 500\nmove TTGUI/TTGuiWorkspaceDraw 880 560\nup TTGUI/TTGuiWorkspaceDraw 950 600\nframes 5\ntap TTGUI/itsButtonOK\nframes 10\n";
    const string itsCards = "tree TTGUI/TTGuiPanelDecks/itsDeckItems/itsRectTransformScrollviewContent\n";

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
            string anOutput = aPlayer.Run(itsToAnimationMode + "tap TTGUI/TTGuiPanelDecks/itsButtonAddItem\nframes 5\n" + itsCards + "tree TTSceneGraph\n"
                + "tap TTGUI/TTGuiPanelDecks/itsDeckItems 960 50\nframes 2\ntap itsButtonInsert\nframes 10\ntree TTSceneGraph\n");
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
                + "down TTGUI/TTGuiPanelDecks/itsDeckItems 960 50\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 2000 50\nmove TTGUI/TTGuiPanelDecks/itsDeckItems 960 290\nup TTGUI/TTGuiPanelDecks/itsDeckItems 960 290\nframes 5\n");
            Assert.Equal(1, GetOrder(aNew[0]));
            anOutput = aPlayer.Run("frames 10\ntap TTGUI/itsButtonOK\nframes 10\ntap TTGUI/TTGuiPanelDecks/itsDeckItems 960 250\nframes 2\ntap itsButtonDelete\nframes 5\n" + itsCards);
            Assert.False(Directory.Exists(aNew[0]), anOutput);
            Assert.Equal(2, CountCards(anOutput));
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
