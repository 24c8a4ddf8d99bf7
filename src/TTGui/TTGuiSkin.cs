/*
 * Holds a named skin: a map from control type to a style of ten colors, for the icon and the
 * button background in each interaction state. It also holds a selected flag, and each change to
 * that flag raises EventSkinSelected or EventSkinDeselected with the skin.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class TTGuiSkin
{
	public enum eControlType
	{
		/// <summary>
		/// The numeric order matters: TTGuiSkinManager assigns parsed style entries to these types
		/// by position, and the first entry goes to eContainer.
		/// </summary>
		eContainer = 0,
		eButton,
		eToggle,
		eButtonMenu,
		eToggleMenu,
		eSliderBackground,
		eSliderForeground,
		eContainerMeta,
		eButtonMeta,
		eDeckItem,
		ePanelSwitcher,
		eButtonRecord,
	}

	public class TTGuiControlStyle
	{
		/// <summary>
		/// These defaults stay until colors read from skin data replace them.
		/// </summary>
		public Color itsColorIconNormal = new Color(0.65882355f, 0.65882355f, 0.65882355f, 1f);
		public Color itsColorIconDisabled = new Color(0.2509804f, 0.2509804f, 0.2509804f, 1);
		public Color itsColorIconPressed = new Color(1, 1, 1, 1);
		public Color itsColorIconToggled = new Color(1, 1, 1, 1);
		public Color itsColorIconHover = new Color(1, 1, 1, 1);
		public Color itsColorButtonNormal = new Color(0.14901961f, 0.14901961f, 0.14901961f, 1);
		public Color itsColorButtonDisabled = new Color(0.101960786f, 0.101960786f, 0.101960786f, 1);
		public Color itsColorButtonPressed = new Color(0.23137255f, 0.23137255f, 0.23137255f, 1);
		public Color itsColorButtonToggled = new Color(0.14901961f, 0.14901961f, 0.14901961f, 1);
		public Color itsColorButtonHover = new Color(1, 1, 1, 1);
	}

	private string itsName;

	public Dictionary<eControlType, TTGuiControlStyle> itsControlStyles = new Dictionary<eControlType, TTGuiControlStyle>();

	public Action<TTGuiSkin> EventSkinSelected;
	public Action<TTGuiSkin> EventSkinDeselected;

	private bool itsIsSelected = false;

	public void SetName(string theName)
	{
		itsName = theName;
	}

	public string GetName()
	{
		return itsName;
	}

	/// <summary>
	/// The flag is set before the event fires, so handlers already see GetSelected return true.
	/// </summary>
	public void SetSelected()
	{
		itsIsSelected = true;
		
		if (EventSkinSelected != null)
		{
			EventSkinSelected(this);
		}
	}

	public void SetDeselected()
	{
		itsIsSelected = false;
		
		if (EventSkinDeselected != null)
		{
			EventSkinDeselected(this);
		}
	}

	public bool GetSelected()
	{
		return itsIsSelected;
	}
}
