using System;
using System.Collections;
using UnityEngine;

// Captures the screen area of a GUI rect into a texture at the end of the frame,
// when the frame has been drawn.

public class TTCameraCaptureGuiRect : MonoBehaviour
{
	public Action EventFinishedCapturing;

	private Texture2D itsCapturedTexture;

	public void Capture(RectTransform theRectTransform)
	{
		StartCoroutine(CaptureAtEndOfFrame(theRectTransform));
	}

	public Texture2D GetCapturedTexture()
	{
		return itsCapturedTexture;
	}

	private IEnumerator CaptureAtEndOfFrame(RectTransform theRectTransform)
	{
		yield return new WaitForEndOfFrame();

		// screen rect of the gui rect
		Vector3[] aCorners = new Vector3[4];
		theRectTransform.GetWorldCorners(aCorners);
		Vector2 aBottomLeft = RectTransformUtility.WorldToScreenPoint(null, aCorners[0]);
		Vector2 aTopRight = RectTransformUtility.WorldToScreenPoint(null, aCorners[2]);
		int aWidth = Math.Max(1, Mathf.RoundToInt(aTopRight.x - aBottomLeft.x));
		int aHeight = Math.Max(1, Mathf.RoundToInt(aTopRight.y - aBottomLeft.y));

		itsCapturedTexture = new Texture2D(aWidth, aHeight, TextureFormat.ARGB32, false);
		itsCapturedTexture.wrapMode = TextureWrapMode.Clamp;
		itsCapturedTexture.ReadPixels(new Rect(aBottomLeft.x, aBottomLeft.y, aWidth, aHeight), 0, 0);
		itsCapturedTexture.Apply();

		if (EventFinishedCapturing != null)
		{
			EventFinishedCapturing();
		}
	}
}
