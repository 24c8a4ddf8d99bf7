/*
 * A menu entry button for one skin, with a "more" button that can be swapped for trash and rename
 * buttons. Pressing "more" goes through every entry under the same parent, expanding this one and
 * collapsing the others. Rename opens the shared input panel and subscribes for a single result.
 * When input finishes, the name is written to the skin, the handler unsubscribes and the label is
 * updated. SetSkin must run before a rename, because the panel is filled with the stored skin's
 * name.
 */
using KGF;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiButtonSkinMenuEntry : TTGuiButton
{
    public bool itsShowSubbuttons = true;

    public TTGuiButton itsButtonMore;
    public TTGuiButton itsButtonTrash;
    public TTGuiButton itsButtonRename;

    private TTGuiSkin itsSkin;
    private TTGuiPanelInput itsPanelDeckRename;

    public override void StartInternal()
    {
        // Trash and rename start hidden; ExpandSubButtons(true) is what later shows them.
        itsButtonTrash.gameObject.SetActive(false);
        itsButtonTrash.EventReleased += HandleButtonTrashReleased;

        itsButtonRename.gameObject.SetActive(false);
        itsButtonRename.EventReleased += HandleButtonRenameReleased;

        itsButtonMore.EventReleased += HandleButtonMoreReleased;

        base.StartInternal();

        // With sub-buttons disabled, the more button is hidden as well and ExpandSubButtons
        // returns early, so the entry stays a plain button.
        if(itsShowSubbuttons == false)
        {
          itsButtonMore.gameObject.SetActive(false);
          itsButtonTrash.gameObject.SetActive(false);
          itsButtonRename.gameObject.SetActive(false);
        }
    }

    private void HandleEventPanelDeckRenameFinishedInput(string theText)
    {
        itsSkin.SetName(theText);
        // Unsubscribing here limits each subscription to one finished input; every rename press
        // adds a fresh one.
        itsPanelDeckRename.EventFinishedInput -= HandleEventPanelDeckRenameFinishedInput;

        SetText(theText);
    }

    private void HandleButtonMoreReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The result includes this entry itself, which the equality check below picks out to
        // expand.
        TTGuiButtonSkinMenuEntry[] buttons = transform.parent.GetComponentsInChildren<TTGuiButtonSkinMenuEntry>();

        for(int i=0; i<buttons.Length; i++)
        {
            if(buttons[i] == this)
            {
                buttons[i].ExpandSubButtons(true);
            }else
            {
                buttons[i].ExpandSubButtons(false);
            }
        }
    }

    public void HandleButtonRenameReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The panel is kept in a field so the finish handler can unsubscribe from the same
        // instance it subscribed to.
        itsPanelDeckRename = KGFAccessor.GetObject<TTGuiPanelInput>();
        itsPanelDeckRename.EventFinishedInput += HandleEventPanelDeckRenameFinishedInput;

        string menuPlaceHolderText = KGF.GetText.GetTranslation("Enter skin name...");
        itsPanelDeckRename.Open(null, itsSkin.GetName(), "Please enter the skin name", menuPlaceHolderText, false);
    }

    public void ExpandSubButtons(bool theExpand)
    {
        if(itsShowSubbuttons == false) return;

        if (theExpand == true)
        {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(true);
            itsButtonRename.gameObject.SetActive(true);

        } else
        {
            itsButtonMore.gameObject.SetActive(true);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }
    }

    private void HandleButtonTrashReleased(TTGuiButton theButton, PointerEventData theData)
    {
    }

    public void SetSkin(TTGuiSkin theSkin)
    {
        itsSkin = theSkin;
        // itsSkin must not be null; the label takes the skin's current name.
        itsLabel.text = itsSkin.GetName();
    }

    public TTGuiSkin GetSkin()
    {
        return itsSkin;
    }
}
