/*
 * Lets the user pick the interface language. StartInternal looks up the menu manager and wires
 * each language button's release event to a handler that passes one SystemLanguage to
 * TTGlobals.SetLanguage, while Back returns to the user interface menu. When told the Language
 * setting changed, HandleEventSettingsChange clears every language toggle and reads the stored
 * language back from TTGlobals. It then toggles the matching button and selects a Localization
 * locale by index. OnEnable replays that handler so the toggles and locale match the stored
 * setting each time the menu is shown.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.EventSystems;

public class TTGuiMenuLanguage : TTGuiControl
{
    /// <summary>
    /// Menu manager found in StartInternal; the Back handler uses it, so it must not fire before
    /// StartInternal has run.
    /// </summary>
    private TTGuiMenuManager itsPanelTop;

    public TTGuiButton itsButtonBack;

    public TTGuiButton itsButtonEN;
    public TTGuiButton itsButtonFR;
    public TTGuiButton itsButtonDE;
    public TTGuiButton itsButtonIT;
    public TTGuiButton itsButtonES;
    public TTGuiButton itsButtonPT;
    public TTGuiButton itsButtonZH;
    public TTGuiButton itsButtonAR;
    public TTGuiButton itsButtonDA;
    public TTGuiButton itsButtonNL;
    public TTGuiButton itsButtonFI;
    public TTGuiButton itsButtonJA;
    public TTGuiButton itsButtonKO;
    public TTGuiButton itsButtonRU;
    public TTGuiButton itsButtonTR;
    public TTGuiButton itsButtonUK;

    public GameObject[] itsIconsPro;

    public override void StartInternal()
    {
        base.StartInternal();

        itsPanelTop = KGFAccessor.GetObject<TTGuiMenuManager>();

        // Handlers are added with += here, so each StartInternal call adds one more subscription
        // per button.
        itsButtonBack.EventReleased += HandleButtonBackReleased;

        itsButtonEN.EventReleased += HandleButtonENReleased;
        itsButtonFR.EventReleased += HandleButtonFrReleased;
        itsButtonDE.EventReleased += HandleButtonDEReleased;
        itsButtonIT.EventReleased += HandleButtonItReleased;
        itsButtonES.EventReleased += HandleButtonEsReleased;
        itsButtonPT.EventReleased += HandleButtonPtReleased;
        itsButtonZH.EventReleased += HandleButtonZHReleased;
        itsButtonAR.EventReleased += HandleButtonArReleased;
        itsButtonDA.EventReleased += HandleButtonDaReleased;
        itsButtonNL.EventReleased += HandleButtonNlReleased;
        itsButtonFI.EventReleased += HandleButtonFiReleased;
        itsButtonJA.EventReleased += HandleButtonJaReleased;
        itsButtonKO.EventReleased += HandleButtonKoReleased;
        itsButtonRU.EventReleased += HandleButtonRuReleased;
        itsButtonTR.EventReleased += HandleButtonTrReleased;
        itsButtonUK.EventReleased += HandleButtonUkReleased;
    }

    void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPanelTop.OpenMenuUserInterface(true);
    }

    // Main ---------------------------------------------------------------------------------

    void HandleButtonENReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Each language handler only stores the choice; the toggled button and the active locale
        // are set in HandleEventSettingsChange, not here.
        TTGlobals.SetLanguage(SystemLanguage.English);
    }

    void HandleButtonFrReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.French);
    }

    void HandleButtonDEReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.German);
    }

    void HandleButtonItReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Italian);
    }

    void HandleButtonEsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Spanish);
    }

    void HandleButtonPtReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Portuguese);
    }

    void HandleButtonZHReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Stored as ChineseTraditional, which HandleEventSettingsChange maps to locale index 4.
        TTGlobals.SetLanguage(SystemLanguage.ChineseTraditional);
    }

    void HandleButtonArReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Arabic);
    }

    void HandleButtonDaReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Danish);
    }

    void HandleButtonNlReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Dutch);
    }

    void HandleButtonFiReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Finnish);
    }

    void HandleButtonJaReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Japanese);
    }

    void HandleButtonKoReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Korean);
    }

    void HandleButtonRuReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Russian);
    }

    void HandleButtonTrReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Turkish);
    }

    void HandleButtonUkReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetLanguage(SystemLanguage.Ukrainian);
    }

    protected override void HandleEventSettingsChange(object arg1, TTSetting theSetting)
    {
        // The base handler runs first, for every setting, before the Language check.
        base.HandleEventSettingsChange(arg1, theSetting);

        // Other settings are ignored, so a change to any other setting leaves the toggles and
        // locale as they are.
        if (theSetting == TTSetting.Language)
        {
            // All toggles are cleared first so that the branch below leaves exactly one button
            // toggled.
            itsButtonEN.SetToggled(false);
            itsButtonFR.SetToggled(false);
            itsButtonDE.SetToggled(false);
            itsButtonIT.SetToggled(false);
            itsButtonES.SetToggled(false);
            itsButtonPT.SetToggled(false);
            itsButtonZH.SetToggled(false);
            itsButtonAR.SetToggled(false);
            itsButtonDA.SetToggled(false);
            itsButtonNL.SetToggled(false);
            itsButtonFI.SetToggled(false);
            itsButtonJA.SetToggled(false);
            itsButtonKO.SetToggled(false);
            itsButtonRU.SetToggled(false);
            itsButtonTR.SetToggled(false);
            itsButtonUK.SetToggled(false);

            // The toggle is driven by the stored value, not by which button was pressed.
            SystemLanguage language = TTGlobals.GetSettingLanguage();

            // Only English, German, Spanish, Portuguese and ChineseTraditional get their own
            // branch, with locale indices 0, 1, 2, 3 and 4. Any other language falls to the else
            // branch. For example, after Italian is stored, EN is toggled and locale 0 is
            // selected.
            if (language == SystemLanguage.English)
            {
                itsButtonEN.SetToggled(true);
                SetLocale(0);
            }
            else if (language == SystemLanguage.German)
            {
                itsButtonDE.SetToggled(true);
                SetLocale(1);
            }
            else if (language == SystemLanguage.Portuguese)
            {
                itsButtonPT.SetToggled(true);
                // Portuguese uses index 3 and Spanish uses index 2, so the indices follow the
                // locale list, not the order of these branches.
                SetLocale(3);
            }
            else if (language == SystemLanguage.Spanish)
            {
                itsButtonES.SetToggled(true);
                SetLocale(2);
            }
            else if (language == SystemLanguage.ChineseTraditional)
            {
                itsButtonZH.SetToggled(true);
                SetLocale(4);
            }
            else
            {
                itsButtonEN.SetToggled(true);
                SetLocale(0);
            }
        }
    }

    void SetLocale(int identifier)
    {
        // Picks by position in AvailableLocales.Locales, so that list must hold at least five
        // locales in the order the branches above expect. An index past its end throws
        // ArgumentOutOfRangeException.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[identifier];
        // Runs after SelectedLocale is assigned, so TTGlobals receives the newly selected locale.
        TTGlobals.OnLocaleChanged(LocalizationSettings.SelectedLocale);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Called with a null sender to sync the toggles and locale to the stored language whenever
        // the menu is enabled, even if no setting changed meanwhile.
        HandleEventSettingsChange(null, TTSetting.Language);
    }
}
