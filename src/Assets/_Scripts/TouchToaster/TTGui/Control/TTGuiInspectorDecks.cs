/*
 * Shows deck-item actions: the insert, share and delete buttons hand off to the deck-items GUI and
 * the menu manager, and the panel shows itself whenever at least one deck item is selected and
 * hides otherwise. The subscriptions are made in StartInternal, which must run before any tap or
 * deck change is handled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiInspectorDecks : TTGuiControl
{
    private TTData itsData;
    private TTGuiDeckItems itsGuiDeckItems;
    private TTGuiMenuManager itsPanelTop;
    public TTGuiButton itsButtonInsert, itsButtonShare, itsButtonDelete;

    public override void StartInternal()
    {
        base.StartInternal();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventChangeDeckItems += new System.Action(HandleEventDeckItemsChanged);
        itsGuiDeckItems = KGFAccessor.GetObject<TTGuiDeckItems>();
        itsPanelTop = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsButtonInsert.EventTap += new System.Action<object, PointerEventData>(HandleEventButtonInsert);
        itsButtonShare.EventTap += new System.Action<object, PointerEventData>(HandleEventButtonShare);
        itsButtonDelete.EventTap += new System.Action<object, PointerEventData>(HandleEventButtonDelete);
    }

    private void HandleEventButtonInsert(object theObject, PointerEventData theData)
    {
        itsGuiDeckItems.LoadSelectedDeckItems();
    }

    private void HandleEventButtonShare(object theObject, PointerEventData theData)
    {
        itsPanelTop.OpenMenuNetworkUsers(true);
    }

    private void HandleEventButtonDelete(object theObject, PointerEventData theData)
    {
        itsGuiDeckItems.DeleteSelectedDeckItems();
    }

    private void HandleEventDeckItemsChanged()
    {
        // The selection count is read on each deck-items change event, so visibility follows the
        // latest selection.
        if (itsGuiDeckItems.GetDeckItemsSelected().Count > 0)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
