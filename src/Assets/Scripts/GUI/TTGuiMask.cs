/*
 * Resizes a mask strip on one side (left, top, right or bottom) so that it reaches the matching
 * edge of a given RectTransform, then shows it. Corners are converted from world space to screen
 * space and then into the mask's local space, with a null camera.
 */
using UnityEngine;

public class TTGuiMask : MonoBehaviour
{
    public eType itsType;
    
    public enum eType
    {
        eLeft = 0,
        eTop = 1,
        eRight = 2,
        eBottom = 3
    };

    private RectTransform itsRectTransform;

    public void SetEnabled(RectTransform theRectTransform)
    {
        RectTransform aRectTransform = GetComponent<RectTransform>();
        
        Vector3[] aCorners = new Vector3[4];
        // GetWorldCorners fills the array in the order bottom-left, top-left, top-right,
        // bottom-right, which fixes which corner each side reads.
        theRectTransform.GetWorldCorners(aCorners);

        Vector2 aSizeDelta = aRectTransform.sizeDelta;

        if (itsType == eType.eLeft)
	    {
            // A null camera in both conversions means the points are treated as screen space for
            // an overlay canvas.
            Vector2 aCanvasPoint = RectTransformUtility.WorldToScreenPoint(null, aCorners[0]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aRectTransform, aCanvasPoint, null, out Vector2 aLocal);
            // The left strip's width becomes the x of the target's left edge in the mask's own
            // local space.
            aSizeDelta.x = aLocal.x;
	    }
	    else if (itsType == eType.eRight)
	    {
            Vector2 aCanvasPoint = RectTransformUtility.WorldToScreenPoint(null, aCorners[2]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aRectTransform, aCanvasPoint, null, out Vector2 aLocal);
            // The right, and below the top, values are negated, so that an edge lying on the
            // negative side of the mask's pivot gives a positive size.
            aSizeDelta.x = -aLocal.x;
        }
	    else if (itsType == eType.eBottom)
	    {
            Vector2 aCanvasPoint = RectTransformUtility.WorldToScreenPoint(null, aCorners[3]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aRectTransform, aCanvasPoint, null, out Vector2 aLocal);
            aSizeDelta.y = aLocal.y;
        }
        else if (itsType == eType.eTop)
	    {
            Vector2 aCanvasPoint = RectTransformUtility.WorldToScreenPoint(null, aCorners[1]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aRectTransform, aCanvasPoint, null, out Vector2 aLocal);
            aSizeDelta.y = -aLocal.y;
        }
	    aRectTransform.sizeDelta = aSizeDelta;
        gameObject.SetActive(true);
    }

    public void SetDisabled()
    {
	    gameObject.SetActive(false);
    }
}
