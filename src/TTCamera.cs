/*
 * Wraps a Unity Camera for the camera subclasses. KGFAwake looks for the camera on this object and
 * then on its children, forces orthographic transparency sorting, and caches the transform. The
 * remaining methods read or set properties of that camera.
 */
using UnityEngine;

public class TTCamera : KGFObject
{
	protected Camera itsCamera;
	protected Transform itsCameraTransform;

	protected override void KGFAwake()
	{
		base.KGFAwake();
		itsCamera = GetComponent<Camera>();
		if (itsCamera == null)
		{
			// Falls back to the first Camera found on this object or its children when the object
			// itself has none.
			itsCamera = GetComponentInChildren<Camera>();
		}
        itsCamera.transparencySortMode = TransparencySortMode.Orthographic;
		itsCameraTransform = transform;
	}

	public void SetDepth(float theDepth)
	{
		if (itsCamera != null)
		{
			itsCamera.depth = theDepth;
		}
	}

	public void SetRect(Rect theRect)
	{
		itsCamera.pixelRect = theRect;
	}

	public Camera GetCamera()
	{
		return itsCamera;
	}

	public virtual float GetOrthographicSize()
	{
		if (itsCamera != null)
		{
			return itsCamera.orthographicSize;
		}
		// Without a camera, 5 is reported as the size.
		return 5f;
	}

	public virtual void SetOrthographicSizeTarget(float theSize)
	{
		itsCamera.orthographicSize = theSize;
	}

	public Vector3 ScreenPointToWorld(Vector3 theVector3)
	{
		if (itsCamera != null)
		{
			return itsCamera.ScreenToWorldPoint(theVector3);
		}
		// Without a camera, the world origin is returned.
		return Vector3.zero;
	}
}
