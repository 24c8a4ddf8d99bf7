/*
 * Paint inspector that feeds brush colour and size from its controls into TTData and mirrors
 * TTData's brush colour back into the colour chooser. UI events are hooked in KGFAwake, but TTData
 * is fetched in Start, so those handlers depend on Start having run first. Non-pro users get a
 * masked colour palette, and pro users get the full colour chooser with colour picking.
 * UpdateSimpleMode switches between the two at start and whenever the IsPro setting changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;






public class TTGuiPanelInspectorPaint : TTGuiControl
{

    public TTGuiBrushometer itsBrushometer;




    TTData itsData;

    public GameObject itsPanelLayerArea;
    public TTGuiColorPalette itsColorPalette;
	public TTGuiColorChooser itsColorChooser;

    public TTGuiButton itsButtonAim;
    public TTGuiButtonLongEvent itsButtonColorPick;
    public TTGuiButton itsButtonEraser;

    public RectTransform itsPanelColorArea;
    public RectTransform itsLineHorizontal1;
    public RectTransform itsLineHorizontal2;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        itsColorPalette.EventColorChanged += HandleEventColorPaletteColorChanged;

        itsBrushometer.EventBrushSizeChanged += HandleEventBrushSizeChanged;
        // Size changes from both the brushometer and the colour chooser arrive as relative
        // differences and go through the same clamping path.
        itsColorChooser.EventBrushSizeChanged += HandleEventBrushSizeChanged;
		itsColorChooser.EventColorChanged += HandleEventColorChooserColorChanged;

        itsButtonAim.EventPressed += HandleEventButtonAimPressed;
        itsButtonAim.EventReleased += HandleEventButtonAimReleased;

        itsButtonColorPick.EventPressed += HandleEventButtonColorPickPressed;
        itsButtonColorPick.EventReleased += HandleEventButtonColorPickReleased;
    }


    void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();

        itsData.EventBrushColorChanged += HandleEventBrushColorChanged;

        // The brush starts at 0.75 of its normalised range.
        SetBrushSize(0.75f);
    }


    public override void StartInternal()
    {
        base.StartInternal();
        UpdateSimpleMode();
    }





    void HandleEventButtonAimPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingStart();
    }


    void HandleEventButtonAimReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingEnd();
    }


    void HandleEventButtonColorPickPressed(TTGuiButton theButton, PointerEventData theData)
    {
        // Without pro, pressing does nothing, but releasing still calls SetColorPickingEnd.
        if (TTGlobals.GetIsPro())
        {
            itsData.SetColorPickingStart();
        }
    }


    void HandleEventButtonColorPickReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetColorPickingEnd();
    }
    
    void HandleEventColorPaletteColorChanged(Color theColor)
    {
        // Palette colours arrive as RGB while TTData stores HSLA, so they are converted and alpha
        // is forced to 1, making palette colours always opaque. Chooser colours are already HSLA
        // and are passed through unchanged.
        Color theHSLColor = KGFUtility.RGB_to_HSL(theColor);
        theHSLColor.a = 1f;
        itsData.SetBrushColorHSLA(theHSLColor);
    }


    void HandleEventColorChooserColorChanged(Color theColor)
    {
        itsData.SetBrushColorHSLA(theColor);
    }


    void HandleEventBrushSizeChanged(float theDifference)
    {
        // The difference is added to the current size. 0.75 plus 0.1 gives 0.85, and overshoots
        // are caught by the clamp in SetBrushSize.
        float theBrushSizeNormalized = itsData.GetBrushSizeNormalized() + theDifference;
        SetBrushSize(theBrushSizeNormalized);
    }



    void HandleEventBrushColorChanged()
    {
        // Keeps the chooser and its alpha indicator in step when the brush colour is changed
        // elsewhere, for example by colour picking.
        Color theHSLA = itsData.GetBrushColorHSLA(true);
        itsColorChooser.SetColorHSL(theHSLA, false);
        itsColorChooser.SetAlpha(theHSLA.a, false);  // to update indicator
    }




    public void SetBrushSize(float theBrushSize)
    {
        // The value is held between TTData's minimum and 1, so 1.2 becomes 1. TTData and the
        // brushometer both receive the clamped value, keeping them in agreement.
        theBrushSize = Mathf.Clamp(theBrushSize, itsData.GetBrushSizeMin(), 1);
        itsData.SetBrushSize(theBrushSize);
        itsBrushometer.SetSize(theBrushSize);
    }


    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        if (arg2 == TTSetting.IsPro)
        {
            UpdateSimpleMode();
        }
    }


    void UpdateSimpleMode()
    {
        Mask theMask = itsPanelColorArea.GetComponent<Mask>();
        // Non-pro mode masks the colour area, shows only the palette and presses its default
        // button so a palette colour is applied.
        if (!TTGlobals.GetIsPro())
        {
            theMask.enabled = true;
            itsColorPalette.gameObject.SetActive(true);
            itsColorChooser.gameObject.SetActive(false);
            itsColorChooser.CalculateScreenRect();
            itsColorPalette.GetComponent<TTGuiScrollView>().PressButtonDefault();
        }
        else
        {
            // Pro mode removes the mask, shows the chooser and resets the brush to a fixed HSLA
            // colour. The chooser then follows it through HandleEventBrushColorChanged.
            theMask.enabled = false;
            itsColorPalette.gameObject.SetActive(false);
            itsColorChooser.gameObject.SetActive(true);
            itsColorChooser.CalculateScreenRect();
            itsData.SetBrushColorHSLA(new Color(0f, 1f, 1f, 1f));
        }
    }
}
