/*
 * Capture settings menu that lets the user pick the folder for saved media, toggle a transparent
 * background and open the video settings menu. StartInternal fetches the shared data and menu
 * manager objects and wires the button releases. Each handler writes straight to TTGlobals or
 * opens a menu, and OnEnable reloads the toggle from the stored setting whenever the menu is
 * shown.
 */
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Crosstales.FB;
using UnityEngine.ResourceManagement.AsyncOperations;

public class TTGuiMenuCaptureSettings : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonSaveLocation;
    public TTGuiButton itsButtonVideoSettigs;
    public TTGuiButton itsButtonTransparentBackground;

    public override void StartInternal()
    {
        base.StartInternal();

        itsData = KGFAccessor.GetObject<TTData>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonSaveLocation.EventReleased += HandleButtonSaveLocationReleased;
        itsButtonTransparentBackground.EventReleased += HandleButtonTransparentBackgroundReleased;
        itsButtonVideoSettigs.EventReleased += HandleButtonVideoSettingsReleased;
    }

    private void HandleButtonSaveLocationReleased(TTGuiButton theButton, PointerEventData theData)
    {
        string tempSavePath = TTGlobals.GetSettingSaveMediaLocation();
        // The folder browser starts at the current save location. An empty result leaves the
        // setting untouched and the menu open.
        string tempDir = FileBrowser.Instance.OpenSingleFolder("Save Location", tempSavePath);
        if (tempDir != string.Empty)
        {
            TTGlobals.SetSettingSaveMediaLocation(tempDir);
            // After a new path is stored, all menus close and a message combines the
            // MSG_MediaSavePathSet text with the chosen folder.
            itsMenuManager.CloseAll();
            TTGuiMessageSystem.AddMessageStaticCombined(new TTGuiMessage() { itsMessage = "MSG_MediaSavePathSet" }, tempDir);
        }
    }

    private void HandleButtonVideoSettingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // A release on a non-interactable video settings button is ignored.
        if (itsButtonVideoSettigs.GetInteractable())
        {
            itsMenuManager.OpenMenuVideoSettings(true);
        }
    }

    private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuMain(true);
    }

    private void HandleButtonTransparentBackgroundReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.TransparentBackground, itsButtonTransparentBackground.GetToggled());
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        itsButtonTransparentBackground.SetToggled(TTGlobals.GetSetting(TTSetting.TransparentBackground));
        // The save location button is forced visible every time the menu opens.
        itsButtonSaveLocation.gameObject.SetActive(true);
    }
}
