// Stand-in for the devices behind Unity's Input System: the player feeds keys and MIDI here. A control is
// named by its binding path ("<Keyboard>/a", "<MidiDevice>/note060", "<MidiDevice>/control001"); each
// enabled action whose effective binding path names it gets its started / performed / canceled events.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class StandInInput
    {
        private static readonly Dictionary<string, float> itsControlValues = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Presses the control at theBindingPath (value 1).</summary>
        public static void Press(string theBindingPath)
        {
            SetValue(theBindingPath, 1f);
        }

        /// <summary>Releases the control at theBindingPath (value 0).</summary>
        public static void Release(string theBindingPath)
        {
            SetValue(theBindingPath, 0f);
        }

        /// <summary>Sets the value of the control at theBindingPath and updates the enabled actions.</summary>
        public static void SetValue(string theBindingPath, float theValue)
        {
            InputControl aControl = GetControl(theBindingPath);
            itsControlValues[theBindingPath] = theValue;
            foreach (InputAction anAction in InputSystem.ListEnabledActions())
            {
                anAction.Update(anAction.Evaluate(GetValue), aControl);
            }
        }

        /// <summary>A MIDI note on (theVelocity above 0, 0..1) or off (0) on the MIDI device: control "note" + 3 digits.</summary>
        public static void SendMidiNote(int theNoteNumber, float theVelocity)
        {
            Minis.MidiDevice aDevice = GetMidiDevice();
            Minis.MidiNoteControl aNote = (Minis.MidiNoteControl)aDevice.GetControl(Minis.MidiNoteControl.GetName(theNoteNumber));
            if (theVelocity > 0f)
            {
                aDevice.RaiseNoteOn(aNote, theVelocity);
            }
            else
            {
                aDevice.RaiseNoteOff(aNote);
            }
            SetValue("<MidiDevice>/" + aNote.name, theVelocity);
        }

        /// <summary>A MIDI control change (theValue 0..1) on the MIDI device: control "control" + 3 digits.</summary>
        public static void SendMidiControl(int theControlNumber, float theValue)
        {
            Minis.MidiDevice aDevice = GetMidiDevice();
            Minis.MidiValueControl aControl = (Minis.MidiValueControl)aDevice.GetControl(Minis.MidiValueControl.GetName(theControlNumber));
            aDevice.RaiseControlValue(aControl, theValue);
            SetValue("<MidiDevice>/" + aControl.name, theValue);
        }

        /// <summary>Connects the MIDI device (announced to the onDeviceChange listeners there are).</summary>
        public static void ConnectMidiDevice()
        {
            GetMidiDevice();
        }

        private static float GetValue(string theBindingPath)
        {
            float aValue;
            return theBindingPath != null && itsControlValues.TryGetValue(theBindingPath, out aValue) ? aValue : 0f;
        }

        private static Minis.MidiDevice GetMidiDevice()
        {
            return (Minis.MidiDevice)InputSystem.GetDevice("MidiDevice", () => new Minis.MidiDevice());
        }

        /// <summary>The control a binding path names, on its device ("&lt;Layout&gt;/control").</summary>
        private static InputControl GetControl(string theBindingPath)
        {
            string aPath = theBindingPath ?? "";
            int aSlash = aPath.IndexOf('/');
            string aLayout = (aSlash < 0 ? aPath : aPath.Substring(0, aSlash)).Trim('<', '>');
            string aName = aSlash < 0 ? aPath : aPath.Substring(aSlash + 1);
            InputDevice aDevice = string.Equals(aLayout, "MidiDevice", StringComparison.OrdinalIgnoreCase) ? GetMidiDevice() : InputSystem.GetDevice(aLayout, () => new StandInDevice(aLayout));
            return aDevice.GetControl(aName);
        }
    }
}
