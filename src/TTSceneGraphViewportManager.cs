/*
 * Creates, tracks and removes scene-graph viewports, each with a recording child, an animations
 * child and a camera reference. After all data is read, and whenever the last viewport is
 * destroyed, a default viewport is requested as a draw command through the data store. Building a
 * viewport marks it main and makes the camera manager rebuild the viewport texture, so the
 * viewport's camera must already be registered, as CreateViewportWithCamera ensures. Creation and
 * destruction are reported through OnViewportCreated and OnViewportDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static TTNetwork;

public class TTSceneGraphViewportManager : KGFObject
{
    public TTFileIO itsFileIO;

    TTSceneGraph itsSceneGraph;
    TTUniverse itsUniverse;
    TTSceneGraphCameraManager itsSceneGraphCameraManager;
    TTNetwork itsNetwork;
    TTDataStore itsDataStore;

    public Action<TTSceneGraphViewport> OnViewportCreated;
    public Action<TTSceneGraphViewport> OnViewportDestroy;
    /// <summary>
    /// Display ID given to the default viewport command, for a viewport tied to no display.
    /// </summary>
    public static string itsDisplayIDNone = "no_display";
    /// <summary>
    /// Subscribed in Awake, which Unity runs before any Start, so the end of file reading is seen
    /// even if it fires before this object's Start.
    /// </summary>
    protected override void KGFAwake()
    {
        base.KGFAwake();
        itsFileIO.EventFinishedReadingAllData += HandleFinishReadingAllData;
    }

    void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();

        itsSceneGraph.EventNodeCreated += HandleEventNodeCreated;
        itsSceneGraph.EventNodeDestroyedViewport += HandleEventViewportDestroyed;
    }

    public void CreateViewport(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, 
        float theAlpha, float theAnimationSpeed, Guid theCameraID)
    {
        // Added to the scene graph before SetMainViewport, which looks the viewport up there.
        TTSceneGraphViewport aViewport = new TTSceneGraphViewport(theNodeID, string.Format("viewport", theNodeID), theCameraID, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphViewport(aViewport);
        SetMainViewport(theNodeID);


        // The node chain is viewport → recording → animations, with identity local transforms; the
        // camera is later parented under the animations node.
        TTSceneGraphRecording aRecordingNode = new TTSceneGraphRecording(theRecordingNodeID, "recordingnode", itsSceneGraph, itsUniverse);
        aViewport.SetNodeRecording(aRecordingNode);
        itsSceneGraph.AddSceneGraphRecording(aRecordingNode);
        aRecordingNode.SetParent(aViewport);
        aRecordingNode.SetTransformToIdentity();

        TTSceneGraphAnimations aAnimationsNode = new TTSceneGraphAnimations(theAnimationsNodeID,theNodeID, "animationsnode", itsSceneGraph, itsUniverse);
        aViewport.SetNodeAnimations(aAnimationsNode);
        itsSceneGraph.AddSceneGraphAnimationsNode(aAnimationsNode, aRecordingNode);
        aAnimationsNode.SetTransformToIdentity();
        aViewport.SetPositionLocal(thePosition);
        aViewport.SetScaleLocal(theScale);
        aViewport.SetRotationLocal(theRotation);
        aViewport.SetTransformGlobal(thePosition, theRotation, theScale);
        aViewport.SetDepth(theDepth);
        aViewport.SetAlphaLocal(theAlpha);
        aViewport.SetAnimationSpeedLocal(theAnimationSpeed);
        // Needs the main viewport's camera to be registered, since the texture is built for
        // GetViewportCamera.
        itsSceneGraphCameraManager.CreateViewportRenderTexture();

        aViewport.EventDestroyViewport += HandleEventViewportDestroy;

        OnViewportCreated?.Invoke( aViewport);
    }

    /// <summary>
    /// Requests a default viewport at the origin with scale, alpha and speed 1 and depth 0, sized
    /// from the canvas settings or from auto mode. The host adds it with the last flag true,
    /// standalone and client with false, and any other network type adds nothing.
    /// </summary>
    void CreateDrawViewportCommand()
    {
        Guid aNodeID = Guid.NewGuid();
        Guid aRecordingNodeID = Guid.NewGuid();
        Guid aAnimationsNodeID = Guid.NewGuid();
        int aCanvasWidth = TTGlobals.GetSettingCanvasResolution();
        float aCanvasAspect = TTGlobals.GetSettingCanvasAspect();
        if (TTGlobals.GetSetting(TTSetting.CanvasResolutionAuto, 0))
        {
            var aResolution = KGFAccessor.GetObject<TTDisplayManager>().GetCanvasResolutionForAutoMode();
            aCanvasWidth = Mathf.RoundToInt(aResolution.x);
            aCanvasAspect = aCanvasWidth / aResolution.y;
        }


        TTDrawCommandNodeCreateViewport aCommand = new TTDrawCommandNodeCreateViewport();
        aCommand.Init(aNodeID, aRecordingNodeID, aAnimationsNodeID, Vector3.zero, 1, Quaternion.identity, 0, 1f, 1f, aCanvasWidth, aCanvasAspect, 0, 0, itsDisplayIDNone);
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eHost)
        {
            itsDataStore.AddDrawCommand(aCommand, false, true);
        }
        else
        {
            if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eNone ||
                itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient)
            {
                itsDataStore.AddDrawCommand(aCommand, false, false);
            }
        }
    }

    void HandleEventNodeCreated(Guid theNodeID)
    {
    }


    void HandleEventViewportDestroy(TTSceneGraphViewport viewport)
    {
        viewport.EventDestroyViewport -= HandleEventViewportDestroy;
        OnViewportDestroy?.Invoke(viewport);
    }

   /// <summary>
   /// When the last viewport is gone, a default one is requested so that a main viewport keeps
   /// existing.
   /// </summary>
   void HandleEventViewportDestroyed(Guid theNodeID)
    {
        HandleEventViewportDestroyed();
    }

    void HandleEventViewportDestroyed()
    {
        if (KGFUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values).Count == 0)
        {
            Debug.Log("destroyed all viewports - create default one");
            CreateDrawViewportCommand();
        }
    }

    public void MakeSureViewportExists()
    {
      
      
    }

    void HandleFinishReadingAllData()
    {
        CreateDrawViewportCommand();
    }

    /// <summary>
    /// The camera is created and registered first because CreateViewport rebuilds the texture
    /// through the main viewport's camera. Afterwards the camera is attached under the animations
    /// node and the bounds are computed.
    /// </summary>
    public void CreateViewportWithCamera(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, 
        float theAlpha, float theAnimationSpeed, int theCanvasWidth, float theCanvasAspect)
    {
        Guid aCameraNodeID = Guid.NewGuid();
        itsSceneGraphCameraManager.CreateCamera(aCameraNodeID, theCanvasWidth, theCanvasAspect, 0f);

        TTSceneGraphCamera aCamera = itsSceneGraph.GetSceneGraphCamera(aCameraNodeID);

        CreateViewport(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed, aCamera.GetID() );
        TTSceneGraphViewport aViewport = itsSceneGraph.GetSceneGraphViewport(theNodeID);
        aCamera.SetParent(aViewport.GetNodeAnimations());
        aCamera.SetTransformToIdentity();
        aViewport.CalculateBounds();
    }

    /// <summary>
    /// Clears the main flag on every viewport so that only the given one ends up main.
    /// </summary>
    public void SetMainViewport(Guid theViewportID)
    {
        foreach (TTSceneGraphViewport aViewport in KGFUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values))
        {
            aViewport.SetIsMainViewport(false);
            
        }
        itsSceneGraph.GetSceneGraphViewport(theViewportID).SetIsMainViewport(true);
    }

    /// <summary>
    /// Returns the viewport marked main, or marks and returns the first one; expects at least one
    /// viewport to exist.
    /// </summary>
    public TTSceneGraphViewport GetMainViewport()
    {
        var viewports = KGFUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values);
        foreach (TTSceneGraphViewport aViewport in viewports)
        {
            if (aViewport.GetIsMainViewport())
            {
                return aViewport;
            }
        }
        viewports[0].SetIsMainViewport(true);
        return viewports[0];
    }

    /// <summary>
    /// Checks like GetMainViewport but never assigns a main viewport; returns false when there is
    /// no scene graph.
    /// </summary>
    public bool HasMainViewport()
    {
        if(!itsSceneGraph) return false;
        
        foreach (TTSceneGraphViewport aViewport in itsSceneGraph.GetSceneGraphViewports().Values)
        {
            if (aViewport.GetIsMainViewport())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Forwards the per-frame update to each viewport.
    /// </summary>
    public void UpdateMethod()
    {
        foreach (KeyValuePair<Guid, TTSceneGraphViewport> aEntry in itsSceneGraph.GetSceneGraphViewports())
        {
            aEntry.Value.UpdateMethod();
        }
    }

    /// <summary>
    /// Removes the scene-graph subscriptions made in Start.
    /// </summary>
    private void OnDestroy()
    {
        itsSceneGraph.EventNodeCreated -= HandleEventNodeCreated;
        itsSceneGraph.EventNodeDestroyedViewport -= HandleEventViewportDestroyed;
    }
}
