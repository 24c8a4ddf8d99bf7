/*
 * Forwards pointer events to the TTGuiSelectionFavouriteArea on the same object, passing positions
 * normalized to this control's space. Only one pointer is served at a time: a press while another
 * pointer is down is ignored, releases of untracked pointers are dropped, and drags are forwarded
 * only with exactly one pointer down.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiFavouriteArea : TTGuiButton
{
    private TTGuiSelectionFavouriteArea itsTTGuiSelectionFavouriteArea;

	private void Start()
	{
        // Fetches the component that every forwarded event relies on.
        itsTTGuiSelectionFavouriteArea = this.GetComponent<TTGuiSelectionFavouriteArea>();
	}


    public override void OnPointerDown(PointerEventData theData)
	{
        if(itsPointerIDs.Count != 0)
        {
            //Some other button is pressed
            return;
        }

		base.OnPointerDown(theData);
        Vector2 localCursor = GetNormalizedControlSpacePosition(theData.position);
        itsTTGuiSelectionFavouriteArea.OnPointerDown(theData, localCursor);
    }


    public override void OnPointerUp(PointerEventData theData)
	{
        if(!itsPointerIDs.Contains(theData.pointerId))
        {
            //Other event eventdata now pressed. this one is discarded!
            return;
        }

        base.OnPointerUp(theData);
        itsTTGuiSelectionFavouriteArea.OnPointerUp(theData);
	}


    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);

        itsTTGuiSelectionFavouriteArea.OnTap(theData);
    }


    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        if (GetPointerCount() == 1)
        {
            Vector2 localCursor = GetNormalizedControlSpacePosition(theData.position);
            itsTTGuiSelectionFavouriteArea.OnPointerDrag(theData, localCursor);
        }
    }
}
