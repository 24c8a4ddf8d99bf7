// Stand-in for Unity (UnityEngine.Object, UnityEngine.ScriptableObject): identity and name,
// Destroy at the end of the frame, implicit bool and == null for destroyed objects, Instantiate as
// a deep copy of the hierarchy (Instantiate.cs), FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int theLastInstanceID;

        internal int itsInstanceID = Interlocked.Increment(ref theLastInstanceID);
        internal bool itsIsDestroyed;
        string itsName = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return itsName; }
        internal virtual void SetName(string theName) { itsName = theName; }

        internal void NewIdentity()
        {
            itsInstanceID = Interlocked.Increment(ref theLastInstanceID);
            itsIsDestroyed = false;
        }

        internal object MemberwiseCloneObject() { return MemberwiseClone(); }

        public int GetInstanceID() { return itsInstanceID; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return itsInstanceID; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return Compare(this, (Object)other);
        }

        static bool Compare(Object a, Object b)
        {
            bool aNull = a is null, bNull = b is null;
            if (aNull && bNull) return true;
            if (bNull) return a.itsIsDestroyed;
            if (aNull) return b.itsIsDestroyed;
            return ReferenceEquals(a, b);
        }

        public static implicit operator bool(Object exists) { return !Compare(exists, null); }
        public static bool operator ==(Object x, Object y) { return Compare(x, y); }
        public static bool operator !=(Object x, Object y) { return !Compare(x, y); }

        // Destroyed at the end of the frame (or t seconds later); DestroyImmediate at once.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj) StandIn.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so every live object, assets such as a Mesh or
        /// Material included, goes to DestroyNow. Unity refuses to destroy an asset unless the
        /// argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj) StandIn.DestroyNow(obj);
        }

        // One scene only: nothing is unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }
        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // Components of active objects, in creation order.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T aFound in StandIn.FindComponents<T>())
            {
                return aFound;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(StandIn.FindComponents<T>()).ToArray();
        }
    }

    // The base of the project's own asset classes.
    public class ScriptableObject : Object
    {
    }
}
