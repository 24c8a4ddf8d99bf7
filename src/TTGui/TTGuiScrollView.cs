/*
 * Implements a wrapping scroll list of color buttons that is moved by dragging, flinging and
 * snapping. A press stores the start point and current position, and each drag recomputes a
 * normalized position from the pointer offset. Update samples drag positions while dragging, slows
 * a fling while autoscrolling and eases toward a row boundary while snapping. On release, the
 * sampled speed chooses between a fling and a snap, and a release that leaves the list at rest
 * selects the color button under the pointer. MoveControls turns the normalized position into
 * bottom insets for a main container and for optional copies one container height above and below
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class TTGuiScrollView : TTGuiControl
{
	/// <summary>
	/// States read by Update: eDrag records velocity samples, eAutoscrolling slows a fling,
	/// eSnapping eases toward itsSnapPosition, and eNone only repositions the containers.
	/// </summary>
	private enum eMode
	{
		eNone,
		eDrag,
		eAutoscrolling,
		eSnapping
	}

	public bool itsIsVertical = false;

	private Canvas itsCanvas;
	private RectTransform itsRectTransformContainer;
	private RectTransform itsRectTransformContainerTop;
	private RectTransform itsRectTransformContainerBottom;
	private int itsNumberOfColorButtonRowsPerContainer = 5;
	private Vector2 itsStartPositionMouse;
	/// <summary>
	/// Scroll offset as a fraction of the container height; MoveControls keeps it inside the open
	/// range -1 to 1.
	/// </summary>
	private float itsCurrentPosition;
	private float itsCurrentPositionOld;
	private float[] itsValidSnapPositions;
	/// <summary>
	/// Drag positions in screen pixels, with their Time.time stamps in itsListTime at the same
	/// index; Update caps both at five entries.
	/// </summary>
	private List<float> itsListPosition = new List<float>();
	private List<float> itsListTime = new List<float>();
	private TTGuiControl[] itsContainedControls;
	/// <summary>
	/// Fling speed in screen pixels per second; dividing it by itsControlSize turns it into
	/// normalized position per second.
	/// </summary>
	private float itsVelocity;
	private float itsControlSize;

	private eMode itsMode = eMode.eNone;

	private float itsSnappingDistance = .001f;

	private float itsSnapPosition;

	private float itsDragValue;

	private float itsDragPosition;

	/// <summary>
	/// Share of the current velocity that becomes the next frame's slowdown per second while
	/// autoscrolling.
	/// </summary>
	public float itsDrag = .1f;

	public TTGuiColorPalette itsColorPalette;

	public override void StartInternal()
	{
		base.StartInternal();
		itsCanvas = GetComponentInParent<Canvas>();

		itsRectTransformContainer = itsRectTransform.Find("Scrollview_Container").GetComponent<RectTransform>();

		Transform aContainerTopTransform = itsRectTransform.Find("Scrollview_ContainerTop");
		if (aContainerTopTransform != null)
		{
			itsRectTransformContainerTop = aContainerTopTransform.GetComponent<RectTransform>();
		}
		Transform aContainerBottomTransform = itsRectTransform.Find("Scrollview_ContainerBottom");
		if (aContainerBottomTransform != null)
		{
			itsRectTransformContainerBottom = aContainerBottomTransform.GetComponent<RectTransform>();
		}

		itsContainedControls = gameObject.GetComponentsInChildren<TTGuiButtonColor>();
		// Integer division takes nine buttons per row, so 45 buttons give five rows.
		itsNumberOfColorButtonRowsPerContainer = itsContainedControls.Length / 9;
		CalculateValidSnapPositions();

		Vector3[] aWorldCorners = new Vector3[4];
		itsRectTransformContainer.GetWorldCorners(aWorldCorners);
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the width comes
		// from corners 2 and 0 and the height from corners 1 and 3, in screen pixels with no
		// camera.
		if (itsIsVertical == false)
		{
			Vector3 aScreenPoint = RectTransformUtility.WorldToScreenPoint(null, aWorldCorners[0]);
			Vector3 aScreenPointOpposite = RectTransformUtility.WorldToScreenPoint(null, aWorldCorners[2]);

			itsControlSize = aScreenPointOpposite.x - aScreenPoint.x;
		}
		else
		{
			Vector3 aScreenPoint = RectTransformUtility.WorldToScreenPoint(null, aWorldCorners[1]);
			Vector3 aScreenPointOpposite = RectTransformUtility.WorldToScreenPoint(null, aWorldCorners[3]);

			itsControlSize = aScreenPoint.y - aScreenPointOpposite.y;
		}

		// Starts at the negated overflow fraction: a container 1000 units high in a view 200 units
		// high gives -0.8.
		itsCurrentPosition = -(itsRectTransformContainer.sizeDelta.y - itsRectTransform.sizeDelta.y) / itsRectTransformContainer.sizeDelta.y;
		MoveControls();
	}

	private void CalculateValidSnapPositions()
	{//there are 5 buttons in the scroll container -> defined by itsNumberOfColorButtonRowsPerContainer 
		// so valid snap positions are 0, 0.2, 0.4, 0.6, 0.8, 1
		itsValidSnapPositions = new float[itsNumberOfColorButtonRowsPerContainer + 1];
		float aOldDifference = 1f / itsNumberOfColorButtonRowsPerContainer;
		for (int i = 0; i < itsValidSnapPositions.Length; i++)
		{
			itsValidSnapPositions[i] = i * aOldDifference;
		}
	}

	/// <summary>
	/// Picks the snap point nearest the unsigned position, accepting only points closer than one
	/// row step and falling back to index 0, then restores the sign. With five rows, -0.33 lies
	/// 0.07 from 0.4, so the result is -0.4.
	/// </summary>
	private float FindNextValidSnapPosition()
	{
		float aOldDifference = 1f / itsNumberOfColorButtonRowsPerContainer;
		int aIndex = 0;
		float aCurrentPositionUnsigned = Mathf.Abs(itsCurrentPosition);
		for (int i = 0; i < itsValidSnapPositions.Length; i++)
		{
			float aPosition = Mathf.Abs(itsValidSnapPositions[i] - aCurrentPositionUnsigned);
			if (aPosition < aOldDifference)//find snap position that the scrool position is most close to
			{
				aOldDifference = aPosition;
				aIndex = i;
			}
		}
		float aSnapPosition = 0;
		if (itsCurrentPosition < 0)
		{
			aSnapPosition = -1 * itsValidSnapPositions[aIndex];
		}
		else
		{
			aSnapPosition = itsValidSnapPositions[aIndex];
		}
		return aSnapPosition;
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		// Only one pointer is tracked at a time; further touches are ignored until that pointer is
		// released.
		if (itsPointerIDs.Count != 0)
		{
			return;
		}
		base.OnPointerDown(theData);

		ClearVelocity();

		itsCurrentPositionOld = itsCurrentPosition;
		itsStartPositionMouse = theData.position;
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		if (itsPointerIDs.Contains(theData.pointerId) == false)
		{
			return;
		}
		base.OnPointerUp(theData);

		// Speed is clamped to three container sizes per second; above one container size per
		// second the list flings, and anything slower snaps.
		CalculateVelocity(itsControlSize * 3);

		if (Mathf.Abs(itsVelocity) > itsControlSize)
		{
			SetMode(eMode.eAutoscrolling);
		}
		else// dont autoscroll, snap to nearest row
		{
			itsSnapPosition = FindNextValidSnapPosition();
			if (Mathf.Abs(itsSnapPosition - itsCurrentPosition) < itsSnappingDistance)//if to close to nearest row, dont scroll
			{
				SetMode(eMode.eNone);
			}
			else
			{
				SetMode(eMode.eSnapping);
			}
		}

        // A release that ends at rest, with no fling and no visible snap, counts as a tap and
        // selects the button under the pointer.
        if (itsMode == eMode.eNone && itsContainedControls.Length != 0 && itsContainedControls[0] as TTGuiButtonColor != null)
		{
			HandleColorButtons(theData);
		}
	}

	public void PressButtonDefault()
	{
		if (itsContainedControls != null)
		{
			// Selects the contained color button at index 1, without pointer data.
			PressButton((TTGuiButtonColor)itsContainedControls[1], null);
        }
	}

	private void PressButton(TTGuiButtonColor theButton, PointerEventData theData)
	{
		theButton.Press(theData);
		// Every other contained button with the same color is set to toggled as well.
		foreach (TTGuiButtonColor aButton in itsContainedControls)
		{
			if (aButton.GetColor() == theButton.GetColor() && aButton != theButton)
			{
				aButton.SetToggled(true);
			}
		}
	}

	private void HandleColorButtons(PointerEventData theData)
	{
		TTGuiButtonColor aSelectedButton = null;
		foreach (TTGuiButtonColor aButton in itsContainedControls)
		{
			// Hit testing uses the canvas camera, and only the first button that contains the
			// point is pressed.
			if (RectTransformUtility.RectangleContainsScreenPoint(aButton.GetComponent<RectTransform>(), theData.position, itsCanvas.worldCamera))
			{
				aSelectedButton = aButton;
				break;
			}
		}
		if (aSelectedButton != null)
		{
			PressButton(aSelectedButton, null);
		}
	}

	public override void OnDrag(PointerEventData theData)
	{
		if (itsPointerIDs.Contains(theData.pointerId) == false)
		{
			return;
		}
		base.OnDrag(theData);

		// Each drag event switches to eDrag, so Update collects velocity samples until the pointer
		// is released.
		SetMode(eMode.eDrag);
		CalculateNormalizedValue(theData.position);

		//save position for drag & snap function
		itsDragPosition = theData.position.y;
	}

	private void CalculateNormalizedValue(Vector2 thePosition)
	{
		// The result is one minus the pointer offset in container sizes, plus the position at
		// pointer down: a 100 px move on a 500 px container starting from -0.8 gives 1 - 0.2 - 0.8
		// = 0.
		if (itsIsVertical == false)
		{
			itsCurrentPosition = 1 - (thePosition.x - itsStartPositionMouse.x) / itsControlSize;
			itsCurrentPosition += itsCurrentPositionOld;
		}
		else
		{
			itsCurrentPosition = 1 - (thePosition.y - itsStartPositionMouse.y) / itsControlSize;
			itsCurrentPosition += itsCurrentPositionOld;
		}
		MoveControls();
	}

	private void ClearVelocity()
	{
		itsListPosition.Clear();
		itsListTime.Clear();
		itsVelocity = 0;
		itsDragPosition = 0;
	}

	/// <summary>
	/// Averages the per-step speed over the drag samples and clamps it to theMaxVelocity. With
	/// fewer than two samples, or no adjacent pair that is above 0.1, the velocity is zero and the
	/// mode returns to eNone.
	/// </summary>
	private void CalculateVelocity(float theMaxVelocity)
	{
		if (itsListPosition.Count < 2)
		{
			itsVelocity = 0;
			SetMode(eMode.eNone);
			return;
		}
		
		//first check if values from position/time list are valid/not 0
		bool aHasValidValues = false;
		for (int i = 0; i < itsListPosition.Count - 1; i++)
		{
			float aPosition1 = (float)itsListPosition[i];
			float aPosition2 = (float)itsListPosition[i + 1];
			if (aPosition1 > .1f && aPosition2 > .1f)
			{
				aHasValidValues = true;
				break;
			}
		}
		if (aHasValidValues == false)
		{
			itsVelocity = 0;
			SetMode(eMode.eNone);
			return;
		}
		
		//calculate velocity
		List<float> aListVelocities = new List<float>();
		for (int i = 0; i < itsListPosition.Count - 1; i++)
		{
			float aPosition1 = (float)itsListPosition[i];
			if (aPosition1 < .1f)//dont use values that are 0, this is garbage the event system sometimes generates
			{
				continue;
			}
			float aPosition2 = (float)itsListPosition[i + 1];
			float aDistance = aPosition2 - aPosition1;
			float aTime1 = (float)itsListTime[i];
			float aTime2 = (float)itsListTime[i + 1];
			float aTime = aTime2 - aTime1;
			aListVelocities.Add(aDistance / aTime);
		}

		//calculate average velocity
		float aSumVelocity = 0;
		foreach (float aVelocity in aListVelocities)
		{
			aSumVelocity += aVelocity;
		}
		// Example: samples 300, 320 and 350 at 0.00, 0.02 and 0.04 s give 1000 and 1500 px/s,
		// which average to 1250.
		itsVelocity = aSumVelocity / aListVelocities.Count;

		if (Mathf.Abs(itsVelocity) > theMaxVelocity)
		{
			if (itsVelocity < 0)
			{
				itsVelocity = -theMaxVelocity;
			}
			else
			{
				itsVelocity = theMaxVelocity;
			}
		}
	}

	public void SnapImmediately()
	{
		itsSnapPosition = FindNextValidSnapPosition();
		ClearVelocity();
		itsCurrentPosition = itsSnapPosition;
		SetMode(eMode.eNone);
	}

	private void Update()
	{
		if (itsMode == eMode.eAutoscrolling)
		{
			// The position moves against the velocity. The slowdown applied in this frame was
			// computed in the previous frame from itsDrag. Below a tenth of a container size per
			// second, snapping takes over.
			itsCurrentPosition -= itsVelocity * Time.deltaTime / itsControlSize;
			itsVelocity -= itsDragValue * Time.deltaTime;
			itsDragValue = itsVelocity * itsDrag;
			if (Mathf.Abs(itsVelocity) < itsControlSize / 10)
			{
				itsSnapPosition = FindNextValidSnapPosition();
				SetMode(eMode.eSnapping);
				ClearVelocity();
			}
		}
		else if (itsMode == eMode.eSnapping)
		{
			// A lerp factor of deltaTime*10 closes a share of the gap each frame; within
			// itsSnappingDistance, SnapImmediately lands exactly on the target and clears the
			// samples.
			itsCurrentPosition = Mathf.Lerp(itsCurrentPosition, itsSnapPosition, Time.deltaTime * 10);
			if (Mathf.Abs(itsSnapPosition - itsCurrentPosition) < itsSnappingDistance)
			{
				SnapImmediately();
			}
		}
		else if (itsMode == eMode.eDrag)
		{
			// Removing before adding keeps at most five samples, one per frame while dragging.
			if (itsListPosition.Count > 4)
			{
				itsListPosition.RemoveAt(0);
				itsListTime.RemoveAt(0);
			}
			itsListPosition.Add(itsDragPosition);
			itsListTime.Add(Time.time);
		}
		MoveControls();
	}

	private void SetMode(eMode theMode)
	{
		itsMode = theMode;
	}

	private void MoveControls()
	{
		//newer modulo than 1, otherwiese container for snapping will be in the middle instead of on the top
		if (itsCurrentPosition >= 1)
		{
			// The C# % operator keeps the sign of the dividend, so 1.3 becomes 0.3 and -1.2
			// becomes -0.2.
			itsCurrentPosition %= 1;
		}
		else if (itsCurrentPosition <= -1)
		{
			itsCurrentPosition %= 1;
		}

		if (itsRectTransformContainer != null)
		{
			// The main container sits its height times the position above the parent's bottom
			// edge, and the optional top and bottom copies sit one full height above and below it.
			itsRectTransformContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsRectTransformContainer.sizeDelta.y * itsCurrentPosition, itsRectTransformContainer.sizeDelta.y);
		}
		if (itsRectTransformContainerTop != null)
		{
			itsRectTransformContainerTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsRectTransformContainer.sizeDelta.y * (itsCurrentPosition + 1), itsRectTransformContainer.sizeDelta.y);
		}
		if (itsRectTransformContainerBottom != null)
		{
			itsRectTransformContainerBottom.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsRectTransformContainer.sizeDelta.y * (itsCurrentPosition - 1), itsRectTransformContainer.sizeDelta.y);
		}
	}
}
