/*
 * Drives a secondary camera that copies another orthographic camera's framing and renders into its
 * own render texture, sized by the recording-size setting. KGFAwake switches the camera off.
 * AttachToCamera then parents this object under the source camera, copies its projection, culling
 * and background colour, switches the camera on and builds the texture. It reads itsData, so Start
 * must have run before AttachToCamera is called. Settings changes rebuild the texture or show and
 * hide the watermark. StartRecording and StopRecording only toggle the camera's enabled flag.
 */
using UnityEngine;

public class TTCameraRecording : KGFObject
{
	#region FIELDS
	//
	//FIELDS
	//
	private Camera itsCamera;
	private TTData itsData;
	private RenderTexture itsRenderTexture;
	public GameObject itsWaterMark;
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	protected override void KGFAwake ()
	{
		base.KGFAwake ();
		itsCamera = GetComponent<Camera> ();
		// The camera stays off until AttachToCamera has given it settings and a target texture.
		itsCamera.enabled = false;
	}
	void Start()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		// This is a static event, so the matching unsubscribe in OnDestroy stops it from calling
		// into a destroyed object.
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;
	}
	public void AttachToCamera(Camera theCamera)
	{
		transform.SetParent (theCamera.transform);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		// The local scale holds the source view's half-width and half-height in world units. For
		// example, orthographicSize 5 and aspect 1.6 give (8, 5, 1). RepositionWaterMark divides
		// by these values.
		transform.localScale = new Vector3 (theCamera.orthographicSize * theCamera.aspect, theCamera.orthographicSize, 1f);
		itsCamera.orthographicSize = theCamera.orthographicSize;
		itsCamera.nearClipPlane = theCamera.nearClipPlane;
		itsCamera.farClipPlane = theCamera.farClipPlane;
		itsCamera.aspect = theCamera.aspect;
		itsCamera.cullingMask = theCamera.cullingMask;
		// The stored background colour is HSLA and is converted to RGB for the camera.
		Color aBackgroundColor = KGFUtility.HSL_to_RGB (itsData.GetBackgroundColorHSLA (true));
		itsCamera.backgroundColor = aBackgroundColor;
		itsCamera.enabled = true;
		// This runs after the aspect is copied, because the texture height is derived from
		// itsCamera.aspect.
		RecreateRenderTexture ();
	}
	void RepositionWaterMark()
	{
		float anOrthographicSize = itsCamera.orthographicSize;
		float anOrthographicSize2 = itsCamera.orthographicSize * itsCamera.aspect;

		// The bottom-right corner of the visible area in world space, measured from this object's
		// centre.
		Vector3 aBottomRightrPosition = transform.position + new Vector3 (anOrthographicSize2, -anOrthographicSize, 0f);

		//desired height
		float aDesiredHeight = anOrthographicSize/4.0f;

		//texture aspect ratio
		Texture2D aTexture2D = (Texture2D)itsWaterMark.GetComponent<MeshRenderer> ().material.GetTexture ("_MainTex");

		// Worked example: orthographicSize 4 and a 200x100 texture give height 1 and width 2. The
		// centre is placed 1 left of and 0.5 above the corner, and 1 further along z.
		float aTextureAspectRatio = (float)aTexture2D.width / (float)aTexture2D.height;

		//desired width
		float aDesiredWidth = aDesiredHeight * aTextureAspectRatio;

		//position of texture
		Vector3 aDesiredPosition = new Vector3 (aBottomRightrPosition.x - aDesiredWidth / 2f, aBottomRightrPosition.y + aDesiredHeight / 2f, aBottomRightrPosition.z + 1f);

		itsWaterMark.transform.position = aDesiredPosition;

		//scale
		float aNewItsWaterMarkScaleY = aDesiredHeight / transform.localScale.y;
		// The world-space height and width are divided by this transform's local scale, which
		// AttachToCamera set, to get the watermark's localScale.
		float aNewItsWaterMarkScaleX = aDesiredWidth / transform.localScale.x;

		itsWaterMark.transform.localScale = new Vector3(aNewItsWaterMarkScaleX, aNewItsWaterMarkScaleY, 1f);
	}
	public Camera GetCamera()
	{
		return itsCamera;
	}
	void HandleEventRecordingStart()
	{
	}
	public void StopRecording()
	{
		itsCamera.enabled = false;
	}
	public void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
	{
		//recording size
		if (theSetting == TTSetting.RecordingSize)
		{
			RecreateRenderTexture ();
		}
		else if (theSetting == TTSetting.RecordingAudio)
		{
			TTGlobals.GetSetting (TTSetting.RecordingAudio);
		}
		else if (theSetting == TTSetting.RecordingRemoveWatermark)
		{
			// The watermark is visible whenever the remove-watermark setting is false.
			itsWaterMark.SetActive (!TTGlobals.GetSetting (TTSetting.RecordingRemoveWatermark));
		}

	}
	void RecreateRenderTexture()
	{
		//1. destroy old texture
		if (itsRenderTexture != null)
		{
			// Release frees the GPU memory before Destroy removes the object. The field is nulled
			// so no stale reference survives if creation below fails.
			itsRenderTexture.Release ();
			Destroy (itsRenderTexture);
			itsRenderTexture = null;
		}
		//2. create new one
		float aWidth = 800f;
		// If the setting matches none of the three sizes, the width stays at 800.
		eRecordingSize aRecordingSize = TTGlobals.GetSettingRecordingSize ();
		if (aRecordingSize == eRecordingSize.e800)
		{
			aWidth = 800f;
		}
		else if (aRecordingSize == eRecordingSize.e1280)
		{
			aWidth = 1280f;
		}
		else if (aRecordingSize == eRecordingSize.e1920)
		{
			aWidth = 1920f;
		}
		// Example: a width of 1920 with aspect 16:9 gives height 1080. A width of 1280 with aspect
		// 1.6 gives 800. The (int) cast below truncates any fraction.
		float aHeight = aWidth / itsCamera.aspect;

		// A 24-bit depth buffer, and ARGB32 so the output keeps an alpha channel.
		itsRenderTexture = new RenderTexture ((int)aWidth, (int)aHeight, 24, RenderTextureFormat.ARGB32);
		itsRenderTexture.wrapMode = TextureWrapMode.Clamp;
		itsRenderTexture.filterMode = FilterMode.Point;
		itsRenderTexture.Create ();

		itsCamera.targetTexture = itsRenderTexture;
	}
	public void StartRecording()
	{
		// The existing texture is kept. Only a RecordingSize settings change or AttachToCamera
		// rebuilds it.
		itsCamera.enabled = true;
	}
	#endregion

	#region PRIVATE_METHODS
	//
	//PRIVATE_METHODS
	//
	#endregion

}
