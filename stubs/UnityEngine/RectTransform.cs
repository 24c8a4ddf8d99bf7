// Stand-in for Unity (UnityEngine.RectTransform, UnityEngine.RectTransformUtility): rects from the
// parent's rect, anchors, sizeDelta and pivot. The position is kept as anchoredPosition, so
// localPosition = the anchor reference point in the parent's rect + anchoredPosition, as in Unity.
// Without a RectTransform parent, the rect is sizeDelta around the pivot.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 itsAnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 itsAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 itsAnchoredPosition;
        Vector2 itsSizeDelta = new Vector2(100f, 100f);
        Vector2 itsPivot = new Vector2(0.5f, 0.5f);
        float itsZ;

        public Vector2 anchorMin { get { return itsAnchorMin; } set { itsAnchorMin = value; } }
        public Vector2 anchorMax { get { return itsAnchorMax; } set { itsAnchorMax = value; } }
        public Vector2 anchoredPosition { get { return itsAnchoredPosition; } set { itsAnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return itsSizeDelta; } set { itsSizeDelta = value; } }
        public Vector2 pivot { get { return itsPivot; } set { itsPivot = value; } }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(itsAnchoredPosition.x, itsAnchoredPosition.y, itsZ); }
            set
            {
                itsAnchoredPosition = new Vector2(value.x, value.y);
                itsZ = value.z;
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 aReference = GetAnchorReference();
            return new Vector3(aReference.x + itsAnchoredPosition.x, aReference.y + itsAnchoredPosition.y, itsZ);
        }

        internal override void SetLocalPosition(Vector3 thePosition)
        {
            Vector2 aReference = GetAnchorReference();
            itsAnchoredPosition = new Vector2(thePosition.x - aReference.x, thePosition.y - aReference.y);
            itsZ = thePosition.z;
        }

        internal override void CopyLocalValues(Transform theSource)
        {
            base.CopyLocalValues(theSource);
            if (theSource is RectTransform aSource)
            {
                itsAnchorMin = aSource.itsAnchorMin;
                itsAnchorMax = aSource.itsAnchorMax;
                itsAnchoredPosition = aSource.itsAnchoredPosition;
                itsSizeDelta = aSource.itsSizeDelta;
                itsPivot = aSource.itsPivot;
                itsZ = aSource.itsZ;
            }
        }

        Rect GetParentRect()
        {
            return itsParent is RectTransform aParent ? aParent.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // The point in the parent's rect that the anchors and the pivot select.
        Vector2 GetAnchorReference()
        {
            Rect aParent = GetParentRect();
            return new Vector2(aParent.x + aParent.width * Lerp(itsAnchorMin.x, itsAnchorMax.x, itsPivot.x),
                               aParent.y + aParent.height * Lerp(itsAnchorMin.y, itsAnchorMax.y, itsPivot.y));
        }

        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public Rect rect
        {
            get
            {
                Rect aParent = GetParentRect();
                float aWidth = aParent.width * (itsAnchorMax.x - itsAnchorMin.x) + itsSizeDelta.x;
                float aHeight = aParent.height * (itsAnchorMax.y - itsAnchorMin.y) + itsSizeDelta.y;
                return new Rect(-itsPivot.x * aWidth, -itsPivot.y * aHeight, aWidth, aHeight);
            }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(itsAnchoredPosition.x - itsSizeDelta.x * itsPivot.x, itsAnchoredPosition.y - itsSizeDelta.y * itsPivot.y); }
            set
            {
                Vector2 anOffset = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                itsSizeDelta = new Vector2(itsSizeDelta.x - anOffset.x, itsSizeDelta.y - anOffset.y);
                itsAnchoredPosition = new Vector2(itsAnchoredPosition.x + anOffset.x * (1f - itsPivot.x),
                                                  itsAnchoredPosition.y + anOffset.y * (1f - itsPivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(itsAnchoredPosition.x + itsSizeDelta.x * (1f - itsPivot.x), itsAnchoredPosition.y + itsSizeDelta.y * (1f - itsPivot.y)); }
            set
            {
                Vector2 anOffset = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                itsSizeDelta = new Vector2(itsSizeDelta.x + anOffset.x, itsSizeDelta.y + anOffset.y);
                itsAnchoredPosition = new Vector2(itsAnchoredPosition.x + anOffset.x * itsPivot.x,
                                                  itsAnchoredPosition.y + anOffset.y * itsPivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect aParent = GetParentRect();
            if (axis == Axis.Horizontal)
            {
                itsSizeDelta = new Vector2(size - aParent.width * (itsAnchorMax.x - itsAnchorMin.x), itsSizeDelta.y);
            }
            else
            {
                itsSizeDelta = new Vector2(itsSizeDelta.x, size - aParent.height * (itsAnchorMax.y - itsAnchorMin.y));
            }
        }

        // Anchors to one edge of the parent, inset from it, with the given size along that axis.
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool aVertical = edge == Edge.Top || edge == Edge.Bottom;
            bool anEnd = edge == Edge.Top || edge == Edge.Right;
            float anAnchor = anEnd ? 1f : 0f;
            float aPivot = aVertical ? itsPivot.y : itsPivot.x;
            float aPosition = anEnd ? -inset - size * (1f - aPivot) : inset + size * aPivot;
            if (aVertical)
            {
                itsAnchorMin = new Vector2(itsAnchorMin.x, anAnchor);
                itsAnchorMax = new Vector2(itsAnchorMax.x, anAnchor);
                itsSizeDelta = new Vector2(itsSizeDelta.x, size);
                itsAnchoredPosition = new Vector2(itsAnchoredPosition.x, aPosition);
            }
            else
            {
                itsAnchorMin = new Vector2(anAnchor, itsAnchorMin.y);
                itsAnchorMax = new Vector2(anAnchor, itsAnchorMax.y);
                itsSizeDelta = new Vector2(size, itsSizeDelta.y);
                itsAnchoredPosition = new Vector2(aPosition, itsAnchoredPosition.y);
            }
        }

        // Bottom left, top left, top right, bottom right.
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // Unity logs an error and returns when the array is null or has fewer than four
            // elements. This stub writes into the array without that check, so a null array throws
            // NullReferenceException and a shorter one throws IndexOutOfRangeException.
            Rect aRect = rect;
            fourCornersArray[0] = new Vector3(aRect.xMin, aRect.yMin, 0f);
            fourCornersArray[1] = new Vector3(aRect.xMin, aRect.yMax, 0f);
            fourCornersArray[2] = new Vector3(aRect.xMax, aRect.yMax, 0f);
            fourCornersArray[3] = new Vector3(aRect.xMax, aRect.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Because this calls GetLocalCorners, the same unchecked array applies here, where
            // Unity would log the error and leave the array untouched.
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }
    }

    // Screen points meet a rect's plane along the camera's view (no camera: an overlay canvas,
    // whose world x/y are screen pixels).
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 aLocal;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out aLocal))
            {
                return false;
            }
            Rect aRect = rect.rect;
            return aLocal.x >= aRect.xMin && aLocal.x < aRect.xMax && aLocal.y >= aRect.yMin && aLocal.y < aRect.yMax;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 anOrigin, aDirection;
            if (cam is null)
            {
                anOrigin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                aDirection = new Vector3(0f, 0f, 1f);
            }
            else
            {
                anOrigin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
                aDirection = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.farClipPlane)) - anOrigin;
            }
            Vector3 aNormal = (rect.rotation * new Vector3(0f, 0f, -1f));
            float aDenominator = Vector3.Dot(aDirection, aNormal);
            if (Math.Abs(aDenominator) < 1e-9f)
            {
                return false;
            }
            float aDistance = Vector3.Dot(rect.position - anOrigin, aNormal) / aDenominator;
            if (aDistance < 0f)
            {
                return false;
            }
            worldPoint = anOrigin + aDirection * aDistance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 aWorldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out aWorldPoint))
            {
                return false;
            }
            Vector3 aLocal = rect.InverseTransformPoint(aWorldPoint);
            localPoint = new Vector2(aLocal.x, aLocal.y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam is null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 aScreen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(aScreen.x, aScreen.y);
        }
    }
}
