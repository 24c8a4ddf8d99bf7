/*
 * Adds a long-press event to TTGuiButton. Each frame, Update checks whether the one held pointer
 * has been down longer than itsPointerDonwLongDuration, and if so it raises EventPointerDownLong
 * once per press. A second pointer cancels detection until every pointer is released, and locking
 * the control clears all tracked pointer data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class TTGuiButtonLongEvent : TTGuiButton {

	private bool itsPointerDownLongEventFired = false;
    public Action EventPointerDownLong;
    private bool itsInterruptedBySecondPointer;
	/// <summary>
	/// In seconds; with 0.25, a press that starts at Time.time 10.0 fires once Time.time passes
	/// 10.25.
	/// </summary>
	public float itsPointerDonwLongDuration = .25f;


	public override void OnPointerDown (PointerEventData theData) {
		base.OnPointerDown (theData);

		if (itsPointerIDs.Count > 1) {
			itsInterruptedBySecondPointer = true;
		}

    }

	public override void OnPointerUp (PointerEventData theData) {
		base.OnPointerUp (theData);

		// Reset on each pointer up, so the next press can fire again.
		itsPointerDownLongEventFired = false;

		if (itsPointerIDs.Count == 0) {
			itsInterruptedBySecondPointer = false;
		}
    }

	public virtual void OnPointerDownLong() {
        if (itsLockControl) {
            return;
        }

        if (EventPointerDownLong != null)
            EventPointerDownLong.Invoke();
    }

    private void EvaluatePointerDownLong () {
        // Only a single held pointer counts; multi-touch presses never raise the long event.
        if (!GetInteractable() || itsInterruptedBySecondPointer || itsPointerDownTimes.Count > 1) {
            return;
        }

		foreach (KeyValuePair<int, float> aData in itsPointerDownTimes) {
			if (Time.time > aData.Value + itsPointerDonwLongDuration) {
				if (!itsPointerDownLongEventFired) {		
					OnPointerDownLong();
					itsPointerDownLongEventFired = true;
				}
			}
		}
    }

    public override void SetLocked (TTGuiControl theControl) {
        base.SetLocked(theControl);
        if (theControl != null) {
            itsPointerIDs.Clear();
            itsPointerDeltas.Clear();
            itsPointerPositions.Clear();
            itsPointerPositionsStart.Clear();
            itsPointerTotalDeltas.Clear();
            itsPointerDownTimes.Clear();
        }
    }

    private void Update() {
		EvaluatePointerDownLong();
    }
}
