// Stand-in for Unity (UnityEngine.Events.UnityEvent, UnityEvent<T0>, UnityAction): events with
// runtime listeners only (no persistent, inspector-set calls), raised in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> itsListeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { itsListeners.Add(call); }
        /// <summary>
        /// Removes only the first matching listener, whereas Unity's UnityEvent removes every
        /// runtime listener with the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) { itsListeners.Remove(call); }
        public void RemoveAllListeners() { itsListeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction aCall in itsListeners.ToArray())
            {
                aCall();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> itsListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { itsListeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { itsListeners.Remove(call); }
        public void RemoveAllListeners() { itsListeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> aCall in itsListeners.ToArray())
            {
                aCall(arg0);
            }
        }
    }
}
