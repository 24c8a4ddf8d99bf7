/*
 * Drives the orthographic camera shown in paint and animation GUI modes. UpdateMethod is not a
 * Unity message, so an owner must call it. It clamps the position to the universe bounds, eases a
 * target orthographic size back between itsMinZoomSize and a maximum derived from world height,
 * applies that size, and publishes the camera rect to shaders. Callers zoom by changing the
 * target, not the camera, and the object is active only in paint and animation modes.
 */
using UnityEngine;

public class TTCameraGraphics : TTCamera
{
	private TTUniverse itsUniverse;
	private TTSceneGraph itsSceneGraph;
	private TTData itsData;
	private int itsCullingMaskPaint;
	private int itsCullingMaskAnimation;
	private float itsTargetOrthographicSize;

	public void Init()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		itsData.EventGuiModeChanged += HandleModeChanged;
		TTGlobals.EventSettingsChange += HandleSettingsChanged;
		SetDepth(TTCameraManager.itsCameraDepthGraphics);
		// Passing IsServer runs the mode check once at init, but only when this instance is not
		// the server.
		HandleSettingsChanged(this, TTSetting.IsServer);
	}

	private void Start()
	{
		itsUniverse = KGFAccessor.GetObject<TTUniverse>();
		// Until Start runs, itsUniverse is null, so the clamp and the maximum zoom fall back to
		// their no-universe paths.
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
	}

	public float GetMaxZoomSize()
	{
		if (itsUniverse == null)
		{
			return 0f;
		}
		// Example: world height 20 gives 20 / 2 * 1.7 = 17; with no universe yet the maximum is 0.
		return itsUniverse.WorldSize.y / 2f * 1.7f;
	}

	public void UpdateMethod()
	{
		KeepCameraInsideWorld();
		float maxZoomSize = GetMaxZoomSize();
		// Below the minimum the target rises by one lerp step: target 10, minimum 14 and deltaTime
		// 0.02 give factor 0.2, a step of 0.8, and 10.8. Above the maximum it falls at half that
		// rate.
		if (itsTargetOrthographicSize < itsMinZoomSize)
		{
			float num = Mathf.Lerp(itsTargetOrthographicSize, itsMinZoomSize, Time.deltaTime * 10f);
			float num2 = Mathf.Abs(itsTargetOrthographicSize - num);
			itsTargetOrthographicSize += num2;
		}
		else if (itsTargetOrthographicSize > maxZoomSize)
		{
			float num3 = Mathf.Lerp(itsTargetOrthographicSize, maxZoomSize, Time.deltaTime * 5f);
			float num4 = Mathf.Abs(itsTargetOrthographicSize - num3);
			itsTargetOrthographicSize -= num4;
		}
		// Hard cap at 110% of the maximum, so the eased return never starts further out than that.
		if (itsTargetOrthographicSize > maxZoomSize * 1.1f)
		{
			itsTargetOrthographicSize = maxZoomSize * 1.1f;
		}
		itsCamera.orthographicSize = itsTargetOrthographicSize;
		// Shaders receive the normalized viewport x and width of this camera every update.
		Shader.SetGlobalFloat("_GraphicsRTPosX", itsCamera.rect.x);
		Shader.SetGlobalFloat("_GraphicsRTWidth", itsCamera.rect.width);
	}

	private void HandleModeChanged(bool theVacuumLayers)
	{
		if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
		{
			base.gameObject.SetActive(true);
			return;
		}
		if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
		{
			base.gameObject.SetActive(true);
			return;
		}
		base.gameObject.SetActive(false);
	}

	private void HandleSettingsChanged(object theObject, TTSetting theSetting)
	{
		if (theSetting == TTSetting.IsServer && !TTGlobals.GetSettingIsServer())
		{
			HandleModeChanged(true);
		}
	}

	public void MoveRelativePixel(Vector2 thePixelDelta)
	{
		// Both axes divide by screen height because the orthographic size spans vertical world
		// units. With 100 px, a 1000 px screen and size 5, the move is 1 unit. The camera moves
		// opposite to the pixel delta.
		float num = thePixelDelta.x / (float)Screen.height * (itsCamera.orthographicSize * 2f);
		float num2 = thePixelDelta.y / (float)Screen.height * (itsCamera.orthographicSize * 2f);
		base.transform.Translate(-num, -num2, 0f);
	}

	public void Center()
	{
		this.transform.localPosition = new Vector3(0f, 0f, this.transform.localPosition.z);
	}

	public override void SetOrthographicSizeTarget(float theSize)
	{
		itsTargetOrthographicSize = theSize;
	}

	public float GetOrthographicSizeTarget()
	{
		return itsTargetOrthographicSize;
	}

	private void KeepCameraInsideWorld()
	{
		if (itsUniverse == null)
		{
			return;
		}
		Vector3 worldCenter = itsUniverse.WorldCenter;
		Vector3 vector = itsUniverse.WorldSize;
		float orthographicSize = itsCamera.orthographicSize;
		// num is half the visible width in world units.
		float num = orthographicSize * itsCamera.aspect;
		// When the view is narrower than the world, each edge is pushed back inside; otherwise the
		// camera is centred on that axis.
		if (num < vector.x / 2f)
		{
			if (base.transform.position.x - num < worldCenter.x - vector.x / 2f)
			{
				KGFUtility.SetPX(base.transform, worldCenter.x - vector.x / 2f + num);
			}
			if (base.transform.position.x + num > worldCenter.x + vector.x / 2f)
			{
				KGFUtility.SetPX(base.transform, worldCenter.x + vector.x / 2f - num);
			}
		}
		else
		{
			KGFUtility.SetPX(base.transform, worldCenter.x);
		}
		if (orthographicSize < vector.y / 2f)
		{
			if (base.transform.position.y - orthographicSize < worldCenter.y - vector.y / 2f)
			{
				KGFUtility.SetPY(base.transform, worldCenter.y - vector.y / 2f + orthographicSize);
			}
			if (base.transform.position.y + orthographicSize > worldCenter.y + vector.y / 2f)
			{
				KGFUtility.SetPY(base.transform, worldCenter.y + vector.y / 2f - orthographicSize);
				return;
			}
		}
		else
		{
			KGFUtility.SetPY(base.transform, worldCenter.y);
		}
	}

	public void ZoomOutMax()
	{
		itsTargetOrthographicSize = GetMaxZoomSize();
	}

	/// <summary>
	/// Lower bound of the zoom target in world units, used by UpdateMethod.
	/// </summary>
	public float itsMinZoomSize = 14f;
}
