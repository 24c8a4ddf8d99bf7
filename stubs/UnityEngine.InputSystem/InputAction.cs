// Stand-in for Unity's Input System (UnityEngine.InputSystem.InputAction, InputActionMap, InputActionAsset,
// InputActionRebindingExtensions): actions with their bindings and overrides, whose started / performed /
// canceled events fire when the controls their bindings name change (fed through StandInInput).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction itsAction;
            private readonly InputControl itsControl;
            private readonly InputActionPhase itsPhase;

            internal CallbackContext(InputAction theAction, InputControl theControl, InputActionPhase thePhase)
            {
                itsAction = theAction;
                itsControl = theControl;
                itsPhase = thePhase;
            }

            public InputAction action
            {
                get { return itsAction; }
            }

            public InputControl control
            {
                get { return itsControl; }
            }

            public InputActionPhase phase
            {
                get { return itsPhase; }
            }

            public bool started
            {
                get { return itsPhase == InputActionPhase.Started; }
            }

            public bool performed
            {
                get { return itsPhase == InputActionPhase.Performed; }
            }

            public bool canceled
            {
                get { return itsPhase == InputActionPhase.Canceled; }
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return itsAction.ReadValue<TValue>();
            }
        }

        private readonly List<InputBinding> itsBindings = new List<InputBinding>();
        private float itsValue;
        private int itsLastPerformedFrame = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
            phase = InputActionPhase.Disabled;
            InputSystem.itsActions.Add(this);
        }

        public string name { get; private set; }
        public InputActionType type { get; private set; }
        public InputActionMap actionMap { get; internal set; }
        public InputActionPhase phase { get; private set; }

        public bool enabled
        {
            get { return phase != InputActionPhase.Disabled; }
        }

        public ReadOnlyArray<InputBinding> bindings
        {
            get { return new ReadOnlyArray<InputBinding>(itsBindings.ToArray()); }
        }

        /// <summary>True while the action was performed in this frame and not canceled since.</summary>
        public bool triggered
        {
            get { return itsLastPerformedFrame == Time.frameCount && (phase == InputActionPhase.Performed || phase == InputActionPhase.Started); }
        }

        /// <summary>
        /// Each action holds one float here, so only float, bool, int and double can be read, and
        /// any other type throws. Unity's InputAction reads the value type of its active control,
        /// such as Vector2.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            object aValue;
            if (typeof(TValue) == typeof(float))
            {
                aValue = itsValue;
            }
            else if (typeof(TValue) == typeof(bool))
            {
                aValue = itsValue != 0f;
            }
            else if (typeof(TValue) == typeof(int))
            {
                aValue = (int)itsValue;
            }
            else if (typeof(TValue) == typeof(double))
            {
                aValue = (double)itsValue;
            }
            else
            {
                throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + name + "'");
            }
            return (TValue)aValue;
        }

        /// <summary>
        /// Here a control that is already held when the action is enabled raises nothing until it
        /// changes. Unity runs an initial state check for Value actions, so they can start at once.
        /// </summary>
        public void Enable()
        {
            if (phase == InputActionPhase.Disabled)
            {
                phase = InputActionPhase.Waiting;
                itsValue = 0f;
            }
        }

        public void Disable()
        {
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                phase = InputActionPhase.Canceled;
                itsValue = 0f;
                Raise(canceled, null);
            }
            phase = InputActionPhase.Disabled;
        }

        internal void AddBindingInternal(InputBinding theBinding)
        {
            theBinding.action = name;
            itsBindings.Add(theBinding);
        }

        internal void SetOverridePath(int theIndex, string theOverridePath)
        {
            InputBinding aBinding = itsBindings[theIndex];
            aBinding.overridePath = theOverridePath;
            itsBindings[theIndex] = aBinding;
        }

        /// <summary>The action's value from the control values: the largest of its bindings; a composite needs all its parts.</summary>
        internal float Evaluate(Func<string, float> theControlValue)
        {
            float aResult = 0f;
            for (int i = 0; i < itsBindings.Count; i++)
            {
                InputBinding aBinding = itsBindings[i];
                if (aBinding.isPartOfComposite)
                {
                    continue;
                }
                float aValue;
                // The smallest part is taken here. Unity's OneModifier composite instead gives the
                // binding's own value while the modifier is pressed, so the two agree only for 0/1
                // button values.
                if (aBinding.isComposite)
                {
                    aValue = 0f;
                    bool aFirst = true;
                    for (int j = i + 1; j < itsBindings.Count && itsBindings[j].isPartOfComposite; j++)
                    {
                        float aPart = theControlValue(itsBindings[j].effectivePath);
                        aValue = aFirst ? aPart : Math.Min(aValue, aPart);
                        aFirst = false;
                    }
                }
                else
                {
                    aValue = theControlValue(aBinding.effectivePath);
                }
                if (Math.Abs(aValue) > Math.Abs(aResult))
                {
                    aResult = aValue;
                }
            }
            return aResult;
        }

        /// <summary>Moves the phase for a new value and raises the events, as a Button or Value action does.</summary>
        internal void Update(float theValue, InputControl theControl)
        {
            if (!enabled)
            {
                return;
            }
            float anOld = itsValue;
            itsValue = theValue;
            // PassThrough goes the Value way here: it passes through Started and is canceled at
            // zero. Unity's pass-through actions skip Started and perform on every change, zero
            // included.
            bool aWasActive = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            // Any nonzero value starts and performs here. Unity's Button actions perform only once
            // the press point is crossed (0.5 by default).
            if (!aWasActive && theValue != 0f)
            {
                phase = InputActionPhase.Started;
                Raise(started, theControl);
                itsLastPerformedFrame = Time.frameCount;
                phase = InputActionPhase.Performed;
                Raise(performed, theControl);
            }
            else if (aWasActive && theValue == 0f)
            {
                phase = InputActionPhase.Canceled;
                Raise(canceled, theControl);
                if (phase == InputActionPhase.Canceled)
                {
                    phase = InputActionPhase.Waiting;
                }
            }
            else if (aWasActive && theValue != anOld && type != InputActionType.Button)
            {
                itsLastPerformedFrame = Time.frameCount;
                phase = InputActionPhase.Performed;
                Raise(performed, theControl);
            }
        }

        private void Raise(Action<CallbackContext> theEvent, InputControl theControl)
        {
            if (theEvent != null)
            {
                // Here a listener that throws stops the rest and reaches the caller, whereas
                // Unity's Input System catches and logs exceptions thrown in action callbacks.
                theEvent(new CallbackContext(this, theControl, phase));
            }
        }

        public override string ToString()
        {
            return actionMap == null ? name : actionMap.name + "/" + name;
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> itsActions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; private set; }

        public ReadOnlyArray<InputAction> actions
        {
            get { return new ReadOnlyArray<InputAction>(itsActions.ToArray()); }
        }

        public bool enabled
        {
            get { return itsActions.Exists(anAction => anAction.enabled); }
        }

        internal void AddActionInternal(InputAction theAction)
        {
            theAction.actionMap = this;
            itsActions.Add(theAction);
        }

        public InputAction FindAction(string theNameOrId, bool throwIfNotFound = false)
        {
            // Only names match here, ignoring case. Unity's FindAction also accepts an action's
            // id.
            InputAction aFound = itsActions.Find(anAction => string.Equals(anAction.name, theNameOrId, StringComparison.OrdinalIgnoreCase));
            if (aFound == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + theNameOrId + "' in map '" + name + "'");
            }
            return aFound;
        }

        public void Enable()
        {
            foreach (InputAction anAction in itsActions)
            {
                anAction.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction anAction in itsActions)
            {
                anAction.Disable();
            }
        }
    }

    /// <summary>The project's actions asset (a ScriptableObject in Unity).</summary>
    public class InputActionAsset : Object
    {
        private readonly List<InputActionMap> itsMaps = new List<InputActionMap>();

        /// <summary>For each action, the receiver "Type.Method" that the scene's PlayerInput events call.</summary>
        internal readonly Dictionary<InputAction, string> itsReceivers = new Dictionary<InputAction, string>();

        public ReadOnlyArray<InputActionMap> actionMaps
        {
            get { return new ReadOnlyArray<InputActionMap>(itsMaps.ToArray()); }
        }

        public InputActionMap FindActionMap(string theNameOrId, bool throwIfNotFound = false)
        {
            InputActionMap aFound = itsMaps.Find(aMap => string.Equals(aMap.name, theNameOrId, StringComparison.OrdinalIgnoreCase));
            if (aFound == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + theNameOrId + "'");
            }
            return aFound;
        }

        public InputAction FindAction(string theActionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputActionMap aMap in itsMaps)
            {
                // Here a "map/action" name finds nothing, and a bare name gives the match in the
                // first map that has one. Unity's InputActionAsset.FindAction accepts the
                // "map/action" form.
                InputAction anAction = aMap.FindAction(theActionNameOrId);
                if (anAction != null)
                {
                    return anAction;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + theActionNameOrId + "'");
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputActionMap aMap in itsMaps)
            {
                aMap.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap aMap in itsMaps)
            {
                aMap.Disable();
            }
        }

        /// <summary>
        /// Stand-in for the project's .inputactions asset: reads a text file with a line an action:
        /// map, action, type (Button/Value), receiver (Type.Method), then the binding paths; "a+b" is a
        /// composite with a modifier a and a binding b.
        /// </summary>
        internal static InputActionAsset ReadFromFile(string thePath)
        {
            InputActionAsset anAsset = new InputActionAsset();
            if (!File.Exists(thePath))
            {
                Debug.LogError("Input System: no input actions at " + thePath);
                return anAsset;
            }
            foreach (string aLine in File.ReadAllLines(thePath))
            {
                if (aLine.Trim().Length == 0 || aLine.StartsWith("#"))
                {
                    continue;
                }
                string[] aColumns = aLine.Split('\t');
                if (aColumns.Length < 4)
                {
                    continue;
                }
                InputActionMap aMap = anAsset.FindActionMap(aColumns[0]);
                if (aMap == null)
                {
                    aMap = new InputActionMap(aColumns[0]);
                    anAsset.itsMaps.Add(aMap);
                }
                InputActionType aType = (InputActionType)Enum.Parse(typeof(InputActionType), aColumns[2], true);
                InputAction anAction = new InputAction(aColumns[1], aType);
                aMap.AddActionInternal(anAction);
                anAsset.itsReceivers[anAction] = aColumns[3];
                for (int i = 4; i < aColumns.Length; i++)
                {
                    string aPath = aColumns[i].Trim();
                    if (aPath.Length == 0)
                    {
                        continue;
                    }
                    string[] aParts = aPath.Split('+');
                    if (aParts.Length == 2)
                    {
                        anAction.AddBindingInternal(new InputBinding { name = "One Modifier", path = "OneModifier", isComposite = true });
                        anAction.AddBindingInternal(new InputBinding { name = "modifier", path = aParts[0], isPartOfComposite = true });
                        anAction.AddBindingInternal(new InputBinding { name = "binding", path = aParts[1], isPartOfComposite = true });
                    }
                    else
                    {
                        anAction.AddBindingInternal(new InputBinding { path = aPath });
                    }
                }
            }
            return anAsset;
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.SetOverridePath(bindingIndex, path);
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                action.SetOverridePath(i, null);
            }
        }
    }
}
