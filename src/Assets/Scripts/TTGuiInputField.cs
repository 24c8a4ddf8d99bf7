using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Subclass for InputField component to support Unity Events when editing had finished.
/// </summary>
public class TTGuiInputField : InputField
{
    public Action EventSubmit;

    public override void OnSubmit(BaseEventData eventData)
    {
        // EventSubmit is raised only after the base InputField has finished its own submit
        // handling.
        base.OnSubmit(eventData);

        if (EventSubmit != null)
        {
            this.EventSubmit();
        }
    }
}
