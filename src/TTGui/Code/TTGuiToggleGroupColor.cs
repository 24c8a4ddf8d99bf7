/*
 * Gives color buttons the same radio behavior as TTGuiToggleGroup, driven by EventPressed and
 * filled only through AddButton: a press on any member untoggles every other member.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiToggleGroupColor : MonoBehaviour
{
    List<TTGuiButtonColor>               itsButtons = new List<TTGuiButtonColor>();

    void    HandleEventButtonPressed(TTGuiButtonColor theButton)
    {
        for(int i = 0; i < itsButtons.Count; i++)
        {
            TTGuiButtonColor tInternalButton = itsButtons[i];

            if (tInternalButton != theButton)
            {
                tInternalButton.SetToggled(false);
            }
        }
    }

    public void AddButton(TTGuiButtonColor theButton)
    {
        itsButtons.Add(theButton);

        theButton.EventPressed    += HandleEventButtonPressed;
    }
}
