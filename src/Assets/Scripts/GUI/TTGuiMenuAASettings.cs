/*
 * A menu for choosing the anti-aliasing type and the MSAA sample count, split into a main panel
 * and an MSAA subpanel. Button releases go to SwitchToAAType or SwitchMSAAQuality. Both set the
 * toggle states and then apply the choice to TTAASetting, unless updateUIOnly is true. UpdateData
 * and OpenMSAAPanel read the current setting back with updateUIOnly true, so the UI matches it
 * without applying it again. Every time the menu is enabled it returns to the main panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuAASettings : TTGuiControl
{
	[Header("References")]
	[SerializeField] private TTAASetting _itsAASetting;
	private TTGuiMenuManager _itsMenuManager;

	private MSAAQuality _currentMSAAQuality;

	private string _cachedMSAAButtonText;

	[Header("Buttons")]
	public TTGuiButton itsButtonBack;
	public TTGuiButton itsButtonBackToMain;
	public TTGuiButton itsButtonMSAASettings;
	public TTGuiText itsMSAASettingsGuiText;

	[Space(5)]
	public TTGuiButton itsButtonDisable;
	public TTGuiButton itsButtonFXAA;
	public TTGuiButton itsButtonSMAA;
	public TTGuiButton itsButtonMSAA;

	[Space(5)]
	public TTGuiButton itsButton2xMSAA;
	public TTGuiButton itsButton4xMSAA;
	public TTGuiButton itsButton8xMSAA;

	[Header("Panels")]
	[SerializeField] private GameObject _mainPanel;
	[SerializeField] private GameObject _msaaPanel;

	private void Start()
	{
		// Start hides the MSAA settings button and disables its text component.
		_cachedMSAAButtonText = itsButtonMSAASettings.GetText();
		itsMSAASettingsGuiText.enabled = false;
		itsButtonMSAASettings.gameObject.SetActive(false);
	}

	public override void StartInternal()
	{
		base.StartInternal();
			
		_itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

		itsButtonBack.EventReleased += HandleButtonBackReleased;
		itsButtonMSAASettings.EventReleased += HandleMSAASettingsReleased;

		itsButtonBackToMain.EventReleased += HandleBackToMainReleased;
		itsButtonDisable.EventReleased += HandleButtonDisableReleased;
		itsButtonFXAA.EventReleased += HandleButtonFXAAReleased;
		itsButtonSMAA.EventReleased += HandleButtonSMAAReleased;
		itsButtonMSAA.EventReleased += HandleButtonMSAAReleased;

		itsButton2xMSAA.EventReleased += Handle2xMSAAReleased;
		itsButton4xMSAA.EventReleased += Handle4xMSAAReleased;
		itsButton8xMSAA.EventReleased += Handle8xMSAAReleased;
	}

	private void SwitchToAAType(AAType type, bool updateUIOnly = false)
	{
		switch (type)
		{
			case AAType.FXAA:
				itsButtonDisable.SetToggled(false);
				itsButtonFXAA.SetToggled(true);
				itsButtonSMAA.SetToggled(false);
				itsButtonMSAA.SetToggled(false);
				// Every branch except MSAA locks the MSAA settings button. The MSAA branch leaves
				// it as it is, and HandleButtonMSAAReleased unlocks it before switching.
				itsButtonMSAASettings.SetInteractable(false);
				break;

			case AAType.SMAA:
				itsButtonDisable.SetToggled(false);
				itsButtonFXAA.SetToggled(false);
				itsButtonSMAA.SetToggled(true);
				itsButtonMSAA.SetToggled(false);
				itsButtonMSAASettings.SetInteractable(false);
				break;

			case AAType.MSAA:
				itsButtonDisable.SetToggled(false);
				itsButtonFXAA.SetToggled(false);
				itsButtonSMAA.SetToggled(false);
				itsButtonMSAA.SetToggled(true);
				break;

			case AAType.None:
				itsButtonDisable.SetToggled(true);
				itsButtonFXAA.SetToggled(false);
				itsButtonSMAA.SetToggled(false);
				itsButtonMSAA.SetToggled(false);
				itsButtonMSAASettings.SetInteractable(false);
				break;
		}

		// UI-only calls stop here so that refreshing the menu does not reapply the setting.
		if (updateUIOnly)
		{
			return;
		}

		_itsAASetting.SwitchType(type);
	}

	private void SwitchMSAAQuality(MSAAQuality quality, bool updateUIOnly = false)
	{
		// A quality that matches no case leaves the toggles unchanged and the label ending in an
		// empty count.
		string aSampleCount = "";
		switch (quality)
		{
			case MSAAQuality.x2:
				aSampleCount = "2x";
				itsButton2xMSAA.SetToggled(true);
				itsButton4xMSAA.SetToggled(false);
				itsButton8xMSAA.SetToggled(false);
				break;
			case MSAAQuality.x4:
				aSampleCount = "4x";
				itsButton2xMSAA.SetToggled(false);
				itsButton4xMSAA.SetToggled(true);
				itsButton8xMSAA.SetToggled(false);
				break;
			case MSAAQuality.x8:
				aSampleCount = "8x";
				itsButton2xMSAA.SetToggled(false);
				itsButton4xMSAA.SetToggled(false);
				itsButton8xMSAA.SetToggled(true);
				break;
		}

		// Example label for x4: " MSAA Sample Count:   4x".
		itsButtonMSAASettings.SetText(" MSAA Sample Count:   " + aSampleCount);

		if (updateUIOnly)
		{
			return;
		}
		
		_itsAASetting.SetMSAAQuality(quality);
	}

	// === HANDLER FOR MAIN MENU ===
	private void HandleButtonDisableReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchToAAType(AAType.None);
	}

	private void HandleButtonFXAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchToAAType(AAType.FXAA);
	}

	private void HandleButtonSMAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchToAAType(AAType.SMAA);
	}

	private void HandleButtonMSAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsButtonMSAASettings.SetInteractable(true);
		SwitchToAAType(AAType.MSAA);
	}

	// === HANDLER FOR MSAA SUBMENU ===
	private void Handle2xMSAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchMSAAQuality(MSAAQuality.x2);
	}

	private void Handle4xMSAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchMSAAQuality(MSAAQuality.x4);
	}

	private void Handle8xMSAAReleased(TTGuiButton theButton, PointerEventData theData)
	{
		SwitchMSAAQuality(MSAAQuality.x8);
	}

	// === HANDLER FOR NAVIGATION ===
	private void HandleBackToMainReleased(TTGuiButton theButton, PointerEventData theData)
	{
		OpenMainPanel();
	}

	private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		_itsMenuManager.OpenQualitySettings(true);
	}

	private void HandleMSAASettingsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// The button is non-interactable after any non-MSAA choice, so in that state the subpanel
		// stays closed.
		if (!theButton.GetInteractable())
		{
			return;
		}
		OpenMSAAPanel();
	}

	private void OpenMSAAPanel()
	{
		_mainPanel.SetActive(false);
		_msaaPanel.SetActive(true);

		// UpdateData syncs the type toggles and the label. The quality toggles are then synced
		// UI-only.
		UpdateData();
		MSAAQuality aMSAAQuality = _itsAASetting.GetMSAAQuality();
		SwitchMSAAQuality(aMSAAQuality, true);
	}

	private void OpenMainPanel()
	{
		_mainPanel.SetActive(true);
		_msaaPanel.SetActive(false);
	}

	// called from graphics settings menu
	public void RerouteBackButton()
	{
		// The handler is swapped so that Back opens the graphics settings menu instead of the
		// quality settings menu.
		itsButtonBack.EventReleased -= HandleButtonBackReleased;
		itsButtonBack.EventReleased += HandleRerouteBackReleased;
	}

	private void HandleRerouteBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		_itsMenuManager.OpenMenuGraphicsSettings(true);
	}

	public void UpdateData()
	{
		AAType aAAType = _itsAASetting.GetAAType();
		SwitchToAAType(aAAType, true);

		string aSampleCount = "";
		// This builds the same label as SwitchMSAAQuality but leaves the quality toggles
		// unchanged.
		switch (_itsAASetting.GetMSAAQuality())
		{
			case MSAAQuality.x2:
				aSampleCount = "2x";
				break;
			case MSAAQuality.x4:
				aSampleCount = "4x";
				break;
			case MSAAQuality.x8:
				aSampleCount = "8x";
				break;
		}

		itsButtonMSAASettings.SetText(" MSAA Sample Count:   " + aSampleCount);
	}

	protected override void OnEnable()
	{
		OpenMainPanel();
	}
}
