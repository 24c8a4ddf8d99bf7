// The kind of build that runs; a beta build enables the debug console trigger.
public enum BuildMode
{
    Release,
    Beta
}

public static class TagtoolBuddy
{
    public static BuildMode CurrentBuildMode = BuildMode.Release;

    // true: the debug console trigger is enabled outside beta builds as well
    public static bool AllowConsoleOutsideBeta = false;
}
