using System;

// A Guid in 22 characters for the network: its 16 bytes in base64 with '-' and '_' for '+' and '/'
// and without the "==" padding.
public static class ShortGuid
{
    public static string Encode(Guid theGuid)
    {
        string anEncoded = Convert.ToBase64String(theGuid.ToByteArray());
        return anEncoded.Replace("/", "_").Replace("+", "-").Substring(0, 22);
    }

    /// <summary>
    /// theGuid in any form that Guid parses
    /// </summary>
    public static string Encode(string theGuid)
    {
        return Encode(new Guid(theGuid));
    }

    public static Guid Decode(string theShortGuid)
    {
        string aBase64 = theShortGuid.Replace("_", "/").Replace("-", "+") + "==";
        return new Guid(Convert.FromBase64String(aBase64));
    }
}
