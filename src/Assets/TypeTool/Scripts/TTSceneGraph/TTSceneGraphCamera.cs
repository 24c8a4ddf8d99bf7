/*
 * Wraps a Unity orthographic camera as a scene-graph node: the camera is parented under the node
 * with an identity local transform, and the node's scale drives the zoom. UpdateViewport scales
 * the orthographic size by the node's x scale and recomputes the four world corners of the canvas
 * rectangle, which CalculateBounds and the gizmo outline reuse. ChangeCanvasSettings resets the
 * base orthographic size from the canvas aspect, and SetCanvas sizes an instantiated UI canvas to
 * the camera view.
 */
using System;
using UnityEngine;

public class TTSceneGraphCamera : TTSceneGraphNode
{
    Camera itsCamera;
    Transform itsCameraTransform;
    Color itsColor;
    Vector3[] itsCornersWorldSpace = new Vector3[4];
    int itsCanvasWidth;
    float itsCanvasAspect;
    int itsCameraLayer;
    /// <summary>
    /// Base orthographic size at unit scale; UpdateViewport multiplies it by the node's lossy x
    /// scale, so it has to be reset whenever the canvas settings change.
    /// </summary>
    float itsOrtographicSizeStart;
    Canvas itsCanvas;
    public Action<TTSceneGraphCamera> OnDestroy;

    Color itsRecordingAnimatedGifColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);

    public TTSceneGraphCamera(System.Guid theID, int theCanvasWidth, float theCanvasAspect, string theName, Camera theCamera, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theID, false, theName, true, theSceneGraph, theUniverse)
    {
        itsCanvasWidth = theCanvasWidth;
        itsCanvasAspect = theCanvasAspect;
        itsColor = new Color(1, 1, 1, 1);
        itsCamera = theCamera;
        itsCameraTransform = itsCamera.transform;
        itsCameraTransform.SetParent(GetTransform().transform);
        itsCameraTransform.localPosition = Vector3.zero;
        itsCameraTransform.localRotation = Quaternion.identity;
        itsCameraTransform.localScale = Vector3.one;
        itsCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        // Cached before UpdateViewport so the first scaling starts from the camera's configured
        // size.
        itsOrtographicSizeStart = theCamera.orthographicSize;
        int height = Mathf.RoundToInt(theCanvasWidth / theCanvasAspect);
        UpdateViewport();
    }

    public int GetCanvasWidth() { return itsCanvasWidth; }
    public float GetCanvasAspect() { return itsCanvasAspect; }

    public void ChangeCanvasSettings(float theCanvasWidth, float theCanvasAspect)
    {
        itsCanvasWidth = Mathf.RoundToInt(theCanvasWidth);
        itsCanvasAspect = theCanvasAspect;
        // The new base size comes from the aspect and is stored as the start size, so later scale
        // changes multiply from it.
        itsCamera.orthographicSize = TTSceneGraphCameraManager.CalculateOrthographicSize(theCanvasAspect);
        itsCamera.aspect = theCanvasAspect;
        itsOrtographicSizeStart = itsCamera.orthographicSize;
        int height = Mathf.RoundToInt(theCanvasWidth / theCanvasAspect);
        UpdateViewport();
    }

    /// <summary>
    /// Needs an FXAA component on the camera object; otherwise GetComponent returns null.
    /// </summary>
    public void EnableAntialiasing(bool theEnable)
    {
        if (theEnable == true)
            itsCamera.GetComponent<FXAA>().enabled = true;
        else
            itsCamera.GetComponent<FXAA>().enabled = false;
    }

    /// <summary>
    /// Instantiates a copy of the template, so each camera owns its own canvas. The copy is sized
    /// to the visible area and offset by half that size; for example, orthographic size 5 and
    /// aspect 1.5 give 15 by 10 units at local position (-7.5, -5, 0).
    /// </summary>
    public void SetCanvas(Canvas theCanvasTemplate, int theLayer)
    {
        itsCanvas = UnityEngine.Object.Instantiate(theCanvasTemplate);
        itsCanvas.worldCamera = itsCamera;
        itsCanvas.planeDistance = 1.0f;

        KGFUtility.SetLayerRecursively(itsCanvas.gameObject, theLayer);
        itsCanvas.gameObject.SetActive(true);
        itsCanvas.transform.SetParent(GetTransform());
        
        float h = itsCamera.orthographicSize * 2.0f;
        float w = h * itsCamera.aspect;
        RectTransform canvasRectTransform = itsCanvas.GetComponent<RectTransform>();
        canvasRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
        canvasRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
        canvasRectTransform.localScale = Vector3.one;
        canvasRectTransform.localPosition = new Vector3(-w / 2, -h / 2, 0f);
        canvasRectTransform.localRotation = Quaternion.identity;
    }

    public override Color GetGizmoColor()
    {
        return Color.white;
    }

    protected override void DestroyStuff()
    {
        // Listeners are notified before the camera object is destroyed, so they can still read it.
        if (OnDestroy != null)
            OnDestroy(this);

        UnityEngine.Object.Destroy(itsCamera.gameObject);

        base.DestroyStuff();
    }

    public void SetBackgroundColor(Color theColor) { itsCamera.backgroundColor = theColor; }
    public Camera GetCamera() { return itsCamera; }
    public float GetOrthographicSize() { return itsCamera.orthographicSize; }
    public void SetColor(Color theColor) { itsColor = theColor; }
    public Color GetColor() { return itsColor; }

    /// <summary>
    /// Corners are built from the unscaled start size in local space, then the node's
    /// localToWorldMatrix applies scale, rotation and position. For example, start size 5 and
    /// aspect 2 give local corners at x ±10, y ±5, ordered bottom-left, bottom-right, top-right,
    /// top-left.
    /// </summary>
    public void UpdateViewport()
    {
        float x = GetTransform().lossyScale.x;

        itsCamera.orthographicSize = x * itsOrtographicSizeStart;

        //Choose corners.
        Matrix4x4 localToWorldMatrix = GetTransform().localToWorldMatrix;
        Vector3 center = new Vector3(0.0f, 0.0f);
        Vector3 X = new Vector3(1.0f, 0.0f, 0.0f) * itsOrtographicSizeStart * itsCanvasAspect;
        Vector3 Y = new Vector3(0.0f, 1.0f, 0.0f) * itsOrtographicSizeStart;

        itsCornersWorldSpace[0] = center - X - Y;
        itsCornersWorldSpace[1] = center + X - Y;
        itsCornersWorldSpace[2] = center + X + Y;
        itsCornersWorldSpace[3] = center - X + Y;

        itsCornersWorldSpace[0] = localToWorldMatrix.MultiplyPoint(itsCornersWorldSpace[0]);
        itsCornersWorldSpace[1] = localToWorldMatrix.MultiplyPoint(itsCornersWorldSpace[1]);
        itsCornersWorldSpace[2] = localToWorldMatrix.MultiplyPoint(itsCornersWorldSpace[2]);
        itsCornersWorldSpace[3] = localToWorldMatrix.MultiplyPoint(itsCornersWorldSpace[3]);
    }

    public Vector3[] GetCornersWorldSpace()
    {
        return itsCornersWorldSpace;
    }

    /// <summary>
    /// Refreshes the corners first, then grows a unit box at the node position until it contains
    /// all four corners.
    /// </summary>
    public override Bounds? CalculateBounds()
    {
        UpdateViewport();
        
        Bounds bounds = new Bounds(GetTransform().position, Vector3.one);
        bounds.Encapsulate(itsCornersWorldSpace[0]);
        bounds.Encapsulate(itsCornersWorldSpace[1]);
        bounds.Encapsulate(itsCornersWorldSpace[2]);
        bounds.Encapsulate(itsCornersWorldSpace[3]);

        return bounds;
    }

    /// <summary>
    /// Draws the corners as last computed, so after moving the node, call UpdateViewport or
    /// CalculateBounds to get an up-to-date outline.
    /// </summary>
    public override void DrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(itsCornersWorldSpace[0], itsCornersWorldSpace[1]);
        Gizmos.DrawLine(itsCornersWorldSpace[1], itsCornersWorldSpace[2]);
        Gizmos.DrawLine(itsCornersWorldSpace[2], itsCornersWorldSpace[3]);
        Gizmos.DrawLine(itsCornersWorldSpace[3], itsCornersWorldSpace[0]);
    }

    public override void SetAlphaLocal(float theAlpha)
    {
        base.SetAlphaLocal(theAlpha);
    }

    public override void SetAlphaGlobalOfParent(float theAlpha)
    {
        base.SetAlphaGlobalOfParent(theAlpha);
    }
}
