using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The per-frame driver: calls the public UpdateMethod()s of the managers in a fixed order each frame,
/// and the animations of every animations node. TTDataStore calls Update() as well, to bring changes in
/// before it makes a snapshot. A manager missing from the scene is skipped.
/// </summary>
public class TTUpdate : KGFObject
{
    /// <summary>
    /// True while Update() runs; a call from inside it (a manager loading commands) brings in the scene only,
    /// without running the input, network and GUI managers a second time.
    /// </summary>
    private bool itsIsUpdating = false;

    public void Update()
    {
        if (itsIsUpdating)
        {
            UpdateScene();
            return;
        }
        itsIsUpdating = true;
        try
        {
            // input
            UpdateAll<TTKeyBoardShortcut>(theObject => theObject.UpdateMethod());
            UpdateAll<TTInputPressure>(theObject => theObject.UpdateMethod());
            UpdateAll<TTInputSimulator>(theObject => theObject.UpdateMethod());
            UpdateAll<TTColorPicker>(theObject => theObject.UpdateMethod());

            // network and the shared animation clock
            UpdateAll<TTNetworkClient>(theObject => theObject.UpdateMethod());
            UpdateAll<TTTimeManager>(theObject => theObject.UpdateMethod());

            // dispatched actions
            UpdateAll<TTData>(theObject => theObject.UpdateMethod());

            UpdateScene();

            // cameras, viewports and displays
            UpdateAll<TTCameraGraphics>(theObject => theObject.UpdateMethod());
            UpdateAll<TTSceneGraphViewportManager>(theObject => theObject.UpdateMethod());
            UpdateAll<TTSceneGraphCameraManager>(theObject => theObject.UpdateMethod());
            UpdateAll<TTDisplayManager>(theObject => theObject.UpdateMethod());

            // gui
            UpdateAllStarted<TTGUI>(theObject => theObject.UpdateMethod());
            UpdateAllStarted<TTGuiMessageSystem>(theObject => theObject.UpdateMethod());
            UpdateAllStarted<TTGuiLayerArea>(theObject => theObject.UpdateMethod());
            UpdateAllStarted<TTGuiInspectorAnimations>(theObject => theObject.UpdateMethod());
            UpdateAllStarted<TTGuiBrushometer>(theObject => theObject.UpdateMethod());
            UpdateAll<TTGuiWorkspaceSelection>(theObject => theObject.UpdateMethod());
            UpdateAll<TTGuiWorkspaceCrosshair>(theObject => theObject.UpdateMethod());
        }
        finally
        {
            itsIsUpdating = false;
        }
    }

    /// <summary>
    /// The scene: animations move the nodes, then the scene graph sorts them by depth, on which the depths follow.
    /// </summary>
    private void UpdateScene()
    {
        UpdateAnimations();
        UpdateAll<TTSceneGraph>(theObject => theObject.UpdateMethod());
        UpdateAll<TTDataStoreNodeDepthManager>(theObject => theObject.UpdateMethod());
        UpdateAll<TTSceneGraphLayerManager>(theObject => theObject.UpdateMethod());
    }

    /// <summary>
    /// Moves every animation of every animations node of the scene graph one frame on.
    /// </summary>
    private void UpdateAnimations()
    {
        foreach (TTSceneGraph aSceneGraph in KGFAccessor.GetObjects<TTSceneGraph>())
        {
            foreach (TTSceneGraphAnimations anAnimations in new List<TTSceneGraphAnimations>(aSceneGraph.GetSceneGraphAnimationsNodes().Values))
            {
                anAnimations.UpdateAnimations();
            }
        }
    }

    private static void UpdateAll<T>(Action<T> theUpdateMethod) where T : class
    {
        foreach (T anObject in KGFAccessor.GetObjects<T>())
        {
            theUpdateMethod(anObject);
        }
    }

    /// <summary>
    /// GUI controls get their references in StartInternal; they are updated once started.
    /// </summary>
    private static void UpdateAllStarted<T>(Action<T> theUpdateMethod) where T : TTGuiControl
    {
        foreach (T anObject in KGFAccessor.GetObjects<T>())
        {
            if (anObject.GetIsStarted())
            {
                theUpdateMethod(anObject);
            }
        }
    }
}
