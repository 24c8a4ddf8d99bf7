using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// G1-G5: LAN sessions between two players on this machine, each with its own data folder. Tagtool
// tells peers apart by their IP address, and a host's own client joins over 127.0.0.1; the other player
// therefore reaches the host (TCP and discovery) at another address of this machine.
[Collection("in-process")]
public class NetworkTests
{
    const string itsMenu = "TTGUI/TTGuiMenuManager/";
    const string itsOpenNetwork = "tap TTGUI/TTGuiPanelMeta/itsButtonNetwork\n";
    const string itsConfirm = "tap TTGUI/TTGuiPanelInput/itsButtonConfirm\n";
    static int itsNextPort = 47900;

    // an IPv4 address of this machine's own, not loopback
    static string GetOwnAddress()
    {
        foreach (NetworkInterface anInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            foreach (UnicastIPAddressInformation anAddress in anInterface.GetIPProperties().UnicastAddresses)
            {
                if (anAddress.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(anAddress.Address))
                {
                    return anAddress.Address.ToString();
                }
            }
        }
        throw new InvalidOperationException("the network tests need an IPv4 address of this machine other than loopback");
    }

    static string[] NewPorts()
    {
        int aPort = Interlocked.Add(ref itsNextPort, 2);
        return new[] { "--port", aPort.ToString(), "--discovery-port", (aPort + 1).ToString(), "--discovery-address", GetOwnAddress() };
    }

    // runs both players frame by frame for a while, so that their sockets talk in real time
    static void RunBoth(IsolatedPlayer theHost, StringBuilder theHostOutput, IsolatedPlayer theJoiner, StringBuilder theJoinerOutput, int theFrames)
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
        return itsOpenNetwork + "tap " + itsMenu + "itsPanelMenuNetwork/itsButtonSessionName\ntype " + theName + "\n" + itsConfirm;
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

    // buys Pro through the store stand-in. Until the app starts the store itself (job H9: nothing in src
    // calls UnityPurchasing.Initialize yet), the test starts it for TTIAPManager, as the package would.
    static void BuyPro(IsolatedPlayer thePlayer)
    {
        if (!(bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"))
        {
            object aModule = thePlayer.Call("UnityEngine.Purchasing.StandardPurchasingModule", "Instance");
            System.Reflection.Assembly aStore = aModule.GetType().Assembly;
            System.Reflection.MethodInfo anInstance = aStore.GetType("UnityEngine.Purchasing.ConfigurationBuilder").GetMethod("Instance");
            object aBuilder = anInstance.Invoke(null, new[] { aModule, Array.CreateInstance(anInstance.GetParameters()[1].ParameterType.GetElementType(), 0) });
            System.Reflection.MethodInfo anAddProduct = aBuilder.GetType().GetMethod("AddProduct", new[] { typeof(string), aStore.GetType("UnityEngine.Purchasing.ProductType") });
            anAddProduct.Invoke(aBuilder, new[] { "pro_version", Enum.Parse(anAddProduct.GetParameters()[1].ParameterType, "NonConsumable") });
            thePlayer.Call("UnityEngine.Purchasing.UnityPurchasing", "Initialize", thePlayer.Call("Player.Scene", "GetSingleton", "TTIAPManager"), aBuilder);
            Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
        }
        thePlayer.Run("frames 5");
    }

    static string GetMessages(IsolatedPlayer thePlayer)
    {
        return thePlayer.Run("tree TTGUI/TTGuiMessageSystem");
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
            aPlayer.Run("tap TTGUI/TTGuiMessageSystem/itsButtonNo\nframes 200");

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
            string anOutput = aPlayer.Run("frames 400\ntree TTGUI/TTGuiMessageSystem\n", aPorts.Concat(new[] { "-h", "Hosty" }).ToArray());
            Assert.Contains("This is a Tagtool Pro feature.", anOutput);
            Assert.DoesNotContain("start server", anOutput);
        }
    }
}
