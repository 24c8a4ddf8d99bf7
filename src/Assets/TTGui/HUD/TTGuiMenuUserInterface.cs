/*
 * Binds the user-interface settings menu, in which each toggle button writes its state into a
 * TTGlobals setting when released. Some buttons also push the change onward: to TTData for the
 * legacy UI toggle, or to the menu manager for the FPS counter. Other buttons only open sibling
 * menus through TTGuiMenuManager. OnEnable reloads every toggle from stored settings each time the
 * menu appears, so the buttons reflect values changed elsewhere. StartInternal also writes the
 * legacy UI setting back and reports it once at startup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuUserInterface : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonLeftHanded;
    public TTGuiButton itsButtonLanguage;
    public TTGuiButton itsButtonSkins;
    public TTGuiButton itsButtonLearningMode;
    public TTGuiButton itsButtonButtonLabels;
    public TTGuiButton itsButtonDemoMode;
    public TTGuiButton itsButtonInputBindings;
    public TTGuiButton itsButtonShowFPSCounter;
    public TTGuiButton itsButtonUseLagacyUI;


    ///////////////////////////////////////
    /// KGF Monobehavior
    ///////////////////////////////////////
    public override void StartInternal()
    {
        base.StartInternal();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsData = KGFAccessor.GetObject<TTData>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonLeftHanded.EventReleased += HandleButtonLeftHandedReleased;
        itsButtonLanguage.EventReleased += HandleButtonLanguageReleased;
        itsButtonSkins.EventReleased += HandleButtonSkinsReleased;
        itsButtonInputBindings.EventReleased += HandleButtonInputBindingsReleased;

        itsButtonLearningMode.EventReleased += HandleButtonLearningModeReleased;
        itsButtonButtonLabels.EventReleased += HandleButtonButtonLabelsReleased;

        itsButtonShowFPSCounter.EventReleased += HandleButtonShowFPSCounterReleased;
        itsButtonUseLagacyUI.EventReleased += HandleButtonUseLagacyUiReleased;

        // The demo mode button is hidden on start, and no release handler is subscribed for it.
        HandleDemoModeButton();

        // These two are assigned through itsIsToggled directly rather than SetToggled, unlike the
        // toggles restored in OnEnable.
        itsButtonShowFPSCounter.itsIsToggled = TTGlobals.GetSetting(TTSetting.ShowFPSCounter, 0);
        // The legacy UI value defaults to 1 here when unset, while OnEnable reads it with a
        // default of 0.
        itsButtonUseLagacyUI.itsIsToggled = TTGlobals.GetSetting(TTSetting.UseLagacyUI, 1); ;

        // The value just read is written back, so the setting exists from here on and TTData is
        // told its state at startup.
        TTGlobals.SetSetting(TTSetting.UseLagacyUI, itsButtonUseLagacyUI.GetToggled());
        itsData.ReportUseLagacyUiChanged(itsButtonUseLagacyUI.itsIsToggled);
    }

    private void HandleDemoModeButton()
    {
        // always off for now.
        itsButtonDemoMode.gameObject.SetActive(false);
    }

    /// <summary>
    /// The stored setting and TTData are both updated from the button's toggled state after the
    /// release.
    /// </summary>
    private void HandleButtonUseLagacyUiReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.UseLagacyUI, itsButtonUseLagacyUI.GetToggled());

        itsData.ReportUseLagacyUiChanged(itsButtonUseLagacyUI.GetToggled());
    }

    private void HandleButtonShowFPSCounterReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.ShowFPSCounter, itsButtonShowFPSCounter.GetToggled());
        // The FPS counter is switched immediately as well as stored.
        itsMenuManager.ShowFPSCounter(itsButtonShowFPSCounter.GetToggled());
    }

    private void HandleButtonLeftHandedReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.LeftHanded, itsButtonLeftHanded.GetToggled());
    }

    private void HandleButtonDemoModeReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.DemoMode, itsButtonDemoMode.GetToggled());
    }

    private void HandleButtonInputBindingsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuInputBindings(true);
    }

    private void HandleButtonLanguageReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuLanguage(true);
    }

    private void HandleButtonSkinsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuSkins(true);
    }

    /// <summary>
    /// The setting is stored before the menus close, so the learning mode manager reads the new
    /// value when it applies its message.
    /// </summary>
    private void HandleButtonLearningModeReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.LearningMode, itsButtonLearningMode.GetToggled());

        // close the menu
        itsMenuManager.CloseAll();

        // set message for learning mode if needed
        KGFAccessor.GetObject<TTGuiLearningModeManager>().ApplyDefaultMessage();
    }

    private void HandleButtonButtonLabelsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.ShowButtonLabels, itsButtonButtonLabels.GetToggled());
    }

    private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuMain(true);
    }


    ///////////////////////////////////////
    /// Monobehavior
    ///////////////////////////////////////
    protected override void OnEnable()
    {
        // Runs on every activation, so the toggles reflect the current settings even when they
        // were changed outside this menu.
        base.OnEnable();

        // check all toggles
        itsButtonDemoMode.SetToggled(TTGlobals.GetSetting(TTSetting.DemoMode, 0));
        itsButtonLeftHanded.SetToggled(TTGlobals.GetSetting(TTSetting.LeftHanded, 0));
        itsButtonLearningMode.SetToggled(TTGlobals.GetSetting(TTSetting.LearningMode, 0));
        itsButtonButtonLabels.SetToggled(TTGlobals.GetSetting(TTSetting.ShowButtonLabels, 0));

        itsButtonShowFPSCounter.itsIsToggled = TTGlobals.GetSetting(TTSetting.ShowFPSCounter, 0);
        itsButtonUseLagacyUI.itsIsToggled = TTGlobals.GetSetting(TTSetting.UseLagacyUI, 0);
    }
}
