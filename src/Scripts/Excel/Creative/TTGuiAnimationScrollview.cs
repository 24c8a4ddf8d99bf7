/*
 * Stops a ScrollRect from scrolling vertically while a gesture on it looks horizontal or uses
 * several fingers. Each pointer gets its own double exponential filter when it is pressed. During
 * drags the filter is fed that pointer's total drag delta, and it is dropped on release. Vertical
 * scrolling is switched back on only while the base control counts at most one pointer. A drag
 * whose filtered motion is more horizontal than vertical switches it off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiAnimationScrollview: TTGuiControl 
{
    ScrollRect itsScrollRect;

    /// <summary>
    /// Keyed by pointer id. OnDrag indexes this directly, so a drag needs the matching
    /// OnPointerDown to have added its entry.
    /// </summary>
    public Dictionary<int, DoubleExponentialFilterVector2> itsFilterDrag = new Dictionary<int, DoubleExponentialFilterVector2>();

    protected override void KGFAwake()
    {
        base.KGFAwake();

        itsScrollRect = GetComponent<ScrollRect>();
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        if (!itsFilterDrag.ContainsKey(theData.pointerId))
        {
            itsFilterDrag.Add(theData.pointerId, new DoubleExponentialFilterVector2(0.01f));
        }

        // Vertical scrolling is turned off first, then turned back on only when the base class's
        // pointer list holds exactly one id.
        itsScrollRect.vertical = false;
        if (itsPointerIDs.Count == 1)
        {
            itsScrollRect.vertical = true;
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        if (itsFilterDrag.ContainsKey(theData.pointerId))
        {
            itsFilterDrag.Remove(theData.pointerId);
        }
        itsScrollRect.vertical = false;
        if (itsPointerIDs.Count <= 1)
        {
            itsScrollRect.vertical = true;
        }

    }
    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        itsFilterDrag[theData.pointerId].observe(itsPointerTotalDeltas[theData.pointerId]);
        Vector2 aVelocity = itsFilterDrag[theData.pointerId].predict(0);

        //if move is horizontal, lock vertical move
        if (Mathf.Abs(aVelocity.x) > Mathf.Abs(aVelocity.y)) 
        {
                itsScrollRect.vertical = false;
        }
    }

}
