/*
 * Debug menu whose toggle buttons switch developer flags stored in TTGlobals. StartInternal
 * subscribes release handlers to the buttons and looks up the IAP and menu managers. Most handlers
 * read the button's toggled state after the release and write it to the matching setting, so the
 * stored flag follows the button. OnEnable copies the stored flags back onto the buttons whenever
 * the menu is shown, so they reflect changes made elsewhere. Network caching works differently:
 * its state is read once at start and goes through dedicated TTGlobals accessors.
 */
using Crosstales.FB;
using Minis;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class TTGuiMenuDebug : TTGuiControl
{
    public GameObject itsKGFDebug;
    public GameObject itsDebugInfo;

    public TTGuiButton itsButtonSimulatePaint;
    public TTGuiButton itsButtonUseRasterGraphics;
    public TTGuiButton itsButtonEnableFavourites;
    public TTGuiButton itsButtonEnablePro;
    public TTGuiButton itsButtonEnableViewports;
    public TTGuiButton itsButtonEnableConnectByIP;
    public TTGuiButton itsButtonEnableCatmullRom;
    public TTGuiButton itsButtonEnableVideoRecording;
    public TTGuiButton itsButtonEnablePlayerMode;
    public TTGuiButton itsButtonDisableClones;
    public TTGuiButton itsButtonIgnoreNetworkVersionCheck;
    public TTGuiButton itsButtonShowSrDebugger;
    public TTGuiButton itsButtonNetworkCaching;

    /// <summary>
    /// Looked up in StartInternal and used only by the pro handler.
    /// </summary>
    private TTIAPManager itsIAPManager;
    /// <summary>
    /// Used only to open the player menu when player mode is switched on.
    /// </summary>
    private TTGuiMenuManager itsMenuManager;

    public override void StartInternal()
    {
        base.StartInternal();
        itsButtonSimulatePaint.EventReleased += HandleButtonSimulatePaintReleased;
        itsButtonUseRasterGraphics.EventReleased += HandleButtonUseRasterGraphicsReleased;
        itsButtonEnableFavourites.EventReleased += HandleButtonEnableFavouritesReleased;
        itsButtonEnablePro.EventReleased += HandleButtonEnableProReleased;
        itsButtonEnableViewports.EventReleased += HandleButtonEnableViewports;
        itsButtonEnableCatmullRom.EventReleased += HandleButtonCatmullRom;
        itsButtonEnableVideoRecording.EventReleased += HandleButtonEnableVideoRecording;
        itsButtonEnablePlayerMode.EventReleased += HandleButtonEnablePlayerMode;
        itsButtonDisableClones.EventReleased += HandleButtonDisableClones;
        itsButtonIgnoreNetworkVersionCheck.EventReleased += HandleButtonIgnoreNetworkVersionCheck;
        itsButtonShowSrDebugger.EventReleased += HandleButtonSrDebuggerReleased;
        itsButtonNetworkCaching.EventReleased += HandleButtonNetworkCachingReleased;

        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        // Network caching is synced once here by setting the field directly, not in OnEnable with
        // the other toggles, so reopening the menu does not reload it.
        itsButtonNetworkCaching.itsIsToggled = TTGlobals.GetSettingNetworkCaching();
    }

    private void HandleButtonNetworkCachingReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        // Reads the public toggled field rather than GetToggled, the same field it was initialised
        // through.
        TTGlobals.SetSettingNetworkCaching(itsButtonNetworkCaching.itsIsToggled);
    }

    /// <summary>
    /// Opens the SRDebugger panel on every release, whatever the button's toggle state.
    /// </summary>
    private void HandleButtonSrDebuggerReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        SRDebug.Instance.ShowDebugPanel(false);
    }

    private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {

    }

    private void HandleButtonSimulatePaintReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The simulator is looked up on every release instead of being cached, then started or
        // stopped to match the new toggle state.
        TTInputSimulator tempSimulator = KGFAccessor.GetObject<TTInputSimulator>();
        if (itsButtonSimulatePaint.GetToggled())
        {
            tempSimulator.StartSimulation();
        }
        else
        {
            tempSimulator.StopSimulation();
        }
    }

    private void HandleButtonUseRasterGraphicsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.UseRasterGraphics, itsButtonUseRasterGraphics.GetToggled());
    }

    private void HandleButtonEnableFavouritesReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.UseFavourites, itsButtonEnableFavourites.GetToggled());
    }

    private void HandleButtonEnableProReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // IsPro follows the toggle. OnEnable reads it back through GetIsPro rather than
        // GetSetting.
        bool tempPro = itsButtonEnablePro.GetToggled();
        itsIAPManager.SetPurchasedPro(true);
        TTGlobals.SetSetting(TTSetting.IsPro, tempPro);
    }

    private void HandleButtonEnableViewports(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableViewports, itsButtonEnableViewports.GetToggled());
    }

    private void HandleButtonEnableConnectByIP(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableConnectByIP, itsButtonEnableConnectByIP.GetToggled());
    }

    private void HandleButtonCatmullRom(TTGuiButton arg1, PointerEventData arg2)
    {
        TTGlobals.SetSetting(TTSetting.EnableCatmullRom, itsButtonEnableCatmullRom.GetToggled());
    }

    private void HandleButtonEnableVideoRecording(TTGuiButton arg1, PointerEventData arg2)
    {
        TTGlobals.SetSetting(TTSetting.EnableVideoRecording, itsButtonEnableVideoRecording.GetToggled());
    }

    private void HandleButtonEnablePlayerMode(TTGuiButton arg1, PointerEventData arg2)
    {
        // The setting is stored before the player menu opens. Turning the toggle off only stores
        // false and opens no menu.
        TTGlobals.SetSetting(TTSetting.PlayerMode, itsButtonEnablePlayerMode.GetToggled());
        if(itsButtonEnablePlayerMode.GetToggled())
        {
            itsMenuManager.OpenMenuPlayer(true);
        }

    }

    private void HandleButtonDisableClones(TTGuiButton arg1, PointerEventData arg2)
    {
        TTGlobals.SetSetting(TTSetting.DisableClones, itsButtonDisableClones.GetToggled());
    }

    private void HandleButtonIgnoreNetworkVersionCheck(TTGuiButton arg1, PointerEventData arg2)
    {
        TTGlobals.SetSetting(TTSetting.IgnoreNetworkVersionCheck, itsButtonIgnoreNetworkVersionCheck.GetToggled());
    }

    protected override void OnEnable()
    {
        // Nine flag buttons are refreshed from stored settings on each enable. Simulated paint,
        // connect-by-IP, the SRDebugger button and network caching are not touched here.
        itsButtonUseRasterGraphics.SetToggled(TTGlobals.GetSetting(TTSetting.UseRasterGraphics));
        itsButtonEnableFavourites.SetToggled(TTGlobals.GetSetting(TTSetting.UseFavourites));
        itsButtonEnablePro.SetToggled(TTGlobals.GetIsPro());
        itsButtonEnableViewports.SetToggled(TTGlobals.GetSetting(TTSetting.EnableViewports));
        itsButtonEnableCatmullRom.SetToggled(TTGlobals.GetSetting(TTSetting.EnableCatmullRom));
        itsButtonEnableVideoRecording.SetToggled(TTGlobals.GetSetting(TTSetting.EnableVideoRecording));
        itsButtonEnablePlayerMode.SetToggled(TTGlobals.GetSetting(TTSetting.PlayerMode));
        itsButtonDisableClones.SetToggled(TTGlobals.GetSetting(TTSetting.DisableClones));
        itsButtonIgnoreNetworkVersionCheck.SetToggled(TTGlobals.GetSetting(TTSetting.IgnoreNetworkVersionCheck));
    }
}
