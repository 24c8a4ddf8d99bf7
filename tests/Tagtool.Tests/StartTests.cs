/*
 * Drives the player through PlayerRun, handing Run a command script plus optional command-line
 * arguments and checking the printed text and the data folder it leaves behind.
 */
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartReadsTheDataClosesTheLoadingPanelAndOpensTheWelcomeMenu()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Ten frames let startup finish before both trees are dumped; the expected strings
            // depend on the dump's exact leading spaces, which show nesting depth.
            string anOutput = aPlayer.Run("frames 10\ntree TTGUI\ntree TTSceneGraph\n");
            Assert.Contains("\n    itsPanelMenuWelcome (", anOutput);
            Assert.Contains("\n  itsPanelLoading [off]", anOutput);
            Assert.Matches(@"\n  viewport_[0-9a-f]+ .*\n    recordingnode_[0-9a-f]+ .*\n      animationsnode_[0-9a-f]+ .*\n        camera_", anOutput);
            // Passing anOutput as the message prints the dump when the deck folder is missing.
            Assert.True(Directory.Exists(Path.Combine(aPlayer.itsDataFolder, "Documents", "Tagtool", "Decks", "My Deck_" + TTDeckList.itsMyDeckID)), anOutput);
        }
    }

    [Fact]
    public void TheStartRefusesTheProOption()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run("tree TTGUI\n", "-p");
            Assert.Contains("-p is not taken", anOutput);
            Assert.DoesNotContain("TTGUI", anOutput);

            // -p as another option's value is refused too, and nothing is written
            anOutput = aPlayer.Run("tree TTGUI\n", "--folder", "-p");
            Assert.Contains("-p is not taken", anOutput);
            Assert.DoesNotContain("TTGUI", anOutput);
            Assert.False(Directory.Exists(aPlayer.itsDataFolder));
        }
    }
}
