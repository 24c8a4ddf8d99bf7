/*
 * Turns pointer gestures on the workspace panel into cursor movement and, while linear animation
 * recording is active, into changes to the linear animation strength of the active root scene
 * nodes. Each pointer event first goes to the base gesture handler, which keeps the pointer ids,
 * positions and deltas. If no lock control is set, the event is then forwarded to the HUD. During
 * recording, a drag past a threshold starts one recording type (horizontal, vertical or rotation),
 * latched by itsIsRecordingLinear until every pointer is lifted. A delayed coroutine then adds the
 * scaled drag or twist to each node's strength, stores it and sends it over the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiWorkspace : TTGuiGestureHandler {

	private TTGuiHUD itsGuiHud;
	private TTData itsData;
	private TTSceneGraph itsScenegraph;
	private TTAnimationManager itsAnimationManager;
	private TTNetworkClient itsNetworkClient;

	public TTGuiButton itsCursor;

	/// <summary>
	/// Multipliers applied on every drag event: with 0.01, a 20 px drag adds 0.2 to the strength,
	/// and a 3 degree twist adds 0.03.
	/// </summary>
	public float itsSensitivityLinearRotation = 0.01f;
	public float itsSensitivityLinearTransform = 0.01f;

	/// <summary>
	/// Set by the most recent Record* call; selects which Control* method the coroutine runs.
	/// </summary>
	private TTAnimation.eAnimationType itsAnimationType = TTAnimation.eAnimationType.eLinearTransformHorizontal;

	private Vector3 itsDirectionBetweenTwoPointers;

	private RectTransform itsCursorRectTransform;

	/// <summary>
	/// Set when a recording type starts and cleared only in OnPointerUp once no pointers remain, so
	/// a single gesture starts at most one recording type.
	/// </summary>
	private bool itsIsRecordingLinear;
	/// <summary>
	/// Signed degrees summed over two-finger drag events; reset on each pointer down and again once
	/// rotation recording starts.
	/// </summary>
	private float itsAngleSum;
	private float itsDifferenceSum;

	void Start() {
		itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
		itsEvaluateTwoFingerGestures = true;
		itsCursorRectTransform = itsCursor.GetComponent<RectTransform>();
		itsGuiHud = KGFAccessor.GetObject<TTGuiHUD>();
		itsData = KGFAccessor.GetObject<TTData>();
		itsScenegraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsAnimationManager = KGFAccessor.GetObject<TTAnimationManager>();
		itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
	}

	public override void OnDrag( PointerEventData theData ) {
		base.OnDrag(theData);
		// While a lock control is set, the base handler has already updated its pointer state, but
		// HUD forwarding, cursor movement and recording are all skipped.
		if(GetLockControl() != null) {
			return;
		}
		itsGuiHud.OnDrag(theData);
		CalculateCursorPosition();
		if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear) {
			if(itsPointerIDs.Count == 1) {
				int pointerID = itsPointerIDs[0]; 
				float xDelta = itsPointerTotalDeltas[pointerID].x;
				float yDelta = itsPointerTotalDeltas[pointerID].y;
				// Uses the total delta since pointer down. x is tested first, so a diagonal drag
				// of (20, 20) starts horizontal recording; vertical starts only when |x| ≤ 15 and
				// |y| > 15.
				if (Mathf.Abs(xDelta) > 15 && !itsIsRecordingLinear) {
					RecordLinearTranslationHorizontal();
				} else if(Mathf.Abs(yDelta) > 15 && !itsIsRecordingLinear) {
					RecordLinearTranslationVertical();
				}
			} else if(itsPointerIDs.Count == 2) {
				// The per-event angles add up, so three events of 2 degrees each reach 6 and pass
				// the 5 degree threshold.
				itsAngleSum += GetAngleBetweenTwoPointers();
				itsDifferenceSum += GetDistanceDifferenceBetweenTwoPointers();
				if(Mathf.Abs(itsAngleSum) > 5 && !itsIsRecordingLinear) {
					RecordLinearRotation();
					itsAngleSum = 0;
				}
			}
			// Started by name on every drag event while recording, and it acts on whatever type
			// itsAnimationType holds when it resumes.
			StartCoroutine("ControlLinearAnimationsWithDelay");
		}
	}

	private IEnumerator ControlLinearAnimationsWithDelay() {
		// WaitForSeconds resumes no earlier than a later frame, so the pointer deltas are read
		// then, not at the time of the event.
		yield return new WaitForSeconds(0.001f);
		if(itsAnimationType == TTAnimation.eAnimationType.eLinearTransformRotation) {
			ControlLinearRotation();
		} else if(itsAnimationType == TTAnimation.eAnimationType.eLinearTransformHorizontal
				|| itsAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical) {
			ControlLinearTranslation();
		}
	}

	/// <summary>
	/// Acts only with one pointer and uses this event's delta, not the total: x, or y for the
	/// vertical type. Each active root node gets delta × sensitivity added, so -10 px gives -0.1.
	/// The new value is stored through the data object and sent over the network.
	/// </summary>
	private void ControlLinearTranslation() {
		if(itsPointerIDs.Count == 1) {
			int pointerID = itsPointerIDs[0]; 
			float delta = itsPointerDeltas[pointerID].x;
			if(itsAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical) {
				delta = itsPointerDeltas[pointerID].y;
			}
			foreach(TTSceneGraphNode sceneGraphItem in itsScenegraph.GetSceneGraphRootNodesActive()) {
				TTSceneGraphAnimations sceneGraphItemAnimations = sceneGraphItem.GetNodeAnimations();
				float currentFader = sceneGraphItemAnimations.GetLinearAnimationStrength();
				currentFader += delta * itsSensitivityLinearTransform;
				itsData.SetNodeLinearAnimationStrength(sceneGraphItem.GetID(), currentFader);
				itsNetworkClient.SendLinearAnimationStrength(sceneGraphItemAnimations);
			}
		}
	}

	/// <summary>
	/// The change in distance between the first two pointers over the last event, with previous
	/// positions found by subtracting each delta. For example, pointers now at (0,0) and (100,0)
	/// that each moved 10 px apart had a previous distance of 80, giving 20.
	/// </summary>
	private float GetDistanceDifferenceBetweenTwoPointers() {
		int pointerID = itsPointerIDs[0];
		Vector2 positionCurrent1 = itsPointerPositions[pointerID];
		Vector2 positionPrevious1 = positionCurrent1 - itsPointerDeltas[pointerID];

		pointerID = itsPointerIDs[1];
		Vector2 positionCurrent2 = itsPointerPositions[pointerID];
		Vector2 positionPrevious2 = positionCurrent2 - itsPointerDeltas[pointerID];

		float distanceCurrent = Vector2.Distance(positionCurrent1, positionCurrent2);
		float distancePrevious = Vector2.Distance(positionPrevious1, positionPrevious2);

		return distanceCurrent - distancePrevious;
	}

	/// <summary>
	/// Vector2.Angle gives an unsigned angle from 0 to 180 degrees; the sign comes from the z of
	/// the cross product, with the vectors widened to z = 0. For example, previous (1,0) and
	/// current (0,1) give cross z = 1, so the result is -90; a clockwise turn comes out positive.
	/// </summary>
	private float GetAngleBetweenTwoPointers(){
		int pointerID = itsPointerIDs[0];
		Vector2 positionCurrent1 = itsPointerPositions[pointerID];
		Vector2 positionPrevious1 = positionCurrent1 - itsPointerDeltas[pointerID];

		pointerID = itsPointerIDs[1];
		Vector2 positionCurrent2 = itsPointerPositions[pointerID];
		Vector2 positionPrevious2 = positionCurrent2 - itsPointerDeltas[pointerID];

		Vector2 directionCurrent = positionCurrent1 - positionCurrent2;
		Vector2 directionPrevious = positionPrevious1 - positionPrevious2;

		float angle = Vector2.Angle(directionPrevious, directionCurrent);


		Vector3 cross = Vector3.Cross(directionPrevious, directionCurrent);
		float sign = -1;
		if (cross.z < 0) {
			sign = 1;
		}

		angle *= sign;
		return angle;
	}

	private void ControlLinearRotation() {
		if(itsPointerIDs.Count == 2) {
			float angleDifference = GetAngleBetweenTwoPointers();

			foreach(TTSceneGraphNode sceneGraphItem in itsScenegraph.GetSceneGraphRootNodesActive()) {
				// Negated for globally flipped nodes, so the same twist moves a mirrored node's
				// strength in the opposite direction.
				float flip = sceneGraphItem.IsFlippedGlobal() ? -1 : 1;
				TTSceneGraphAnimations sceneGraphItemAnimations = sceneGraphItem.GetNodeAnimations();
				float currentFader = sceneGraphItemAnimations.GetLinearAnimationStrength();
				currentFader += angleDifference * itsSensitivityLinearRotation * flip;
				itsData.SetNodeLinearAnimationStrength(sceneGraphItem.GetID(), currentFader);
				itsNetworkClient.SendLinearAnimationStrength(sceneGraphItemAnimations);
			}
		}
	}

	public override void OnPointerDown(PointerEventData theData) {
		base.OnPointerDown(theData);
		if(GetLockControl() != null) {
			return;
		}
		// A new touch resets the summed angle, so the rotation threshold is counted from this
		// pointer down.
		itsAngleSum = 0;
		itsData.SetPointersActiveInWorkspace(true);
		itsGuiHud.OnPointerDown( theData );
		CalculateCursorPosition();
	}

	/// <summary>
	/// All four Record* methods act only in linear recording status, with the right pointer count
	/// and no type latched yet. They pass the world point under the first finger for two-pointer
	/// types, or under the cursor for one-pointer types.
	/// </summary>
	private void RecordLinearScale() {
		if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear) {
			if(GetPointerCount() == 2 && !itsIsRecordingLinear) {
				Vector3 currentPointerPositionWorld = GetFirstFingerPosition();
				itsAnimationManager.RecordLinearTransform(currentPointerPositionWorld, TTAnimation.eAnimationType.eLinearTransformScale);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformScale;
			}
		}
	}

	private void RecordLinearRotation() {
		if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear) {
			if(GetPointerCount() == 2 && !itsIsRecordingLinear) {
				Vector3 currentPointerPositionWorld = GetFirstFingerPosition();
				itsAnimationManager.RecordLinearTransform(currentPointerPositionWorld, TTAnimation.eAnimationType.eLinearTransformRotation);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformRotation;
			}
		}
	}

	private void RecordLinearTranslationHorizontal() {
		if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear) {
			if(GetPointerCount() == 1 && !itsIsRecordingLinear) {
				Vector3 currentPointerPositionWorld = GetCursorPosition();
				itsAnimationManager.RecordLinearTransform(currentPointerPositionWorld, TTAnimation.eAnimationType.eLinearTransformHorizontal);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformHorizontal;
			}
		}
	}

	private void RecordLinearTranslationVertical() {
		if(itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear) {
			if(GetPointerCount() == 1 && !itsIsRecordingLinear) {
				Vector3 currentPointerPositionWorld = GetCursorPosition();
				itsAnimationManager.RecordLinearTransform(currentPointerPositionWorld, TTAnimation.eAnimationType.eLinearTransformVertical);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformVertical;
			}
		}
	}


	public override void OnPointerUp( PointerEventData theData ) {
		base.OnPointerUp(theData);
		if(GetLockControl() != null) {
			return;
		}
		// The latch and the workspace-active flag are cleared only after the last pointer is
		// lifted.
		if(itsPointerIDs.Count == 0) {
			itsIsRecordingLinear = false;
			itsData.SetPointersActiveInWorkspace(false);
		}
		itsGuiHud.OnPointerUp( theData );
	}
	
	public override void OnPointerExit( PointerEventData theData ) {
		base.OnPointerExit(theData);
		itsGuiHud.OnPointerExit( theData );
	}

	public Vector3 GetCursorPosition() {
		// A null camera converts the cursor's UI position straight to screen space; the graphics
		// camera then maps it to world space at depth 0, since the screen point carries no z.
		Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(null, itsCursor.transform.position);
		return itsCameraManager.GetCameraGraphics().GetCamera().ScreenToWorldPoint(screenPoint);
	}

	public Vector3 GetFirstFingerPosition() {
		int touchID = itsPointerIDs[0];
		Vector3 pointerPosition = itsPointerPositions[touchID];

		Vector3 screenPoint = new Vector3(pointerPosition.x, pointerPosition.y, 0);
		return itsCameraManager.GetCameraGraphics().GetCamera().ScreenToWorldPoint(screenPoint);
	}

	public Vector3 GetDirectionBetweenTwoPointers() {
		return itsDirectionBetweenTwoPointers;
	}

	private void CalculateCursorPosition() {
		// With zero pointers, or more than two, neither the cursor nor the direction changes.
		Vector2 anchoredPosition = new Vector2();
		if(itsPointerIDs.Count == 1) {
			Vector2 pointerPosition = itsPointerPositions[itsPointerIDs[0]];
			Vector2 normalizedControlSpacePosition = GetNormalizedControlSpacePosition(pointerPosition);
			// The normalized position is scaled by the rect size and then raised by half the
			// height: in an 800×600 rect, (0.25, -0.1) becomes (200, 240).
			normalizedControlSpacePosition.x = normalizedControlSpacePosition.x * GetRectTransform().rect.width;
			normalizedControlSpacePosition.y = normalizedControlSpacePosition.y * GetRectTransform().rect.height;
			normalizedControlSpacePosition.y += GetRectTransform().rect.height / 2;
			itsCursorRectTransform.anchoredPosition = normalizedControlSpacePosition;
			// With one pointer the stored direction is simply up.
			itsDirectionBetweenTwoPointers = Vector3.up;
		} else if(itsPointerIDs.Count == 2) {
			Vector2 pointerPosition = itsPointerPositions[itsPointerIDs[0]];
			Vector2 normalizedControlSpacePosition1 = GetNormalizedControlSpacePosition(pointerPosition);
			normalizedControlSpacePosition1.x = normalizedControlSpacePosition1.x * GetRectTransform().rect.width;
			normalizedControlSpacePosition1.y = normalizedControlSpacePosition1.y * GetRectTransform().rect.height;
			normalizedControlSpacePosition1.y += GetRectTransform().rect.height / 2;

			pointerPosition = itsPointerPositions[itsPointerIDs[1]];
			Vector2 normalizedControlSpacePosition2 = GetNormalizedControlSpacePosition(pointerPosition);
			normalizedControlSpacePosition2.x = normalizedControlSpacePosition2.x * GetRectTransform().rect.width;
			normalizedControlSpacePosition2.y = normalizedControlSpacePosition2.y * GetRectTransform().rect.height;
			normalizedControlSpacePosition2.y += GetRectTransform().rect.height / 2;

			// Points from the second pointer to the first in screen space, flattened to z = 0 and
			// made unit length; the cursor sits at the midpoint of the two control-space
			// positions.
			itsDirectionBetweenTwoPointers = itsPointerPositions[itsPointerIDs[0]] - itsPointerPositions[itsPointerIDs[1]];
			itsDirectionBetweenTwoPointers.z = 0;
			itsDirectionBetweenTwoPointers.Normalize();

			anchoredPosition = (normalizedControlSpacePosition1 + normalizedControlSpacePosition2) / 2;
			itsCursorRectTransform.anchoredPosition = anchoredPosition;
		}
	}
}
