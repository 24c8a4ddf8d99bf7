/*
 * Manages the scene's auxiliary cameras. Start initializes the graphics camera, looks up shared
 * services, subscribes to TTData events for client rect, fullscreen, eraser and recording changes,
 * and creates the small offscreen selection camera. Selection works by calling
 * CameraSelectionMove, then CameraSelectionRender, then GetCameraSelectionTexture, which reads the
 * rendered pixels back into a Texture2D. Fullscreen start clones the main viewport's scene graph
 * camera to draw straight to the screen, and fullscreen end destroys that clone. Recording
 * attaches the recording camera to the same viewport camera and returns it here afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Minis;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;

public class TTCameraManager : KGFObject
{
	protected override void KGFAwake()
	{
		base.KGFAwake();
	}

	public TTCameraGraphics GetCameraGraphics()
	{
		return itsCameraGraphics;
	}

	private void Start()
	{
		if (itsCameraGraphics != null)
		{
			itsCameraGraphics.Init();
			itsCameraGraphics.SetDepth(itsCameraDepthGraphics);
		}
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsColorManager = KGFAccessor.GetObject<TTSceneGraphColorManager>();
		itsViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();
		itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();
		itsData = KGFAccessor.GetObject<TTData>();
		itsData.EventClientRectChanged += HandleEventClientRectChanged;
		itsData.EventFullScreenStart += HandleEventFullScreenStart;
		itsData.EventFullScreenEnd += HandleEventFullScreenEnd;
		itsData.EventEraserStart += HandleEventEraserStart;
		itsData.EventEraserEnd += HandleEventEraserEnd;
		itsData.EventRecordingStart += HandleEventRecordingStart;
		itsData.EventRecordingStop += HandleEventRecordingStop;
		
		if (itsCameraGraphics != null)
		{
			Camera camera = itsCameraGraphics.GetCamera();
			if (camera != null)
			{
				camera.clearFlags = CameraClearFlags.SolidColor;
			}
			// CameraSelectionCreate below reads this transform, so it is assigned before that
			// call.
			itsCameraGraphicsTransform = itsCameraGraphics.transform;
			
        }
		
		// itsCameraCaptureGuiRect is used without a null check, so it must be set in the
		// inspector.
		itsCameraCaptureGuiRect.EventFinishedCapturing += HandleEventCameraCaptureGuiRect;
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
		CameraSelectionCreate();


        SetupLWRP();
    }

    IEnumerator AssignExternalDisplayAfterSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Moves the external display camera to display index 1 after the given delay.
        itsExternalDisplayCamera.targetDisplay = 1;
    }

    private void SetupLWRP()
    {
    }

    /// <summary>
    /// Creates a screen-sized texture with 24-bit depth and point filtering, and publishes it to
    /// shaders under the name prefixed with an underscore.
    /// </summary>
    private RenderTexture CreateMainDisplayRenderTexture(string name, int antiAliasing)
    {
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        rt.format = RenderTextureFormat.Default;
        rt.name = name;
        rt.antiAliasing = antiAliasing;
        rt.anisoLevel = 1;
        rt.filterMode = FilterMode.Point;
        rt.autoGenerateMips = false;
        rt.useMipMap = false;
        Shader.SetGlobalTexture("_" + name, rt);
        return rt;
    }

	public void SetScreenArea(Rect theRect)
	{
		
		itsScreenArea = theRect;
		if (itsCameraGraphics != null)
		{
			// Setting pixelRect confines the graphics camera to the client area in screen pixels.
			itsCameraGraphics.GetComponent<Camera>().pixelRect = itsScreenArea;
		}
	}

	public float GetOrthographicSize()
	{
		return itsCameraGraphics.GetOrthographicSize();
	}

	public Vector3 ScreenToWorldPoint(Vector3 theVector3)
	{
		return itsCameraGraphics.ScreenPointToWorld(theVector3);
	}

	public void SetBackgroundColor(Color theColor)
	{
		if (itsCameraGraphics != null)
		{
			Camera camera = itsCameraGraphics.GetCamera();
			if (camera != null)
			{
				camera.backgroundColor = theColor;
			}
		}

		if (itsCameraRecording != null)
		{
			Camera camera = itsCameraRecording.GetCamera();
			if (camera != null)
			{
				// The recording camera takes its colour from TTData's HSLA background converted to
				// RGB, not from theColor.
				camera.backgroundColor = KGFUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));
			}
		}
	}

	public void CameraSelectionCreate()
	{
		// The render texture and the readback texture are both square,
		// itsSelectionCameraResolution pixels per side (32 by default).
		itsCameraSelectionRenderTexture = new RenderTexture(itsSelectionCameraResolution, itsSelectionCameraResolution, 24);
        itsCameraSelectionRenderTexture.format = RenderTextureFormat.Default;
        itsCameraSelectionTexture = new Texture2D(itsSelectionCameraResolution, itsSelectionCameraResolution, TextureFormat.ARGB32, false);
		// Spawned at the graphics camera's depth plane and parented under this manager.
		GameObject gameObject = UnityEngine.Object.Instantiate(itsSelectionBoxCameraPrefab, new Vector3(0f, 0f, itsCameraGraphicsTransform.position.z), Quaternion.identity, base.transform);
		itsCameraSelection = gameObject.GetComponent<Camera>();
		if (itsCameraSelection != null)
		{
			// Disabled so that it renders only on the explicit Render call in
			// CameraSelectionRender.
			itsCameraSelection.enabled = false;
			itsCameraSelection.targetTexture = itsCameraSelectionRenderTexture;
			itsCameraSelection.aspect = 1f;
			itsCameraSelection.rect = new Rect(0f, 0f, 1f, 1f);
			if (itsCameraGraphics != null)
			{
				Camera camera = itsCameraGraphics.GetCamera();
				if (camera != null)
				{
					itsCameraSelection.nearClipPlane = camera.nearClipPlane;
					itsCameraSelection.farClipPlane = camera.farClipPlane;
				}
			}
			itsCameraSelectionTransform = itsCameraSelection.transform;
		}
	}

	public void CameraSelectionMove(Vector3 thePosition, float theWidth, float theHeight)
	{
		// Adds a 5% margin. A 10 by 4 box becomes 10.5 by 4.2, giving orthographic size 2.1 and
		// aspect 2.5; the non-square view is stretched into the square texture.
		float f = theWidth * 1.05f;
		float num = theHeight * 1.05f;
		float num2 = f / num;
		Vector3 vector = thePosition;
		vector.z = itsCameraGraphicsTransform.position.z;
		itsCameraSelectionTransform.position = vector;
		itsCameraSelection.orthographicSize = num / 2f;
		itsCameraSelection.aspect = num2;
	}

	public void CameraSelectionRender()
	{
		itsCameraSelection.Render();
		itsRawImage.texture = itsCameraSelectionRenderTexture;
	}

	public Texture2D GetCameraSelectionTexture()
	{
		// ReadPixels copies from the active render texture, so the selection texture is made
		// active first and cleared afterwards. The same Texture2D is overwritten and returned on
		// every call.
		RenderTexture.active = itsCameraSelectionRenderTexture;
		Rect theSourceRect = new Rect(0f, 0f, (float)itsCameraSelectionTexture.width, (float)itsCameraSelectionTexture.height);
		itsCameraSelectionTexture.ReadPixels(theSourceRect, 0, 0);
		RenderTexture.active = null;
		return itsCameraSelectionTexture;
	}

	private void HandleEventClientRectChanged()
	{
		RecalculateCameraRectangles();
	}

	private void RecalculateCameraRectangles()
	{
		Rect clientRect = itsData.GetClientRect();
		SetScreenArea(clientRect);
	}

	private void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
	{
	}

	public void HandleEventFullScreenStart(bool theShowFullscreenButton)
	{
		TTSceneGraphViewport mainViewport = itsViewportManager.GetMainViewport();
		Guid cameraID = mainViewport.GetCameraID();
		Camera camera = itsSceneGraph.GetSceneGraphCamera(cameraID).GetCamera();
		// Instantiate clones the viewport camera with its components and children. Clearing the
		// target texture makes the clone draw to the screen.
		itsCameraFullscreen = Instantiate(camera);
		itsCameraFullscreen.targetTexture = null;
		itsCameraFullscreen.name = "FullscreenCamera";
		itsCameraFullscreen.transform.SetParent(camera.transform);
		itsCameraFullscreen.transform.localPosition = Vector3.zero;
		itsCameraFullscreen.transform.localRotation = Quaternion.identity;
		itsCameraFullscreen.transform.localScale = Vector3.one;
		itsCameraFullscreen.backgroundColor = Color.black;
		// The clone renders only the "extdisplay" layer.
		itsCameraFullscreen.cullingMask = 1 << LayerMask.NameToLayer("extdisplay");
		float orthographicSize = camera.orthographicSize;
		float num = camera.aspect;
		float num2 = (float)Screen.width / (float)Screen.height;
		Debug.Log("screen: " + num2 + "/ viewport: " + mainViewport);
		
		// If the viewport is no wider than the screen, its height fits as is. Otherwise the size
		// grows so the full width fits. Example: size 5, viewport aspect 2 and screen aspect 1.778
		// give 5 * 2 / 1.778 ≈ 5.625.
		if (num <= num2)
		{
			Debug.Log("1screen: " + num2 + "/ viewport: " + mainViewport);
			itsCameraFullscreen.orthographicSize = camera.orthographicSize;
		}
		else
		{
			Debug.Log("2screen: " + num2 + "/ viewport: " + mainViewport);
			itsCameraFullscreen.orthographicSize = camera.orthographicSize * camera.aspect / num2;
		}
		itsCameraFullscreen.aspect = num2;
		itsCameraFullscreen.nearClipPlane = 0.5f;
		itsCameraFullscreen.farClipPlane = 1.5f;
		float settingCanvasResolution = TTGlobals.GetSettingCanvasResolution();
		float settingCanvasAspect = TTGlobals.GetSettingCanvasAspect();
		UniversalAdditionalCameraData cameraData = itsCameraFullscreen.GetComponent<UniversalAdditionalCameraData>();
		// Selects renderer index 0 from the URP renderer list for the clone.
		cameraData.SetRenderer(0);
		// Destroys the GameObject of the first child MeshRenderer copied along with the source
		// camera.
		MeshRenderer componentInChildren = itsCameraFullscreen.gameObject.GetComponentInChildren<MeshRenderer>();
		if (componentInChildren)
		{
			UnityEngine.Object.Destroy(componentInChildren.gameObject);
		}
		itsCameraFullscreen.enabled = true;
	}

	public void HandleEventFullScreenEnd()
	{
		// Expects itsCameraFullscreen to have been created by HandleEventFullScreenStart.
		UnityEngine.Object.Destroy(itsCameraFullscreen.gameObject);
	}

	private void HandleEventEraserStart()
	{
		Color backgroundColor = itsColorManager.GetBackgroundColor();
		Color color = new Color(0.1f, 0.1f, 0.1f, 1f);
		// Brightens each colour channel by 0.1 while erasing; for example, a background of 0.2
		// becomes 0.3.
		Color color2 = backgroundColor + color;
		itsCameraGraphics.GetCamera().backgroundColor = color2;
	}

	private void HandleEventEraserEnd()
	{
		itsCameraGraphics.GetCamera().backgroundColor = itsColorManager.GetBackgroundColor();
	}

	private void HandleEventRecordingStart()
	{
		Guid cameraID = itsViewportManager.GetMainViewport().GetCameraID();
		Camera camera = itsSceneGraph.GetSceneGraphCamera(cameraID).GetCamera();
		itsCameraRecording.AttachToCamera(camera);
		itsCameraRecording.StartRecording();
	}

	private void HandleEventRecordingStop()
	{
		itsCameraRecording.StopRecording();
		// Returns the recording camera under this manager with an identity local transform, and
		// disables its camera.
		itsCameraRecording.transform.SetParent(base.transform);
		itsCameraRecording.transform.localPosition = Vector3.zero;
		itsCameraRecording.transform.localRotation = Quaternion.identity;
		itsCameraRecording.transform.localScale = Vector3.one;
		itsCameraRecording.GetCamera().enabled = false;
	}

	private void HandleEventCameraCaptureGuiRect()
	{
		if (this.EventCapturedGuiRect != null)
		{
			// The captured texture is forwarded only when a listener is attached.
			EventCapturedGuiRect(itsCameraCaptureGuiRect.GetCapturedTexture());
		}
	}

	public void CaptureGuiRect(RectTransform theRectTransform)
	{
		itsCameraCaptureGuiRect.Capture(theRectTransform);
	}

	public Action<Texture2D> EventCapturedGuiRect;
	
	/// <summary>
	/// Side length in pixels of the square selection textures, read once when CameraSelectionCreate
	/// runs.
	/// </summary>
	public int itsSelectionCameraResolution = 32;

	private TTSceneGraph itsSceneGraph;
	private TTSceneGraphColorManager itsColorManager;
	private TTSceneGraphViewportManager itsViewportManager;
	private TTData itsData;
	private TTDisplayManager itsDisplayManager;
	private Rect itsScreenArea;
	private Camera itsCameraSelection;
	private Transform itsCameraSelectionTransform;
	private RenderTexture itsCameraSelectionRenderTexture;
	private Texture2D itsCameraSelectionTexture;
	public Transform itsCameraGraphicsTransform;
	public TTCameraGraphics itsCameraGraphics;
	public TTCameraCaptureGuiRect itsCameraCaptureGuiRect;
	public TTCameraRecording itsCameraRecording;
	private Camera itsCameraFullscreen;
	public GameObject itsSelectionBoxCameraPrefab;

	[SerializeField] private Camera itsExternalDisplayCamera;
	public RawImage itsRawImage;

	/// <summary>
	/// Camera depth values; Unity draws cameras with higher depth later, so GUI (15) and compose
	/// (20) draw over graphics (0). itsCameraDepthExternalDisplay keeps its default of 0.
	/// </summary>
	public static float itsCameraDepthClear = -20f;

	public static float itsCameraDepthGraphics = 0f;

	public static float itsCameraDepthLayercards = 5f;
	
	public static float itsCameraDepthFullscreen = 10f;

	public static float itsCameraDepthScreenshot = 0f;

	public static float itsCameraDepthGUI = 15f;

	public static float itsCameraDepthCompose = 20f;

	public static float itsCameraDepthExternalDisplay;

	
}
