using UnityEngine;

// The drawing world: a rectangle of WorldSize around WorldCenter that wraps around at its edges
// (what leaves it on one side comes back on the other).
public class TTUniverse : KGFObject
{
    [SerializeField]
    private Vector2 itsWorldSize = new Vector2(100f, 100f);

    [SerializeField]
    private Vector3 itsWorldCenter = Vector3.zero;

    public Vector2 WorldSize
    {
        get
        {
            return itsWorldSize;
        }
    }

    public Vector3 WorldCenter
    {
        get
        {
            return itsWorldCenter;
        }
    }

    /// <summary>
    /// the point wrapped into the world, x and y each in [center - size / 2, center + size / 2)
    /// </summary>
    public Vector3 CorrectWorldPoint(Vector3 thePoint)
    {
        thePoint.x = Wrap(thePoint.x, itsWorldCenter.x, itsWorldSize.x);
        thePoint.y = Wrap(thePoint.y, itsWorldCenter.y, itsWorldSize.y);
        return thePoint;
    }

    private static float Wrap(float theValue, float theCenter, float theSize)
    {
        float aMin = theCenter - theSize / 2f;
        float anOffset = (theValue - aMin) % theSize;
        if (anOffset < 0f)
        {
            anOffset += theSize;
        }
        return aMin + anOffset;
    }
}
