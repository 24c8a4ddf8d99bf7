/*
 * Multi-bar slider whose drag response depends on pointer speed. Each movement since the last
 * pointer position is taken as a fraction of the slider size scaled by sensitivity, passed through
 * itsCurve and added to the running position. The curve gets the absolute step and the sign is put
 * back afterwards, so the curve shapes moves the same way in both directions.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiSliderMultiSpeedDependent : TTGuiSliderMulti
{
    public AnimationCurve   itsCurve;

    float   itsPositionXLast;
    float   itsPositionYLast;

    public override void    OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        // Seeds the last position with the press point so the first drag step is measured from
        // there.
        itsPositionXLast = itsStartPositionX;
        itsPositionYLast = itsStartPositionY;
    }

    protected override Vector2  CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
    {
        float   tSensitivity  = itsSensitivity;

        float   tValue1 = (thePosition.x - itsPositionXLast) / (itsWidth / tSensitivity);
        float   tValue2 = itsCurve.Evaluate(Mathf.Abs(tValue1));
        float   tSign = 1f;
        if (tValue1 < 0f)
            tSign = -1f;
        tValue2 *= tSign;

        itsPositionXLast     = thePosition.x;
        itsCurrentPositionX += tValue2;

        float   tValue3 = (thePosition.y - itsPositionYLast) / (itsHeight / tSensitivity);
        float   tValue4 = itsCurve.Evaluate(Mathf.Abs(tValue3));
        tSign = 1f;
        if (tValue3 < 0f)
            tSign = -1f;
        tValue4 *= tSign;

        itsPositionYLast     = thePosition.y;
        itsCurrentPositionY += tValue4;

        return (new Vector2(itsCurrentPositionX, itsCurrentPositionY));
    }
}
