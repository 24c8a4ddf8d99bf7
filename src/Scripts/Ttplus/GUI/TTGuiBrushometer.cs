/*
 * A brush preview control that turns one- and two-finger drags into brush size changes and mirrors
 * the current brush color into a shader material. StartInternal must run first: it subscribes to
 * the shared data's color picking and brush color events and allocates the position arrays.
 * Pointer handlers track down pointers by id. With one pointer the value is vertical movement;
 * with two, it is the change in their spacing. OnDrag divides that value by the screen width and
 * reports it through ChangeBrushSize. Apart from the base calls, pointer handling is skipped in
 * pro mode.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiBrushometer: TTGuiButtonLongEvent 
{
    /// <summary>
    /// Receives the size difference as a fraction of screen width, not an absolute size.
    /// </summary>
    public System.Action<float> EventBrushSizeChanged; //difference

    public float itsSensitivityBrush = 1f;

    public GameObject itsPickingImageBorder;
    public Image itsPickingImageAlpha;
    public Image itsPickingImageSolid;
    public Transform itsScaleTransform; //also toggles color picking viusal
    public Transform itsPanelColor;
    public Material itsMaterialColor;

    public TTGuiBrushometerRing itsRing;

    Vector3 itsMinScale;
    
    Color itsColorBrushHSLA;
    Color itsColorBrushRGBA;
    Color itsColorBackgroundHSLA;

    TTData itsData;

    float itsDistanceCurrent;
    float itsDistanceOld;

    /// <summary>
    /// Pointers currently down, keyed by pointer id. Positions are stored after left-handed
    /// mirroring.
    /// </summary>
    Dictionary<int, TTPointer> itsDownPointers = new Dictionary<int, TTPointer>();

    public AnimationCurve itsCurveBrush;

    /// <summary>
    /// Two-slot arrays; every Reset call in this class writes index 0.
    /// </summary>
    protected float[] itsCurrentPositionX;
    protected float[] itsCurrentPositionY;
    private float[] itsCurrentPositionOldX;
    private float[] itsCurrentPositionOldY;
    private float[] itsStartPositionX;
    private float[] itsStartPositionY;

    public override void StartInternal()
    {
        base.StartInternal();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventColorPickingStart += HandleEventColorPickingStart;
        itsData.EventColorPickingEnd += HandleEventColorPickingEnd;
        itsData.EventBrushColorChanged += HandleEventBrushColorChanged;

        itsMinScale = Vector3.one * itsData.GetBrushSizeMin();

        itsCurrentPositionX = new float[2];
        itsCurrentPositionY = new float[2];
        itsCurrentPositionOldX = new float[2];
        itsCurrentPositionOldY = new float[2];
        itsStartPositionX = new float[2];
        itsStartPositionY = new float[2];
    }

    void HandleEventBrushColorChanged()
    {
        // HSLA including alpha. The alpha image shows the full color, while the solid image forces
        // alpha to 1.
        Color aColorTotal = itsData.GetBrushColorHSLA(true);

        SetColorBrushHSLA(aColorTotal);
        SetAlpha(aColorTotal.a);

        itsPickingImageAlpha.color = KGFUtility.HSL_to_RGB(aColorTotal);
        aColorTotal.a = 1;
        itsPickingImageSolid.color = KGFUtility.HSL_to_RGB(aColorTotal);
    }

    void HandleEventColorPickingStart()
    {
        itsPickingImageBorder.gameObject.SetActive(true);
    }

    void HandleEventColorPickingEnd()
    {
        itsPickingImageBorder.gameObject.SetActive(false);
    }

    protected override void UpdateAppearance()
    {
        base.UpdateAppearance();
    }

    public void SetSize(float theValue)
    {
        // theValue 0 gives the data's minimum brush scale and 1 gives full scale; a minimum of 0.2
        // with value 0.5 gives 0.6.
        itsScaleTransform.localScale = Vector3.Lerp(itsMinScale, Vector3.one, theValue);
    }

    public Vector3 GetSize()
    {
        return itsScaleTransform.localScale;
    }

    public void SetAlpha(float theValue)
    {
        itsColorBrushHSLA.a = theValue;
        // The property names must match those declared by the material's shader.
        itsMaterialColor.SetFloat("_Alpha", itsColorBrushHSLA.a);
    
    }

    public void SetColorBrushHSLA(Color theColor)
    {
        itsColorBrushHSLA = theColor;
        itsMaterialColor.SetFloat("_Hue", itsColorBrushHSLA.r);
        itsMaterialColor.SetFloat("_Sat", itsColorBrushHSLA.g);
        itsMaterialColor.SetFloat("_Lum", itsColorBrushHSLA.b);
        // Keeps the RGB copy in step with the HSL value.
        itsColorBrushRGBA = KGFUtility.HSL_to_RGB(itsColorBrushHSLA);
    }

    public Color GetColorBrushHSLA()
    {
        return itsColorBrushHSLA;
    }

    public void SetColorBackgroundHSLA(Color theColor)
    {
        itsColorBackgroundHSLA.r = theColor.r;
        itsColorBackgroundHSLA.g = theColor.g;
        itsColorBackgroundHSLA.b = theColor.b;
        itsColorBackgroundHSLA.a = 1;
    }

    void UpdateUVs(Mesh theMesh, ref Color theColorHSLA, ref Color theColorRGB, ref Vector2[] theUV1, ref Vector2[] theUV2)
    {
        Color aColor = theColorHSLA;
        // Hue is divided by 8 and wrapped into 0..1 before packing into a UV coordinate, so hue 3
        // becomes 0.375.
        aColor.r /= 8;
        aColor.r %= 1;
        //Channel 1
        Vector2 aUV1 = new Vector2(aColor.r, aColor.g); //UV of the channel carrying the hue and saturation
        Vector2 aUV2 = new Vector2(aColor.a, aColor.b); //UV of the channel carrying the reserved alpha and the lightness
        //UV of the hue color in RGB
        theColorHSLA.r %= 1;
        theColorRGB = KGFUtility.HSL_to_RGB(theColorHSLA);

        for (int i = 0; i < theUV1.Length; i++)
        {
            //Channel 1 - carry unpack these values in shader on the GPU
            theUV1[i] = aUV1;
            theUV2[i] = aUV2;
        }

        // Every vertex gets the same values in uv2 and uv3. Unity requires these arrays to match
        // the mesh's vertex count.
        theMesh.uv2 = theUV1;
        theMesh.uv3 = theUV2;
    }

    void OnRenderObject()
    {
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        // In pro mode the base class still sees the press, but no pointer is tracked here.
        if(TTGlobals.GetIsPro())
        {
            return;
        }

        if (itsLockControl)
        {
            return;
        }
        Vector2 aPosition = GetMousePosition(theData.position);
        if (!itsDownPointers.ContainsKey(theData.pointerId))
        {
            TTPointer aTTPointer = new TTPointer();
            aTTPointer.itsPositionCurrent = aPosition;
            aTTPointer.itsPositionOld = aTTPointer.itsPositionCurrent;
            itsDownPointers.Add(theData.pointerId, aTTPointer);
        }


        // With one pointer, the reference is its position. With two, the reference is their
        // midpoint and itsDistanceOld takes their spacing, so the first pinch drag measures change
        // from this moment.
        if (itsDownPointers.Count == 1)
        {
            Vector2 aMouseDownPosition = aPosition;
            Reset(0, aMouseDownPosition);
        }
        else if (itsDownPointers.Count == 2)
        {
            List<TTPointer> aPointerList = itsDownPointers.Values.ToDynList();
            Vector2 aMouseDownPosition = (aPointerList[0].itsPositionCurrent + aPointerList[1].itsPositionCurrent) / 2;
            Reset(0, aMouseDownPosition);
            itsDistanceOld = Vector2.Distance(aPointerList[0].itsPositionCurrent, aPointerList[1].itsPositionCurrent);
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        if (TTGlobals.GetIsPro())
        {
            return;
        }

        if (itsDownPointers.ContainsKey(theData.pointerId))
        {
            itsDownPointers.Remove(theData.pointerId);
        }

        // When one of two pointers lifts, the remaining pointer's position becomes the new
        // reference.
        if (itsDownPointers.Count == 1)
        {
            List<TTPointer> aPointerList = itsDownPointers.Values.ToDynList();
            Vector2 aMouseDownPosition = aPointerList[0].itsPositionCurrent;
            Reset(0, aMouseDownPosition);
        }
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        if (TTGlobals.GetIsPro())
        {
            return;
        }

        Vector2 aPosition = GetMousePosition(theData.position);
        float aValue = 0;
        if (itsDownPointers.ContainsKey(theData.pointerId))
        {
            itsDownPointers[theData.pointerId].SetPosition(aPosition);
        }
        //Pre-processing
        if (itsDownPointers.Count == 1)
        {
            // The id is taken from the base class's itsPointerIDs list, not from itsDownPointers.
            int aPointerID = itsPointerIDs[0];
            Vector2 aPointerPositionCurrent = itsDownPointers[aPointerID].itsPositionCurrent;
            Vector2 aPointerPositionOld = itsDownPointers[aPointerID].itsPositionOld;

            // Screen y grows upward, so dragging up gives a positive value.
            aValue = aPointerPositionCurrent.y - aPointerPositionOld.y;

        }
        else if (itsDownPointers.Count == 2 || Input.GetMouseButtonDown(0) && Input.GetMouseButtonDown(1))
        {
            List<TTPointer> aPointerList = itsDownPointers.Values.ToDynList();
            Vector2 aPositionCurrent0 = aPointerList[0].itsPositionCurrent;
            Vector2 aPositionCurrent1 = aPointerList[1].itsPositionCurrent;

            itsDistanceCurrent = Vector2.Distance(aPositionCurrent0, aPositionCurrent1);
            // Spreading the fingers gives a positive value; pinching gives a negative one.
            aValue = itsDistanceCurrent - itsDistanceOld;
        }

        //Adjust Filter parameters
        if (itsDownPointers.Count == 1 || itsDownPointers.Count == 2)
        {
            // Dividing by the screen width makes the value independent of resolution: a 100 px
            // pinch on a 2000 px wide screen gives 0.05.
            float aScreenMaxDimension = itsWidthScreen; //mostly works out
            aValue /= aScreenMaxDimension;

            float aSensitivity = itsCurveBrush.Evaluate(Mathf.Abs(aValue));
            aSensitivity *= itsSensitivityBrush;

            if (aValue < 0)
            {
                aSensitivity *= -1;
            }

            ChangeBrushSize(aValue, true);

            // Advancing itsDistanceOld makes each two-pointer drag report only the change since
            // the previous drag event.
            itsDistanceOld = itsDistanceCurrent;
        }
    }

    public virtual void Reset(int theIndex, Vector2 thePosition)
    {
        itsCurrentPositionOldX[theIndex] = itsCurrentPositionX[theIndex];
        itsCurrentPositionOldY[theIndex] = itsCurrentPositionY[theIndex];

        itsStartPositionX[theIndex] = thePosition.x;
        itsStartPositionY[theIndex] = thePosition.y;
    }

    public virtual void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
        if (EventBrushSizeChanged != null && theFireEvent)
        {
            EventBrushSizeChanged(theDifference);
        }
    }

    public bool? CheckForSameDirection(Vector2 aDirection1, Vector2 aDirection2)
    {
        // For example, (1,0) with (1,1) has a dot product of 1 and gives true, while (1,0) with
        // (0,1) has a dot product of 0 and gives null.
        if (aDirection1 == Vector2.zero && aDirection2 == Vector2.zero) //if no direction is defined at all
        {
            return null;
        }
        else if (aDirection1 == Vector2.zero || aDirection2 == Vector2.zero) //if one of the directions is not defined
        {
            return false;
        }

        float aDotProduct = Vector2.Dot(aDirection1, aDirection2);

        if (aDotProduct > 0) //Vectors head into the same direction
        {
            return true;
        }
        else if (aDotProduct < 0) //Vectors head into different directions
        {
            return false;
        }

        return null; //Vectors must be perpendicular if the dotproduct is zero
    }


    public void UpdateMethod()
    {
    }

    public void RenderGLRing(bool theRender)
    {
        itsRing.gameObject.SetActive(theRender);
    }

    protected Vector2 GetMousePosition(Vector2 thePosition)
    {
        Vector2 aPosition = thePosition;
        if (TTGlobals.GetSettingLeftHanded())
        {
            // Left-handed mode mirrors x across the screen, so a touch at x 100 on a 1080 px wide
            // screen is treated as x 980.
            aPosition.x = Screen.width - aPosition.x;
        }
        return aPosition;
    }
}
