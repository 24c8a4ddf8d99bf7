using System;
using System.Collections.Generic;
using UnityEngine;

// Renders snapshots (thumbnails) of scene graph nodes for the layer cards, favourites and deck items,
// and screenshots of a viewport camera.
// A node snapshot is a square texture in real colours plus a grayscale copy of it; the textures of a
// node are kept and updated in place, so everyone holding them sees the new snapshot.

public class TTSnapshotManager : KGFObject
{
    // Public

    // width and height of a node snapshot in pixels
    public int itsSnapshotResolution = 256;

    public Action<Texture2D, Texture2D, Guid> EventSnapshotFinished;   // colour, grayscale, node id
    public Action<Texture2D, Guid> EventScreenshotFinished;            // screenshot, camera node id

    // Private

    private TTSceneGraph itsSceneGraph;
    private TTCameraManager itsCameraManager;
    private Camera itsSnapshotCamera;
    private RenderTexture itsSnapshotRenderTexture;
    private Color itsBackgroundColor = Color.black;
    private Dictionary<Guid, Texture2D> itsSnapshotsColor = new Dictionary<Guid, Texture2D>();
    private Dictionary<Guid, Texture2D> itsSnapshotsGrayscale = new Dictionary<Guid, Texture2D>();

    protected override void KGFAwake()
    {
        base.KGFAwake();

        GameObject aCameraObject = new GameObject("SnapshotCamera");
        aCameraObject.transform.SetParent(transform);
        itsSnapshotCamera = aCameraObject.AddComponent<Camera>();
        itsSnapshotCamera.enabled = false;
        itsSnapshotCamera.orthographic = true;
        itsSnapshotCamera.aspect = 1f;
        itsSnapshotCamera.backgroundColor = itsBackgroundColor;

        itsSnapshotRenderTexture = new RenderTexture(itsSnapshotResolution, itsSnapshotResolution, 24, RenderTextureFormat.ARGB32);
        itsSnapshotCamera.targetTexture = itsSnapshotRenderTexture;
    }

    // Start is called before the first frame update
    void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
    }

    public void SetBackgroundColor(Color theColor)
    {
        itsBackgroundColor = theColor;
        itsSnapshotCamera.backgroundColor = theColor;
    }

    /// <summary>
    /// Renders the snapshot of a node and reports it with EventSnapshotFinished.
    /// </summary>
    public void UpdateSnapshotForNode(Guid theNodeID)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (aNode == null)
        {
            return;
        }

        // frame the node's bounds with the snapshot camera, the depth range taken from the drawing camera
        Bounds? aBounds = aNode.CalculateBounds();
        Vector3 aCenter = aBounds.HasValue ? aBounds.Value.center : aNode.GetTransform().position;
        Camera aMainCamera = itsCameraManager.GetCameraGraphics().GetCamera();
        itsSnapshotCamera.transform.position = new Vector3(aCenter.x, aCenter.y, aMainCamera.transform.position.z);
        itsSnapshotCamera.nearClipPlane = aMainCamera.nearClipPlane;
        itsSnapshotCamera.farClipPlane = aMainCamera.farClipPlane;
        itsSnapshotCamera.cullingMask = aMainCamera.cullingMask;
        itsSnapshotCamera.orthographicSize = aBounds.HasValue ? Mathf.Max(Mathf.Max(aBounds.Value.extents.x, aBounds.Value.extents.y), 0.01f) : aMainCamera.orthographicSize;

        Texture2D aTextureColor;
        if (!itsSnapshotsColor.TryGetValue(theNodeID, out aTextureColor))
        {
            aTextureColor = new Texture2D(itsSnapshotResolution, itsSnapshotResolution, TextureFormat.ARGB32, false);
            aTextureColor.wrapMode = TextureWrapMode.Clamp;
            itsSnapshotsColor[theNodeID] = aTextureColor;
        }
        Texture2D aTextureGrayscale;
        if (!itsSnapshotsGrayscale.TryGetValue(theNodeID, out aTextureGrayscale))
        {
            aTextureGrayscale = new Texture2D(itsSnapshotResolution, itsSnapshotResolution, TextureFormat.ARGB32, false);
            aTextureGrayscale.wrapMode = TextureWrapMode.Clamp;
            itsSnapshotsGrayscale[theNodeID] = aTextureGrayscale;
        }

        itsSnapshotCamera.Render();
        RenderTexture.active = itsSnapshotRenderTexture;
        aTextureColor.ReadPixels(new Rect(0f, 0f, itsSnapshotResolution, itsSnapshotResolution), 0, 0);
        aTextureColor.Apply();
        RenderTexture.active = null;

        for (int y = 0; y < itsSnapshotResolution; y++)
        {
            for (int x = 0; x < itsSnapshotResolution; x++)
            {
                Color aPixel = aTextureColor.GetPixel(x, y);
                float aGray = aPixel.r * 0.299f + aPixel.g * 0.587f + aPixel.b * 0.114f;
                aTextureGrayscale.SetPixel(x, y, new Color(aGray, aGray, aGray, aPixel.a));
            }
        }
        aTextureGrayscale.Apply();

        if (EventSnapshotFinished != null)
        {
            EventSnapshotFinished(aTextureColor, aTextureGrayscale, theNodeID);
        }
    }

    /// <summary>
    /// Renders the snapshots of the root nodes that have none yet; a viewport's card shows its own texture.
    /// </summary>
    public void UpdateMissingSnapshots()
    {
        foreach (TTSceneGraphNode aRootNode in new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodes()))
        {
            if (!(aRootNode is TTSceneGraphViewport) && !itsSnapshotsColor.ContainsKey(aRootNode.GetID()))
            {
                UpdateSnapshotForNode(aRootNode.GetID());
            }
        }
    }

    /// <summary>
    /// The last snapshot of a node in real colours, null if the node has none.
    /// </summary>
    public Texture2D GetSnapshotColorsReal(Guid theNodeID)
    {
        Texture2D aTexture;
        if (itsSnapshotsColor.TryGetValue(theNodeID, out aTexture))
        {
            return aTexture;
        }
        return null;
    }

    /// <summary>
    /// Renders what a viewport camera sees at the canvas size and reports it with EventScreenshotFinished.
    /// </summary>
    public void CreateScreenshot(TTSceneGraphCamera theCamera, bool theTransparentBackground)
    {
        Camera aCamera = theCamera.GetCamera();
        int aWidth = theCamera.GetCanvasWidth();
        int aHeight = Mathf.RoundToInt(aWidth / theCamera.GetCanvasAspect());

        RenderTexture aRenderTexture = new RenderTexture(aWidth, aHeight, 24, RenderTextureFormat.ARGB32);
        RenderTexture aTargetTexture = aCamera.targetTexture;
        Color aBackgroundColor = aCamera.backgroundColor;
        if (theTransparentBackground)
        {
            aCamera.backgroundColor = new Color(aBackgroundColor.r, aBackgroundColor.g, aBackgroundColor.b, 0f);
        }
        aCamera.targetTexture = aRenderTexture;
        aCamera.Render();

        Texture2D aScreenshot = new Texture2D(aWidth, aHeight, TextureFormat.ARGB32, false);
        RenderTexture.active = aRenderTexture;
        aScreenshot.ReadPixels(new Rect(0f, 0f, aWidth, aHeight), 0, 0);
        aScreenshot.Apply();
        RenderTexture.active = null;

        aCamera.targetTexture = aTargetTexture;
        aCamera.backgroundColor = aBackgroundColor;
        aRenderTexture.Release();
        Destroy(aRenderTexture);

        if (EventScreenshotFinished != null)
        {
            EventScreenshotFinished(aScreenshot, theCamera.GetID());
        }
    }
}
