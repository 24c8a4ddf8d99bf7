/*
 * Provides a reusable yes/no dialog. Callers set the text and the yes and no callbacks before the
 * dialog is enabled, because OnEnable lays out the buttons from which callbacks are set. With both
 * callbacks set, the panel is split in half. With one callback missing, that button is hidden and
 * the other takes the full width. A press runs its callback and then closes every menu, unless
 * ForceMenuClose was cleared beforehand.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuYesNo : TTGuiControl
{

    private TTGuiMenuManager itsMenuManager;

    public RectTransform itsPanelMenu;
    public TTGuiButton itsButtonYes;
    public TTGuiButton itsButtonNo;
    public Text itsText;

    private Action itsEventYes;
    private Action itsEventNo;

    /// <summary>
    /// One-shot override: when cleared, the next press skips CloseAll and sets this back to true,
    /// so the following press closes as usual.
    /// </summary>
    public bool ForceMenuClose = true;

    ///////////////////////////////////////
    /// KGF Monobehavior
    ///////////////////////////////////////
    public override void StartInternal()
    {
        base.StartInternal();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        itsButtonYes.EventReleased += HandleButtonYesReleased;
        itsButtonNo.EventReleased += HandleButtonNoReleased;
    }

    private void HandleButtonYesReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The callback runs before the menus close, so a callback that sets ForceMenuClose to
        // false or opens another menu takes effect first.
        if (itsEventYes != null)
        {
            itsEventYes();
        }

        if (ForceMenuClose == true)
        {
            itsMenuManager.CloseAll();
        }
        else
        {
            ForceMenuClose = true;
        }
    }

    private void HandleButtonNoReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsEventNo != null)
        {
            itsEventNo();
        }

        if (ForceMenuClose == true)
        {
            itsMenuManager.CloseAll();
        }
        else
        {
            ForceMenuClose = true;
        }
    }

    /// <summary>
    /// These callbacks persist across openings until replaced, so a later dialog keeps an old
    /// callback unless the caller sets or clears it.
    /// </summary>
    public void SetEventYes(Action theEventYes)
    {
        itsEventYes = theEventYes;
    }

    public void SetEventNo(Action theEventNo)
    {
        itsEventNo = theEventNo;
    }

    public void SetText(string theText)
    {
        itsText.text = theText;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The manager is null until StartInternal runs, and the layout is skipped in that case.
        if (itsMenuManager != null)
        {
            // set visibility for both depending on the number of buttons that are added.
            itsButtonNo.gameObject.SetActive(true);
            itsButtonYes.gameObject.SetActive(true);

            // divide by two
            float aSize = itsPanelMenu.rect.width;
            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aSize / 2);
            itsButtonNo.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aSize / 2, aSize / 2);

            // remove depending on previously defined event methods - notice that you have to set them BEFORE
            if (itsEventNo == null)
            {
                itsButtonNo.gameObject.SetActive(false);
                itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aSize);
            }
            else if (itsEventYes == null)
            {
                itsButtonYes.gameObject.SetActive(false);
                itsButtonNo.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aSize);
            }
        }
    }

}
