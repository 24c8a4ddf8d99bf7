/*
 * Tracks every pointer pressed on a UI element and turns pointer events into taps, one-finger
 * swipes and Action events. OnPointerDown registers an id and seeds its entry in each per-pointer
 * map (positions, deltas and down time). OnDrag accumulates signed and absolute deltas, and
 * OnPointerUp classifies the gesture from those totals and the down time before it removes every
 * entry for that id. Down, drag and up can be forwarded to child handlers and to a configured list
 * of other handlers, so one touch can drive several controls. While a lock control is set, most
 * entry points return early, but OnPointerUp still clears recorded pointers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class TTGuiGestureHandler : KGFObject, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Down is forwarded here only when the pointer lies inside the target's rect, and drag only
    /// when the target registered that pointer; up is always forwarded.
    /// </summary>
    public List<TTGuiGestureHandler> itsPropagateEventsToOthers = new List<TTGuiGestureHandler>();
    public float itsMinTwoFingerGestureMovement = 0.01f; //minimum absolute movement of one finger device screen width for 2-finger-gestures to trigger
    public float itsTapDuration = 0.2f; //max seconds touch can be down to trigger a tap
    /// <summary>
    /// Example: a pointer pressed at t = 2.0 only counts as a swipe if released before t = 2.3.
    /// </summary>
    public float itsGestureDuration = 0.3f; //max seconds until one finger swipe timeouts

    protected RectTransform itsRectTransform;
    /// <summary>
    /// Fetched again on every unlocked pointer-down, so it stays null until the first such press.
    /// </summary>
    protected TTCameraManager itsCameraManager;

    public bool itsPropagateEventsToChildren; //if true, children will also receive events. children are propagated first
    public bool itsEvaluateTwoFingerGestures; //if true, 2-finger-gestures will also be evaluated

    protected Dictionary<int, float> itsPointerDownTimes = new Dictionary<int, float>(); //stores pointer ids and the time it was pressed down

    /// <summary>
    /// Every per-pointer map below is keyed by these ids: entries are added in OnPointerDown and
    /// all removed together in OnPointerUp.
    /// </summary>
    protected List<int> itsPointerIDs = new List<int>(); //list of pointer ids
    protected Dictionary<int, Vector2> itsPointerTotalDeltas = new Dictionary<int, Vector2>(); //pointer id -> total delta since finger down
    /// <summary>
    /// Adds |dx| and |dy| on every drag, so back-and-forth motion still grows. Example: dragging
    /// +10 then -10 in x gives a total delta of 0 but an absolute total of 20.
    /// </summary>
    protected Dictionary<int, Vector2> itsPointerTotalAbsoluteDeltas = new Dictionary<int, Vector2>(); //pointer id -> total absolute delta since finger down
    protected Dictionary<int, Vector2> itsPointerDeltas = new Dictionary<int, Vector2>(); //pointer id -> current delta
    protected Dictionary<int, Vector2> itsPointerPositions = new Dictionary<int, Vector2>(); //pointer id -> last position
    protected Dictionary<int, Vector2> itsPointerPositionsStart = new Dictionary<int, Vector2>(); //pointer id -> start position
    //UI Event handling

    //general events
    public Action EventPinchHorizontal;
    public Action EventPinchVertical;
    public Action EventPinch;
    public Action EventSpreadHorizontal;
    public Action EventSpreadVertical;
    public Action EventSpread;

    public Action EventSwipeLeft;
    public Action EventSwipeRight;
    public Action EventSwipeUp;
    public Action EventSwipeDown;

    public Action EventPointerExitWhileDown;

    //specialized events
    public Action<object, PointerEventData> EventTap;
    public Action<PointerEventData> EventPointerUp;
    public Action<PointerEventData> EventPointerDown;
    public Action<PointerEventData> EventPointerDrag;
    public Action EventPointerDownLearningMode;
    public Action EventPointerUpLearningMode;

    protected bool itsMoreThanOneFinger; //true if more than one finger is on the device

    protected override void KGFAwake()
    {
        base.KGFAwake();
        this.itsRectTransform = GetComponent<RectTransform>();
    }

    public RectTransform GetRectTransform()
    {
        return itsRectTransform;
    }

    /// <summary>
    /// While this is set, the pointer-down, drag and gesture entry points return early; OnPointerUp
    /// still runs its cleanup.
    /// </summary>
    protected TTGuiControl itsLockControl; //if a menu is on top, this handler is being locked
    public virtual void SetLocked(TTGuiControl theControl)
    {
        itsLockControl = theControl;
    }
    public TTGuiControl GetLockControl()
    {
        return itsLockControl;
    }

    public bool GetPointerIsPressed(int thePointerID)
    {
        return itsPointerIDs.Contains(thePointerID);
    }

    /// <summary>
    /// Sums the length of each pointer's absolute-delta vector. Example: pointers with (3,4) and
    /// (0,2) give 5 + 2 = 7.
    /// </summary>
    public float GetTotalAbsoluteDeltasSum()
    {
        float aTotalAbsoluteDeltasSum = 0.0f;
        foreach (Vector2 aDelta in itsPointerTotalAbsoluteDeltas.Values)
        {
            aTotalAbsoluteDeltasSum += aDelta.magnitude;
        }

        return aTotalAbsoluteDeltasSum;
    }

    /// <summary>
    /// Set whenever a press arrives with no pointer registered, even while locked, and never
    /// cleared on release, so it holds the last such press.
    /// </summary>
    private PointerEventData itsFirstPointerEventData;
    public PointerEventData GetFirstPointerEventData()
    {
        return itsFirstPointerEventData;
    }

    public virtual void OnPointerDown(PointerEventData theData)
    {
        if (itsPointerIDs.Count == 0)
        {
            itsFirstPointerEventData = theData;
        }

        // The first-press data is recorded above this check, so a locked handler still updates it.
        if (itsLockControl)
        {
            return;
        }

        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();

        // itsCameraManager has already been fetched before this null check.
        if (theData == null)
        {
            return;
        }

        // Each map is only seeded when the id is new, so a repeated down for the same pointer
        // keeps the original start position and down time.
        if (!itsPointerIDs.Contains(theData.pointerId))
        {
            itsPointerIDs.Add(theData.pointerId);
        }

        if (!itsPointerTotalDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerTotalDeltas.Add(theData.pointerId, Vector2.zero);
        }
        if (!itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerTotalAbsoluteDeltas.Add(theData.pointerId, Vector2.zero);
        }
        if (!itsPointerDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerDeltas.Add(theData.pointerId, Vector2.zero);
        }
        if (!itsPointerPositions.ContainsKey(theData.pointerId))
        {
            itsPointerPositions.Add(theData.pointerId, theData.position);
        }
        if (!itsPointerPositionsStart.ContainsKey(theData.pointerId))
        {
            itsPointerPositionsStart.Add(theData.pointerId, theData.position);
        }

        //set time for tap/swipe determination
        if (!itsPointerDownTimes.ContainsKey(theData.pointerId))
        {
            itsPointerDownTimes.Add(theData.pointerId, Time.time);
        }

        //propagate event to children
        if (this.itsPropagateEventsToChildren)
        {
            // GetComponentsInChildren also returns the component on this object, hence the self
            // check below.
            foreach (TTGuiGestureHandler aHandler in gameObject.GetComponentsInChildren<TTGuiGestureHandler>())
            {
                if (aHandler != this)
                {
                    // Passing no camera treats the rect as screen-space overlay when testing
                    // whether the pointer is inside.
                    if (RectTransformUtility.RectangleContainsScreenPoint(aHandler.GetRectTransform(), theData.position))
                    {
                        aHandler.OnPointerDown(theData);
                    }
                }
            }
        }

        if (EventPointerDown != null)
        {
            EventPointerDown(theData);
        }
        if (EventPointerDownLearningMode != null)
        {
            EventPointerDownLearningMode();
        }

        //propagate event to other TTControls
        foreach (TTGuiGestureHandler aHandler in itsPropagateEventsToOthers)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(aHandler.GetRectTransform(), theData.position))
            {
                aHandler.OnPointerDown(theData);
            }
        }
    }

    public virtual void OnPointerUp(PointerEventData theData)
    {
        // Fires before the null and registration checks, so it is raised for every pointer-up,
        // including ones this handler never recorded.
        if (EventPointerUpLearningMode != null)
        {
            EventPointerUpLearningMode();
        }

        if (theData == null)
        {
            return;
        }

        if (!itsPointerIDs.Contains(theData.pointerId))
        {
            // Any forwarded up for an id this handler did not register stops here.
            return; //make sure it hasn't been cleared (eg by losing focus of one ttcontrol inside of another which handles the up)
        }

        //determine if it was a tap
        if (Mathf.Abs(itsPointerTotalDeltas[theData.pointerId].x) <= Screen.width / 30.0f && Mathf.Abs(itsPointerTotalDeltas[theData.pointerId].y) <= Screen.width / 30.0f) //delta smaller than 3%
        {
            EvaluateTap(theData);
        }
        else if (GetPointerCount() == 1) //if one delta is greater than 3%, no tap and probably a swipe
        {
            if (!itsPointerDownTimes.ContainsKey(theData.pointerId))
            {
                Debug.Log("itsPointerDownTimes: " + gameObject.name);
            }

            // Only quick releases count as swipes; a slow drag past the threshold produces no
            // gesture.
            if (Time.time < itsPointerDownTimes[theData.pointerId] + itsGestureDuration)
            {
                EvaluateOneFingerGestures(theData);
            }
        }

        // Entries are removed only after classification, because tap and swipe evaluation read
        // this pointer's deltas and down time.
        if (itsPointerIDs.Contains(theData.pointerId))
        {
            itsPointerIDs.Remove(theData.pointerId);
        }

        if (itsPointerTotalDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerTotalDeltas.Remove(theData.pointerId);
        }
        if (itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerTotalAbsoluteDeltas.Remove(theData.pointerId);
        }
        if (itsPointerDeltas.ContainsKey(theData.pointerId))
        {
            itsPointerDeltas.Remove(theData.pointerId);
        }
        if (itsPointerPositions.ContainsKey(theData.pointerId))
        {
            itsPointerPositions.Remove(theData.pointerId);
        }
        if (itsPointerPositionsStart.ContainsKey(theData.pointerId))
        {
            itsPointerPositionsStart.Remove(theData.pointerId);
        }

        if (itsPointerDownTimes.ContainsKey(theData.pointerId))
        {
            itsPointerDownTimes.Remove(theData.pointerId);
        }

        //propagate this event to its children
        if (this.itsPropagateEventsToChildren)
        {
            // Unlike down, up is sent to every child handler without a rect test, so a child that
            // registered the pointer can clear it even if the finger ended outside its rect.
            foreach (TTGuiGestureHandler aHandler in gameObject.GetComponentsInChildren<TTGuiGestureHandler>())
            {
                if (aHandler != this)
                {
                    aHandler.OnPointerUp(theData);
                }
            }
        }

        if (EventPointerUp != null)
        {
            EventPointerUp(theData);
        }

        foreach (TTGuiGestureHandler aHandler in itsPropagateEventsToOthers)
        {
            aHandler.OnPointerUp(theData);
        }
    }

    public virtual int GetPointerCount()
    {
        return itsPointerIDs.Count;
    }

    public virtual void OnDrag(PointerEventData theData)
    {
        if (itsLockControl)
        {
            return;
        }

        //specialized events
        if (EventPointerDrag != null)
        {
            EventPointerDrag(theData);
        }

        // Pointers not registered by OnPointerDown, such as presses made while locked, are not
        // tracked.
        if (!itsPointerTotalDeltas.ContainsKey(theData.pointerId) || !itsPointerDeltas.ContainsKey(theData.pointerId) || !itsPointerPositions.ContainsKey(theData.pointerId))
        {
            return;
        }

        itsPointerPositions[theData.pointerId] = theData.position;
        Vector2 aDelta = theData.delta;
        // theData.delta is the movement since the previous drag event, so summing it gives the
        // displacement since the press.
        itsPointerTotalDeltas[theData.pointerId] += aDelta;
        itsPointerTotalAbsoluteDeltas[theData.pointerId] += new Vector2(Mathf.Abs(aDelta.x), Mathf.Abs(aDelta.y));
        itsPointerDeltas[theData.pointerId] = aDelta;

        //propagate this event to its children
        if (this.itsPropagateEventsToChildren)
        {
            foreach (TTGuiGestureHandler aHandler in gameObject.GetComponentsInChildren<TTGuiGestureHandler>())
            {
                if (aHandler != this)
                {
                    //propagate drag only if child has registered interaction with itself OnPointerDown
                    if (aHandler.GetPointerIsPressed(theData.pointerId))
                    {
                        aHandler.OnDrag(theData);
                    }
                }
            }
        }

        //propagate event to other TTControls
        foreach (TTGuiGestureHandler aHandler in itsPropagateEventsToOthers)
        {
            //propagate drag only if child has registered interaction with itself OnPointerDown
            if (aHandler.GetPointerIsPressed(theData.pointerId))
            {
                aHandler.OnDrag(theData);
            }
        }
    }

    public virtual void OnPointerEnter(PointerEventData theData)
    {
    }

    public virtual void OnPointerExit(PointerEventData theData)
    {
        // Raised only when the pointer leaving the element is still held down.
        if (itsPointerIDs.Contains(theData.pointerId) && EventPointerExitWhileDown != null)
        {
            EventPointerExitWhileDown();
        }
    }

    /// <summary>
    /// Each gesture entry point is virtual so subclasses can intercept it; all of them return while
    /// locked and otherwise raise their event when it has subscribers.
    /// </summary>
    public virtual void OnPinchHorizontal()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventPinchHorizontal != null)
        {
            EventPinchHorizontal();
        }
    }

    public virtual void OnPinchVertical()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventPinchVertical != null)
        {
            EventPinchVertical();
        }
    }

    public virtual void OnPinch()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventPinch != null)
        {
            EventPinch();
        }
    }

    public virtual void OnSpreadHorizontal()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSpreadHorizontal != null)
        {
            EventSpreadHorizontal();
        }
    }

    public virtual void OnSpreadVertical()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSpreadVertical != null)
        {
            EventSpreadVertical();
        }
    }

    public virtual void OnSpread()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSpread != null)
        {
            EventSpread();
        }
    }

    public virtual void OnSwipeLeft()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSwipeLeft != null)
        {
            EventSwipeLeft();
        }
    }

    public virtual void OnSwipeRight()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSwipeRight != null)
        {
            EventSwipeRight();
        }
    }

    public virtual void OnSwipeUp()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSwipeUp != null)
        {
            EventSwipeUp();
        }
    }

    public virtual void OnSwipeDown()
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventSwipeDown != null)
        {
            EventSwipeDown();
        }
    }

    public virtual void OnTap(PointerEventData theData)
    {
        if (itsLockControl)
        {
            return;
        }

        if (EventTap != null)
        {
            EventTap(this, theData);
        }
    }

    private void EvaluateTap(PointerEventData theData) //taps are for one finger
    {
        if (itsLockControl)
        {
            return;
        }

        // Example: with the default 0.2 s, a press at t = 1.0 released at t = 1.15 is a tap, while
        // one released at t = 1.25 is not.
        if (Time.time < itsPointerDownTimes[theData.pointerId] + itsTapDuration)
        {
            OnTap(theData);
        }
    }

    private void EvaluateOneFingerGestures(PointerEventData theData)
    {
        if (itsLockControl)
        {
            return;
        }

        // The dominant axis of the total delta picks the direction, and ties go to the vertical
        // branch. Example: (30, -50) gives |y| > |x| and y < 0, so a swipe down; screen y grows
        // upward.
        Vector2 aNormalizedPointerDeltaTotal = itsPointerTotalDeltas[theData.pointerId].normalized;

        if (Mathf.Abs(aNormalizedPointerDeltaTotal.x) > Mathf.Abs(aNormalizedPointerDeltaTotal.y))
        {
            if (aNormalizedPointerDeltaTotal.x > 0)
            {
                // The virtual handler is called only when the event has subscribers, so an
                // override runs only then.
                if (EventSwipeRight != null)
                {
                    this.OnSwipeRight();
                }
            }
            else if (aNormalizedPointerDeltaTotal.x < 0)
            {
                if (EventSwipeLeft != null)
                {
                    this.OnSwipeLeft();
                }
            }
        }
        else
        {
            if (aNormalizedPointerDeltaTotal.y > 0)
            {
                if (EventSwipeUp != null)
                {
                    this.OnSwipeUp();
                }
            }
            else if (aNormalizedPointerDeltaTotal.y < 0)
            {
                if (EventSwipeDown != null)
                {
                    this.OnSwipeDown();
                }
            }
        }
    }

    private void ResetDeltas()
    {
        if (itsLockControl)
        {
            return;
        }

        // Keys are copied because assigning through the indexer while enumerating the live key
        // collection would invalidate the enumerator.
        foreach (int aKey in new List<int>(itsPointerTotalDeltas.Keys))
        {
            itsPointerTotalDeltas[aKey] = Vector2.zero;
        }

        foreach (int aKey in new List<int>(itsPointerTotalAbsoluteDeltas.Keys))
        {
            itsPointerTotalAbsoluteDeltas[aKey] = Vector2.zero;
        }
    }

    public Vector2 GetNormalizedControlSpacePosition(Vector2 thePosition)
    {
        Vector2 aPointInRectLocal;
        // The local point is relative to the rect's pivot; dividing by the size expresses it in
        // rect widths and heights. Example: with a centred pivot, a point 200 px right of centre
        // on an 800-wide rect gives x = 0.25.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(itsRectTransform, thePosition, null, out aPointInRectLocal);
        aPointInRectLocal.x /= itsRectTransform.rect.width;
        // A zero-sized rect gives infinite or NaN components.
        aPointInRectLocal.y /= itsRectTransform.rect.height;

        return aPointInRectLocal;
    }
}
