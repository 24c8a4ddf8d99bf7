// Stand-in for Unity's Input System (UnityEngine.InputSystem.PlayerInput) with the behaviour "Invoke Unity
// Events": the scene's component holds the project's actions asset and calls, for each action's started,
// performed and canceled, the method that the scene wired to it. The asset and that wiring come from
// StreamingAssets/Input/Tagtool Input Actions.txt (see InputActionAsset).
using System;
using System.Reflection;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField]
        private InputActionAsset m_Actions;

        [SerializeField]
        private string m_DefaultActionMap;

        private InputActionMap itsCurrentActionMap;
        private bool itsInputIsActive;

        public InputActionAsset actions
        {
            get
            {
                // the project's actions: read from the file when the scene's asset holds none
                if (m_Actions == null || m_Actions.actionMaps.Count == 0)
                {
                    m_Actions = InputActionAsset.ReadFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, "Input", "Tagtool Input Actions.txt"));
                    WireReceivers();
                }
                return m_Actions;
            }
            set
            {
                m_Actions = value;
                WireReceivers();
            }
        }

        public string defaultActionMap
        {
            get { return m_DefaultActionMap; }
            set { m_DefaultActionMap = value; }
        }

        public InputActionMap currentActionMap
        {
            get { return itsCurrentActionMap; }
            set
            {
                if (itsCurrentActionMap != null && itsInputIsActive)
                {
                    itsCurrentActionMap.Disable();
                }
                itsCurrentActionMap = value;
                if (itsCurrentActionMap != null && itsInputIsActive)
                {
                    itsCurrentActionMap.Enable();
                }
            }
        }

        public bool inputIsActive
        {
            get { return itsInputIsActive; }
        }

        public void ActivateInput()
        {
            if (itsCurrentActionMap == null)
            {
                InputActionAsset anAsset = actions;
                itsCurrentActionMap = string.IsNullOrEmpty(m_DefaultActionMap) ? (anAsset.actionMaps.Count > 0 ? anAsset.actionMaps[0] : null) : anAsset.FindActionMap(m_DefaultActionMap);
            }
            itsInputIsActive = true;
            if (itsCurrentActionMap != null)
            {
                itsCurrentActionMap.Enable();
            }
        }

        public void DeactivateInput()
        {
            itsInputIsActive = false;
            if (itsCurrentActionMap != null)
            {
                itsCurrentActionMap.Disable();
            }
        }

        protected virtual void OnEnable()
        {
            ActivateInput();
        }

        protected virtual void OnDisable()
        {
            DeactivateInput();
        }

        private void WireReceivers()
        {
            if (m_Actions == null)
            {
                return;
            }
            foreach (var anEntry in m_Actions.itsReceivers)
            {
                string aReceiver = anEntry.Value;
                Action<InputAction.CallbackContext> aCall = aContext => CallReceiver(aReceiver, aContext);
                anEntry.Key.started += aCall;
                anEntry.Key.performed += aCall;
                anEntry.Key.canceled += aCall;
            }
        }

        /// <summary>Calls "Type.Method" on the receiver: a component of that type on this object or a parent, else the scene's one.</summary>
        private void CallReceiver(string theReceiver, InputAction.CallbackContext theContext)
        {
            int aDot = theReceiver.LastIndexOf('.');
            if (aDot < 0)
            {
                return;
            }
            Type aType = FindType(theReceiver.Substring(0, aDot));
            if (aType == null)
            {
                Debug.LogError("PlayerInput: no type for receiver " + theReceiver);
                return;
            }
            Component aTarget = null;
            for (Transform aTransform = transform; aTransform != null && aTarget == null; aTransform = aTransform.parent)
            {
                aTarget = aTransform.GetComponent(aType);
            }
            if (aTarget == null)
            {
                MethodInfo aFind = typeof(Object).GetMethod("FindObjectOfType", Type.EmptyTypes).MakeGenericMethod(aType);
                aTarget = aFind.Invoke(null, null) as Component;
            }
            if (aTarget == null)
            {
                return;
            }
            string aMethodName = theReceiver.Substring(aDot + 1);
            foreach (MethodInfo aMethod in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (aMethod.Name != aMethodName)
                {
                    continue;
                }
                ParameterInfo[] aParameters = aMethod.GetParameters();
                if (aParameters.Length == 1 && aParameters[0].ParameterType == typeof(InputAction.CallbackContext))
                {
                    aMethod.Invoke(aTarget, new object[] { theContext });
                    return;
                }
                if (aParameters.Length == 0)
                {
                    if (theContext.performed)
                    {
                        aMethod.Invoke(aTarget, null);
                    }
                    return;
                }
            }
        }

        private static Type FindType(string theName)
        {
            foreach (Assembly anAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type aType = anAssembly.GetType(theName, false);
                if (aType != null)
                {
                    return aType;
                }
            }
            return null;
        }
    }
}
