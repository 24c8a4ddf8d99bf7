/*
 * Wires three held buttons to TTData. Pressing and releasing the eraser button brackets an erasing
 * phase with SetEraserStart and SetEraserEnd, and the aimer button does the same for aiming. The
 * brush button's handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;





public class TTGuiPMPanelBrush : TTGuiControl
{

    public TTGuiButton itsButtonBrush;
    public TTGuiButton itsButtonEraser;
    public TTGuiButton itsButtonAimer;



    TTData itsData;



    void Start()
    {
        // Each button needs both the pressed and the released handler, so every start call is
        // matched by an end call when the finger lifts.
        itsButtonBrush.EventPressed += HandleEventButtonBrushPressed;
        itsButtonBrush.EventReleased += HandleEventButtonBrushReleased;

        itsButtonEraser.EventPressed += HandleEventButtonEraserPressed;
        itsButtonEraser.EventReleased += HandleEventButtonEraserReleased;

        itsButtonAimer.EventPressed += HandleEventButtonAimerPressed;
        itsButtonAimer.EventReleased += HandleEventButtonAimerReleased;

        // The handlers use this reference, so they rely on Start having run before any button is
        // pressed.
        itsData = KGFAccessor.GetObject<TTData>();
    }





    void Update()
    {
    }




    void HandleEventButtonBrushPressed(TTGuiButton theButton, PointerEventData theData)
    {
    }


    void HandleEventButtonBrushReleased(TTGuiButton theButton, PointerEventData theData)
    {
    }


    void HandleEventButtonEraserPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetEraserStart();
    }


    void HandleEventButtonEraserReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetEraserEnd();
    }


    void HandleEventButtonAimerPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingStart();
    }


    void HandleEventButtonAimerReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingEnd();
    }

}
