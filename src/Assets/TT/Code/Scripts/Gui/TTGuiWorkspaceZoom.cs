using UnityEngine;
using UnityEngine.EventSystems;

// This class manages the zoom gestures and controls

public class TTGuiWorkspaceZoom : TTGuiGestureHandler
{
    public const float BorderMultiDefault = 0.2f;
    public const float MinZoomMultiDefault = 1f;
    public const float BorderMultiZoomActive = 0.3f;
    public const float MinZoomMultiZoomActive = 0.85f;

    private TTFileIO itsFileIO;
    private TTData itsData;
    private TTCameraGraphics itsCameraGraphics;

    // Setup
    private void Start()
    {
        //---
        // Setup access
        //---

        itsFileIO = KGFAccessor.GetObject<TTFileIO>();
        itsFileIO.EventFinishedReadingAllData += HandleEventFinishedReadingAllData;
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventZoomStart += HandleEventZoomStart;        
        itsData.EventZoomEnd += HandleEventZoomEnd;
        itsData.EventZoomIn += HandleEventZoomIn;
        itsData.EventZoomOut += HandleEventZoomOut;
        itsData.EventZoomTap += HandleEventZoomTap;
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsCameraGraphics = itsCameraManager.GetCameraGraphics();
    }

    private void HandleEventFinishedReadingAllData()
    {
        // A quarter of the world height. With WorldSize.y 20, the orthographic size is 5 and the
        // view shows 10 units, half the world.
        float myBorder = KGFAccessor.GetObject<TTUniverse>().WorldSize.y / 2 * 0.5f;

        // Skipped if no camera graphics were found in Start.
        if (itsCameraGraphics != null)
        {
            itsCameraGraphics.SetOrthographicSizeTarget(myBorder);
        }
    }

    // Called by OnDrag in parent
    public override void OnDrag(PointerEventData theData)
    {
        // Standard gesture handling
        base.OnDrag(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // To avoid some weird bugs
        if (itsData.GetZoomActive() && !itsData.GetSelectActive())
        {
            // Move one finger
            if (itsPointerTotalDeltas.Count == 1)
            {
                // One finger pans by its last pixel delta.
                itsCameraGraphics.MoveRelativePixel(itsPointerDeltas[itsPointerIDs[0]]);
            }
            // Zoom on two fingers
            else if (itsPointerTotalDeltas.Count == 2)
            {
                // Two fingers zoom about their midpoint.
                Zoom(theData.pointerId);
            }
        }
    }

    // Handle zoom gesture
    private void Zoom(int theCurrentPointerID)
    {
        if (itsData.GetZoomActive() && itsPointerDeltas.Count == 2)
        {
            var myData0 = itsPointerIDs[0];
            var myData1 = itsPointerIDs[1];

            // Check for game resume
            if (!itsPointerPositions.ContainsKey(myData0) || !itsPointerPositions.ContainsKey(myData1) ||
                !itsPointerDeltas.ContainsKey(myData0) || !itsPointerDeltas.ContainsKey(myData1))
            {
                // Leaves if either pointer lacks a position or delta, as after a resume.
                return;
            }

            // Get pointer positions and center
            Vector2 myPointer0 = itsPointerPositions[myData0];
            Vector2 myPointer1 = itsPointerPositions[myData1];
            Vector2 myCenter = (myPointer0 + myPointer1) / 2;

            // Get the old positions, exchange for the changed data position
            Vector2 myPrevPointer0 = myPointer0 - itsPointerDeltas[myData0];
            
            // Only the pointer that raised this drag moved. The other's previous position is its
            // current one, so its older delta is not applied again.
            if (theCurrentPointerID == myData1)
            {
                myPrevPointer0 = myPointer0; 
            }
            
            Vector2 myPrevPointer1 = myPointer1 - itsPointerDeltas[myData1];
            
            if (theCurrentPointerID == myData0)
            {
                myPrevPointer1 = myPointer1;
            }
            
            Vector2 myCenterPrev = (myPrevPointer0 + myPrevPointer1) / 2;

            // Calculate finger distance
            float myFingerDistance = Vector2.Distance(myPrevPointer0, myPrevPointer1);

            // Calculate scale factor
            float myScaleFactor = Vector2.Distance(myPointer0, myPointer1) / myFingerDistance;

            // Get world position of center screen point
            Vector3 myCenterWorldPosOld = itsCameraGraphics.GetCamera().ScreenToWorldPoint(myCenterPrev);

            // Apply new orthographic size
            float myOrthographicSize = itsCameraGraphics.GetOrthographicSizeTarget() / myScaleFactor;
            // The camera must update before the second ScreenToWorldPoint, or the delta below
            // would be zero.
            itsCameraGraphics.SetOrthographicSizeTarget(myOrthographicSize);

            // Update camera graphics for zoom correction
            itsCameraGraphics.UpdateMethod();

            // Get world position of center screen point and update delta 
            Vector3 myDelta = itsCameraGraphics.GetCamera().ScreenToWorldPoint(myCenter) - myCenterWorldPosOld;

            // Apply zoom correction
            itsCameraGraphics.transform.position -= myDelta;
        }
    }

    // Zoom out to the maximum and center the camera
    public void ZoomMaxOut()
    {
        itsCameraGraphics.ZoomOutMax();
        // Zooms out first, so centering uses the final size.
        itsCameraGraphics.Center();
    }

    private void HandleEventZoomIn()
    {
        // In and out use the same 1.1 step, so one of each restores the size.
        itsCameraGraphics.SetOrthographicSizeTarget(itsCameraGraphics.GetOrthographicSizeTarget() / 1.1f);
    }
    private void HandleEventZoomOut()
    {
        itsCameraGraphics.SetOrthographicSizeTarget(itsCameraGraphics.GetOrthographicSizeTarget() * 1.1f);
    }
    private void HandleEventZoomTap()
    {
        ZoomMaxOut();
    }

    //--------------------------------------------------------------
    // Zoom 
    //--------------------------------------------------------------
    #region Zoom
    private void HandleEventZoomStart()
    {
        // Do nothing
    }
    private void HandleEventZoomEnd(PointerEventData theData)
    {
        // Do nothing
    }
    #endregion
}
