/*
 * Shows help for one GUI control while learning mode is on. Pressing the control checks this
 * entry's eMode against the license (pro or basic) and the current GUI mode (paint or animation).
 * If they match, an icon, a localized title and a localized description go to itsPanel, and the
 * control starts to blink. Releasing the pointer resets the panel and stops the blink. The blink
 * component is held in a static field, so only one control in all entries can blink at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class TTLearningModeEntry : KGFObject, IKGFGetText
{
    /// <summary>
    /// Each value sets when the entry applies: eAll always, eBasic/ePro by license only, ePM/eAM by
    /// GUI mode only, and the combined values need both to match, for example eBasicPM needs a
    /// basic license in paint mode.
    /// </summary>
    public enum eMode
    {
        eAll,
        eBasic,
        ePro,
        eBasicPM,
        eProPM,
        eBasicAM,
        eProAM,
        ePM,
        eAM,
    }
    
    public eMode itsMode;
    public TTGuiControl itsControl;
    public Sprite itsImage;
    public string itsTitle;
    /// <summary>
    /// Both itsTitle and itsDescription are used as keys into the "General Localization Table", not
    /// as text shown directly.
    /// </summary>
    [TextArea(4,100)]
    public string itsDescription;
    public TTGuiLearningModePanel itsPanel;

    /// <summary>
    /// Static, so it is shared by every entry; DoBlink adds a new blink only when none exists.
    /// </summary>
    private static TTGuiBlink itsBlink;
    private TTData itsData;
    
    private void Start()
    {
        // With no control set, no pointer events are handled and the entry only serves GetTexts
        // and ApplyValues.
        if (itsControl != null)
        {
            itsControl.EventPointerDownLearningMode += HandleEventPointerDown;
            itsControl.EventPointerUpLearningMode += HandleEventPointerUp;
        }

        itsData = KGFAccessor.GetObject<TTData>();
    }

    public Transform GetTransform()
    {
        return base.transform;
    }

    // IKGFGetText
    public List<string> GetTexts()
    {
        // Returns the unlocalized title and description keys, in that order.
        var myResult = new List<string>();
        myResult.Add(itsTitle);
        myResult.Add(itsDescription);
        
        return myResult;
    }

    private void HandleEventPointerDown()
    {
        bool doShowDetails = false;
        
        // Check license
        bool myIsPro = TTGlobals.GetIsPro();

        // Check mode
        if (itsMode == eMode.eAll)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eBasic && !myIsPro)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.ePro && myIsPro)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eBasicPM && !myIsPro && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eBasicAM && !myIsPro && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eProPM && myIsPro && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eProAM && myIsPro && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.ePM && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            doShowDetails = true;
        }
        else if (itsMode == eMode.eAM && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            doShowDetails = true;
        }

        // The help is shown only when the learning-mode setting is on, read with 0 as its default,
        // and the mode check above matched.
        if(TTGlobals.GetSetting(TTSetting.LearningMode, 0) && doShowDetails)
        {
            Sprite myIcon = null;
            var myButton = itsControl as TTGuiButton;
            
            if (myButton != null)
            {
                myIcon = myButton.GetIconImage();
            }
            
            // A set itsImage takes priority over the button's own icon; for a control that is not
            // a TTGuiButton with no itsImage, the icon stays null.
            if (itsImage != null)
            {
                myIcon = itsImage;
            }

            string localizedTitle = "";
            string localizedDescription = "";
            // If a lookup is already finished, its result is used at once; otherwise the Completed
            // callback stores the result and calls Init again. Because both lambdas capture the
            // same locals, a later callback also passes on the text the other lookup has already
            // filled in.
            var handleDescription = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", itsDescription);
            if (handleDescription.IsDone)
            {
                localizedDescription = handleDescription.Result;
            }
            else
            {
                handleDescription.Completed += (op) => { localizedDescription = op.Result; itsPanel.Init(myIcon, localizedTitle, localizedDescription); };
            }
            
            var handleTitle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", itsTitle);
            if (handleTitle.IsDone)
            {
                localizedTitle = handleTitle.Result;
            }
            else
            {
                handleTitle.Completed += (op) => { localizedTitle = op.Result; itsPanel.Init(myIcon, localizedTitle, localizedDescription); };
            }

            // Init runs at once with whatever text is ready, so a pending lookup first shows as an
            // empty string until its callback arrives.
            itsPanel.Init(myIcon, localizedTitle, localizedDescription);
            
            DoBlink(true);
        }
    }

    private void HandleEventPointerUp()
    {
        // Reacts only when the control reports exactly one pointer; any other count leaves the
        // panel and the blink as they are.
        if (itsControl.GetPointerCount() == 1)
        {
            itsPanel.ResetToDefaultValues();
            DoBlink(false);
        }
    }

    /// <summary>
    /// Fills the panel with the localized title and description using itsImage, with no license,
    /// mode or setting check; it uses the same immediate-or-callback lookup as
    /// HandleEventPointerDown.
    /// </summary>
    public void ApplyValues()
    {
        string localizedTitle = "";
        string localizedDescription = "";
        var handleDescription = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", itsDescription);
        if (handleDescription.IsDone)
        {
            localizedDescription = handleDescription.Result;
        }
        else
        {
            handleDescription.Completed += (op) => { localizedDescription = op.Result; itsPanel.Init(itsImage, localizedTitle, localizedDescription); };
        }
        
        var handleTitle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", itsTitle);
        if (handleTitle.IsDone)
        {
            localizedTitle = handleTitle.Result;
        }
        else
        {
            handleTitle.Completed += (op) => { localizedTitle = op.Result; itsPanel.Init(itsImage, localizedTitle, localizedDescription); };
        }
        
        itsPanel.Init(itsImage, localizedTitle, localizedDescription);
    }

    private void DoBlink(bool theBlink)
    {
        if (theBlink)
        {
            if (itsBlink == null)
            {
                itsBlink = itsControl.gameObject.AddComponent<TTGuiBlink>();
                // The blink runs between the control's current color and a fixed light blue.
                itsBlink.SetBlinkColor(itsControl.GetColor(), new Color(0, 0.7f, 1, 1f), .4f);
                itsBlink.itsBlinkSpeed = .8f;
            }
        }
        else
        {
            if (itsBlink != null)
            {
                // itsIgnoreSkin is switched off only for the SetColor call that restores the color
                // saved by the blink, and its old value is put back afterwards.
                var myOldIgnoreSkinValue = itsControl.itsIgnoreSkin;
                itsControl.itsIgnoreSkin = false;
                itsControl.SetColor(itsBlink.GetOriginalColor());
                itsControl.itsIgnoreSkin = myOldIgnoreSkinValue;
                Destroy(itsBlink);
                // The static reference is cleared so the next press, on any entry, can add a new
                // blink.
                itsBlink = null;
            }
        }
    }
}
