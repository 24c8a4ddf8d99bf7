/*
 * Turns Unity Input System callbacks into drawing-app actions. Each public handler receives an
 * InputAction.CallbackContext and forwards to TTData, the paint inspector, the draw workspace, the
 * layer area or the two transparency sliders. Start caches those objects through KGFAccessor and
 * then applies the saved binding overrides, so every handler relies on Start having run first.
 * Toggle-style handlers call a start method when the action triggered in that callback and an end
 * method otherwise. Value handlers read a float and write it straight into brush color, brush size
 * or layer alpha.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using UnityEngine.SceneManagement;

public class TTInput : KGFObject
{

	private TTData itsData;
	private TTGuiPanelInspectorPaint itsInspectorPaint;
	private TTGuiWorkspaceDraw itsWorkspaceDraw;
	private TTGuiLayerArea itsLayerArea;
	private TTSceneGraph itsSceneGraph;

	[Header("References")]
	public TTGuiSlider itsSliderLayerTransparency;
	public TTGuiSlider itsSliderLayerTransparencyMulti;

	[SerializeField]
	private PlayerInput _playerInput;

	[Header("Settings")]
	[SerializeField, Range(.01f, .1f)]
	private float _brushSizeSpeed = .040f;

	private void Start()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		itsInspectorPaint = KGFAccessor.GetObject<TTGuiPanelInspectorPaint>();
		itsWorkspaceDraw = KGFAccessor.GetObject<TTGuiWorkspaceDraw>();
		itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();

		ApplyOverrides();
	}

	/// <summary>
	/// Clears all binding overrides on each action that is enabled at call time. It then re-applies
	/// an override for every binding whose default path is a key in TTGlobals.GetInputOverrides,
	/// using that key's value as the new path. Actions that are disabled when this runs are left
	/// untouched.
	/// </summary>
	public void ApplyOverrides()
	{
		Dictionary<string, string> theOverrides = TTGlobals.GetInputOverrides();
		InputAction[] actions =
			InputSystem.ListEnabledActions().ToArray();

		foreach (var action in actions)
		{
			action.RemoveAllBindingOverrides();

			var bindings = action.bindings;
			for (int i = 0; i < bindings.Count; i++)
			{
				if (theOverrides.ContainsKey(bindings[i].path))
				{
					// The index comes from GetBindingIndex rather than from i, so when two
					// bindings on the action match each other, the first of them receives the
					// override.
					int bIndex = GetBindingIndex(action, bindings[i]);
					action.ApplyBindingOverride(bIndex, theOverrides[bindings[i].path]);
				}
			}
		}
	}

	
	/// <summary>
	/// Scans the bindings in order and returns the index of the first one for which Matches
	/// succeeds. It returns 0 when nothing matches, which is the same value as a match on the first
	/// binding.
	/// </summary>
	public int GetBindingIndex(InputAction theAction, InputBinding theBinding)
	{
		for (int i = 0; i < theAction.bindings.Count; ++i)
		{
			InputBinding b = theAction.bindings[i];
			if (b.Matches(theBinding))
			{
				return i;
			}
		}
		return 0;
	}

	public void DeleteNode(InputAction.CallbackContext context)
	{
		// The action is acted on only in the callback where it triggered; any other callback for
		// the same action does nothing here.
		if (context.action.triggered)
		{
			itsData.DeleteNode();
		}
	}

	public void DuplicateNode(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.DuplicateLayer();
		}
	}

	/// <summary>
	/// Any callback in which the action triggered starts aiming, and every other callback ends it.
	/// Recording, Zoom, Select and PickColor follow the same start/end pattern.
	/// </summary>
	public void Aiming(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetAimingStart();
		}
		else
		{
			itsData.SetAimingEnd();
		}
	}

	public void GroupLayers(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.GroupSelectedLayers();
		}
	}
	public void UnGroupLayers(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.UnGroupSelectedLayers();
		}
	}

	public void Recording(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetRecordingStart();
		}
		else
		{
			itsData.SetRecordingStop();
		}
	}
	public void Zoom(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetZoomStart();
		}
		else
		{
			itsData.SetZoomEnd();
		}
	}
	public void Select(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetSelectStart();
		}
		else
		{
			itsData.SetSelectEnd();
		}
	}
	public void Erase(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetEraserStart();
		}
		else
		{
			// The end case raises TTData's EventEraserEnd directly instead of calling an end
			// setter as the other toggles do.
			itsData.EventEraserEnd.Invoke();
		}
	}

	public void Flip(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.FlipNode();
		}
	}
	
	public void PickColor(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.SetColorPickingStart();
		}
		else
		{
			itsData.SetColorPickingEnd();
		}
	}

	public void NewLayer(InputAction.CallbackContext context)
	{
		
		if (context.action.triggered)
		{
			// Only in paint mode does the action create a layer. From any other GUI mode the first
			// press just switches to paint mode, and a further press is needed to add a layer.
			if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
			{
				TTGuiFlash.GenerateFlash(null);
				// All pointers are lifted before CreateNewLayer and put down again afterwards, so
				// no pointer stays down across the layer change.
				itsWorkspaceDraw.AllPointersUp();
				itsLayerArea.CreateNewLayer();
				itsWorkspaceDraw.AllPointersDown();
			}
			else
			{
				itsLayerArea.SwitchToPaintMode();
			}
		}
	}

	public void ScaleUp(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			// ScaleUp, ScaleDown, ZoomIn and ZoomOut each raise a TTData event once per triggered
			// callback, with no end case.
			itsData.EventNodeScaleUp.Invoke();
		}
	}
	public void ScaleDown(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.EventNodeScaleDown.Invoke();
		}
	}

	public void ZoomIn(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.EventZoomIn.Invoke();
		}
	}
	public void ZoomOut(InputAction.CallbackContext context)
	{
		if (context.action.triggered)
		{
			itsData.EventZoomOut.Invoke();
		}
	}

	public void ColorHue(InputAction.CallbackContext context)
	{
		// The brush color is kept as HSLA packed into a Color: r holds hue, g saturation, b
		// luminance and a alpha. Each of the four color handlers replaces one channel with the
		// action's float and writes the whole color back, leaving the other three channels
		// unchanged.
		Color theColor = itsData.GetBrushColorHSLA();
		theColor.r = context.action.ReadValue<float>();
		itsData.SetBrushColorHSLA(theColor);
	}

	public void ColorSaturation(InputAction.CallbackContext context)
	{
		Color theColor = itsData.GetBrushColorHSLA(); 
		theColor.g = context.action.ReadValue<float>();
		itsData.SetBrushColorHSLA(theColor);
	}
	public void ColorLuminance(InputAction.CallbackContext context)
	{
		Color theColor = itsData.GetBrushColorHSLA();
		theColor.b = context.action.ReadValue<float>();
		itsData.SetBrushColorHSLA(theColor);
	}
	public void ColorAlpha(InputAction.CallbackContext context)
	{
		Color theColor = itsData.GetBrushColorHSLA();
		theColor.a = context.action.ReadValue<float>();
		itsData.SetBrushColorHSLA(theColor);
	}

	public void BrushSize(InputAction.CallbackContext context)
	{
		// Sets an absolute size from the action's value, unlike BrushSizeScroll, which steps
		// relative to the current size.
		itsInspectorPaint.SetBrushSize(context.action.ReadValue<float>());
	}

	public void BrushSizeScroll(InputAction.CallbackContext context)
	{
		// Only the sign of the scroll delta matters, and each nonzero callback moves the size by
		// exactly _brushSizeSpeed. For example, with size x 0.30, speed 0.04 and delta -120,
		// SetBrushSize receives 0.26. A zero delta returns early.
		float delta = context.action.ReadValue<float>();
		if(delta==0f)
		{
			return;
		}

		Vector3 theBrushSize = itsInspectorPaint.itsBrushometer.GetSize();
		float theSizeTarget = theBrushSize.x;

		if(delta<0f)
		{
			theSizeTarget = theBrushSize.x-_brushSizeSpeed;
		}
		else if(delta>0f)
		{
			theSizeTarget = theBrushSize.x+_brushSizeSpeed;
		}

		itsInspectorPaint.SetBrushSize(theSizeTarget);
	}

	public void LayerAlpha(InputAction.CallbackContext context)
	{
		ChangeLayerAlpha(context.action.ReadValue<float>());
	}

    private void ChangeLayerAlpha(float theAlpha)
    {
        // The slider is chosen by the number of selected root nodes. Two or more use the
        // multi-selection slider, exactly one uses the single slider, and none changes nothing.
        // Both sliders get the value with the flag true.
        List<TTSceneGraphNode> theNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
		bool theMultiSlider = false;
		if(theNodesSelected.Count>1)
		{
			theMultiSlider = true;
		}
		if(theNodesSelected.Count>0)
		{
			if(theMultiSlider)
			{
				itsSliderLayerTransparencyMulti.SetValue(theAlpha, true);
			}
			else{
				itsSliderLayerTransparency.SetValue(theAlpha, true);
			}
		}
    }

    public void MidiAxis(InputAction.CallbackContext context)
	{

		// Only logs the action; it changes no state.
		Debug.Log ("MidiAxis: " + context.action);

	}

	public void Escape()
	{
		itsData.Escape();
	}


	/// <summary>
	/// Activating or deactivating the PlayerInput turns every handler routed through it on or off
	/// together.
	/// </summary>
	public void SetPlayerInputActive(bool active){
		if(active){
			_playerInput.ActivateInput();
		}else{
			_playerInput.DeactivateInput();
		}
	}
}
