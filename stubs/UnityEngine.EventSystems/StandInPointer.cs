// Stand-in for Unity's pointer input (the touch path of StandaloneInputModule): the player hands in
// "down|move|up PATH X Y [FINGER]" as Down/Move/Up on the object under the pointer, and the events
// go out as Unity's input module sends them: enter/exit, down up the parents, potential drag, begin
// drag past the drag threshold, drag, up, click when released over the pressed object, end drag.
// Each call also updates the touches and mouse that Input reports.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class StandInPointer
    {
        private const int kDefaultDragThreshold = 10;

        private static readonly Dictionary<int, PointerEventData> theirPointers = new Dictionary<int, PointerEventData>();

        static StandInPointer()
        {
            StandIn.EventReset += theirPointers.Clear;
        }

        public static void Down(GameObject target, int finger, Vector2 position)
        {
            if (theirPointers.ContainsKey(finger))
            {
                Up(target, finger, position);
            }
            PointerEventData aData = new PointerEventData(EventSystem.current);
            aData.pointerId = finger;
            aData.position = position;
            aData.pressPosition = position;
            aData.eligibleForClick = true;
            aData.pressEventCamera = GetEventCamera(target);
            theirPointers[finger] = aData;
            FeedInput(aData, TouchPhase.Began);

            DeselectIfSelectionChanged(target, aData);
            if (aData.pointerEnter != target)
            {
                HandlePointerExitAndEnter(aData, target);
            }

            GameObject aPressed = ExecuteEvents.ExecuteHierarchy(target, aData, ExecuteEvents.pointerDownHandler);
            GameObject aClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            aData.pointerPress = aPressed != null ? aPressed : aClick;
            aData.rawPointerPress = target;
            aData.pointerClick = aClick;
            aData.clickTime = Time.time;
            // Here the count is always 1. Unity's input module adds one when the same object is
            // pressed again within 0.3 seconds of the last click.
            aData.clickCount = 1;
            aData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (aData.pointerDrag != null)
            {
                ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.initializePotentialDrag);
            }
        }

        public static void Move(GameObject target, int finger, Vector2 position)
        {
            PointerEventData aData;
            if (!theirPointers.TryGetValue(finger, out aData))
            {
                return;
            }
            aData.delta = position - aData.position;
            aData.position = position;
            FeedInput(aData, TouchPhase.Moved);

            HandlePointerExitAndEnter(aData, target);
            if (!aData.IsPointerMoving() || aData.pointerDrag == null)
            {
                return;
            }
            if (!aData.dragging && ShouldStartDrag(aData))
            {
                ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.beginDragHandler);
                aData.dragging = true;
            }
            if (aData.dragging)
            {
                // a drag taken by another object than the pressed one releases the press
                if (aData.pointerPress != aData.pointerDrag)
                {
                    ExecuteEvents.Execute(aData.pointerPress, aData, ExecuteEvents.pointerUpHandler);
                    aData.eligibleForClick = false;
                    aData.pointerPress = null;
                    aData.rawPointerPress = null;
                }
                ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.dragHandler);
            }
        }

        public static void Up(GameObject target, int finger, Vector2 position)
        {
            PointerEventData aData;
            if (!theirPointers.TryGetValue(finger, out aData))
            {
                return;
            }
            aData.delta = position - aData.position;
            aData.position = position;
            theirPointers.Remove(finger);
            FeedInput(aData, TouchPhase.Ended);

            ExecuteEvents.Execute(aData.pointerPress, aData, ExecuteEvents.pointerUpHandler);
            GameObject aClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (aData.pointerClick == aClick && aData.eligibleForClick)
            {
                ExecuteEvents.Execute(aData.pointerClick, aData, ExecuteEvents.pointerClickHandler);
            }
            aData.eligibleForClick = false;
            aData.pointerPress = null;
            aData.rawPointerPress = null;
            aData.pointerClick = null;

            // Here no drop event goes to the object under the pointer before end drag. Unity's
            // input module sends one up the hierarchy when a dragging touch is released.
            if (aData.dragging && aData.pointerDrag != null)
            {
                ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.endDragHandler);
            }
            aData.dragging = false;
            aData.pointerDrag = null;

            // a lifted finger leaves what it was over
            ExecuteEvents.ExecuteHierarchy(aData.pointerEnter, aData, ExecuteEvents.pointerExitHandler);
            aData.pointerEnter = null;
        }

        private static bool ShouldStartDrag(PointerEventData theData)
        {
            if (!theData.useDragThreshold)
            {
                return true;
            }
            int aThreshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : kDefaultDragThreshold;
            return (theData.pressPosition - theData.position).sqrMagnitude >= aThreshold * aThreshold;
        }

        private static void DeselectIfSelectionChanged(GameObject theTarget, BaseEventData theData)
        {
            EventSystem anEventSystem = EventSystem.current;
            if (anEventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(theTarget) != anEventSystem.currentSelectedGameObject)
            {
                anEventSystem.SetSelectedGameObject(null, theData);
            }
        }

        // The camera a canvas sees its events with: none for a screen space overlay canvas.
        private static Camera GetEventCamera(GameObject theTarget)
        {
            Canvas aCanvas = theTarget != null ? theTarget.GetComponentInParent<Canvas>() : null;
            if (aCanvas == null || aCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }
            // Here a world space canvas with no camera set gives null. Unity's GraphicRaycaster
            // falls back to Camera.main there.
            return aCanvas.worldCamera;
        }

        private static GameObject FindCommonRoot(GameObject theFirst, GameObject theSecond)
        {
            if (theFirst == null || theSecond == null)
            {
                return null;
            }
            for (Transform aFirst = theFirst.transform; aFirst != null; aFirst = aFirst.parent)
            {
                for (Transform aSecond = theSecond.transform; aSecond != null; aSecond = aSecond.parent)
                {
                    if (aFirst == aSecond)
                    {
                        return aFirst.gameObject;
                    }
                }
            }
            return null;
        }

        // Exit to the objects left (up to the common parent), enter to the objects now under the pointer.
        private static void HandlePointerExitAndEnter(PointerEventData theData, GameObject theNewEnterTarget)
        {
            if (theNewEnterTarget == null || theData.pointerEnter == null)
            {
                foreach (GameObject aHovered in theData.hovered.ToArray())
                {
                    ExecuteEvents.Execute(aHovered, theData, ExecuteEvents.pointerExitHandler);
                }
                theData.hovered.Clear();
                if (theNewEnterTarget == null)
                {
                    theData.pointerEnter = null;
                    return;
                }
            }
            if (theData.pointerEnter == theNewEnterTarget)
            {
                return;
            }
            GameObject aCommonRoot = FindCommonRoot(theData.pointerEnter, theNewEnterTarget);
            if (theData.pointerEnter != null)
            {
                for (Transform aTransform = theData.pointerEnter.transform; aTransform != null; aTransform = aTransform.parent)
                {
                    if (aCommonRoot != null && aCommonRoot.transform == aTransform)
                    {
                        break;
                    }
                    ExecuteEvents.Execute(aTransform.gameObject, theData, ExecuteEvents.pointerExitHandler);
                    theData.hovered.Remove(aTransform.gameObject);
                }
            }
            theData.pointerEnter = theNewEnterTarget;
            theData.enterEventCamera = GetEventCamera(theNewEnterTarget);
            for (Transform aTransform = theNewEnterTarget.transform; aTransform != null && aTransform.gameObject != aCommonRoot; aTransform = aTransform.parent)
            {
                ExecuteEvents.Execute(aTransform.gameObject, theData, ExecuteEvents.pointerEnterHandler);
                theData.hovered.Add(aTransform.gameObject);
            }
        }

        // Input.touches / touchCount follow the pointers held (a lifted one ends in this frame); the mouse
        // follows the first finger held, as Unity's mouse simulation from touches does.
        private static void FeedInput(PointerEventData theData, TouchPhase thePhase)
        {
            List<Touch> aTouches = new List<Touch>();
            foreach (Touch aTouch in Input.touches)
            {
                if (aTouch.fingerId != theData.pointerId)
                {
                    aTouches.Add(aTouch);
                }
            }
            Touch aNew = new Touch();
            aNew.fingerId = theData.pointerId;
            aNew.position = theData.position;
            aNew.deltaPosition = theData.delta;
            aNew.phase = thePhase;
            // Here the tap count stays 1, where Unity counts quick successive taps at one place.
            aNew.tapCount = 1;
            // a screen without pressure reports 1 of 1, as Unity does
            aNew.pressure = 1f;
            aNew.maximumPossiblePressure = 1f;
            aTouches.Add(aNew);
            aTouches.Sort((a, b) => a.fingerId.CompareTo(b.fingerId));
            StandIn.SetTouches(aTouches.ToArray());

            PointerEventData aFirst = null;
            foreach (PointerEventData aHeld in theirPointers.Values)
            {
                if (aFirst == null || aHeld.pointerId < aFirst.pointerId)
                {
                    aFirst = aHeld;
                }
            }
            StandIn.SetMouse(aFirst != null ? aFirst.position : theData.position, aFirst != null);
        }
    }
}
