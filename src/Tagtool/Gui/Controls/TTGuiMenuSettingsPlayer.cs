/*
 * Player settings menu that goes back to the player menu, opens the canvas format menu and starts
 * or stops video sharing. Both start buttons call SetVideoSharingStart(false) and both stop
 * buttons call SetVideoSharingStop. The Syphon start and stop buttons are swapped by TTData's
 * sharing events rather than by the taps themselves. StartInternal hides both start buttons and
 * then shows the Syphon one again, so Syphon start begins visible and Spout start hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuSettingsPlayer : TTGuiControl
{

    TTGuiMenuManager itsMenuManager;
    TTData itsData;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonCanvasFormat;
    public TTGuiButton itsButtonStartSpout;
    public TTGuiButton itsButtonStopSpout;
    public TTGuiButton itsButtonStartSyphon;
    public TTGuiButton itsButtonStopSyphon;

    public override void StartInternal()
    {
        base.StartInternal();

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsData = KGFAccessor.GetObject<TTData>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonCanvasFormat.EventReleased += HandleButtonCanvasFormatReleased;

        itsButtonStartSpout.EventTap += HandleEventButtonStartSpout;
        itsButtonStopSpout.EventTap += HandleEventButtonStopSpout;
        itsButtonStartSyphon.EventTap += HandleEventButtonStartSyphon;
        itsButtonStopSyphon.EventTap += HandleEventButtonStopSyphon;

        itsData.EventVideoSharingStart += HandleEventVideoSharingStart;
        itsData.EventVideoSharingStop += HandleEventVideoSharingStop;

        itsButtonStartSpout.gameObject.SetActive(false);
        itsButtonStartSyphon.gameObject.SetActive(false);

        itsButtonStartSyphon.gameObject.SetActive(true);
    }

    void HandleButtonCanvasFormatReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuPlayerCanvasFormat(true);
    }

    void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuPlayer(true);
    }
    private void HandleEventButtonStartSpout(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStart(false);
    }

    public void HandleEventButtonStopSpout(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStop();
    }

    private void HandleEventButtonStartSyphon(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStart(false);
    }

    public void HandleEventButtonStopSyphon(object theObject, PointerEventData theData)
    {
        itsData.SetVideoSharingStop();
    }

    /// <summary>
    /// Only the Syphon pair is swapped on these events; the Spout buttons keep their state.
    /// </summary>
    void HandleEventVideoSharingStart()
    {
        itsButtonStopSyphon.gameObject.SetActive(true);
        itsButtonStartSyphon.gameObject.SetActive(false);
    }
    void HandleEventVideoSharingStop()
    {
        itsButtonStopSyphon.gameObject.SetActive(false);
        itsButtonStartSyphon.gameObject.SetActive(true);
    }
}
