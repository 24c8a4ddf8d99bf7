/*
 * Subclass that adds nothing to TTGuiWorkspaceSelection; its Awake only calls the base.
 */
using SRF;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public class TTGuiWorkspaceSelectionFinal : TTGuiWorkspaceSelection
{
    protected override void Awake()
    {
        base.Awake();
    }
}
