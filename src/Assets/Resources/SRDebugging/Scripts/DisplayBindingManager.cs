using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using SRDebugger.Services;
using TMPro;

/// <summary>
/// Ties one display to the camera and viewport that render onto it. DisplayIndex is Unity's
/// numbering and DisplayID is the native one.
/// </summary>
public class DisplayBinding
{
    /// <summary>
    /// The Unity Display associated with this binding
    /// </summary>
    public Display Display;

    /// <summary>
    /// The native display id associated with this binding
    /// </summary>
    public string DisplayID;

    /// <summary>
    /// The Unity display index associated with this binding
    /// </summary>
    public int DisplayIndex;

    /// <summary>
    /// The camera that renders to this display
    /// </summary>
    public TTSceneGraphCamera Camera;

    /// <summary>
    /// The viewport that renders to this display
    /// </summary>
    public TTSceneGraphViewport Viewport;

    private TTDataStore itsDataStore;
}
