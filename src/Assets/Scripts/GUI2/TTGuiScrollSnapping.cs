/*
 * Snaps a horizontally scrolling container of equal-width pages onto the nearest page once the
 * user lets go. Pointer down rebuilds the snap positions from the container's layout spacing and
 * first child's width, and turns snapping off. Pointer up turns snapping on. Update then waits
 * until the ScrollRect's horizontal speed falls below the threshold, picks the closest position,
 * eases toward it and keeps x between 0 and the last page. SetPage, GetNearestPage and
 * SetPageSelection use the same page distance, so page indices agree with the snap positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;





[RequireComponent(typeof(ScrollRect))]
public class TTGuiScrollSnapping : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{

    [Tooltip("Define the Velocity threshold to start the Snap")]
    public float itsSnapVelocity = 300f;

    [Tooltip("Define the Speed of the Lerp between the snapping points")]
    public float itsSnapSpeed = 20f;



    [Tooltip("Select the Starting Screen")]
    public int StartingScreen = 1;

    [Tooltip("Select the MaskScreen where the snapping point will be modified (need to have as children the Screens that will be used)")]
    public Transform itsScreenContainer;
    private ScrollRect itsScrollRect;

    //list of snap pages
    private List<Vector3> itsSnapTargets = new List<Vector3>();

    //current snapping target
    private Vector3 itsSnapTarget;

    //flag
    private bool itsSnap;

    [Tooltip("The page selection icons, one child with an Image a page")]
    public Transform itsPageSelectionIcons;
    public Sprite itsSelectedPage;
    public Sprite itsUnselectedPage;





    void Start()
    {
        itsScrollRect = gameObject.GetComponent<ScrollRect>();
        itsSnap = false;
    }


    void Update()
    {
        // The targets are only built on the first pointer down, so before any touch the script
        // neither snaps nor clamps.
        if (itsSnapTargets.Count == 0)
        {
            return;
        }


        float theVelocity = Mathf.Abs(itsScrollRect.velocity.x);

        // Snapping waits for the ScrollRect's own inertia to slow down. With a threshold of 300, a
        // flick moving at 800 units per second keeps scrolling freely until it decays below 300.
        if (itsSnap && theVelocity < itsSnapVelocity)
        {
            //find the closest snap point
            if (itsSnapTarget == Vector3.one)
            {
                // Vector3.one marks that no target has been chosen since the last touch, so the
                // closest page is picked once and kept for the rest of the snap. With targets at
                // 0, -820 and -1640 and the container at x = -500, the distances are 500, 320 and
                // 1140, so -820 is chosen.
                itsSnapTarget = FindClosestFrom(itsScreenContainer.localPosition, itsSnapTargets);
            }
            else
            {
                //snap to it
                itsScreenContainer.localPosition = Vector3.Lerp(itsScreenContainer.localPosition, itsSnapTarget, itsSnapSpeed * Time.deltaTime);

                // Snapping ends only once the container is within 0.001 units of the target. Until
                // then the lerp keeps running every frame.
                if (Vector3.Distance(itsScreenContainer.localPosition, itsSnapTarget) < 0.001f)
                {
                    itsSnap = false;
                }
            }

        }


        // boundaries
        if (itsScreenContainer.localPosition.x > 0)
        {
            // Pages extend toward negative x, so any positive x would scroll past the first page.
            itsScreenContainer.localPosition = new Vector3(0, itsScreenContainer.localPosition.y, itsScreenContainer.localPosition.z);
        }
        // The last target is the most negative one, so this holds the container from scrolling
        // beyond the final page.
        if (itsScreenContainer.localPosition.x < (itsSnapTargets[(itsSnapTargets.Count - 1)].x))
        {
            itsScreenContainer.localPosition = new Vector3((itsSnapTargets[(itsSnapTargets.Count - 1)].x), itsScreenContainer.localPosition.y, itsScreenContainer.localPosition.z);
        }
    }



    public void OnPointerDown(PointerEventData theData)
    {
        //fetch the target points
        itsSnapTargets.Clear();
        // Real targets have y and z of 0, so (1,1,1) can never be a page position and is safe to
        // use as the marker for "no target picked yet".
        itsSnapTarget = Vector3.one;

        // Needs a HorizontalLayoutGroup on the container and at least one child. Every page is
        // assumed to be as wide as the first child.
        float theSpacing = itsScreenContainer.GetComponent<HorizontalLayoutGroup>().spacing;
        int theChildCount = itsScreenContainer.childCount;
        float theChildWidth = itsScreenContainer.GetChild(0).GetComponent<RectTransform>().rect.width;

        //add all the points
        Vector3 definedPointer = Vector3.zero;
        for (int i = 0; i < theChildCount; i++)
        {
            itsSnapTargets.Add(definedPointer);

            // Each page lies one child width plus spacing further left. For width 800 and spacing
            // 20 the targets are 0, -820 and -1640.
            definedPointer.x -= (theChildWidth + theSpacing);
        }


        // Snapping is off while the finger is down so Update does not pull against the drag.
        itsSnap = false;
    }


    public void OnPointerUp(PointerEventData theData)
    {
        // Update only starts snapping after this flag is set and the velocity has dropped.
        itsSnap = true;
    }


    //jump to a page
    public void SetPage(int thePage)
    {
        // Page 2 with a page distance of 820 puts x at -1640. Any snap in progress is cancelled so
        // it cannot drag the container away from the chosen page.
        itsScreenContainer.localPosition = new Vector3(-thePage * GetPageDistance(), itsScreenContainer.localPosition.y, itsScreenContainer.localPosition.z);
        itsSnap = false;
    }

    //the page nearest to the current scroll position
    public int GetNearestPage()
    {
        // Converts the offset back into an index and rounds it. At x = -1000 with a distance of
        // 820 this gives 1.22, which rounds to page 1. The result is clamped to the existing
        // children so overscroll cannot return an out-of-range page.
        int aPage = Mathf.RoundToInt(-itsScreenContainer.localPosition.x / GetPageDistance());
        return Mathf.Clamp(aPage, 0, itsScreenContainer.childCount - 1);
    }

    //show the page's selection icon as selected and the others as unselected
    public void SetPageSelection(int thePage)
    {
        // Without an icon container, page selection is simply not shown.
        if (itsPageSelectionIcons == null)
        {
            return;
        }

        for (int i = 0; i < itsPageSelectionIcons.childCount; i++)
        {
            Image anIcon = itsPageSelectionIcons.GetChild(i).GetComponent<Image>();
            if (anIcon != null)
            {
                // Only the icon at the given index gets the selected sprite. An index outside the
                // icon range leaves every icon unselected, and children without an Image are
                // skipped.
                anIcon.sprite = (i == thePage) ? itsSelectedPage : itsUnselectedPage;
            }
        }
    }

    //the distance between two snap points (as OnPointerDown sets them)
    private float GetPageDistance()
    {
        // Recomputed on each call from the same layout values OnPointerDown uses, so it follows
        // layout changes without waiting for a touch.
        float aSpacing = itsScreenContainer.GetComponent<HorizontalLayoutGroup>().spacing;
        float aChildWidth = itsScreenContainer.GetChild(0).GetComponent<RectTransform>().rect.width;
        return aChildWidth + aSpacing;
    }


    /// <summary>
    /// Keeps the first position whose distance is strictly smaller than the best so far, so on a
    /// tie the earlier page wins. It returns Vector3.zero if there are no targets.
    /// </summary>
    private Vector3 FindClosestFrom(Vector3 start, List<Vector3> positions)
    {
        Vector3 closestPosition = Vector3.zero;
        float distance = Mathf.Infinity;

        foreach (Vector3 thePosition in itsSnapTargets)
        {
            if (Vector3.Distance(start, thePosition) < distance)
            {
                distance = Vector3.Distance(start, thePosition);
                closestPosition = thePosition;
            }
        }

        return closestPosition;
    }



}
