/*
 * Outlines the brush preview with a ring. The ring's offsets shrink or grow inversely with the
 * preview's scale, and the ring fades out as the brush color gets light and opaque.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTGuiBrushometerRing: KGFObject {

    public TTGuiBrushometer itsBrushometer;

    RectTransform itsRectTransform;
    Image itsImage;

    public float itsRingPixelWidth;

    void Start()
    {
        itsRectTransform = GetComponent<RectTransform>();
        itsImage = GetComponent<Image>();
    }

    void Update()
    {
        float aLightness = itsBrushometer.GetColorBrushHSLA().b;
        float aBrushScale = itsBrushometer.itsScaleTransform.localScale.x;

        // Offsets are divided by the brush scale, so a ring width of 4 at scale 0.5 becomes 8.
        float itsRingWidthForBrushScale = itsRingPixelWidth / aBrushScale;

        itsRectTransform.offsetMin = new Vector2(-itsRingWidthForBrushScale, -itsRingWidthForBrushScale);
        itsRectTransform.offsetMax = new Vector2(itsRingWidthForBrushScale, itsRingWidthForBrushScale);

        // A lightness-times-alpha product of 0 gives full alpha, 0.25 gives 0, and anything higher
        // gives negative alpha, which shows nothing.
        float aAlpha = Mathf.Lerp(1, -3, aLightness * itsBrushometer.GetColorBrushHSLA().a);
        itsImage.color = new Color(1, 1, 1, aAlpha);
    }
}
