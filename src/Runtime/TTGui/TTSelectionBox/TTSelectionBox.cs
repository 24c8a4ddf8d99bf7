/*
 * Tracks one rectangular selection dragged out in world coordinates. Create spawns a child object
 * under the manager and Init records the start corner, UpdateRect moves the opposite corner as the
 * drag continues, and EnsurePositiveSize normalizes the result for callers.
 */
using System;
using UnityEngine;

public class TTSelectionBox : KGFObject {
    //Private links
    private TTSelectionBoxManager   itsManager                  = null;
    private GameObject              itsLayercardBoxInstance     = null;

    //Private variables
    private Int32                   itsID                       = 0;
    private Rect                    itsSelectionRect            = new Rect();
    /// <summary>
    /// Becomes true at the first UpdateRect, once the box has a second corner.
    /// </summary>
    private Boolean                 itsUsable                   = false;
    private Boolean                 isLayerCardBox              = false;

//-------------------------------------------------------------------------
    public static TTSelectionBox Create ( Int32 theID, TTSelectionBoxManager theManager, Int32 theLayerID, Vector2 thePositionWorld, Boolean layercardBox ) {
        // The new object is parented to the manager with a reset local transform before Init
        // records the starting corner.
        GameObject          aGameObject = new GameObject("SelectionBox");
                            aGameObject.transform.parent = theManager.transform;
                            KGFUtility.ResetLocal(aGameObject.transform);
        TTSelectionBox      aSelectionBox = aGameObject.AddComponent<TTSelectionBox>();
                            aSelectionBox.Init(theID, theManager, theLayerID, thePositionWorld, layercardBox);

        return              aSelectionBox;
    }

    private void Init ( Int32 theID, TTSelectionBoxManager theManager, Int32 theLayerID, Vector2 thePositionWorld, Boolean layercardBox ) {
        itsID                       = theID;
        itsManager                  = theManager;

        // Setting xMin and yMin on a Unity Rect keeps xMax and yMax fixed, so width and height can
        // be negative until the drag corner is set.
        itsSelectionRect.xMin       = thePositionWorld.x;
        itsSelectionRect.yMin       = thePositionWorld.y;

        isLayerCardBox          = layercardBox;
    }

    public void Destroy ( ) {
        GameObject.Destroy(gameObject);
    }

    public Boolean IsLayercardBox ( ) {
        return isLayerCardBox;
    }

    public Rect GetRect ( ) {
        return itsSelectionRect;
    }

    public void UpdateRect ( Vector2 theNewWorldPoint ) {
        itsSelectionRect.xMax = theNewWorldPoint.x;
        itsSelectionRect.yMax = theNewWorldPoint.y;

        itsUsable           = true;
    }

    /// <summary>
    /// Swaps min and max on any axis dragged backwards; xMin 5 and xMax 2 become 2 to 5. Rect is a
    /// struct, so the caller gets the fixed copy and the stored rect is unchanged.
    /// </summary>
    public Rect EnsurePositiveSize ( Rect theRect ) {
        if ( theRect.xMin > theRect.xMax ) {
            Single          aTempXMin   = theRect.xMin;
            theRect.xMin                = theRect.xMax;
            theRect.xMax                = aTempXMin;
        }

        if ( theRect.yMin > theRect.yMax ) {
            Single          aTempYMin   = theRect.yMin;
            theRect.yMin                = theRect.yMax;
            theRect.yMax                = aTempYMin;
        }

        return              theRect;
    }
}
