// Stand-in for the Unity host (not a Unity type): the frame loop that the player and the tests
// call, the settings the stand-in reads, the input feed, and the bookkeeping of objects, messages,
// coroutines, invokes and pending destroys.
//
// One frame (RunFrame): Start for behaviours not started yet, Update, awaits' continuations
// (UnitySynchronizationContext), coroutines resumed
// (yield null, WaitForSeconds, a Coroutine), Invokes, LateUpdate, trigger messages,
// WaitForEndOfFrame coroutines, pending destroys; then Time advances by FrameStep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        const double TimeEpsilon = 1e-6;

        // settings

        public static float FrameStep = 1f / 60f;
        public static string DataFolder = Path.Combine(Path.GetTempPath(), "TagtoolData"); // persistent data, cache, PlayerPrefs.txt
        public static string DataPath;             // Application.dataPath; null: <current folder>/Assets
        public static string StreamingAssetsPath;  // null: <DataPath>/StreamingAssets
        public static int ScreenWidth = 1920;
        public static int ScreenHeight = 1080;
        public static int ExternalDisplayWidth = 1920;
        public static int ExternalDisplayHeight = 1080;
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static int MaxTextureSize = 16384;
        public static string DeviceName = Environment.MachineName;
        public static string[] LayerNames;         // user layers 8, 9, ...; other names follow in the order first named
        public static bool QuitRequested;          // set by Application.Quit

        static int theDisplayCount = 1;

        // Changing it raises Display.onDisplaysUpdated.
        public static int DisplayCount
        {
            get { return theDisplayCount; }
            set
            {
                if (value == theDisplayCount) return;
                theDisplayCount = value;
                Display.Update(true);
            }
        }

        // Other parts of the stand-in clear their own state here.
        internal static event Action EventReset;

        // scene state

        static readonly List<GameObject> theGameObjects = new List<GameObject>();
        static readonly List<Coroutine> theCoroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> theInvokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> theDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> theMethods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool theEndOfFrameReached;

        sealed class InvokeEntry
        {
            public MonoBehaviour itsOwner;
            public string itsName;
            public double itsTime;
            public float itsRate;
            public bool itsCancelled;
        }

        // the loop

        public static void RunFrame()
        {
            Time.itsFrameCount++;
            theEndOfFrameReached = false;
            for (bool aStarted = true; aStarted; )
            {
                aStarted = false;
                foreach (Behaviour aBehaviour in LiveBehaviours())
                {
                    if (aBehaviour.itsLive && !aBehaviour.itsStarted)
                    {
                        aBehaviour.itsStarted = aStarted = true;
                        Send(aBehaviour, "Start");
                    }
                }
            }
            // No FixedUpdate message is sent at any point of the frame, whereas Unity sends
            // FixedUpdate from its fixed-step physics loop ahead of Update.
            SendToStarted("Update");
            UnitySynchronizationContext.Main.ExecuteTasks();
            ResumeCoroutines(false);
            RunInvokes();
            SendToStarted("LateUpdate");
            // Trigger messages come here, after LateUpdate. In Unity they come from the physics
            // step, which runs before Update.
            Triggers.Step();
            theEndOfFrameReached = true;
            ResumeCoroutines(true);
            DestroyDue();
            Input.EndFrame();
            PlayerPrefs.SaveIfChanged();
            // Time moves by the same FrameStep each frame, whatever real time the frame took,
            // unlike Unity, where the frame time follows the clock.
            Time.itsTime += FrameStep;
            theGameObjects.RemoveAll(aGameObject => aGameObject.itsIsDestroyed);
            theCoroutines.RemoveAll(aCoroutine => aCoroutine.itsIsDone);
            theInvokes.RemoveAll(anInvoke => anInvoke.itsCancelled);
        }

        public static void RunFrames(int theCount)
        {
            for (int i = 0; i < theCount; i++)
            {
                RunFrame();
            }
        }

        // Destroys every object at once (OnDisable/OnDestroy are sent) and clears time, input,
        // invokes, coroutines, layers and the PlayerPrefs cache (written first if changed).
        // The settings stay.
        public static void Reset()
        {
            foreach (GameObject aRoot in GetRootGameObjects())
            {
                DestroyNow(aRoot);
            }
            theGameObjects.Clear();
            theCoroutines.Clear();
            theInvokes.Clear();
            theDestroys.Clear();
            Time.itsTime = 0;
            Time.itsFrameCount = 0;
            Input.Reset();
            LayerMask.Reset();
            PlayerPrefs.Reset();
            Triggers.Reset();
            QualitySettings.Reset();
            Display.Reset();
            QuitRequested = false;
            if (EventReset != null) EventReset();
        }

        // input and application events

        public static void SetTouches(params Touch[] theTouches) { Input.SetTouches(theTouches); }
        public static void SetMouse(Vector2 thePosition, bool theDown) { Input.SetMouse(thePosition, theDown); }
        public static void PressKey(KeyCode theKey) { Input.PressKey(theKey); }
        public static void TypeText(string theText) { Input.Type(theText); }

        public static void SendApplicationPause(bool thePaused) { SendToActive("OnApplicationPause", thePaused); }
        public static void SendApplicationFocus(bool theFocused) { SendToActive("OnApplicationFocus", theFocused); }

        // The live objects without a parent, in creation order.
        public static GameObject[] GetRootGameObjects()
        {
            return theGameObjects.FindAll(aGameObject => !aGameObject.itsIsDestroyed && aGameObject.itsTransform.itsParent is null).ToArray();
        }

        // objects

        internal static void Register(GameObject theGameObject) { theGameObjects.Add(theGameObject); }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < theGameObjects.Count; i++)
            {
                if (!theGameObjects[i].itsIsDestroyed)
                {
                    yield return theGameObjects[i];
                }
            }
        }

        // Components of active objects, in creation order.
        internal static IEnumerable<T> FindComponents<T>()
        {
            foreach (GameObject aGameObject in LiveGameObjects())
            {
                if (!aGameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component aComponent in aGameObject.itsComponents.ToArray())
                {
                    if (aComponent is T aFound && !aComponent.itsIsDestroyed)
                    {
                        yield return aFound;
                    }
                }
            }
        }

        static List<Behaviour> LiveBehaviours()
        {
            var aList = new List<Behaviour>();
            foreach (GameObject aGameObject in LiveGameObjects())
            {
                foreach (Component aComponent in aGameObject.itsComponents)
                {
                    if (aComponent is Behaviour aBehaviour && aBehaviour.itsLive)
                    {
                        aList.Add(aBehaviour);
                    }
                }
            }
            return aList;
        }

        internal static void ScheduleDestroy(Object theObject, float theDelay)
        {
            theDestroys.Add(new KeyValuePair<Object, double>(theObject, Time.itsTime + theDelay));
        }

        static void DestroyDue()
        {
            for (bool aDestroyed = true; aDestroyed; )
            {
                aDestroyed = false;
                Predicate<KeyValuePair<Object, double>> aDue = anEntry => anEntry.Value <= Time.itsTime + TimeEpsilon;
                List<KeyValuePair<Object, double>> aList = theDestroys.FindAll(aDue);
                theDestroys.RemoveAll(aDue);
                foreach (KeyValuePair<Object, double> anEntry in aList)
                {
                    if (!anEntry.Key.itsIsDestroyed)
                    {
                        DestroyNow(anEntry.Key);
                        aDestroyed = true;
                    }
                }
            }
        }

        internal static void DestroyNow(Object theObject)
        {
            if (theObject.itsIsDestroyed)
            {
                return;
            }
            if (theObject is GameObject aGameObject)
            {
                var aTree = new List<GameObject>();
                CollectTree(aGameObject, aTree, false);
                foreach (GameObject aPart in aTree)
                {
                    foreach (Component aComponent in aPart.itsComponents.ToArray())
                    {
                        if (aComponent is Behaviour aBehaviour) Disable(aBehaviour);
                    }
                }
                foreach (GameObject aPart in aTree)
                {
                    foreach (Component aComponent in aPart.itsComponents.ToArray())
                    {
                        if (aComponent is Behaviour aBehaviour && aBehaviour.itsAwoken && !aBehaviour.itsIsDestroyed)
                        {
                            Send(aBehaviour, "OnDestroy");
                        }
                    }
                }
                aGameObject.itsTransform.SetParentRaw(null);
                foreach (GameObject aPart in aTree)
                {
                    aPart.itsComponents.ForEach(aComponent => aComponent.itsIsDestroyed = true);
                    aPart.itsIsDestroyed = true;
                }
            }
            else if (theObject is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (theObject is Component aComponent)
            {
                if (aComponent is Behaviour aBehaviour)
                {
                    Disable(aBehaviour);
                    if (aBehaviour.itsAwoken && !aBehaviour.itsIsDestroyed) Send(aBehaviour, "OnDestroy");
                }
                aComponent.itsIsDestroyed = true;
                aComponent.itsGameObject.itsComponents.Remove(aComponent);
            }
            else
            {
                theObject.itsIsDestroyed = true;
            }
        }

        // theGameObject and its children, depth first; with theActiveOnly, no subtree of an object set inactive.
        static void CollectTree(GameObject theGameObject, List<GameObject> theList, bool theActiveOnly)
        {
            theList.Add(theGameObject);
            foreach (Transform aChild in theGameObject.itsTransform.itsChildren)
            {
                if (!theActiveOnly || aChild.itsGameObject.itsActiveSelf)
                {
                    CollectTree(aChild.itsGameObject, theList, theActiveOnly);
                }
            }
        }

        // lifecycle

        internal static void AwakeAndEnable(Behaviour theBehaviour)
        {
            if (!theBehaviour.itsAwoken)
            {
                theBehaviour.itsAwoken = true;
                Send(theBehaviour, "Awake");
            }
            if (!theBehaviour.itsLive && theBehaviour.itsEnabled && !theBehaviour.itsIsDestroyed
                && theBehaviour.itsGameObject.activeInHierarchy)
            {
                theBehaviour.itsLive = true;
                Send(theBehaviour, "OnEnable");
            }
        }

        internal static void Disable(Behaviour theBehaviour)
        {
            if (theBehaviour.itsLive)
            {
                theBehaviour.itsLive = false;
                Send(theBehaviour, "OnDisable");
            }
        }

        // theGameObject became active (Awake, OnEnable) or inactive (OnDisable, coroutines stop) in the hierarchy.
        internal static void ActivationChanged(GameObject theGameObject, bool theActive)
        {
            var aTree = new List<GameObject>();
            CollectTree(theGameObject, aTree, true);
            foreach (GameObject aPart in aTree)
            {
                foreach (Component aComponent in aPart.itsComponents.ToArray())
                {
                    if (!(aComponent is Behaviour aBehaviour) || aBehaviour.itsIsDestroyed)
                    {
                        continue;
                    }
                    if (!theActive)
                    {
                        Disable(aBehaviour);
                    }
                    else if (aPart.activeInHierarchy)
                    {
                        AwakeAndEnable(aBehaviour);
                    }
                }
            }
            if (!theActive)
            {
                foreach (Coroutine aCoroutine in theCoroutines)
                {
                    if (!aCoroutine.itsOwner.gameObject.activeInHierarchy) Finish(aCoroutine);
                }
            }
        }

        static void SendToStarted(string theMessage)
        {
            foreach (Behaviour aBehaviour in LiveBehaviours())
            {
                if (aBehaviour.itsLive && aBehaviour.itsStarted && !aBehaviour.itsIsDestroyed)
                {
                    Send(aBehaviour, theMessage);
                }
            }
        }

        static void SendToActive(string theMessage, object theValue)
        {
            foreach (Behaviour aBehaviour in FindComponents<Behaviour>())
            {
                if (aBehaviour.itsAwoken && !aBehaviour.itsIsDestroyed)
                {
                    SendMessage(aBehaviour, theMessage, theValue, true);
                }
            }
        }

        // messages

        // An instance method of that name and parameter count, of any visibility, declared in the
        // behaviour's class or a base class below MonoBehaviour.
        internal static MethodInfo FindMethod(Type theType, string theName, int theParameterCount)
        {
            var aKey = (theType, theName, theParameterCount);
            MethodInfo aFound;
            if (!theMethods.TryGetValue(aKey, out aFound))
            {
                for (Type aType = theType; aFound == null && aType != null && aType != typeof(MonoBehaviour)
                     && aType != typeof(Behaviour) && aType != typeof(Component); aType = aType.BaseType)
                {
                    foreach (MethodInfo aMethod in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public
                                                                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (aMethod.Name == theName && !aMethod.IsGenericMethodDefinition
                            && aMethod.GetParameters().Length == theParameterCount)
                        {
                            aFound = aMethod;
                            break;
                        }
                    }
                }
                theMethods[aKey] = aFound;
            }
            return aFound;
        }

        // Calls the method; an exception in it is logged, as Unity does, and the caller goes on.
        internal static object Call(Object theTarget, MethodInfo theMethod, object theValue)
        {
            try
            {
                ParameterInfo[] aParameters = theMethod.GetParameters();
                object[] anArguments = null;
                if (aParameters.Length == 1)
                {
                    Type aType = aParameters[0].ParameterType;
                    object anArgument = theValue == null && aParameters[0].HasDefaultValue ? aParameters[0].DefaultValue : theValue;
                    if (anArgument is IConvertible && !aType.IsInstanceOfType(anArgument) && aType.IsPrimitive)
                    {
                        anArgument = Convert.ChangeType(anArgument, aType, CultureInfo.InvariantCulture);
                    }
                    anArguments = new[] { anArgument };
                }
                return theMethod.Invoke(theTarget, anArguments);
            }
            catch (TargetInvocationException anException)
            {
                Debug.LogException(anException.InnerException ?? anException, theTarget);
            }
            catch (ArgumentException anException)
            {
                Debug.LogException(anException, theTarget);
            }
            return null;
        }

        // A lifecycle message (no parameters); an IEnumerator it returns runs as a coroutine.
        static void Send(Behaviour theBehaviour, string theMessage)
        {
            MethodInfo aMethod = FindMethod(theBehaviour.GetType(), theMessage, 0);
            if (aMethod != null)
            {
                object aResult = Call(theBehaviour, aMethod, null);
                if (aResult is IEnumerator aRoutine && theBehaviour is MonoBehaviour aMonoBehaviour)
                {
                    StartCoroutine(aMonoBehaviour, aRoutine, theMessage);
                }
            }
        }

        // A message with one parameter or none; false when the behaviour has no such method.
        internal static bool SendMessage(Behaviour theBehaviour, string theMessage, object theValue, bool theWithValue)
        {
            Type aType = theBehaviour.GetType();
            MethodInfo aMethod = FindMethod(aType, theMessage, theWithValue ? 1 : 0) ?? FindMethod(aType, theMessage, theWithValue ? 0 : 1);
            if (aMethod == null)
            {
                return false;
            }
            Call(theBehaviour, aMethod, theValue);
            return true;
        }

        // coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour theOwner, IEnumerator theRoutine, string theMethodName)
        {
            if (theRoutine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (theOwner.itsIsDestroyed || !theOwner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + theOwner.name + "' is inactive!");
                return null;
            }
            var aCoroutine = new Coroutine { itsOwner = theOwner, itsRoutine = theRoutine, itsMethodName = theMethodName };
            aCoroutine.itsStack.Push(theRoutine);
            theCoroutines.Add(aCoroutine);
            Advance(aCoroutine);
            return aCoroutine;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs inside it at once.
        static void Advance(Coroutine theCoroutine)
        {
            while (!theCoroutine.itsIsDone && theCoroutine.itsStack.Count > 0)
            {
                IEnumerator aRoutine = theCoroutine.itsStack.Peek();
                bool aMore;
                try
                {
                    aMore = aRoutine.MoveNext();
                }
                catch (Exception anException)
                {
                    Debug.LogException(anException, theCoroutine.itsOwner);
                    break;
                }
                if (!aMore)
                {
                    theCoroutine.itsStack.Pop();
                    continue;
                }
                object aYielded = aRoutine.Current;
                if (aYielded is IEnumerator aNested)
                {
                    theCoroutine.itsStack.Push(aNested);
                    continue;
                }
                theCoroutine.itsWaitFor = aYielded;
                theCoroutine.itsWaitFrame = Time.itsFrameCount + (aYielded is WaitForEndOfFrame && !theEndOfFrameReached ? 0 : 1);
                theCoroutine.itsWaitUntil = aYielded is WaitForSeconds aWait ? Time.itsTime + aWait.itsSeconds : 0.0;
                return;
            }
            Finish(theCoroutine);
            // those waiting for it go on at once
            foreach (Coroutine aWaiting in theCoroutines.FindAll(aCoroutine => aCoroutine.itsWaitFor == (object)theCoroutine))
            {
                if (!aWaiting.itsIsDone && ReferenceEquals(aWaiting.itsWaitFor, theCoroutine))
                {
                    Advance(aWaiting);
                }
            }
        }

        static void Finish(Coroutine theCoroutine)
        {
            theCoroutine.itsIsDone = true;
            theCoroutine.itsStack.Clear();
        }

        // After Update: those waiting for a later frame, for their time, or for another coroutine;
        // at the end of the frame: those waiting for it.
        static void ResumeCoroutines(bool theEndOfFrame)
        {
            int aCount = theCoroutines.Count;
            for (int i = 0; i < aCount; i++)
            {
                Coroutine aCoroutine = theCoroutines[i];
                if (aCoroutine.itsIsDone)
                {
                    continue;
                }
                if (aCoroutine.itsOwner.itsIsDestroyed || !aCoroutine.itsOwner.gameObject.activeInHierarchy)
                {
                    Finish(aCoroutine);
                    continue;
                }
                object aWaitFor = aCoroutine.itsWaitFor;
                bool aReady;
                if (aWaitFor is WaitForEndOfFrame)
                {
                    aReady = theEndOfFrame && Time.itsFrameCount >= aCoroutine.itsWaitFrame;
                }
                else if (theEndOfFrame)
                {
                    aReady = false;
                }
                else if (aWaitFor is Coroutine anOther)
                {
                    aReady = anOther.itsIsDone;
                }
                else
                {
                    aReady = Time.itsFrameCount >= aCoroutine.itsWaitFrame && Time.itsTime + TimeEpsilon >= aCoroutine.itsWaitUntil;
                }
                if (aReady)
                {
                    Advance(aCoroutine);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour theOwner, Predicate<Coroutine> theMatch)
        {
            foreach (Coroutine aCoroutine in theCoroutines)
            {
                if (ReferenceEquals(aCoroutine.itsOwner, theOwner) && !aCoroutine.itsIsDone && theMatch(aCoroutine))
                {
                    Finish(aCoroutine);
                }
            }
        }

        // invokes

        internal static void AddInvoke(MonoBehaviour theOwner, string theName, float theTime, float theRate)
        {
            theInvokes.Add(new InvokeEntry { itsOwner = theOwner, itsName = theName, itsTime = Time.itsTime + theTime, itsRate = theRate });
        }

        internal static void CancelInvokes(MonoBehaviour theOwner, string theName)
        {
            foreach (InvokeEntry anInvoke in theInvokes)
            {
                if (ReferenceEquals(anInvoke.itsOwner, theOwner) && (theName == null || anInvoke.itsName == theName))
                {
                    anInvoke.itsCancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour theOwner, string theName)
        {
            return theInvokes.Exists(anInvoke => !anInvoke.itsCancelled && ReferenceEquals(anInvoke.itsOwner, theOwner)
                                                 && (theName == null || anInvoke.itsName == theName));
        }

        // Each due invoke once a frame; they run on disabled and inactive behaviours too, as in Unity.
        static void RunInvokes()
        {
            int aCount = theInvokes.Count;
            for (int i = 0; i < aCount; i++)
            {
                InvokeEntry anInvoke = theInvokes[i];
                if (anInvoke.itsCancelled || anInvoke.itsOwner.itsIsDestroyed)
                {
                    anInvoke.itsCancelled = true;
                    continue;
                }
                if (Time.itsTime + TimeEpsilon < anInvoke.itsTime)
                {
                    continue;
                }
                if (anInvoke.itsRate > 0f) anInvoke.itsTime += anInvoke.itsRate; else anInvoke.itsCancelled = true;
                MethodInfo aMethod = FindMethod(anInvoke.itsOwner.GetType(), anInvoke.itsName, 0);
                if (aMethod == null)
                {
                    Debug.LogError("Trying to Invoke method: " + anInvoke.itsOwner.GetType().Name + "." + anInvoke.itsName + " couldn't be called.");
                }
                else
                {
                    Call(anInvoke.itsOwner, aMethod, null);
                }
            }
        }
    }
}
