// Stand-in for Unity (Object.Instantiate): a deep copy of the hierarchy under the original: new
// GameObjects and Transforms (local values copied), each component made anew (so fields Unity does
// not serialize keep their initial values) with its serialized fields copied; references to
// objects inside the copied hierarchy point at their copies. Awake/OnEnable follow if active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, bool> thePlainTypes = new Dictionary<Type, bool>();
        static readonly Assembly theStandInAssembly = typeof(Object).Assembly;

        public static Object Clone(Object theOriginal, Transform theParent, bool theWorldSpace,
                                   Vector3? thePosition, Quaternion? theRotation)
        {
            if (!theOriginal)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject aSourceRoot = theOriginal as GameObject;
            if (aSourceRoot is null && theOriginal is Component aComponent)
            {
                aSourceRoot = aComponent.gameObject;
            }
            if (aSourceRoot is null)
            {
                return CloneAsset(theOriginal);
            }

            var aMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var aCopies = new List<KeyValuePair<Component, Component>>();
            GameObject aRoot = CloneTree(aSourceRoot, aMap, aCopies);
            aRoot.name = aSourceRoot.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> aPair in aCopies)
            {
                CopyFields(aPair.Key, aPair.Value, typeof(Behaviour), aMap, 0);
            }

            Transform aSource = aSourceRoot.transform, aTransform = aRoot.transform;
            if (!(theParent is null))
            {
                aTransform.SetParentRaw(theParent);
            }
            if (thePosition.HasValue)
            {
                aTransform.position = thePosition.Value;
                aTransform.rotation = theRotation.Value;
            }
            else if (theParent is null || theWorldSpace)
            {
                aTransform.position = aSource.position;
                aTransform.rotation = aSource.rotation;
            }
            if (aRoot.activeInHierarchy)
            {
                StandIn.ActivationChanged(aRoot, true);
            }
            return aMap[theOriginal];
        }

        // An asset (texture, mesh, material ...): its fields copied, its arrays and lists copied too.
        static Object CloneAsset(Object theOriginal)
        {
            // Fields holding other objects, apart from arrays and List<T>, stay shared with the
            // original. A cloned Material keeps the same PropertyValues, so SetColor on the copy
            // also changes the original, whereas Unity's copy of a material is independent. Nested
            // classes in a ScriptableObject are shared the same way. No Awake or OnEnable is sent
            // to the copy, though Unity sends both to a ScriptableObject it instantiates.
            Object anAsset = (Object)theOriginal.MemberwiseCloneObject();
            anAsset.NewIdentity();
            anAsset.name = theOriginal.name + "(Clone)";
            for (Type aType = anAsset.GetType(); aType != typeof(Object); aType = aType.BaseType)
            {
                foreach (FieldInfo aField in aType.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                             | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object aValue = aField.GetValue(anAsset);
                    if (aValue is Array anArray)
                    {
                        aField.SetValue(anAsset, anArray.Clone());
                    }
                    else if (aValue is IList aList && aValue.GetType().IsGenericType
                             && aValue.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var aCopy = (IList)Activator.CreateInstance(aValue.GetType());
                        foreach (object anItem in aList) aCopy.Add(anItem);
                        aField.SetValue(anAsset, aCopy);
                    }
                }
            }
            return anAsset;
        }

        static GameObject CloneTree(GameObject theSource, Dictionary<Object, Object> theMap,
                                    List<KeyValuePair<Component, Component>> theCopies)
        {
            var aCopy = new GameObject(theSource.name);
            aCopy.itsActiveSelf = theSource.itsActiveSelf;
            aCopy.layer = theSource.layer;
            aCopy.tag = theSource.tag;
            theMap[theSource] = aCopy;

            Transform aSourceTransform = theSource.transform;
            if (aSourceTransform is RectTransform)
            {
                aCopy.AddComponent<RectTransform>();
            }
            aCopy.transform.CopyLocalValues(aSourceTransform);
            theMap[aSourceTransform] = aCopy.transform;

            foreach (Component aComponent in theSource.itsComponents.ToArray())
            {
                if (aComponent is Transform || aComponent.itsIsDestroyed)
                {
                    continue;
                }
                var aNew = (Component)Activator.CreateInstance(aComponent.GetType(), true);
                aCopy.Attach(aNew);
                if (aComponent is Behaviour aBehaviour)
                {
                    ((Behaviour)aNew).itsEnabled = aBehaviour.itsEnabled;
                }
                theMap[aComponent] = aNew;
                theCopies.Add(new KeyValuePair<Component, Component>(aComponent, aNew));
            }
            foreach (Transform aChild in aSourceTransform.itsChildren.ToArray())
            {
                CloneTree(aChild.gameObject, theMap, theCopies).transform.SetParentRaw(aCopy.transform);
            }
            return aCopy;
        }

        // Copies the serialized fields declared below theStop (exclusive) in the type hierarchy.
        static void CopyFields(object theSource, object theTarget, Type theStop,
                               Dictionary<Object, Object> theMap, int theDepth)
        {
            for (Type aType = theSource.GetType(); aType != null && aType != theStop && aType != typeof(Component)
                 && aType != typeof(Object) && aType != typeof(object); aType = aType.BaseType)
            {
                foreach (FieldInfo aField in aType.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                             | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(aField))
                    {
                        continue;
                    }
                    bool aSkip;
                    object aValue = CopyValue(aField.GetValue(theSource), theMap, theDepth, out aSkip);
                    if (!aSkip)
                    {
                        aField.SetValue(theTarget, aValue);
                    }
                }
            }
        }

        // Unity's rule: public or [SerializeField], not static, const, readonly or [NonSerialized],
        // of a type it serializes. Fields of the stand-in's own types count whatever their visibility
        // (Unity serializes the state of its own components).
        static bool IsSerialized(FieldInfo theField)
        {
            if (theField.IsInitOnly || theField.IsLiteral || theField.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (theField.DeclaringType.Assembly != theStandInAssembly && !theField.IsPublic
                && !theField.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(theField.FieldType, true);
        }

        static bool IsSerializableType(Type theType, bool theAllowCollection)
        {
            if (theType.IsPrimitive || theType.IsEnum || theType == typeof(string) || typeof(Object).IsAssignableFrom(theType))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(theType) || theType.IsPointer || theType.IsByRef)
            {
                return false;
            }
            if (theType.IsArray)
            {
                return theAllowCollection && theType.GetArrayRank() == 1 && IsSerializableType(theType.GetElementType(), false);
            }
            if (theType.IsGenericType && theType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return theAllowCollection && IsSerializableType(theType.GetGenericArguments()[0], false);
            }
            if (theType.IsAbstract || theType.IsInterface || theType.IsGenericTypeDefinition)
            {
                return false;
            }
            if (theType.Assembly == theStandInAssembly)
            {
                return true;
            }
            string aNamespace = theType.Namespace ?? "";
            return theType.IsSerializable && aNamespace != "System" && !aNamespace.StartsWith("System.");
        }

        static object CopyValue(object theValue, Dictionary<Object, Object> theMap, int theDepth, out bool theSkip)
        {
            theSkip = false;
            if (theValue == null || theValue is string || theValue.GetType().IsPrimitive || theValue.GetType().IsEnum)
            {
                return theValue;
            }
            if (theValue is Object anObject)
            {
                Object aMapped;
                return theMap.TryGetValue(anObject, out aMapped) ? aMapped : anObject;
            }
            if (theDepth >= MaxDepth)
            {
                theSkip = true;
                return null;
            }
            if (theValue is Array anArray)
            {
                if (IsPlain(anArray.GetType().GetElementType()))
                {
                    return anArray.Clone();
                }
                Array aCopy = Array.CreateInstance(anArray.GetType().GetElementType(), anArray.Length);
                for (int i = 0; i < anArray.Length; i++)
                {
                    bool anIgnored;
                    aCopy.SetValue(CopyValue(anArray.GetValue(i), theMap, theDepth + 1, out anIgnored), i);
                }
                return aCopy;
            }
            if (theValue is IList aList)
            {
                var aCopy = (IList)Activator.CreateInstance(theValue.GetType());
                foreach (object anItem in aList)
                {
                    bool anIgnored;
                    aCopy.Add(CopyValue(anItem, theMap, theDepth + 1, out anIgnored));
                }
                return aCopy;
            }
            // a serializable class or struct: copied field by field
            Type aType = theValue.GetType();
            if (IsPlain(aType))
            {
                return theValue;
            }
            object aNew = aType.IsValueType ? theValue // GetValue gave a boxed copy
                : aType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                       null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(aType, true)
                    : RuntimeHelpers.GetUninitializedObject(aType);
            CopyFields(theValue, aNew, null, theMap, theDepth + 1);
            return aNew;
        }

        // Primitives, strings and structs of those only: copied as they are.
        static bool IsPlain(Type theType)
        {
            if (theType.IsPrimitive || theType.IsEnum || theType == typeof(string))
            {
                return true;
            }
            if (!theType.IsValueType)
            {
                return false;
            }
            bool aPlain;
            if (!thePlainTypes.TryGetValue(theType, out aPlain))
            {
                thePlainTypes[theType] = false;
                aPlain = true;
                foreach (FieldInfo aField in theType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    aPlain &= IsPlain(aField.FieldType);
                }
                thePlainTypes[theType] = aPlain;
            }
            return aPlain;
        }
    }
}
