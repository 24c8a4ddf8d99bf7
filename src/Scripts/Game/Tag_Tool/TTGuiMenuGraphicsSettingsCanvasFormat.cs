/*
 * Lets the user choose the canvas resolution. The choices are automatic, four fixed sizes, or a
 * custom width and height typed into an input panel. Each button handler writes the choice to
 * TTGlobals, and the larger presets and the custom option are blocked unless the Pro purchase flag
 * is set. HandleEventSettingsChanged reads the stored settings back to decide which button is
 * toggled and what the custom button's label shows. OnEnable runs the same sync so the menu
 * matches the stored settings whenever it appears. StartInternal must run first, because it
 * fetches the dependencies and subscribes every handler.
 */
using System;
using UnityEngine;
using KGF;
using UnityEngine.EventSystems;
using TMPro;

public class TTGuiMenuGraphicsSettingsCanvasFormat : TTGuiControl
{
	// Dependencies
	private TTGuiMenuManager itsMenuManager;
	private TTIAPManager itsIAPManager;
	private TTGuiMessageSystem itsMessageSystem;
	private TTDisplayManager itsDisplayManager;

	public TTGuiPanelInputResolution itsPanelInputResolution;
	public TTGuiButton itsButtonBack;
	public TTGuiButton itsButton1024;
	public TTGuiButton itsButton1280;
	public TTGuiButton itsButton1920;
	public TTGuiButton itsButton3840;
	public TTGuiButton itsButtonCustom;
	public TTGuiButton itsButtonAuto;

	/// <summary>
	/// Text shown with the custom button, filled with the stored custom size in the form " (WxH)".
	/// </summary>
	[SerializeField] private TMP_Text _customButtonLabel;

    /// <summary>
    /// Badges marking Pro-only options, hidden once Pro has been purchased.
    /// </summary>
    public GameObject[] itsIconsPro;

    public override void StartInternal ()
	{
		base.StartInternal();

		itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
		itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();
		itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
		itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();

		// No button reacts until StartInternal has run, because the handlers are only subscribed
		// here.
		itsButtonBack.EventReleased += HandleButtonBackReleased;
		itsButton1024.EventReleased += HandleButton1024Released;
		itsButton1280.EventReleased += HandleButtonButton1280Released;
		itsButton1920.EventReleased += HandleButton1920Released;
		itsButton3840.EventReleased += HandleButton3840Released;
		itsButtonCustom.EventReleased += HandleButtonCustomReleased;
		itsButtonAuto.EventReleased += HandleButtonAutoReleased;

		// The panel reports its result as one string in the form "width;height", which
		// HandleEventFinishedInput parses.
		itsPanelInputResolution.EventFinishedInput += HandleEventFinishedInput;
	}

	private void HandleButtonAutoReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingCanvasResolutionAuto(true);
		TTGlobals.SetCanvasDefaultFormat(CanvasFormat.Auto);
	}

	private void HandleEventFinishedInput(string theString)
    {
        // Expects "width;height". Input without a semicolon or with non-numeric parts throws here,
        // before any setting is written.
        string[] values = theString.Split(';');
        int w = int.Parse(values[0]);
        int h = int.Parse(values[1]);
        // Float division keeps the fraction, for example "1600;900" gives 1.777…; integer division
        // would give 1.
        float aspect = (float)w / (float) h;
        // The custom width and height are stored before the canvas setting changes, so the custom
        // button label can show them.
        TTGlobals.SetCanvasResolutionCustomWidth(w);
        TTGlobals.SetCanvasResolutionCustomHeight(h);
        TTGlobals.SetSettingCanvas(w, aspect);
    }

	private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuGraphicsSettings(true);
	}
	
	private void HandleButton1024Released(TTGuiButton theButton, PointerEventData theData)
	{
		// Width 1024 with 4:3 makes the settings refresh compute a height of round(1024 / 1.333…)
		// = 768, which toggles this button.
		TTGlobals.SetSettingCanvas(1024, 4.0f/3.0f);
		TTGlobals.SetCanvasDefaultFormat(CanvasFormat.f1024x768);
    }
	
	private void HandleButtonButton1280Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingCanvas(1280, 16.0f/9.0f);
		TTGlobals.SetCanvasDefaultFormat(CanvasFormat.f1280x720);
	}
	
	private void HandleButton1920Released(TTGuiButton theButton, PointerEventData theData)
	{
		// Without Pro, the choice is refused: auto mode is cleared, all menus close and the Pro
		// message appears, and the canvas is left unchanged.
		if(TTGlobals.GetSetting(TTSetting.PurchasedPro) == false)
		{
			TTGlobals.SetSettingCanvasResolutionAuto(false);
            itsMenuManager.CloseAll();
			itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
			return;
		}
		
		TTGlobals.SetSettingCanvas(1920, 16.0f/9.0f);
		TTGlobals.SetCanvasDefaultFormat(CanvasFormat.f1920x1080);
	}

	private void HandleButton3840Released(TTGuiButton theButton, PointerEventData theData)
	{
		// Same Pro check as the 1920 preset.
		if(TTGlobals.GetSetting(TTSetting.PurchasedPro) == false)
		{
			TTGlobals.SetSettingCanvasResolutionAuto(false);
			itsMenuManager.CloseAll();
			itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
			return;
		}
		
		TTGlobals.SetSettingCanvas(3840, 16.0f/9.0f);
		TTGlobals.SetCanvasDefaultFormat(CanvasFormat.f3840x2160);
	}
	
	private void HandleButtonCustomReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Unlike the presets, a refusal here only shows the message; menus stay open and the auto
		// flag is untouched.
		if(TTGlobals.GetSetting(TTSetting.PurchasedPro) == false)
		{
			itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
			return;
		}

		// The size the user enters comes back later through HandleEventFinishedInput.
		itsPanelInputResolution.Open();
	}

	/// <summary>
	/// Clears every toggle so that the refresh below leaves exactly one button toggled.
	/// </summary>
	private void DisableAllButtons()
	{
		itsButton1024.SetToggled(false);
		itsButton1280.SetToggled(false);
		itsButton1920.SetToggled(false);
		itsButton3840.SetToggled(false);
		itsButtonCustom.SetToggled(false);
		itsButtonAuto.SetToggled(false);
	}

	protected override void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
	{
		base.HandleEventSettingsChanged(arg1, theSetting);
		
		// The custom size fields are handled by the separate check below, so a change to one of
		// them does not re-toggle the buttons.
		if(theSetting == TTSetting.CanvasResolution || theSetting == TTSetting.CanvasResolutionAuto)
		{			
			DisableAllButtons();
			
			// Auto mode takes priority over any stored resolution.
			if(TTGlobals.GetSettingCanvasResolutionAuto())
			{
				itsButtonAuto.SetToggled(true);
				return;
			}
			
			int aResolution = TTGlobals.GetSettingCanvasResolution();
			
			float aAspect = TTGlobals.GetSettingCanvasAspect();
			// Height is derived from width and aspect. For example, 1920 / (16/9) = 1080 and
			// rounds to 1080, so the 1920 button is chosen. Rounding absorbs float error in the
			// stored aspect.
			int aHeight = Mathf.RoundToInt((float)aResolution/aAspect);
			
			if(aResolution == 1024 && aHeight == 768)
			{
				itsButton1024.SetToggled(true);
			}
			else if(aResolution == 1280 && aHeight == 720)
			{
				itsButton1280.SetToggled(true);
			}
			else if(aResolution == 1920 && aHeight == 1080)
			{
				itsButton1920.SetToggled(true);
			}
			else if(aResolution == 3840 && aHeight == 2160)
			{
				itsButton3840.SetToggled(true);
			}
			else
			{
				// Any width and height pair that is not one of the four presets counts as custom,
				// for example 1600x900.
				itsButtonCustom.SetToggled(true);
			}
		}

		if (theSetting == TTSetting.CanvasResolutionCustomWidth || theSetting == TTSetting.CanvasResolutionCustomHeight)
		{
			int width = TTGlobals.GetCanvasResolutionCustomWidth();
			int height = TTGlobals.GetCanvasResolutionCustomHeight();
			// Example: width 1600 and height 900 give " (1600x900)".
			_customButtonLabel.text = " (" + width + "x" + height + ")";
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		// Feeds both setting groups through the change handler, so the toggles and the custom
		// label match the stored values each time the menu is enabled.
		HandleEventSettingsChanged (null, TTSetting.CanvasResolution);
		HandleEventSettingsChanged (null, TTSetting.CanvasResolutionCustomWidth);
		
		UpdateProIcons ();
		UpdateAutoButtonText ();
	}

	private void UpdateProIcons()
	{
		bool aPurchasedPro = TTGlobals.GetSetting (TTSetting.PurchasedPro);

        foreach (GameObject theIcon in itsIconsPro)
        {
            // A badge is active only while Pro has not been purchased.
            theIcon.SetActive (!aPurchasedPro);
        }
	}

	private void UpdateAutoButtonText()
	{
		// The display manager is fetched here if StartInternal has not yet set it.
		if (!itsDisplayManager)
		{
			itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();
		}
		Vector2 aResolution = itsDisplayManager.GetCanvasResolutionForAutoMode();
		int aWidth = (int)Mathf.RoundToInt(aResolution.x);
		int aHeight = (int)Mathf.RoundToInt(aResolution.y);
		string aLocalizationString = LocalizationManager.GetLocalizedString("M_Automatic");
		// Produces the localized word followed by the size, for example "<localized text>
		// (1920x1080)".
		itsButtonAuto.SetText(string.Format("{0} ({1}x{2})", aLocalizationString, aWidth, aHeight));
	}
}
