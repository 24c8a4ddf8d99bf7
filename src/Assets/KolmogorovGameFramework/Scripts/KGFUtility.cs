/*
 * Converts colours between RGB and HSL with the usual hexcone formulas, and HSL_to_RGB works out
 * each channel with HueToChannel from the hue shifted by a third. The other helpers copy an
 * enumerable, set one position axis on a transform, push a scale or layer down a whole hierarchy,
 * or reset a local transform.
 */
using System.Collections.Generic;
using UnityEngine;

// Colour and transform helpers of the framework; the transform ones are called both as
// KGFUtility.X(theTransform, ...) and as extension methods.
// Colours in HSL carry hue, saturation, lightness and alpha in r, g, b and a, each in [0,1].
public static class KGFUtility
{
    public static Color HSL_to_RGB(Color theColorHSLA)
    {
        // The hue is wrapped into [0,1), so 1.25 gives 0.25, and -0.25 gives 0.75 because % keeps
        // the sign.
        float aHue = theColorHSLA.r % 1f;
        if (aHue < 0f)
        {
            aHue += 1f;
        }
        float aSaturation = theColorHSLA.g;
        float aLightness = theColorHSLA.b;

        if (aSaturation <= 0f)
        {
            return new Color(aLightness, aLightness, aLightness, theColorHSLA.a);
        }

        // q is the largest channel value and p = 2L - q the smallest, so for S 1 and L 0.5, q is 1
        // and p is 0.
        float aQ = aLightness < 0.5f ? aLightness * (1f + aSaturation) : aLightness + aSaturation - aLightness * aSaturation;
        float aP = 2f * aLightness - aQ;

        // Red, green and blue sample hue + 1/3, hue and hue - 1/3, so hue 0 with S 1 and L 0.5
        // gives 1, 0 and 0, which is pure red.
        return new Color(HueToChannel(aP, aQ, aHue + 1f / 3f),
                         HueToChannel(aP, aQ, aHue),
                         HueToChannel(aP, aQ, aHue - 1f / 3f),
                         theColorHSLA.a);
    }

    public static Color RGB_to_HSL(Color theColorRGBA)
    {
        float aMax = Mathf.Max(Mathf.Max(theColorRGBA.r, theColorRGBA.g), theColorRGBA.b);
        float aMin = Mathf.Min(Mathf.Min(theColorRGBA.r, theColorRGBA.g), theColorRGBA.b);
        float aDelta = aMax - aMin;
        float aLightness = (aMax + aMin) / 2f;
        float aHue = 0f;
        float aSaturation = 0f;

        // When all three channels are equal the colour is grey, and hue and saturation stay 0.
        if (aDelta > 0f)
        {
            aSaturation = aLightness < 0.5f ? aDelta / (aMax + aMin) : aDelta / (2f - aMax - aMin);

            // The largest channel picks the sector, with red first on a tie. Pure green (0,1,0)
            // gives 0 + 2 = 2, which divided by 6 makes hue 1/3, with L 0.5 and S 1.
            if (aMax == theColorRGBA.r)
            {
                aHue = (theColorRGBA.g - theColorRGBA.b) / aDelta;
                if (aHue < 0f)
                {
                    aHue += 6f;
                }
            }
            else if (aMax == theColorRGBA.g)
            {
                aHue = (theColorRGBA.b - theColorRGBA.r) / aDelta + 2f;
            }
            else
            {
                aHue = (theColorRGBA.r - theColorRGBA.g) / aDelta + 4f;
            }
            aHue /= 6f;
        }

        return new Color(aHue, aSaturation, aLightness, theColorRGBA.a);
    }

    private static float HueToChannel(float theP, float theQ, float theHue)
    {
        // The shifted hue from HSL_to_RGB lies in [-1/3, 4/3), so one wrap brings it back into
        // [0,1].
        if (theHue < 0f)
        {
            theHue += 1f;
        }
        if (theHue > 1f)
        {
            theHue -= 1f;
        }

        // The channel climbs from p to q over the first sixth, holds q up to one half, falls back
        // to p by two thirds and stays at p after that.
        if (theHue < 1f / 6f)
        {
            return theP + (theQ - theP) * 6f * theHue;
        }
        if (theHue < 0.5f)
        {
            return theQ;
        }
        if (theHue < 2f / 3f)
        {
            return theP + (theQ - theP) * (2f / 3f - theHue) * 6f;
        }
        return theP;
    }

    public static List<T> ToDynList<T>(this IEnumerable<T> theEnumerable)
    {
        return new List<T>(theEnumerable);
    }

    public static void SetLPZ(this Transform theTransform, float theZ)
    {
        Vector3 aPosition = theTransform.localPosition;
        aPosition.z = theZ;
        theTransform.localPosition = aPosition;
    }

    public static void SetPX(this Transform theTransform, float theX)
    {
        Vector3 aPosition = theTransform.position;
        aPosition.x = theX;
        theTransform.position = aPosition;
    }

    public static void SetPY(this Transform theTransform, float theY)
    {
        Vector3 aPosition = theTransform.position;
        aPosition.y = theY;
        theTransform.position = aPosition;
    }

    /// <summary>
    /// Every descendant gets the same localScale rather than one multiplied down the chain.
    /// </summary>
    public static void SetScaleRecursively(this Transform theTransform, Vector3 theScale)
    {
        theTransform.localScale = theScale;
        for (int i = 0; i < theTransform.childCount; i++)
        {
            SetScaleRecursively(theTransform.GetChild(i), theScale);
        }
    }

    public static void SetLayerRecursively(this GameObject theGameObject, int theLayer)
    {
        theGameObject.layer = theLayer;
        for (int i = 0; i < theGameObject.transform.childCount; i++)
        {
            SetLayerRecursively(theGameObject.transform.GetChild(i).gameObject, theLayer);
        }
    }

    public static void ResetLocal(this Transform theTransform)
    {
        theTransform.localPosition = Vector3.zero;
        theTransform.localRotation = Quaternion.identity;
        theTransform.localScale = Vector3.one;
    }
}
