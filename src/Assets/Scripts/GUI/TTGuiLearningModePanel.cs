/*
 * A learning mode panel that shows a title image, a title and a description for the current GUI
 * mode. StartInternal subscribes it to menu, message, GUI mode, locale and close button events.
 * Each handler then calls UpdateState, which decides visibility, and/or UpdatePosition, which sets
 * the layout. The panel is visible only when the LearningMode setting is on and it is not asked to
 * close, no welcome or buy menu is open, and the view is not fullscreen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class TTGuiLearningModePanel : TTGuiControl
{
    /// <summary>
    /// These defaults are only reported through GetTexts. ResetToDefaultValues reads localized
    /// strings by key instead.
    /// </summary>
    public string itsDefaultTitlePM = "Paint mode";
    public string itsDefaultTitleAM = "Animation mode";
    [TextArea(4, 100)]
    public string itsDefaultDescriptionPM = "Paint mode description";
    [TextArea(4, 100)]
    public string itsDefaultDescriptionAM = "Animation mode description";

    public Sprite itsDefaultImagePM;
    public Sprite itsDefaultImageAM;

    private TTGuiMenuManager itsMenuManager;
    private TTGuiMessageSystem itsMessageSystem;
    private TTData itsData;
    
    public Image itsTitleImage;
    public Text itsTitle;
    public Text itsDescription;

    public TTGuiButton itsButtonClose;

	public override void StartInternal()
	{
		base.StartInternal();

        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
		itsMenuManager.EventMenuOpen += new System.Action<bool>(HandleEventMenuOpen);
		itsMenuManager.EventMenuClose += new System.Action(HandleEventMenuClose);

        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();
        itsMessageSystem.EventMessageStatusChanged += new System.Action(HandleEventMessageStatusChanged);

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += new System.Action<bool>(HandleEventGuiModeChanged);

        LocalizationManager.BindToLocaleChanged(HandleEventLocaleChanged);
        
        itsButtonClose.EventPressed += new System.Action<TTGuiButton, PointerEventData>(HandleEventPressButtonClose);
    }

    private void HandleEventLocaleChanged(Locale locale)
    {
        // The defaults are reapplied one second after a locale change. Invoke finds the method by
        // name, and nameof keeps that name in step with any rename.
        Invoke(nameof(ResetToDefaultValues), 1f);
    }

    public override List<string> GetTexts()
    {
        List<string> aList = base.GetTexts();
        aList.Add(itsDefaultTitlePM);
        aList.Add(itsDefaultTitleAM);
        aList.Add(itsDefaultDescriptionPM);
        aList.Add(itsDefaultDescriptionAM);
        return aList;
    }

    public void Init(Sprite theTitleImage, string theTitle, string theDescription)
    {
        itsTitleImage.sprite = theTitleImage;
        itsTitle.text = theTitle;
        itsDescription.text = theDescription;
    }

    public void ResetToDefaultValues()
    {
        // Only animation and paint modes replace the content. Any other mode leaves the current
        // title, text and image in place.
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsTitle.text = LocalizationManager.GetLocalizedString("LM_T_DefaultAnimationMode");
            itsDescription.text = LocalizationManager.GetLocalizedString("LM_DefaultAnimationMode");
            itsTitleImage.sprite = itsDefaultImageAM;
        }
        else if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsTitle.text = LocalizationManager.GetLocalizedString("LM_T_DefaultPaintMode");
            itsDescription.text = LocalizationManager.GetLocalizedString("LM_DefaultPaintMode");
            itsTitleImage.sprite = itsDefaultImagePM;
        }
    }
    
    private void HandleEventMenuOpen(bool thePanelMenuPanels)
    {
	    // When the flag is true the panel keeps its current visibility and is only repositioned.
	    if (!thePanelMenuPanels)
		    UpdateState(false);
	    UpdatePosition();
    }

    private void HandleEventMenuClose()
    {
	    UpdateState(true);
	    UpdatePosition();
    }

    private void HandleEventMessageStatusChanged()
    {
        // The panel hides while a message shows. The completion handler then restores visibility
        // from the LearningMode setting and unsubscribes itself.
        UpdateState(!itsMessageSystem.GetIsShowingMessage());
        itsMessageSystem.EventMessageComplete += HandleMessageComplete;
    }

    private void HandleMessageComplete()
    {
        UpdateState(TTGlobals.GetSetting(TTSetting.LearningMode));
        itsMessageSystem.EventMessageComplete -= HandleMessageComplete;
    }

    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        // In select mode the current message text is kept and only visibility and layout are
        // updated.
        if (!itsData.GetSelectActive())
        {
            ResetToDefaultValues();
        }
        
        UpdateState(!(itsData.GetGuiMode() == TTData.eGuiMode.eFullScreen));
        UpdatePosition();
    }

    private void HandleEventPressButtonClose(TTGuiButton theButton, PointerEventData theData)
    {
        // Only the setting is changed here. The panel then hides through the LearningMode case
        // below, because UpdateState(true) reads the now-false setting.
        TTGlobals.SetSetting(TTSetting.LearningMode, false);
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        if (arg2 == TTSetting.LearningMode)
        {
            // Passing true lets UpdateState follow the setting itself: turning it on shows the
            // panel unless a welcome or buy menu or fullscreen blocks it.
            UpdateState(true); // we want to open learning mode infos when we activate learning mode
        }
        else if (arg2 == TTSetting.ShowMeta || arg2 == TTSetting.ShowDeck || arg2 == TTSetting.IsPro)
        {
            UpdatePosition();
        }
    }
    
    private void UpdateState(bool theOpen)
    {
        // Any one blocker hides the panel. Otherwise visibility follows the LearningMode setting.
        if (!theOpen || itsMenuManager.GetIsWelcomeMenuOpened() || itsMenuManager.GetIsBuyMenuOpened() || itsData.GetFullScreen())
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(TTGlobals.GetSetting(TTSetting.LearningMode));
        }
    }

    private void UpdatePosition()
    {
	    // Screen width is converted into canvas reference units. Example: reference height 1080 on
	    // a 2560x1440 screen gives aspect 1.78 and a width of 1920.
	    float anAspect = (float)Screen.width / (float)Screen.height;
	    float aWidth = itsCanvasScaler.referenceResolution.y * anAspect;
        float aSizeRight = 520f;
	    float aSizeLeft = 10f;

	    // The top inset is 95 in animation mode, or for pro users only in animation mode with
	    // ShowMeta on, and 10 otherwise. The height is always 100.
	    if (TTGlobals.GetSetting(TTSetting.IsPro))
        {
		    if (TTGlobals.GetSetting(TTSetting.ShowMeta) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
            {
                GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 95f, 100f);
            }
		    else
            {
                GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 10f, 100f);
            }
	    }
	    else
	    {
		    if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
		    {
                GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 95f, 100f);
		    }
		    else
		    {
                GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 10f, 100f);
            }
	    }

	    // The second margin grows to 180 in animation mode. Pro users also need ShowDeck on and
	    // select mode off.
	    if (TTGlobals.GetSetting(TTSetting.IsPro))
        {
		    if(TTGlobals.GetSetting(TTSetting.ShowDeck) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive())
                aSizeLeft = 180f;
	    }
        else
	    {
		    if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
			    aSizeLeft = 180f;
	    }
	    // Example: 1920 - 520 - 10 = 1390. The panel is then placed 520 in from the left edge with
	    // that width.
	    float aWidthNew = aWidth - aSizeRight - aSizeLeft;
        GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aSizeRight,aWidthNew);
    }
}
