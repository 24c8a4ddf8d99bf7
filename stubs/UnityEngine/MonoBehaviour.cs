// Stand-in for Unity (UnityEngine.MonoBehaviour and the yield instructions): coroutines and
// Invoke, run by the frame loop in StandIn. Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy and the other messages are found by name (any visibility) and sent by StandIn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return StandIn.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo aMethod = StandIn.FindMethod(GetType(), methodName, value != null ? 1 : 0)
                                 ?? StandIn.FindMethod(GetType(), methodName, value != null ? 0 : 1);
            if (aMethod == null || !typeof(IEnumerator).IsAssignableFrom(aMethod.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var aRoutine = (IEnumerator)StandIn.Call(this, aMethod, value);
            return aRoutine == null ? null : StandIn.StartCoroutine(this, aRoutine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { StandIn.StopCoroutines(this, aCoroutine => aCoroutine.itsRoutine == routine); }
        public void StopCoroutine(Coroutine routine) { StandIn.StopCoroutines(this, aCoroutine => aCoroutine == (object)routine); }
        public void StopCoroutine(string methodName) { StandIn.StopCoroutines(this, aCoroutine => aCoroutine.itsMethodName == methodName); }
        public void StopAllCoroutines() { StandIn.StopCoroutines(this, aCoroutine => true); }

        // Called after Update once Time.time reaches the time; repeated every repeatRate seconds.
        public void Invoke(string methodName, float time) { StandIn.AddInvoke(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { StandIn.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { StandIn.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { StandIn.CancelInvokes(this, methodName); }
        public bool IsInvoking() { return StandIn.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return StandIn.IsInvoking(this, methodName); }
    }

    public class YieldInstruction
    {
    }

    // A started coroutine: a stack of enumerators (nested ones run inside) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour itsOwner;
        internal IEnumerator itsRoutine;
        internal string itsMethodName;
        internal readonly Stack<IEnumerator> itsStack = new Stack<IEnumerator>();
        internal object itsWaitFor;
        internal int itsWaitFrame;
        internal double itsWaitUntil;
        internal bool itsIsDone;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float itsSeconds;

        public WaitForSeconds(float seconds) { itsSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Waits while keepWaiting is true (checked once a frame).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Operations of the stand-in complete at once: a handler added to completed is called at once.
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }

        public event Action<AsyncOperation> completed
        {
            add { value(this); }
            remove { }
        }
    }
}
