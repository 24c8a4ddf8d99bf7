/*
 * Shows a marker under each finger on this HUD while aiming or color picking is active, and drives
 * one aim trail or one color picker for each pointer. The base gesture handler records pointer
 * positions, and the pointer down, up and drag overrides create, destroy and move the matching
 * marker. HandleEventStart and HandleEventEnd are subscribed to both modes' start and end events:
 * they add markers for fingers already down, or tear all markers down. A marker's place is mapped
 * to a world point through the graphics camera, then handed to the aim trail (locally and over the
 * network) or to the color picker. Separately, Update shows a demo marker for each touch while the
 * demo mode setting is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiHUD : TTGuiGestureHandler
{
    //members
    private TTSceneGraphViewportManager itsSceneGraphViewportManager;

    public RectTransform itsPointerMarkerTemplatePick;
    public RectTransform itsPointerMarkerTemplateAim;
    public RectTransform itsPointerMarkerTemplateDemoMode;

    private TTColorPicker itsColorPicker;
    private TTAim itsAim;
    private TTData itsData;
    private TTInputPressure itsPressure;
    private TTNetworkClient itsNetworkClient;

    private Dictionary<int, RectTransform> itsPointerMarkers = new Dictionary<int, RectTransform>(); //pointer id -> pointer marker
    /// <summary>
    /// Filled only when a marker is created during color picking, so aiming markers have no entry
    /// here or in the alpha map, and only the picking branch indexes these maps.
    /// </summary>
    private Dictionary<int, Image> itsPointerMarkerImagesSolid = new Dictionary<int, Image>(); //pointer id -> image component (solid color)
    private Dictionary<int, Image> itsPointerMarkerImagesAlpha = new Dictionary<int, Image>(); //pointer id -> image component (transparent color)

    /// <summary>
    /// Keyed by touch fingerId, not by pointer id, and kept apart from itsPointerMarkers so demo
    /// markers live next to aim or pick markers.
    /// </summary>
    private Dictionary<int, RectTransform> itsDemoMarkers = new Dictionary<int, RectTransform>();

    //events
    private void Start()
    {
        itsSceneGraphViewportManager = KGFAccessor.GetObject<TTSceneGraphViewportManager>();
        itsColorPicker = KGFAccessor.GetObject<TTColorPicker>();
        itsAim = KGFAccessor.GetObject<TTAim>();
        itsData = KGFAccessor.GetObject<TTData>();
        // Aiming and picking share one pair of handlers, so markers, trails and pickers are
        // rebuilt or torn down the same way whichever mode starts or ends.
        itsData.EventAimingStart += this.HandleEventStart;
        itsData.EventAimingEnd += this.HandleEventEnd;
        itsData.EventColorPickingStart += this.HandleEventStart;
        itsData.EventColorPickingEnd += this.HandleEventEnd;

        itsPressure = KGFAccessor.GetObject<TTInputPressure>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    private void HandleEventStart()
    {
        itsColorPicker.Clear();

        //create markers for already existing pointer ids (eg when switching tools with a finger on display)
        foreach (int aPointerID in itsPointerIDs)
        {
            // The base class adds and removes itsPointerPositions entries together with
            // itsPointerIDs, so every listed id has a position here.
            Vector2 aPointerPosition = itsPointerPositions[aPointerID];
            // CreatePointerMarker skips ids that already have a marker, so a repeated start event
            // adds no duplicates.
            CreatePointerMarker(aPointerID, aPointerPosition);
        }
    }

    private void HandleEventEnd()
    {
        if (itsPointerMarkers.Count > 0)
        {
            //destroy all existing pointer markers
            List<int> aPointerIDList = new List<int>(KGFUtility.ToDynList<int>(itsPointerMarkers.Keys)); //copy pointer ids to not modify the enumerable collection itsPointerMarkers while itearting over it
            foreach (int aPointerID in aPointerIDList)
            {
                DestroyPointerMarker(aPointerID);
            }
        }
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        // The base call runs first so that itsPointerPositions already holds this pointer when it
        // is read below.
        base.OnPointerDown(theData);

        if (itsData.GetAimingActive() || itsData.GetColorPickingActive())
        {
            Vector2 aPointerPosition = itsPointerPositions[theData.pointerId];
            CreatePointerMarker(theData.pointerId, aPointerPosition);
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        // Called in every mode; DestroyPointerMarker does nothing for ids without a marker.
        DestroyPointerMarker(theData.pointerId);
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);

        // The base OnDrag has just stored the new position, so the marker follows the latest
        // pointer position.
        CalculatePointerMarkerPosition(theData.pointerId, itsPointerPositions[theData.pointerId]);
    }

    public Vector3 GetMarkerWorldPosition(RectTransform theMarker)
    {
        // itsCameraManager is only assigned in the base OnPointerDown, so this needs at least one
        // unlocked pointer-down first.
        Camera aCamera = itsCameraManager.GetCameraGraphics().GetCamera();

        // WorldToScreenPoint returns a Vector2, so z is 0 and ScreenToWorldPoint yields a point at
        // the camera's own depth; the aiming branch replaces z afterwards.
        Vector3 aWorldPointInMarker = RectTransformUtility.WorldToScreenPoint(null, theMarker.position);

        return aCamera.ScreenToWorldPoint(aWorldPointInMarker);
    }

    private void CalculatePointerMarkerPosition(int thePointerID, Vector2 thePointerPosition)
    {
        Vector3 aNewPosition = GetNormalizedControlSpacePosition(thePointerPosition);

        // Scales the normalized control position back to control units, then shifts y by half the
        // height. Example: normalized (0.25, -0.1) on an 800x600 rect gives x = 200 and y = -60 +
        // 300 = 240.
        aNewPosition.x *= GetRectTransform().rect.width;
        aNewPosition.y *= GetRectTransform().rect.height;
        aNewPosition.y += GetRectTransform().rect.height / 2.0f; //y in Unity's screencord system is not starting at the upper left corner of the control, but at lower left
        aNewPosition.z = 0.0f;

        // Markers only exist in aiming or picking mode, so in any other mode nothing further
        // happens.
        if (itsPointerMarkers.ContainsKey(thePointerID))
        {
            RectTransform aMarker = itsPointerMarkers[thePointerID];
            aMarker.anchoredPosition = aNewPosition;
            Vector3 aWorldPointInMarker = GetMarkerWorldPosition(aMarker);

            if (itsData.GetAimingActive())
            {
                // Places the trail point 0.11 units off the main viewport's z.
                aWorldPointInMarker.z = itsSceneGraphViewportManager.GetMainViewport().GetTransform().position.z + 0.11f;

                // Example: brush size 0.2, pressure 1 and orthographic size 10 give 0.2 * 1 * 5 =
                // 1.0.
                float aRequestedRadius = itsData.GetBrushSize() * itsPressure.GetPreassureForFinger(thePointerID) * (itsCameraManager.GetOrthographicSize() / 2.0f); //size of marker is in vertical (screenspace) projection; the markercamera only display one unit

                // The local trail is keyed by this client's network id plus the pointer id; the
                // network call below sends the same position and colour for that pointer.
                itsAim.SetTrailPosition(TTNetwork.GetNetworkID(), thePointerID, aWorldPointInMarker, itsData.GetBrushColorHSLA(true), aRequestedRadius);

                //send position over network
                itsNetworkClient.SendAimTrailSetPosition(thePointerID, aWorldPointInMarker, itsData.GetBrushColorHSLA(true));
            }
            else if (itsData.GetColorPickingActive())
            {
                Color aPickedColor = itsColorPicker.PickAtPosition(thePointerID, aWorldPointInMarker);
                // A transparent black pixel reads the same way, so it also shows the gray marker:
                // (0,0,0,0) becomes gray at alpha 0.5.
                if (aPickedColor.a < 0.01f && aPickedColor.r < 0.01f && aPickedColor.g < 0.01f && aPickedColor.b < 0.01f) //if finger is outside of viewport, show gray marker
                {
                    aPickedColor = Color.gray;
                    aPickedColor.a = 0.5f;
                }

                // The alpha image keeps the picked alpha, while the solid image below gets the
                // same RGB made fully opaque.
                itsPointerMarkerImagesAlpha[thePointerID].color = aPickedColor;

                aPickedColor.a = 1.0f;
                itsPointerMarkerImagesSolid[thePointerID].color = aPickedColor;
            }
        }
    }

    private void CreatePointerMarker(int thePointerID, Vector2 thePosition)
    {
        if (!itsPointerMarkers.ContainsKey(thePointerID))
        {
            // The aim template is the default; picking mode replaces it.
            RectTransform aPointerMarkerTemplate = itsPointerMarkerTemplateAim;
            if (itsData.GetColorPickingActive())
            {
                aPointerMarkerTemplate = itsPointerMarkerTemplatePick;
            }

            RectTransform aPointerMarker = Instantiate<RectTransform>(aPointerMarkerTemplate);
            // SetParent(Transform) keeps the world position, so the local position, rotation and
            // scale are reset to sit the marker at the HUD origin at unit scale.
            aPointerMarker.SetParent(transform);
            
            aPointerMarker.localPosition = Vector3.zero;
            aPointerMarker.localRotation = Quaternion.identity;
            aPointerMarker.localScale = Vector3.one;

            // Must be added before CalculatePointerMarkerPosition runs, as that method only moves
            // markers it finds in this map.
            itsPointerMarkers.Add(thePointerID, aPointerMarker);

            if (itsData.GetAimingActive())
            {
                itsAim.CreateTrail(TTNetwork.GetNetworkID(), thePointerID);
                //send trail creation over network
                itsNetworkClient.SendAimTrailCreate(thePointerID);
            }
            else if (itsData.GetColorPickingActive())
            {
                // Transform.Find returns null when the child is missing, so the pick template
                // needs both named children for GetComponent to work.
                Transform aSolidColorDisplay = aPointerMarker.transform.Find("PointerMarkerPickSolid");
                itsPointerMarkerImagesSolid.Add(thePointerID, aSolidColorDisplay.GetComponent<Image>());

                Transform aAlphaColorDisplay = aPointerMarker.transform.Find("PointerMarkerPickAlpha");
                itsPointerMarkerImagesAlpha.Add(thePointerID, aAlphaColorDisplay.GetComponent<Image>());
                itsColorPicker.CreateColorpicker(thePointerID);
            }

            // Runs after the image entries are added, because the picking branch indexes both
            // image maps for this id.
            CalculatePointerMarkerPosition(thePointerID, thePosition);

            // Shown only after its position and, when picking, its colours are set.
            aPointerMarker.gameObject.SetActive(true);
        }
    }

    private void DestroyPointerMarker(int thePointerID)
    {
        if (itsPointerMarkers.ContainsKey(thePointerID))
        {
            // Destroy is deferred by Unity, but the map entries are removed at once so later
            // lookups treat the pointer as gone.
            Destroy(itsPointerMarkers[thePointerID].gameObject);
            itsPointerMarkers.Remove(thePointerID);
            itsPointerMarkerImagesSolid.Remove(thePointerID);
            itsPointerMarkerImagesAlpha.Remove(thePointerID);

            // The teardown follows whichever mode flag is set when this runs.
            if (itsData.GetAimingActive())
            {
                itsAim.DestroyTrail(TTNetwork.GetNetworkID(), thePointerID);
                //send trail destroying over network
                itsNetworkClient.SendAimTrailDestroy(thePointerID);
            }
            else if (itsData.GetColorPickingActive())
            {
                itsColorPicker.DestroyColorpicker(thePointerID);
            }
        }
    }

    private void Update()
    {
        //Demo Mode
        if (Input.touchCount != 0 && TTGlobals.GetSetting(TTSetting.DemoMode, 0))
        {
            foreach (Touch aTouch in Input.touches)
            {
                // New touches get a marker; the next call moves existing ones every frame, so a
                // new marker is positioned twice in its first frame.
                CreateDemoMarker(aTouch.fingerId, aTouch.position);
                CalculateDemoMarkerPosition(aTouch.fingerId, aTouch.position);
            }
        }
        // This cleanup runs whether or not demo mode is on, so existing demo markers still
        // disappear once their finger lifts after the setting is switched off.
        List<int> aUngrabList = new List<int>();
        foreach (int aDemoMarkerID in itsDemoMarkers.Keys)
        {
            bool aFound = false;
            foreach (Touch aTouch in Input.touches)
            {
                if (aTouch.fingerId == aDemoMarkerID)
                {
                    aFound = true;
                    break;
                }
            }

            if (!aFound)
            {
                aUngrabList.Add(aDemoMarkerID);
            }
        }

        // Ids are collected first because DestroyDemoMarker removes entries from itsDemoMarkers,
        // which cannot change while it is being enumerated.
        foreach (int aUngrab in aUngrabList)
        {
            DestroyDemoMarker(aUngrab);
        }
    }

    private void CreateDemoMarker(int thePointerID, Vector2 thePosition)
    {
        if (!itsDemoMarkers.ContainsKey(thePointerID))
        {
            RectTransform aPointerMarker = Instantiate<RectTransform>(itsPointerMarkerTemplateDemoMode);
            aPointerMarker.SetParent(transform);

            aPointerMarker.localPosition = Vector3.zero;
            aPointerMarker.localRotation = Quaternion.identity;
            aPointerMarker.localScale = Vector3.one;

            itsDemoMarkers.Add(thePointerID, aPointerMarker);

            CalculateDemoMarkerPosition(thePointerID, thePosition);

            aPointerMarker.gameObject.SetActive(true);
        }
    }

    private void CalculateDemoMarkerPosition(int thePointerID, Vector2 thePointerPosition)
    {
        // Uses the same screen-to-control mapping as CalculatePointerMarkerPosition, but only
        // moves the marker, with no world-space follow-up.
        Vector3 aNewPosition = GetNormalizedControlSpacePosition(thePointerPosition);

        aNewPosition.x *= GetRectTransform().rect.width;
        aNewPosition.y *= GetRectTransform().rect.height;
        aNewPosition.y += GetRectTransform().rect.height / 2.0f; //y in Unity's screencord system is not starting at the upper left corner of the control, but at lower left
        aNewPosition.z = -2.0f;

        if (itsDemoMarkers.ContainsKey(thePointerID))
        {
            RectTransform aMarker = itsDemoMarkers[thePointerID];
            aMarker.anchoredPosition = aNewPosition;
        }
    }

    private void DestroyDemoMarker(int thePointerID)
    {
        if (itsDemoMarkers.ContainsKey(thePointerID))
        {
            // Unity destroys the object later, while the map entry goes at once, so a touch with
            // the same fingerId in a later frame gets a fresh marker.
            Destroy(itsDemoMarkers[thePointerID].gameObject);
            itsDemoMarkers.Remove(thePointerID);
        }
    }
}
