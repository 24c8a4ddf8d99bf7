/*
 * Keeps one trail object per network ID and finger ID for aiming input, and creates, moves and
 * removes them in response to network messages. Start looks up the shared data and the network
 * client and subscribes the handlers, so trails respond only after Start has run. A create message
 * instantiates the trail template under this object, a position message moves, colors and sizes an
 * existing trail, and a destroy message removes one. When aiming ends, every trail under the local
 * network ID is destroyed and a destroy message is sent for each finger.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

public class TTAim : KGFObject
{
    /// <summary>
    /// Two-level map from network ID to finger ID to the Aim holding that trail's transform,
    /// renderers, mesh and color. Entries are added only in CreateTrail and removed in DestroyTrail
    /// and DestroyAllTrails.
    /// </summary>
    private Dictionary<string, Dictionary<int, Aim>> itsAims = new Dictionary<string, Dictionary<int, Aim>>();
    private TTData itsData;

    /// <summary>
    /// Prefab cloned for each new trail; CreateTrail reads the mesh from its MeshFilter, so that
    /// component must be present.
    /// </summary>
    public Transform itsTrailTemplate;

    private TTNetworkClient itsNetworkClient;

    private void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventAimingEnd += new System.Action(HandleEventAimingEnd);

        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageAimTrailCreate += new System.Action<TTNetworkMessageAimTrailCreate>(HandleEventReceivedAimTrailCreate);
        itsNetworkClient.EventReceivedMessageAimTrailDestroy += new System.Action<TTNetworkMessageAimTrailDestroy>(HandleEventReceivedAimTrailDestroy);
        itsNetworkClient.EventReceivedMessageAimTrailSetPosition += new System.Action<TTNetworkMessageAimTrailSetPosition>(HandleEventReceivedAimTrailSetPosition);
    }

    private void HandleEventReceivedAimTrailCreate(TTNetworkMessageAimTrailCreate theMessage)
    {
        CreateTrail(theMessage.itsNetworkID, theMessage.itsFingerID);
    }

    private void HandleEventReceivedAimTrailDestroy(TTNetworkMessageAimTrailDestroy theMessage)
    {
        DestroyTrail(theMessage.itsNetworkID, theMessage.itsFingerID);
    }

    private void HandleEventReceivedAimTrailSetPosition(TTNetworkMessageAimTrailSetPosition theMessage)
    {
        // The message's size-times-pressure value is passed straight through as the trail
        // thickness.
        var aThickness = theMessage.itsBrushSizeTimesPressure;
        SetTrailPosition(theMessage.itsNetworkID, theMessage.itsFingerID, theMessage.GetPosition(), theMessage.GetColor(), aThickness);
    }

    private void HandleEventAimingEnd()
    {
        // Only the local client's own trails are cleared here, looked up by its own network ID.
        DestroyAllTrails(TTNetwork.GetNetworkID());
    }

    public void CreateTrail(string theNetworkID, int theFingerID)
    {
        // The inner map for a network ID is created the first time that ID creates a trail.
        if (!itsAims.ContainsKey(theNetworkID))
        {
            var aNew = new Dictionary<int, Aim>();
            itsAims[theNetworkID] = aNew;
        }

        // A repeat create for a finger that already has a trail does nothing, so duplicate
        // messages add no second object.
        if (!itsAims[theNetworkID].ContainsKey(theFingerID))
        {
            var aTransform = (Transform)Instantiate(itsTrailTemplate);
            // Parented under this object with an identity local transform, so the trail starts at
            // this object's origin until the first position message moves it.
            aTransform.SetParent(transform);
            aTransform.localPosition = Vector3.zero;
            aTransform.localRotation = Quaternion.identity;
            aTransform.localScale = Vector3.one;

            var aTrailRenderer = aTransform.GetComponent<TrailRenderer>();
            var aMeshRenderer = aTransform.GetComponent<MeshRenderer>();
            var aMeshFilter = aTransform.GetComponent<MeshFilter>();

            var aMesh = aMeshFilter.mesh;

            Aim aAim = new Aim();
            aAim.Transform = aTransform;
            aAim.TrailRenderer = aTrailRenderer;
            aAim.MeshRenderer = aMeshRenderer;
            aAim.Mesh = aMesh;
            aAim.Color = Color.white;

            itsAims[theNetworkID].Add(theFingerID, aAim);
        }
    }

    public void DestroyTrail(string theNetworkID, int theID)
    {
        // Unknown network or finger IDs are ignored.
        if (itsAims.ContainsKey(theNetworkID) && itsAims[theNetworkID].ContainsKey(theID))
        {
            Destroy(itsAims[theNetworkID][theID].Transform.gameObject);

            itsAims[theNetworkID].Remove(theID);
        }
    }

    public void DestroyAllTrails(string theNetworkID)
    {
        if (!itsAims.ContainsKey(theNetworkID))
        {
            return;
        }

        var aDictionary = itsAims[theNetworkID];

        // The loop only destroys objects and sends one destroy message per finger ID, leaving the
        // dictionary unchanged while it is enumerated; the whole inner map is removed in one step
        // afterwards.
        foreach (var aID in aDictionary.Keys)
        {
            Destroy(itsAims[theNetworkID][aID].Transform.gameObject);
            itsNetworkClient.SendAimTrailDestroy(aID);
        }

        itsAims.Remove(theNetworkID);
    }

    public void SetTrailPosition(string theNetworkID, int theID, Vector3 thePosition, Color theColorHLSA, float theThickness)
    {
        // Position updates for a trail that was never created, or was already destroyed, are
        // dropped.
        if (itsAims.ContainsKey(theNetworkID) && itsAims[theNetworkID].ContainsKey(theID))
        {
            var aAim = itsAims[theNetworkID][theID];
            var aTransform = aAim.Transform;
            var aTrailRenderer = aAim.TrailRenderer;

            // Thickness drives both the width multiplier and the x and y scale below; a thickness
            // of 0.5 gives width multiplier 0.5 and scale (0.5, 0.5, 0.01).
            float aTrailThickness = theThickness * 1.0f;
            aTrailRenderer.widthMultiplier = aTrailThickness;

            // The incoming color is treated as HSL and converted to RGB before it is stored on the
            // Aim.
            Color aColor = KGFUtility.HSL_to_RGB(theColorHLSA);
            aAim.Color = aColor;

            aTransform.position = thePosition;
            aTransform.localScale = new Vector3(aTrailThickness, aTrailThickness, 0.01f);
            aTransform.gameObject.SetActive(true);
        }
    }

    public void SetColor()
    {
    }
    /// <summary>
    /// Returns the live map itself, so callers see later changes, and any change they make alters
    /// this object's bookkeeping.
    /// </summary>
    public Dictionary<string, Dictionary<int, Aim> > GetAims()
    {
        return itsAims;
    }
}
