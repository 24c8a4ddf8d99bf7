/*
 * Controls which full-screen menu panel is visible and locks the rest of the interface while a
 * panel is open. When asked to open, each Open method first calls CloseAll so only one panel stays
 * active, then shows its panel through MenuOpen. When asked to close, it hides only its own panel.
 * MenuOpen is the single place that toggles a panel, applies or lifts the locks on TTGUI and
 * raises EventMenuOpen or EventMenuClose, and it acts only when the requested state differs from
 * the panel's current one. Start resolves the shared services through KGFAccessor and must run
 * before any Open or Close call, because CloseAll and MenuOpen read itsData, itsCameraManager and
 * itsTTGui.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;

public class TTGuiMenuManager : KGFObject
{
    private TTDataStore itsDataStore;
    private TTCameraManager itsCameraManager;
    private TTIAPManager itsIAPManager;
    private TTFileIO itsFileIO;
    private TTGuiMessageSystem itsMessageSystem;

    /// <summary>
    /// Called each time MenuOpen actually activates a panel; every call in this class passes false.
    /// </summary>
    public Action<bool> EventMenuOpen;
    /// <summary>
    /// Raised once for each panel MenuOpen actually hides, so a CloseAll that finds only one open
    /// panel fires it once, not once per panel it lists.
    /// </summary>
    public Action EventMenuClose;

    /// <summary>
    /// None of the panel references are assigned in this class, so they must be set before Start
    /// runs. Each panel is toggled through MenuOpen so that the locks on TTGUI stay in step with
    /// visibility.
    /// </summary>
    public GameObject itsPanelMenuBackground;
    public GameObject itsPanelMenuDecks;
    public GameObject itsPanelMenuMain;

    public GameObject itsPanelMenuWelcome;

    public GameObject itsPanelMenuGraphicsSettings;
    public GameObject itsPanelMenuGraphicsSettingsCanvasFormat;
    public GameObject itsPanelMenuUserInterface;
    public GameObject itsPanelMenuCaptureSettings;
    public GameObject itsPanelMenuVideoSettings;
    public GameObject itsPanelMenuVideoFramerate;
    public GameObject itsPanelMenuVideoQuality;

    public GameObject itsPanelMenuHelp;

    public GameObject itsPanelMenuCredits;

    public GameObject itsPanelMenuYesNo;

    public GameObject itsPanelMenuBuy;

    public GameObject itsPanelMenuDebug;

    public GameObject itsPanelMenuNetwork;
    public GameObject itsPanelMenuNetworkRegion;
    public GameObject itsPanelMenuNetworkSessions;
    public GameObject itsPanelMenuNetworkSessionCreate;
    public GameObject itsPanelMenuNetworkSessionPreJoin;
    public GameObject itsPanelMenuNetworkUsers;

    public GameObject itsPanelMenuInputBindings;

    public GameObject itsPanelVideoCodec;
    public GameObject itsPanelVideoLength;
    public GameObject itsPanelVideoLengthInput;

    public GameObject itsPanelMenuWait;

    public GameObject itsPanelMenuSettingsSupport;
    public GameObject itsPanelMenuSettingsSkins;
    public GameObject itsPanelMenuSettingsLanguage;

    public GameObject itsPanelMenuImport;

    public GameObject itsPanelMenuPlayer;
    public GameObject itsPanelMenuPlayerSettings;
    public GameObject itsPanelMenuPlayerCanvasFormat;
    public GameObject itsPanelMenuCustomCanvasResolution;
    public GameObject itsPanelAASettings;
    public GameObject itsPanelQualitySettings;

    public GameObject itsPanelFPSCounter;

    public RectTransform itsRectTransformMenuAdd;
    /// <summary>
    /// Start hooks this button's EventReleased to HandlePanelMenuSettingsButtonServerModeReleased.
    /// </summary>
    public TTGuiButton itsPanelMenuSettingsButtonServerMode;

    /// <summary>
    /// Resolved in Start together with the other services.
    /// </summary>
    private TTData itsData;
    private TTGuiPanelInspectorPaint itsInspectorPaint;
    private TTGUI itsTTGui;


    public void Start()
    {
        // These lookups must come before CloseAll below, which reads itsData, itsCameraManager and
        // itsTTGui.
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsInspectorPaint = KGFAccessor.GetObject<TTGuiPanelInspectorPaint>();
        itsPanelMenuSettingsButtonServerMode.EventReleased += HandlePanelMenuSettingsButtonServerModeReleased;
        // The position is computed as if in paint mode whatever the current GUI mode. Visibility
        // then follows the stored ShowFPSCounter setting, with 0 passed as the default argument.
        UpdateFPSCounterPosition(true);
        ShowFPSCounter(TTGlobals.GetSetting(TTSetting.ShowFPSCounter, 0));

        // Starts with every panel hidden. Panels that are already inactive are skipped by
        // MenuOpen, so no close events fire for them.
        CloseAll();
    }

    public bool GetIsBackgroundMenuOpened()
    {
        // activeInHierarchy is false when a parent object is inactive, even if this panel itself
        // is set active.
        return itsPanelMenuBackground.activeInHierarchy;
    }

    /// <summary>
    /// Same pattern as the Open methods below. Opening first hides all panels through CloseAll, so
    /// only this one ends up visible; an already open panel is closed and reopened, firing both
    /// events. Closing touches only this panel.
    /// </summary>
    public void OpenMenuBackground(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuBackground);
        }
        else
        {
            MenuOpen(false, itsPanelMenuBackground);
        }
    }

    /// <summary>
    /// comesFromGraphicsMenu is read only when opening.
    /// </summary>
    public void OpenAASettings(bool theOpen, bool comesFromGraphicsMenu = false)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelAASettings);
            // The AA menu component is refreshed on every open, after its panel has been
            // activated.
            itsPanelAASettings.GetComponent<TTGuiMenuAASettings>().UpdateData();
            if (comesFromGraphicsMenu)
            {
                // RerouteBackButton is called only on entry from the graphics menu; otherwise the
                // component's back button is left unchanged.
                itsPanelAASettings.GetComponent<TTGuiMenuAASettings>().RerouteBackButton();
            }
        }
        else
        {
            MenuOpen(false, itsPanelAASettings);
        }
    }

    public void OpenMenuImport(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuImport);
        }
        else
        {
            MenuOpen(false, itsPanelMenuImport);
        }
    }

    public void OpenMenuInputBindings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuInputBindings);
        }
        else
        {
            MenuOpen(false, itsPanelMenuInputBindings);
        }
    }

    public void OpenMenuPlayer(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuPlayer);
        }
        else
        {
            MenuOpen(false, itsPanelMenuPlayer);
        }
    }

    public void OpenMenuPlayerSettings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuPlayerSettings);
        }
        else
        {
            MenuOpen(false, itsPanelMenuPlayerSettings);
        }
    }

    public void OpenMenuPlayerCanvasFormat(bool theOpen)
    {
        // Logs on every call, both opening and closing.
        Debug.Log("OpenMenuPlayerCanvasFormat");
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuPlayerCanvasFormat);
        }
        else
        {
            MenuOpen(false, itsPanelMenuPlayerCanvasFormat);
        }
    }

    public void OpenMenuDebug(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuDebug);
        }
        else
        {
            MenuOpen(false, itsPanelMenuDebug);
        }
    }

    public void OpenMenuNetwork(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuNetwork);
        }
        else
        {
            MenuOpen(false, itsPanelMenuNetwork);
        }
    }

    public void OpenMenuNetworkRegion(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuNetworkRegion);
        }
        else
        {
            MenuOpen(false, itsPanelMenuNetworkRegion);
        }
    }

    public void OpenMenuNetworkSessions(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuNetworkSessions);
        }
        else
        {
            MenuOpen(false, itsPanelMenuNetworkSessions);
        }
    }

    /// <summary>
    /// Opening is gated on the purchase check in itsIAPManager.
    /// </summary>
    public void OpenMenuNetworkSessionCreate(bool theOpen)
    {
        if (theOpen == true)
        {
            if (itsIAPManager.GetPurchasedPro())
            {
                CloseAll();
                MenuOpen(true, itsPanelMenuNetworkSessionCreate);
            }
            else
            {
                // Without the purchase, all menus are closed and a pro-feature message is shown
                // through itsMessageSystem instead of the panel.
                CloseAll();
                itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");             
            }           
        }
        else
        {
            // Closing needs no purchase check.
            MenuOpen(false, itsPanelMenuNetworkSessionCreate);
        }
    }

    public void OpenMenuNetworkSessionPreJoint(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuNetworkSessionPreJoin);
        }
        else
        {
            MenuOpen(false, itsPanelMenuNetworkSessionPreJoin);
        }
    }

    public void OpenMenuNetworkUsers(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuNetworkUsers);
        }
        else
        {
            MenuOpen(false, itsPanelMenuNetworkUsers);
        }
    }

    public void OpenMenuWait(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuWait);
        }
        else
        {
            MenuOpen(false, itsPanelMenuWait);
        }
    }

    public void OpenMenuBuy(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuBuy);
        }
        else
        {
            MenuOpen(false, itsPanelMenuBuy);
        }
    }

    public void OpenMenuDecks(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuDecks);
        }
        else
        {
            MenuOpen(false, itsPanelMenuDecks);
        }
    }

    public void OpenMenuMain(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuMain);
        }
        else
        {
            MenuOpen(false, itsPanelMenuMain);
        }
    }

    /// <summary>
    /// The opening is deferred by 0.05 seconds through a coroutine. Unity stops the coroutine if
    /// this component's GameObject is deactivated or destroyed first.
    /// </summary>
    public void OpenMenuMainDelayed()
    {
        StartCoroutine(OpenMainDelayed());
    }

    private IEnumerator OpenMainDelayed()
    {
        // WaitForSeconds counts scaled game time.
        yield return new WaitForSeconds(0.05f);
        OpenMenuMain(true);
    }

    public void OpenQualitySettings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelQualitySettings);
            // The quality menu component is refreshed on every open, after its panel has been
            // activated.
            itsPanelQualitySettings.GetComponent<TTGuiQualitySettingMenu>().UpdateData();
        }
        else
        {
            MenuOpen(false, itsPanelQualitySettings);

        }
    }

    /// <summary>
    /// Toggles the same itsPanelMenuDebug panel, in the same way as OpenMenuDebug.
    /// </summary>
    public void OpenDebugMenu(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuDebug);
        }
        else
        {
            MenuOpen(false, itsPanelMenuDebug);
        }
    }

    public bool GetIsWelcomeMenuOpened()
    {
        // Like the other checks, this counts a panel under an inactive parent as closed.
        return itsPanelMenuWelcome.gameObject.activeInHierarchy;
    }

    public bool GetIsBuyMenuOpened()
    {
        return itsPanelMenuBuy.gameObject.activeInHierarchy;
    }

    public void OpenMenuWelcome(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuWelcome);
        }
        else
        {
            MenuOpen(false, itsPanelMenuWelcome);
        }
    }

    public void OpenMenuGraphicsSettings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuGraphicsSettings);
        }
        else
        {
            MenuOpen(false, itsPanelMenuGraphicsSettings);
        }
    }

    public void OpenMenuGraphicsSettingsCanvasFormat(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuGraphicsSettingsCanvasFormat);
        }
        else
        {
            MenuOpen(false, itsPanelMenuGraphicsSettingsCanvasFormat);
        }
    }

    public void OpenMenuUserInterface(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuUserInterface);
        }
        else
        {
            MenuOpen(false, itsPanelMenuUserInterface);
        }
    }

    public void OpenMenuCaptureSettings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuCaptureSettings);
        }
        else
        {
            MenuOpen(false, itsPanelMenuCaptureSettings);
        }
    }

    public void OpenMenuVideoSettings(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuVideoSettings);
        }
        else
        {
            MenuOpen(false, itsPanelMenuVideoSettings);
        }
    }

    public void OpenMenuVideoCodec(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelVideoCodec);
        }
        else
        {
            MenuOpen(false, itsPanelVideoCodec);
        }
    }

    public void OpenMenuVideoLength(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelVideoLength);
        }
        else
        {
            MenuOpen(false, itsPanelVideoLength);
        }
    }

    public void OpenMenuVideoFramerate(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuVideoFramerate);
        }
        else
        {
            MenuOpen(false, itsPanelMenuVideoFramerate);
        }
    }

    public void OpenMenuVideoQuality(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuVideoQuality);
        }
        else
        {
            MenuOpen(false, itsPanelMenuVideoQuality);
        }
    }

    public void OpenMenuHelp(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuHelp);
        }
        else
        {
            MenuOpen(false, itsPanelMenuHelp);
        }
    }

    public void OpenMenuCredits(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuCredits);
        }
        else
        {
            MenuOpen(false, itsPanelMenuCredits);
        }
    }

    /// <summary>
    /// theEventYes and theEventNo are handed to the panel's TTGuiMenuYesNo only on an opening call;
    /// closing ignores theText and both actions, although localization still runs when localize is
    /// true.
    /// </summary>
    public void OpenMenuYesNo(bool theOpen, string theText, System.Action theEventYes, System.Action theEventNo, bool localize = true)
    {
        // Localize the text
        if (localize)
        {
            // theText serves as the key into the "General Localization Table"; when localize is
            // false it is shown exactly as given.
            AsyncOperationHandle<string> localizedString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", theText);
            // If the lookup has already finished, the localized result replaces the key before the
            // panel is filled below.
            if (localizedString.IsDone) // If the text is already localized, no need to wait
            {
                theText = localizedString.Result;
            }
            else
            {
                // Otherwise the panel first shows the raw key. This callback writes the localized
                // text into the panel when the lookup completes, but only on an opening call.
                localizedString.Completed += (op) => { theText = op.Result; if (theOpen) { itsPanelMenuYesNo.GetComponentInChildren<TTGuiMenuYesNo>(true).SetText(op.Result); } };
            }
        }
       
        if (theOpen)
        {
            CloseAll();
            // Searched with includeInactive true because the panel is still inactive at this
            // point. Text and callbacks are set before MenuOpen shows it.
            TTGuiMenuYesNo yesno = itsPanelMenuYesNo.GetComponentInChildren<TTGuiMenuYesNo>(true);
            yesno.SetText(theText);
            yesno.SetEventYes(theEventYes);
            yesno.SetEventNo(theEventNo);
            MenuOpen(true, itsPanelMenuYesNo);
        }
        else
        {
            MenuOpen(false, itsPanelMenuYesNo);
        }

    }

    public void OpenMenuLanguage(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuSettingsLanguage);
        }
        else
        {
            MenuOpen(false, itsPanelMenuSettingsLanguage);
        }
    }

    public void OpenMenuSettingsSupport(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuSettingsSupport);
        }
        else
        {
            MenuOpen(false, itsPanelMenuSettingsSupport);
        }
    }

    public void OpenMenuSkins(bool theOpen)
    {
        if (theOpen)
        {
            CloseAll();
            MenuOpen(true, itsPanelMenuSettingsSkins);
            TTGuiSkinManager skinManager = KGFAccessor.GetObject<TTGuiSkinManager>();
            List<TTGuiSkin> skins = skinManager.GetSkins();
            TTGuiSkin currentSkin = skinManager.GetCurrentSkin();
            // The first skin returned is treated as the default. It is removed from the list given
            // to OpenMenu and passed separately through SetSkinDefault, so GetSkins must return at
            // least one skin. Example: skins [A, B, C] with current B gives OpenMenu([B, C], B)
            // and SetSkinDefault(A).
            TTGuiSkin defaultSkin = skins[0];
            skins.Remove(defaultSkin);
            itsPanelMenuSettingsSkins.GetComponent<TTGuiMenuSkins>().OpenMenu(skins, currentSkin);
            itsPanelMenuSettingsSkins.GetComponent<TTGuiMenuSkins>().SetSkinDefault(defaultSkin);
        }
        else
        {
            MenuOpen(false, itsPanelMenuSettingsSkins);
        }
    }

    public void HandleEventButtonAddLayer(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();

        // A new layer is created in paint mode, so animation mode is switched to paint first; any
        // other mode is left as it is.
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsData.SetGuiMode(TTData.eGuiMode.ePaint);
        }
        itsData.CreateNewLayer();
    }

    /// <summary>
    /// Closes the menus, activates the camera through itsData and switches to animation mode.
    /// </summary>
    public void HandleEventButtonAddPhoto(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsData.ActivateCamera();
        itsData.SetGuiMode(TTData.eGuiMode.eAnimation);
    }

    /// <summary>
    /// Like the photo handler, but opens the picture library through itsData instead of the camera.
    /// </summary>
    public void HandleEventAddImage(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsData.OpenPictureLibrary();
        itsData.SetGuiMode(TTData.eGuiMode.eAnimation);
    }

    public void HandleEventButtonAddViewport(TTGuiButton theButton, PointerEventData theData)
    {
        CloseAll();
        itsData.SetGuiMode(TTData.eGuiMode.eAnimation);
        // New ids for node, parent and camera on every press, so repeated presses create separate
        // viewports.
        Guid aNewID = Guid.NewGuid();
        Guid aParentID = Guid.NewGuid();
        Guid aCameraID = Guid.NewGuid();
        TTDrawCommandNodeCreateViewport aNodeCreateViewport = new TTDrawCommandNodeCreateViewport();
        // The viewport is placed at the origin with identity rotation, uses the current canvas
        // resolution and aspect settings, and is tied to no display (itsDisplayIDNone). It is
        // created by adding a draw command to itsDataStore rather than directly.
        aNodeCreateViewport.Init(aNewID, aParentID, aCameraID, Vector3.zero, 1, Quaternion.identity, 0, 1, 1, TTGlobals.GetSettingCanvasResolution(), TTGlobals.GetSettingCanvasAspect(), 0, 0, TTSceneGraphViewportManager.itsDisplayIDNone);
        itsDataStore.AddDrawCommand(aNodeCreateViewport);
    }

    public void HandleFPSCounterFullscreen(bool active)
    {
        itsPanelFPSCounter.GetComponent<TTFPSGuiController>().HandleFullScreen(active);
    }

    /// <summary>
    /// Opens a fixed support web page through Application.OpenURL.
    /// </summary>
    void HandleEventSupport(TTGuiButton theButton, PointerEventData theData)
    {
        Application.OpenURL("http://www.support.example/tagtool/support.html");
    }

    /// <summary>
    /// Hides every panel in turn. Panels already hidden are skipped inside MenuOpen, so only the
    /// ones actually open fire EventMenuClose and release locks.
    /// </summary>
    public void CloseAll()
    {
        // The background panel is closed first. In animation mode the camera background is then
        // set to black, whether or not any panel was open.
        MenuOpen(false, itsPanelMenuBackground);
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsCameraManager.SetBackgroundColor(Color.black);
        }

        MenuOpen(false, itsPanelMenuDecks);
        MenuOpen(false, itsPanelMenuMain);
        // Panels passed with theHideDropdowns true also release the inspector and dropdown lock
        // when they close. The others release only the click-anywhere button and the control lock.
        MenuOpen(false, itsPanelMenuWelcome, null, true);

        MenuOpen(false, itsPanelMenuGraphicsSettings);
        MenuOpen(false, itsPanelMenuGraphicsSettingsCanvasFormat);
        MenuOpen(false, itsPanelMenuUserInterface);
        MenuOpen(false, itsPanelMenuCaptureSettings);
        MenuOpen(false, itsPanelMenuVideoSettings);
        MenuOpen(false, itsPanelMenuVideoFramerate);
        MenuOpen(false, itsPanelMenuVideoQuality);

        MenuOpen(false, itsPanelMenuHelp);

        MenuOpen(false, itsPanelMenuCredits, null, true);

        MenuOpen(false, itsPanelMenuYesNo, null, true);
        MenuOpen(false, itsPanelMenuBuy,null, true);
        MenuOpen(false, itsPanelMenuDebug);

        MenuOpen(false, itsPanelMenuNetwork);
        MenuOpen(false, itsPanelMenuNetworkRegion);
        MenuOpen(false, itsPanelMenuNetworkSessions);
        MenuOpen(false, itsPanelMenuNetworkSessionCreate);
        MenuOpen(false, itsPanelMenuNetworkSessionPreJoin);
        MenuOpen(false, itsPanelMenuNetworkUsers, null, true);

        MenuOpen(false, itsPanelMenuInputBindings);

        MenuOpen(false, itsPanelMenuWait, null, true);

        MenuOpen(false, itsPanelMenuSettingsSupport, null, true);
        MenuOpen(false, itsPanelMenuSettingsSkins, null, true);

        MenuOpen(false, itsPanelMenuImport, null, true);

        MenuOpen(false, itsPanelMenuSettingsLanguage);

        MenuOpen(false, itsPanelMenuPlayer, null, true);
        MenuOpen(false, itsPanelMenuPlayerSettings, null, true);
        MenuOpen(false, itsPanelMenuPlayerCanvasFormat, null, true);
        MenuOpen(false, itsPanelMenuCustomCanvasResolution, null, true);
        MenuOpen(false, itsPanelAASettings, null, true);
        MenuOpen(false, itsPanelQualitySettings, null, true);

        MenuOpen(false, itsPanelVideoCodec, null, true);
        MenuOpen(false, itsPanelVideoLength, null, true);
        MenuOpen(false, itsPanelVideoLengthInput, null, true);
    }

    /// <summary>
    /// Does nothing when the panel's visibility already matches theOpen, so repeated closes fire no
    /// events and leave the locks untouched.
    /// </summary>
    private void MenuOpen(bool theOpen, GameObject theMenuPanel, int? thePointerID = null, bool theHideDropdowns = false)
    {
        if (theOpen != theMenuPanel.activeInHierarchy)
        {
            if (theOpen)
            {
                // On open, true theHideDropdowns applies only
                // ActivatePanelLockInspectorAndDropdowns, in place of the click-anywhere button
                // and control lock. Every opening call in this class leaves it false.
                if (theHideDropdowns)
                {
                    itsTTGui.ActivatePanelLockInspectorAndDropdowns(true);
                }
                else
                {
                    itsTTGui.ActivateButtonClickAnywhere(true);
                    itsTTGui.ActivatePanelLockControls(true);
                }
                // The panel is activated after the locks are set and before EventMenuOpen fires,
                // so handlers see it active.
                theMenuPanel.SetActive(true);
                if (EventMenuOpen != null)
                {
                    EventMenuOpen.Invoke(false);
                }
            }
            else
            {
                // On close the panel is hidden before EventMenuClose fires. The click-anywhere and
                // control locks are lifted in both branches; the inspector and dropdown lock is
                // lifted too only when theHideDropdowns is true.
                theMenuPanel.SetActive(false);
                if (EventMenuClose != null)
                {
                    EventMenuClose.Invoke();
                }
                if (theHideDropdowns)
                {
                    itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
                    itsTTGui.ActivateButtonClickAnywhere(false);
                    itsTTGui.ActivatePanelLockControls(false);
                }
                else
                {
                    itsTTGui.ActivateButtonClickAnywhere(false);
                    itsTTGui.ActivatePanelLockControls(false);
                }
            }
        }
    }

    /// <summary>
    /// Only toggles the counter panel's visibility; its position is set separately by
    /// UpdateFPSCounterPosition.
    /// </summary>
    public void ShowFPSCounter(bool active)
    {
        itsPanelFPSCounter.SetActive(active);
    }

    /// <summary>
    /// Passes forcePaintMode through to the counter's controller; Start calls it with true before
    /// the GUI mode is considered.
    /// </summary>
    public void UpdateFPSCounterPosition(bool forcePaintMode = false)
    {
        itsPanelFPSCounter.GetComponent<TTFPSGuiController>().UpdatePosition(forcePaintMode);
    }

    public TTGuiMenuYesNo GetPanelMenuYesNo()
    {
        // Reads the component from the panel's own GameObject, not from its children.
        return itsPanelMenuYesNo.GetComponent<TTGuiMenuYesNo>();
    }

    void HandlePanelMenuSettingsButtonServerModeReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Only a toggled-on state writes the setting, marking this instance as server. Releasing
        // while untoggled leaves the stored setting as it was.
        if (itsPanelMenuSettingsButtonServerMode.GetToggled())
        {
            TTGlobals.SetSettingIsServer(true);
        }
    }
}
