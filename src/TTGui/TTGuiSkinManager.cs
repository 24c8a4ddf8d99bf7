/*
 * Builds skins from text read by TTFileIO, tracks the active skin and pushes its styles to
 * registered controls. KGFAwake subscribes to the read-finished event, and its handler parses
 * every skin and then picks the current one from PlayerPrefs, so GetControlStyle returns null
 * until that has run. Selecting a skin, directly or through the skin's EventSkinSelected, stores
 * its key and restyles every control registered with RegisterControl that has not been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class TTGuiSkinManager : KGFObject
{
	public Dictionary<string, TTGuiSkin> itsSkins = new Dictionary<string, TTGuiSkin>();

	public TTFileIO itsFileIO;

	public TTGUI itsGui;

	private List<TTGuiControl> itsGuiControls = new List<TTGuiControl>();

	private TTGuiSkin itsSkinCurrent;

	public List<TTGuiSkin> GetSkins()
	{
		return itsSkins.Values.ToDynList();
	}

	/// <summary>
	/// Runs KGFAwake, then starts and styles every control under itsGui, inactive ones included.
	/// </summary>
	public void ExecuteFromEditor()
	{
		KGFAwake();
		TTGuiControl[] aControls = itsGui.GetComponentsInChildren<TTGuiControl>(true);
		foreach (TTGuiControl aControl in aControls)
		{
			aControl.StartInternal();
			aControl.UpdateStyle(GetControlStyle(aControl.itsControlType));
		}
	}

	protected override void KGFAwake()
	{
		base.KGFAwake();
		itsFileIO.EventFinishedReadingSkins += HandleFinishedReadingSkins;
	}

	private static string StripComments(string aString)
	{
		var aBlockComments = @"(@(?:""[^""]*"")+|""(?:[^""\n\\]+|\\.)*""|'(?:[^'\n\\]+|\\.)*')|//.*|/\*(?s:.*?)\*/";
		return Regex.Replace(aString, aBlockComments, "$1");
	}

	private void HandleFinishedReadingSkins()
	{
		foreach (string aSkinKey in itsFileIO.GetSkinData().Keys)
		{
			TTGuiSkin aNewSkin = new TTGuiSkin();
			aNewSkin.EventSkinSelected += HandleEventSkinSelected;
			aNewSkin.SetName(aSkinKey);
			// Add throws if a skin with this key is already stored, for instance if the event
			// fires a second time.
			itsSkins.Add(aSkinKey, aNewSkin);
			string aSkinDataString = itsFileIO.GetSkinData()[aSkinKey];
			if (aSkinDataString != string.Empty)
			{
				string aStringStripedFromComments = StripComments(aSkinDataString);
				// Each '#'-separated entry that does not start with '<' is one style of ten
				// ';'-separated colors. It goes to the control type whose number equals its order
				// among those entries, and entries starting with '<' do not advance the index.
				string[] aLines = aStringStripedFromComments.Split('#');
				int aIndex = 0;
				foreach (string aLine in aLines)
				{
					if (aLine[0] != '<')
					{
						string[] aStyleValues = aLine.Split(';');
						TTGuiSkin.TTGuiControlStyle aControlStyle = new TTGuiSkin.TTGuiControlStyle();
						aControlStyle.itsColorIconNormal = ReadColor(aStyleValues[0]);
						aControlStyle.itsColorIconDisabled = ReadColor(aStyleValues[1]);
						aControlStyle.itsColorIconPressed = ReadColor(aStyleValues[2]);
						aControlStyle.itsColorIconToggled = ReadColor(aStyleValues[3]);
						aControlStyle.itsColorIconHover = ReadColor(aStyleValues[4]);
						aControlStyle.itsColorButtonNormal = ReadColor(aStyleValues[5]);
						aControlStyle.itsColorButtonDisabled = ReadColor(aStyleValues[6]);
						aControlStyle.itsColorButtonPressed = ReadColor(aStyleValues[7]);
						aControlStyle.itsColorButtonToggled = ReadColor(aStyleValues[8]);
						aControlStyle.itsColorButtonHover = ReadColor(aStyleValues[9]);
						aNewSkin.itsControlStyles.Add((TTGuiSkin.eControlType)aIndex, aControlStyle);
						aIndex++;
					}
				}
			}
		}

		itsSkinCurrent = GetCurrentSkin();
	}

	public TTGuiSkin.TTGuiControlStyle GetControlStyle(TTGuiSkin.eControlType theControlType)
	{
		try
		{
			// Any failure, including no current skin or no style for the type, is logged and
			// yields null.
			return itsSkinCurrent.itsControlStyles[theControlType];
		}
		catch (Exception e)
		{
			Debug.Log("No controly style for control: " + theControlType.ToString() + ", exception: " + e);
		}
		return null;
	}

	private Color ReadColor(string theColorString)
	{
		// Expects four comma-separated integers r, g, b, a from 0 to 255, with surrounding spaces
		// allowed; "255, 128, 0, 255" becomes (1, 0.502, 0, 1).
		string[] aColorDataStrings = theColorString.Split(',');
		System.Globalization.NumberStyles aStyles = System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowThousands;
		float aFloatRed = (int.Parse(aColorDataStrings[0], aStyles) / 255f);
		float aFloatGreen = (int.Parse(aColorDataStrings[1], aStyles) / 255f);
		float aFloatBlue = (int.Parse(aColorDataStrings[2], aStyles) / 255f);
		float aFloatAlpha = (int.Parse(aColorDataStrings[3], aStyles) / 255f);

		Color aNewColor = new Color(aFloatRed, aFloatGreen, aFloatBlue, aFloatAlpha);
		return aNewColor;
	}

	public void SetCurrentSkin(TTGuiSkin theCurrentSkin)
	{
		// Finds the key by reference and stores it under "currentskin"; First throws if the skin
		// is not in itsSkins.
		PlayerPrefs.SetString("currentskin", itsSkins.First(theEntry => theEntry.Value == theCurrentSkin).Key);
		itsSkinCurrent = theCurrentSkin;
		UpdateStyleForControls();
	}

	public TTGuiSkin GetCurrentSkin()
	{
		// Falls back to the key "default" when nothing is stored, and returns null if that key was
		// not loaded.
		string anActiveSkinName = PlayerPrefs.GetString("currentskin", "default");
		if (itsSkins.ContainsKey(anActiveSkinName) == false)
		{
			Debug.Log("skin with name: " + anActiveSkinName + " was not loaded!");
			return null;
		}
		return itsSkins[anActiveSkinName];
	}

	private void UpdateStyleForControls()
	{
		for (int i = 0; i < itsGuiControls.Count; i++)
		{
			itsGuiControls[i].UpdateStyle(GetControlStyle(itsGuiControls[i].itsControlType));
		}
	}

	public void RegisterControl(TTGuiControl theControl)
	{
		theControl.EventDestroy += HandleControlDestroyed;
		itsGuiControls.Add(theControl);
	}

	private void HandleControlDestroyed(TTGuiControl theControl)
	{
		itsGuiControls.Remove(theControl);
	}

	private void HandleEventSkinSelected(TTGuiSkin theSkin)
	{
		SetCurrentSkin(theSkin);
	}
}
