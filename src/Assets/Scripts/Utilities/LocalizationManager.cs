using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

// Texts of the Unity Localization string table "General Localization Table" for the current locale.
public static class LocalizationManager
{
    private const string itsTableName = "General Localization Table";

    public static string GetLocalizedString(string theKey)
    {
        return LocalizationSettings.StringDatabase.GetLocalizedString(itsTableName, theKey);
    }

    /// <summary>
    /// theHandler is called with the new locale each time the language changes
    /// </summary>
    public static void BindToLocaleChanged(Action<Locale> theHandler)
    {
        TTGlobals.EventLocaleChanged += theHandler;
    }

    /// <summary>
    /// the key of theRegion's name in the table, as the region menu's buttons key it
    /// (TTGuiButton.SetLocalizationKey): "M_" and the name the menu shows ("M_USA, East")
    /// </summary>
    public static string MapServerRegionToKey(ServerRegion theRegion)
    {
        return "M_" + GetServerRegionName(theRegion);
    }

    private static string GetServerRegionName(ServerRegion theRegion)
    {
        switch (theRegion)
        {
            case ServerRegion.Asia:
                return "Asia";
            case ServerRegion.Australia:
                return "Australia";
            case ServerRegion.CanadaEast:
                return "Canada, East";
            case ServerRegion.Europe:
                return "Europe";
            case ServerRegion.India:
                return "India";
            case ServerRegion.Japan:
                return "Japan";
            case ServerRegion.Russia:
                return "Russia";
            case ServerRegion.RussiaEast:
                return "Russia, East";
            case ServerRegion.SouthAmerica:
                return "South America";
            case ServerRegion.SouthKorea:
                return "South Korea";
            case ServerRegion.USAEast:
                return "USA, East";
            case ServerRegion.USAWest:
                return "USA, West";
            default:
                return "Europe";
        }
    }
}
