/*
 * Button that keeps one deck item and, once SetDeckItem runs, shows that item's texture on the
 * first RawImage in its own object or its children.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiDeckItem : TTGuiButton
{
    TTDeckItem itsDeckItem;

    public override void StartInternal()
    {
        base.StartInternal();
    }

    public void SetDeckItem(TTDeckItem theDeckItem)
    {
        itsDeckItem = theDeckItem;

        GetComponentInChildren<RawImage>().texture = itsDeckItem.GetTexture();
    }

    public TTDeckItem GetDeckItem()
    {
        return itsDeckItem;
    }
}
