/*
 * Runs the main editing screen: it wires button and data events on awake, and once the file reader
 * reports that all data is read it switches to paint mode, resolves its collaborators and opens
 * the first menu. The GUI mode held by TTData (paint or animation) is the shared state. Button
 * handlers and selection changes set that mode through itsData, and HandleGuiModeChanged reacts by
 * swapping panels and buttons. Pressing and holding OK, Done or New Layer shows the layer area,
 * and a delayed Invoke may create a layer; releasing restores the paint panel. Fields resolved in
 * StartInternal stay null until it has run.
 */
using KGF;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class TTGUI : TTGuiControl
{
    /// <summary>
    /// Mode captured when the big Select button goes down. The release handler returns to paint
    /// only if this was not animation.
    /// </summary>
    private TTData.eGuiMode itsButtonSelectPressGuiMode = TTData.eGuiMode.ePaint;

    public StandaloneInputModule itsStandaloneInputModue;
    public Canvas itsCanvas;
    public TTFileIO itsFileIO;

    private TTData itsData;
    private TTGuiLayerArea itsLayerArea;
    private TTGuiMenuManager itsMenuManager;
    private TTGuiMessageSystem itsMessageSystem;
    private TTGuiSpriteManager itsSpriteManager;

    private TTSnapshotManager itsSnapshotManager;
    private TTSceneGraphLayerManager itsSceneGraphLayerManager;
    private TTNetworkServer itsNetworkServer;
    private TTNetwork itsNetwork;
    private TTGuiWorkspaceDraw itsGuiWorkspaceDraw;
    public Canvas GetCanvas()
    {
        return itsCanvas;
    }
    public MeshRenderer itsUniverseMask;

    public RectTransform itsPanelWorkspace;

    public RectTransform itsPanelDeckDropArea;
    public RectTransform itsPanelClientRect;
    public RectTransform itsPanelHudRect;

    public GameObject itsPanelLayerArea;
    public GameObject itsPanelPaint;

    public RectTransform itsPanelLayerCards;
    public RectTransform itsPanelFavourites;
    public RectTransform itsPanelMessages;

    public TTGuiButton itsButtonTagtool;

    public TTGuiButton itsButtonSelectBig;
    public GameObject itsButtonSelectBigLine;

    public TTGuiButton itsButtonOK;

    public TTGuiButton itsButtonSelect;
    public GameObject itsButtonSelectLine;
    public TTGuiButton itsButtonSmallButton;

    public TTGuiButton itsButtonDone;

    public TTGuiButton itsButtonNewLayer;
    public TTGuiButton itsButtonImport;

    public TTGuiButton itsButtonClickAnywhere;
    public TTGuiButton itsButtonServerMode;

    public GameObject itsPanelGui;
    public GameObject itsPanelGuiServerMode;

    public GameObject itsPanelLoading;
    public GameObject itsPanelBlack;
    public GameObject itsPanelLockControls;
    public TTGuiButton itsPanelLockInspectorAndDropdowns;

    private TTSceneGraph itsSceneGraph;

    public TTGuiButton itsButtonOpenActionMenu;

    /// <summary>
    /// Copy of the mode last applied by HandleGuiModeChanged.
    /// </summary>
    private TTData.eGuiMode _currentGuiMode;

    /// <summary>
    /// Time.time when OK or Done went down. The release handler subtracts it to get the hold
    /// length.
    /// </summary>
    private float itsButtonOKPressTime;

    /// <summary>
    /// True from an OK/Done press until its release. CreateLayerForQuasiMode checks it, so the
    /// delayed call creates nothing if the button was already let go.
    /// </summary>
    private bool _heldDown;

    /// <summary>
    /// Chosen through HandleUseLegacyUiChanged. It picks which paint-mode buttons
    /// HandleGuiModeChanged shows.
    /// </summary>
    private bool _legacyModeActive;

    private float _newLayerPressedTime = 0f;
    /// <summary>
    /// Cleared on release, so the delayed HandleNewLayerHold does nothing when the press ended
    /// before the tap duration ran out.
    /// </summary>
    private bool _newLayerPressed = false;
    /// <summary>
    /// Frame rate below which the hold logic is skipped. With FPSCounter under 10,
    /// CreateLayerForQuasiMode and the OK/Done release handler return at once.
    /// </summary>
    private int aFpsMinThreshold = 10;

    private TTSceneGraphCameraManager itsSceneGraphCameraManager;

    /////////////////////////////////
    // TTGuiControl
    /////////////////////////////////

    protected override void KGFAwake()
    {
        // The base setup runs first, before this class adds its own subscriptions.
        base.KGFAwake();

        // The end of reading all data is what starts the rest of the GUI (StartInternal, menus).
        itsFileIO.EventFinishedReadingAllData += HandleEventFinishedReadingAllData;
        itsData = GetComponent<TTData>();
        itsData.EventGuiModeChanged += HandleGuiModeChanged;
        itsData.EventEscape += HandleInputEscape;
        itsData.EventUseLagacyUiChanged += HandleUseLegacyUiChanged;

        // button Zoom buttons
        itsButtonTagtool.EventPressed += HandleEventButtonZoomPressed;
        // The zoom start and end follow press and release, while taps go to the double-tap check.
        itsButtonTagtool.EventReleased += HandleEventButtonZoomReleased;
        itsButtonTagtool.EventTap += HandleEventButtonTagtoolTap;

        // button Select
        itsButtonSelectBig.EventPressed += HandleEventButtonSelectPressed;
        itsButtonSelectBig.EventReleased += HandleEventButtonSelectReleased;

        // button OK
        itsButtonOK.EventTap += HandleEventSwitchToAnimationTap;
        // OK and Done share all three handlers. Only one of them is shown at a time (see
        // HandleGuiModeChanged), and the handlers check activeInHierarchy to read the right tap
        // duration.
        itsButtonOK.EventPressed += HandleEventSwitchToAnimationPressed;
        itsButtonOK.EventReleased += HandleEventSwitchToAnimationReleased;

        // button Done
        itsButtonDone.EventTap += HandleEventSwitchToAnimationTap;
        itsButtonDone.EventPressed += HandleEventSwitchToAnimationPressed;
        itsButtonDone.EventReleased += HandleEventSwitchToAnimationReleased;

        // button New Layer
        itsButtonNewLayer.EventTap += HandleEventButtonNewLayerTap;
        itsButtonNewLayer.EventPressed += HandleEventButtonNewLayerPressed;
        itsButtonNewLayer.EventReleased += HandleEventButtonNewLayerReleased;

        // button Import
        itsButtonImport.EventTap += HandleEventButtonImportTap;

        // button Click Anywhere
        itsButtonClickAnywhere.EventReleased += HanleEventButtonClickAnywhereReleased;
        // The click-anywhere button and the inspector lock overlay share one handler, which leaves
        // fullscreen or closes the open menus.
        itsPanelLockInspectorAndDropdowns.EventReleased += HanleEventButtonClickAnywhereReleased;
        itsButtonServerMode.EventReleased += HanleEventButtonServerModeReleased;

        // Left handed Mode
        if (TTGlobals.GetSettingLeftHanded())
        {
            // In left-handed mode the loading panel is mirrored by an x scale of -1.
            itsPanelLoading.transform.localScale = new Vector3 (-1, 1, 1);
        }
    }

    /// <summary>
    /// The workspace pointers are released before the layer is created and pressed again after it,
    /// so the creation falls between an up and a down on the workspace draw.
    /// </summary>
    private void HandleEventButtonNewLayerTap(object arg1, PointerEventData arg2)
    {
        TTGuiFlash.GenerateFlash(null);
        itsGuiWorkspaceDraw.AllPointersUp();
        itsLayerArea.CreateNewLayer();
        itsGuiWorkspaceDraw.AllPointersDown();
    }

    private void HandleEventButtonImportTap(object theObject, PointerEventData theData)
    {
        itsMenuManager.OpenMenuImport(true);
    }

    private void HandleEventButtonNewLayerPressed(TTGuiButton arg1, PointerEventData arg2)
    {
        _newLayerPressedTime = Time.time;
        _newLayerPressed = true;

        float scaledDuration = itsButtonNewLayer.itsTapDuration;
        // Cancelling first keeps repeated presses from queueing a second hold callback. Invoke
        // finds the method by this string, so it must match the method name.
        CancelInvoke("HandleNewLayerHold");
        Invoke("HandleNewLayerHold", scaledDuration);
    }

    /// <summary>
    /// Fires one tap duration after the press. If the button is still down and no workspace pointer
    /// is active, it snapshots the current layer, or resets the current ID when that node no longer
    /// exists. It then swaps the paint panel for the layer area, unlocks other buttons and creates
    /// a layer. The release handler swaps the panels back.
    /// </summary>
    private void HandleNewLayerHold()
    {
        if (_newLayerPressed == false)
        {
            return;
        }
        Debug.Log("Hold");
        
        if (itsData.GetArePointersActiveInWorkspace() == false)
        {
            TTSceneGraphNode thisLayer = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
            if(thisLayer == null)
            {
                itsData.SetCurrentLayerID(TTData.itsCurrentLayerIDNULL);
            }
            else
            {
                itsSnapshotManager.UpdateSnapshotForNode(thisLayer.GetID());
            }

            itsPanelPaint.SetActive(false);
            itsPanelLayerArea.SetActive(true);
            itsLayerArea.itsLockOtherButtonsOnPress = false;

            itsLayerArea.CreateNewLayer();
        }
    }

    private void HandleEventButtonNewLayerReleased(TTGuiButton theButton, PointerEventData theData)
    {
        _newLayerPressed = false;

        itsPanelPaint.SetActive(true);
        itsPanelLayerArea.SetActive(false);
    }

    private void HandleUseLegacyUiChanged(bool useLegacy)
    {
        _legacyModeActive = useLegacy;
        // Re-applies the current mode's layout so the new button set shows at once.
        HandleGuiModeChanged(false);
    }

    private void HandleEventButtonOKTap(object theObject, PointerEventData theData)
    {

    }

    private void HandleEventButtonOKPressed(TTGuiButton theButton, PointerEventData theData)
    {
       
    }

    /// <summary>
    /// Invoked one tap duration after an OK/Done press. It creates a layer only while the button is
    /// still held, the frame rate is at or above the threshold, and the layer manager reports no
    /// layer created and no layer being edited.
    /// </summary>
    private void CreateLayerForQuasiMode()
    {
        if (FPSCounter.Instance.GetCurrentFPS() < aFpsMinThreshold)
        {
            return;
        }

        if (_heldDown && !itsSceneGraphLayerManager.GetLayerCreated() && !itsSceneGraphLayerManager.GetIsEditingLayer())
        {
            itsLayerArea.CreateNewLayer();
        }
    }

    private void HandleEventButtonOKReleased(TTGuiButton theButton, PointerEventData theData)
    {
        
    }

    /// <summary>
    /// A tap from paint mode with no workspace pointers switches to animation. It then sends
    /// pointer-up to whichever of OK or Done is shown, so that button's own press ends, and locks
    /// other buttons on press again.
    /// </summary>
    private void HandleEventSwitchToAnimationTap(object theObject, PointerEventData theData)
    {
        if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint && itsData.GetArePointersActiveInWorkspace() == false)
        {
            itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);

            if (itsButtonOK.gameObject.activeInHierarchy)
            {
                itsButtonOK.OnPointerUp(itsButtonOK.GetFirstPointerEventData());
            }
            else if (itsButtonDone.gameObject.activeInHierarchy)
            {
                itsButtonDone.OnPointerUp(itsButtonDone.GetFirstPointerEventData());
            }
            itsLayerArea.itsLockOtherButtonsOnPress = true;
        }
    }

    /// <summary>
    /// On press, the time is noted and the held flag is set. With no workspace pointers the current
    /// layer is snapshotted (or the ID reset if it is gone), the layer area replaces the paint
    /// panel, and CreateLayerForQuasiMode is scheduled after the shown button's tap duration.
    /// </summary>
    private void HandleEventSwitchToAnimationPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsButtonOKPressTime = Time.time;
        _heldDown = true;

        if (itsData.GetArePointersActiveInWorkspace() == false)
        {
            TTSceneGraphNode thisLayer = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
            if (thisLayer == null)
            {
                itsData.SetCurrentLayerID(TTData.itsCurrentLayerIDNULL);
            }
            else
            {
                itsSnapshotManager.UpdateSnapshotForNode(thisLayer.GetID());
            }

            itsPanelPaint.SetActive(false);
            itsPanelLayerArea.SetActive(true);
            itsLayerArea.itsLockOtherButtonsOnPress = false;

            float scaledDuration;
            if (itsButtonOK.gameObject.activeInHierarchy)
            {
                scaledDuration = itsButtonOK.itsTapDuration;
            }
            else
            {
                scaledDuration = itsButtonDone.itsTapDuration;
            }
            Invoke("CreateLayerForQuasiMode", scaledDuration);
        }
    }

    private void HandleEventSwitchToAnimationReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The flag is cleared before the frame-rate check, so a pending CreateLayerForQuasiMode is
        // stopped even when this handler returns early.
        _heldDown = false;

        float fps = FPSCounter.Instance.GetCurrentFPS();
        if (fps < aFpsMinThreshold)
        {
            return;
        }
        
        // Seconds between press and release, in game time.
        float holdDuration = Time.time - itsButtonOKPressTime;

        float scaledDuration;
        if (itsButtonOK.gameObject.activeInHierarchy)
        {
            scaledDuration = itsButtonOK.itsTapDuration;
        }
        else
        {
            scaledDuration = itsButtonDone.itsTapDuration;
        }

        float fpsScaling = fps / 60;
        // Time.deltaTime multiplies both sides, so the test reduces to hold × fps / 60 > tap
        // duration. With a tap duration of 0.3 and a hold of 0.5, at 30 fps 0.25 is not long
        // enough, but at 60 fps 0.5 is. If deltaTime is 0, both sides are 0 and the press counts
        // as short.
        float scaledHoldDuration = holdDuration * (Time.deltaTime * fpsScaling);
        scaledDuration = scaledDuration * Time.deltaTime;

        itsMenuManager.UpdateFPSCounterPosition(false);
        // For a long hold the paint panel returns and any pointer still on the layer area is
        // released. A short press leaves the panels to the tap handler, which switches to
        // animation.
        if (scaledHoldDuration > scaledDuration)
        {
            itsPanelPaint.SetActive(true);
            itsPanelLayerArea.SetActive(false);
            itsMenuManager.UpdateFPSCounterPosition(false);
            if(itsLayerArea.GetPointerCount() > 0)
            {
                itsLayerArea.OnPointerUp(itsLayerArea.GetFirstPointerEventData());
            }
            itsLayerArea.itsLockOtherButtonsOnPress = true;
        }
    }
    /////////////////////////////////
    // events
    /////////////////////////////////

    private void HandleInputEscape()
    {
        if(itsData.GetFullScreen())
        {
            HanleEventButtonClickAnywhereReleased(null, null);
            if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0))
            {
                itsMenuManager.OpenMenuPlayer(true);
                itsMessageSystem.HideMessage();
            }
        }
        else
        {
            Application.Quit();
        }
    }

    public void UpdateMethod()
    {
        CheckIfTouchesAreActive();
    }

    /// <summary>
    /// When no touch is down, the static lock that TTGuiControl shares across all controls is
    /// lifted, so a lock set on press cannot outlive the touch.
    /// </summary>
    private void CheckIfTouchesAreActive()
    {
        bool noTouchIsActive = false;
        if(Input.touchCount == 0)
        {
            noTouchIsActive = true;
        }

        if(noTouchIsActive && TTGuiControl.itsSomeControlsAreLocked)
        {
            TTGuiControl.LockAllOtherControlsOnPress(false, null);
            TTGuiControl.itsSomeControlsAreLocked = false;
        }
    }

    /// <summary>
    /// The parameter is not read. Animation shows the layer area with only the big Select button
    /// among these four. Paint shows the paint panel with OK and big Select in legacy mode, or New
    /// Layer and Done otherwise. Any other mode leaves the layout unchanged.
    /// </summary>
    private void HandleGuiModeChanged(bool theVacuumLayers)
    {
        TTData.eGuiMode eGuiMode = itsData.GetGuiMode();

        _currentGuiMode = eGuiMode;

        if (eGuiMode == TTData.eGuiMode.eAnimation)
        {
            itsPanelPaint.SetActive(false);
            itsPanelLayerArea.SetActive(true);

            if (_legacyModeActive)
            {
                itsButtonNewLayer.gameObject.SetActive(false);
                itsButtonDone.gameObject.SetActive(false);
                itsButtonOK.gameObject.SetActive(false);
                itsButtonSelectBig.gameObject.SetActive(true);
            }
            else
            {
                itsButtonNewLayer.gameObject.SetActive(false);
                itsButtonDone.gameObject.SetActive(false);
                itsButtonOK.gameObject.SetActive(false);
                itsButtonSelectBig.gameObject.SetActive(true);
            }
        }
        else if (eGuiMode == TTData.eGuiMode.ePaint)
        {
            itsPanelLayerArea.SetActive(false);
            itsPanelPaint.SetActive(true);

            if (_legacyModeActive)
            {
                itsButtonNewLayer.gameObject.SetActive(false);
                itsButtonDone.gameObject.SetActive(false);
                itsButtonOK.gameObject.SetActive(true);
                itsButtonSelectBig.gameObject.SetActive(true);
            }
            else
            {
                itsButtonNewLayer.gameObject.SetActive(true);
                itsButtonDone.gameObject.SetActive(true);
                itsButtonOK.gameObject.SetActive(false);
                itsButtonSelectBig.gameObject.SetActive(false);
            }
        }
    }

    private void HandleEventFinishedReadingAllData()
    {
        // Paint is set before StartInternal. StartInternal opens the loading screen, and the next
        // line closes it again straight away.
        itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);

        StartInternal();
        CloseLoadingScreen();

        KGFAccessor.GetObject<TTGuiLearningModeManager>().ApplyDefaultMessage();

        // Player mode opens the player menu. Otherwise the welcome menu is opened, with the
        // ShowWelcomeScreen setting passed in.
        if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0))
        {
            itsMenuManager.OpenMenuPlayer(true);
        }
        else
        {
            itsMenuManager.OpenMenuWelcome(TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen, 1));
        }
    }

    /// <summary>
    /// Looks up every collaborator, subscribes to client connects and selection changes, and runs
    /// the base start. It then computes the client rect from the deck drop area, tints the universe
    /// mask, initialises settings and places the message panel for windowed mode.
    /// </summary>
    public override void StartInternal()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsSnapshotManager = KGFAccessor.GetObject<TTSnapshotManager>();
        itsSceneGraphLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();
        itsNetworkServer.EventReceivedClientConnect += HandleEventClientConnect;
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
        itsGuiWorkspaceDraw = KGFAccessor.GetObject<TTGuiWorkspaceDraw>();

        itsSceneGraph.EventSelectionChanged += HandleEventCountOfSelectedNodesChanged;

        base.StartInternal();
        CalculateClientRect();

        OpenLoadingScreen();

        Color universeMaskColor = TTSceneGraphColorManager.HexToColorNormalized(TTSceneGraphColorManager.itsColorUniverse);
        itsUniverseMask.material.color = universeMaskColor;

        TTGlobals.InitSettings();

        AdaptMessagePosition(false);

        // With the start-fullscreen command-line argument set, fullscreen starts after a delay,
        // with no close button.
        if (((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartFullscreen)) == true)
        {
            StartCoroutine(SetFullscreenDelayed());
        }
    }

    void HandleEventClientConnect(string theIP)
    {
        itsMessageSystem.HideMessage();
    }

    IEnumerator SetFullscreenDelayed()
    {
        // Waits five seconds of scaled game time before entering fullscreen.
        yield return new WaitForSeconds(5.0f);

        SetFullscreen(false);

        yield return null;
    }

    /// <summary>
    /// The count parameter is not read; the root nodes selected decide the mode. With none, nothing
    /// changes. With exactly one in paint mode, an empty or a viewport switches to animation and
    /// any other node keeps paint. With one in animation, or with several, the mode is animation.
    /// </summary>
    private void HandleEventCountOfSelectedNodesChanged(int theCount)
    {
        List<TTSceneGraphNode> aRootsSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
        
        if(aRootsSelected.Count > 0)
        {
            if (aRootsSelected.Count == 1)
            {
                if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
                {
                    if (aRootsSelected[0] is TTSceneGraphEmpty)
                    {
                        itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
                    }
                    else if (aRootsSelected[0] is TTSceneGraphViewport)
                    {
                        itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
                    }
                    else
                    {
                        itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
                    }
                }
                else
                {
                    itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
                }
            }
            else
            {
                itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
            }
        }
    }

    /// <summary>
    /// Passing a null camera to WorldToScreenPoint maps world corners straight to pixels, as for a
    /// screen-space overlay canvas. GetWorldCorners fills bottom-left, top-left, top-right and
    /// bottom-right, in that order.
    /// </summary>
    public Rect CanvasToScreenRect(RectTransform theRectTransform)
    {
        Vector3[] corners = new Vector3[4];
        theRectTransform.GetWorldCorners(corners);

        Vector3 p00 = RectTransformUtility.WorldToScreenPoint(null, corners[0]); // bottom left
        Vector3 p01 = RectTransformUtility.WorldToScreenPoint(null, corners[1]); // top left
        Vector3 p11 = RectTransformUtility.WorldToScreenPoint(null, corners[2]); // top rigt
        Vector3 p10 = RectTransformUtility.WorldToScreenPoint(null, corners[3]); // bottom right

        float w = p11.x - p00.x;
        float h = p01.y - p10.y;

        return new Rect(p00.x, p10.y, w, h);
    }

    /// <summary>
    /// Divides by the screen size to get 0–1 viewport values. On a 1920×1080 screen, a rect of (0,
    /// 0, 960, 540) becomes (0, 0, 0.5, 0.5).
    /// </summary>
    public Rect ScreenToCameraRect(Rect theRect)
    {
        float x = theRect.x / Screen.width;
        float y = theRect.y / Screen.height;

        float width = theRect.width / Screen.width;
        float height = theRect.height / Screen.height;

        return new Rect(x, y, width, height);
    }

    /// <summary>
    /// Stores the deck drop area, in screen pixels, as the client rect in TTData.
    /// </summary>
    private void CalculateClientRect()
    {
        Vector3[] cornersDeckDropArea = new Vector3[4];
        itsPanelDeckDropArea.GetWorldCorners(cornersDeckDropArea);

        Vector3 deckDropAreaP00 = RectTransformUtility.WorldToScreenPoint(null, cornersDeckDropArea[0]); // bottom left
        Vector3 deckDropAreaP01 = RectTransformUtility.WorldToScreenPoint(null, cornersDeckDropArea[1]); // top left
        Vector3 deckDropAreaP11 = RectTransformUtility.WorldToScreenPoint(null, cornersDeckDropArea[2]); // top rigt
        Vector3 deckDropAreaP10 = RectTransformUtility.WorldToScreenPoint(null, cornersDeckDropArea[3]); // bottom right

        // The left-handed branch takes corner 2 as the left edge and measures leftward from corner
        // 0. With corner 0 at x 1800 and corner 2 at x 300, the rect starts at 300 and is 1500
        // wide.
        if (TTGlobals.GetSettingLeftHanded())
        {
            float width = deckDropAreaP00.x - deckDropAreaP11.x;
            float height = deckDropAreaP01.y - deckDropAreaP10.y;
            Rect clientRect = new Rect(deckDropAreaP11.x, deckDropAreaP10.y, width, height);
            itsData.SetClientRect(clientRect);
        }
        else
        {
            float width = deckDropAreaP11.x - deckDropAreaP00.x;
            float height = deckDropAreaP01.y - deckDropAreaP10.y;
            Rect clientRect = new Rect(deckDropAreaP00.x, deckDropAreaP10.y, width, height);
            itsData.SetClientRect(clientRect);
        }        
    }

    /// <summary>
    /// The loading panel goes together with the lock-controls panel and the data flag.
    /// CloseLoadingScreen undoes all three.
    /// </summary>
    public void OpenLoadingScreen()
    {
        itsPanelLoading.SetActive(true);
        itsPanelLockControls.SetActive(true);
        itsData.SetLoadingScreenIsOpened(true);
    }

    public void CloseLoadingScreen()
    {
        itsPanelLoading.SetActive(false);
        itsPanelLockControls.SetActive(false);
        itsData.SetLoadingScreenIsOpened(false);
    }

    public void OpenBlackScreen()
    {
        itsPanelBlack.SetActive(true);
    }

    public void CloseBlackScreen()
    {
        itsPanelBlack.SetActive(false);
    }

    public void ActivateButtonClickAnywhere(bool theActivate)
    {
        if (theActivate)
        {
            itsButtonClickAnywhere.gameObject.SetActive(true);
        }
        else
        {
            itsButtonClickAnywhere.gameObject.SetActive(false);
        }
    }

    public void ActivatePanelLockControls(bool theActivate)
    {
        itsPanelLockControls.SetActive(theActivate);
    }

    public void ActivatePanelLockInspectorAndDropdowns(bool theActivate)
    {
        itsPanelLockInspectorAndDropdowns.gameObject.SetActive(theActivate);
    }

    /// <summary>
    /// In fullscreen, the click-anywhere button is hidden, fullscreen ends in the data, and the
    /// message panel, viewport camera and FPS counter return to windowed layout. Otherwise the
    /// overlays are hidden and every menu is closed, and player mode reopens the player menu.
    /// </summary>
    private void HanleEventButtonClickAnywhereReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The main GUI panel is shown again on both paths.
        itsPanelGui.SetActive(true);
        if (itsData.GetFullScreen())
        {
            ActivateButtonClickAnywhere(false);
            itsData.SetFullScreenEnd();

            AdaptMessagePosition(false);
            itsSceneGraphCameraManager.SetViewportCameraActive(false, false);
            itsMenuManager.HandleFPSCounterFullscreen(false);  
        }
        else
        {   
            ActivateButtonClickAnywhere(false);
            ActivatePanelLockInspectorAndDropdowns(false);
            ActivatePanelLockControls(false);
            KGFAccessor.GetObject<TTGuiMenuManager>().CloseAll();
            if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0))
            {
                itsMenuManager.OpenMenuPlayer(true);
            }
        }
    }

    private void AdaptMessagePosition(bool aFullscreen)
    {
        // Reference height times the screen aspect ratio. With a reference y of 1080 on a
        // 1920×1080 screen this gives 1920.
        float height = itsCanvasScaler.referenceResolution.y * (((float) Screen.width) / ((float) Screen.height));
        if (aFullscreen)
        {
            itsPanelMessages.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, height);
        }
        else
        {
            // Windowed, the panel starts 510 units from the left and is 510 narrower, so its right
            // end stays where the fullscreen layout puts it.
            itsPanelMessages.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 510, height - 510);
        }
    }

    public bool GetIsGuiActive()
    {
        return itsPanelGui.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Leaves server mode: the GUI returns, this button hides, the server setting is cleared, and
    /// the viewport camera and fullscreen are turned off.
    /// </summary>
    private void HanleEventButtonServerModeReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPanelGui.SetActive(true);
        itsButtonServerMode.gameObject.SetActive(false);

        TTGlobals.SetSettingIsServer(false);

        itsSceneGraphCameraManager.SetViewportCameraActive(false, false);       
        itsData.SetFullScreenEnd();        
    }

    /// <summary>
    /// Enters fullscreen. It hides the GUI, turns on the viewport camera, and shows click-anywhere
    /// to exit except in player mode. Then it pins a message in fullscreen position.
    /// </summary>
    public void SetFullscreen(bool theShowCloseButton)
    {
        itsMenuManager.HandleFPSCounterFullscreen(true);

        itsSceneGraphCameraManager.SetViewportCameraActive(true, true);

        itsPanelGui.SetActive(false);

        if (!TTGlobals.GetSetting(TTSetting.PlayerMode, 0))
        {
            ActivateButtonClickAnywhere(true);
        }

        itsData.SetFullScreenStart(theShowCloseButton);

        AdaptMessagePosition(true);

        TTGuiMessageSystem aMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();

        TTGuiMessage aMessage = new TTGuiMessage();

        aMessage.itsTexture = itsSpriteManager.GetSpriteFullscreen().texture;

        bool isMultiUser = false;
        // More than one connected client counts as multi-user, and in player mode that suppresses
        // the join message.
        if (itsNetworkServer.GetNumberOfConnectedClients() > 1)
        {
            isMultiUser = true;
        }

        if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0))
        {
            string ip = itsNetwork.GetNetworkName();
            KGF.GetText.GetTranslation("Join");
            KGF.GetText.GetTranslation("with other Tagtool devices to get started. Press the Escape key to quit.");
            string message = "MSG_JoinWithOther";
            // The network name is wrapped in a rich-text color tag and passed as the message's
            // dynamic part.
            string dynamicText = "<color=#" + TTSceneGraphColorManager.itsColorUser + "> " + ip + " </color>";
            aMessage.itsMessage = message;
            aMessage.itsPinMessage = true;

            if (isMultiUser == false)
            {
                aMessageSystem.AddMessageDynamic(aMessage, dynamicText, true, "");
            }
        }
        else
        {
            aMessage.itsMessage = "MSG_ExitFullscreen";
            aMessageSystem.AddMessage(aMessage, true, "");
        }
    }

    private void HandleEventButtonAM_DeleteLayerReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.DeleteNode();
    }

    private void HandleEventButtonAM_DuplicateLayerReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.DuplicateLayer();
    }

    /// <summary>
    /// Tap time of a possible double tap. Zero means no first tap is pending.
    /// </summary>
    private float itsButtonZoomTapFirstTime = 0.0f;
    /// <summary>
    /// Seconds allowed between the two taps.
    /// </summary>
    private float itsButtonZoomDoubleTapDuration = 0.6f;
    /// <summary>
    /// Taps at 10.0 and 10.4 call ZoomTap and clear the pending time. Taps at 10.0 and 10.8 instead
    /// start a new window at 10.8.
    /// </summary>
    private void HandleEventButtonTagtoolTap(object theObject, PointerEventData theData)
    {
        if (itsButtonZoomTapFirstTime == 0)
        {
            itsButtonZoomTapFirstTime = Time.time;
        }
        else
        {
            if (Time.time - itsButtonZoomTapFirstTime < itsButtonZoomDoubleTapDuration)
            {
                itsData.ZoomTap();
                itsButtonZoomTapFirstTime = 0;
            }
            else
            {
                itsButtonZoomTapFirstTime = Time.time;
            }
        }
    }

    private void HandleEventButtonZoomPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetZoomStart();
    }

    private void HandleEventButtonZoomReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetZoomEnd(theData);
    }

    /// <summary>
    /// Vacuums layers and starts selection, then remembers the current mode. From paint with no
    /// workspace pointers it switches to animation, passing false as the second argument, and
    /// snapshots the current layer if it still exists.
    /// </summary>
    private void HandleEventButtonSelectPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsSceneGraphLayerManager.VacuumLayers();
        itsData.SetSelectStart();

        itsButtonSelectPressGuiMode = itsData.GetGuiMode();

        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint && itsData.GetArePointersActiveInWorkspace() == false)
        {
            itsData.SetGuiMode(TTData.eGuiMode.eAnimation, false);

            TTSceneGraphNode thisLayer = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
            if (thisLayer == null)
            {
                return;
            }

            itsSnapshotManager.UpdateSnapshotForNode(thisLayer.GetID());
        }
    }

    private void HandleEventButtonSelectReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetSelectEnd();

        // Goes back to paint only when no workspace pointer is active, the press started outside
        // animation, no root empties are selected and at most one layer is selected. Exactly one
        // layer selected is also opened for editing first.
        if (itsData.GetArePointersActiveInWorkspace() == false && itsButtonSelectPressGuiMode != TTData.eGuiMode.eAnimation && itsSceneGraph.GetSceneGraphRootEmptiesSelected().Count == 0 && itsSceneGraph.GetSceneGraphLayersSelected().Count <= 1)
        {
            if (itsSceneGraph.GetSceneGraphLayersSelected().Count != 0)
            {
                itsData.NodeEdit(true);
            }

            itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
        }
        else
        {
            // Any other release vacuums layers, as the press did.
            itsSceneGraphLayerManager.VacuumLayers();
        }
    }

    /// <summary>
    /// Reacts only to IsPro, showing the big Select button and its line while hiding the small
    /// button, the Select button and its line.
    /// </summary>
    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        if(arg2 == TTSetting.IsPro)
        {
            if(TTGlobals.GetIsPro())
            {
                itsButtonSelectBig.gameObject.SetActive(true);
                itsButtonSelectBigLine.SetActive(true);

                itsButtonSmallButton.gameObject.SetActive(false);
                itsButtonSelect.gameObject.SetActive(false);
                itsButtonSelectLine.gameObject.SetActive(false);
            }
            else
            {
                itsButtonSelectBig.gameObject.SetActive(true);
                itsButtonSelectBigLine.SetActive(true);

                itsButtonSmallButton.gameObject.SetActive(false);
                itsButtonSelect.gameObject.SetActive(false);
                itsButtonSelectLine.gameObject.SetActive(false);
            }
        }
    }

    protected override void HandleEventSettingsChange(object arg1, TTSetting arg2)
    {
        if (arg2 == TTSetting.LeftHanded)
        {
            // Recomputed at end of frame, so the corners are read after this frame's layout and
            // rendering.
            DelayGuiActionToNextFrame(CalculateClientRect);
        }
        else if (arg2 == TTSetting.UseFavourites)
        {
            // With favourites on, the layer cards take the left half of the layer area and the
            // favourites panel is shown; without them, the cards take the full width. Either way
            // the cards are then resized to fit.
            float width = itsPanelLayerArea.GetComponent<RectTransform>().rect.width;
            if (TTGlobals.GetSetting(TTSetting.UseFavourites, 0))
            {
                itsPanelLayerCards.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, width / 2);
                itsPanelFavourites.gameObject.SetActive(true);
            }
            else
            {
                itsPanelLayerCards.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, width);
                itsPanelFavourites.gameObject.SetActive(false);
            }

            itsLayerArea.AdaptCardSizeToControlSize();
        }
        else if (arg2 == TTSetting.IsServer)
        {
            // Turning server mode on hides the GUI, shows the button that leaves server mode and
            // starts fullscreen with a close button. Turning it off does nothing here.
            if (TTGlobals.GetSettingIsServer())
            {
                itsPanelGui.SetActive(false);
                itsButtonServerMode.gameObject.SetActive(true);
                itsData.SetFullScreenStart(true);
            }
        }

        // Runs for every setting change: the deck drop area is re-anchored to the bottom at the
        // workspace's full height.
        itsPanelDeckDropArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, itsPanelWorkspace.rect.height);
    }

    /// <summary>
    /// After the flip the client rect is recomputed, since the deck drop area's screen corners have
    /// moved.
    /// </summary>
    protected override void FlipHorizontal(bool theFlip)
    {
        base.FlipHorizontal(theFlip);
        CalculateClientRect();
    }

    public void DelayGuiActionToNextFrame(Action callback)
    {
        StartCoroutine(DelayedGuiAction(callback));
    }

    /// <summary>
    /// Waits for the end of the current frame, then runs the callback. A null callback is skipped.
    /// </summary>
    private IEnumerator DelayedGuiAction(Action callback)
    {
        yield return new WaitForEndOfFrame();
        callback?.Invoke();
    }
}
