using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

// The player in this process, in assemblies of its own (so that no static state is shared with
// another test), for a test that makes a call of its own, such as buying through the store stand-in.
public class IsolatedPlayer : ITypedPlayer, IDisposable
{
    /// <summary>
    /// Each instance gets its own folder, so players don't share settings. Dispose deletes it.
    /// </summary>
    public readonly string itsDataFolder = Path.Combine(Path.GetTempPath(), "tagtool-test-" + Guid.NewGuid().ToString("N"));
    readonly AssemblyLoadContext itsContext = new OwnContext();
    readonly StringWriter itsOutput = new StringWriter();
    readonly MethodInfo itsRun;

    public IsolatedPlayer(params string[] theArgs)
    {
        Assembly aPlayer = itsContext.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        Type aProgram = aPlayer.GetType("Player.Program");
        itsRun = aProgram.GetMethod("Run");
        // "--data" and this folder come first, so a --data among theArgs follows it. The second
        // player of ARenamedAndChosenSkinIsFoundAgainAtTheNextStart passes the first player's
        // folder this way.
        string[] anArgs = new string[theArgs.Length + 2];
        anArgs[0] = "--data";
        anArgs[1] = itsDataFolder;
        theArgs.CopyTo(anArgs, 2);
        object[] aParseArgs = { anArgs, null };
        object anOptions = aPlayer.GetType("Player.Options").GetMethod("Parse").Invoke(null, aParseArgs);
        // This is set before Start, so what the scene prints while it is built lands in itsOutput.
        Console.SetOut(itsOutput);
        // Tagtool reads its command line (-h, -v, ...) through Environment.GetCommandLineArgs() while the scene
        // is built; in this process that is the test host's, so the player's own stands there meanwhile
        FieldInfo aCommandLine = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic);
        object aHostCommandLine = aCommandLine.GetValue(null);
        // Element 0 is the program's path, as GetCommandLineArgs gives it, and the player's
        // arguments follow from index 1.
        string[] aPlayerCommandLine = new string[anArgs.Length + 1];
        aPlayerCommandLine[0] = Path.Combine(AppContext.BaseDirectory, "Player.dll");
        anArgs.CopyTo(aPlayerCommandLine, 1);
        aCommandLine.SetValue(null, aPlayerCommandLine);
        try
        {
            aProgram.GetMethod("Start").Invoke(null, new[] { anOptions });
        }
        finally
        {
            // This is in finally, so a Start that throws still gives the host its command line
            // back.
            aCommandLine.SetValue(null, aHostCommandLine);
        }
    }

    // The typed input, a command a line; answers what the player printed since the last call (also
    // when another player of the test printed in between).
    public string Run(string theInput)
    {
        // The console is process-wide, and another player may have taken it over since.
        Console.SetOut(itsOutput);
        // A trailing newline gives an empty last line, which is also passed to the player.
        foreach (string aLine in theInput.Split('\n'))
        {
            itsRun.Invoke(null, new object[] { aLine, itsOutput });
        }
        string anOutput = itsOutput.ToString();
        // The output is cleared so that the next call answers only what follows.
        itsOutput.GetStringBuilder().Clear();
        return anOutput;
    }

    // A static method of a type in the player's assemblies ("UnityEngine.Purchasing.StandInStore").
    public object Call(string theTypeName, string theMethod, params object[] theArgs)
    {
        Console.SetOut(itsOutput);
        // Only assemblies already loaded into this context are searched, and the first one that
        // has the type wins.
        foreach (Assembly anAssembly in itsContext.Assemblies)
        {
            Type aType = anAssembly.GetType(theTypeName);
            if (aType != null)
            {
                return aType.GetMethod(theMethod).Invoke(null, theArgs);
            }
        }
        throw new ArgumentException("no type " + theTypeName);
    }

    // loads the assemblies beside the tests anew: the player's, Tagtool's, the stand-ins' and their packages'
    class OwnContext : AssemblyLoadContext
    {
        /// <summary>
        /// The context is collectible, so Dispose can unload it.
        /// </summary>
        public OwnContext() : base(true)
        {
        }

        protected override Assembly Load(AssemblyName theName)
        {
            string aPath = Path.Combine(AppContext.BaseDirectory, theName.Name + ".dll");
            // Returning null leaves xunit and Microsoft.* assemblies to the default context, so
            // they are shared with the test host. Everything else found beside the tests is loaded
            // anew, with its own statics.
            return File.Exists(aPath) && !theName.Name.StartsWith("xunit") && !theName.Name.StartsWith("Microsoft.") ? LoadFromAssemblyPath(aPath) : null;
        }
    }

    public void Dispose()
    {
        // Console output goes back to stdout so that nothing written later lands in this player's
        // writer.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        // Unload only starts the unloading. The assemblies go once nothing references them.
        itsContext.Unload();
        if (Directory.Exists(itsDataFolder))
        {
            Directory.Delete(itsDataFolder, true);
        }
    }
}
