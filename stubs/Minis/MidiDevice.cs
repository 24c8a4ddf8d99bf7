// Stand-in for Minis (Keijiro's MIDI input for the Input System): the MIDI device and its note and value
// controls. Notes are named "note" + 3 digits, control changes "control" + 3 digits; the player feeds them
// through UnityEngine.InputSystem.StandInInput.SendMidiNote / SendMidiControl.
using System;
using UnityEngine.InputSystem;

namespace Minis
{
    public class MidiNoteControl : InputControl
    {
        internal MidiNoteControl(string theName, InputDevice theDevice, int theNoteNumber) : base(theName, theDevice)
        {
            noteNumber = theNoteNumber;
        }

        public int noteNumber { get; private set; }

        internal static string GetName(int theNoteNumber)
        {
            return "note" + theNoteNumber.ToString("D3");
        }
    }

    public class MidiValueControl : InputControl
    {
        internal MidiValueControl(string theName, InputDevice theDevice, int theControlNumber) : base(theName, theDevice)
        {
            controlNumber = theControlNumber;
        }

        public int controlNumber { get; private set; }

        internal static string GetName(int theControlNumber)
        {
            return "control" + theControlNumber.ToString("D3");
        }
    }

    public class MidiDevice : InputDevice
    {
        public event Action<MidiNoteControl, float> onWillNoteOn;
        public event Action<MidiNoteControl> onWillNoteOff;
        public event Action<MidiValueControl, float> onWillControlValue;

        public MidiDevice() : base("MidiDevice")
        {
        }

        public int channel
        {
            // Always 0 in this stub, while in Minis each device reports the MIDI channel it was
            // made for.
            get { return 0; }
        }

        internal override InputControl CreateControl(string theName)
        {
            int aNumber;
            if (theName.StartsWith("note") && int.TryParse(theName.Substring(4), out aNumber))
            {
                return new MidiNoteControl(theName, this, aNumber);
            }
            if (theName.StartsWith("control") && int.TryParse(theName.Substring(7), out aNumber))
            {
                return new MidiValueControl(theName, this, aNumber);
            }
            return base.CreateControl(theName);
        }

        internal void RaiseNoteOn(MidiNoteControl theControl, float theVelocity)
        {
            if (onWillNoteOn != null)
            {
                onWillNoteOn(theControl, theVelocity);
            }
        }

        internal void RaiseNoteOff(MidiNoteControl theControl)
        {
            if (onWillNoteOff != null)
            {
                onWillNoteOff(theControl);
            }
        }

        internal void RaiseControlValue(MidiValueControl theControl, float theValue)
        {
            if (onWillControlValue != null)
            {
                onWillControlValue(theControl, theValue);
            }
        }
    }
}
