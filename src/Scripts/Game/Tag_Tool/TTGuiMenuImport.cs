/*
 * Forwards taps on the photo and picture buttons to the menu manager's handlers for adding a photo
 * or an image. It passes null as the sender and keeps the original pointer data.
 */
using UnityEngine;
using KGF;
using UnityEngine.EventSystems;

public class TTGuiMenuImport : TTGuiControl
{
	// Dependencies
	private TTGuiMenuManager itsMenuManager;

	// Variables
	public TTGuiButton itsButtonTakePhoto;
	public TTGuiButton itsButtonImportPicture;

	public override void StartInternal ()
	{
		base.StartInternal ();

		itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

		itsButtonTakePhoto.EventTap += HandleEventButtonTakePhoto;
		itsButtonImportPicture.EventTap += HandleEventButtonImportPicture;
	}

	private void HandleEventButtonTakePhoto(object theObject, PointerEventData theData)
	{
		itsMenuManager.HandleEventButtonAddPhoto(null, theData);
	}

	private void HandleEventButtonImportPicture(object theObject, PointerEventData theData)
	{
		itsMenuManager.HandleEventAddImage(null, theData);
	}
}
