/*
 * Graphics settings menu that keeps a supersampling toggle and a target-frame-rate toggle in step
 * with the values stored in TTGlobals. StartInternal looks up the shared menu manager, camera
 * manager and data objects, wires the button handlers and applies the stored supersampling choice.
 * OnEnable only copies stored values onto the buttons each time the menu is shown.
 * UpdateSuperSampling is the one place that changes the quality level, so the toggle, the stored
 * setting and the viewport render texture change together.
 */
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class TTGuiMenuGraphicsSettings : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonQualitySettings;
    public TTGuiButton itsButtonAASettings;
    
    public TTGuiButton itsButtonSuperSampling;
    public TTGuiButton itsButtonTargetFrameRate;

    private TTSceneGraphCameraManager itsSceneGraphCameraManager;

    public override void StartInternal()
    {
        base.StartInternal();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
        itsData = KGFAccessor.GetObject<TTData>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonAASettings.EventReleased += HandleButtonAASettingsReleased;
        itsButtonSuperSampling.EventReleased += HandleButtonSupersamplingReleased;

        // Applying the value here also writes the setting back, so the stored value, the button
        // and the quality level agree from the start.
        bool tempSuperSampling = TTGlobals.GetSetting(TTSetting.SuperSampling) && DeviceQualifiesForSuperSampling();

        UpdateSuperSampling(tempSuperSampling);

        itsButtonSuperSampling.gameObject.SetActive(DeviceQualifiesForSuperSampling());

        itsButtonTargetFrameRate.gameObject.SetActive(true);
        // The frame rate button reacts to taps, while the other buttons react to release events.
        itsButtonTargetFrameRate.EventTap += HandleButtonTargetFrameRateTap;
    }

    private void Start()
    {
    }

    private void HandleButtonAASettingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenAASettings(true, true);
    }

    private void HandleButtonSupersamplingReleased(TTGuiButton theButton, PointerEventData theData)
    {
        UpdateSuperSampling(itsButtonSuperSampling.GetToggled());
    }

    private void HandleButtonTargetFrameRateTap(object theObject, PointerEventData theData)
    {
        // Toggled on means 60 frames per second and off means 50. The chosen value goes to both
        // the live data object and the stored setting.
        int tempTargetFrameRate = itsButtonTargetFrameRate.GetToggled() ? 60 : 50;
        itsData.SetTargetFrameRate(tempTargetFrameRate);

        TTGlobals.SetSettingTargetFrameRate(tempTargetFrameRate);
    }

    private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuMain(true);
    }

    private void UpdateSuperSampling(bool active)
    {
        // Both branches set the quality level, the button state and the stored setting, so calling
        // this with the current value re-syncs all three.
        if(active && DeviceQualifiesForSuperSampling())
        {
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

        // Unity's object check skips the refresh when the camera manager was not found or has been
        // destroyed. Otherwise the viewport render texture is updated after the quality change.
        if (itsSceneGraphCameraManager)
        {
            itsSceneGraphCameraManager.UpdateViewportRenderTexture();
        }
    }

    /// <summary>
    /// Lets other code re-apply the stored supersampling value, for example after the setting has
    /// changed outside this menu.
    /// </summary>
    public void UpdateData()
    {
        bool tempSuperSampling = TTGlobals.GetSetting(TTSetting.SuperSampling);
        UpdateSuperSampling(tempSuperSampling);
    }

    private bool DeviceQualifiesForSuperSampling()
    {
        return true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        bool tempSSActive = TTGlobals.GetSetting(TTSetting.SuperSampling) && DeviceQualifiesForSuperSampling();
        itsButtonSuperSampling.SetToggled(tempSSActive);

        int tempTargetFrameRate = TTGlobals.GetSettingTargetFramerate();
        // Only an exact 60 shows as toggled. Any other stored rate, including 50, shows as off.
        itsButtonTargetFrameRate.SetToggled(tempTargetFrameRate == 60 ? true : false);
    }
}
