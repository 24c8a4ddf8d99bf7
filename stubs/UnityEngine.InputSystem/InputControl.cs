// Stand-in for Unity's Input System (UnityEngine.InputSystem.InputControl, InputDevice, InputDeviceChange,
// InputSystem): controls named by their path, the devices that the player connects, and the list of the
// enabled actions.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; protected set; }
        public InputDevice device { get; protected set; }

        /// <summary>The control's path, e.g. "/Keyboard/a".</summary>
        public string path
        {
            get { return device == null || device == this ? "/" + name : "/" + device.name + "/" + name; }
        }

        internal InputControl(string theName, InputDevice theDevice)
        {
            name = theName;
            device = theDevice;
        }

        public override string ToString()
        {
            return GetType().Name + ":" + path;
        }
    }

    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged
    }

    public class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> itsControls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        protected InputDevice(string theName) : base(theName, null)
        {
            device = this;
        }

        /// <summary>The control of this device named theName (made on first use).</summary>
        internal InputControl GetControl(string theName)
        {
            InputControl aControl;
            if (!itsControls.TryGetValue(theName, out aControl))
            {
                aControl = CreateControl(theName);
                itsControls[theName] = aControl;
            }
            return aControl;
        }

        internal virtual InputControl CreateControl(string theName)
        {
            return new InputControl(theName, this);
        }
    }

    /// <summary>A device made from the layout name of a binding path ("Keyboard", "Mouse", ...).</summary>
    internal class StandInDevice : InputDevice
    {
        public StandInDevice(string theName) : base(theName)
        {
        }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> itsDevices = new List<InputDevice>();
        internal static readonly List<InputAction> itsActions = new List<InputAction>();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static ReadOnlyArray<InputDevice> devices
        {
            get { return new ReadOnlyArray<InputDevice>(itsDevices.ToArray()); }
        }

        /// <summary>The actions that are enabled now.</summary>
        public static List<InputAction> ListEnabledActions()
        {
            List<InputAction> aList = new List<InputAction>();
            foreach (InputAction anAction in itsActions)
            {
                if (anAction.enabled)
                {
                    aList.Add(anAction);
                }
            }
            return aList;
        }

        /// <summary>The device named theName, added (and announced) on first use.</summary>
        internal static InputDevice GetDevice(string theName, Func<InputDevice> theCreate)
        {
            foreach (InputDevice aDevice in itsDevices)
            {
                if (string.Equals(aDevice.name, theName, StringComparison.OrdinalIgnoreCase))
                {
                    return aDevice;
                }
            }
            InputDevice aNew = theCreate();
            itsDevices.Add(aNew);
            if (onDeviceChange != null)
            {
                onDeviceChange(aNew, InputDeviceChange.Added);
            }
            return aNew;
        }
    }
}
