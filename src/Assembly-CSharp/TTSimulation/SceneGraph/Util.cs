using UnityEngine;

public static class Util
{
    /// <summary>
    /// the world-space bounds of theLocalBounds given in theTransform's local space
    /// </summary>
    public static Bounds TransformBounds(Transform theTransform, Bounds theLocalBounds)
    {
        Vector3 aCenter = theTransform.TransformPoint(theLocalBounds.center);

        // transform the local extents' axes
        Vector3 anExtents = theLocalBounds.extents;
        Vector3 anAxisX = theTransform.TransformVector(anExtents.x, 0, 0);
        Vector3 anAxisY = theTransform.TransformVector(0, anExtents.y, 0);
        Vector3 anAxisZ = theTransform.TransformVector(0, 0, anExtents.z);

        // sum their absolute value to get the world extents
        anExtents.x = Mathf.Abs(anAxisX.x) + Mathf.Abs(anAxisY.x) + Mathf.Abs(anAxisZ.x);
        anExtents.y = Mathf.Abs(anAxisX.y) + Mathf.Abs(anAxisY.y) + Mathf.Abs(anAxisZ.y);
        anExtents.z = Mathf.Abs(anAxisX.z) + Mathf.Abs(anAxisY.z) + Mathf.Abs(anAxisZ.z);

        return new Bounds { center = aCenter, extents = anExtents };
    }
}
