using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The app's state and event hub: the GUI mode, the brush, the background, the current layer and the
/// on/off states of the tools. Each setter or command stores its state and raises the event its listeners wait on.
/// Lives on the TTGUI game object (TTGUI gets it with GetComponent).
/// </summary>
public class TTData : KGFObject
{
    public enum eGuiMode
    {
        eLanding,
        ePaint,
        eAnimation,
        eFullScreen
    }

    public enum eBrush
    {
        eNone,
        eLine,
        eEraser
    }

    public enum eRecordingAnimationStatus
    {
        eNone,
        eOff,
        eIdle,
        eStop,
        eRecording,
        eRecordingLinear
    }

    /// <summary>
    /// The current layer id when no layer is current.
    /// </summary>
    public static Guid itsCurrentLayerIDNULL = Guid.Empty;

    /// <summary>
    /// The application frame rate (TTController applies it at start, SetTargetFrameRate changes it).
    /// </summary>
    public int itsTargetFrameRate = 60;

    /// <summary>
    /// The smallest normalized brush size; the brush size runs from it to 1.
    /// </summary>
    public float itsBrushSizeMin = 0.1f;
    /// <summary>
    /// The brush size at normalized size 1, in units of half the orthographic size.
    /// </summary>
    public float itsBrushSizeMax = 0.1f;

    #region EVENTS
    // raised from outside (TTInput) as well
    public Action EventEraserEnd;
    public Action EventNodeScaleUp;
    public Action EventNodeScaleDown;
    public Action EventZoomIn;
    public Action EventZoomOut;

    /// <summary>
    /// The GUI mode has changed; the parameter says whether empty layers are to be vacuumed.
    /// </summary>
    public event Action<bool> EventGuiModeChanged;
    public event Action EventBrushColorChanged;
    /// <summary>
    /// The background colour has changed; the parameter says whether the change came from the network.
    /// </summary>
    public event Action<bool> EventBackgroundColorChanged;
    public event Action EventClientRectChanged;
    public event Action EventRecordingAnimationStatusChanged;
    public event Action<bool> EventUseLagacyUiChanged;

    public event Action EventRecordingStart;
    public event Action EventRecordingStop;
    public event Action EventAimingStart;
    public event Action EventAimingEnd;
    public event Action EventEraserStart;
    public event Action EventColorPickingStart;
    public event Action EventColorPickingEnd;
    public event Action EventZoomStart;
    public event Action<PointerEventData> EventZoomEnd;
    public event Action EventZoomTap;
    public event Action EventSelectEnd;
    public event Action EventBoxSelectEnd;
    /// <summary>
    /// Full screen starts; the parameter says whether a close button is shown.
    /// </summary>
    public event Action<bool> EventFullScreenStart;
    public event Action EventFullScreenEnd;
    public event Action EventVideoSharingStart;
    public event Action EventVideoSharingStop;

    public event Action<Guid, float> EventNodeAlphaChanged;
    public event Action<Guid, float> EventNodeAnimationSpeedChanged;
    public event Action<Guid, float> EventNodeAnimationOffsetChanged;
    public event Action<Guid, float> EventNodeLinearAnimationStrengthChanged;
    public event Action<Guid> EventAnimationDelete;

    public event Action EventNewLayer;
    public event Action EventGroupSelectedLayers;
    public event Action EventUnGroupSelectedLayers;
    public event Action EventNodeDelete;
    public event Action EventFinishDeletingNode;
    public event Action EventDuplicateLayer;
    public event Action EventNodeFlip;
    public event Action EventFreezeSelection;
    /// <summary>
    /// A node is to be edited; the parameter says whether the animation state of the current node was saved.
    /// </summary>
    public event Action<bool> EventNodeEdit;
    public event Action EventSaveNode;
    public event Action EventChangeDeckItems;
    public event Action EventChangeFavourites;
    public event Action EventCaptureScreenshot;
    public event Action EventFinishLine;
    public event Action EventEscape;
    public event Action EventOpenPictureLibrary;
    public event Action EventActivateCamera;
    #endregion

    private eGuiMode itsGuiMode = eGuiMode.eLanding;
    private Color itsBrushColorHSLA = new Color(0f, 0f, 1f, 1f);
    private float itsBrushSizeNormalized = 0.75f;
    private Color itsBackgroundColorHSLA = new Color(0f, 0f, 0f, 1f);
    private Guid itsCurrentLayerID = itsCurrentLayerIDNULL;
    private bool itsCurrentLayerAnimationState = false;
    private eRecordingAnimationStatus itsRecordingAnimationStatus = eRecordingAnimationStatus.eNone;
    private Rect itsClientRect;

    private bool itsRecording = false;
    private bool itsAimingActive = false;
    private bool itsEraserActive = false;
    private bool itsColorPickingActive = false;
    private bool itsZoomActive = false;
    private bool itsSelectActive = false;
    private bool itsFullScreen = false;
    private bool itsVideoSharingRunning = false;
    private bool itsUseNDI = false;
    private bool itsLoadingScreenIsOpened = false;
    private bool itsPointersActiveInWorkspace = false;

    /// <summary>
    /// Actions waiting for the next UpdateMethod, one per id.
    /// </summary>
    private Dictionary<Guid, Action> itsDispatches = new Dictionary<Guid, Action>();

    private TTSceneGraph itsSceneGraph;

    protected override void KGFAwake()
    {
        base.KGFAwake();
        itsTargetFrameRate = TTGlobals.GetSettingTargetFramerate();
        // erasing ends however EventEraserEnd is raised (TTInput raises it itself)
        EventEraserEnd += HandleEventEraserEnd;
    }

    private void HandleEventEraserEnd()
    {
        itsEraserActive = false;
    }

    /// <summary>
    /// Runs the actions dispatched since the last call.
    /// </summary>
    public void UpdateMethod()
    {
        if (itsDispatches.Count == 0)
        {
            return;
        }
        List<Action> anActions = new List<Action>(itsDispatches.Values);
        itsDispatches.Clear();
        foreach (Action anAction in anActions)
        {
            anAction();
        }
    }

    /// <summary>
    /// Runs the action in the next UpdateMethod; a later dispatch for the same id replaces it.
    /// </summary>
    public void Dispatch(Guid theID, Action theAction)
    {
        itsDispatches[theID] = theAction;
    }

    /// <summary>
    /// Drops the action waiting for this id.
    /// </summary>
    public void ClearDispatch(Guid theID)
    {
        itsDispatches.Remove(theID);
    }

    #region GUI_MODE
    public eGuiMode GetGuiMode()
    {
        return itsGuiMode;
    }

    public void SetGuiMode(eGuiMode theGuiMode, bool theVacuumLayers = false)
    {
        itsGuiMode = theGuiMode;
        if (EventGuiModeChanged != null)
            EventGuiModeChanged(theVacuumLayers);
    }

    public void ReportUseLagacyUiChanged(bool theUseLagacyUi)
    {
        if (EventUseLagacyUiChanged != null)
            EventUseLagacyUiChanged(theUseLagacyUi);
    }

    public Rect GetClientRect()
    {
        return itsClientRect;
    }

    public void SetClientRect(Rect theClientRect)
    {
        itsClientRect = theClientRect;
        if (EventClientRectChanged != null)
            EventClientRectChanged();
    }

    public void SetLoadingScreenIsOpened(bool theIsOpened)
    {
        itsLoadingScreenIsOpened = theIsOpened;
    }

    public bool GetArePointersActiveInWorkspace()
    {
        return itsPointersActiveInWorkspace;
    }

    public void SetPointersActiveInWorkspace(bool theActive)
    {
        itsPointersActiveInWorkspace = theActive;
    }

    public void SetTargetFrameRate(int theFrameRate)
    {
        itsTargetFrameRate = theFrameRate;
        Application.targetFrameRate = theFrameRate;
    }

    public void Escape()
    {
        if (EventEscape != null)
            EventEscape();
    }
    #endregion

    #region BRUSH
    /// <summary>
    /// The brush colour as hue, saturation, lightness and alpha; without alpha the alpha is 1.
    /// </summary>
    public Color GetBrushColorHSLA(bool theWithAlpha = true)
    {
        Color aColor = itsBrushColorHSLA;
        if (!theWithAlpha)
            aColor.a = 1f;
        return aColor;
    }

    public void SetBrushColorHSLA(Color theColorHSLA)
    {
        itsBrushColorHSLA = theColorHSLA;
        if (EventBrushColorChanged != null)
            EventBrushColorChanged();
    }

    /// <summary>
    /// The brush size to multiply with the pressure and half the orthographic size.
    /// </summary>
    public float GetBrushSize()
    {
        return itsBrushSizeNormalized * itsBrushSizeMax;
    }

    /// <summary>
    /// The brush size between GetBrushSizeMin() and 1.
    /// </summary>
    public float GetBrushSizeNormalized()
    {
        return itsBrushSizeNormalized;
    }

    public float GetBrushSizeMin()
    {
        return itsBrushSizeMin;
    }

    /// <summary>
    /// Sets the normalized brush size (between GetBrushSizeMin() and 1).
    /// </summary>
    public void SetBrushSize(float theBrushSizeNormalized)
    {
        itsBrushSizeNormalized = theBrushSizeNormalized;
    }
    #endregion

    #region BACKGROUND
    /// <summary>
    /// The background colour as hue, saturation, lightness and alpha; without alpha the alpha is 1.
    /// </summary>
    public Color GetBackgroundColorHSLA(bool theWithAlpha = true)
    {
        Color aColor = itsBackgroundColorHSLA;
        if (!theWithAlpha)
            aColor.a = 1f;
        return aColor;
    }

    public void SetBackgroundColorHSLA(Color theColorHSLA, bool theFromNetwork)
    {
        itsBackgroundColorHSLA = theColorHSLA;
        if (EventBackgroundColorChanged != null)
            EventBackgroundColorChanged(theFromNetwork);
    }

    public void SetBackgroundcolorRGBA(Color theColorRGBA)
    {
        SetBackgroundColorHSLA(KGFUtility.RGB_to_HSL(theColorRGBA), false);
    }
    #endregion

    #region LAYER
    public Guid GetCurrentLayerID()
    {
        return itsCurrentLayerID;
    }

    public void SetCurrentLayerID(Guid theLayerID)
    {
        itsCurrentLayerID = theLayerID;
    }

    /// <summary>
    /// Whether the animations of the node last opened for editing were playing.
    /// </summary>
    public bool GetCurrentLayerAnimationState()
    {
        return itsCurrentLayerAnimationState;
    }

    public void CreateNewLayer()
    {
        if (EventNewLayer != null)
            EventNewLayer();
    }

    public void GroupSelectedLayers()
    {
        if (EventGroupSelectedLayers != null)
            EventGroupSelectedLayers();
    }

    public void UnGroupSelectedLayers()
    {
        if (EventUnGroupSelectedLayers != null)
            EventUnGroupSelectedLayers();
    }

    public void DeleteNode()
    {
        if (EventNodeDelete != null)
            EventNodeDelete();
    }

    public void FinishDeletingNode()
    {
        if (EventFinishDeletingNode != null)
            EventFinishDeletingNode();
    }

    public void DuplicateLayer()
    {
        if (EventDuplicateLayer != null)
            EventDuplicateLayer();
    }

    public void FlipNode()
    {
        if (EventNodeFlip != null)
            EventNodeFlip();
    }

    public void FreezeSelection()
    {
        if (EventFreezeSelection != null)
            EventFreezeSelection();
    }

    public void NodeScaleUp()
    {
        if (EventNodeScaleUp != null)
            EventNodeScaleUp();
    }

    public void NodeScaleDown()
    {
        if (EventNodeScaleDown != null)
            EventNodeScaleDown();
    }

    /// <summary>
    /// Opens the selected node for editing. When asked to, the animation state of that node is saved
    /// (GetCurrentLayerAnimationState) and its animations are paused while it is edited.
    /// </summary>
    public void NodeEdit(bool theSaveAnimationStateOfCurrentNode)
    {
        if (theSaveAnimationStateOfCurrentNode)
        {
            List<TTSceneGraphNode> aNodesSelected = GetSceneGraph().GetSceneGraphNodesSelected();
            if (aNodesSelected.Count > 0)
            {
                TTSceneGraphAnimations anAnimations = aNodesSelected[0].GetNodeAnimations();
                itsCurrentLayerAnimationState = anAnimations != null && !anAnimations.GetIsPaused();
                if (anAnimations != null)
                    anAnimations.SetPaused(true);
            }
        }
        if (EventNodeEdit != null)
            EventNodeEdit(theSaveAnimationStateOfCurrentNode);
    }

    public void SaveNode()
    {
        if (EventSaveNode != null)
            EventSaveNode();
    }

    public void ChangeDeckItems()
    {
        if (EventChangeDeckItems != null)
            EventChangeDeckItems();
    }

    public void ChangeFavourites()
    {
        if (EventChangeFavourites != null)
            EventChangeFavourites();
    }

    public void FinishLine()
    {
        if (EventFinishLine != null)
            EventFinishLine();
    }
    #endregion

    #region NODE_VALUES
    public void SetNodeAlpha(Guid theNodeID, float theAlpha)
    {
        if (EventNodeAlphaChanged != null)
            EventNodeAlphaChanged(theNodeID, theAlpha);
    }

    public void SetNodeAnimationSpeed(Guid theNodeID, float theSpeed)
    {
        if (EventNodeAnimationSpeedChanged != null)
            EventNodeAnimationSpeedChanged(theNodeID, theSpeed);
    }

    public void SetNodeAnimationOffset(Guid theNodeID, float theOffsetNormalized)
    {
        if (EventNodeAnimationOffsetChanged != null)
            EventNodeAnimationOffsetChanged(theNodeID, theOffsetNormalized);
    }

    public void SetNodeLinearAnimationStrength(Guid theNodeID, float theStrength)
    {
        if (EventNodeLinearAnimationStrengthChanged != null)
            EventNodeLinearAnimationStrengthChanged(theNodeID, theStrength);
    }
    #endregion

    #region ANIMATION
    public eRecordingAnimationStatus GetRecordingAnimationStatus()
    {
        return itsRecordingAnimationStatus;
    }

    public void SetRecordingAnimationStatus(eRecordingAnimationStatus theStatus)
    {
        itsRecordingAnimationStatus = theStatus;
        if (EventRecordingAnimationStatusChanged != null)
            EventRecordingAnimationStatusChanged();
    }

    /// <summary>
    /// Plays the animations of the node.
    /// </summary>
    public void SetAnimationContinue(Guid theNodeID)
    {
        TTSceneGraphAnimations anAnimations = GetNodeAnimations(theNodeID);
        if (anAnimations != null)
            anAnimations.SetPaused(false);
    }

    /// <summary>
    /// Pauses the animations of the node.
    /// </summary>
    public void SetAnimationPause(Guid theNodeID)
    {
        TTSceneGraphAnimations anAnimations = GetNodeAnimations(theNodeID);
        if (anAnimations != null)
            anAnimations.SetPaused(true);
    }

    /// <summary>
    /// Deletes the last animation of the node.
    /// </summary>
    public void DeleteAnimation(Guid theNodeID)
    {
        if (EventAnimationDelete != null)
            EventAnimationDelete(theNodeID);
    }
    #endregion

    #region TOOLS
    public bool GetRecording()
    {
        return itsRecording;
    }

    public void SetRecordingStart()
    {
        itsRecording = true;
        if (EventRecordingStart != null)
            EventRecordingStart();
    }

    public void SetRecordingStop()
    {
        itsRecording = false;
        if (EventRecordingStop != null)
            EventRecordingStop();
    }

    public bool GetAimingActive()
    {
        return itsAimingActive;
    }

    public void SetAimingStart()
    {
        itsAimingActive = true;
        if (EventAimingStart != null)
            EventAimingStart();
    }

    public void SetAimingEnd()
    {
        itsAimingActive = false;
        if (EventAimingEnd != null)
            EventAimingEnd();
    }

    public bool GetEraserActive()
    {
        return itsEraserActive;
    }

    public void SetEraserStart()
    {
        itsEraserActive = true;
        if (EventEraserStart != null)
            EventEraserStart();
    }

    public void SetEraserEnd()
    {
        if (EventEraserEnd != null)
            EventEraserEnd();
    }

    public bool GetColorPickingActive()
    {
        return itsColorPickingActive;
    }

    public void SetColorPickingStart()
    {
        itsColorPickingActive = true;
        if (EventColorPickingStart != null)
            EventColorPickingStart();
    }

    public void SetColorPickingEnd()
    {
        itsColorPickingActive = false;
        if (EventColorPickingEnd != null)
            EventColorPickingEnd();
    }

    public bool GetZoomActive()
    {
        return itsZoomActive;
    }

    public void SetZoomStart()
    {
        itsZoomActive = true;
        if (EventZoomStart != null)
            EventZoomStart();
    }

    public void SetZoomEnd(PointerEventData theData = null)
    {
        itsZoomActive = false;
        if (EventZoomEnd != null)
            EventZoomEnd(theData);
    }

    public void ZoomTap()
    {
        if (EventZoomTap != null)
            EventZoomTap();
    }

    public bool GetSelectActive()
    {
        return itsSelectActive;
    }

    public void SetSelectStart()
    {
        itsSelectActive = true;
    }

    /// <summary>
    /// Ends the select mode and with it a box selection in progress.
    /// </summary>
    public void SetSelectEnd()
    {
        itsSelectActive = false;
        if (EventSelectEnd != null)
            EventSelectEnd();
        if (EventBoxSelectEnd != null)
            EventBoxSelectEnd();
    }

    public bool GetFullScreen()
    {
        return itsFullScreen;
    }

    public void SetFullScreenStart(bool theShowCloseButton)
    {
        itsFullScreen = true;
        if (EventFullScreenStart != null)
            EventFullScreenStart(theShowCloseButton);
    }

    public void SetFullScreenEnd()
    {
        itsFullScreen = false;
        if (EventFullScreenEnd != null)
            EventFullScreenEnd();
    }

    public bool GetVideoSharingRunning()
    {
        return itsVideoSharingRunning;
    }

    /// <summary>
    /// Whether the video sharing runs (or last ran) over NDI rather than Syphon/Spout.
    /// </summary>
    public bool GetUseNDI()
    {
        return itsUseNDI;
    }

    public void SetVideoSharingStart(bool theUseNDI)
    {
        itsUseNDI = theUseNDI;
        itsVideoSharingRunning = true;
        if (EventVideoSharingStart != null)
            EventVideoSharingStart();
    }

    public void SetVideoSharingStop()
    {
        itsVideoSharingRunning = false;
        if (EventVideoSharingStop != null)
            EventVideoSharingStop();
    }

    public void CaptureScreenshot()
    {
        if (EventCaptureScreenshot != null)
            EventCaptureScreenshot();
    }

    public void OpenPictureLibrary()
    {
        if (EventOpenPictureLibrary != null)
            EventOpenPictureLibrary();
    }

    public void ActivateCamera()
    {
        if (EventActivateCamera != null)
            EventActivateCamera();
    }
    #endregion

    private TTSceneGraph GetSceneGraph()
    {
        if (itsSceneGraph == null)
            itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        return itsSceneGraph;
    }

    private TTSceneGraphAnimations GetNodeAnimations(Guid theNodeID)
    {
        TTSceneGraphNode aNode = GetSceneGraph().GetSceneGraphNode(theNodeID);
        if (aNode == null)
            return null;
        return aNode.GetNodeAnimations();
    }
}
