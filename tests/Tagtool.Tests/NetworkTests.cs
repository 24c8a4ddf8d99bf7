using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// G1-G5: LAN sessions between two players, each with its own data folder. Tagtool tells peers apart by their
// IP address, and a host's own client joins over 127.0.0.1; the second player therefore runs as a process in
// the tests' own network namespace (PeerNamespace) and reaches the host, TCP and discovery, at 10.213.0.1,
// this machine's side of the link. The host plays in this process, so that the test's own store call buys Pro.
[Collection("in-process")]
public class NetworkTests
{
    const string itsMenu = "TTGUI/TTGuiMenuManager/";
    const string itsOpenNetwork = "tap TTGUI/TTGuiPanelMeta/itsButtonNetwork\n";
    const string itsConfirm = "tap TTGUI/TTGuiPanelInput/itsButtonConfirm\n";
    /// <summary>
    /// Each call takes the next pair of ports, so sessions of different tests never share one; the
    /// first pair is 47902 and 47903, and 47900 itself is never used.
    /// </summary>
    static int itsNextPort = 47900;

    static string[] NewPorts()
    {
        // Interlocked keeps the pairs distinct even if two tests ask at once; Add answers the new
        // value, so the game port is always the even one of the pair.
        int aPort = Interlocked.Add(ref itsNextPort, 2);
        // The discovery port is the fourth element: G2_ASessionOfAnotherBuildIsRefused binds
        // aPorts[3] and relies on this order.
        return new[] { "--port", aPort.ToString(), "--discovery-port", (aPort + 1).ToString() };
    }

    // the ports of a session between the host here and a joiner in the namespace, discovered at the host's side of the link
    static string[] NewLanPorts()
    {
        // The namespace has to exist before its address is used as the discovery address or handed
        // to the joiner.
        PeerNamespace.Ensure();
        return NewPorts().Concat(new[] { "--discovery-address", PeerNamespace.HostAddress }).ToArray();
    }

    static InteractivePlayerRun NewJoiner(string[] thePorts)
    {
        // The prefix runs the joiner inside the namespace, so the host sees it at an address other
        // than its own client's 127.0.0.1.
        return new InteractivePlayerRun(PeerNamespace.GetPrefix(), thePorts);
    }

    // runs both players frame by frame for a while, so that their sockets talk in real time
    static void RunBoth(ITypedPlayer theHost, StringBuilder theHostOutput, ITypedPlayer theJoiner, StringBuilder theJoinerOutput, int theFrames)
    {
        for (int i = 0; i < theFrames; i++)
        {
            // The host always runs its frame first, then the joiner.
            theHostOutput.Append(theHost.Run("frames 1"));
            // With a null output the whole call is skipped, the joiner's Run included, so a host
            // alone can pass null for both joiner arguments.
            theJoinerOutput?.Append(theJoiner.Run("frames 1"));
            // The sleep lets real time pass between frames for the sockets; 30 frames take at
            // least 300 ms.
            Thread.Sleep(10);
        }
    }

    static string Rename(string theName)
    {
        // itsClear empties the field before the name is typed, so the new name replaces the old
        // one instead of being appended to it.
        return itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonSessionName\ntype " + itsClear + theName + "\n" + itsConfirm;
    }

    // names itself Hosty, buys Pro through the store stand-in and hosts a LAN session from the menu
    static IsolatedPlayer NewHost(string[] thePorts)
    {
        IsolatedPlayer aHost = new IsolatedPlayer(thePorts);
        // The ten frames let the menus come up before the first tap.
        aHost.Run("frames 10\n" + Rename("Hosty"));
        BuyPro(aHost);
        aHost.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\ntap " + itsMenu + "itsPanelMenuNetworkSessionCreate/itsButtonLocalAreaNetwork\n");
        return aHost;
    }

    // buys Pro through the store stand-in, with the test's own call
    static void BuyPro(IsolatedPlayer thePlayer)
    {
        // The store call answers whether the purchase went through; without Pro the hosting taps
        // would only show the Pro message.
        Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
        // The frames let the purchase reach the app before anything asks for Pro.
        thePlayer.Run("frames 5");
    }

    static string GetMessages(IsolatedPlayer thePlayer)
    {
        return thePlayer.Run("tree TTGuiMessageSystem");
    }

    [Fact]
    public void G1_HostingNeedsProThenStartsTheServerAndItsOwnClient()
    {
        string[] aPorts = NewPorts();
        using (IsolatedPlayer aPlayer = new IsolatedPlayer(aPorts))
        {
            // Without Pro the start button has to show the Pro message and leave the create panel
            // closed.
            aPlayer.Run("frames 10\n" + itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\n");
            Assert.Contains("This is a Tagtool Pro feature.", GetMessages(aPlayer));
            Assert.Contains("itsPanelMenuNetworkSessionCreate [off]", aPlayer.Run("tree TTGUI/TTGuiMenuManager"));
            // No dismisses the message, and the 200 frames let it clear before the second try.
            aPlayer.Run("tap TTGUI/itsPanel/TTGuiMessageSystem/itsButtonNo\nframes 200");

            BuyPro(aPlayer);
            aPlayer.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\ntap " + itsMenu + "itsPanelMenuNetworkSessionCreate/itsButtonLocalAreaNetwork\n");
            // With no joiner only the host runs; the 30 frames give the server and the host's own
            // client time to start.
            RunBoth(aPlayer, new StringBuilder(), null, null, 30);
            Assert.Contains("New session:", GetMessages(aPlayer));
            string aMenu = aPlayer.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork");
            Assert.Contains("itsButtonStartSession [off]", aMenu);
            // The stop button must not be off, so a running session shows it.
            Assert.DoesNotContain("itsButtonStopSession [off]", aMenu);
            // The session is stopped before the player is disposed, so its ports are let go.
            aPlayer.Run("tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStopSession\nframes 5");
        }
    }

    [Fact]
    public void G1_HostingFromTheCommandLineNeedsProToo()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string[] aPorts = NewPorts();
            // The -h option hosts from the command line; 400 frames give the attempt time before
            // the message tree is read.
            string anOutput = aPlayer.Run("frames 400\ntree TTGuiMessageSystem\n", aPorts.Concat(new[] { "-h", "Hosty" }).ToArray());
            Assert.Contains("\"This is a Tagtool Pro feature.\"", anOutput);
            // A missing translation would show its own text instead of the Pro message.
            Assert.DoesNotContain("No translation found", anOutput);
            // Without Pro the server must never start.
            Assert.DoesNotContain("start server", anOutput);
        }
    }

    /// <summary>
    /// Forty backspace escapes for the type command, so a field holding up to 40 characters is
    /// emptied first.
    /// </summary>
    static string itsClear = string.Concat(Enumerable.Repeat("\\b", 40));

    static string FindLanSessions()
    {
        return itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonFindSessions\ntap " + itsMenu + "itsPanelMenuNetworkSessionPreJoin/itsButtonLocalAreaNetwork\n";
    }

    // the tree lines of the waiting messages and of a menu, whatever else the message system shows first
    static string WaitFor(ITypedPlayer thePlayer, StringBuilder theOutput, ITypedPlayer theOther, string theTreePath, string theText)
    {
        string aTree = "";
        // There are at most 240 rounds of ten frames each, every frame sleeping 10 ms, so a
        // missing text gives up after at least 24 s.
        for (int i = 0; i < 240 && !aTree.Contains(theText); i++)
        {
            // The other player's output is thrown away; only the waiting player's output is kept.
            RunBoth(thePlayer, theOutput, theOther, new StringBuilder(), 10);
            aTree = thePlayer.Run("tree " + theTreePath);
        }
        // The last tree is answered even when the text never came; the caller's assert reports it.
        return aTree;
    }

    [Fact]
    public void G2_G3_JoiningFromTheListConnectsAndTheNewcomerGetsTheHostsScene()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aJoiner.Run("frames 10\n" + FindLanSessions());
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            string aList = aJoiner.Run("tree " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer");
            Assert.Contains("Hosty", aList);
            // Only one session is listed, so the first clone is Hosty's.
            aJoiner.Run("tap " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)");
            Assert.Contains("Connected to: <color=#00b3ffff> Hosty </color>", WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to"));

            // the newcomer holds the host's viewport besides its own
            string aHostScene = aHost.Run("tree TTSceneGraph");
            string aJoinerScene = aJoiner.Run("tree TTSceneGraph");
            string aViewport = System.Text.RegularExpressions.Regex.Match(aHostScene, @"viewport_[0-9a-f]+").Value;
            // An empty match would pass any Contains, so the viewport must be found first.
            Assert.NotEqual("", aViewport);
            Assert.Contains(aViewport, aJoinerScene);
            string aJoinerMenu = aJoiner.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork");
            Assert.DoesNotContain("itsButtonExitSession [off]", aJoinerMenu);
            // The host stops, and the frames let the joiner see the close before both are
            // disposed.
            aHost.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStopSession\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
        }
    }

    static string JoinByAddress()
    {
        return itsOpenNetwork + FindLanSessions() + "tap " + itsMenu + "itsPanelMenuNetworkSessions/itsButtonEnterIP\ntype " + itsClear + PeerNamespace.HostAddress + "\n" + itsConfirm;
    }

    [Fact]
    public void G2_G4_JoiningByAddressListsTheUsersAndARenameReachesThem()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aJoiner.Run("frames 10\n" + Rename("Joey") + JoinByAddress());
            // A join by address is announced with the address, not with the host's name.
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to: <color=#00b3ffff> " + PeerNamespace.HostAddress);

            // each lists the other (not itself) in the network menu
            aJoiner.Run(itsOpenNetwork);
            Assert.Contains("\"<color=#00b3ffff>Hosty</color>\"", WaitFor(aJoiner, aJoinerOutput, aHost, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Hosty"));
            aHost.Run(itsOpenNetwork);
            string aHostUsers = WaitFor(aHost, aHostOutput, aJoiner, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Joey");
            Assert.Contains("\"<color=#00b3ffff>Joey</color>\"", aHostUsers);
            // The host lists only others, never itself.
            Assert.DoesNotContain("Hosty", aHostUsers);

            // the host renames itself; the joiner's list shows the new name
            aHost.Run(Rename("Hostess"));
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            aJoiner.Run(itsOpenNetwork);
            string aJoinerUsers = WaitFor(aJoiner, aJoinerOutput, aHost, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Hostess");
            Assert.Contains("\"<color=#00b3ffff>Hostess</color>\"", aJoinerUsers);
            // The old name must be gone, not shown next to the new one.
            Assert.DoesNotContain("Hosty", aJoinerUsers);
            aHost.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStopSession\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
        }
    }

    [Fact]
    public void G5_ALeavingUserIsGoneAndAStoppedSessionEndsTheJoinersToo()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aJoiner.Run("frames 10\n" + Rename("Joey") + JoinByAddress());
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to");
            aHost.Run(itsOpenNetwork);
            WaitFor(aHost, aHostOutput, aJoiner, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Joey");

            // the joiner leaves: the host is told, and its list is empty again
            aJoiner.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonExitSession");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            // Once it has left, the joiner's exit button is off.
            Assert.Contains("itsButtonExitSession [off]", aJoiner.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork"));
            Assert.Contains("User left the session: <color=#00b3ffff> Joey </color>", WaitFor(aHost, aHostOutput, aJoiner, "TTGuiMessageSystem", "User left"));
            aHost.Run(itsOpenNetwork);
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            // The frames after reopening the menu let the list drop the user who left.
            Assert.DoesNotContain("Joey", aHost.Run("tree " + itsMenu + "itsPanelMenuNetwork/itsButtonContainer"));

            // it joins again, and the host stops the session: the joiner is told and out of it
            aJoiner.Run(JoinByAddress());
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to");
            aHost.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStopSession\nframes 5");
            Assert.Contains("The session was closed by the host.", WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "closed by the host"));
            Assert.Contains("itsButtonExitSession [off]", aJoiner.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork"));
            Assert.Contains("itsButtonStopSession [off]", aHost.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork"));
        }
    }

    const string itsStroke = "down TTGUI/TTGuiWorkspace 800 500 0\nmove TTGUI/TTGuiWorkspace 900 500 0\nmove TTGUI/TTGuiWorkspace 1000 600 0\nup TTGUI/TTGuiWorkspace 1000 600 0\nframes 5\n";
    const string itsFirstCard = "TTGUI/TTGuiLayerArea/itsLayerCardContainer/itsLayerCardUITemplate(Clone)";

    // the host plays; a joiner's tree shows it: a stroke drawn before the join, the background, an aim trail,
    // the bake of animation mode, the lock of a selection, its move and its recorded animation, the canvas; and a
    // stroke of the joiner's reaches the host
    [Fact]
    public void G3_WhatOnePlayerDoesShowsOnTheOthersScreen()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aHost.Run("tap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\nframes 5\n" + itsStroke);
            aJoiner.Run("frames 10\ntap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\n" + JoinByAddress());
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to");
            // The match is the layer's line and the three lines below it down to the stroke's line
            // node, indented eight spaces; the joiner must hold this same block.
            string aLayer = Regex.Match(aHost.Run("tree TTSceneGraph"), @"layer_\w+ \([^)]*\)\n.*\n.*\n.*\n        line_\w+").Value;
            // An empty match would pass the Contains below, so the layer must be found on the host
            // first.
            Assert.NotEqual("", aLayer);
            Assert.Contains(aLayer, aJoiner.Run("tree TTSceneGraph"));

            // the background (the Pro chooser), and an aim trail while the aim button is held
            string aBackground = Regex.Match(aHost.Run("tap TTGUI/TTGuiPanelMeta/itsButtonBackground\nframes 5\ntap " + itsMenu + "itsPanelMenuBackground/itsColorChooser 480 270\nframes 2\ntree TTCameraManager\ntap TTGUI/TTGuiPanelMeta/itsButtonBackground\nframes 5"), @"itsCameraGraphics .*").Value;
            // A black background would mean the chooser changed nothing.
            Assert.DoesNotContain("background (0, 0, 0, 1)", aBackground);
            aHost.Run("down TTGUI/TTGuiPanelInspectorPaint/itsButtonAim 100 100 0\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 1000 600 1\nframes 2");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            Assert.Contains(aBackground, aJoiner.Run("tree TTCameraManager"));
            // This exact trail position follows from the aim touch going from 900 500 to 1000 600;
            // other coordinates move it.
            Assert.Contains("itsTrailTemplate(Clone) (1.85, 2.78, 10.11)", aJoiner.Run("tree TTAim"));
            aHost.Run("up TTGUI/TTGuiWorkspace 1000 600 1\nup TTGUI/TTGuiPanelInspectorPaint/itsButtonAim 100 100 0\nframes 2");

            // animation mode bakes the host's line into a mesh, on the joiner too
            aHost.Run("tap TTGUI/itsButtonOK\nframes 5");
            aJoiner.Run("tap TTGUI/itsButtonOK\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            string aJoinerScene = aJoiner.Run("tree TTSceneGraph");
            // The first 12 characters are "layer_" and six of its id: they find the same layer
            // whatever its line shows after a bake or move.
            Assert.Matches(aLayer.Substring(0, 12) + @".*\n.*\n.*\n.*\n        mesh_", aJoinerScene);
            // After the bake the line node stays, switched off, at four spaces.
            Assert.Matches(@"\n    line_\w+ \[off\]", aJoinerScene);

            // the host selects the layer: the joiner's card shows it locked; the host moves it and records a move
            aHost.Run("tap " + itsFirstCard + "\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            // The blue line at this position is how the joiner's card shows the host's lock.
            Assert.Contains("itsLine (960, 547.13, 0) color (0, 0.7, 1, 1)", aJoiner.Run("tree " + itsFirstCard));
            aHost.Run("down TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2\ndown TTGuiWorkspaceTransform 900 500 0\nframes 2\nmove TTGuiWorkspaceTransform 950 500 0\nframes 3\nmove TTGuiWorkspaceTransform 1000 550 0\nframes 3\nup TTGuiWorkspaceTransform 1000 550 0\nup TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            string aMoved = Regex.Match(aHost.Run("tree TTSceneGraph"), aLayer.Substring(0, 12) + @".*").Value;
            // aJoinerScene was read before the move, so the moved line must be new to the joiner
            // and only reach it afterwards.
            Assert.DoesNotContain(aMoved, aJoinerScene);
            Assert.Contains(aMoved, aJoiner.Run("tree TTSceneGraph"));
            aHost.Run(AnimationTests.itsRecordFreeHand);
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 30);
            Assert.Matches(aLayer.Substring(0, 12) + @".*\n.*\n.*\n      animation_\w+ ", aJoiner.Run("tree TTSceneGraph"));

            // the joiner paints a stroke: a layer of its own on the host
            string aJoinerLayer = Regex.Match(aJoiner.Run("tap TTGUI/TTGuiLayerArea/itsButtonLagacyPaint\nframes 3\n" + itsStroke.Replace("800 500", "300 300") + "tree TTSceneGraph"), @"layer_\w+ \([^)]*\)(?=\n.*\n.*\n.*\n        line_)").Value;
            Assert.NotEqual("", aJoinerLayer);
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            Assert.Contains(aJoinerLayer, aHost.Run("tree TTSceneGraph"));

            // the host's canvas format reaches the joiner
            aHost.Run("tap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonCanvasFormat\ntap " + itsMenu + "itsPanelMenuGraphicsSettingsCanvasFormat/itsButton1024\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            // The canvas change is checked in the joiner's log, not in its tree.
            Assert.Contains("HandleCanvasChangedOverNetwork: 1024/1.33", aJoinerOutput.ToString());
        }
    }

    // the host pauses its recorded animation with the animations inspector's button: on the joiner it stops too, where the host's stopped
    [Fact]
    public void G3_PausingAnAnimationPausesItOnTheOthersScreen()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aJoiner.Run("frames 10\ntap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\n" + JoinByAddress());
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to");
            aHost.Run("tap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\nframes 5\n" + itsStroke + "tap TTGUI/itsButtonOK\nframes 5\ntap " + itsFirstCard + "\nframes 5\n" + AnimationTests.itsRecordFreeHand);
            aJoiner.Run("tap TTGUI/itsButtonOK\nframes 5");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 30);
            string aPlaying = aJoiner.Run("tree TTSceneGraph\nframes 10\ntree TTSceneGraph");

            aHost.Run("tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 1");
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            // Five positions: two of the joiner playing, two of the joiner after the pause, ten
            // frames apart, and then the host's.
            List<string> aPositions = AnimationTests.GetAnimationPositions(aPlaying + aJoiner.Run("tree TTSceneGraph\nframes 10\ntree TTSceneGraph") + aHost.Run("tree TTSceneGraph"));
            // Each tree must yield exactly one animation position, or the indices below point at
            // the wrong reads.
            Assert.Equal(5, aPositions.Count);
            // Positions 0 and 1 must differ to show it was playing, 2 and 3 must match to show it
            // stopped, and 4 against 3 shows it stopped where the host did.
            Assert.NotEqual(aPositions[0], aPositions[1]);
            Assert.Equal(aPositions[2], aPositions[3]);
            Assert.Equal(aPositions[4], aPositions[3]);
        }
    }

    // the host shares a deck item with the joiner: the users menu of the deck inspector; the joiner keeps it in its deck (an item saved by the host: a preinstalled one has the same ID on both)
    [Fact]
    public void G4_ADeckItemSentToAUserLandsInItsDeck()
    {
        string[] aPorts = NewLanPorts();
        StringBuilder aHostOutput = new StringBuilder(), aJoinerOutput = new StringBuilder();
        using (IsolatedPlayer aHost = NewHost(aPorts))
        using (InteractivePlayerRun aJoiner = NewJoiner(aPorts))
        {
            aJoiner.Run("frames 10\ntap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\n" + JoinByAddress());
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to");
            aHost.Run("tap " + itsMenu + "itsPanelMenuWelcome/itsButtonStart\nframes 5\n" + itsStroke + "tap TTGUI/itsButtonOK\nframes 10\ntap TTGUI/TTGuiPanelDecks/itsButtonAddItem\nframes 5");
            aJoiner.Run("tap TTGUI/itsButtonOK\nframes 10");
            // Single fails unless the joiner has exactly one My Deck folder.
            string aDeck = Directory.GetDirectories(Path.Combine(aJoiner.itsDataFolder, "Documents", "Tagtool", "Decks"), "My Deck_*").Single();
            // The two items at the start are what the shared one is counted against: 3 once it
            // lands.
            Assert.Equal(2, Directory.GetDirectories(aDeck).Length);

            // the host's new item: its lowest card
            string aCard = Regex.Matches(aHost.Run("tree TTGUI/TTGuiPanelDecks/itsDeckItems/itsRectTransformScrollviewContent"), @"itsDeckItemTemplate\(Clone\) \((\d+), ([\d.]+)").OrderBy(theMatch => float.Parse(theMatch.Groups[2].Value)).Select(theMatch => theMatch.Groups[1].Value + " " + theMatch.Groups[2].Value).First();
            aHost.Run("tap TTGUI/TTGuiPanelDecks/itsDeckItems " + aCard + "\nframes 2\ntap itsButtonShare\nframes 2");
            // The share button opens the users menu; its list fills only once the host knows the
            // joiner.
            WaitFor(aHost, aHostOutput, aJoiner, itsMenu + "itsPanelMenuNetworkUsers/itsContainer", "itsButtonTemplate(Clone)");
            aHost.Run("tap " + itsMenu + "itsPanelMenuNetworkUsers/itsContainer/itsButtonTemplate(Clone)\nframes 2");
            Assert.Contains("Received a deck item.", WaitFor(aJoiner, aJoinerOutput, aHost, "TTGUI/itsPanel/TTGuiMessageSystem", "Received a deck item."));
            // The shared item must be saved as a third folder, not only shown.
            Assert.Equal(3, Directory.GetDirectories(aDeck).Length);
            Assert.Equal(3, Regex.Matches(aJoiner.Run("tree TTGUI/TTGuiPanelDecks/itsDeckItems/itsRectTransformScrollviewContent"), @"itsDeckItemTemplate\(Clone\)").Count);
        }
    }

    // without a session, the users menu that a deck item's share button opens leads to the network menu
    [Fact]
    public void G4_WithoutASessionTheUsersMenuOpensTheNetworkMenu()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(DeckTests.itsToAnimationMode + "tap TTGUI/TTGuiPanelDecks/itsDeckItems 1870 50\nframes 2\ntap itsButtonShare\nframes 2\n"
                + "tap " + itsMenu + "itsPanelMenuNetworkUsers/itsButtonOpenNetworkSettings\ntree " + itsMenu + "itsPanelMenuNetwork\n");
            Assert.Contains("itsPanelMenuNetwork (", anOutput);
        }
    }

    // a session of another build is listed, but joining it is refused
    [Fact]
    public void G2_ASessionOfAnotherBuildIsRefused()
    {
        string[] aPorts = NewPorts();
        // aPorts[3] is the discovery port; the UDP socket on loopback takes the player's discovery
        // requests in the host's place.
        using (UdpClient aServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(aPorts[3]))))
        using (IsolatedPlayer aPlayer = new IsolatedPlayer(aPorts))
        {
            // answers discovery requests as a host of build 0 would (the stand-in's key/value response)
            MemoryStream aStream = new MemoryStream();
            BinaryWriter aWriter = new BinaryWriter(aStream, Encoding.UTF8);
            // The reply is a count of one, then a key and its value; BinaryWriter writes the int
            // as four little-endian bytes and each string UTF-8 with a length prefix.
            aWriter.Write(1);
            aWriter.Write("BroadcastData");
            // The session is named Elsewhere; the value ends in a NUL.
            aWriter.Write("0.1;0;Elsewhere\0");
            aWriter.Flush();
            byte[] aResponse = aStream.ToArray();
            aPlayer.Run("frames 10\n" + FindLanSessions());
            for (int i = 0; i < 20; i++)
            {
                aPlayer.Run("frames 2");
                // Every request waiting is answered to its own sender, for 20 rounds of two
                // frames.
                while (aServer.Available > 0)
                {
                    IPEndPoint aSender = new IPEndPoint(IPAddress.Any, 0);
                    aServer.Receive(ref aSender);
                    aServer.Send(aResponse, aResponse.Length, aSender);
                }
                Thread.Sleep(10);
            }
            Assert.Contains("Elsewhere", aPlayer.Run("tree " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer"));
            // The 60 frames let the refusal show before the message tree is read.
            string anOutput = aPlayer.Run("tap " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)\nframes 60\ntree TTGuiMessageSystem");
            Assert.Contains("This session runs a different Tagtool version.", anOutput);
            // A refused session must not even start a connection.
            Assert.DoesNotContain("Connect to server", anOutput);
        }
    }
}
