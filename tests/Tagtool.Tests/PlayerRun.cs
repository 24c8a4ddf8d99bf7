/*
 * Starts Player.dll under dotnet and feeds it typed commands in two ways. PlayerRun launches a new
 * process for each Run, writes the whole input, closes standard input and returns everything
 * printed once the process ends. The runs of one instance share one data folder, so what one run
 * saves the next one reads. InteractivePlayerRun keeps one process alive across Runs: a handler
 * gathers output and error lines into one buffer, and each Run ends its input with a numbered
 * mark, then waits for the player's answer to that mark to know where its own output stops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

// A player that a test types into: answers what it printed for the input.
public interface ITypedPlayer
{
    string Run(string theInput);
}

// Runs the player as its user does: a process fed with typed input; answers what it printed.
public class PlayerRun : IDisposable
{
    /// <summary>
    /// A fresh folder per instance, passed to every run as --data, keeps parallel tests apart;
    /// Dispose removes it.
    /// </summary>
    public readonly string itsDataFolder = Path.Combine(Path.GetTempPath(), "tagtool-test-" + Guid.NewGuid().ToString("N"));

    public string Run(string theInput, params string[] theArgs)
    {
        ProcessStartInfo aStart = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
        aStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        aStart.ArgumentList.Add("--data");
        aStart.ArgumentList.Add(itsDataFolder);
        foreach (string anArg in theArgs)
        {
            aStart.ArgumentList.Add(anArg);
        }
        using (Process aProcess = Process.Start(aStart))
        {
            // Both streams are read asynchronously before the input is written, so a player that
            // prints a lot while still reading cannot stall on a full pipe.
            System.Threading.Tasks.Task<string> anOutput = aProcess.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> anError = aProcess.StandardError.ReadToEndAsync();
            aProcess.StandardInput.Write(theInput);
            aProcess.StandardInput.Close();
            // 300000 ms is five minutes; after that the process tree is killed, the pipes close
            // and the reads finish with whatever was printed.
            if (!aProcess.WaitForExit(300000))
            {
                aProcess.Kill(true);
            }
            // Error text follows all of the output and is not interleaved with it.
            return anOutput.Result + anError.Result;
        }
    }

    public void Dispose()
    {
        if (Directory.Exists(itsDataFolder))
        {
            Directory.Delete(itsDataFolder, true);
        }
    }
}

// The player as a process fed over time: each Run types its input and answers what the player printed until
// it had run it (the player answers an unknown command, the mark that closes each input, by naming it).
// thePrefix starts the player through another command, such as `ip netns exec NAME`.
public class InteractivePlayerRun : ITypedPlayer, IDisposable
{
    public readonly string itsDataFolder = Path.Combine(Path.GetTempPath(), "tagtool-test-" + Guid.NewGuid().ToString("N"));
    readonly Process itsProcess;
    readonly StringBuilder itsOutput = new StringBuilder();
    /// <summary>
    /// Counts Runs so every mark differs: the first Run sends mark1, the second mark2.
    /// </summary>
    int itsMarks;

    public InteractivePlayerRun(string[] thePrefix, params string[] theArgs)
    {
        // Without a prefix, dotnet is the program; with one, its first element is the program, and
        // the rest, then dotnet, lead the arguments.
        ProcessStartInfo aStart = new ProcessStartInfo(thePrefix.Length > 0 ? thePrefix[0] : "dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
        for (int i = 1; i < thePrefix.Length; i++)
        {
            aStart.ArgumentList.Add(thePrefix[i]);
        }
        if (thePrefix.Length > 0)
        {
            aStart.ArgumentList.Add("dotnet");
        }
        aStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        aStart.ArgumentList.Add("--data");
        aStart.ArgumentList.Add(itsDataFolder);
        foreach (string anArg in theArgs)
        {
            aStart.ArgumentList.Add(anArg);
        }
        itsProcess = new Process { StartInfo = aStart };
        itsProcess.OutputDataReceived += HandleOutput;
        itsProcess.ErrorDataReceived += HandleOutput;
        itsProcess.Start();
        itsProcess.BeginOutputReadLine();
        itsProcess.BeginErrorReadLine();
    }

    /// <summary>
    /// A null Data ends a stream and adds nothing; PulseAll wakes a Run waiting on the buffer.
    /// </summary>
    void HandleOutput(object theSender, DataReceivedEventArgs theLine)
    {
        if (theLine.Data != null)
        {
            lock (itsOutput)
            {
                itsOutput.Append(theLine.Data).Append('\n');
                Monitor.PulseAll(itsOutput);
            }
        }
    }

    public string Run(string theInput)
    {
        string aMark = "mark" + (++itsMarks);
        itsProcess.StandardInput.Write(theInput + "\n" + aMark + "\n");
        itsProcess.StandardInput.Flush();
        string anAnswer = "unknown command: " + aMark + "\n";
        lock (itsOutput)
        {
            DateTime anEnd = DateTime.Now.AddSeconds(120);
            // Waits in 100 ms steps until the mark's answer shows, the player exits or 120 seconds
            // pass.
            while (!itsOutput.ToString().Contains(anAnswer) && !itsProcess.HasExited && DateTime.Now < anEnd)
            {
                Monitor.Wait(itsOutput, 100);
            }
            string anOutput = itsOutput.ToString();
            int anIndex = anOutput.IndexOf(anAnswer);
            // Found, the text before the answer is returned and the buffer is cut just after it,
            // so "a\nunknown command: mark2\nb\n" returns "a\n" and keeps "b\n"; not found, all of
            // it is returned and the buffer emptied.
            int aLength = anIndex < 0 ? anOutput.Length : anIndex + anAnswer.Length;
            itsOutput.Remove(0, aLength);
            return anIndex < 0 ? anOutput : anOutput.Substring(0, anIndex);
        }
    }

    public void Dispose()
    {
        try
        {
            itsProcess.StandardInput.Close();
        }
        catch (IOException)
        {
            // the player has gone
        }
        // Gives the player 20 seconds to exit on its own before its tree is killed.
        if (!itsProcess.WaitForExit(20000))
        {
            itsProcess.Kill(true);
        }
        itsProcess.Dispose();
        if (Directory.Exists(itsDataFolder))
        {
            Directory.Delete(itsDataFolder, true);
        }
    }
}
