/*
 * Extends the slider so that one drag moves several bars at once. Each bar is keyed by a Guid and
 * has its own normalized value from 0 to 1. InitValue adds a bar by cloning the hidden template
 * control into the slider, and later calls for the same key only set its value. SetValueInternal
 * turns each change of the base slider value into a delta that it adds to every bar. Bars are
 * drawn by moving their anchors and share out the template's alpha. GetValue maps a bar's value
 * back into the output range, and RemoveAllValues destroys every bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiSliderMulti : TTGuiSlider
{
    /// <summary>
    /// Kept so that bars created later by InitValue get the same image visibility.
    /// </summary>
    bool                            itsHideSliderImages = false;

    Dictionary<Guid, float>         itsValues             = new Dictionary<Guid, float>();
    /// <summary>
    /// Holds the normalized value each key had when first added; InitValue does not change it for
    /// existing keys.
    /// </summary>
    Dictionary<Guid, float>         itsValuesStart        = new Dictionary<Guid, float>();
    Dictionary<Guid, RectTransform> itsRectTransformSliders = new Dictionary<Guid, RectTransform>();
    Dictionary<Guid, TTGuiControl>  itsRectTransformSliderControls = new Dictionary<Guid, TTGuiControl>();

    public override void    StartInternal()
    {
        base.StartInternal();

        // The template is only cloned by InitValue and is never shown itself.
        itsRectTransformSliderControl.gameObject.SetActive(false);
    }

    public override void    SetHideSliderImage(bool theHide)
    {
        itsHideSliderImages = theHide;

        foreach (TTGuiControl tGui in itsRectTransformSliderControls.Values)
        {
            tGui.GetComponent<Image>().enabled = !itsHideSliderImages;
        }
    }

    public float    GetValue(Guid theIndex)
    {
        if (itsValues.ContainsKey(theIndex))
        {
            // Example: with an output range of 10 to 20 and a stored 0.25, this returns 12.5.
            return Mathf.Lerp(itsOutputValueMin, itsOutputValueMax, itsValues[theIndex]);
        }
        else
        {
            // An unknown key logs a message and returns 0 instead of throwing.
            Debug.Log("No value for index: " + theIndex.ToString());

            return 0f;
        }
    }

    public override void    SetColorContentNormal()
    {
        base.SetColorContentNormal();

        SetColorRectTransformsNormal();
    }

    public override void    SetColorContentPressed()
    {
        base.SetColorContentPressed();

        SetColorRectTransformsPressed();
    }

    public override void    DoOnPointerDown(PointerEventData theData)
    {
        if (GetInteractable())
        {
            // A press only calls Reset with the touch position, and only while the slider is
            // interactable; bar values change later through SetValueInternal.
            Reset(theData.position);
        }
    }

    void    SetColorRectTransformsPressed()
    {
        foreach (TTGuiControl itsGui in itsRectTransformSliderControls.Values)
            itsGui.SetColorPressed();
    }

    void    SetColorRectTransformsNormal()
    {
        foreach (TTGuiControl itsGui in itsRectTransformSliderControls.Values)
            itsGui.SetColorNormal();
    }

    void    SetColorRectTransformsDisabled()
    {
        foreach (TTGuiControl itsGui in itsRectTransformSliderControls.Values)
            itsGui.SetColorDisabled();
    }

    protected override void SetValueInternal(float theValue, bool theSendEvent) 
    {
        itsValue          = theValue;
        // Only the change since the last call is applied, so each bar keeps its own offset.
        // Example: bars at 0.2 and 0.7 with a delta of 0.4 become 0.6 and 1.0, which sets tHitMax.
        float   tDiff     = itsValue - itsValueOld;
        itsValueOld       = itsValue;
        bool    tHitMax   = false;
        bool    tHitMin   = false;

        // The keys are copied to an array so the loop can write into itsValues while walking them.
        Guid[] tIndices = new Guid[itsValues.Keys.Count];
        itsValues.Keys.CopyTo(tIndices, 0);

        for (int i = 0; i < tIndices.Length; i++)
        {
            Guid    tIndex  = tIndices[i];
            itsValues[tIndex] += tDiff;
            // A bar held at an end loses the rest of the delta, so bars that hit 0 or 1 bunch
            // together there.
            itsValues[tIndex]  = Mathf.Clamp(itsValues[tIndex], 0f, 1f);

            if (itsValues[tIndex] == 1f)
                tHitMax = true;
            else if (itsValues[tIndex] == 0f)
                tHitMin = true;

            UpdateGraphicsRepresentation(tIndex, itsValues[tIndex]);
        }

        // A bar at exactly 1 sets only tHitMax and a bar at 0 sets only tHitMin; both flags go to
        // AdaptLines.
        AdaptLines(tHitMax, tHitMin);

        if (EventValueChanged != null && theSendEvent)
        {
            EventValueChanged();
        }
    }

    public void InitValue(Guid theIndex, float theValue)
    {
        // The input is in output units and is stored normalized. Example: a range of 0 to 200 and
        // an input of 50 give 0.25. Mathf.InverseLerp clamps, so inputs outside the range store 0
        // or 1.
        float   tValue = Mathf.InverseLerp(itsOutputValueMin, itsOutputValueMax, theValue);

        if (itsValues.ContainsKey(theIndex))
        {
            // An existing key only gets the new value; no bar is created and its start value stays
            // as it was.
            itsValues[theIndex]   = tValue;
        }
        else
        {
            itsValues.Add(theIndex, tValue);
            itsValuesStart.Add(theIndex, tValue);

            // When a finger is added to the slider these are run
            GameObject              tGO         = Instantiate(itsRectTransformSliderControl.gameObject) as GameObject;
            RectTransform           tRT         = tGO.GetComponent<RectTransform>();
            TTGuiControl            tRTControl  = tGO.GetComponent<TTGuiControl>();
            
            tGO.SetActive(true);

            tGO.name = "Panel_Slider" + theIndex.ToString();
            itsRectTransformSliderControls.Add(theIndex, tRTControl);
            tRTControl.GetComponent<Image>().enabled = !itsHideSliderImages;

            // Passing false keeps the clone's local layout instead of keeping its world position.
            tRT.SetParent(itsRectTransform, false);
            itsRectTransformSliders.Add(theIndex, tRT);
        }

        UpdateGraphicsRepresentation(theIndex, tValue);
        // Run after every call because each bar's alpha depends on how many bars exist.
        UpdateSliderColors();
    }

    public void UpdateGraphicsRepresentation(Guid theIndex, float theValue)
    {
        // Anchors are in 0 to 1 units of the parent, so the value marks the bar's end. In center
        // mode the bar spans from the middle to the value: 0.8 spans 0.5 to 0.8, and 0.3 spans 0.3
        // to 0.5. Otherwise only the end anchor moves, and the start stays where the template put
        // it.
        if (itsIsVertical == false)
        {
            if (itsIsCenterSlider == true) 
            {
                if (theValue > 0.5f)
                {
                    itsRectTransformSliders[theIndex].anchorMin = new Vector2(0.5f, itsRectTransformSliders[theIndex].anchorMin.y);
                    itsRectTransformSliders[theIndex].anchorMax = new Vector2(theValue, itsRectTransformSliders[theIndex].anchorMax.y);
                }
                else
                {
                    itsRectTransformSliders[theIndex].anchorMin = new Vector2(theValue, itsRectTransformSliders[theIndex].anchorMin.y);
                    itsRectTransformSliders[theIndex].anchorMax = new Vector2(0.5f, itsRectTransformSliders[theIndex].anchorMax.y);
                }
            }
            else
            {
                itsRectTransformSliders[theIndex].anchorMax = new Vector2(theValue, itsRectTransformSliders[theIndex].anchorMax.y);
            }
        }
        else
        {
            if (itsIsCenterSlider == true) 
            {
                if (theValue > 0.5f)
                {
                    itsRectTransformSliders[theIndex].anchorMin = new Vector2(itsRectTransformSliders[theIndex].anchorMin.x, 0.5f);
                    itsRectTransformSliders[theIndex].anchorMax = new Vector2(itsRectTransformSliders[theIndex].anchorMax.x, theValue);
                }
                else
                {
                    itsRectTransformSliders[theIndex].anchorMin = new Vector2(itsRectTransformSliders[theIndex].anchorMin.x, theValue);
                    itsRectTransformSliders[theIndex].anchorMax = new Vector2(itsRectTransformSliders[theIndex].anchorMax.x, 0.5f);
                }
            }
            else
            {
                itsRectTransformSliders[theIndex].anchorMax = new Vector2(itsRectTransformSliders[theIndex].anchorMax.x, theValue);
            }
        }
    }

    void UpdateSliderColors()
    {
        foreach (RectTransform tRT in itsRectTransformSliders.Values)
        {
            Image   tImage  = tRT.GetComponent<Image>();
            Color   tColor  = tImage.color;
            tColor.a        = 1f;

            if (itsRectTransformSliders.Count > 1)
            {
                // Example: with a normal style alpha of 0.9 and three bars, each bar gets an alpha
                // of 0.3; a single bar keeps alpha 1 whatever the style says.
                float tAlpha    = itsRectTransformSliderControl.GetComponent<TTGuiControl>().itsControlStyle.itsColorButtonNormal.a;
                tColor.a        = tAlpha / itsRectTransformSliders.Count;
            }

            tImage.color = tColor;
        }
    }

    /// <summary>
    /// Destroys every cloned bar and empties all four dictionaries; the template stays for the next
    /// InitValue.
    /// </summary>
    public void RemoveAllValues()
    {
        foreach (Guid tKey in itsRectTransformSliders.Keys)
        {
            Destroy(itsRectTransformSliders[tKey].gameObject);
        }

        itsValues.Clear();
        itsValuesStart.Clear();
        itsRectTransformSliders.Clear();
        itsRectTransformSliderControls.Clear();
    }

    /// <summary>
    /// Neither axis is clamped or wrapped here. The position is the drag offset since the press,
    /// scaled by sensitivity over the slider size, plus the position saved before. Example: a width
    /// of 400, a sensitivity of 2 and a 100 pixel drag move the position by 0.5.
    /// </summary>
    protected override Vector2  CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
    {
        float   tSensitivity  = itsSensitivity;
        itsCurrentPositionX  = ((thePosition.x - itsStartPositionX) / (itsWidth / tSensitivity));
        itsCurrentPositionX += itsCurrentPositionOldX;
        itsCurrentPositionY  = ((thePosition.y - itsStartPositionY) / (itsHeight / tSensitivity));
        itsCurrentPositionY += itsCurrentPositionOldY;

        return (new Vector2(itsCurrentPositionX, itsCurrentPositionY));
    }
}
