/*
 * Menu with buy and restore buttons: once StartInternal has looked up the TTIAPManager and
 * subscribed to both buttons' taps, Buy calls its Purchase and Restore calls its Restore.
 */
using UnityEngine;
using KGF;
using UnityEngine.EventSystems;

public class TTGuiMenuBuy : TTGuiControl
{
	// Dependencies
	private TTIAPManager itsIAPManager;

	// Variables
	public TTGuiButton itsButtonBuy;
	public TTGuiButton itsButtonRestore;

	public override void StartInternal ()
	{
		base.StartInternal ();

		itsIAPManager = KGFAccessor.GetObject<TTIAPManager>();

		itsButtonBuy.EventTap += HandleEventButtonBuy;
		itsButtonRestore.EventTap += HandleEventButtonRestore;
	}

	private void HandleEventButtonBuy(object theObject, PointerEventData theData)
	{
		itsIAPManager.Purchase();
	}

	private void HandleEventButtonRestore(object theObject, PointerEventData theData)
	{
		itsIAPManager.Restore();
	}
}
