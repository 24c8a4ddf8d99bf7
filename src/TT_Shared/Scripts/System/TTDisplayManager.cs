/*
 * Binds external monitors to the scene graph's viewport camera and drives one shared external
 * display camera that renders only the extdisplay layer. UpdateMethod does the polling: it records
 * whether Unity reports more than one display, switches the viewport camera to match, and consumes
 * the flag set by Display.onDisplaysUpdated. It then runs UpdateDisplays whenever the number of
 * non-main displays differs from the binding count. UpdateDisplays drops bindings whose display
 * vanished and binds every display after index 0, but does nothing until file IO has finished
 * reading all data. Each added or removed binding reapplies the canvas resolution settings, and a
 * new binding configures the external camera after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using AOT;

 public class TTDisplayManager : KGFObject
 {
	/// <summary>
	/// Holds one entry per bound display. UpdateDisplays never binds the main display at index 0,
	/// so the count is compared with Display.displays.Length minus one. Entries can be null,
	/// because the D key path adds one, so lookups test for null.
	/// </summary>
	List<DisplayBinding> itsDisplayBindings = new List<DisplayBinding>();
    public RawImage itsRamImage;

    public Camera itsExternalDisplayCamera;
    public TTFileIO itsFileIO;
    TTSceneGraphCameraManager itsSceneGraphCameraManager;
    TTSceneGraphViewportManager itsViewportManager;
    TTSceneGraph itsSceneGraph;
    TTNetworkClient itsNetworkClient;
    /// <summary>
    /// Stays false until all data has been read, which keeps UpdateDisplays from binding or
    /// unbinding before then.
    /// </summary>
    bool itsReactToDisplayChanges = false;
    TTDataStore itsDataStore;
    TTData itsData;

    public System.Action EventNumberOfDisplaysChanged;
    public System.Action<DisplayBinding> EventDisplayAdded;
    public System.Action<DisplayBinding> EventDisplayRemoved;
    /// <summary>
    /// Set from the Display.onDisplaysUpdated callback and cleared in the next UpdateMethod call.
    /// </summary>
    bool itsDisplayUpdated;
    /// <summary>
    /// Last seen DemoMode value, so a settings change reacts only when the mode actually flips.
    /// </summary>
    private bool itsCurrentDemoMode;
    private bool itsHasDisplayConnected = false;
    private Guid itsDebugViewportID;
    public bool HasDisplayConnected => itsHasDisplayConnected;
	#region PInvoke


	private static void SetOverscanToNone()
	{

	}

	private static void AddDisplay(IntPtr sourceTexture, IntPtr targetTexture)
	{

	}

	private static void RemoveDisplay(int displayIndex)
	{

	}

	private static void SetDisplayBuffers(int displayIndex, IntPtr sourceTexture, IntPtr targetTexture)
	{

	}

	private static IntPtr GetRenderEventFunc() => IntPtr.Zero;
#endregion

	protected override void KGFAwake()
    {
        base.KGFAwake();
        // Subscribed in Awake rather than Start, so the flag is set even if reading finishes
        // before Start runs.
        itsFileIO.EventFinishedReadingAllData += () => HandleFinishReadingAllData();
    }

    /// <summary>
    /// Uses the system size of display 1 when a binding exists and Unity reports a second display;
    /// otherwise it uses the window size. Without the PurchasedPro setting, widths above 1280 are
    /// capped and the aspect is kept, so 1920x1080 becomes 1280x720, the height being rounded from
    /// 1280 divided by about 1.778.
    /// </summary>
    public Vector2 GetCanvasResolutionForAutoMode()
    {
        //get width and height of secondary display
        bool isSecondaryDisplay = (GetNumberOfConnectedDisplays() > 0) && (Display.displays.Length > 1);        
        int width = isSecondaryDisplay ? Display.displays[1].systemWidth : Screen.width;
        int height = isSecondaryDisplay ? Display.displays[1].systemHeight : Screen.height;

        const int maxDesktop = 1280;
        bool appleUpsell = !TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);
        if (width > maxDesktop && appleUpsell)
        {
            float ratio = (float) width / (float) height;
            width = maxDesktop;
            height = (Mathf.RoundToInt((float)width / ratio));
        }

        return new Vector2(width, height);
    }

    // Use this for initialization
    void Start()
    {
        // Later handlers use these references without null checks, so the objects must already be
        // registered with KGFAccessor when Start runs.
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
        itsViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsData = KGFAccessor.GetObject<TTData>();
        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;

        Display.onDisplaysUpdated += HandleDisplaysUpdated;
        itsNetworkClient.EventJoinedSession += () => HandleEventJoinedSession();
    }

    private void HandleEventBeforeJoinSession()
    {
        // Acts only while an external display is connected. The root node list is captured now but
        // processed after the delay.
        if (!itsHasDisplayConnected)
        {
            return;
        }
        var rootNodes = itsSceneGraph.GetSceneGraphRootNodes();

        //select al nodes
        StartCoroutine(DeleteNodesSelectedDelayed(rootNodes));
                      
    }

    private IEnumerator DeleteNodesSelectedDelayed(List<TTSceneGraphNode> rootNodes)
    {
        // DeleteNode is called without a node argument, so every root node is marked selected
        // first.
        yield return new WaitForSeconds(2);
        foreach (var node in rootNodes)
        {
            itsSceneGraph.SetNodeSelected(node, true);
        }
        //destroy
        itsData.DeleteNode();
        itsData.FinishDeletingNode();

        //disable sharing webcam when main light is deleted
        itsSceneGraphCameraManager.SetViewportCameraActive(false, false);
    }

    private void HandleEventJoinedSession()
	{
        Debug.Log("Joined session");
        // Render textures are released only when an external display is connected. The camera's
        // active texture is checked for null because it may have none.
        if (!itsHasDisplayConnected)
        {
            return;
        }
        itsSceneGraphCameraManager.ReleaseRenderTexture();
        if (itsExternalDisplayCamera.activeTexture != null)
        {
            itsExternalDisplayCamera.activeTexture.Release();
        }
    }

    private IEnumerator DestroyRootNodesDelayed()
    {
        yield return new WaitForSeconds(1);
        itsSceneGraphCameraManager.ReleaseRenderTexture();
    }

    private void HandleEventReceivedClientConnected(string theNetworkID)
    {
        Debug.Log("Client connected");
    }

   

   public void UpdateMethod()
    {
		// Connected means Unity reports more than one display, regardless of how many bindings
		// exist.
		itsHasDisplayConnected = Display.displays.Length > 1;
        HandleViewportCamera();
        
        if(itsDisplayUpdated)
		{
            itsDisplayUpdated = false;
            if (Display.displays.Length == itsDisplayBindings.Count + 1)
            {
                Display display = Display.displays[0];
                Display[] theDisplays = new Display[] { display };

                Display.displays = theDisplays;
            }
            else if(Display.displays.Length < itsDisplayBindings.Count)
            {
                // When there are fewer displays than bindings, this logs the change and frees the
                // viewport render texture before the sync below runs.
                KGFDebug.LogInfo("Display disconnected! Connected displays: " + Display.displays.Length);
                itsSceneGraphCameraManager.ReleaseRenderTexture();
            }
		}

        // The D key binds Display.main with index 1 and then appends a null entry, raising the
        // binding count by up to two.
        if (Input.GetKeyDown(KeyCode.D))
        {
            Display display = Display.main;
            AddConnectedDisplay(display, 1);
            itsDisplayBindings.Add(null);
        }

        // Once the main display is the first binding, the automatic sync below is skipped.
        if(itsDisplayBindings.Count > 0 && itsDisplayBindings[0].Display == Display.main)
        {
            return;
        }

        // Syncs only when the non-main display count and the binding count differ. Three displays
        // with two bindings match; two displays with two bindings trigger UpdateDisplays.
        if (Display.displays.Length != itsDisplayBindings.Count + 1)
        {
            UpdateDisplays();
        }
    }

    /// <summary>
    /// Returns early while no viewports exist. Otherwise it turns the viewport camera on when a
    /// display is connected and off when none is, calling SetViewportCameraActive only when the
    /// state differs.
    /// </summary>
    private void HandleViewportCamera()
    {
        //avoid null references, which could happen while undo/redo is executed which deletes the viewport stuff
        bool viewportsExisiting = KGFUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values).Count != 0;
        if (!viewportsExisiting)
        {
            return;
        }

        if (itsHasDisplayConnected && !itsSceneGraphCameraManager.ViewportCameraActive())
        {
            itsSceneGraphCameraManager.SetViewportCameraActive(true, false);
        }
        else if (!itsHasDisplayConnected && itsSceneGraphCameraManager.ViewportCameraActive())
        {
            itsSceneGraphCameraManager.SetViewportCameraActive(false, false);
        }
    }

    private void UpdateDisplays()
    {
        if (!itsReactToDisplayChanges)
        {
            return;
        }

        // Kept so the change event below fires only when the binding count actually changed.
        int previousNumberOfConnectedDisplays = itsDisplayBindings.Count;

        Display[] displays = Display.displays;
        //check which displays got disconnected
        List<DisplayBinding> bindingsDisconnected = new List<DisplayBinding>();
        // Disconnected bindings are collected first and removed in a second loop, because removing
        // from a List while enumerating it throws.
        foreach (DisplayBinding displayBinding in itsDisplayBindings)
        {
            if (displayBinding != null)
            {
                bool found = false;
                foreach (Display otherDisplay in displays)
                {
                    if (displayBinding.Display == otherDisplay)
                    {
                        found =true;
                    }
                }
                if (!found)
                {
                    bindingsDisconnected.Add(displayBinding);
                }
            }
        }
        //remove disconnected
        foreach (DisplayBinding displayBinding in bindingsDisconnected)
        {
            RemoveConnectedDisplay(displayBinding);
        }

        //dont handle demomode changes here
        if (TTGlobals.GetSetting(TTSetting.DemoMode, 0))
        {
            // In demo mode, removals still happen, but no displays are added and
            // EventNumberOfDisplaysChanged is not raised.
            return;
        }

        //check which are new
        for (int i = 0; i < displays.Length; i++)
        {
            // Index 0 is the main display. Every other display goes to AddConnectedDisplay, which
            // only refreshes the camera of a display that is already bound.
            if (i == 0)
            {
                continue;
            }
            Display someDisplay = displays[i];
            AddConnectedDisplay(someDisplay, i);
        }

        //update event
        if (previousNumberOfConnectedDisplays != itsDisplayBindings.Count)
        {
            if (EventNumberOfDisplaysChanged != null) EventNumberOfDisplaysChanged();
        }
    }

    private void AddConnectedDisplay(Display display, int displayIndex)
    {
        // A new GUID string is made on each call, but it becomes the binding's DisplayID only if
        // the display is not yet bound.
        var validationGuid = Guid.NewGuid();
        BindDisplayToSceneGraphCamera(display, displayIndex, validationGuid.ToString());
        UpdateCanvasResolution();
    }

    private void RemoveConnectedDisplay(DisplayBinding displayToRemove)
    {
        ReleaseDisplayCameraBinding(displayToRemove);
        UpdateCanvasResolution();
    }

	private void ManageViewportCamera()
	{
       

        itsSceneGraphCameraManager.SetViewportCameraActive(itsDisplayBindings.Count > 0, false);
    }

    private void UpdateCanvasResolution()
    {
        // Reapplies the current canvas settings through their setters. Auto mode is set again;
        // otherwise the stored width and aspect are written back.
        if (TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto, 0))
        {
            TTGlobals.SetSettingCanvasResolutionAuto(true);
        }
        else if (!TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto, 0))
        {
            int width = TTGlobals.GetSettingCanvasResolution();
            float aspect = TTGlobals.GetSettingCanvasAspect();

            TTGlobals.SetSettingCanvas(width, aspect);
        }
    }
    
    private bool DisplayBindingsContainDisplay(Display display)
    {
        return GetDisplayBindingByDisplay(display) != null;
    }

    private DisplayBinding GetDisplayBindingByDisplay(Display display)
    {
        foreach (DisplayBinding displayBinding in itsDisplayBindings)
        {
            if (displayBinding != null && displayBinding.Display == display)
            {
                return displayBinding;
            }
        }
        return null;
    }

    private void BindDisplayToSceneGraphCamera(Display display, int displayIndex, string displayID)
    {
		// An existing binding only gets its camera refreshed and returns before the settings log
		// coroutine starts.
		if (DisplayBindingsContainDisplay(display))
        {
            GetDisplayBindingByDisplay(display).Camera = itsSceneGraphCameraManager.GetViewportCamera();
            return;
        }
        else
        {
            DisplayBinding displayBinding = new DisplayBinding();
            displayBinding.Display = display;
            displayBinding.DisplayID = displayID;
            displayBinding.DisplayIndex = displayIndex;
            displayBinding.Camera = itsSceneGraphCameraManager.GetViewportCamera();
            displayBinding.Viewport = itsViewportManager.GetMainViewport();
             itsDisplayBindings.Add(displayBinding);
            // The external camera is configured only for a non-null display, and only after a
            // short delay.
            if(display != null)
            {
                StartCoroutine(CreateExternalDisplayCameraDelayed(displayBinding));
            }
        }

        StartCoroutine(LogExternalDisplayCameraSettings());
    }


    private void ReleaseDisplayCameraBinding(DisplayBinding displayBinding)
    {
        itsExternalDisplayCamera.enabled = false;   //this is needed to release the targetTexture, otherwise the camera will keep writing to the new displays targetTexture.
        // The removal event fires before the binding leaves the list, so handlers can still find
        // it there.
        if (EventDisplayRemoved != null) EventDisplayRemoved(displayBinding);
        itsDisplayBindings.Remove(displayBinding);
    }

    /// <summary>
    /// Waits 0.1 s, enables the shared external camera and fits its orthographic size to the
    /// binding's display. It then parents the camera to the viewport camera with an identity local
    /// transform, so both share one view. Clip planes of 0.5 to 1.5, the extdisplay layer mask and
    /// URP renderer 0 limit what it draws. After another 0.1 s, gate fit is turned off.
    /// </summary>
    private IEnumerator CreateExternalDisplayCameraDelayed(DisplayBinding theDisplayBinding)
    {
        yield return new WaitForSeconds(0.1f);
        itsExternalDisplayCamera.enabled = true;
        Camera theViewportCamera = theDisplayBinding.Camera.GetCamera();
        AdaptOrthographicSizeForExternalDisplayCamera(theViewportCamera, theDisplayBinding.Display);
        itsExternalDisplayCamera.name = "ExternalDisplayCamera";
        itsExternalDisplayCamera.nearClipPlane = 0.5f;
		itsExternalDisplayCamera.farClipPlane = 1.5f;
        itsExternalDisplayCamera.backgroundColor = Color.black;

        //parent
        itsExternalDisplayCamera.transform.parent = theDisplayBinding.Camera.GetCamera().transform;
        itsExternalDisplayCamera.transform.localPosition = Vector3.zero;
        itsExternalDisplayCamera.transform.localRotation = Quaternion.identity;
        itsExternalDisplayCamera.transform.localScale = Vector3.one;

        // Layer index n becomes the bit mask 1 << n, so only objects on the extdisplay layer
        // render.
        itsExternalDisplayCamera.cullingMask = 1 << LayerMask.NameToLayer("extdisplay");
        itsExternalDisplayCamera.allowMSAA = true;

        itsExternalDisplayCamera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>()
       .SetRenderer(0);

        TTController theController = KGFAccessor.GetObject<TTController>();
        theController.AdaptScreenSettings();

        yield return new WaitForSeconds(0.1f);
        SetOverscanToNone();
        itsExternalDisplayCamera.gateFit = Camera.GateFitMode.None;

    }

    /// <summary>
    /// Orthographic size is half the visible height. When the external display is at least as wide
    /// as the viewport, the height is kept. When it is narrower, the size grows by the ratio of the
    /// aspects so the full width still fits: a 16:9 viewport with size 5 on a 4:3 display gives 5 ·
    /// 1.778 / 1.333 ≈ 6.67.
    /// </summary>
    private void AdaptOrthographicSizeForExternalDisplayCamera(Camera theViewportCamera, Display theDisplay)
    {
        if (itsExternalDisplayCamera != null)
        {
            float viewportCameraAspect = theViewportCamera.aspect;
            float externalDisplayAspect = (float)theDisplay.renderingWidth / (float)theDisplay.renderingHeight;

            itsExternalDisplayCamera.orthographic = true;


           
            if (viewportCameraAspect <= externalDisplayAspect)
			{
                itsExternalDisplayCamera.orthographicSize = theViewportCamera.orthographicSize;
            }
			else
			{
                itsExternalDisplayCamera.orthographicSize = theViewportCamera.orthographicSize * theViewportCamera.aspect / externalDisplayAspect;
            }

            itsExternalDisplayCamera.aspect = externalDisplayAspect;
        }
    }

    private IEnumerator LogExternalDisplayCameraSettings()
    {
        yield return new WaitForSeconds(2);
        // Logged two seconds later, after both 0.1 s waits of the delayed camera setup have
        // passed.
        KGFDebug.LogInfo("CreateExternalDisplayCamera2  size: " + itsExternalDisplayCamera.orthographicSize + " aspect: " + itsExternalDisplayCamera.aspect, "TTDisplayManager");
    }
    
    public bool GetExternalDisplayCameraExists()
    {
        return itsExternalDisplayCamera != null;
    }
    
    /// <summary>
    /// Fits the requested aspect into the available area. A request smaller in both sides is first
    /// scaled up to the full width, then width and height are each clamped. For example, 800x600 in
    /// 1920x1080 becomes 1920x1440, then 1440x1080.
    /// </summary>
    public Vector2 GetWidthAndHeight(int theRequestedWidth, int theRequestedHeight, int theAvailableWidth, int theAvailableHeight)
    {
        float requestedAspect = (float)theRequestedWidth / (float)theRequestedHeight;
        float width = theRequestedWidth;
        float height = theRequestedHeight;
        if (theRequestedWidth < theAvailableWidth && theRequestedHeight < theAvailableHeight)
        {
            width = theAvailableWidth;
            height = width / requestedAspect;
        }

        if (width > theAvailableWidth)
        {
            width = theAvailableWidth;
            height = width / requestedAspect;
        }
        if (height > theAvailableHeight)
        {
            height = theAvailableHeight;
            width = height * requestedAspect;
        }
        return new Vector2(width, height);
    }

    public void IgnoreExternalDisplays(bool theIgnore)
    {
        Debug.Log("ignore external displays: " + theIgnore);

        // Calls UpdateDisplays once per non-main display, skipping displays that are already bound
        // when theIgnore is true. With every external display bound and theIgnore true, nothing
        // runs.
        for (int i = 1; i < Display.displays.Length; i++)
        {

            if (theIgnore && GetDisplayBindingByDisplay(Display.displays[i]) != null)
            { 
                continue;
            }

            UpdateDisplays();
        }
    }

    public List<DisplayBinding> GetDisplayBindings()
    {
        // Returns the live list, so changes made by callers affect the manager.
        return itsDisplayBindings;
    }

    public int GetNumberOfConnectedDisplays()
    {
        // Counts null entries from the D key path as well.
        return itsDisplayBindings.Count;
    }

    // MESSAGES
    private void HandleDisplaysUpdated()
	{   
        KGFDebug.LogInfo("Displays updated: " + Display.displays.Length, "TTDisplayManager");
        itsDisplayUpdated = true;
	}

    private void HandleFinishReadingAllData()
    {
        itsReactToDisplayChanges = true;
    }

    private void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
    {
        if (theSetting == TTSetting.DemoMode)
        {
            // Demo mode changes are detected against the stored value, and switching demo mode on
            // also shows a reconnect message.
            if (itsCurrentDemoMode != TTGlobals.GetSetting(TTSetting.DemoMode, 0))
            {
                itsCurrentDemoMode = TTGlobals.GetSetting(TTSetting.DemoMode, 0);
                IgnoreExternalDisplays(itsCurrentDemoMode);
                if (itsCurrentDemoMode)
                {
                    TTGuiMessageSystem.AddMessageStatic("MSG_ReconnectExternalDisplay", false, TTSceneGraphColorManager.itsColorOthers);
                }
            }
        }
        else if (theSetting == TTSetting.CanvasResolution || theSetting == TTSetting.CanvasResolutionAuto)
        {
           
            StartCoroutine(AdaptOrthographicsizeDelayed());
            //the orthographic size of this camera needs to be updated when the resolution changed
        }
    }

    private IEnumerator AdaptOrthographicsizeDelayed()
    {
        // Waits until the end of the frame, then refits only the first binding's external camera.
        yield return new WaitForEndOfFrame();
        if (itsDisplayBindings.Count != 0)
        {
            AdaptOrthographicSizeForExternalDisplayCamera(itsDisplayBindings[0].Camera.GetCamera(), itsDisplayBindings[0].Display);
        }
    }

    private void HandleEventMessage()
    {
    }
}
