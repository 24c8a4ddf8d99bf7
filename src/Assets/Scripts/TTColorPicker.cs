/*
 * Samples scene color at world positions with a hidden camera that renders into a tiny render
 * texture, then reads one pixel back. The averaged samples feed the brush color. Start must run
 * before any picking, because it resolves the shared managers and builds the camera that PickColor
 * uses. Picker transforms are kept by integer ID. PickAtPosition moves one picker, samples at its
 * position and stores the result under that ID. UpdateMethod averages the stored samples while
 * color picking is active, and destroying a picker also drops its stored sample.
 */
using System.Collections.Generic;
using UnityEngine;

public class TTColorPicker : KGFObject
{
    public GameObject itsColorPickerPrefab;
    private TTSceneGraphLayerManager itsSceneGraphLayerManager;
    private TTCameraManager itsCameraManager;
    private TTData itsData;
    public Transform itsColorPickerTemplate;
    private GameObject itsColorPicker;
    private Camera itsColorPickerCamera;
    private RenderTexture itsResultRenderTexture;
    private Texture2D itsFinalTexture;

    private Dictionary<int, Transform> itsColorpickers = new Dictionary<int, Transform>();
    private Dictionary<int, Color> itsPickedColors = new Dictionary<int, Color>();
    private Color itsAverageColor = Color.black;
    /// <summary>
    /// Side length of the square render texture. At 1 the camera's whole view is rendered into a
    /// single pixel, which AnalyzeSnapshotColor reads at (0,0).
    /// </summary>
    private int itsRenderTextureSize = 1;

    private void Start()
    {
        itsSceneGraphLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsData = KGFAccessor.GetObject<TTData>();
        // Must follow the lookup of itsCameraManager, since the camera setup copies the main
        // camera's clip planes.
        CreateColorpickerCamera();
    }

    private Color AnalyzeSnapshotColor()
    {
        return itsFinalTexture.GetPixel(0, 0);
    }

    public void CreateColorpicker(int theID)
    {
        if (!itsColorpickers.ContainsKey(theID))
        {
            Transform aPicker = Instantiate<Transform>(itsColorPickerTemplate);
            aPicker.SetParent(transform);
            aPicker.localPosition = Vector3.zero;
            aPicker.localRotation = Quaternion.identity;
            aPicker.localScale = Vector3.one;
            aPicker.gameObject.SetActive(true);
            itsColorpickers.Add(theID, aPicker);
        }
    }

    public void DestroyColorpicker(int theID)
    {
        if (itsColorpickers.ContainsKey(theID))
        {
            Destroy(itsColorpickers[theID].gameObject);
            itsColorpickers.Remove(theID);
            itsPickedColors.Remove(theID);
        }
    }

    public void Clear()
    {
        // The keys are copied to a list first because DestroyColorpicker removes dictionary
        // entries during the loop.
        foreach (int anID in KGFUtility.ToDynList<int>(itsColorpickers.Keys))
        {
            DestroyColorpicker(anID);
        }
    }

    public Color PickAtPosition(int theID, Vector3 thePosition)
    {
        if (itsColorpickers.ContainsKey(theID))
        {
            Transform aPicker = itsColorpickers[theID];
            aPicker.position = thePosition;
            Color aColor = PickColor(aPicker.position);
            itsPickedColors[theID] = aColor;
            return aColor;
        }
        // An unknown ID returns transparent black and leaves itsPickedColors untouched.
        return new Color(0f, 0f, 0f, 0f);
    }

    private void CalculateAverageColor()
    {
        itsAverageColor = new Color(0f, 0f, 0f, 0f);
        int aCount = 0;
        foreach (Color aColor in itsPickedColors.Values)
        {
            // A sample is skipped only when all four channels are below 0.01. For example, samples
            // (1,0,0,1) and (0,0,0,0) average to (1,0,0,1), not (0.5,0,0,0.5).
            if (!(aColor.a < 0.01f) || !(aColor.r < 0.01f) || !(aColor.g < 0.01f) || !(aColor.b < 0.01f))
            {
                itsAverageColor += aColor;
                aCount++;
            }
        }
        if (aCount != 0)
        {
            itsAverageColor /= (float)aCount;
        }
        // The brush color changes only when the average is not near-transparent black, such as
        // when every sample was skipped and the average stays zero.
        if (!(itsAverageColor.a < 0.01f) || !(itsAverageColor.r < 0.01f) || !(itsAverageColor.g < 0.01f) || !(itsAverageColor.b < 0.01f))
        {
            itsData.SetBrushColorHSLA(KGFUtility.RGB_to_HSL(itsAverageColor));
        }
    }

    public void UpdateMethod()
    {
        if (itsPickedColors.Count != 0 && itsData.GetColorPickingActive())
        {
            CalculateAverageColor();
        }
    }

    public Color GetAverageColor()
    {
        return itsAverageColor;
    }

    public RenderTexture GetResultRenderTexture()
    {
        return itsResultRenderTexture;
    }

    public void CreateColorpickerCamera()
    {
        Camera aMainCamera = itsCameraManager.GetCameraGraphics().GetCamera();
        itsResultRenderTexture = new RenderTexture(itsRenderTextureSize, itsRenderTextureSize, 24, RenderTextureFormat.ARGB32);
        itsResultRenderTexture.antiAliasing = 1;
        itsColorPicker = Instantiate<GameObject>(itsColorPickerPrefab, Vector3.zero, Quaternion.identity, transform);
        // Camera settings are applied only when a main camera exists and no picker camera is
        // assigned yet.
        if (itsColorPickerCamera == null && aMainCamera != null)
        {
            itsColorPickerCamera = itsColorPicker.GetComponent<Camera>();
            itsColorPickerCamera.nearClipPlane = aMainCamera.nearClipPlane;
            itsColorPickerCamera.farClipPlane = aMainCamera.farClipPlane;
            // A square aspect matches the square render texture.
            itsColorPickerCamera.aspect = 1f;
            itsColorPickerCamera.targetTexture = itsResultRenderTexture;
            // Disabled so that it renders only on the explicit Render call in PickColor.
            itsColorPickerCamera.enabled = false;
        }
    }

    public Color PickColor(Vector3 aPosition)
    {
        itsColorPicker.transform.position = aPosition;
        itsColorPickerCamera.Render();
        Rect aRect = new Rect(0f, 0f, (float)itsResultRenderTexture.width, (float)itsResultRenderTexture.height);
        if (itsFinalTexture != null)
        {
            // The previous readback texture is destroyed before a new one is made, so only one
            // exists at a time.
            Destroy(itsFinalTexture);
        }
        itsFinalTexture = new Texture2D(itsResultRenderTexture.width, itsResultRenderTexture.height, TextureFormat.ARGB32, false);
        itsFinalTexture.wrapMode = TextureWrapMode.Clamp;
        // ReadPixels copies from the active render texture, so the result texture is made active
        // here and then reset to null after the read.
        RenderTexture.active = itsResultRenderTexture;
        itsFinalTexture.ReadPixels(aRect, 0, 0);
        itsFinalTexture.Apply();
        RenderTexture.active = null;
        itsResultRenderTexture.Release();
        return AnalyzeSnapshotColor();
    }
}
