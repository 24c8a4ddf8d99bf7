using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiSliderFingerControl : TTGuiControl
{
	public TTGuiSlider itsSliderScratch;
	public TTGuiSlider itsSliderSpeed;
	public TTGuiSliderMulti itsSliderSpeedMulti;
	private List<int> itsTouchIDs = new List<int>();
	private PointerEventData itsFirstPointer;
	private PointerEventData itsSecondPointer;
	private PointerEventData itsSliderSpeedPointer;
	public UnityEngine.UI.Image itsImagePause;
	public UnityEngine.UI.Image ItsImagePlay;
	
	private bool itsIsPlaying;
	private float itsPressStartTime;
	private bool itsInteractable;
	
	public override void StartInternal ()
	{
        base.StartInternal();

		// The style is fetched first so that SetInteractable below can colour the icons.
		TTGuiSkinManager lSkinManager = KGFAccessor.GetObject<TTGuiSkinManager>();
		itsControlStyle = lSkinManager.GetControlStyle(itsControlType);

        // guarantees that buttons have their default color
        SetInteractable(false);

		// Starts in the not-playing state, showing the play icon.
		Play(false);
	}
	
	public override void OnPointerDown(PointerEventData theData)
	{
		base.OnPointerDown(theData);

		itsTouchIDs.Add(theData.pointerId);

		// The first finger drives the speed slider; a second finger drives the scratch slider.
		if(itsTouchIDs.Count == 1) {
			itsFirstPointer = theData;
			itsSliderSpeedPointer = itsFirstPointer;

			if(itsSliderSpeed.gameObject.activeInHierarchy) {
				itsSliderSpeed.OnPointerDown(itsSliderSpeedPointer);	
			} else {
				itsSliderSpeedMulti.OnPointerDown(itsSliderSpeedPointer);
			}
		} else if(itsTouchIDs.Count == 2) {
			itsSecondPointer = theData;
			// this cancels the drag state in the slider speed
			if(itsSliderSpeed.gameObject.activeInHierarchy) {
				itsSliderSpeed.OnPointerUp(itsSliderSpeedPointer);
			} else {
                itsSliderSpeedMulti.OnPointerUp(itsSliderSpeedPointer);
            }

			itsSliderScratch.OnPointerDown(itsSecondPointer);
		}
		
		// This time is recorded on every press.
		itsPressStartTime = Time.time;
	}
	
	public override void OnPointerUp(PointerEventData theData)
	{
		base.OnPointerUp(theData);
		itsTouchIDs.Remove(theData.pointerId);

		// The last finger lifted ends the speed drag.
		if(itsTouchIDs.Count == 0) {
			if(itsSliderSpeed.gameObject.activeInHierarchy) {
				itsSliderSpeed.OnPointerUp(itsSliderSpeedPointer);
			} else {
				itsSliderSpeedMulti.OnPointerUp(itsSliderSpeedPointer);
			}
		} else if(itsTouchIDs.Count == 1) {
			itsSliderScratch.OnPointerUp(itsSecondPointer);

			// What I need to do here is to see which pointer id is left in the itsTouchIDs list.
			// normally I can just compare theData with secondPointer, but if I press again, 
			// two new pointers get issued! So what I need to do is remember the first handle's
			// ID and see if that ID is getting released...
			if(theData.pointerId == itsFirstPointer.pointerId) {
				itsSliderSpeedPointer = itsSecondPointer;
				itsFirstPointer = itsSecondPointer;
				UnityEngine.Debug.Log("first pointer up: " +  theData.position.ToString() + "/" + itsSliderSpeedPointer.position.ToString());
			} else {
				itsSliderSpeedPointer = itsFirstPointer;
				UnityEngine.Debug.Log("second pointer up: " +  theData.position.ToString() + "/" + itsSliderSpeedPointer.position.ToString());
			}

			// there are two different slider speed types per skin, so decide which one to manipulate
			// in this callback
			if(itsSliderSpeed.gameObject.activeInHierarchy) {
				itsSliderSpeed.OnPointerDown(itsSliderSpeedPointer);

			} else {
				itsSliderSpeedMulti.OnPointerDown(itsSliderSpeedPointer);
			}
		}	
	}
	
	public override void OnDrag(PointerEventData theData)
	{
		base.OnDrag(theData);

        // The latest event is stored so a later re-press uses the finger's current position.
        if(theData.pointerId == itsSliderSpeedPointer.pointerId)
        {
            itsSliderSpeedPointer = theData;
        }

        if(itsSecondPointer != null && theData.pointerId == itsSecondPointer.pointerId) {
            itsSecondPointer = theData;
        }

		// when there are two scratch 'fingers', drag on the sccond one, or else send drag to the speed slider
		if(itsTouchIDs.Count == 2 && theData.pointerId == itsSecondPointer.pointerId)
		{
			itsSliderScratch.OnDrag(itsSecondPointer);
		}
		else if (itsTouchIDs.Count == 1 && theData.pointerId == itsSliderSpeedPointer.pointerId) {
			if(itsSliderSpeed.gameObject.activeInHierarchy) {
				itsSliderSpeed.OnDrag(itsSliderSpeedPointer);
			} else {
				itsSliderSpeedMulti.OnDrag(itsSliderSpeedPointer);
			}
		}
	}	

	public override void SetInteractable(bool theInteractable)
	{
		base.SetInteractable(theInteractable);
		itsInteractable = theInteractable;
		
		if(theInteractable) {
			if(itsControlStyle != null)
			{
				itsImagePause.color = itsControlStyle.itsColorIconNormal;
				ItsImagePlay.color = itsControlStyle.itsColorIconNormal;
			}
		} else {
			if(itsControlStyle != null)
			{
				itsImagePause.color = itsControlStyle.itsColorIconDisabled;
				ItsImagePlay.color = itsControlStyle.itsColorIconDisabled;		
			}
		}
	}
	
	public void Play(bool thePlay)
	{
		// The pause icon is shown while playing and the play icon otherwise; exactly one is
		// active.
		itsIsPlaying = thePlay;
		itsImagePause.gameObject.SetActive(thePlay);
		ItsImagePlay.gameObject.SetActive(!thePlay);
	}
}
