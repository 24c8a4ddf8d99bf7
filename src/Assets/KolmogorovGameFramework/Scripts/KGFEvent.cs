/*
 * A component holds one KGFEventData that is set in the inspector. Trigger on the component hands
 * an empty argument list to that data, which delivers the call with GameObject.SendMessage to the
 * named method on the chosen object.
 */
using System;
using UnityEngine;

// An event wired in the inspector: Trigger() sends its method to the object set in its event data.
public class KGFEvent : KGFObject
{
    [Serializable]
    public class EventParameterType
    {
        public string itsName;
        public string itsTypeName;

        public EventParameterType(string theName, Type theType)
        {
            itsName = theName;
            // The type is kept as its full name in a string, and a null theType throws here.
            itsTypeName = theType.FullName;
        }
    }

    [Serializable]
    public class KGFEventData
    {
        public GameObject itsObject;
        public string itsMethodName = "";
        public bool itsPassthroughMode;
        public EventParameterType[] itsParameterTypes;

        /// <summary>
        /// in passthrough mode Trigger hands its arguments on to the method
        /// </summary>
        public KGFEventData(bool thePassthroughMode, EventParameterType[] theParameterTypes)
        {
            itsPassthroughMode = thePassthroughMode;
            itsParameterTypes = theParameterTypes;
        }

        public void Trigger(object theSender, object[] theArguments)
        {
            // Nothing is sent until both a target object and a method name are set.
            if (itsObject == null || string.IsNullOrEmpty(itsMethodName))
            {
                return;
            }

            if (itsPassthroughMode && theArguments != null && theArguments.Length > 0)
            {
                // Only the first argument is handed on, and any further ones are dropped.
                itsObject.SendMessage(itsMethodName, theArguments[0]);
            }
            else
            {
                itsObject.SendMessage(itsMethodName);
            }
        }
    }

    public KGFEventData itsEventData = new KGFEventData(false, new EventParameterType[0]);

    public void Trigger()
    {
        // With an empty array the passthrough branch never applies, so this always sends the
        // method without an argument.
        itsEventData.Trigger(this, new object[0]);
    }
}
