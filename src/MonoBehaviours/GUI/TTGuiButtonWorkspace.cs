/*
 * Passes each lock change on to the five workspace tool controls with the same owner control.
 * Locking this button therefore locks the crosshair, selection, draw, transform and zoom controls
 * together.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiButtonWorkspace : TTGuiButton
{
    public TTGuiWorkspaceCrosshair itsWorkspaceCrosshair;
    public TTGuiWorkspaceSelection itsWorkspaceSelection;
    public TTGuiWorkspaceDraw itsWorkspaceDraw;
    public TTGuiWorkspaceTransform itsWorkspaceTransform;
    public TTGuiWorkspaceZoom itsWorkspaceZoom;
    public TTGuiWorkspace itsWorkspace;

    public override void SetLocked(TTGuiControl theControl)
    {
        base.SetLocked(theControl);

        itsWorkspaceCrosshair.SetLocked(theControl);
        itsWorkspaceSelection.SetLocked(theControl);
        itsWorkspaceDraw.SetLocked(theControl);
        itsWorkspaceTransform.SetLocked(theControl);
        itsWorkspaceZoom.SetLocked(theControl);
    }
}
