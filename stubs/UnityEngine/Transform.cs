// Stand-in for Unity (UnityEngine.Transform): the hierarchy and local/world position, rotation and
// scale. World values are the local TRS applied up the parent chain (the same as the matrices).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform itsParent;
        internal readonly List<Transform> itsChildren = new List<Transform>();
        Vector3 itsLocalPosition;
        Quaternion itsLocalRotation = Quaternion.identity;
        Vector3 itsLocalScale = Vector3.one;

        // RectTransform keeps its position as anchoredPosition; see there.
        internal virtual Vector3 GetLocalPosition() { return itsLocalPosition; }
        internal virtual void SetLocalPosition(Vector3 thePosition) { itsLocalPosition = thePosition; }

        internal virtual void CopyLocalValues(Transform theSource)
        {
            localPosition = theSource.localPosition;
            itsLocalRotation = theSource.itsLocalRotation;
            itsLocalScale = theSource.itsLocalScale;
        }

        // hierarchy

        public Transform parent
        {
            get { return itsParent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, itsParent))
            {
                return;
            }
            if (!(parent is null) && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make " + name + " a child of its own child " + parent.name);
                return;
            }
            bool aWasActive = gameObject.activeInHierarchy;
            Vector3 aPosition = position, aScale = lossyScale;
            Quaternion aRotation = rotation;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = aPosition;
                rotation = aRotation;
                localScale = parent is null ? aScale : TransformMath.InverseScale(aScale, parent.lossyScale);
            }
            if (aWasActive != gameObject.activeInHierarchy)
            {
                StandIn.ActivationChanged(gameObject, !aWasActive);
            }
        }

        internal void SetParentRaw(Transform theParent)
        {
            if (!(itsParent is null))
            {
                itsParent.itsChildren.Remove(this);
            }
            itsParent = theParent;
            if (!(theParent is null))
            {
                theParent.itsChildren.Add(this);
            }
        }

        public Transform root
        {
            get
            {
                Transform aTransform = this;
                while (!(aTransform.itsParent is null)) aTransform = aTransform.itsParent;
                return aTransform;
            }
        }

        public int childCount { get { return itsChildren.Count; } }

        /// <summary>
        /// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException here,
        /// whereas Unity throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return itsChildren[index]; }

        // A path of child names ("A/B/C"), inactive children included.
        public Transform Find(string n)
        {
            Transform aTransform = this;
            foreach (string aName in n.Split('/'))
            {
                aTransform = aTransform.itsChildren.Find(aChild => aChild.name == aName);
                if (aTransform is null)
                {
                    return null;
                }
            }
            return aTransform;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform aTransform = this; !(aTransform is null); aTransform = aTransform.itsParent)
            {
                if (ReferenceEquals(aTransform, parent)) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform aChild in itsChildren.ToArray())
            {
                aChild.SetParent(null, true);
            }
        }

        public int GetSiblingIndex()
        {
            return itsParent is null ? Array.IndexOf(StandIn.GetRootGameObjects(), gameObject) : itsParent.itsChildren.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, where this reorders the root
            // objects of the scene.
            if (itsParent is null)
            {
                return;
            }
            List<Transform> aSiblings = itsParent.itsChildren;
            aSiblings.Remove(this);
            aSiblings.Insert(Math.Max(0, Math.Min(index, aSiblings.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>
        /// Enumerates a copy of the children taken at the call, so children added or removed during
        /// the loop are not seen, whereas Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return itsChildren.ToArray().GetEnumerator(); }

        // local values

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        public Quaternion localRotation
        {
            get { return itsLocalRotation; }
            set { itsLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return itsLocalScale; }
            set { itsLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return itsLocalRotation.eulerAngles; }
            set { itsLocalRotation = Quaternion.Euler(value); }
        }

        // world values

        public Vector3 position
        {
            get { return itsParent is null ? localPosition : itsParent.TransformPoint(localPosition); }
            set { localPosition = itsParent is null ? value : itsParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return itsParent is null ? itsLocalRotation : (itsParent.rotation * itsLocalRotation); }
            set { itsLocalRotation = itsParent is null ? value : (TransformMath.Inverse(itsParent.rotation) * value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // The product of the scales up the chain (Unity's lossy approximation too).
        public Vector3 lossyScale
        {
            get { return itsParent is null ? itsLocalScale : TransformMath.Scale(itsParent.lossyScale, itsLocalScale); }
        }

        public Vector3 right { get { return (rotation * new Vector3(1f, 0f, 0f)); } }
        public Vector3 up { get { return (rotation * new Vector3(0f, 1f, 0f)); } }
        public Vector3 forward { get { return (rotation * new Vector3(0f, 0f, 1f)); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 aLocal = Matrix4x4.TRS(localPosition, itsLocalRotation, itsLocalScale);
                return itsParent is null ? aLocal : itsParent.localToWorldMatrix * aLocal;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        // moving

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.Self ? TransformDirection(translation) : translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion aRotation = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                itsLocalRotation = (itsLocalRotation * aRotation);
            }
            else
            {
                rotation = (aRotation * rotation);
            }
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 aWorldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = (TransformMath.AngleAxis(angle, aWorldAxis) * rotation);
        }

        // conversions

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 aPoint = localPosition + (itsLocalRotation * TransformMath.Scale(itsLocalScale, position));
            return itsParent is null ? aPoint : itsParent.TransformPoint(aPoint);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 aVector = (itsLocalRotation * TransformMath.Scale(itsLocalScale, vector));
            return itsParent is null ? aVector : itsParent.TransformVector(aVector);
        }
        public Vector3 TransformVector(float x, float y, float z) { return TransformVector(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 direction) { return (rotation * direction); }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 aPoint = itsParent is null ? position : itsParent.InverseTransformPoint(position);
            return TransformMath.InverseScale(TransformMath.Inverse(itsLocalRotation) * (aPoint - localPosition), itsLocalScale);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 aVector = itsParent is null ? vector : itsParent.InverseTransformVector(vector);
            return TransformMath.InverseScale((TransformMath.Inverse(itsLocalRotation) * aVector), itsLocalScale);
        }
        public Vector3 InverseTransformVector(float x, float y, float z) { return InverseTransformVector(new Vector3(x, y, z)); }

        public Vector3 InverseTransformDirection(Vector3 direction) { return (TransformMath.Inverse(rotation) * direction); }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
    }

    // Quaternion and vector arithmetic the transforms need, on the components.
    internal static class TransformMath
    {
        public static Quaternion Inverse(Quaternion q)
        {
            float aNorm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return aNorm == 0f ? q : new Quaternion(-q.x / aNorm, -q.y / aNorm, -q.z / aNorm, q.w / aNorm);
        }

        public static Quaternion AngleAxis(float theAngle, Vector3 theAxis)
        {
            float aLength = (float)Math.Sqrt(theAxis.x * theAxis.x + theAxis.y * theAxis.y + theAxis.z * theAxis.z);
            if (aLength == 0f)
            {
                return Quaternion.identity;
            }
            double aHalf = theAngle * Math.PI / 360.0;
            float aSin = (float)Math.Sin(aHalf) / aLength;
            return new Quaternion(theAxis.x * aSin, theAxis.y * aSin, theAxis.z * aSin, (float)Math.Cos(aHalf));
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public static Vector3 InverseScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

    }
}
