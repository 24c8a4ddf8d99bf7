/*
 * Stores the latest touch pressure for each finger id, scaled to 0..1 by that touch's maximum
 * possible pressure, and reads it back through the editable itsCurve. UpdateMethod must be called
 * by the owner to refresh these values.
 */
using System.Collections.Generic;
using UnityEngine;

public class TTInputPressure : KGFObject
{
	public AnimationCurve itsCurve;

    void Start()
    {
        
    }
    private Dictionary<int,float> itsFingerPreassure = new Dictionary<int, float>();


    public void UpdateMethod()
    {
        foreach (Touch theTouch in Input.touches)
        {
            float theMaxPossiblePressure = theTouch.maximumPossiblePressure;
            float theTouchPressure = theTouch.pressure/theMaxPossiblePressure;
            itsFingerPreassure[theTouch.fingerId] = theTouchPressure;
        }
    }

    public float GetPreassureForFinger(int theFingerID)
    {
        if(itsFingerPreassure.ContainsKey(theFingerID))
        {
            return itsCurve.Evaluate(itsFingerPreassure[theFingerID]);
        }

        // A finger id that has never been recorded gets 1 directly, without passing through the
        // curve.
        return 1f;
    }
}
