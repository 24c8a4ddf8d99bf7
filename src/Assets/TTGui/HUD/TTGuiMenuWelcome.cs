/*
 * Shows a welcome screen with paged content. Whether it is active on start comes from the
 * ShowWelcomeScreen setting, which defaults to shown. Both the start and close buttons close every
 * menu and clear that setting, so the screen stops appearing on later launches. Each later enable
 * resets the pager to its first page.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuWelcome : TTGuiControl
{

    private TTGuiMenuManager itsMenuManager;

    public TTGuiButton itsButtonStart;
    public TTGuiButton itsButtonClose;
    public TTGuiScrollSnapping itsSnapRect;

    ///////////////////////////////////////
    /// KGF Monobehavior
    ///////////////////////////////////////
    public override void StartInternal()
    {
        // Assigned before base.StartInternal, so the flag is already in place when the base start
        // code runs.
        itsIsActiveOnStart = TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen, 1);
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        base.StartInternal();

        itsButtonStart.EventReleased += HandleEventReleaseStart;
        itsButtonClose.EventReleased += HandleEventReleaseClose;
    }

    private void HandleEventReleaseStart(TTGuiButton theButton, PointerEventData theData)
    {
        // close all menus
        itsMenuManager.CloseAll();

        // set flag, so it will not appear again
        TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
    }

    private void HandleEventReleaseClose(TTGuiButton theButton, PointerEventData theData)
    {
        // close all menus
        itsMenuManager.CloseAll();

        // set flag, so it will not appear again
        TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
    }


    ///////////////////////////////////////
    /// Monobehavior
    ///////////////////////////////////////
    protected override void OnEnable()
    {
        base.OnEnable();

        // OnEnable can run before StartInternal has set the manager, and the page reset is skipped
        // in that case.
        if (itsMenuManager != null)
        {
            itsSnapRect.SetPage(0);
            // The page selection is taken from the nearest page after the jump to page 0.
            itsSnapRect.SetPageSelection(itsSnapRect.GetNearestPage());
        }
    }
}
