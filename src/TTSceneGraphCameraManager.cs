/*
 * Manages the scene-graph cameras, especially the viewport camera. That is the camera of the main
 * viewport, and its render texture feeds fullscreen output, external displays, streaming and video
 * recording. Canvas size comes from settings, from auto mode, or from a host over the network, and
 * canvas changes from settings or the network pass through ChangedCanvasSettings. The
 * parameterless CreateViewportRenderTexture sizes the texture, assigns it to the camera, hands it
 * to the video recorder, and rebuilds a quad under the camera that shows it with the external
 * display material. Start must run first, since it resolves the shared managers the other methods
 * use.
 */
using System;
using System.Collections.Generic;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class TTSceneGraphCameraManager : KGFObject
{
    public RawImage itsRawImage;
    public Material itsExternalDisplayMaterial;
    public GameObject itsViewportCameraPrefab;
    public RectTransform itsRectTransformSimulatedDisplay1;
    public RectTransform itsRectTransformSimulatedDisplay2;
    Camera itsSimulatedDisplay1Camera;
    Camera itsSimulatedDisplay2Camera;
    TTSceneGraph itsSceneGraph;
    TTSceneGraphColorManager itsSceneGraphColorManager;
    TTUniverse itsUniverse;
    TTCameraManager itsCameraManager;
    TTGUI  itsTTGui;
    TTData itsData;
    TTDisplayManager itsDisplayManager;
    TTNetworkClient itsNetworkClient;
    TTSceneGraphViewportManager itsViewportManager;
    TTAASetting itsAASetting;
    TTCameraStream itsCameraStream;
    TTVideoRecorderAVPro itsVideoRecorder;
    /// <summary>
    /// Tracks whether the viewport camera is wanted; while false, the private
    /// CreateViewportRenderTexture deactivates the camera again right after assigning a new
    /// texture.
    /// </summary>
    bool itsViewportCameraActive = false;
    /// <summary>
    /// Quad built by CreateViewportRenderMesh; when it is missing, SetViewportCameraActive(true)
    /// rebuilds both the texture and the quad.
    /// </summary>
    GameObject _renderMesh;
    /// <summary>
    /// Canvas size last received from a host; while in a network session with a positive width, it
    /// overrides settings and auto mode in CreateViewportRenderTexture.
    /// </summary>
    private int _temporaryWidth;
    private int _temporaryHeight;
    /// <summary>
    /// Raised with the new viewport texture, only from the parameterless
    /// CreateViewportRenderTexture and only in fullscreen.
    /// </summary>
    public Action<RenderTexture> OnViewportRenderTextureCreated;
    void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventClientRectChanged += HandleEventClientRectChanged;
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraphColorManager = KGFAccessor.GetObject<TTSceneGraphColorManager>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();
        itsNetworkClient.EventReceivedCanvasChanged += HandleCanvasChangedOverNetwork;

        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
        itsAASetting = FindObjectOfType<TTAASetting>();

       itsCameraStream = KGFAccessor.GetObject<TTCameraStream>();
       itsVideoRecorder = KGFAccessor.GetObject<TTVideoRecorderAVPro>();
       // Must follow the lookups above, because texture creation reads itsAASetting,
       // itsNetworkClient, itsDisplayManager and the video recorder; it returns early if no scene
       // graph was found.
       UpdateViewportRenderTexture();
       itsNetworkClient.EventReceivedMessageBackgroundColor += HandleEventBackgroundColorChanged;
    }
    /// <summary>
    /// Network messages carry the color as HSL, so it is converted to RGB before it is set on the
    /// external display material.
    /// </summary>
    private void HandleEventBackgroundColorChanged( TTNetworkMessageColor theMessage)
    {
        itsExternalDisplayMaterial.SetColor("_BackgroundColor", KGFUtility.HSL_to_RGB(theMessage.GetColor()));
    }
    private void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
    {

       // Only canvas aspect, resolution and auto mode rebuild textures; every other setting is
       // ignored here.
       if (theSetting == TTSetting.CanvasAspect || theSetting == TTSetting.CanvasResolution || theSetting == TTSetting.CanvasResolutionAuto)
       {
            CanvasResolutionSettingsChanged();
       }
    }

    /// <summary>
    /// Picks the viewport texture size and then builds the texture and quad. In a session, a
    /// host-supplied size wins. Otherwise the width comes from settings and height = round(width /
    /// aspect), e.g. 1920 / 1.7778 = 1079.99 → 1080. Auto mode then replaces both with the display
    /// manager's resolution.
    /// </summary>
    public void CreateViewportRenderTexture()
    {
        int aWidth;
        int aHeight;
        
        if (itsNetworkClient.InSession && _temporaryWidth > 0)
        {
            aWidth = _temporaryWidth;
            aHeight = _temporaryHeight;
        }
        else
        {
            aWidth = TTGlobals.GetSettingCanvasResolution();
            aHeight = Mathf.RoundToInt(aWidth / TTGlobals.GetSettingCanvasAspect());
        }
        
        // Auto mode is skipped when a host size applies, so a client keeps the host's canvas.
        if (TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto, 0) && !(itsNetworkClient.InSession && _temporaryWidth > 0))
        {
            var aResolution = itsDisplayManager.GetCanvasResolutionForAutoMode();
            aWidth = Mathf.RoundToInt(aResolution.x);
            aHeight = Mathf.RoundToInt(aResolution.y);
        }
        
        // MSAA passes the configured sample count to the texture; every other AA type uses a
        // single sample.
        if (itsAASetting.GetAAType() == AAType.MSAA)
        {
            var antiAliasing = 0;
            antiAliasing = itsAASetting.GetMSAAQualityAsInt();
            CreateViewportRenderTexture(aWidth, aHeight, antiAliasing);
        }
        else
        {
            CreateViewportRenderTexture(aWidth, aHeight, 1);
        }

        // The quad is rebuilt after the texture because its material takes camera.targetTexture.
        CreateViewportRenderMesh();
        
        if (itsData.GetFullScreen())
        {
            OnViewportRenderTextureCreated?.Invoke(GetViewportCamera().GetCamera().targetTexture);
        }

    }

    /// <summary>
    /// Stores the host's size so that later parameterless rebuilds keep it during the session;
    /// unlike that overload, it never applies auto mode or raises OnViewportRenderTextureCreated.
    /// </summary>
    public void CreateViewportRenderTextureFromNetwork(int width, int height)
    {
        _temporaryWidth = width;
        _temporaryHeight = height;
        
        if (itsAASetting.GetAAType() == AAType.MSAA)
        {
            var antiAliasing = itsAASetting.GetMSAAQualityAsInt();
            CreateViewportRenderTexture(width, height, antiAliasing);
        }
        else
        {
            CreateViewportRenderTexture(width, height, 1);
        }

        CreateViewportRenderMesh();
    }

    /// <summary>
    /// Assigns a new texture to the viewport camera and then hands it to the video recorder. If the
    /// camera is not marked active, SetViewportCameraActive(false) runs in between; unless
    /// fullscreen, a stream, a display or a recording blocks it, that disables the camera, releases
    /// the texture just assigned and destroys the quad.
    /// </summary>
    void CreateViewportRenderTexture(int width, int height, int antiAliasing)
    {
        var renderTexture = CreateRenderTexture("ViewportRT", width, height, antiAliasing);
        GetViewportCamera().GetCamera().targetTexture = renderTexture;
        if (!itsViewportCameraActive)
        {
            SetViewportCameraActive(false);
        }
       KGFAccessor.GetObject<TTVideoRecorderAVPro>().SetSourceTexture(renderTexture);
        
    }

    public void ActivateViewportCamera()
    {
        SetViewportCameraActive(true);
    }
    /// <summary>
    /// Switches the viewport camera on or off. Turning it off is refused while fullscreen, a camera
    /// stream, a connected display or a recording needs the texture; with checkIfNecessary, the
    /// same check also blocks turning it on.
    /// </summary>
    public void SetViewportCameraActive(bool active, bool checkIfNecessary = false)
    {
        // if we are in fullscreen we need to keep the texture
        if (checkIfNecessary)
        {
            if (itsData.GetFullScreen() || itsCameraStream.GetStreamActive() || itsDisplayManager.HasDisplayConnected || itsVideoRecorder.GetIsRecording())
            {
                return;
            }
        }
        if (active)
        {
           
            // The flag is set before CreateViewportRenderTexture so the private overload does not
            // deactivate the camera again.
            itsViewportCameraActive = true;

            // A missing quad means an earlier deactivation tore down the output, so the texture
            // and quad are rebuilt.
            if (!_renderMesh)
            {
                CreateViewportRenderTexture();
            }
            GetViewportCamera().GetCamera().gameObject.SetActive(true);
        }
        else
        {

            if (itsData.GetFullScreen() || itsCameraStream.GetStreamActive() || itsDisplayManager.HasDisplayConnected || itsVideoRecorder.GetIsRecording())
            {
                return;
            }
            itsViewportCameraActive = false;
            var camera = GetViewportCamera().GetCamera();
            if (camera)
            {
                camera.gameObject.SetActive(false);
                // Both textures are released to free their GPU memory; the objects stay assigned
                // to the camera and Unity recreates them when next used.
                if (camera.activeTexture)
                {
                    camera.activeTexture.Release();
                }
                if (camera.targetTexture)
                {
                    camera.targetTexture.Release();
                }
            }
            
            if (_renderMesh)
            {
                Destroy(_renderMesh);
            }
            
        }
    }

    /// <summary>
    /// Marks the camera active and enables its object without building a texture or quad, unlike
    /// SetViewportCameraActive(true).
    /// </summary>
    public void ActivateViewportCameraForStream()
    {
        itsViewportCameraActive = true;
        GetViewportCamera().GetCamera().gameObject.SetActive(true);
    }

    public bool ViewportCameraActive()
    {
        return itsViewportCameraActive;
    }

    /// <summary>
    /// Replaces the quad that shows the viewport texture: a quad named and layered extdisplay,
    /// placed one unit in front of the camera and scaled to fill its orthographic view.
    /// </summary>
    void CreateViewportRenderMesh()
    {
       
        if (_renderMesh)
        {
            Destroy(_renderMesh);
        }
      
        var camera = GetViewportCamera().GetCamera();
        // Any MeshRenderer still under the camera, such as a quad from an earlier rebuild, is
        // removed so that only the new one remains.
        var oldMesh = camera.gameObject.GetComponentInChildren<MeshRenderer>();
        if (oldMesh != null)
        {
            Destroy(oldMesh.gameObject);
        }
        var renderQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        renderQuad.name = "extdisplay";
        renderQuad.layer = LayerMask.NameToLayer("extdisplay");
        renderQuad.transform.SetParent(camera.transform);
        renderQuad.transform.localPosition = new Vector3(0f, 0f, 1f);
        renderQuad.transform.localRotation = Quaternion.identity;
        Destroy(renderQuad.GetComponent<MeshCollider>());
        // View height is twice the orthographic size and width follows the camera aspect, e.g.
        // size 10 at aspect 1.7778 gives a 35.56 × 20 quad.
        float aHeight = camera.orthographicSize * 2;
        float aWidth = aHeight * (camera).aspect;
        renderQuad.transform.localScale = new Vector3(aWidth, aHeight, 1);

        // The same material is reused across rebuilds; its texture and background color are
        // replaced each time.
        itsExternalDisplayMaterial.mainTexture = camera.targetTexture;
        itsExternalDisplayMaterial.SetColor("_BackgroundColor", KGFUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true)));
        renderQuad.GetComponent<MeshRenderer>().material = itsExternalDisplayMaterial;
        _renderMesh = renderQuad;
    }
   /// <summary>
   /// Reads the canvas settings, derives aspect in auto mode, broadcasts the result when hosting,
   /// then applies it to each camera in order.
   /// </summary>
   void CanvasResolutionSettingsChanged()
    {
        int aCanvasWidth = TTGlobals.GetSettingCanvasResolution();
        float aCanvasAspect = TTGlobals.GetSettingCanvasAspect();
        if (TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto, 0))
        {
            var aResolution = itsDisplayManager.GetCanvasResolutionForAutoMode();
            aCanvasWidth = Mathf.RoundToInt(aResolution.x);
            // Float division gives the aspect, e.g. 1920 / 1080 = 1.7778.
            aCanvasAspect = aCanvasWidth / aResolution.y;
        }

        if (KGFAccessor.GetObject<TTNetwork>().GetNetworkType() == TTNetwork.eNetworkType.eHost)
        {
            itsNetworkClient.SendCanvasChanged( aCanvasWidth, aCanvasAspect);
        }

        foreach (var aEntry in itsSceneGraph.GetOrderedSceneGraphCameras())
        {
            ChangedCanvasSettings(aEntry, aCanvasWidth, aCanvasAspect);
        }

    }

    /// <summary>
    /// Applies a host's canvas to every camera after rejecting sizes that cannot become a texture.
    /// </summary>
    void HandleCanvasChangedOverNetwork(TTNetworkMessageCanvasChanged theNetworkMessage)
    {
        int aCanvasWidth = theNetworkMessage.itsCanvasWidth;
        float aCanvasAspect = theNetworkMessage.itsCanvasAspect;
        int aHeight =  Mathf.RoundToInt(aCanvasWidth / aCanvasAspect);

        Debug.Log("HandleCanvasChangedOverNetwork: " + aCanvasWidth + "/" + theNetworkMessage.itsCanvasAspect);
        // !(aspect > 0) also rejects NaN. For example, width 4000 at aspect 0.25 gives height
        // 16000, which is refused where SystemInfo.maxTextureSize is 8192.
        if (aCanvasWidth <= 0 || !(aCanvasAspect > 0f) || float.IsInfinity(aCanvasAspect) || aHeight <= 0
            || aCanvasWidth > SystemInfo.maxTextureSize || aHeight > SystemInfo.maxTextureSize)
        {
            Debug.LogWarning("HandleCanvasChangedOverNetwork: ignoring invalid canvas size " + aCanvasWidth + "x" + aHeight);
            return;
        }
        foreach (var aEntry in itsSceneGraph.GetOrderedSceneGraphCameras())
        {
            ChangedCanvasSettings(aEntry, aCanvasWidth, aCanvasAspect, true);
        }
    }

    /// <summary>
    /// Pushes new canvas settings to one camera. For the viewport camera, the old texture is
    /// released and destroyed before rebuilding: network changes rebuild at the host's size, which
    /// also sets _temporaryWidth, and local changes rebuild from settings.
    /// </summary>
    void ChangedCanvasSettings(TTSceneGraphCamera theCamera, int theWidth, float theAspect, bool fromNetwork = false)
    {
        // Example: width 1280 at aspect 1.3333 gives 960.02, rounded to 960.
        int aHeight =  Mathf.RoundToInt(theWidth / theAspect);

        if (theCamera.GetCamera().targetTexture == null || theCamera.GetCamera().targetTexture.width != theWidth || theCamera.GetCamera().targetTexture.height != aHeight)
        {
            theCamera.ChangeCanvasSettings(theWidth, theAspect);

            if (theCamera == GetViewportCamera())
            {
                if (theCamera.GetCamera().targetTexture != null)
                {
                    // Release frees GPU memory and Destroy removes the object, so repeated canvas
                    // changes do not pile up textures.
                    theCamera.GetCamera().targetTexture.Release();
                    Destroy(theCamera.GetCamera().targetTexture);
                }
                if (fromNetwork)
                {
                    CreateViewportRenderTextureFromNetwork(theWidth, aHeight);
                }
                else
                {
                    CreateViewportRenderTexture();
                }
            }
        }
        else
        {
            theCamera.ChangeCanvasSettings(theWidth, theAspect);

            if (theCamera == GetViewportCamera())
            {
                if (theCamera.GetCamera().targetTexture != null)
                {
                    theCamera.GetCamera().targetTexture.Release();
                    Destroy(theCamera.GetCamera().targetTexture);
                }
                if (fromNetwork)
                {
                    CreateViewportRenderTextureFromNetwork(theWidth, aHeight);
                }
                else
                {
                    CreateViewportRenderTexture();
                }
            }
        }
    }

   
    /// <summary>
    /// Rebuilds only the viewport camera's texture from the current settings and leaves the other
    /// cameras untouched.
    /// </summary>
    public void UpdateViewportRenderTexture()
    {
       if (itsSceneGraph == null)
        {
            return;
        }
        foreach (TTSceneGraphCamera aEntry in itsSceneGraph.GetOrderedSceneGraphCameras())
        {

            if (aEntry == GetViewportCamera())
            {
                if (aEntry.GetCamera().targetTexture != null)
                {
                    aEntry.GetCamera().targetTexture.Release();
                    Destroy(aEntry.GetCamera().targetTexture);
                }
                CreateViewportRenderTexture();
            }
        }

    }

    /// <summary>
    /// Maps the AA setting onto the viewport camera. MSAA switches post-process AA off and allows
    /// MSAA, with the samples coming from the render texture; the other cases leave allowMSAA
    /// unchanged.
    /// </summary>
    public void UpdateViewportCameraAASettings(AAType aaType)
    {

        var camera = GetViewportCamera().GetCamera();
        var additionalCameraData = camera.GetUniversalAdditionalCameraData();
        switch (aaType)
        {
            case AAType.None:
                additionalCameraData.antialiasing = AntialiasingMode.None;
                break;

            case AAType.FXAA:
                additionalCameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                break;

            case AAType.SMAA:
                additionalCameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                break;

            case AAType.MSAA:
                additionalCameraData.antialiasing = AntialiasingMode.None;
                camera.allowMSAA = true;
                break;
        }

    }




    public void SetBackgroundColor(Color theColor)
    {
        if (itsSceneGraph.GetSceneGraphCameras() != null)
        {
            foreach (KeyValuePair<Guid, TTSceneGraphCamera> aEntry in itsSceneGraph.GetSceneGraphCameras())
            {
                aEntry.Value.SetBackgroundColor(theColor);
            }
        }
    }

    /// <summary>
    /// Fraction of the universe size that the orthographic view covers; used by
    /// CalculateOrthographicSize.
    /// </summary>
    public static float GetWorldSizeMultiplier()
    {
        return 0.4f;
    }

    /// <summary>
    /// Returns the half-height of the orthographic view. Landscape fits the universe width:
    /// WorldSize (100, 60) at aspect 2 gives 100/2/2 = 25, × 0.4 = 10. Portrait (aspect below 1)
    /// uses half the height: 60/2 × 0.4 = 12.
    /// </summary>
    public static float CalculateOrthographicSize(float theAspect)
    {

        TTUniverse aUniverse = KGFAccessor.GetObject<TTUniverse>();
        float aOrthographicHeight = aUniverse.WorldSize.x / 2f / theAspect;
        if (theAspect < 1)
        {
            aOrthographicHeight = aUniverse.WorldSize.y / 2f;
        }
        aOrthographicHeight = aOrthographicHeight * GetWorldSizeMultiplier();
        return aOrthographicHeight;
    }


    /// <summary>
    /// Builds an ARGB32 texture with a 32-bit depth buffer and no mipmaps, using point filtering
    /// only when AA is off and bilinear otherwise. It is also published as the global shader
    /// texture "_" + name, e.g. _ViewportRT.
    /// </summary>
    RenderTexture CreateRenderTexture(string name, int width, int height, int antiAliasing)
    {
        RenderTexture aRenderTexture = new RenderTexture(width, height, 32);

        aRenderTexture.format = RenderTextureFormat.ARGB32;
        aRenderTexture.name = name;
        aRenderTexture.antiAliasing = antiAliasing;
        aRenderTexture.anisoLevel = 1;
        
        aRenderTexture.filterMode = itsAASetting.CurrentType == AAType.None ? FilterMode.Point : FilterMode.Bilinear;
        
        aRenderTexture.autoGenerateMips = false;
        aRenderTexture.useMipMap = false;
        Shader.SetGlobalTexture("_" + name, aRenderTexture);
        return aRenderTexture;
    }

    /// <summary>
    /// Frees the viewport textures' GPU memory but keeps them assigned to the camera.
    /// </summary>
    public void ReleaseRenderTexture()
    {
        if (GetViewportCamera().GetCamera().targetTexture != null)
            GetViewportCamera().GetCamera().targetTexture.Release();
        if (GetViewportCamera().GetCamera().activeTexture != null)
            GetViewportCamera().GetCamera().activeTexture.Release();
    }
    
    public RenderTexture GetViewportRenderTexture()
    {
        return GetViewportCamera().GetCamera().targetTexture;
    }

    /// <summary>
    /// Instantiates a camera from the prefab under this object and matches it to the canvas aspect,
    /// the background color, the graphics camera's clip planes and the AA setting. It then
    /// registers the camera with the scene graph.
    /// </summary>
    public void CreateCamera(Guid theID, int theCanvasWidth, float theCanvasAspect, float theDepth)
    {
        string aDebugOut = "CameraViewport: " + theID;

        GameObject aPrefab = Instantiate(itsViewportCameraPrefab, transform);

        Camera aCamera =  aPrefab.GetComponent<Camera>();
        
        if (aCamera != null)
        {
            aCamera.orthographicSize = CalculateOrthographicSize(theCanvasAspect);
            aCamera.backgroundColor = itsSceneGraphColorManager.GetBackgroundColor();
            if (itsCameraManager.GetCameraGraphics() != null)
            {
                var graphicsCamera = itsCameraManager.GetCameraGraphics().GetCamera();
                if (graphicsCamera != null)
                {
                    aCamera.nearClipPlane = graphicsCamera.nearClipPlane;
                    aCamera.farClipPlane = graphicsCamera.farClipPlane;
                }
               
            }
            var cameraData = aCamera.GetComponent<UniversalAdditionalCameraData>();
            switch (itsAASetting.GetAAType())
            {
                case AAType.None:
                    cameraData.antialiasing = AntialiasingMode.None;
                    break;

                case AAType.FXAA:
                    cameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                    break;

                case AAType.SMAA:
                    cameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                    break;

                case AAType.MSAA:
                    // Here MSAA only turns post-process AA off; allowMSAA keeps the prefab's
                    // value.
                    cameraData.antialiasing = AntialiasingMode.None;
                    break;
            }
        }
        TTSceneGraphCamera aSceneGraphCamera = new TTSceneGraphCamera(theID, theCanvasWidth, theCanvasAspect, string.Format("camera", theID), aCamera, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphCamera(aSceneGraphCamera);

        // The handler only unsubscribes itself, so this manager holds no reference once the camera
        // is destroyed.
        aSceneGraphCamera.OnDestroy += HandleCameraDestroy;
    }

    void HandleCameraDestroy(TTSceneGraphCamera camera)
    {
        camera.OnDestroy -= HandleCameraDestroy;
    }

    void HandleEventClientRectChanged()
    {
    }

    /// <summary>
    /// The viewport camera is the one whose ID the main viewport holds; GetMainViewport promotes
    /// the first viewport if none is marked main.
    /// </summary>
    public TTSceneGraphCamera GetViewportCamera()
    {
        return itsSceneGraph.GetSceneGraphCamera(itsViewportManager.GetMainViewport().GetCameraID());
    }
    /// <summary>
    /// Enables every scene-graph camera and updates its viewport only while fullscreen, an external
    /// display camera, video sharing or recording uses the output; otherwise all cameras are
    /// disabled.
    /// </summary>
    public void UpdateMethod()
    {
      
        bool aIsFullscreen = itsData.GetFullScreen() || itsDisplayManager.GetExternalDisplayCameraExists()
            || itsData.GetVideoSharingRunning() || itsData.GetRecording();
        foreach (var sceneGraphCamera in itsSceneGraph.GetSceneGraphCameras().Values)
        {
            sceneGraphCamera.GetCamera().enabled = aIsFullscreen;
            if (aIsFullscreen)
                sceneGraphCamera.UpdateViewport();
        }
    }
}
