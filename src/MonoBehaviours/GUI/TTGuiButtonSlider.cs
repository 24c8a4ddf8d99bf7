/*
 * Forwards pointer down, up and drag to a linked slider control after the button's own handling,
 * so dragging the button drives the slider. Any lock owner makes the slider non-interactive, and
 * null restores it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiButtonSlider : TTGuiButton
{
    public TTGuiControl itsSlider;

    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        itsSlider.OnPointerDown(theData);
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);
        itsSlider.OnPointerUp(theData);
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);
        itsSlider.OnDrag(theData);
    }

    public override void SetLocked(TTGuiControl theControl)
    {
        base.SetLocked(theControl);
        itsSlider.SetInteractable(theControl == null);
    }
}
