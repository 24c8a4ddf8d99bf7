/*
 * Lets the user pick the video recording framerate from five mutually exclusive toggle buttons. On
 * each enable, OnEnable clears all toggles, re-toggles the one matching the stored framerate, and
 * shows the pro icons when the pro purchase setting is off. The 24, 25 and 30 buttons always store
 * their framerate. The 50 and 60 buttons store it only when pro is purchased; otherwise they close
 * every menu and show the pro message. The header button returns to the video settings menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuVideoFramerateSettings : TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTGuiMessageSystem itsMessageSystem;

    public TTGuiButton itsButtonHeader;
    public TTGuiButton itsButtonFramerate24;
    public TTGuiButton itsButtonFramerate25;
    public TTGuiButton itsButtonFramerate30;
    public TTGuiButton itsButtonFramerate50;
    public TTGuiButton itsButtonFramerate60;
    /// <summary>
    /// Marker objects for pro-only options, shown only while the pro purchase setting is false.
    /// </summary>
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

        itsButtonFramerate24.EventReleased += HandleButtonFramerate24;
        itsButtonFramerate25.EventReleased += HandleButtonFramerate25;
        itsButtonFramerate30.EventReleased += HandleButtonFramerate30;
        itsButtonFramerate50.EventReleased += HandleButtonFramerate50;
        itsButtonFramerate60.EventReleased += HandleButtonFramerate60;
    }


    ///////////////////////////////////////
    // Monobehavior
    ///////////////////////////////////////
    protected override void OnEnable()
    {
        base.OnEnable();
        SetCurrentFramerateButtonSelected();
        UpdateProIcons();
    }

    ///////////////////////////////////////
    // own functions
    ///////////////////////////////////////
    void SetCurrentFramerateButtonSelected()
    {
        // All buttons are cleared first, so a framerate value with no matching case leaves none
        // toggled.
        UnselectAllButtons();

        switch (TTGlobals.GetSettingVideoRecordingFramerate())
        {
            case (eVideoFramerate.e24):
                itsButtonFramerate24.SetToggled(true);
                break;
            case (eVideoFramerate.e25):
                itsButtonFramerate25.SetToggled(true);
                break;
            case (eVideoFramerate.e30):
                itsButtonFramerate30.SetToggled(true);
                break;
            case (eVideoFramerate.e50):
                itsButtonFramerate50.SetToggled(true);
                break;
            case (eVideoFramerate.e60):
                itsButtonFramerate60.SetToggled(true);
                break;
        }
    }

    void UnselectAllButtons()
    {
        itsButtonFramerate24.SetToggled(false);
        itsButtonFramerate25.SetToggled(false);
        itsButtonFramerate30.SetToggled(false);
        itsButtonFramerate50.SetToggled(false);
        itsButtonFramerate60.SetToggled(false);
    }

    void HandleButtonFramerate24(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingVideoRecordingFramerate(eVideoFramerate.e24);
        // The setting is saved first, then the buttons are cleared, so exactly one button ends
        // toggled.
        UnselectAllButtons();
        itsButtonFramerate24.SetToggled(true);
    }

    void HandleButtonFramerate25(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingVideoRecordingFramerate(eVideoFramerate.e25);
        UnselectAllButtons();
        itsButtonFramerate25.SetToggled(true);
    }

    void HandleButtonFramerate30(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingVideoRecordingFramerate(eVideoFramerate.e30);
        UnselectAllButtons();
        itsButtonFramerate30.SetToggled(true);
    }

    void HandleButtonFramerate50(TTGuiButton theButton, PointerEventData theData)
    {
        // Without the pro purchase, the stored framerate and the toggles stay as they were.
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0) == true)
        {
            TTGlobals.SetSettingVideoRecordingFramerate(eVideoFramerate.e50);
            UnselectAllButtons();
            itsButtonFramerate50.SetToggled(true);
        }
        else
        {
            // close all menus
            itsMenuManager.CloseAll();

            // open pro message
            itsMessageSystem.ShowTagtoolProMessage("MSG_TagtoolProFeature");
        }
    }

    void HandleButtonFramerate60(TTGuiButton theButton, PointerEventData theData)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0) == true)
        {
            TTGlobals.SetSettingVideoRecordingFramerate(eVideoFramerate.e60);
            UnselectAllButtons();
            itsButtonFramerate60.SetToggled(true);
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

        bool aIsPro = TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);

        foreach (GameObject aGameObject in itsIconsPro)
        {
            // The icon is active when pro is not purchased, e.g. false turns every icon on and
            // true turns every icon off.
            aGameObject.SetActive(aIsPro != true);
        }
    }

}
