using System;
using System.Collections.Generic;

// The registry of the KGFObjects that woke: finds them by type (class or interface).
public static class KGFAccessor
{
    public class KGFAccessorEventargs : EventArgs
    {
        private object itsObject;

        public KGFAccessorEventargs(object theObject)
        {
            itsObject = theObject;
        }

        public object GetObject()
        {
            return itsObject;
        }
    }

    private static List<KGFObject> itsObjects = new List<KGFObject>();
    private static List<KeyValuePair<Type, Action<object, EventArgs>>> itsAddEvents = new List<KeyValuePair<Type, Action<object, EventArgs>>>();

    internal static void AddObject(KGFObject theObject)
    {
        if (itsObjects.Contains(theObject))
        {
            return;
        }
        itsObjects.Add(theObject);

        foreach (KeyValuePair<Type, Action<object, EventArgs>> anAddEvent in itsAddEvents.ToArray())
        {
            if (anAddEvent.Key.IsInstanceOfType(theObject))
            {
                anAddEvent.Value(theObject, new KGFAccessorEventargs(theObject));
            }
        }
    }

    internal static void RemoveObject(KGFObject theObject)
    {
        itsObjects.Remove(theObject);
    }

    /// <summary>
    /// the first registered object of type T that is not destroyed, or null
    /// </summary>
    public static T GetObject<T>() where T : class
    {
        RemoveDestroyedObjects();
        foreach (KGFObject anObject in itsObjects)
        {
            T aTypedObject = anObject as T;
            if (aTypedObject != null)
            {
                return aTypedObject;
            }
        }
        return null;
    }

    /// <summary>
    /// all registered objects of type T that are not destroyed, in the order they woke
    /// </summary>
    public static List<T> GetObjects<T>() where T : class
    {
        RemoveDestroyedObjects();
        List<T> aList = new List<T>();
        foreach (KGFObject anObject in itsObjects)
        {
            T aTypedObject = anObject as T;
            if (aTypedObject != null)
            {
                aList.Add(aTypedObject);
            }
        }
        return aList;
    }

    /// <summary>
    /// calls theCallback for each object of type T registered so far and for each one that registers later
    /// </summary>
    public static void GetExternal<T>(Action<object, EventArgs> theCallback) where T : class
    {
        RegisterAddEvent<T>(theCallback);
        foreach (T anObject in GetObjects<T>())
        {
            theCallback(anObject, new KGFAccessorEventargs(anObject));
        }
    }

    /// <summary>
    /// calls theCallback each time an object of type T registers
    /// </summary>
    public static void RegisterAddEvent<T>(Action<object, EventArgs> theCallback) where T : class
    {
        itsAddEvents.Add(new KeyValuePair<Type, Action<object, EventArgs>>(typeof(T), theCallback));
    }

    private static void RemoveDestroyedObjects()
    {
        itsObjects.RemoveAll(anObject => anObject == null);
    }
}
