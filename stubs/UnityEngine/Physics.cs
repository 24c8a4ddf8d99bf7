// Stand-in for Unity (UnityEngine.Collider, BoxCollider, MeshCollider, Rigidbody, Collision) and
// the trigger messages of its physics: each frame, OnTriggerEnter/Stay/Exit(Collider other) go to
// the behaviours on both objects of every pair of enabled colliders on active objects whose world
// bounds overlap and of which at least one is a trigger. As in Unity, a pair that ends because a
// collider was disabled, deactivated or destroyed gets no OnTriggerExit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The world axis-aligned box around the collider.
        public Bounds bounds
        {
            get
            {
                Bounds aLocal;
                return GetLocalBounds(out aLocal) ? Triggers.ToWorld(transform, aLocal) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual bool GetLocalBounds(out Bounds theBounds)
        {
            theBounds = new Bounds(Vector3.zero, Vector3.zero);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool GetLocalBounds(out Bounds theBounds)
        {
            theBounds = new Bounds(center, size);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Takes the mesh of the object's MeshFilter, as Unity does when one is added.
        internal override void OnAttached()
        {
            MeshFilter aFilter = GetComponent<MeshFilter>();
            if (aFilter != null)
            {
                sharedMesh = aFilter.sharedMesh;
            }
        }

        internal override bool GetLocalBounds(out Bounds theBounds)
        {
            bool aHasMesh = sharedMesh != null;
            theBounds = aHasMesh ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return aHasMesh;
        }
    }

    /// <summary>
    /// Only holds its settings: nothing here moves the body, and Triggers.Step never looks for a
    /// Rigidbody. Unity sends trigger messages only when at least one of the two objects has a
    /// Rigidbody.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    /// <summary>
    /// Holds only the other collider. Unity's Collision also carries the contact points, impulse
    /// and relative velocity.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider is null ? null : collider.gameObject; } }
        public Transform transform { get { return collider is null ? null : collider.transform; } }
    }

    // The trigger pairs of the last frame and the step that updates them.
    internal static class Triggers
    {
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> thePairs = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        internal static Bounds ToWorld(Transform theTransform, Bounds theLocal)
        {
            Vector3 aMin = theLocal.min, aMax = theLocal.max;
            Vector3 aWorldMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 aWorldMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 aCorner = theTransform.TransformPoint(new Vector3((i & 1) == 0 ? aMin.x : aMax.x,
                                                                         (i & 2) == 0 ? aMin.y : aMax.y,
                                                                         (i & 4) == 0 ? aMin.z : aMax.z));
                aWorldMin = new Vector3(Math.Min(aWorldMin.x, aCorner.x), Math.Min(aWorldMin.y, aCorner.y), Math.Min(aWorldMin.z, aCorner.z));
                aWorldMax = new Vector3(Math.Max(aWorldMax.x, aCorner.x), Math.Max(aWorldMax.y, aCorner.y), Math.Max(aWorldMax.z, aCorner.z));
            }
            return new Bounds((aWorldMin + aWorldMax) * 0.5f, aWorldMax - aWorldMin);
        }

        /// <summary>
        /// Overlap is judged on world axis-aligned boxes only, so a rotated box or a mesh counts as
        /// touching whenever the boxes around them meet. Unity tests the collider shapes
        /// themselves.
        /// </summary>
        static bool Overlap(Vector3 theMinA, Vector3 theMaxA, Vector3 theMinB, Vector3 theMaxB)
        {
            return theMinA.x <= theMaxB.x && theMaxA.x >= theMinB.x && theMinA.y <= theMaxB.y
                   && theMaxA.y >= theMinB.y && theMinA.z <= theMaxB.z && theMaxA.z >= theMinB.z;
        }

        static bool IsLive(Collider theCollider)
        {
            return !theCollider.itsIsDestroyed && theCollider.enabled && theCollider.gameObject.activeInHierarchy;
        }

        internal static void Step()
        {
            var aColliders = new List<Collider>();
            var aMins = new List<Vector3>();
            var aMaxs = new List<Vector3>();
            foreach (Collider aCollider in StandIn.FindComponents<Collider>())
            {
                Bounds aLocal;
                if (aCollider.enabled && aCollider.GetLocalBounds(out aLocal))
                {
                    Bounds aWorld = ToWorld(aCollider.transform, aLocal);
                    aColliders.Add(aCollider);
                    aMins.Add(aWorld.min);
                    aMaxs.Add(aWorld.max);
                }
            }

            var aCurrent = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < aColliders.Count; i++)
            {
                if (!aColliders[i].isTrigger)
                {
                    continue;
                }
                for (int j = 0; j < aColliders.Count; j++)
                {
                    Collider a = aColliders[i], b = aColliders[j];
                    if ((b.isTrigger && j <= i) || ReferenceEquals(a.gameObject, b.gameObject)
                        || !Overlap(aMins[i], aMaxs[i], aMins[j], aMaxs[j]))
                    {
                        continue;
                    }
                    if (a.itsInstanceID > b.itsInstanceID)
                    {
                        Collider aSwap = a; a = b; b = aSwap;
                    }
                    aCurrent[((long)a.itsInstanceID << 32) | (uint)b.itsInstanceID] = new KeyValuePair<Collider, Collider>(a, b);
                }
            }

            var anEnded = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> aPair in thePairs)
            {
                if (!aCurrent.ContainsKey(aPair.Key) && IsLive(aPair.Value.Key) && IsLive(aPair.Value.Value))
                {
                    anEnded.Add(aPair.Value);
                }
            }
            var aStarted = new List<KeyValuePair<Collider, Collider>>();
            var aStaying = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> aPair in aCurrent)
            {
                (thePairs.ContainsKey(aPair.Key) ? aStaying : aStarted).Add(aPair.Value);
            }
            thePairs.Clear();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> aPair in aCurrent)
            {
                thePairs.Add(aPair.Key, aPair.Value);
            }

            Send(anEnded, "OnTriggerExit");
            Send(aStarted, "OnTriggerEnter");
            Send(aStaying, "OnTriggerStay");
        }

        static void Send(List<KeyValuePair<Collider, Collider>> thePairList, string theMessage)
        {
            foreach (KeyValuePair<Collider, Collider> aPair in thePairList)
            {
                SendTo(aPair.Key, aPair.Value, theMessage);
                SendTo(aPair.Value, aPair.Key, theMessage);
            }
        }

        static void SendTo(Collider theReceiver, Collider theOther, string theMessage)
        {
            if (theReceiver.itsIsDestroyed || theOther.itsIsDestroyed)
            {
                return;
            }
            foreach (Component aComponent in theReceiver.gameObject.itsComponents.ToArray())
            {
                if (aComponent is MonoBehaviour aBehaviour && !aBehaviour.itsIsDestroyed)
                {
                    StandIn.SendMessage(aBehaviour, theMessage, theOther, true);
                }
            }
        }

        internal static void Reset() { thePairs.Clear(); }
    }
}
