/*
 * Lets the user pick the canvas resolution from presets, a custom size or automatic sizing.
 * Presets store a width and an aspect ratio through SetSettingCanvas; 1920, 3840 and custom need
 * the Pro purchase. The toggle state is redrawn only in HandleEventSettingsChanged, which recovers
 * the height from width and aspect to match a preset. OnEnable calls it directly so the buttons
 * are right when the menu opens.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuPlayerCanvasFormat : TTGuiControl
{
    TTGuiMenuManager itsMenuManager;
    TTIAPManager itsIAPManager;
    TTGuiMessageSystem itsMessageSystem;

    public TTGuiPanelInputResolution itsPanelInputResolution;

    public TTGuiButton itsButtonBack;
    public TTGuiButton itsButton1024;
    public TTGuiButton itsButton1280;
    public TTGuiButton itsButton1920;
    public TTGuiButton itsButton3840;
    public TTGuiButton itsButtonCustom;
    public TTGuiButton itsButtonAuto;

    public Text itsButtonCustomText;

    /// <summary>
    /// Markers on the Pro-only options; UpdateProIcons hides all of them once Pro is purchased.
    /// </summary>
    public GameObject[] itsIconsPro;

    public override void StartInternal()
    {
        base.StartInternal();

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();

        itsButtonBack.EventReleased += HandleButtonBackReleased;
        itsButton1024.EventReleased += HandleButton1024Released;
        itsButton1280.EventReleased += HandleButtonButton1280Released;
        itsButton1920.EventReleased += HandleButton1920Released;
        itsButton3840.EventReleased += HandleButton3840Released;
        itsButtonCustom.EventReleased += HandleButtonCustomReleased;
        itsButtonAuto.EventReleased += HandleButtonAutoReleased;

        // The custom panel stays subscribed for the life of this menu, so every confirmed custom
        // entry applies a size.
        itsPanelInputResolution.EventFinishedInput += HandleEventFinishedInput;
    }

    private void HandleButtonAutoReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingCanvasResolutionAuto(true);
    }

    /// <summary>
    /// Expects "width;height"; "2560;1440" gives width 2560 and aspect 1.7777… . int.Parse throws
    /// if either part is not an integer.
    /// </summary>
    private void HandleEventFinishedInput(string theString)
    {
        string[] split = theString.Split(';');
        int x = int.Parse(split[0]);
        int y = int.Parse(split[1]);
        float aspect = (float)x / (float)y;
        TTGlobals.SetSettingCanvas(x, aspect);
    }

    void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuPlayerSettings(true);
    }

    void HandleButton1024Released(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingCanvas(1024, 1024.0f / 768.0f);
    }
    void HandleButtonButton1280Released(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingCanvas(1280, 1280.0f / 720.0f);
    }
    void HandleButton1920Released(TTGuiButton theButton, PointerEventData theData)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            TTGlobals.SetSettingCanvas(1920, 1920.0f / 1080.0f);
        }
        else
        {
            // Without Pro, auto sizing is turned off, the menus close and the Pro message is
            // shown; no resolution is stored.
            TTGlobals.SetSettingCanvasResolutionAuto(false);
            itsMenuManager.CloseAll();
            itsMessageSystem.ShowTagtoolProMessage("MSG_ProResolution");
        }
    }
    void HandleButton3840Released(TTGuiButton theButton, PointerEventData theData)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            TTGlobals.SetSettingCanvas(3840, 3840.0f / 2160.0f);
        }
        else
        {
            TTGlobals.SetSettingCanvasResolutionAuto(false);
            itsMenuManager.CloseAll();
            itsMessageSystem.ShowTagtoolProMessage("MSG_ProResolution");
        }
    }
    void HandleButtonCustomReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
        {
            itsPanelInputResolution.Open();
        }
        else
        {
            // Unlike the preset buttons, this shows only the message, and the menu stays open.
            itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
        }
    }

    void DisableAllButtons()
    {
        itsButton1024.SetToggled(false);
        itsButton1280.SetToggled(false);
        itsButton1920.SetToggled(false);
        itsButton3840.SetToggled(false);
        itsButtonCustom.SetToggled(false);
        itsButtonAuto.SetToggled(false);
    }

    /// <summary>
    /// Reacts only to the two canvas settings. The height is round(width / aspect), so width 1280
    /// with aspect 1280/720 gives 720 and toggles that preset. Any size not matching a preset
    /// toggles Custom. The Custom label always shows the current size when auto is off.
    /// </summary>
    protected override void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
    {
        base.HandleEventSettingsChanged(arg1, theSetting);
        if (theSetting == TTSetting.CanvasResolution || theSetting == TTSetting.CanvasResolutionAuto)
        {
            DisableAllButtons();

            if (TTGlobals.GetSettingCanvasResolutionAuto())
            {
                itsButtonAuto.SetToggled(true);
            }
            else
            {
                int x = TTGlobals.GetSettingCanvasResolution();
                float aspect = TTGlobals.GetSettingCanvasAspect();
                int y = Mathf.RoundToInt((float)x / (float)aspect);

                if (x == 1024 && y == 768)
                {
                    itsButton1024.SetToggled(true);
                }
                else if (x == 1280 && y == 720)
                {
                    itsButton1280.SetToggled(true);
                }
                else if (x == 1920 && y == 1080)
                {
                    itsButton1920.SetToggled(true);
                }
                else if (x == 3840 && y == 2160)
                {
                    itsButton3840.SetToggled(true);
                }
                else
                {
                    itsButtonCustom.SetToggled(true);
                }


                int customX = TTGlobals.GetSettingCanvasResolution();
                float customAspect = TTGlobals.GetSettingCanvasAspect();
                int customY = Mathf.RoundToInt((float)customX / customAspect);

                itsButtonCustomText.text = KGF.GetText.GetTranslation("Custom") + " (" + customX + "x" + customY + ")";
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Passes CanvasResolution to force a full redraw of the toggles and the custom label.
        HandleEventSettingsChanged(null, TTSetting.CanvasResolution);
        UpdateProIcons();
    }

    void UpdateProIcons()
    {
        bool purchasedPro = TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);
        foreach (var icon in itsIconsPro)
        {
            icon.SetActive(!purchasedPro);
        }
    }


}
