/*
 * Routes taps in the help menu. The header returns to the main menu, and three buttons open the
 * welcome, credits and support menus through the menu manager. The community button opens an
 * external web page with Application.OpenURL. The handlers are only subscribed in StartInternal.
 */
using KGF;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuHelp : TTGuiControl
{
	// Dependencies
	private TTGuiMenuManager itsMenuManager;

	// Variables
	public TTGuiButton itsButtonHeader;
	public TTGuiButton itsButtonWelcomeScreens;
	public TTGuiButton itsButtonCommunity;
	public TTGuiButton itsButtonCredits;
	public TTGuiButton itsButtonSupport;
	

	public override void StartInternal()
	{
		base.StartInternal();

		itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

		itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
		itsButtonWelcomeScreens.EventReleased += HandleButtonWelcomeScreensReleased;
		itsButtonCommunity.EventReleased += HandleButtonCommunityReleased;
		itsButtonCredits.EventReleased += HandleEventButtonCreditsReleased;
		itsButtonSupport.EventReleased += HandleEventButtonSupportReleased;
	}
	
    private void HandleEventButtonCreditsReleased(TTGuiButton theButton, PointerEventData theData)
    {
		itsMenuManager.OpenMenuCredits(true);
    }

	private void HandleEventButtonSupportReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuSettingsSupport(true);
	}

	private void HandleButtonWelcomeScreensReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuWelcome(true);
	}

	private void HandleButtonCommunityReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// The page opens outside the application, for example in the system browser.
		Application.OpenURL("https://www.drawing-community.example/");
	}

	private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuMain(true);
	}
}
