/*
 * Vertical slider whose drag step depends on pointer speed and on the current layer's point count.
 * Each step is the vertical move since the last pointer event as a fraction of the height,
 * multiplied by 10 and shaped by itsCurve by its size with the sign kept. The step is then scaled
 * by sensitivity and divided by the number of point commands in the current layer, so layers with
 * more points move less per pixel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiSliderRewindSpeedDependent : TTGuiSlider
{
    public AnimationCurve   itsCurve;
    private float           itsPositionYLast;
    private TTSceneGraph    itsSceneGraph;
    private TTData          itsData;
    private TTDataStore     itsDataStore;

    public override void StartInternal()
    {
        base.StartInternal();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
    }

    public override void    OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        itsPositionYLast     = itsStartPositionY;
        // Starting from the slider's current value keeps the first drag from jumping.
        itsCurrentPositionY  = itsValue;
    }

    protected override Vector2  CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
    {
        float   tValue = (thePosition.y - itsPositionYLast) / itsHeight;
        tValue *= 10f;
        float   tValue2 = itsCurve.Evaluate(Mathf.Abs(tValue));
        float   tSign = 1f;
        if (tValue < 0f)
            tSign = -1f;
        tValue2 *= tSign;

        tValue2 *= itsSensitivity;

        TTSceneGraphLayer tal = itsSceneGraph.GetSceneGraphLayer(itsData.GetCurrentLayerID());
        if (tal != null)
        {
            int noOfPointsInLayer = itsDataStore.GetPointCommandsForLayer(tal.GetID()).Count;
            // Example: a curve result of 0.2 on a layer of 40 points adds 0.005; an empty or
            // missing layer leaves the step undivided.
            if (noOfPointsInLayer > 0)
                tValue2 /= noOfPointsInLayer;
        }

        itsPositionYLast = thePosition.y;
        itsCurrentPositionY += tValue2;

        if (theWrapStyleY == eWrapStyle.eClamp)
        {
            itsCurrentPositionY = Mathf.Clamp(itsCurrentPositionY, 0f, 1f);
        }
        else if(theWrapStyleY == eWrapStyle.eRepeat)
        {
            // In C# the % operator keeps the sign, so -0.2 stays -0.2 here and then wraps to 0.8.
            itsCurrentPositionY = itsCurrentPositionY % 1f;
            if (itsCurrentPositionY < 0f)
                itsCurrentPositionY = 1f + itsCurrentPositionY;
        }

        return (new Vector2(itsCurrentPositionX, itsCurrentPositionY));
    }
}
