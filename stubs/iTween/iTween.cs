// Stand-in for iTween (Bob Berkebile's tweening library): a tween is an iTween component on the tweened
// object whose Update advances it by Time.deltaTime; its callbacks ("onupdate", "oncomplete") are methods
// named in the arguments and called, as SendMessage does, on the components of their target object.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only these three of iTween's ease types exist here, so an "easetype" string naming any other
    /// makes Enum.Parse in Launch throw, where the real library accepts it.
    /// </summary>
    public enum EaseType
    {
        easeOutExpo,
        linear,
        easeInOutElastic
    }

    private enum eTweenKind
    {
        eValue,
        ePunchScale
    }

    private eTweenKind itsKind;
    private Hashtable itsArgs;
    private float itsTime;
    private float itsDelay;
    private float itsElapsed;
    private EaseType itsEaseType;
    private float itsFrom;
    private float itsTo;
    private Vector3 itsPunchAmount;
    private Vector3 itsStartScale;
    private bool itsStopped;

    /// <summary>Makes a Hashtable from pairs of name and value; names are not case-sensitive.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable aTable = new Hashtable(args.Length / 2, StringComparer.OrdinalIgnoreCase);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        for (int i = 0; i < args.Length - 1; i += 2)
        {
            aTable[args[i]] = args[i + 1];
        }
        return aTable;
    }

    /// <summary>Tweens a float from "from" to "to" over "time", handing each value to "onupdate".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween aTween = Launch(target, args, eTweenKind.eValue);
        // Only float values are tweened: "from" and "to" pass through Convert.ToSingle, whereas
        // the real ValueTo also tweens Vector2, Vector3, Color and Rect values.
        aTween.itsFrom = Convert.ToSingle(args["from"]);
        aTween.itsTo = Convert.ToSingle(args["to"]);
    }

    /// <summary>Punches the object's scale by "amount" and lets it settle back over "time".</summary>
    public static void PunchScale(GameObject target, Hashtable args)
    {
        iTween aTween = Launch(target, args, eTweenKind.ePunchScale);
        // Only "amount" is read, and it falls back to zero, whereas the real PunchScale also takes
        // separate "x", "y" and "z" values.
        aTween.itsPunchAmount = args.Contains("amount") ? (Vector3)args["amount"] : Vector3.zero;
        aTween.itsStartScale = target.transform.localScale;
    }

    /// <summary>Stops every tween on target.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween aTween in target.GetComponents<iTween>())
        {
            aTween.itsStopped = true;
            if (aTween.itsKind == eTweenKind.ePunchScale)
            {
                target.transform.localScale = aTween.itsStartScale;
            }
            Destroy(aTween);
        }
    }

    private static iTween Launch(GameObject theTarget, Hashtable theArgs, eTweenKind theKind)
    {
        Hashtable aArgs = new Hashtable(theArgs, StringComparer.OrdinalIgnoreCase);
        iTween aTween = theTarget.AddComponent<iTween>();
        aTween.itsKind = theKind;
        aTween.itsArgs = aArgs;
        aTween.itsTime = aArgs.Contains("time") ? Convert.ToSingle(aArgs["time"]) : 1f;
        aTween.itsDelay = aArgs.Contains("delay") ? Convert.ToSingle(aArgs["delay"]) : 0f;
        aTween.itsEaseType = EaseType.easeOutExpo;
        if (aArgs.Contains("easetype"))
        {
            object anEase = aArgs["easetype"];
            aTween.itsEaseType = anEase is EaseType ? (EaseType)anEase : (EaseType)Enum.Parse(typeof(EaseType), anEase.ToString(), true);
        }
        return aTween;
    }

    private void Update()
    {
        if (itsStopped)
        {
            return;
        }
        itsElapsed += Time.deltaTime;
        if (itsElapsed < itsDelay)
        {
            return;
        }
        float aPercentage = itsTime <= 0f ? 1f : Mathf.Clamp01((itsElapsed - itsDelay) / itsTime);
        Apply(aPercentage);
        if (itsStopped)
        {
            return;
        }
        if (aPercentage >= 1f)
        {
            itsStopped = true;
            CallBack("oncomplete", "oncompletetarget", itsArgs.Contains("oncompleteparams") ? itsArgs["oncompleteparams"] : null, itsArgs.Contains("oncompleteparams"));
            Destroy(this);
        }
    }

    private void Apply(float thePercentage)
    {
        if (itsKind == eTweenKind.eValue)
        {
            float aValue = itsFrom + (itsTo - itsFrom) * Ease(itsEaseType, thePercentage);
            CallBack("onupdate", "onupdatetarget", aValue, true);
        }
        else
        {
            float aPunch = thePercentage >= 1f ? 0f : Mathf.Sin(thePercentage * Mathf.PI * 6f) * (1f - thePercentage);
            transform.localScale = itsStartScale + itsPunchAmount * aPunch;
            CallBack("onupdate", "onupdatetarget", null, false);
        }
    }

    private static float Ease(EaseType theType, float theValue)
    {
        switch (theType)
        {
            case EaseType.linear:
                return theValue;
            case EaseType.easeInOutElastic:
                return EaseInOutElastic(theValue);
            default:
                return theValue >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * theValue);
        }
    }

    private static float EaseInOutElastic(float theValue)
    {
        if (theValue <= 0f || theValue >= 1f)
        {
            return Mathf.Clamp01(theValue);
        }
        float aPeriod = 0.3f * 1.5f;
        float aShift = aPeriod / 4f;
        float aTime = theValue * 2f - 1f;
        if (aTime < 0f)
        {
            return -0.5f * MathF.Pow(2f, 10f * aTime) * Mathf.Sin((aTime - aShift) * (2f * Mathf.PI) / aPeriod);
        }
        return MathF.Pow(2f, -10f * aTime) * Mathf.Sin((aTime - aShift) * (2f * Mathf.PI) / aPeriod) * 0.5f + 1f;
    }

    /// <summary>Calls the method named in itsArgs[theNameKey] on the components of the target object (or this one).</summary>
    private void CallBack(string theNameKey, string theTargetKey, object theValue, bool thePassValue)
    {
        if (!itsArgs.Contains(theNameKey) || itsArgs[theNameKey] == null)
        {
            return;
        }
        GameObject aTarget = itsArgs.Contains(theTargetKey) && itsArgs[theTargetKey] is GameObject ? (GameObject)itsArgs[theTargetKey] : gameObject;
        if (aTarget == null)
        {
            return;
        }
        string aMethodName = itsArgs[theNameKey].ToString();
        foreach (MonoBehaviour aBehaviour in aTarget.GetComponents<MonoBehaviour>())
        {
            if (aBehaviour == null)
            {
                continue;
            }
            for (Type aType = aBehaviour.GetType(); aType != null && aType != typeof(MonoBehaviour); aType = aType.BaseType)
            {
                MethodInfo aMethod = FindMethod(aType, aMethodName, thePassValue);
                if (aMethod != null)
                {
                    aMethod.Invoke(aBehaviour, aMethod.GetParameters().Length == 1 ? new object[] { theValue } : null);
                    break;
                }
            }
        }
    }

    private static MethodInfo FindMethod(Type theType, string theName, bool theWithValue)
    {
        MethodInfo aWithout = null;
        foreach (MethodInfo aMethod in theType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            if (aMethod.Name != theName)
            {
                continue;
            }
            int aCount = aMethod.GetParameters().Length;
            if (aCount == 1 && theWithValue)
            {
                return aMethod;
            }
            if (aCount == 0)
            {
                aWithout = aMethod;
            }
        }
        return aWithout;
    }
}
