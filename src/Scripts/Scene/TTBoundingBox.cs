/*
 * Keeps a flat rectangle in the local space of one transform. SetBounds maps a world-space Bounds
 * into four local corners, and GetBounds, GetSize and DrawGizmos map those corners back to world
 * space through the same transform, so the box follows the transform as it moves, rotates or
 * scales.
 */
using UnityEngine;

public class TTBoundingBox
{
    private Vector2 _center;
    private Vector2 _topLeft;
    private Vector2 _topRight;
    private Vector2 _bottomLeft;
    private Vector2 _bottomRight;
    private Transform _transform;

    public TTBoundingBox(Transform connectedTransform)
    {
        _transform = connectedTransform;
    }

    public void SetBounds(Bounds bounds)
    {
        //bounds must be transformed to fit into transform coordinates

        Vector3 myBoundsMin = _transform.InverseTransformPoint(bounds.min);
        Vector3 myBoundsMax = _transform.InverseTransformPoint(bounds.max);
        var myMinX = myBoundsMin.x;
        var myMaxX = myBoundsMax.x;
        var myMinY = myBoundsMin.y;
        var myMaxY = myBoundsMax.y;

        _topLeft = new Vector2(myMinX, myMaxY);
        _topRight = new Vector2(myMaxX, myMaxY);
        _bottomLeft = new Vector2(myMinX, myMinY);
        _bottomRight = new Vector2(myMaxX, myMinY);
        _center = Vector2.zero;
    }

    public Bounds GetBounds()
    {
        // Starts as a zero-size box at the world position of the local origin, so the result
        // always contains that point as well as the four corners.
        Bounds myBounds = new Bounds(_transform.TransformPoint(_center), new Vector3(0, 0, 0));
        myBounds.Encapsulate(_transform.TransformPoint(_topLeft));
        myBounds.Encapsulate(_transform.TransformPoint(_topRight));
        myBounds.Encapsulate(_transform.TransformPoint(_bottomRight));
        myBounds.Encapsulate(_transform.TransformPoint(_bottomLeft));
        return myBounds;
    }

    /// <summary>
    /// Returns the stored local-space center, which is the local origin after SetBounds, not a
    /// world position.
    /// </summary>
    public Vector3 GetCenter()
    {
        return _center;
    }

    /// <summary>
    /// Returns the longer edge in world units: for local corners (0,0), (2,0) and (0,3) under unit
    /// scale, the left edge gives 3 and the bottom edge 2, so 3 is returned.
    /// </summary>
    public float GetSize()
    {
        float mySizeX = Vector3.Distance(_transform.TransformPoint(_bottomLeft), _transform.TransformPoint(_topLeft));
        float mySizeY = Vector3.Distance(_transform.TransformPoint(_bottomLeft), _transform.TransformPoint(_bottomRight));
        if (mySizeX > mySizeY) return mySizeX;
        return mySizeY;
    }

    public void DrawGizmos()
    {
        Gizmos.DrawCube(_transform.TransformPoint(_center), new Vector3(1, 1, 1));
        Gizmos.DrawLine(_transform.TransformPoint(_topLeft), _transform.TransformPoint(_topRight));
        Gizmos.DrawLine(_transform.TransformPoint(_topRight), _transform.TransformPoint(_bottomRight));
        Gizmos.DrawLine(_transform.TransformPoint(_bottomRight), _transform.TransformPoint(_bottomLeft));
        Gizmos.DrawLine(_transform.TransformPoint(_bottomLeft), _transform.TransformPoint(_topLeft));
    }
}
