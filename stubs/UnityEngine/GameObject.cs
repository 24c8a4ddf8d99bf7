// Stand-in for Unity (UnityEngine.GameObject): components, active state, layer and tag, Find,
// SendMessage, CreatePrimitive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> itsComponents = new List<Component>();
        internal Transform itsTransform;
        internal bool itsActiveSelf = true;

        /// <summary>
        /// Any int is accepted here. Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            itsTransform = new Transform();
            Attach(itsTransform);
            StandIn.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type aType in components)
            {
                AddComponent(aType);
            }
        }

        public Transform transform { get { return itsTransform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return itsActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform aTransform = itsTransform; !(aTransform is null); aTransform = aTransform.itsParent)
                {
                    if (!aTransform.itsGameObject.itsActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (itsActiveSelf == value)
            {
                return;
            }
            bool aWasActive = activeInHierarchy;
            itsActiveSelf = value;
            if (aWasActive != activeInHierarchy)
            {
                StandIn.ActivationChanged(this, !aWasActive);
            }
        }

        /// <summary>
        /// Any string is simply compared here. Unity reports an error when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        internal void Attach(Component theComponent)
        {
            theComponent.itsGameObject = this;
            itsComponents.Add(theComponent);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds the components named by [RequireComponent] first; a RectTransform takes the place of the Transform.
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(itsTransform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return componentType.IsInstanceOfType(itsTransform) ? itsTransform : null;
            }
            foreach (RequireComponent aRequire in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type aRequired in aRequire.itsTypes)
                {
                    if (aRequired != null && GetComponent(aRequired) is null)
                    {
                        AddComponent(aRequired);
                    }
                }
            }
            var aComponent = (Component)Activator.CreateInstance(componentType, true);
            Attach(aComponent);
            aComponent.OnAttached();
            if (aComponent is Behaviour aBehaviour && activeInHierarchy)
            {
                StandIn.AwakeAndEnable(aBehaviour);
            }
            return aComponent;
        }

        void ReplaceTransform(RectTransform theNew)
        {
            Transform anOld = itsTransform;
            theNew.itsGameObject = this;
            theNew.itsParent = anOld.itsParent;
            theNew.itsChildren.AddRange(anOld.itsChildren);
            foreach (Transform aChild in theNew.itsChildren)
            {
                aChild.itsParent = theNew;
            }
            if (!(anOld.itsParent is null))
            {
                List<Transform> aSiblings = anOld.itsParent.itsChildren;
                aSiblings[aSiblings.IndexOf(anOld)] = theNew;
            }
            itsComponents[itsComponents.IndexOf(anOld)] = theNew;
            itsTransform = theNew;
            theNew.CopyLocalValues(anOld);
            anOld.itsIsDestroyed = true;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component aComponent in itsComponents)
            {
                if (type.IsInstanceOfType(aComponent))
                {
                    return aComponent;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component aComponent in itsComponents)
            {
                if (aComponent is T aFound)
                {
                    return aFound;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var aList = new List<T>();
            CollectComponents(aList, false);
            return aList.ToArray();
        }

        internal void CollectComponents<T>(List<T> theList, bool theFirstOnly)
        {
            foreach (Component aComponent in itsComponents)
            {
                if (aComponent is T aFound)
                {
                    theList.Add(aFound);
                    if (theFirstOnly)
                    {
                        return;
                    }
                }
            }
        }

        // Depth first from this object; inactive objects only when asked for.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var aList = new List<T>();
            CollectInChildren(aList, includeInactive, true);
            return aList.Count > 0 ? aList[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var aList = new List<T>();
            CollectInChildren(aList, includeInactive, false);
            return aList.ToArray();
        }

        void CollectInChildren<T>(List<T> theList, bool theIncludeInactive, bool theFirstOnly)
        {
            if (!theIncludeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectComponents(theList, theFirstOnly);
            foreach (Transform aChild in itsTransform.itsChildren.ToArray())
            {
                if (theFirstOnly && theList.Count > 0)
                {
                    return;
                }
                aChild.itsGameObject.CollectInChildren(theList, theIncludeInactive, theFirstOnly);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform aTransform = itsTransform; !(aTransform is null); aTransform = aTransform.itsParent)
            {
                GameObject aGameObject = aTransform.itsGameObject;
                if (includeInactive || aGameObject.activeInHierarchy)
                {
                    T aFound = aGameObject.GetComponent<T>();
                    if (aFound != null)
                    {
                        return aFound;
                    }
                }
            }
            return default(T);
        }

        // Calls the method on every MonoBehaviour of this (active) object.
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool aReceived = false;
            if (activeInHierarchy)
            {
                foreach (Component aComponent in itsComponents.ToArray())
                {
                    if (aComponent is MonoBehaviour aBehaviour && !aBehaviour.itsIsDestroyed)
                    {
                        aReceived |= StandIn.SendMessage(aBehaviour, methodName, value, true);
                    }
                }
            }
            if (!aReceived && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // An active object by name, or by a path of names from a root ("/Root/Child").
        public static GameObject Find(string name)
        {
            bool aFromRoot = name.StartsWith("/");
            string[] aNames = name.TrimStart('/').Split('/');
            string aRest = string.Join("/", aNames, 1, aNames.Length - 1);
            foreach (GameObject aGameObject in StandIn.LiveGameObjects())
            {
                if (aGameObject.name != aNames[0] || (aFromRoot && !(aGameObject.itsTransform.itsParent is null)))
                {
                    continue;
                }
                Transform aFound = aRest.Length == 0 ? aGameObject.itsTransform : aGameObject.itsTransform.Find(aRest);
                if (!(aFound is null) && aFound.gameObject.activeInHierarchy)
                {
                    return aFound.gameObject;
                }
            }
            return null;
        }

        // Quad: 1x1 in the xy plane facing -z, with MeshFilter, MeshRenderer and MeshCollider;
        // Cube: 1x1x1 with a BoxCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var aMesh = new Mesh();
            if (type == PrimitiveType.Quad)
            {
                aMesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                                         new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                aMesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                aMesh.normals = new[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f),
                                        new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f) };
                aMesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            }
            else if (type == PrimitiveType.Cube)
            {
                // The cube here has only its 8 shared corners, with no normals or uv. Unity's cube
                // mesh has 24 vertices, four per face, each with its own normal and uv.
                var aVertices = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    aVertices[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                }
                aMesh.vertices = aVertices;
                aMesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4,
                                          2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
            }
            else
            {
                // Sphere, Capsule, Cylinder and Plane throw here, while Unity builds all six
                // primitive types.
                throw new NotSupportedException("The stand-in creates Quad and Cube primitives only.");
            }
            aMesh.name = type.ToString();
            aMesh.RecalculateBounds();

            var aGameObject = new GameObject(type.ToString());
            aGameObject.AddComponent<MeshFilter>().sharedMesh = aMesh;
            // The renderer gets no material here. Unity gives its primitives the default material.
            aGameObject.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Quad)
            {
                aGameObject.AddComponent<MeshCollider>();
            }
            else
            {
                aGameObject.AddComponent<BoxCollider>();
            }
            return aGameObject;
        }
    }
}
