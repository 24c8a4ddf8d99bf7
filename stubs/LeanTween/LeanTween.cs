// Stand-in for LeanTween (Russell Savage's tweening library): tweens of a GameObject's local position,
// scale or local rotation, advanced by the frame loop (a hidden "~LeanTween" object's Update moves them
// by Time.deltaTime); setOnComplete's callback is called when a tween ends.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each move, scale or rotate call queues a tween with a rising id, and the one shared runner's
/// Update walks a copy of the list, skipping tweens cancelled meanwhile. A tween reads its start
/// value once its delay has passed. It eases the ratio of elapsed time to duration with a quadratic
/// curve, and other types run linearly. At ratio 1 (at once for a duration of zero or less) it is
/// removed and its callback runs if the object still exists, so a destroyed object ends it
/// silently.
/// </summary>
public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuad,
    easeOutQuad,
    easeInOutQuad
}

public class LTDescr
{
    internal enum eKind
    {
        eMoveLocal,
        eScale,
        eRotateLocal
    }

    internal eKind itsKind;
    internal GameObject itsGameObject;
    internal Vector3 itsFrom;
    internal Vector3 itsTo;
    internal float itsTime;
    internal float itsDelay;
    internal float itsElapsed;
    internal bool itsStarted;
    internal LeanTweenType itsEase = LeanTweenType.linear;
    internal Action itsOnComplete;

    /// <summary>This tween's number, for LeanTween.cancel(gameObject, id).</summary>
    public int id;

    public LTDescr setEase(LeanTweenType easeType)
    {
        itsEase = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        itsOnComplete = onComplete;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        itsDelay = delay;
        return this;
    }

    /// <summary>Moves the tween on by theDelta seconds; true when it has ended.</summary>
    internal bool Advance(float theDelta)
    {
        if (itsGameObject == null)
        {
            return true;
        }
        itsElapsed += theDelta;
        if (itsElapsed < itsDelay)
        {
            return false;
        }
        Transform aTransform = itsGameObject.transform;
        if (!itsStarted)
        {
            itsStarted = true;
            itsFrom = itsKind == eKind.eMoveLocal ? aTransform.localPosition : itsKind == eKind.eScale ? aTransform.localScale : aTransform.localEulerAngles;
        }
        float aRatio = itsTime <= 0f ? 1f : Mathf.Clamp01((itsElapsed - itsDelay) / itsTime);
        float anEased = Ease(aRatio);
        switch (itsKind)
        {
            case eKind.eMoveLocal:
                aTransform.localPosition = itsFrom + (itsTo - itsFrom) * anEased;
                break;
            case eKind.eScale:
                aTransform.localScale = itsFrom + (itsTo - itsFrom) * anEased;
                break;
            default:
                aTransform.localEulerAngles = new Vector3(LerpAngle(itsFrom.x, itsTo.x, anEased), LerpAngle(itsFrom.y, itsTo.y, anEased), LerpAngle(itsFrom.z, itsTo.z, anEased));
                break;
        }
        return aRatio >= 1f;
    }

    /// <summary>Degrees from theFrom towards theTo the short way round.</summary>
    private static float LerpAngle(float theFrom, float theTo, float theRatio)
    {
        float aDelta = ((theTo - theFrom) % 360f + 540f) % 360f - 180f;
        return theFrom + aDelta * theRatio;
    }

    private float Ease(float theRatio)
    {
        switch (itsEase)
        {
            case LeanTweenType.easeInQuad:
                return theRatio * theRatio;
            case LeanTweenType.easeOutQuad:
                return theRatio * (2f - theRatio);
            case LeanTweenType.easeInOutQuad:
                return theRatio < 0.5f ? 2f * theRatio * theRatio : -1f + (4f - 2f * theRatio) * theRatio;
            default:
                return theRatio;
        }
    }
}

public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> itsTweens = new List<LTDescr>();
    private static LeanTween itsRunner;
    private static int itsLastId;

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(LTDescr.eKind.eMoveLocal, gameObject, to, time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(LTDescr.eKind.eScale, gameObject, to, time);
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(LTDescr.eKind.eRotateLocal, gameObject, to, time);
    }

    /// <summary>Cancels every tween; their callbacks are not called.</summary>
    public static void cancelAll()
    {
        itsTweens.Clear();
    }

    /// <summary>Cancels the tweens of gameObject.</summary>
    public static void cancel(GameObject gameObject)
    {
        itsTweens.RemoveAll(aTween => aTween.itsGameObject == gameObject);
    }

    /// <summary>Cancels the tween of gameObject numbered uniqueId.</summary>
    public static void cancel(GameObject gameObject, int uniqueId)
    {
        itsTweens.RemoveAll(aTween => aTween.itsGameObject == gameObject && aTween.id == uniqueId);
    }

    private static LTDescr Add(LTDescr.eKind theKind, GameObject theGameObject, Vector3 theTo, float theTime)
    {
        if (itsRunner == null)
        {
            itsRunner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        }
        LTDescr aTween = new LTDescr();
        aTween.itsKind = theKind;
        aTween.itsGameObject = theGameObject;
        aTween.itsTo = theTo;
        aTween.itsTime = theTime;
        aTween.id = ++itsLastId;
        itsTweens.Add(aTween);
        return aTween;
    }

    private void Update()
    {
        foreach (LTDescr aTween in itsTweens.ToArray())
        {
            if (!itsTweens.Contains(aTween))
            {
                continue;
            }
            if (aTween.Advance(Time.deltaTime))
            {
                itsTweens.Remove(aTween);
                if (aTween.itsOnComplete != null && aTween.itsGameObject != null)
                {
                    aTween.itsOnComplete();
                }
            }
        }
    }
}
