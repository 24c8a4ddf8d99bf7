/*
 * Holds one GUI message: its text, an optional texture, yes/no/hide callbacks and a progress bar.
 * Callers set a target with SetProgress, and calling LerpProgress each frame eases the shown value
 * toward it.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class TTGuiMessage
{
    public String itsMessage = "";
    public Guid itsMessageGuid;
    public bool itsShowBigTexture;
    public Texture2D itsTexture;
    public Action itsEventYes;
    public Action itsEventNo;
    public Action<TTGuiMessage> itsEventHideMessage;

    public bool itsPinMessage;

    public float itsDurationStay = 2;

    public float itsProgressBarProgressTarget;
    public float itsProgressBarProgressCurrent;
    private float itsProgressBarProgressMax = 1;
    public bool itsShowProgressBar;

    public TTGuiMessage()
    {
        itsMessageGuid = Guid.NewGuid();
    }

    public void SetShowProgressBar(bool theShowProgressBar)
    {
        itsShowProgressBar = theShowProgressBar;
    }

    public bool GetShowProgressBar()
    {
        return itsShowProgressBar;
    }

    public void SetProgress(float theProgress)
    {
        itsProgressBarProgressTarget = theProgress;
    }

    public void LerpProgress()
    {
        if (itsProgressBarProgressMax != 0)
        {
            // The factor is 4 × deltaTime, so at 60 fps (about 0.0167 s) the value closes about
            // 6.7% of the remaining gap per frame.
            itsProgressBarProgressCurrent = Mathf.Lerp(itsProgressBarProgressCurrent, itsProgressBarProgressTarget, 4 * Time.deltaTime);
        }
    }

    /// <summary>
    /// Formats the target, not the eased value: a target of 0.5 gives "(0.5)", or "(0,5)" under a
    /// comma-decimal culture.
    /// </summary>
    public string GetProgressString()
    {
        string returnValue = "";
        returnValue += "(";
        returnValue += itsProgressBarProgressTarget.ToString();
        returnValue += ")";
        return returnValue;
    }

    /// <summary>
    /// Returns the target, not the eased value.
    /// </summary>
    public float GetProgress()
    {
        return itsProgressBarProgressTarget;
    }
}
