/*
 * Calls Trigger on the frame its key goes down, checked whenever UpdateMethod is polled.
 */
using UnityEngine;

public class TTKeyBoardShortcut : KGFEvent
{
    public KeyCode itsKeyCode;

    public void UpdateMethod()
    {
        if (Input.GetKeyDown(itsKeyCode))
        {
            Trigger();
        }
    }
}
