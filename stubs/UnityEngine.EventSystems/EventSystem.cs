// Stand-in for Unity (UnityEngine.EventSystems.UIBehaviour, EventSystem, BaseInputModule,
// StandaloneInputModule): the UI base behaviour, the scene's event system that keeps the selected
// object, and the input module component. Pointer input itself arrives through StandInPointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>
    /// Unlike Unity's EventSystem, this one keeps no raycasters and has no Update, RaycastAll or
    /// IsPointerOverGameObject.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> theirEventSystems = new List<EventSystem>();

        private GameObject itsCurrentSelected;
        private bool itsSelectionGuard;

        public int pixelDragThreshold = 10;

        public static EventSystem current
        {
            get { return theirEventSystems.Count > 0 ? theirEventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return itsCurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (itsSelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            itsSelectionGuard = true;
            if (selected != itsCurrentSelected)
            {
                ExecuteEvents.Execute(itsCurrentSelected, pointer, ExecuteEvents.deselectHandler);
                itsCurrentSelected = selected;
                ExecuteEvents.Execute(itsCurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            itsSelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            theirEventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            theirEventSystems.Remove(this);
            base.OnDisable();
        }
    }

    /// <summary>
    /// Empty, unlike Unity's BaseInputModule: there is no Process method, and the EventSystem here
    /// never calls a module.
    /// </summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }
}
