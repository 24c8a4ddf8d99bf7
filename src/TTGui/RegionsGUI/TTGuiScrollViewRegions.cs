/*
 * Passes pointer events on to the gesture handlers added with AddButton. OnPointerDown forwards
 * only to handlers whose rectangle contains the press position. OnPointerUp forwards to every one
 * of them, wherever the pointer is. The view itself is skipped if it was registered, and
 * ClearButtons empties the list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiScrollViewRegions : TTGuiGestureHandler
{
	private List<TTGuiGestureHandler> itsButtons = new List<TTGuiGestureHandler>();

	private void Start()
	{
		itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		base.OnPointerDown(theData);

		foreach (TTGuiGestureHandler aButton in itsButtons)
		{
			if (aButton != this)
			{
				if (RectTransformUtility.RectangleContainsScreenPoint(aButton.GetRectTransform(), theData.position))
				{
					aButton.OnPointerDown(theData);
				}
			}
		}
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		base.OnPointerUp(theData);
		foreach (TTGuiGestureHandler aButton in itsButtons)
		{
			if (aButton != this)
			{
				aButton.OnPointerUp(theData);
			}
		}
	}

	public void AddButton(TTGuiGestureHandler theButton)
	{
		itsButtons.Add(theButton);
	}

	public void ClearButtons()
	{
		itsButtons.Clear();
	}
}
