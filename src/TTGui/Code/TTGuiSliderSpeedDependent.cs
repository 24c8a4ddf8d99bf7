/*
 * Single slider whose drag response depends on pointer speed. Each step since the last pointer
 * position is taken as a fraction of the slider size scaled by sensitivity. The step is shaped by
 * itsCurve by its size, gets its sign back and is added to the running position. X and Y follow
 * their own wrap styles: a clamped axis stays within 0 to 1, a repeating X wraps over 0 to 8, and
 * a repeating Y wraps over 0 to 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiSliderSpeedDependent : TTGuiSlider
{
	public AnimationCurve   itsCurve;

    float   itsPositionXLast;
    float   itsPositionYLast;

    Vector3 iconPosition;
    Vector3 iconPositionIncButtonLabel;

    protected override void KGFAwake()
    {
        base.KGFAwake();
        // Records the icon's anchored position and a copy of it 15 units higher.
        iconPosition = itsIconImage.GetComponent<RectTransform>().anchoredPosition;
        iconPositionIncButtonLabel = iconPosition;
        iconPositionIncButtonLabel.y += 15;
    }

    public override void    OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        itsPositionXLast = itsStartPositionX;
        itsPositionYLast = itsStartPositionY;
    }

    protected override Vector2  CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
    {
        float   tSensitivity  = itsSensitivity;

        float  tValue1           = (thePosition.x - itsPositionXLast) / (itsWidth / tSensitivity);
        float   tValue2           = itsCurve.Evaluate(Mathf.Abs(tValue1));
        float   tSign = 1f;
        if (tValue1 < 0f)
            tSign = -1f;
        tValue2 *= tSign;

        itsPositionXLast     = thePosition.x;
        itsCurrentPositionX += tValue2;
        
        if(theWrapStyleX == eWrapStyle.eClamp)
        {
            itsCurrentPositionX = Mathf.Clamp(itsCurrentPositionX, 0f, 1f);
        }
        else if(theWrapStyleX == eWrapStyle.eRepeat)
        {
            if (itsCurrentPositionX < 0f)
                itsCurrentPositionX = 8f + itsCurrentPositionX;
            else if (itsCurrentPositionX > 8f)
                itsCurrentPositionX -= 8f;
        }

        float   tValue3           = (thePosition.y - itsPositionYLast) / (itsHeight / tSensitivity);
        float   tValue4           = itsCurve.Evaluate(Mathf.Abs(tValue3));
        tSign = 1f;
        if (tValue3 < 0f)
            tSign = -1f;
        tValue4 *= tSign;

        itsPositionYLast     = thePosition.y;
        itsCurrentPositionY += tValue4;

        if (theWrapStyleY == eWrapStyle.eClamp)
        {
            itsCurrentPositionY = Mathf.Clamp(itsCurrentPositionY, 0f, 1f);
        }
        else if(theWrapStyleY == eWrapStyle.eRepeat)
        {
            // In C# the % operator keeps the sign, so -0.25 stays -0.25 here and then turns into
            // 0.75.
            itsCurrentPositionY = itsCurrentPositionY % 1f;
            if (itsCurrentPositionY < 0f)
                itsCurrentPositionY = 1f + itsCurrentPositionY;
        }

        return (new Vector2(itsCurrentPositionX, itsCurrentPositionY));
    }
}
