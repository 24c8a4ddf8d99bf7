using System;
using System.IO;
using Xunit;

// G6: online sessions through the Photon stand-in. The players of a test meet in a cloud folder of its own.
public static class Online
{
    public const string ChooseUsaWest = "tap itsButtonNetwork\ntap itsButtonRegion\ntap TTGUI/TTGuiMenuManager/itsPanelMenuNetworkRegion/itsContainer/itsButtonRegionTemplate(Clone)\n";
    /// <summary>
    /// The button name is spelled as the scene has it.
    /// </summary>
    public const string FindOnline = "tap itsButtonNetwork\ntap itsButtonFindSessions\ntap itsButtonPivateOnlineSession\nframes 5\n";

    public static string Rename(string theName)
    {
        return "tap itsButtonNetwork\ntap itsButtonSessionName\ntype " + theName + "\ntap itsButtonConfirm\n";
    }

    public static string Host(string theButton)
    {
        return "tap itsButtonNetwork\ntap itsButtonStartSession\ntap " + theButton + "\nframes 10\n";
    }

    // The input, then frames until the output holds theExpected (the check for the internet answers in
    // real time, the frames run as fast as they can); answers the whole output.
    public static string Until(IsolatedPlayer thePlayer, string theInput, string theExpected, string theProbe = "frames 1")
    {
        string anOutput = thePlayer.Run(theInput);
        // At most 200 probes; everything read is answered, so a missing text surfaces in the
        // caller's assert.
        for (int i = 0; i < 200 && !anOutput.Contains(theExpected); i++)
        {
            anOutput += thePlayer.Run(theProbe);
        }
        return anOutput;
    }

    // The input, then frames of both players until thePlayer's output holds theExpected: PhotonManager sends its
    // queued chunks one at a time, each after the real time the last one takes at itsBytesPerSecond.
    public static string UntilBoth(IsolatedPlayer thePlayer, IsolatedPlayer theOther, string theInput, string theExpected)
    {
        string anOutput = thePlayer.Run(theInput);
        for (int i = 0; i < 200 && !anOutput.Contains(theExpected); i++)
        {
            theOther.Run("frames 1");
            // The sleep lets real time pass, so the chunk pacing at itsBytesPerSecond lets the
            // next chunk out.
            System.Threading.Thread.Sleep(5);
            anOutput += thePlayer.Run("frames 1");
        }
        return anOutput;
    }

    // Buys Pro with the test's own store call. Where nothing in the code has started the store yet (job H9),
    // the test starts it as TTIAPManager's listener would be, with the product unpaid.
    public static void BuyPro(IsolatedPlayer thePlayer)
    {
        // The purchase succeeds at once where the store has already been started.
        if ((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"))
        {
            return;
        }
        object aModule = thePlayer.Call("UnityEngine.Purchasing.StandardPurchasingModule", "Instance");
        // The module is passed with an empty IPurchasingModule array for the further modules.
        object aBuilder = thePlayer.Call("UnityEngine.Purchasing.ConfigurationBuilder", "Instance", aModule, Array.CreateInstance(aModule.GetType().GetInterface("IPurchasingModule"), 0));
        aBuilder.GetType().GetMethod("AddProduct").Invoke(aBuilder, new[] { "pro_version", Enum.Parse(aBuilder.GetType().Assembly.GetType("UnityEngine.Purchasing.ProductType"), "NonConsumable") });
        // The listener is the TTIAPManager singleton, as in the app.
        thePlayer.Call("UnityEngine.Purchasing.UnityPurchasing", "Initialize", thePlayer.Call("Player.Scene", "GetSingleton", "TTIAPManager"), aBuilder);
        // Now that the store has been started, the purchase must go through.
        Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
    }
}

[Collection("in-process")]
public class OnlineSessionTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own cloud folder, and
    /// Dispose deletes it afterwards.
    /// </summary>
    readonly string itsCloud = Path.Combine(Path.GetTempPath(), "tagtool-cloud-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void APublicSessionIsListedInItsRegionAndJoinedFromTheList()
    {
        using (IsolatedPlayer aHost = new IsolatedPlayer("--photon-folder", itsCloud))
        using (IsolatedPlayer aJoiner = new IsolatedPlayer("--photon-folder", itsCloud))
        {
            Online.BuyPro(aHost);
            string aHosting = Online.Until(aHost, Online.Rename("Ada") + Online.ChooseUsaWest + Online.Host("itsButtonPublicOnlineSession"), "Joined session");
            Assert.Contains("region usw", aHosting);
            Assert.Contains("New session: <color=#ffd500ff> Ada </color>", aHost.Run("frames 5\ntree TTGuiMessageSystem"));
            // not listed in the joiner's region (South America, the default), listed in USA, West
            string aList = aJoiner.Run(Online.FindOnline + "tree itsContainer\n" + Online.ChooseUsaWest + Online.FindOnline + "tree itsContainer");
            Assert.Contains("region sa", aList);
            // Order matters: first the empty container of region sa, then a listed Ada under
            // region usw.
            Assert.Matches("region sa(.|\n)*itsContainer [^\n]*\n(.|\n)*region usw(.|\n)*itsButtonTemplate\\(Clone\\)(.|\n)*\"Ada\"", aList);
            aJoiner.Run("tap TTGUI/TTGuiMenuManager/itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)\nframes 5");
            aHost.Run("frames 5");
            Assert.Contains("Connected to: <color=#00b3ffff> Ada </color>", aJoiner.Run("frames 5\ntree TTGuiMessageSystem"));
        }
    }

    [Fact]
    public void APrivateSessionIsJoinedByItsTypedNameAndALongNewNameReachesTheHostInChunks()
    {
        using (IsolatedPlayer aHost = new IsolatedPlayer("--photon-folder", itsCloud))
        using (IsolatedPlayer aJoiner = new IsolatedPlayer("--photon-folder", itsCloud))
        {
            Online.BuyPro(aHost);
            Online.Until(aHost, Online.Rename("Ada") + Online.Host("itsButtonPivateOnlineSession"), "Joined session");
            aHost.Run("frames 10");
            // A private session is never listed; it is only found by its name.
            Assert.DoesNotContain("itsButtonTemplate(Clone)", aJoiner.Run(Online.FindOnline + "tree itsContainer"));
            aJoiner.Run("tap itsButtonEnterServerName\ntype Ada\ntap itsButtonConfirm\nframes 5");
            aHost.Run("frames 5");
            Assert.Contains("Connected to: <color=#00b3ffff> Ada </color>", aJoiner.Run("frames 5\ntree TTGuiMessageSystem"));
            // the new name (the name only, to all) is more than a Photon package: it goes in chunks
            string aName = "Bea" + new string('x', 1100);
            Assert.Contains("Photon send chunk: 1024/3/0", aJoiner.Run(Online.Rename(aName) + "frames 5"));
            // the host passes the whole name on, in chunks too, and lists it
            Online.UntilBoth(aHost, aJoiner, "frames 1", "Photon send chunk: 1024/3/0");
            // The host lists the whole name only after all its chunks have arrived.
            Assert.Contains(";" + aName + ";false", Online.UntilBoth(aHost, aJoiner, "tap itsButtonNetwork", ";" + aName + ";false"));
        }
    }

    [Fact]
    public void HostingWithoutTheInternetOrUnderATakenNameReachesTheMenu()
    {
        using (IsolatedPlayer anOffline = new IsolatedPlayer("--photon-folder", itsCloud, "--offline"))
        {
            Online.BuyPro(anOffline);
            // The probe also reads the tree, so the message shows up in the output while it waits.
            Assert.Contains("\"No internet connection.\"", Online.Until(anOffline, Online.Host("itsButtonPublicOnlineSession"), "No internet connection.", "frames 1\ntree TTGuiMessageSystem"));
        }
        using (IsolatedPlayer aHost = new IsolatedPlayer("--photon-folder", itsCloud))
        using (IsolatedPlayer aSecond = new IsolatedPlayer("--photon-folder", itsCloud))
        {
            Online.BuyPro(aHost);
            Online.BuyPro(aSecond);
            Online.Until(aHost, Online.Rename("Ada") + Online.Host("itsButtonPublicOnlineSession"), "Joined session");
            // The second host takes the same name, which is already in use as a session id.
            Assert.Contains("A game with the specified id already exist", Online.Until(aSecond, Online.Rename("Ada") + Online.Host("itsButtonPublicOnlineSession"), "OnCreatedRoomFailed"));
            string aFailed = aSecond.Run("frames 5\ntree TTGuiMessageSystem\ntap itsButtonNetwork\ntree itsPanelMenuNetwork");
            Assert.Contains("\"Failed to connect: ", aFailed);
            // After the failure the start button is on again and the stop button is off.
            Assert.Contains("\n  itsButtonStartSession (", aFailed);
            Assert.Contains("\n  itsButtonStopSession [off]", aFailed);
        }
    }

    public void Dispose()
    {
        // The folder may never be created, so it is checked before it is deleted.
        if (Directory.Exists(itsCloud))
        {
            Directory.Delete(itsCloud, true);
        }
    }
}

public class OnlineSessionRunTests
{
    [Fact]
    public void TheRegionChosenInOneRunIsTheOneConnectedToInTheNext()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            aPlayer.Run(Online.ChooseUsaWest);
            // The region is chosen in one Run and read in the next, so the label shows USA, West
            // only if the choice was kept between them.
            string aNext = aPlayer.Run("tap itsButtonNetwork\ntree _regionLabel\n" + Online.FindOnline);
            Assert.Contains("_regionLabel (960, 540, 0) \"USA, West\"", aNext);
            Assert.Contains("Photon: connected to the master server of region usw", aNext);
        }
    }

    [Fact]
    public void HostingWithoutProShowsTheProMessageAndFindingOfflineFailsToConnect()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            Assert.Contains("\"This is a Tagtool Pro feature.\"", aPlayer.Run("tap itsButtonNetwork\ntap itsButtonStartSession\nframes 5\ntree TTGuiMessageSystem"));
            // the failure is shown for a few seconds; then the message system's panel is off again
            string anOffline = aPlayer.Run(Online.FindOnline + "frames 60\ntree TTGuiMessageSystem", "--offline");
            Assert.Contains("OnDisconnected: ExceptionOnConnect", anOffline);
            Assert.Contains("\"Failed to connect: ", anOffline);
        }
    }
}
