/*
 * Lets the user choose Standard or High video recording quality with two exclusive toggle buttons.
 * Each enable re-toggles the button matching the stored quality and shows the pro icons when pro
 * is not purchased. Standard is always saved. High is saved only with the pro purchase; otherwise
 * every menu closes and the pro message is shown. The header returns to the video settings menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuVideoQualitySettings : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTGuiMessageSystem itsMessageSystem;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonStandard;
    public TTGuiButton itsButtonHigh;
    public GameObject[] itsIconsPro;

    ///////////////////////////////////////
    // KGF Monobehavior
    ///////////////////////////////////////
    public override void StartInternal()
    {
        base.StartInternal();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsMessageSystem = KGFAccessor.GetObject<TTGuiMessageSystem>();

        itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
        itsButtonStandard.EventReleased += HandleButtonStandard;
        itsButtonHigh.EventReleased += HandleButtonHigh;
    }


    ///////////////////////////////////////
    // Monobehavior
    ///////////////////////////////////////
    protected override void OnEnable()
    {
        base.OnEnable();
        SetCurrentVideoQualityButtonSelected();
        UpdateProIcons();
    }

    ///////////////////////////////////////
    // own functions
    ///////////////////////////////////////
    void SetCurrentVideoQualityButtonSelected()
    {
        UnselectAllButtons();

        // A stored quality that matches neither case leaves both buttons untoggled.
        switch (TTGlobals.GetSettingVideoRecordingQuality())
        {
            case (eVideoQuality.Standard):
                itsButtonStandard.SetToggled(true);
                break;
            case (eVideoQuality.High):
                itsButtonHigh.SetToggled(true);
                break;
        }
    }

    void UnselectAllButtons()
    {
        itsButtonStandard.SetToggled(false);
        itsButtonHigh.SetToggled(false);
    }

    void HandleButtonStandard(TTGuiButton theButton, PointerEventData theData)
    {

        TTGlobals.SetSettingVideoRecordingQuality(eVideoQuality.Standard);
        UnselectAllButtons();
        itsButtonStandard.SetToggled(true);
    }

    void HandleButtonHigh(TTGuiButton theButton, PointerEventData theData)
    {
        // Without pro, the previous quality setting and toggle state are kept.
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0) == true)
        {
            TTGlobals.SetSettingVideoRecordingQuality(eVideoQuality.High);
            UnselectAllButtons();
            itsButtonHigh.SetToggled(true);
        }
        else
        {
            // close all menus
            itsMenuManager.CloseAll();

            // open pro message
            itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
        }
    }

    void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuVideoSettings(true);
    }

    void UpdateProIcons()
    {

        // The pro state is re-read on every enable, so the icons update after a purchase the next
        // time the menu opens.
        bool aIsPro = TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);

        foreach (GameObject aGameObject in itsIconsPro)
        {
            aGameObject.SetActive(aIsPro != true);
        }
    }

}
