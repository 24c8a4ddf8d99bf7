// Stand-in for Unity (UnityEngine.Component, UnityEngine.Behaviour): a component's GameObject and
// the lookups it passes on; a Behaviour's enabled state, which sends OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject itsGameObject;

        public GameObject gameObject { get { return itsGameObject; } }
        public Transform transform { get { return itsGameObject.itsTransform; } }

        public string tag
        {
            get { return itsGameObject.tag; }
            set { itsGameObject.tag = value; }
        }

        internal override string GetName() { return itsGameObject is null ? base.GetName() : itsGameObject.name; }
        internal override void SetName(string theName)
        {
            if (itsGameObject is null) base.SetName(theName); else itsGameObject.name = theName;
        }

        // Called once the component sits on its GameObject (AddComponent), before Awake.
        internal virtual void OnAttached() { }

        public bool CompareTag(string tag) { return itsGameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return itsGameObject.GetComponent(type); }
        public T GetComponent<T>() { return itsGameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return itsGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return itsGameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return itsGameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return itsGameObject.GetComponentInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { itsGameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { itsGameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { itsGameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { itsGameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool itsEnabled = true;
        internal bool itsAwoken;   // Awake was sent
        internal bool itsLive;     // OnEnable was sent and OnDisable not since
        internal bool itsStarted;  // Start was sent

        public bool enabled
        {
            get { return itsEnabled; }
            set
            {
                if (itsEnabled == value)
                {
                    return;
                }
                itsEnabled = value;
                if (value && itsAwoken && itsGameObject.activeInHierarchy)
                {
                    StandIn.AwakeAndEnable(this);
                }
                else if (!value)
                {
                    StandIn.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return itsLive; } }
    }
}
