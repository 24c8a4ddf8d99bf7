// Stand-in for Unity (UnityEngine.EventSystems.ExecuteEvents): sends an event to the components of a
// GameObject that implement a handler interface (enabled behaviours only), or to the first object up
// its parents that has such a handler.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if ((data as T) == null)
            {
                throw new ArgumentException(String.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
            }
            return data as T;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        /// <summary>
        /// Unity's ExecuteEvents also has scroll, drop, move, update-selected and cancel functions.
        /// This stub defines only these.
        /// </summary>
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        private static bool ShouldSendToComponent<T>(Component component) where T : IEventSystemHandler
        {
            if (!(component is T))
            {
                return false;
            }
            Behaviour aBehaviour = component as Behaviour;
            return aBehaviour == null || aBehaviour.isActiveAndEnabled;
        }

        private static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            List<T> aList = new List<T>();
            // Unity also returns an empty list for an object that is not active in the hierarchy.
            // This stub checks only for null. A handler that is a Component but not a Behaviour
            // therefore still gets events on an inactive object.
            if (go == null)
            {
                return aList;
            }
            foreach (Component aComponent in go.GetComponents<Component>())
            {
                if (ShouldSendToComponent<T>(aComponent))
                {
                    aList.Add((T)(object)aComponent);
                }
            }
            return aList;
        }

        // Calls functor on every component of target that handles T; true when there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> aHandlers = GetEventList<T>(target);
            foreach (T aHandler in aHandlers)
            {
                try
                {
                    functor(aHandler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return aHandlers.Count > 0;
        }

        // Executes on root or the first of its parents that handles T and returns that object (or null).
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform aTransform = root != null ? root.transform : null; aTransform != null; aTransform = aTransform.parent)
            {
                if (Execute(aTransform.gameObject, eventData, callbackFunction))
                {
                    return aTransform.gameObject;
                }
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetEventList<T>(go).Count != 0;
        }

        // The first object from root up its parents that handles T, or null.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform aTransform = root != null ? root.transform : null; aTransform != null; aTransform = aTransform.parent)
            {
                if (CanHandleEvent<T>(aTransform.gameObject))
                {
                    return aTransform.gameObject;
                }
            }
            return null;
        }
    }
}
