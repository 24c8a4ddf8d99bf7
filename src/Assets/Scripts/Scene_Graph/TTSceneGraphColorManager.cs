/*
 * Keeps scene-graph nodes and the background colour in step with the scene graph's selection,
 * locking, freezing, favourite and recording state. In Start it looks up the shared managers and
 * subscribes to their events. Per-node events recolour one node, and aggregate events recolour
 * every layer, empty and viewport through UpdateColorCodingColors. UpdateColorForNode picks a
 * ColorType, applies the matching colour to layers and viewport cameras, and raises
 * EventNodeColorChanged. Background colour changes, whether local or received over the network,
 * are converted from HSLA and pushed to the camera, snapshot and scene-graph camera managers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TTSceneGraphColorManager : KGFObject
{
    /// <summary>
    /// Display states a node can be given; each value is a key in itsColorByType.
    /// </summary>
    public enum ColorType
    {
        Undefined = 0,
        Paint,
        Available,
        Selected,
        SelectedFavourite,
        SelectedRecording,
        Active,

        Locked,
        LockedActive,

        Freezed,
        FreezedAndSelected
    }

    // Public

    public static string itsColorRed = "ff0000ff";
    /// <summary>
    /// Eight-digit hex strings in the order HexToColorDecimal reads them: red, green, blue, alpha.
    /// </summary>
    public static string itsColorGreen = "00ff00ff";
    public static string itsColorUser = "ffd500ff";
    public static string itsColorOthers = "00b3ffff";
    public static string itsColorUniverse = "161616ff";

    public static Color itsColorPaint = Color.white;
    /// <summary>
    /// Unity Color components use the 0 to 1 range.
    /// </summary>
    public static Color itsColorFreezed = new Color (0.23f, 0.617f, 0.46f, 1);
    public static Color itsColorFreezedAndSelected = new Color (0.378f, 1f, 0.75f, 1);
    public static Color itsColorAvailable = new Color (0.5f, 0.5f, 0.5f, 1);
    public static Color itsColorSelected = Color.yellow;
    public static Color itsColorSelectedFavourite = new Color (0.6f, 1f, 0, 1);
    public static Color itsColorSelectedRecording = Color.red;
    public static Color itsColorActive = Color.white;
    public static Color itsColorLocked = new Color (0, 0.7f, 1, 1);
    public static Color itsColorLockedActive = new Color (0.5f, 0.84f, 1, 1);


    /// <summary>
    /// Static initialisers run in text order, so this table copies the Color fields above as they
    /// are at type initialisation; because Color is a struct, reassigning those fields later does
    /// not change the table.
    /// </summary>
    public static Dictionary<ColorType, Color> itsColorByType = new Dictionary<ColorType, Color> () {
        { ColorType.Undefined, Color.magenta},
        { ColorType.Paint, itsColorPaint},
        { ColorType.Available, itsColorAvailable},
        { ColorType.Selected, itsColorSelected},
        { ColorType.SelectedFavourite, itsColorSelectedFavourite},
        { ColorType.SelectedRecording, itsColorSelectedRecording},
        { ColorType.Active, itsColorActive},

        { ColorType.Locked, itsColorLocked},
        { ColorType.LockedActive, itsColorLockedActive},

        { ColorType.Freezed, itsColorFreezed},
        { ColorType.FreezedAndSelected, itsColorFreezedAndSelected},
    };

    /// <summary>
    /// Parses four two-digit hex pairs into components in the 0 to 255 range, not 0 to 1. For
    /// example, "80ff00ff" gives r=128, g=255, b=0, a=255. Fewer than eight characters makes
    /// Substring throw, and non-hex digits make byte.Parse throw.
    /// </summary>
    public static Color HexToColorDecimal(string theHexString)
    {
        float r = byte.Parse(theHexString.Substring(0, 2), NumberStyles.HexNumber);
        float g = byte.Parse(theHexString.Substring(2, 2), NumberStyles.HexNumber);
        float b = byte.Parse(theHexString.Substring(4, 2), NumberStyles.HexNumber);
        float a = byte.Parse(theHexString.Substring(6, 2), NumberStyles.HexNumber);

        // The shared static is overwritten on each call, but Color is a struct, so each caller
        // receives its own copy.
        itsColorCache.r = r;
        itsColorCache.g = g;
        itsColorCache.b = b;
        itsColorCache.a = a;

        return itsColorCache;
    }

    /// <summary>
    /// Divides all four components by 255. For example, "80ff00ff" becomes roughly (0.502, 1, 0,
    /// 1).
    /// </summary>
    public static Color HexToColorNormalized(string theHexString)
    {
        return (HexToColorDecimal(theHexString) / 255f);
    }

    /// <summary>
    /// Raised for every non-null node that UpdateColorForNode processes, including empties, which
    /// get no visible colour here.
    /// </summary>
    public event Action<Guid, ColorType> EventNodeColorChanged;

    private TTSceneGraph itsSceneGraph;
    private TTCameraManager itsCameraManager;
    private TTSceneGraphCameraManager itsSceneGraphCameraManager;
    private TTSnapshotManager itsSnapShotManager;
    private TTData itsData;
    private TTNetworkClient itsNetworkClient;
    private TTGuiMenuManager itsMenuManager;

    /// <summary>
    /// Last colour passed to SetBackgroundColor; it can differ from the main camera's colour when
    /// the camera has been forced to black.
    /// </summary>
    private Color itsBackgroundColor = Color.black;

    // Private

    private static Color itsColorCache;

    // Start is called before the first frame update
    void Start()
    {
        // Every KGFAccessor lookup must find its object here. The handlers below dereference these
        // references without null checks.
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventNodeCreated += HandleNodeCreated;
        // Selection, deselection, activation and deactivation of a single node share one handler
        // that recolours only that node.
        itsSceneGraph.EventNodeSelected += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeDeselected += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeActivated += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeDeactivated += HandleEventNodeSelectionstateChanged;

        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();

        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsSceneGraph.EventLockingChanged += HandleEventLockingChanged;
        itsSceneGraph.EventFreezingChanged += HandleEventFreezingChanged;
        itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;

        itsSnapShotManager = KGFAccessor.GetObject<TTSnapshotManager>();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventRecordingAnimationStatusChanged += HandleEventRecordAnimationChanged;
        itsData.EventGuiModeChanged += HandleModeChanged;
        itsData.EventBackgroundColorChanged += HandleEventGUIDataBackgroundColorChanged;
        itsData.EventChangeFavourites += HandleEventChangeFavourites;

        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageBackgroundColor += HandleEventBackgroundColorChanged;

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
    }

    /// <summary>
    /// In animation mode the main camera is forced to black. Otherwise the stored background is
    /// reapplied with theFromNetwork set to false, so the black override in that handler is
    /// skipped.
    /// </summary>
    void HandleModeChanged(Boolean theVacuumLayers)
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsCameraManager.SetBackgroundColor(Color.black);
        }
        else
        {
            HandleEventGUIDataBackgroundColorChanged(false);
        }
    }
    /// <summary>
    /// Looks up the node by ID. UpdateColorForNode returns early if the lookup gives null.
    /// </summary>
    private void HandleEventNodeSelectionstateChanged(System.Guid aNodeID)
    {
        TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode(aNodeID);
        UpdateColorForNode(node);
    }
    private void HandleEventFavouriteSelectionChanged()
    {
        UpdateColorCodingColors();
    }
    /// <summary>
    /// Recolours every layer, empty and viewport regardless of the count passed in.
    /// </summary>
    private void HandleEventSelectionChanged(int theNumberOfSelectedNodes)
    {
        UpdateColorCodingColors();
    }
    private void HandleEventRecordAnimationChanged()
    {
        UpdateColorCodingColors();
    }
    private void HandleEventLockingChanged()
    {
        UpdateColorCodingColors();
    }
    private void HandleEventFreezingChanged()
    {
        UpdateColorCodingColors();
    }
    private void HandleNodeCreated(Guid theNodeID)
    {
        TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode(theNodeID);
        UpdateColorForNode(node);
    }

    /// <summary>
    /// The null check makes calls made before Start a no-op. Images, recordings and animations
    /// nodes are not visited.
    /// </summary>
    public void UpdateColorCodingColors()
    {
        if (itsSceneGraph != null)
        {
            foreach (TTSceneGraphLayer l in itsSceneGraph.GetSceneGraphLayers().Values)
            {
                UpdateColorForNode(l);
            }

            foreach (TTSceneGraphEmpty e in itsSceneGraph.GetSceneGraphEmpties().Values)
            {
                UpdateColorForNode(e);
            }

            foreach (TTSceneGraphViewport v in itsSceneGraph.GetSceneGraphViewports().Values)
            {
                UpdateColorForNode(v);
            }
        }
    }

    /// <summary>
    /// Order of precedence: frozen first, then the GUI mode decides. Outside animation mode only
    /// selection matters; in animation mode recording, locking, favourites and activity also count.
    /// </summary>
    private void UpdateColorForNode(TTSceneGraphNode theNode)
    {
        if(theNode == null)
        {
            return;
        }

        ColorType color = ColorType.Undefined;
        // Selection and active state come from the scene graph's collections, so membership uses
        // Contains on each call.
        bool selected = itsSceneGraph.GetSceneGraphNodesSelected().Contains(theNode);
        bool isLocked = itsSceneGraph.GetNodeIsLocked(theNode);
        bool isLockedActive = itsSceneGraph.GetNodeIsLockedActive(theNode);
        bool isFreezed = itsSceneGraph.GetNodeIsFreezed(theNode);

        // Freezing outranks every other state and is checked before the GUI mode, so a frozen node
        // looks the same in all modes.
        if (isFreezed && selected)
        {
            color = ColorType.FreezedAndSelected;
        }
        else if(isFreezed)
        {
            color = ColorType.Freezed;
        }
        else if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation)
        {
            // Outside animation mode, locking and activity are ignored, and the node is either
            // Selected or Paint.
            if (selected)
            {
                color = ColorType.Selected;
            }
            else
            {
                color = ColorType.Paint;
            }
        }
        else
        {
            // An active node while recording is in any state other than off gets
            // SelectedRecording, even if it is unselected or locked.
            if(itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eOff && 
                itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode))
            {
                color = ColorType.SelectedRecording;
            }
            else if(!selected)
            {
                // Unselected in animation mode: unlocked gives Available. Locked gives
                // LockedActive or Locked depending on GetNodeIsLockedActive.
                if(!isLocked)
                {
                    color = ColorType.Available;
                }
                else if (isLockedActive)
                {
                    color = ColorType.LockedActive;
                }
                else
                {
                    color = ColorType.Locked;
                }
            }
            else
            {
                // Selected starts as Selected. A favourite node upgrades to SelectedFavourite when
                // its favourite is selected or it is a root node. Active is checked last and
                // overrides both; for example, a selected, active favourite root ends as Active.
                color = ColorType.Selected;

                if(theNode.GetIsFavourite())
                {
                    if (itsSceneGraph.GetIsFavouriteSelected(theNode) || theNode.GetIsRootNode())
                    {
                        color = ColorType.SelectedFavourite;
                    }
                }

                if (itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode))
                {
                    color = ColorType.Active;
                }
            }
        }

        // Viewports are coloured through their scene-graph camera and layers directly. Other node
        // types only get the event below.
        if(theNode is TTSceneGraphViewport)
        {
            var viewport = theNode as TTSceneGraphViewport;
            itsSceneGraph.GetSceneGraphCamera(viewport.GetCameraID()).SetColor(itsColorByType[color]);
        }
        else if(theNode is TTSceneGraphLayer)
        {
            (theNode as TTSceneGraphLayer).SetColor(itsColorByType[color]);
        }

        EventNodeColorChanged?.Invoke(theNode.GetID(), color);
    }

    private void HandleEventGUIDataBackgroundColorChanged(Boolean theFromNetwork)
    {
        // Reads the stored HSLA background and converts it to an RGB Color.
        Color bgColor = KGFUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));

        SetBackgroundColor(bgColor);

        // A network change during animation mode keeps the main camera black unless the background
        // menu is open. The snapshot and scene-graph camera managers still keep the new colour.
        if (theFromNetwork && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation
            && !itsMenuManager.GetIsBackgroundMenuOpened())
        {
            itsCameraManager.SetBackgroundColor(Color.black);
        }
    }

    /// <summary>
    /// Only stores the received colour in the shared data; this handler does not touch any camera
    /// itself.
    /// </summary>
    private void HandleEventBackgroundColorChanged(TTNetworkMessageColor theMessageColor)
    {
        itsData.SetBackgroundColorHSLA(theMessageColor.GetColor(), true);
    }

    /// <summary>
    /// Records the colour, then pushes the same value to the three consumers in turn.
    /// </summary>
    private void SetBackgroundColor(Color theColor)
    {
        itsBackgroundColor = theColor;
        itsCameraManager.SetBackgroundColor(itsBackgroundColor);
        itsSnapShotManager.SetBackgroundColor(itsBackgroundColor);
        itsSceneGraphCameraManager.SetBackgroundColor(itsBackgroundColor);
    }

    private void HandleEventChangeFavourites()
    {
        UpdateColorCodingColors();
    }

    /// <summary>
    /// Returns the last stored background, which is not necessarily what the main camera shows in
    /// animation mode.
    /// </summary>
    public Color GetBackgroundColor()
    {
        return itsBackgroundColor;
    }
}
