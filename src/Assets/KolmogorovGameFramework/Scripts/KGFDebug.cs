/*
 * Every overload writes through UnityEngine.Debug. The overloads that take a category pass the
 * text through GetMessage first, and the others log it unchanged.
 */
using UnityEngine;

// The framework's logger: each level goes to the matching Debug.Log*, with its category in front.
public static class KGFDebug
{
    public static void LogInfo(string theMessage)
    {
        Debug.Log(theMessage);
    }

    public static void LogInfo(string theMessage, string theCategory)
    {
        Debug.Log(GetMessage(theMessage, theCategory));
    }

    public static void LogWarning(string theMessage)
    {
        Debug.LogWarning(theMessage);
    }

    public static void LogWarning(string theMessage, string theCategory)
    {
        Debug.LogWarning(GetMessage(theMessage, theCategory));
    }

    public static void LogError(string theMessage)
    {
        Debug.LogError(theMessage);
    }

    public static void LogError(string theMessage, string theCategory)
    {
        Debug.LogError(GetMessage(theMessage, theCategory));
    }

    private static string GetMessage(string theMessage, string theCategory)
    {
        // The prefix is built by concatenation, so LogError("lost", "Net") logs "[Net] lost", and
        // a null category gives "[] lost".
        return "[" + theCategory + "] " + theMessage;
    }
}
