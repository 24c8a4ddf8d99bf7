/*
 * Drops the last three characters of a name, so "Title_de" becomes "Title".
 */
using System.Collections.Generic;
using UnityEngine;

public static class KGFLocalizedEditorUtility
{
    public static string GenerateLocalizedContentID(string theName)
    {
        return theName.Remove(theName.Length - 3);
    }
}
