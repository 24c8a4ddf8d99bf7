/*
 * Shows and edits the fixed recording length setting. A toggle button switches use of a fixed
 * length on or off and enables the button that opens the length entry panel, while a text shows
 * the stored length as minutes and seconds. Settings are read from TTGlobals whenever the object
 * is enabled or started. The text is refreshed again on every change of the FixedRecordingLength
 * setting, so edits made in the entry panel reach this display through the settings event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiVideoCaptureLengthController : TTGuiControl
{
    [Header("Buttons")]
    [SerializeField] private TTGuiButton    _itsButtonUseFixedLength    = null;
    [SerializeField] private TTGuiButton    _itsButtonEnterFixedLength  = null;
    [SerializeField] private TTGuiButton    _itsButtonHeader            = null;

    [Header("Panels")]
    [SerializeField] private TTGuiPanelInputRecordingLength _itsPanelRecordingLength = null;

    [Header("Texts")]
    [SerializeField] private TMP_Text       _itsLengthText              = null;

    private TTGuiMenuManager                _itsMenuManager;

    private float                           _minutes;
    private float                           _seconds;

    private void    Start()
    {
        // Set in Start, so the header button only works once Start has run.
        _itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

        TTGlobals.EventSettingsChanged                  += HandleEventSettingsChanged;
        _itsButtonUseFixedLength.EventReleased          += HandleEventButtonFixedTimeTap;
        _itsButtonEnterFixedLength.EventTap             += HandleEventButtonEnterFixedTimeTap;
        _itsButtonHeader.EventReleased                  += HandleEventButtonHeaderReleased;

        InitializePanel();
    }

    private void    HandleEventButtonHeaderReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        _itsMenuManager.OpenMenuVideoSettings(true);
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
    {
        base.HandleEventSettingsChanged(arg1, theSetting);

        // For the length setting this handler only refreshes the text; the toggle state is re-read
        // in InitializePanel.
        if (theSetting == TTSetting.FixedRecordingLength)
        {
            UpdateMinutesAndSeconds();
        }
    }

    private void HandleEventButtonEnterFixedTimeTap(object theButton, PointerEventData data)
    {
        _itsPanelRecordingLength.Open();
    }

    private void HandleEventButtonFixedTimeTap(object theButton, PointerEventData data)
    {
        bool    tUseFixedLength = _itsButtonUseFixedLength.GetToggled();
        // The entry button is interactable only while a fixed length is in use, matching what
        // InitializePanel sets up.
        _itsButtonEnterFixedLength.SetInteractable(tUseFixedLength);
        TTGlobals.SetSetting(TTSetting.UseFixedRecordingLength, tUseFixedLength);
    }

    private void    InitializePanel()
    {
        bool    tUseFixedLength = TTGlobals.GetSetting(TTSetting.UseFixedRecordingLength);
        _itsButtonUseFixedLength.SetToggled(tUseFixedLength);
        _itsButtonEnterFixedLength.SetInteractable(tUseFixedLength);

        UpdateMinutesAndSeconds();
    }

    private void    UpdateMinutesAndSeconds()
    {
        float   tLength = TTGlobals.GetSettingFixedRecordingLength();
        // Example: a stored length of 135 gives 2 minutes and 15 seconds; a fraction stays in the
        // seconds, so 90.5 shows 1m 30.5s.
        _minutes        = Mathf.FloorToInt(tLength / 60);
        _seconds        = tLength - (_minutes * 60);

        string  tMinutes= _minutes.ToString();
        string  tSeconds= _seconds.ToString();

        string  tLength_ = LocalizationManager.GetLocalizedString("M_Length");

        _itsLengthText.text = tLength_ + ":   " + tMinutes + "m " + tSeconds + "s";
    }

    private void OnEnable()
    {
        // On first activation this runs before Start, which calls InitializePanel again;
        // InitializePanel reads nothing that Start sets up.
        InitializePanel();
    }
}
