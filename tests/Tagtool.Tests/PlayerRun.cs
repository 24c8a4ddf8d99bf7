using System;
using System.Diagnostics;
using System.IO;

// Runs the player as its user does: a process fed with typed input; answers what it printed.
public class PlayerRun : IDisposable
{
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
            System.Threading.Tasks.Task<string> anOutput = aProcess.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> anError = aProcess.StandardError.ReadToEndAsync();
            aProcess.StandardInput.Write(theInput);
            aProcess.StandardInput.Close();
            if (!aProcess.WaitForExit(300000))
            {
                aProcess.Kill(true);
            }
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
