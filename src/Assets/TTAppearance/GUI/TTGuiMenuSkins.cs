/*
 * Builds and manages a scrollable popup list of skins. Callers first call SetSkinDefault, then
 * OpenMenu with a skin list and the selected skin. RefreshButtons destroys the previous entry
 * buttons and clones a template entry for each skin. It stacks the clones top-down in the scroll
 * content and registers them with the toggle group, followed by the fixed default button.
 * ResizeMenu then sizes the menu, the viewport and the content from the entry count. Releasing an
 * entry calls SetSelected on its skin. The add button and closing are passed on through the
 * EventCreateSkin and EventClosed callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuSkins : TTGuiControl
{
    /// <summary>
    /// Number of entry rows, the default button included, that the viewport shows before the
    /// scrollbar appears and the menu stops growing.
    /// </summary>
    public int itsMaxEntries = 3;

    public Action EventClosed;
    public Action EventCreateSkin;

    public TTGuiButton itsButtonAddSkin;
    public TTGuiButtonSkinMenuEntry itsButtonDefault;
    public RectTransform itsRectTransformMenu;
    public RectTransform itsRectTransformButtonTrash;
    public RectTransform itsRectTransformFooter;

    /// <summary>
    /// Fetched again on every refresh from this GameObject; it is not cached in StartInternal.
    /// </summary>
    private TTGuiToggleGroup itsToggleGroup;

    public TTGuiButtonSkinMenuEntry itsButtonTemplate;
    public RectTransform itsRectTransformScrollview;
    public RectTransform itsRectTransformScrollviewContent;
    public TTGuiScrollRect itsScrollRect;
    public Scrollbar itsScrollbar;

    /// <summary>
    /// Only the cloned per-skin entries; the default button is never in this list, so it is never
    /// destroyed.
    /// </summary>
    private List<TTGuiButtonSkinMenuEntry> itsButtons = new List<TTGuiButtonSkinMenuEntry>();

    private TTGUI itsTTGui;


    //////////////////////////////////
    // KGFMonobehaviour
    //////////////////////////////////
    public override void StartInternal()
    {
        base.StartInternal();

        // The default button is subscribed once here, while each cloned entry is subscribed in
        // RefreshButtons when it is created.
        itsButtonDefault.EventReleased += HandleEventButtonSkinReleased;
        itsButtonAddSkin.EventReleased += HandleEventButtonAddSkinReleased;

        itsTTGui = KGFAccessor.GetObject<TTGUI>();
    }


    /// <summary>
    /// Rebuilds every entry from scratch, so calling it repeatedly does not pile up buttons.
    /// </summary>
    public void RefreshButtons(List<TTGuiSkin> theListOfSkins, TTGuiSkin theSelectedSkin)
    {
        List<TTGuiSkin> thelist = theListOfSkins;

        // clean up first
        foreach (TTGuiButtonSkinMenuEntry button in itsButtons)
        {
            // Destroying the old clones drops their EventReleased subscriptions with them.
            GameObject.Destroy(button.gameObject);
        }

        // toggle group. clear first
        itsButtons.Clear();
        itsToggleGroup = GetComponent<TTGuiToggleGroup>();
        itsToggleGroup.ClearButtons();

        // resize necessary stuff.
        float aSizeButtonEx = itsRectTransformButtonTrash.sizeDelta.y;
        float aSizeButton = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        float aSizeButtonX = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.x;

        // make new buttons depending on the number of skins
        int j = 0;
        foreach (TTGuiSkin skin in thelist)
        {
            // Each clone gets StartInternal called by hand before use, so it is initialised right
            // away.
            TTGuiButtonSkinMenuEntry aButton = GameObject.Instantiate(itsButtonTemplate);
            aButton.StartInternal();
            aButton.gameObject.SetActive(true);
            aButton.SetScrollRect(itsScrollRect);
            aButton.SetSkin(skin);

            // check if selected
            if (skin == theSelectedSkin)
            {
                aButton.SetToggled(true);
            }

            aButton.EventReleased += HandleEventButtonSkinReleased;

            // resize, position
            RectTransform aRect = aButton.gameObject.GetComponent<RectTransform>();
            aRect.SetParent(itsRectTransformScrollviewContent, false);

            // top -> down position
            aRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aSizeButtonEx + aSizeButton * j, aSizeButton);
            // resize
            aRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aSizeButtonX);

            // reset scale and z position
            KGFUtility.SetScaleRecursively(aRect, Vector3.one);
            // Cloned objects keep the template's scale and z, so both are reset after reparenting.
            KGFUtility.SetLPZ(aRect, 0f);

            // attach 
            itsButtons.Add(aButton);
            itsToggleGroup.AddButton(aButton);

            j++;
        }

        itsButtonDefault.SetScrollRect(itsScrollRect);

        // override toggle group and button ordering for the default button
        itsToggleGroup.AddButton(itsButtonDefault);

        // check default button for selection
        if (itsButtonDefault.GetSkin() == theSelectedSkin)
        {
            itsButtonDefault.SetToggled(true);
        }

        // set scrollbar on if needed
        if (thelist.Count + 1 > itsMaxEntries)
        {
            itsScrollbar.gameObject.SetActive(true);
        }
        else
        {
            itsScrollbar.gameObject.SetActive(false);
        }

        // resize the menu
        ResizeMenu(j);
    }

    /// <summary>
    /// Must follow a RefreshButtons that created at least one entry, since it indexes the last
    /// entry in itsButtons.
    /// </summary>
    public void ScrollToTop()
    {
        // scroll view to top
        itsScrollRect.verticalNormalizedPosition = 1f;

        // after that, open rename input field and select text.
        // to do that, we need to fire the event off the last button.
        itsButtons[itsButtons.Count - 1].HandleButtonRenameReleased(null, null);
    }

    public void SetSkinDefault(TTGuiSkin theSkinDefault)
    {
        itsButtonDefault.SetSkin(theSkinDefault);
    }

    public void OpenMenu(List<TTGuiSkin> theListOfSkins, TTGuiSkin theSelectedSkin)
    {
        // The menu is activated before the buttons are rebuilt.
        OpenMenu(true, itsRectTransformMenu);
        RefreshButtons(theListOfSkins, theSelectedSkin);
    }


    /// <summary>
    /// Worked example with footer 40 and row 60: one skin gives 2 rows, so the menu is 40 + 128 +
    /// 120 = 288, the viewport is 120 and the content is 120. Five skins are capped at 3 rows, so
    /// the menu is 348 and the viewport 180, while the content is 360 and scrolls.
    /// </summary>
    private void ResizeMenu(int theNumberOfButtons)
    {
        float aFootersize = itsRectTransformFooter.sizeDelta.y;
        float aButtonSize = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        float aButtonlabelrename = 128;

        int aMaxButtons = itsMaxEntries;

        // theNumberOfButtons + itsButtonDefault
        if (theNumberOfButtons + 1 < itsMaxEntries)
        {
            aMaxButtons = theNumberOfButtons + 1;
        }

        float aSizeYMenu = aFootersize + aButtonlabelrename + aMaxButtons * aButtonSize;
        // here we are counting all buttons
        itsRectTransformMenu.sizeDelta = new Vector2(itsRectTransformMenu.sizeDelta.x, aSizeYMenu);

        // here only the maximum amount of buttons
        itsRectTransformScrollview.sizeDelta = new Vector2(itsRectTransformScrollview.sizeDelta.x, aMaxButtons * aButtonSize);

        // here we are taking all buttons + default button
        itsRectTransformScrollviewContent.sizeDelta = new Vector2(itsRectTransformScrollviewContent.sizeDelta.x, (theNumberOfButtons + 1) * aButtonSize);
    }

    /// <summary>
    /// Passing false hides the menu without raising EventClosed.
    /// </summary>
    public void CloseMenu(bool theSendEvent = true)
    {
        OpenMenu(false, itsRectTransformMenu);

        // forward event
        if (theSendEvent == true && EventClosed != null)
        {
            EventClosed();
        }
    }

    private void OpenMenu(bool theOpen, RectTransform theRectTransformMenu)
    {
        // The same flag drives both the TTGUI lock and this object's active state, so opening and
        // closing stay paired.
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(theOpen);
        gameObject.SetActive(theOpen);
    }


    /// <summary>
    /// The menu does not re-toggle anything here; it only forwards the choice to the skin.
    /// </summary>
    private void HandleEventButtonSkinReleased(TTGuiButton theButton, PointerEventData theData)
    {
        (theButton as TTGuiButtonSkinMenuEntry).GetSkin().SetSelected();
    }

    private void HandleEventButtonAddSkinReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (EventCreateSkin != null)
        {
            EventCreateSkin();
        }
    }
}
