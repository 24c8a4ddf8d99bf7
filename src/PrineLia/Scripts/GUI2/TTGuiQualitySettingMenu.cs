/*
 * Graphics quality submenu. The header button returns to the graphics settings menu and another
 * button opens the anti-aliasing settings. The supersampling toggle switches Unity's quality level
 * between index 2 (on) and 0 (off), stores the choice in TTGlobals and rebuilds the viewport
 * render texture. UpdateData re-applies the stored setting so the toggle and the quality level
 * match it.
 */
using UnityEngine;
using UnityEngine.EventSystems;





public class TTGuiQualitySettingMenu : TTGuiControl
{

    TTGuiMenuManager itsMenuManager;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonAASettings;
    public TTGuiButton itsButtonSuperSampling;

    TTSceneGraphCameraManager itsSceneGraphCameraManager;




    public override void StartInternal()
    {
        base.StartInternal();

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonAASettings.EventReleased += HandleButtonAASettingsReleased;
        itsButtonSuperSampling.EventReleased += HandleButtonSupersamplingReleased;

        if(!DeviceQualifiesForSuperSampling())
        {
            itsButtonSuperSampling.gameObject.SetActive(false);
        }
    }

    void HandleButtonSupersamplingReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The button's own toggle state after the release decides the new value.
        // UpdateSuperSampling then sets the toggle again so it reflects what was actually applied.
        UpdateSuperSampling(itsButtonSuperSampling.GetToggled());
    }



    void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuGraphicsSettings(true);
    }


    void HandleButtonAASettingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenAASettings(true, false);
    }





    public void UpdateData()
    {
        bool theActive = TTGlobals.GetSetting(TTSetting.SuperSampling);
        UpdateSuperSampling(theActive);
    }


    void UpdateSuperSampling(bool active)
    {
        if (active && DeviceQualifiesForSuperSampling())
        {
            // Quality levels are indices into the project's quality settings list.
            QualitySettings.SetQualityLevel(2);
            itsButtonSuperSampling.SetToggled(true);
            TTGlobals.SetSetting(TTSetting.SuperSampling, true);
        }
        else
        {
            QualitySettings.SetQualityLevel(0);
            itsButtonSuperSampling.SetToggled(false);
            TTGlobals.SetSetting(TTSetting.SuperSampling, false);
        }

        // Runs after both branches so the viewport render texture follows the new quality level.
        itsSceneGraphCameraManager.UpdateViewportRenderTexture();
    }


    bool DeviceQualifiesForSuperSampling()
    {
        // Returns true unconditionally, so the supersampling button stays visible and the setting
        // is honoured on every device.
        return true;
    }

}
