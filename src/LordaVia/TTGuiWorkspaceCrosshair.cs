/*
 * Shows a pair of crosshairs while an animation is being recorded with one or two fingers down. A
 * start crosshair sits in the scene graph at the mean touch position. A current crosshair is
 * parented to the active recording layer, so it follows that layer's transform. Each UpdateMethod
 * call in animation mode compares the two by position, rotation and scale. While they match, the
 * start turns red and the current one is hidden; otherwise the start turns gray and the current
 * one is shown, along with eight clones placed one world size away in each direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiWorkspaceCrosshair : TTGuiGestureHandler
{
    /// <summary>
    /// Fixed reference crosshair, parented under the scene graph at world depth itsCrosshairDepth;
    /// null whenever no crosshair pair exists.
    /// </summary>
    private TTCrossHair itsCrossHairStart;
    /// <summary>
    /// Moving crosshair, a child of the first active root node's recording layer, so moving or
    /// scaling that layer moves it; created and destroyed together with itsCrossHairStart.
    /// </summary>
    private TTCrossHair itsCrossHairCurrent;
    /// <summary>
    /// Eight copies of the current crosshair, indexed in the same order as the offsets applied in
    /// UpdateCrossHairCloneTransforms; filled and cleared as a full set.
    /// </summary>
    private TTCrossHair[] itsCrossHairCurrentClones;
    /// <summary>
    /// Match radius as a fraction of the camera's orthographic size: with size 4 the crosshairs
    /// match within 1.0 world units.
    /// </summary>
    private const float itsCrossHairMaxDistance = 0.25f;
    /// <summary>
    /// Divisor of the orthographic size for the crosshair scale, so orthographic size 6 gives a
    /// scale of 2.
    /// </summary>
    private const float itsCrossHairStartSize = 3.0f;

    /// <summary>
    /// Template instantiated for the start, current and clone crosshairs.
    /// </summary>
    public TTCrossHair itsGOCrossHair;
    private TTCameraGraphics itsCameraMain;
    private TTSceneGraph itsSceneGraph;
    private TTData itsData;

    /// <summary>
    /// Last match result written by UpdateCrossHair, exposed through GetWasCrossHairMatching.
    /// </summary>
    bool itsCrosshairWasMatching = false;
    /// <summary>
    /// Becomes true the first time the pair stops matching after creation and stays true until
    /// CreateCrossHair clears it for a new pair.
    /// </summary>
    bool itsCrosshairLeavedMatchAtLeastOnce = false;
    /// <summary>
    /// Offset of the current crosshair from the start one, written only when GetIsCrossHairMatch
    /// succeeds.
    /// </summary>
    private Vector3 itsCrosshairPositionDifference = Vector3.zero;

    /// <summary>
    /// Each offset moves a clone one world width and/or height away from the current crosshair,
    /// covering all eight neighbouring directions.
    /// </summary>
    private Vector3 itsCloneOffsetBottomLeft;
    private Vector3 itsCloneOffsetLeft;
    private Vector3 itsCloneOffsetTopLeft;
    private Vector3 itsCloneOffsetTop;
    private Vector3 itsCloneOffsetTopRight;
    private Vector3 itsCloneOffsetRight;
    private Vector3 itsCloneOffsetBottomRight;
    private Vector3 itsCloneOffsetBottom;

    private void Start()
    {
        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsCameraMain = itsCameraManager.GetCameraGraphics();
        itsData = KGFAccessor.GetObject<TTData>();
        // A recording status change creates or removes the pair; a node flip turns the start
        // crosshair over.
        itsData.EventRecordingAnimationStatusChanged += HandleRecordAnimationChanged;
        itsData.EventNodeFlip += HandleEventNodeFlip;
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();

        Vector2 aWorldSize = KGFAccessor.GetObject<TTUniverse>().WorldSize;
        itsCloneOffsetBottomLeft = new Vector3(-aWorldSize.x, -aWorldSize.y, 0f);
        itsCloneOffsetBottom = new Vector3(0f, -aWorldSize.y, 0f);
        itsCloneOffsetBottomRight = new Vector3(aWorldSize.x, -aWorldSize.y, 0f);
        itsCloneOffsetLeft = new Vector3(-aWorldSize.x, 0f, 0f);
        itsCloneOffsetRight = new Vector3(aWorldSize.x, 0f, 0f);
        itsCloneOffsetTopLeft = new Vector3(-aWorldSize.x, aWorldSize.y, 0f);
        itsCloneOffsetTop = new Vector3(0f, aWorldSize.y, 0f);
        itsCloneOffsetTopRight = new Vector3(aWorldSize.x, aWorldSize.y, 0f);
        // Eight slots, one per offset; filled by CreateCrossHair and cleared by RemoveCrossHair.
        itsCrossHairCurrentClones = new TTCrossHair[8];
    }

    /// <summary>
    /// World z given to the start crosshair after screen-to-world conversion.
    /// </summary>
    private float itsCrosshairDepth = 1.1f;
    /// <summary>
    /// Counts qualifying presses since all pointers were last lifted; creation is attempted for at
    /// most the first two, such as one finger and then a second.
    /// </summary>
    private int itsCrosshairUpdateCounter = 0;
    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // Only one- or two-finger touches count; a third finger neither creates nor moves the
        // crosshair.
        if (itsPointerIDs.Count == 1 || itsPointerIDs.Count == 2)
        {
            if (itsCrosshairUpdateCounter < 2)
            {
                if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
                {
                    // Creation runs at the end of this frame instead of inside the pointer event.
                    StartCoroutine(UpdateCrossHairCreationDelayed());
                }
                // Counted even when not recording, so presses made before recording starts still
                // use up the two attempts.
                itsCrosshairUpdateCounter++;
            }
        }
    }

    IEnumerator UpdateCrossHairCreationDelayed()
    {
        yield return new WaitForEndOfFrame();

        UpdateCrossHairCreation();
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        if (GetLockControl() != null)
        {
            return;
        }

        // Only when the last pointer lifts is the pair destroyed and the press counter reset.
        if (itsPointerIDs.Count == 0)
        {
            RemoveCrossHair();
            itsCrosshairUpdateCounter = 0;
        }
    }

    /// <summary>
    /// Does nothing outside animation mode; matching and visibility are updated before the clones
    /// are repositioned.
    /// </summary>
    public void UpdateMethod()
    {
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            UpdateCrossHair();
            UpdateCrossHairCloneTransforms();
        }
    }

    private void HandleEventNodeFlip()
    {
        if (itsCrossHairStart != null)
        {
            // Rotating about its own Y axis leaves its up vector unchanged, so the angle test in
            // GetIsCrossHairMatch is unaffected.
            itsCrossHairStart.transform.Rotate(Vector3.up, 180);
        }
    }

    private void HandleRecordAnimationChanged()
    {
        // Starting a recording with fingers already down builds the pair right away; any other
        // status change removes it.
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording && itsPointerIDs.Count > 0)
        {
            UpdateCrossHairCreation();
        }
        else
        {
            RemoveCrossHair();
        }
    }


    /// <summary>
    /// When recording with at least one pointer, creates the pair at the mean touch position or
    /// moves an existing pair there; otherwise removes any existing pair.
    /// </summary>
    private void UpdateCrossHairCreation()
    {
        bool aTouchPositionAvailable = false;
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording && itsPointerIDs.Count > 0)
        {
            Vector2? aPosition = GetCurrentTouchPositionOriginal();
            if (aPosition != null)
            {
                aTouchPositionAvailable = true;
                if (itsCrossHairCurrent == null)
                {
                    CreateCrossHair(aPosition.Value, itsCrossHairStartSize);
                }
                else
                {
                    // With an existing pair both crosshairs are shifted instead of recreated,
                    // which keeps the current crosshair's offset from the start.
                    SetCrossHairPositionStart(aPosition.Value);
                }
            }
            else
            {
                Debug.LogWarning("position is null");
            }
        }

        if (!aTouchPositionAvailable && itsCrossHairCurrent != null)
        {
            RemoveCrossHair();
        }
    }

    private void UpdateCrossHairCloneTransforms()
    {
        // Clones are created and destroyed as a full set, so a filled first slot means all eight
        // clones and the current crosshair exist.
        if (itsCrossHairCurrentClones[0] != null)
        {
            itsCrossHairCurrentClones[0].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottomLeft;
            itsCrossHairCurrentClones[1].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetLeft;
            itsCrossHairCurrentClones[2].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTopLeft;
            itsCrossHairCurrentClones[3].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTop;
            itsCrossHairCurrentClones[4].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTopRight;
            itsCrossHairCurrentClones[5].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetRight;
            itsCrossHairCurrentClones[6].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottomRight;
            itsCrossHairCurrentClones[7].GetTransform().position = itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottom;
            for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
            {
                itsCrossHairCurrentClones[i].GetTransform().rotation = itsCrossHairCurrent.GetTransform().rotation;
                // The current crosshair's world scale becomes each clone's local scale, because
                // the clones hang under the scene graph rather than under the recording layer.
                itsCrossHairCurrentClones[i].GetTransform().localScale = itsCrossHairCurrent.GetTransform().lossyScale;
            }
        }
    }

    public bool GetCrosshairLeavedMatchAtLeastOnce()
    {
        return itsCrosshairLeavedMatchAtLeastOnce;
    }

    private void UpdateCrossHair()
    {
        if (itsCrossHairCurrent != null)
        {
            bool aIsCrossHairMatching = GetIsCrossHairMatch(itsCrossHairCurrent);
            // Latches on the first non-matching frame.
            if (!aIsCrossHairMatching && !itsCrosshairLeavedMatchAtLeastOnce)
            {
                itsCrosshairLeavedMatchAtLeastOnce = true;
            }

            // On a match the start turns red and the current crosshair and its clones are hidden;
            // with no match the start turns gray and they are shown.
            if (aIsCrossHairMatching)
            {
                SetWasCrossHairMatching(true);
                itsCrossHairStart.SetColor(TTCrossHair.ColorMode.Red);
                itsCrossHairCurrent.Show(false);

                for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
                {
                    if (itsCrossHairCurrentClones[i] != null)
                    {
                        itsCrossHairCurrentClones[i].Show(false);
                    }
                }
            }
            else
            {
                SetWasCrossHairMatching(false);
                itsCrossHairStart.SetColor(TTCrossHair.ColorMode.Gray);
                itsCrossHairCurrent.Show(true);

                for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
                {
                    if (itsCrossHairCurrentClones[i] != null)
                    {
                        itsCrossHairCurrentClones[i].Show(true);
                    }
                }
            }
        }
    }

    public Vector2? GetCurrentTouchPositionOriginal()
    {
        // Average of all active pointer positions, e.g. (100,200) and (300,400) give (200,300);
        // with no pointers it returns null instead of dividing by zero.
        Vector2 aMeanPosition = Vector2.zero;
        foreach (int i in itsPointerIDs)
        {
            aMeanPosition += itsPointerPositions[i];
        }

        if (itsPointerIDs.Count > 0)
        {
            aMeanPosition /= itsPointerIDs.Count;

            return aMeanPosition;
        }

        return null;
    }

    private void SetCrossHairPositionStart(Vector2 thePosition)
    {
        // Moves the start crosshair to the screen position at itsCrosshairDepth and shifts the
        // current one by the same world delta, e.g. moving the start from (1,1) to (2,3) adds
        // (1,2) to the current one.
        Vector3 aStartPositionOld = itsCrossHairStart.transform.position;
        Vector3 aWorldPoint = itsCameraMain.GetCamera().ScreenToWorldPoint(thePosition);
        aWorldPoint.z = itsCrosshairDepth;
        itsCrossHairStart.transform.position = aWorldPoint;
        itsCrossHairCurrent.transform.position += itsCrossHairStart.transform.position - aStartPositionOld;
    }

    private void CreateCrossHair(Vector2 thePosition, float theStartSize)
    {
        // A new pair starts with the leave flag cleared.
        itsCrosshairLeavedMatchAtLeastOnce = false;

        // Each part is built only if it is missing, so a call with an existing pair changes
        // nothing but the flag.
        if (itsCrossHairStart == null)
        {
            itsCrossHairStart = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
            itsCrossHairStart.transform.SetParent(itsSceneGraph.transform);
            itsCrossHairStart.transform.ResetLocal();
            itsCrossHairStart.gameObject.SetActive(true);
            Vector3 aWorldPoint = itsCameraMain.GetCamera().ScreenToWorldPoint(thePosition);
            aWorldPoint.z = itsCrosshairDepth;
            itsCrossHairStart.transform.position = aWorldPoint;
            // Scale follows the zoom: orthographic size 6 with start size 3 gives a scale of 2.
            itsCrossHairStart.transform.localScale = Vector3.one * itsCameraMain.GetCamera().orthographicSize / theStartSize;
            itsCrossHairStart.SetColor(TTCrossHair.ColorMode.Red);
        }

        if (itsCrossHairCurrent == null)
        {
            itsCrossHairCurrent = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
            itsCrossHairCurrent.transform.SetParent(itsSceneGraph.transform);
            itsCrossHairCurrent.transform.ResetLocal();
            itsCrossHairCurrent.gameObject.SetActive(true);
            itsCrossHairCurrent.Show(false);

            // The current crosshair lives in the first active root node's recording layer, so it
            // follows that layer's transform.
            TTSceneGraphRecording aRecordingLayer = itsSceneGraph.GetSceneGraphRootNodesActive()[0].GetNodeRecording();
            itsCrossHairCurrent.transform.SetParent(aRecordingLayer.GetTransform());
            itsCrossHairCurrent.transform.ResetLocal();

            // Dividing by the layer's x scale cancels it: with layer scale 2 and orthographic size
            // 6 the local scale is 1, giving world scale 2 like the start crosshair.
            float aScale = (1f / aRecordingLayer.GetTransform().lossyScale.x) * itsCameraMain.GetCamera().orthographicSize / itsCrossHairStartSize;
            // Placed on the start crosshair in world space, then set to local z 0 inside the layer
            // with zero rotation.
            itsCrossHairCurrent.transform.position = itsCrossHairStart.transform.position;
            Vector3 aPosition = itsCrossHairCurrent.transform.localPosition;
            aPosition.z = 0;
            itsCrossHairCurrent.transform.localPosition = aPosition;
            itsCrossHairCurrent.transform.eulerAngles = new Vector3(0, 0, 0);
            itsCrossHairCurrent.transform.localScale = new Vector3(aScale, aScale, 1f);

            // Clones stay hidden until UpdateCrossHair shows them; their positions come from
            // UpdateCrossHairCloneTransforms.
            for (int i = 0; i < 8; i++)
            {
                TTCrossHair aCrossHairClone = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
                aCrossHairClone.transform.SetParent(itsSceneGraph.transform);
                aCrossHairClone.transform.ResetLocal();
                aCrossHairClone.gameObject.SetActive(true);
                aCrossHairClone.Show(false);
                itsCrossHairCurrentClones[i] = aCrossHairClone;
            }
        }
    }

    /// <summary>
    /// Destroys and nulls the pair and all clones; every step checks for null, so with nothing
    /// created the call does nothing.
    /// </summary>
    private void RemoveCrossHair()
    {
        if (itsCrossHairStart != null)
        {
            Destroy(itsCrossHairStart.gameObject);
        }
        if (itsCrossHairCurrent != null)
        {
            Destroy(itsCrossHairCurrent.gameObject);
        }

        itsCrossHairStart = null;
        itsCrossHairCurrent = null;

        for (int i = 0; i < 8; i++)
        {
            TTCrossHair aCrossHairClone = itsCrossHairCurrentClones[i];
            if (aCrossHairClone != null)
            {
                Destroy(aCrossHairClone.gameObject);
                itsCrossHairCurrentClones[i] = null;
            }
        }
    }

    public bool GetWasCrossHairMatching()
    {
        return itsCrosshairWasMatching;
    }

    public Vector3 GetCrossHairPositionDiffernce()
    {
        return itsCrosshairPositionDifference;
    }

    public void SetWasCrossHairMatching(bool theWasCrosshairMatching)
    {
        itsCrosshairWasMatching = theWasCrosshairMatching;
    }

    /// <summary>
    /// Matches only if all three hold: x-y distance at most 0.25 times the orthographic size, up
    /// vectors within 20 degrees, and x-scale ratio within 30 percent of 1.
    /// </summary>
    public bool GetIsCrossHairMatch(TTCrossHair theCrossHair)
    {
        if (theCrossHair == null || itsCrossHairStart == null)
        {
            return false;
        }

        // Only x and y are compared, so the z difference between the scene graph and the layer is
        // ignored.
        Vector2 aPosition = theCrossHair.GetTransform().position;
        Vector2 aPosition0 = itsCrossHairStart.GetTransform().position;
        Vector3 aDiff = aPosition - aPosition0;
        if (aDiff.magnitude > itsCrossHairMaxDistance * itsCameraMain.GetOrthographicSize())
        {
            return false;
        }

        if (Mathf.Abs(Vector3.Angle(theCrossHair.GetTransform().up, itsCrossHairStart.GetTransform().up)) > 20.0f)
        {
            return false;
        }

        // A ratio of 1.2 passes (0.2 off), a ratio of 1.4 fails (0.4 off).
        if (Mathf.Abs((theCrossHair.GetTransform().lossyScale.x / itsCrossHairStart.GetTransform().lossyScale.x) - 1f) > 0.3f)
        {
            return false;
        }

        // Stored only on success, so GetCrossHairPositionDiffernce keeps the last matching offset.
        itsCrosshairPositionDifference = aDiff;
        return true;
    }

    public TTCrossHair GetCrosshairStart()
    {
        return itsCrossHairStart;
    }

    public TTCrossHair GetCrosshairCurrent()
    {
        return itsCrossHairCurrent;
    }
}
