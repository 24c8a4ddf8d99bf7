/*
 * Drives the player with typed scripts to check menus and settings end to end, from the tree dumps
 * in its output and from the PlayerPrefs.txt it writes. Most tests start a PlayerRun on a fresh
 * data folder; the ones that call into the player's assemblies, for a translation, a skin manager
 * or the stroke simulator, use an IsolatedPlayer in the in-process collection instead. Shared
 * script prefixes such as itsOpenUserInterface and itsCloseWelcome begin the runs, and a second
 * IsolatedPlayer on the first one's data folder stands for the next start. The assertions match
 * dump lines of the form name, position in parentheses, and quoted text.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Jobs A1, H1-H10: the menus and settings as their user runs them from the player.
public class MenuTests
{
    /// <summary>
    /// Runs ten frames, closes the welcome menu, then opens the main menu and from it the user
    /// interface menu.
    /// </summary>
    const string itsOpenUserInterface = "frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\ntap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\n"
        + "tap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonUserInterface\n";

    /// <summary>
    /// The settings file in the player's data folder, a setting a line with tabs between type, key
    /// and value.
    /// </summary>
    static string GetPrefs(PlayerRun thePlayer)
    {
        return File.ReadAllText(Path.Combine(thePlayer.itsDataFolder, "PlayerPrefs.txt"));
    }

    [Fact]
    public void TheMainMenuOpensItsSubmenusAndClosesAndQuitAsksFirst()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Opens the user interface menu and closes it through its header, taps the version
            // button three times, opens about and closes help by tapping anywhere, asks to quit
            // and answers no, then asks again and answers yes before a final dump.
            string anOutput = aPlayer.Run(itsOpenUserInterface
                + "tree TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonHeader\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonVersion\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonVersion\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonVersion\n"
                + "tree TTGUI/TTGuiMenuManager/itsPanelMenuDebug\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonAbout\n"
                + "tap TTGUI/itsButtonClickAnywhere\ntree TTGUI/TTGuiMenuManager/itsPanelMenuHelp\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonQuit\n"
                + "tree TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsText\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsButtonNo\nframes 5\ntree TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsLabelVersion\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonQuit\ntap TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsButtonYes\n"
                + "tree TTGUI\n");
            // The user interface menu was open when it was dumped.
            Assert.Contains("itsPanelMenuUserInterface (", anOutput);
            // the debug menu needs itsEnableDebugMenu, off by default
            Assert.Contains("itsPanelMenuDebug [off]", anOutput);
            // Tapping anywhere closed the help menu.
            Assert.Contains("itsPanelMenuHelp [off]", anOutput);
            // The question is the text of the yes/no panel after Quit.
            Assert.Contains("itsText (960, 540, 0) \"Do you really want to quit Tagtool?\"", anOutput);
            // After No, the main menu's label shows the version and build number.
            Assert.Contains("itsLabelVersion (960, 540, 0) \"3.0.0 b300\"", anOutput);
            // Yes quits: the player stops before the last tree
            Assert.DoesNotContain("TTGuiMenuManager (", anOutput);
        }
    }

    [Fact]
    public void TheUserInterfaceTogglesWriteTheirSettingsAndShowTheirPanels()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Dumps the learning panel's title first, then taps five toggles in turn and dumps the
            // FPS counter, the learning panel and the main menu button.
            string anOutput = aPlayer.Run(itsOpenUserInterface + "tree TTGUI/TTGuiLearningModePanel/itsTitle\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonLeftHanded\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonShowFPSCounter\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonButtonLabels\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonUseLagacyUI\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonLearningMode\n"
                + "tree TTGUI/TTGuiMenuManager/itsPanelFPSCounter\ntree TTGUI/TTGuiLearningModePanel\ntree TTGUI/TTGuiPanelMeta/itsButtonMainMenu\n");
            // With ShowFPSCounter on, the counter shows 60 FPS.
            Assert.Contains("itsText (960, 540, 0) \"60 FPS\"", anOutput);
            // at the start the learning panel shows its paint-mode text
            Assert.Contains("itsTitle (1215, 1020, 0) \"Paint mode\"", anOutput);
            // learning mode was on at the first start: the toggle turns it and its panel off
            Assert.Contains("TTGuiLearningModePanel [off]", anOutput);
            // The button labels toggle turned them off.
            Assert.Contains("_buttonLabel [off]", anOutput);
            // Each toggle writes its setting as 1 or 0: the two turned on read 1, the three turned
            // off read 0.
            string aPrefs = GetPrefs(aPlayer);
            Assert.Contains("LeftHanded\t1", aPrefs);
            Assert.Contains("ShowFPSCounter\t1", aPrefs);
            Assert.Contains("ShowButtonLabels\t0", aPrefs);
            Assert.Contains("UseLagacyUI\t0", aPrefs);
            Assert.Contains("LearningMode\t0", aPrefs);
        }
    }

    [Fact]
    public void TheInputBindingsListTheActionsAndRemapAMidiControlOfADeviceConnectedAtTheStart()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The --midi argument connects a device at the start; sending note 60 while the tapped
            // binding waits remaps its MIDI control, and the reset then restores all bindings.
            string anOutput = aPlayer.Run(itsOpenUserInterface
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonInputBindings\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuInputBindings/itsContainer/itsButtonTemplate(Clone)/itsButtonBindingMidi\n"
                + "midi note 60\ntree TTGUI/TTGuiMenuManager/itsPanelMenuInputBindings/itsContainer\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuInputBindings/itsButtonResetAllToDefaultValues\n"
                + "tree TTGUI/TTGuiMenuManager/itsPanelMenuInputBindings/itsContainer\n", "--midi");
            // The last container dump is the one after the reset, so splitting the output there
            // separates before from after.
            int aReset = anOutput.LastIndexOf("itsContainer (");
            Assert.Contains("itsLabelActionTitle (960, 540, 0) \"New Layer\"", anOutput);
            // A default binding shows in the colour #ffd500ff, here the delete key for the New
            // Layer action.
            Assert.Contains("itsBindingKeyboarTitle (960, 540, 0) \"<color=#ffd500ff>delete</color>\"", anOutput);
            // the remapped control in the others' colour, until the reset
            Assert.Contains("itsBindingMidiTitle (960, 540, 0) \"<color=#00b3ffff>note060</color>\"", anOutput.Substring(0, aReset));
            Assert.DoesNotContain("note060", anOutput.Substring(aReset));
            // After the reset note060 is gone and the default note036 is back in the default
            // colour.
            Assert.Contains("itsBindingMidiTitle (960, 540, 0) \"<color=#ffd500ff>note036</color>\"", anOutput.Substring(aReset));
        }
    }

    [Fact]
    public void KeyboardAndMidiActionsDriveTheApp()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Note 47 leads to a layer in the scene graph dump; the escape key then quits, so the
            // last dump prints nothing.
            string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\nmidi note 47\ntree TTSceneGraph\nkey escape\ntree TTGUI\n");
            // A layer's name carries a hex ID after layer_.
            Assert.Matches(@"\n  layer_[0-9a-f]+ ", anOutput);
            // Escape outside fullscreen quits
            Assert.DoesNotContain("TTGuiMenuManager (", anOutput);
        }
    }

    [Fact]
    public void WithoutAPurchaseTheProFeaturesAnswerWithTheProMessageAndTheBuyMenu()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Opens the buy menu and tries Buy, then Restore, answering No to each message, and
            // then tries to start a network session and runs 30 frames before the dumps.
            string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonHeader\ntree TTGUI/TTGuiMenuManager/itsPanelMenuBuy\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuBuy/itsButtonBuy\ntree TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsText\ntap TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsButtonNo\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonHeader\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuBuy/itsButtonRestore\ntree TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsText\ntap TTGUI/TTGuiMenuManager/itsPanelMenuYesNo/itsButtonNo\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonNetwork\ntap TTGUI/TTGuiMenuManager/itsPanelMenuNetwork/itsButtonStartSession\nframes 30\n"
                + "tree TTGUI/TTGuiMenuManager/itsPanelMenuNetworkSessionCreate\ntree TTGuiMessageSystem\n");
            // The main menu's header opens the buy menu.
            Assert.Contains("itsPanelMenuBuy (", anOutput);
            // the store stand-in answers unpaid: the purchase is declined, nothing is restored
            Assert.Contains("itsText (960, 540, 0) \"The payment was declined.\"", anOutput);
            Assert.Contains("itsText (960, 540, 0) \"No purchases could be restored.\"", anOutput);
            // Without the purchase the session-create menu stays closed and the message system
            // shows the Pro message instead.
            Assert.Contains("itsPanelMenuNetworkSessionCreate [off]", anOutput);
            Assert.Contains("\"This is a Tagtool Pro feature.\"", anOutput);
            // The purchase flag stays 0 in the settings.
            Assert.Contains("PurchasedPro\t0", GetPrefs(aPlayer));
        }
    }

    [Fact]
    public void HelpOpensTheCommunityLinkTheSupportLinksAndTheWelcomeMenu()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Opens help, then the community and support links, the website and email buttons,
            // goes back, and opens the welcome screens.
            string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonAbout\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuHelp/itsButtonCommunity\ntap TTGUI/TTGuiMenuManager/itsPanelMenuHelp/itsButtonSupport\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuSettingsSupport/itsButtonWebsite\ntap TTGUI/TTGuiMenuManager/itsPanelMenuSettingsSupport/itsButtonEmail\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuSettingsSupport/itsButtonBack\ntree TTGUI/TTGuiMenuManager/itsPanelMenuHelp\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuHelp/itsButtonWelcomeScreens\ntree TTGUI/TTGuiMenuManager/itsPanelMenuWelcome\n");
            // Each link is handed to OpenURL, which the player prints with its URL.
            Assert.Contains("OpenURL: https://www.drawing-community.example/", anOutput);
            Assert.Contains("OpenURL: http://www.vendor.example", anOutput);
            // The email link's subject and body are percent-encoded, spaces as %20.
            Assert.Contains("OpenURL: mailto:support@vendor.example?subject=My%20Message&body=Sent%20from%20Tagtool", anOutput);
            // Back returns to the help menu
            Assert.Contains("itsPanelMenuHelp (", anOutput);
            // The welcome screens button opens the welcome menu again.
            Assert.Contains("itsPanelMenuWelcome (", anOutput);
        }
    }
}

// Job H3: the language menu reaches each offered language's locale and its .po texts.
[Collection("in-process")]
public class LanguageTests
{
    [Fact]
    public void TheLanguageMenuSwitchesTheLocaleAndTheGetTextsWithoutAnErrorAtTheFirstStart()
    {
        // An IsolatedPlayer lets the test ask GetText for a translation inside the player's own
        // assemblies.
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // Switches to ZH, closes the menu by tapping anywhere and runs 70 frames before the
            // learning panel's title is dumped.
            string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n"
                + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonUserInterface\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonLanguage\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuSettingsLanguage/itsButtonZH\ntap TTGUI/itsButtonClickAnywhere\nframes 70\n"
                + "tree TTGUI/TTGuiLearningModePanel/itsTitle");
            // The title is now the ZH text of that panel.
            Assert.Contains("\"繪畫模式\"", anOutput);
            // GetText answers the key Custom from the ZH texts.
            Assert.Equal("自訂", aPlayer.Call("KGF.GetText", "GetTranslation", "Custom"));
            // The second run's output is added to the first, so the final check covers both
            // switches.
            anOutput += aPlayer.Run("tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonUserInterface\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonLanguage\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuSettingsLanguage/itsButtonDE\ntap TTGUI/itsButtonClickAnywhere\nframes 70\n"
                + "tree TTGUI/TTGuiLearningModePanel/itsTitle");
            // After the switch to DE, the title is the German text.
            Assert.Contains("\"Malmodus\"", anOutput);
            Assert.Equal("Benutzerdefiniert", aPlayer.Call("KGF.GetText", "GetTranslation", "Custom"));
            // a region button's label reads the German name
            Assert.Contains("_buttonLabel (960, 750, 0) \"Südamerika\"", aPlayer.Run("tap TTGUI/TTGuiPanelMeta/itsButtonNetwork\n"
                + "tap TTGUI/TTGuiMenuManager/itsPanelMenuNetwork/itsButtonRegion\nframes 3\ntree TTGUI/TTGuiMenuManager/itsPanelMenuNetworkRegion/itsContainer"));
            // Neither language switch at the first start may print a NullReferenceException.
            Assert.DoesNotContain("NullReferenceException", anOutput);
        }
    }
}

// Jobs H4 and H8: the player in this process and the test's own look at the skin chosen; the stroke
// simulator's toggle is in the debug menu, which no button reaches.
[Collection("in-process")]
public class MenuInProcessTests
{
    /// <summary>
    /// Ten frames, then the welcome menu closed: the start of the scripts here.
    /// </summary>
    const string itsCloseWelcome = "frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n";

    /// <summary>
    /// Calls a public instance method by name, since the objects come from the player's own
    /// assemblies and their types can't be named in this code.
    /// </summary>
    static object Invoke(object theObject, string theMethod, params object[] theArgs)
    {
        return theObject.GetType().GetMethod(theMethod).Invoke(theObject, theArgs);
    }

    // the user interface menu's skins button opens the skins menu
    static object OpenMenuSkins(IsolatedPlayer thePlayer)
    {
        thePlayer.Run(itsCloseWelcome + "tap TTGUI/TTGuiPanelMeta/itsButtonMainMenu\ntap TTGUI/TTGuiMenuManager/itsPanelMenuMain/itsButtonUserInterface\n"
            + "tap TTGUI/TTGuiMenuManager/itsPanelMenuUserInterface/itsButtonSkins\n");
        // The skin manager the scene holds, returned for the caller to inspect.
        return thePlayer.Call("Player.Scene", "GetSingleton", "TTGuiSkinManager");
    }

    [Fact]
    public void ARenamedAndChosenSkinIsFoundAgainAtTheNextStart()
    {
        // The default skin's button; its path stays the same after the rename, since the following
        // taps use it.
        const string aSkin = "TTGUI/TTGuiMenuManager/itsPanelMenuSettingsSkins/itsButtonDefault";
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            OpenMenuSkins(aPlayer);
            // Renames the skin to Stage in the input panel, taps it to choose it, and dumps its
            // label.
            string anOutput = aPlayer.Run("tap " + aSkin + "/itsButtonMore\ntap " + aSkin + "/itsButtonRename\n"
                + "type TTGUI/TTGuiPanelInput/itsInputField Stage\ntap TTGUI/TTGuiPanelInput/itsButtonConfirm\ntap " + aSkin + "\n"
                + "tree " + aSkin + "/Label\n");
            Assert.Contains("Label (960, 540, 0) \"Stage\"", anOutput);
            // A second player on the first one's data folder is the next start; the first stays
            // open meanwhile.
            using (IsolatedPlayer aSecond = new IsolatedPlayer("--data", aPlayer.itsDataFolder))
            {
                object aSkinManager = OpenMenuSkins(aSecond);
                // A current skin is set in the next start, and no message reports a skin that was
                // not loaded.
                Assert.NotNull(Invoke(aSkinManager, "GetCurrentSkin"));
                Assert.DoesNotContain("was not loaded", aSecond.Run("frames 2"));
            }
        }
    }

    [Fact]
    public void TheStrokeSimulatorDrawsAStrokeOnTheCurrentLayer()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // a layer to draw on, as the user makes it: a stroke of their own
            aPlayer.Run(itsCloseWelcome + "down TTGUI/TTGuiWorkspace 800 500\nmove TTGUI/TTGuiWorkspace 900 550\nup TTGUI/TTGuiWorkspace 900 550\nframes 2\n");
            // what the debug menu's toggle calls (the debug menu itself is off in the scene)
            object aSimulator = aPlayer.Call("Player.Scene", "GetSingleton", "TTInputSimulator");
            // The simulation runs during 30 frames and then stops; two more frames pass before the
            // dump.
            Invoke(aSimulator, "StartSimulation");
            aPlayer.Run("frames 30");
            Invoke(aSimulator, "StopSimulation");
            string anOutput = aPlayer.Run("frames 2\ntree TTSceneGraph\n");
            // Two lines, at eight spaces of indent, under the layer: the user's stroke and the
            // simulated one.
            Assert.Equal(2, Regex.Matches(anOutput, @"\n        line_\w+ ").Count);
            // The simulator's private itsObjectID names the line it drew, which is looked up in
            // the scene graph.
            object aLine = Invoke(aPlayer.Call("Player.Scene", "GetSingleton", "TTSceneGraph"), "GetSceneGraphNode",
                aSimulator.GetType().GetField("itsObjectID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(aSimulator));
            // The simulated line has vertices.
            Assert.True((int)Invoke(aLine, "GetVertexCount") > 0);
        }
    }
}
