/*
 * Lists every enabled input action with its keyboard and MIDI binding, and lets the user remap the
 * MIDI binding. Tapping a MIDI button makes it blink and marks it as waiting. The next note or
 * control change from any connected MIDI device then becomes a path override stored in TTGlobals.
 * RefreshButtons applies the overrides and rebuilds all rows from a template, and it also keeps
 * two button-keyed maps that the MIDI handler reads. Keyboard buttons are shown but made
 * non-interactable, so only MIDI bindings can be reassigned here.
 */
using System;
using KGF;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Minis;
using UnityEngine.UI;

/// <summary>
/// Holds the references for one row. Each row is cloned from the template by RefreshButtons.
/// </summary>
public class TTGuiMenuInputBindingEntry : KGFObject
{
	public Text itsLabelActionTitle;
	public Text itsBindingKeyboarTitle;
	public Text itsBindingMidiTitle;
	
	public GameObject itsButtonUnassignedKeyboard;
	public TTGuiButton itsButtonBindingKeyboard;
	public TTGuiButton itsButtonBindingMidi;
	public GameObject itsButtonUnassignedMidi;
}

public class TTGuiMenuInputBindings : TTGuiControl
{
	// Dependencies
	private TTNetworkClient itsNetworkClient;
	private TTGuiSpriteManager itsSpriteManager;
	private TTInput itsInput;
	private TTGuiMenuManager itsPanelTop;
	private TTGUI itsTTGui;

	// Variables
	public TTGuiButton itsButtonHeader;
	public TTGuiButton itsButtonResetAllToDefaultValues;
	public RectTransform itsContainer;

	/// <summary>
	/// Maps each row button to the first binding of its type, or to null when the action has no
	/// such binding. Both maps are cleared and refilled on every refresh.
	/// </summary>
	private Dictionary<TTGuiButton, InputBinding?> itsInputBingings = new Dictionary<TTGuiButton, InputBinding?>();
	private Dictionary<TTGuiButton, InputAction> itsInputActions = new Dictionary<TTGuiButton, InputAction>();
	/// <summary>
	/// The button waiting for a MIDI control, or null when no remap is pending.
	/// </summary>
	private TTGuiButton itsCurrentBlinkingButton;
	private List<TTGuiMenuInputBindingEntry> itsListEntries = new List<TTGuiMenuInputBindingEntry>();
	
	public TTGuiMenuInputBindingEntry itsButtonTemplate;

	public override void StartInternal()
	{
		base.StartInternal();
		
		itsTTGui = KGFAccessor.GetObject<TTGUI>();
		itsInput = KGFAccessor.GetObject<TTInput>();
		itsPanelTop = KGFAccessor.GetObject<TTGuiMenuManager>();

		itsButtonHeader.EventTap += HandleEventButtonHeaderTap;
		itsButtonResetAllToDefaultValues.EventTap += HandleEventButtonResetTap;
		// Devices already connected are replayed as "Added", so their MIDI events are hooked as
		// well as those of devices plugged in later.
		InputSystem.onDeviceChange += HandleInputDeviceChange;
		foreach (InputDevice aDevice in InputSystem.devices)
		{
			HandleInputDeviceChange(aDevice, InputDeviceChange.Added);
		}
	}

	private void HandleInputDeviceChange(InputDevice theDevice, InputDeviceChange theChange)
	{
		// Only additions subscribe; other device changes are ignored.
		if (theChange != InputDeviceChange.Added) return;

		MidiDevice aMidiDevice = theDevice as MidiDevice;
		
		if (aMidiDevice == null) return;

        aMidiDevice.onWillNoteOn += HandleMidiDeviceNoteOn;
        aMidiDevice.onWillControlValue += HandleMidiDeviceContolChange;
	}

	private void HandleMidiControlActivated(string theControlName)
	{
		// MIDI input is ignored unless a button is waiting for it.
		if (itsCurrentBlinkingButton != null)
		{
			if (itsInputBingings.ContainsKey(itsCurrentBlinkingButton))
			{
				InputBinding? aMidiInputBinding = itsInputBingings[itsCurrentBlinkingButton];
				InputAction aInputAction = itsInputActions[itsCurrentBlinkingButton];

				// Only the device part of the path is kept, and the control name is swapped in.
				// For example, "<MidiDevice>/note060" with control "note064" becomes
				// "<MidiDevice>/note064".
				string[] component = aMidiInputBinding.Value.path.Split('/');
				component[1] = theControlName;
				string aNewPath = component[0] + "/" + component[1];
				int aBindingIndex = itsInput.GetBindingIndex(aInputAction, aMidiInputBinding.Value);

				// The override is keyed by the binding's path as built, not by the current
				// override.
				AddOverride(aMidiInputBinding.Value.path, aNewPath);
				// The waiting state is cleared before the rebuild, so the new rows start without a
				// pending remap.
				itsCurrentBlinkingButton = null;

				BlinkPressedButton(null);
				RefreshButtons();
			}
			else
			{
				Debug.LogError("Cannot remap binding!");
			}
		}
	}
	
	/// <summary>
	/// Any note-on counts as the chosen control; the velocity is ignored.
	/// </summary>
	private void HandleMidiDeviceNoteOn(MidiNoteControl theControl, float theValue)
	{
		HandleMidiControlActivated(theControl.name);
	}

	private void HandleMidiDeviceContolChange(MidiValueControl theControl, float theValue)
	{
		HandleMidiControlActivated(theControl.name);	
	}
	
	
	private void AddOverride(string thePath, string theNewPath)
	{
		Dictionary<string, string> aDictionary = TTGlobals.GetInputOverrides();

		// Mapping a path back to itself removes an existing override, which restores the default.
		// A new entry is added even when both paths are the same.
		if(aDictionary.ContainsKey(thePath))
		{
			if(thePath == theNewPath)
			{
				aDictionary.Remove(thePath);
			}
			else
			{
				aDictionary[thePath] = theNewPath;
			}
		}
		else
		{
			aDictionary.Add(thePath, theNewPath);
		}

		// The dictionary is written back in full, so the change is stored through TTGlobals.
		TTGlobals.SetInputOverrides(aDictionary);
	}

	private void HandleEventButtonHeaderTap(object theObject, PointerEventData theData)
	{
		BlinkPressedButton(null);
		itsPanelTop.OpenMenuUserInterface(true);
	}

	private void HandleEventButtonResetTap(object theObject, PointerEventData theData)
	{
		// Clearing the overrides and rebuilding shows the default bindings again.
		TTGlobals.SetInputOverrides(new Dictionary<string, string>());
		RefreshButtons();
	}

	public void RefreshButtons()
	{
		// Overrides are applied before the rows are rebuilt, so the input system and the labels
		// use the same data.
		itsInput.ApplyOverrides();

		foreach (TTGuiMenuInputBindingEntry aEntry in itsListEntries)
		{
			// Old rows are destroyed and the maps cleared, so no stale button keys remain.
			Destroy(aEntry.gameObject);		
		}
		
		itsListEntries.Clear();
		itsInputBingings.Clear ();
		itsInputActions.Clear ();

		Dictionary<string, string> aOverrides = TTGlobals.GetInputOverrides ();

		foreach (InputAction aInputAction in InputSystem.ListEnabledActions())
        {
			TTGuiMenuInputBindingEntry aEntry = Instantiate(itsButtonTemplate);
			
			itsListEntries.Add(aEntry);
			
			aEntry.gameObject.SetActive(true);

			TTGuiButton aButtonKeyboard = aEntry.itsButtonBindingKeyboard;
			// Cloned buttons are started by hand, because their tap events and colors are needed
			// right away.
			aButtonKeyboard.StartInternal();
			aButtonKeyboard.EventTap += HandleEventButtonBindingPressed;
			// The blink's first color is the button's current color, so blinking alternates from
			// its normal look.
			aButtonKeyboard.GetComponent<TTGuiBlink>().itsColor1 = aButtonKeyboard.GetColor();
			
			TTGuiButton aButtonMidi = aEntry.itsButtonBindingMidi;
			aButtonMidi.StartInternal();
			aButtonMidi.EventTap += HandleEventButtonBindingPressed;
			aButtonMidi.GetComponent<TTGuiBlink>().itsColor1 = aButtonMidi.GetColor();

			// KEYBOARD

			List <InputBinding> aInputBindingsKeyboard = GetInputBindingByType (aInputAction, "Keyboard");

			if (aInputBindingsKeyboard.Count > 0)
			{
				itsInputActions.Add (aButtonKeyboard, aInputAction);
				itsInputBingings.Add (aButtonKeyboard, aInputBindingsKeyboard [0]);

				string[] aAction = aInputBindingsKeyboard[0].path.Split('/');


				string aOtherKey = "";

				// A composite binding shows its second key as well, for example "a + b".
				if (aInputBindingsKeyboard [0].isPartOfComposite) 
				{
					if(aInputBindingsKeyboard.Count > 1)
						aOtherKey = " + " + aInputBindingsKeyboard [1].path.Split ('/') [1];
				}
				aEntry.itsBindingKeyboarTitle.text = "<color=#" + TTSceneGraphColorManager.itsColorUser + ">" + aAction [1] + aOtherKey + "</color>";
				aEntry.itsButtonUnassignedKeyboard.SetActive(false);
				// Keyboard bindings are display-only; the button cannot be tapped to start a
				// remap.
				aButtonKeyboard.SetInteractable(false);
			}
			else
			{
				// Null entries keep both maps filled for every button. Hidden buttons cannot be
				// tapped, so their null values are never remapped.
				itsInputActions.Add (aButtonKeyboard, null);
				itsInputBingings.Add (aButtonKeyboard, null);

				aEntry.itsBindingKeyboarTitle.text = "unassigned";
				aButtonKeyboard.gameObject.SetActive(false);
				aEntry.itsButtonUnassignedKeyboard.SetActive(true);
			}

			// MIDI

			List <InputBinding> aInputBindingsMIDI = GetInputBindingByType (aInputAction, "MidiDevice");

			if (aInputBindingsMIDI.Count > 0)
			{
				itsInputActions.Add (aButtonMidi, aInputAction);
				itsInputBingings.Add (aButtonMidi, aInputBindingsMIDI [0]);

				// An overridden MIDI binding shows the override's control in the "others" color.
				// The default is shown in the user color.
				if( aOverrides.ContainsKey( aInputBindingsMIDI [0].path ) )
				{
					string[] aAction = aOverrides[aInputBindingsMIDI [0].path].Split('/');
					aEntry.itsBindingMidiTitle.text = "<color=#" + TTSceneGraphColorManager.itsColorOthers + ">" + aAction [1] + "</color>";
				}
				else
				{
					string[] aAction = aInputBindingsMIDI[0].path.Split('/');
					aEntry.itsBindingMidiTitle.text = "<color=#" + TTSceneGraphColorManager.itsColorUser + ">" + aAction [1] + "</color>";
				}

				aEntry.itsButtonUnassignedMidi.SetActive(false);
			}
			else
			{
				itsInputActions.Add (aButtonMidi, null);
				itsInputBingings.Add (aButtonMidi, null);

				aEntry.itsBindingMidiTitle.text = "unassigned";
				aButtonMidi.gameObject.SetActive(false);
				aEntry.itsButtonUnassignedMidi.SetActive(true);
			}

			string aActionName = aInputAction.name ?? "";
			aEntry.itsLabelActionTitle.text = aActionName;
			
			RectTransform aRectTransform = aEntry.gameObject.GetComponent<RectTransform> ();
			aRectTransform.SetParent (itsContainer, false);
			// Each new row is inserted at index 1, so later actions appear above earlier ones, all
			// below index 0.
			aRectTransform.SetSiblingIndex (1);
			aRectTransform.SetLPZ (0);
		}
		
		// The template is hidden after cloning; the header is then moved to the top.
		itsButtonTemplate.gameObject.SetActive (false);
		itsButtonHeader.GetRectTransform().SetAsFirstSibling();
	}

	private List<InputBinding> GetInputBindingByType(InputAction theInputAction, string theType)
	{
		List<InputBinding> aInputBindings = theInputAction.bindings.ToDynList ();
		List<InputBinding> aResultInputBindings = new List<InputBinding> ();

		for (int i = 0; i < aInputBindings.Count; i++)
		{
			InputBinding aInputBinding = aInputBindings [i];

			// This is a plain substring test on the path, so "<Keyboard>/space" matches
			// "Keyboard". Matches keep the action's binding order, and index 0 is used as the
			// primary binding.
			if (aInputBinding.path.Contains (theType))
				aResultInputBindings.Add (aInputBinding);
		}
		
		return aResultInputBindings;
	}

	private void HandleEventButtonBindingPressed (object theObject, PointerEventData theData)
	{
		TTGuiButton aPressedButton = theObject as TTGuiButton;

		// Tapping the waiting button again cancels the remap; tapping another button moves the
		// wait to it.
		if(itsCurrentBlinkingButton == aPressedButton)
		{
			BlinkPressedButton(null);
			itsCurrentBlinkingButton = null;
		}
		else
		{
			itsCurrentBlinkingButton = aPressedButton;
			BlinkPressedButton(itsCurrentBlinkingButton);
		}
	}

	private void BlinkPressedButton(TTGuiButton thePressedButton)
	{
		// Stops every row button before at most one starts, so passing null stops all blinking.
		foreach (KeyValuePair<TTGuiButton, InputBinding?> aItem in itsInputBingings)
		{
			aItem.Key.GetComponent<TTGuiBlink> ().StopBlinking ();
		}

		if(thePressedButton != null)
		{
			thePressedButton.GetComponent<TTGuiBlink> ().StartBlinking ();
		}
	}

	protected override void OnEnable ()
    {
        base.OnEnable ();

		// Before StartInternal the input reference is not set, so the first rebuild waits for the
		// menu to be started.
		if(GetIsStarted() == true)
		{
            RefreshButtons();
        }
    }

	/// <summary>
	/// Logs the first binding of the action that raised the callback.
	/// </summary>
	public void MidiAxis (InputAction.CallbackContext context)
	{
		Debug.Log ("MidiAxis: " + context.action.bindings [0].ToString ());
	}

	public void MidiButton (InputAction.CallbackContext context)
	{
		Debug.Log ("MidiButton: " + context.action.bindings [0].ToString ());
	}
}
