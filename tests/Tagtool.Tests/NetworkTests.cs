using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
    static int itsNextPort = 47900;

    static string[] NewPorts()
    {
        int aPort = Interlocked.Add(ref itsNextPort, 2);
        return new[] { "--port", aPort.ToString(), "--discovery-port", (aPort + 1).ToString() };
    }

    // the ports of a session between the host here and a joiner in the namespace, discovered at the host's side of the link
    static string[] NewLanPorts()
    {
        PeerNamespace.Ensure();
        return NewPorts().Concat(new[] { "--discovery-address", PeerNamespace.HostAddress }).ToArray();
    }

    static InteractivePlayerRun NewJoiner(string[] thePorts)
    {
        return new InteractivePlayerRun(PeerNamespace.GetPrefix(), thePorts);
    }

    // runs both players frame by frame for a while, so that their sockets talk in real time
    static void RunBoth(ITypedPlayer theHost, StringBuilder theHostOutput, ITypedPlayer theJoiner, StringBuilder theJoinerOutput, int theFrames)
    {
        for (int i = 0; i < theFrames; i++)
        {
            theHostOutput.Append(theHost.Run("frames 1"));
            theJoinerOutput?.Append(theJoiner.Run("frames 1"));
            Thread.Sleep(10);
        }
    }

    static string Rename(string theName)
    {
        return itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonSessionName\ntype " + itsClear + theName + "\n" + itsConfirm;
    }

    // names itself Hosty, buys Pro through the store stand-in and hosts a LAN session from the menu
    static IsolatedPlayer NewHost(string[] thePorts)
    {
        IsolatedPlayer aHost = new IsolatedPlayer(thePorts);
        aHost.Run("frames 10\n" + Rename("Hosty"));
        BuyPro(aHost);
        aHost.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\ntap " + itsMenu + "itsPanelMenuNetworkSessionCreate/itsButtonLocalAreaNetwork\n");
        return aHost;
    }

    // buys Pro through the store stand-in, with the test's own call
    static void BuyPro(IsolatedPlayer thePlayer)
    {
        Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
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
            aPlayer.Run("frames 10\n" + itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\n");
            Assert.Contains("This is a Tagtool Pro feature.", GetMessages(aPlayer));
            Assert.Contains("itsPanelMenuNetworkSessionCreate [off]", aPlayer.Run("tree TTGUI/TTGuiMenuManager"));
            aPlayer.Run("tap TTGUI/itsPanel/TTGuiMessageSystem/itsButtonNo\nframes 200");

            BuyPro(aPlayer);
            aPlayer.Run(itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStartSession\ntap " + itsMenu + "itsPanelMenuNetworkSessionCreate/itsButtonLocalAreaNetwork\n");
            RunBoth(aPlayer, new StringBuilder(), null, null, 30);
            Assert.Contains("New session:", GetMessages(aPlayer));
            string aMenu = aPlayer.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork");
            Assert.Contains("itsButtonStartSession [off]", aMenu);
            Assert.DoesNotContain("itsButtonStopSession [off]", aMenu);
            aPlayer.Run("tap " + itsMenu + "itsPanelMenuNetwork/itsButtonStopSession\nframes 5");
        }
    }

    [Fact]
    public void G1_HostingFromTheCommandLineNeedsProToo()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string[] aPorts = NewPorts();
            string anOutput = aPlayer.Run("frames 400\ntree TTGuiMessageSystem\n", aPorts.Concat(new[] { "-h", "Hosty" }).ToArray());
            Assert.Contains("This is a Tagtool Pro feature.", anOutput);
            Assert.DoesNotContain("start server", anOutput);
        }
    }

    static string itsClear = string.Concat(Enumerable.Repeat("\\b", 40));

    static string FindLanSessions()
    {
        return itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonFindSessions\ntap " + itsMenu + "itsPanelMenuNetworkSessionPreJoin/itsButtonLocalAreaNetwork\n";
    }

    // the tree lines of the waiting messages and of a menu, whatever else the message system shows first
    static string WaitFor(ITypedPlayer thePlayer, StringBuilder theOutput, ITypedPlayer theOther, string theTreePath, string theText)
    {
        string aTree = "";
        for (int i = 0; i < 80 && !aTree.Contains(theText); i++)
        {
            RunBoth(thePlayer, theOutput, theOther, new StringBuilder(), 10);
            aTree = thePlayer.Run("tree " + theTreePath);
        }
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
            aJoiner.Run("tap " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)");
            Assert.Contains("Connected to: <color=#00b3ffff> Hosty </color>", WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to"));

            // the newcomer holds the host's viewport besides its own
            string aHostScene = aHost.Run("tree TTSceneGraph");
            string aJoinerScene = aJoiner.Run("tree TTSceneGraph");
            string aViewport = System.Text.RegularExpressions.Regex.Match(aHostScene, @"viewport_[0-9a-f]+").Value;
            Assert.NotEqual("", aViewport);
            Assert.Contains(aViewport, aJoinerScene);
            string aJoinerMenu = aJoiner.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork");
            Assert.DoesNotContain("itsButtonExitSession [off]", aJoinerMenu);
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
            WaitFor(aJoiner, aJoinerOutput, aHost, "TTGuiMessageSystem", "Connected to: <color=#00b3ffff> " + PeerNamespace.HostAddress);

            // each lists the other (not itself) in the network menu
            aJoiner.Run(itsOpenNetwork);
            Assert.Contains("\"<color=#00b3ffff>Hosty</color>\"", WaitFor(aJoiner, aJoinerOutput, aHost, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Hosty"));
            aHost.Run(itsOpenNetwork);
            string aHostUsers = WaitFor(aHost, aHostOutput, aJoiner, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Joey");
            Assert.Contains("\"<color=#00b3ffff>Joey</color>\"", aHostUsers);
            Assert.DoesNotContain("Hosty", aHostUsers);

            // the host renames itself; the joiner's list shows the new name
            aHost.Run(Rename("Hostess"));
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
            aJoiner.Run(itsOpenNetwork);
            string aJoinerUsers = WaitFor(aJoiner, aJoinerOutput, aHost, itsMenu + "itsPanelMenuNetwork/itsButtonContainer", "Hostess");
            Assert.Contains("\"<color=#00b3ffff>Hostess</color>\"", aJoinerUsers);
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
            Assert.Contains("itsButtonExitSession [off]", aJoiner.Run(itsOpenNetwork + "tree " + itsMenu + "itsPanelMenuNetwork"));
            Assert.Contains("User left the session: <color=#00b3ffff> Joey </color>", WaitFor(aHost, aHostOutput, aJoiner, "TTGuiMessageSystem", "User left"));
            aHost.Run(itsOpenNetwork);
            RunBoth(aHost, aHostOutput, aJoiner, aJoinerOutput, 20);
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

    // a session of another build is listed, but joining it is refused
    [Fact]
    public void G2_ASessionOfAnotherBuildIsRefused()
    {
        string[] aPorts = NewPorts();
        using (UdpClient aServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(aPorts[3]))))
        using (IsolatedPlayer aPlayer = new IsolatedPlayer(aPorts))
        {
            // answers discovery requests as a host of build 0 would (the stand-in's key/value response)
            MemoryStream aStream = new MemoryStream();
            BinaryWriter aWriter = new BinaryWriter(aStream, Encoding.UTF8);
            aWriter.Write(1);
            aWriter.Write("BroadcastData");
            aWriter.Write("0.1;0;Elsewhere\0");
            aWriter.Flush();
            byte[] aResponse = aStream.ToArray();
            aPlayer.Run("frames 10\n" + FindLanSessions());
            for (int i = 0; i < 20; i++)
            {
                aPlayer.Run("frames 2");
                while (aServer.Available > 0)
                {
                    IPEndPoint aSender = new IPEndPoint(IPAddress.Any, 0);
                    aServer.Receive(ref aSender);
                    aServer.Send(aResponse, aResponse.Length, aSender);
                }
                Thread.Sleep(10);
            }
            Assert.Contains("Elsewhere", aPlayer.Run("tree " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer"));
            string anOutput = aPlayer.Run("tap " + itsMenu + "itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)\nframes 60\ntree TTGuiMessageSystem");
            Assert.Contains("This session runs a different Tagtool version.", anOutput);
            Assert.DoesNotContain("Connect to server", anOutput);
        }
    }
}
