/*
 * Handles pointer input on the favourites panel. A tap is passed to each favourite control under
 * the pointer, or clears the scene graph's favourite selection if none is hit. A drag depth range
 * selects each control whose top or bottom edge lies inside it. Start must run first, since it
 * fetches the shared scene graph and favourite list through KGFAccessor. Depths are compared as
 * fractions of panel height, measured down from the top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class TTGuiSelectionFavouriteArea : TTGuiSelection
{
	#region FIELDS
	//
	//FIELDS
	//
	public RectTransform itsPanelFavourites;
	private TTSceneGraph itsSceneGraph;
	private TTGuiFavouriteList itsTTGuiFavouriteList;
	private TTGUI itsTTGui;
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	public override void Start()
	{
		base.Start();
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsTTGuiFavouriteList = KGFAccessor.GetObject<TTGuiFavouriteList>();
		itsTTGui = KGFAccessor.GetObject<TTGUI>();
	}

	//we need to deselect favourites when clicking on empty panel space
	public void OnTap(PointerEventData theData)
	{
		Dictionary<Guid, TTGuiFavouriteControl> aFavouritesControls = itsTTGuiFavouriteList.GetControls();
		bool aPointerInFavouriteControl = false;
		foreach (TTGuiFavouriteControl aTTFavouriteControl in aFavouritesControls.Values)
		{
			// Every control containing the point gets the tap, so overlapping controls each handle
			// it.
			if (RectTransformUtility.RectangleContainsScreenPoint(aTTFavouriteControl.GetRectTransform(), theData.position))
			{
				aTTFavouriteControl.HandleEventButtonTap (null, null);
				aPointerInFavouriteControl = true;
			}
		}
		if (aPointerInFavouriteControl == false)
		{
			// The selection is cleared before listeners are notified, so they see the emptied
			// state.
			itsSceneGraph.ClearFavouritesSelected();
			itsSceneGraph.FavouriteSelectionChanged();
		}
	}
	protected override void UpdateSelection(float theDepth1, float theDepth2)
	{
		float aPanelHeight = itsPanelFavourites.rect.height;
        //the local y values normalized to the panel, then flipped up down
        float aFlippedPointerDepth1 = Mathf.Abs((theDepth1 - itsPanelFavourites.rect.yMin) / aPanelHeight - 1f);
        float aFlippedPointerDepth2 = Mathf.Abs((theDepth2 - itsPanelFavourites.rect.yMin) / aPanelHeight - 1f);

        // Min and max order the range, so the drag direction does not matter.
        float aPointerDepth1 = Mathf.Min(aFlippedPointerDepth1, aFlippedPointerDepth2);
        float aPointerDepth2 = Mathf.Max(aFlippedPointerDepth1, aFlippedPointerDepth2);

        Dictionary<Guid, TTGuiFavouriteControl> aFavouriteControls = itsTTGuiFavouriteList.GetControls();
		{
			foreach (TTGuiFavouriteControl aTTGuiFavouriteControl in aFavouriteControls.Values)
			{
				RectTransform aTTGuiFavouriteControlRectTransform = aTTGuiFavouriteControl.GetRectTransform();
				float aDepthMinInPanelDepth = Mathf.Abs(aTTGuiFavouriteControlRectTransform.localPosition.y) / aPanelHeight;
                //+itsTTGuiFavouriteList.itsSpacing since position is top-left, but depth should be bottom of controll
                float aDepthMaxInPanelDepth = (Mathf.Abs(aTTGuiFavouriteControlRectTransform.localPosition.y) + aTTGuiFavouriteControlRectTransform.rect.height + itsTTGuiFavouriteList.itsSpacing) / aPanelHeight;

				// Comparisons are strict, so a range lying wholly inside one control crosses
				// neither edge and selects nothing.
				if ((aPointerDepth2 > aDepthMinInPanelDepth)&&(aPointerDepth1 < aDepthMinInPanelDepth)||
                    (aPointerDepth2 > aDepthMaxInPanelDepth)&&(aPointerDepth1 < aDepthMaxInPanelDepth))
				{
					aTTGuiFavouriteControl.Select(true);
				}
				else
				{
					// Controls outside the range are deselected, so the selection follows only the
					// current range.
					aTTGuiFavouriteControl.Select(false);
				}
			}
		}
	}
	#endregion

	#region PRIVATE_METHODS
	//
	//PRIVATE
	//
	#endregion
}
