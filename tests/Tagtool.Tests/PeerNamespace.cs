using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

// The LAN tests' second player lives in a network namespace of the tests' own, tagtool-peer, linked to this
// machine by a veth pair: 10.213.0.1/24 on this side (tt-peer-host), 10.213.0.2/24 inside (tt-peer). Tagtool
// tells peers apart by their IP address and a host's own client joins over 127.0.0.1, so the other player
// comes from another address; inside, nothing but this link and loopback is reachable. Made when missing (the
// tests run as root), once for parallel test classes and test runs alike.
public static class PeerNamespace
{
    /// <summary>
    /// Every test class and every concurrent test run shares this one namespace, so setup below
    /// must leave an existing one as it is.
    /// </summary>
    public const string Name = "tagtool-peer";
    public const string HostAddress = "10.213.0.1";
    const string itsIp = "/usr/sbin/ip";
    static readonly object itsLock = new object();
    static bool itsIsReady;

    // the command that starts a program inside
    public static string[] GetPrefix()
    {
        Ensure();
        return new[] { itsIp, "netns", "exec", Name };
    }

    public static void Ensure()
    {
        // The in-process lock covers parallel test classes; the file lock taken next covers other
        // test runs on the same machine.
        lock (itsLock)
        {
            if (itsIsReady)
            {
                return;
            }
            using (FileStream aLock = Lock())
            {
                if (!Ip("netns list").Contains(Name))
                {
                    Ip("netns add " + Name);
                }
                // The leading space and the "@" match the link name as a whole in ip's one-line
                // output.
                if (!Ip("-o link show").Contains(" tt-peer-host@"))
                {
                    Ip("link add tt-peer-host type veth peer name tt-peer netns " + Name);
                }
                // "addr replace" instead of "addr add", so a namespace left by an earlier run does
                // not fail with an address that already exists.
                Ip("addr replace " + HostAddress + "/24 dev tt-peer-host");
                Ip("link set tt-peer-host up");
                Ip("-n " + Name + " addr replace 10.213.0.2/24 dev tt-peer");
                Ip("-n " + Name + " link set tt-peer up");
                Ip("-n " + Name + " link set lo up");
            }
            // Set only after every ip call succeeded; if one throws, the next Ensure tries the
            // whole setup again.
            itsIsReady = true;
        }
    }

    // the file lock that another test run's setup holds meanwhile
    static FileStream Lock()
    {
        // A second open fails while another run holds the file: 100 retries of 100 ms, about 10 s,
        // then the IOException escapes.
        for (int i = 0; ; i++)
        {
            try
            {
                return new FileStream(Path.Combine(Path.GetTempPath(), "tagtool-peer.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (i < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    static string Ip(string theArgs)
    {
        ProcessStartInfo aStart = new ProcessStartInfo(itsIp, theArgs) { RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process aProcess = Process.Start(aStart))
        {
            // stderr drains in the background while stdout is read; reading both in turn could
            // block when ip fills the pipe not being read.
            System.Threading.Tasks.Task<string> anError = aProcess.StandardError.ReadToEndAsync();
            string anOutput = aProcess.StandardOutput.ReadToEnd();
            aProcess.WaitForExit();
            if (aProcess.ExitCode != 0)
            {
                throw new InvalidOperationException("ip " + theArgs + ": " + anError.Result);
            }
            return anOutput;
        }
    }
}
