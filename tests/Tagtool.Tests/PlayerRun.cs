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
            aProcess.StandardInput.Write(theInput);
            aProcess.StandardInput.Close();
            string anError = aProcess.StandardError.ReadToEndAsync().Result;
            string anOutput = aProcess.StandardOutput.ReadToEnd();
            aProcess.WaitForExit();
            return anOutput + anError;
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
