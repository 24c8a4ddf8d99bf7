/*
 * Makes a set of buttons act as radio buttons. A tap on any member untoggles every other member,
 * while the tapped one keeps whatever state its tap gave it. Buttons come from the Inspector array
 * at Start and from AddButton at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiToggleGroup : MonoBehaviour
{
    public TTGuiButton[]            itsButtons;

    List<TTGuiButton>               itsButtonsInternal = new List<TTGuiButton>();

	// Use this for initialization
	void    Start()
	{
		foreach(TTGuiButton tButton in itsButtons)
        {
            itsButtonsInternal.Add(tButton);

            tButton.EventTap    += HandleEventButtonTap;
        }
	}
	
    void    HandleEventButtonTap(object theButton, PointerEventData theData)
    {
        TTGuiButton  tButton = (TTGuiButton)theButton;

        for(int i = 0; i < itsButtonsInternal.Count; i++)
        {
            TTGuiButton tInternalButton = itsButtonsInternal[i];

            if (tInternalButton != tButton)
            {
                tInternalButton.SetToggled(false);
            }
        }
    }

    public void AddButton(TTGuiButton theButton)
    {
        itsButtonsInternal.Add(theButton);

        theButton.EventTap    += HandleEventButtonTap;
    }

    public void ClearButtons()
    {
        // Only empties the list; the tap handlers stay attached to buttons added earlier.
        itsButtonsInternal.Clear();
    }
}
