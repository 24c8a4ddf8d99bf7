/*
 * A modal dialog for a fixed video recording length in minutes and seconds. Both fields accept
 * digits only. Apply parses the fields, combines them into seconds and clamps the total between 1
 * and the recorder's maximum. It then stores the setting and writes it back to the fields. Open
 * needs StartInternal to have set the input object, because Open blocks player input through it.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiPanelInputRecordingLength : TTGuiControl
{
    [Header("References")]
    [SerializeField]
    RectTransform _itsPanelInput;
    public TTGuiButton _itsButtonApply;
    public TTGuiButton _itsButtonCancel;
    TTGUI _itsTTGui;
    TTInput itsInput;
    TTGuiMenuManager _itsMenuManager;

    [SerializeField]
    TTGuiInputField _itsInputFieldMinutes;
    [SerializeField]
    TTGuiInputField _itsInputFieldSeconds;

    TTVideoRecorderAVPro _itsVideoRecorderAVPro;

    /// <summary>
    /// Seconds and minutes come from the most recent parse, and _secondsToApply is their clamped
    /// sum.
    /// </summary>
    float _secondsToApply;
    float _minutesInSeconds;
    float _seconds;

    private Regex itsInputValidationRegex;

    // Start is called before the first frame update
    void Start()
    {                
        _itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        _itsTTGui = KGFAccessor.GetObject<TTGUI>();
        _itsVideoRecorderAVPro = KGFAccessor.GetObject<TTVideoRecorderAVPro>();

        float height = _itsPanelInput.rect.height;
        float theCenterHeight = itsCanvasScaler.referenceResolution.y / 2;
        // Centers the panel vertically: half the reference height minus half the panel height.
        _itsPanelInput.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theCenterHeight - (height / 2), height);

        _itsInputFieldMinutes.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return MyValidate(input, addedChar);
        };
        _itsInputFieldSeconds.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return MyValidate(input, addedChar);
        };

        _itsInputFieldMinutes.onSubmit.AddListener(CheckMinutesSubmit);
        _itsInputFieldSeconds.onSubmit.AddListener(CheckSecondsSubmit);

        _itsButtonApply.EventReleased += HandleButtonApply;
        _itsButtonCancel.EventReleased += HandleButtonCancel;
        // Matches exactly one digit, so each typed character is checked on its own.
        itsInputValidationRegex = new Regex(@"^\d$");
    }

    public override void StartInternal()
    {
        itsInput = KGFAccessor.GetObject<TTInput>();
    }

    /// <summary>
    /// When parsing fails, the out value is 0.
    /// </summary>
    private void CheckSecondsSubmit(string text)
    {
        int.TryParse(_itsInputFieldSeconds.text, out int seconds);
        _seconds = seconds;
    }
    /// <summary>
    /// Seconds over 60 are moved into the minutes total, which needs the seconds to be parsed
    /// first. For example, 2 minutes and 75 seconds give 120 + 15 = 135 and 60 seconds, for a total
    /// of 195.
    /// </summary>
    private void CheckMinutesSubmit(string text)
    {
        int.TryParse(_itsInputFieldMinutes.text, out int minutes);
        _minutesInSeconds = minutes * 60;
        float carryOverFromFreeSeconds = _seconds - 60; 
        if (carryOverFromFreeSeconds > 0)
        {
            _seconds -= carryOverFromFreeSeconds;
            _minutesInSeconds += carryOverFromFreeSeconds;
        }
    }

    private void HandleButtonCancel(TTGuiButton arg1, PointerEventData arg2)
    {
        Close();
    }

    private void HandleButtonApply(TTGuiButton arg1, PointerEventData arg2)
    {
        // Bugfix: When pressing submit at once at the same time, the inputs are currently throwing errors.
        //       -> Force to update inputs on pressing apply
        CheckSecondsSubmit(_itsInputFieldSeconds.text);
        CheckMinutesSubmit(_itsInputFieldMinutes.text);

        _secondsToApply = _seconds + _minutesInSeconds;

        CheckRecordingLength();

        TTGlobals.SetSettingFixedRecordingLength(_secondsToApply);

        UpdateMinutesAndSecondsText();

        Close();
    }

    /// <summary>
    /// Totals over the maximum are clamped to it, with a message that depends on Pro. Totals of 0
    /// or less become 1, so 0:00 is stored as 1 second.
    /// </summary>
    private void CheckRecordingLength()
    {
        // Check maximum
        var maxRecordingLength = _itsVideoRecorderAVPro.GetMaxRecordingTime();
        if (_secondsToApply > maxRecordingLength)
        {
            _secondsToApply = maxRecordingLength;
            ShowFailMessage(TTGlobals.GetIsPro() ? "MSG_VideoLengthLimitReachedPro" : "MSG_VideoLengthLimitReachedBasic");
            return;
        }

        // Check minimum
        if (_secondsToApply <= 0)
        {
            _secondsToApply = 1;
            ShowFailMessage("MSG_MinRecordingLength");
        }
    }

    private void Close()
    {
        itsInput.SetPlayerInputActive(true);
        _itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        gameObject.SetActive(false);
    }


    public void Open()
    {
        gameObject.SetActive(true);
        itsInput.SetPlayerInputActive(false);

        // Fetched here when Start has not yet set it.
        if (!_itsTTGui)
        {
            _itsTTGui = KGFAccessor.GetObject<TTGUI>();
        }

        _itsTTGui.ActivatePanelLockInspectorAndDropdowns(true);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_itsInputFieldMinutes.gameObject);

        UpdateMinutesAndSecondsText();
    }

    /// <summary>
    /// Splits the stored seconds for display. For example, 195 gives minutes 3 and seconds 15.
    /// </summary>
    private void UpdateMinutesAndSecondsText()
    {
        var fixedRecordingLength = TTGlobals.GetSettingFixedRecordingLength();
        float minutes = Mathf.FloorToInt(fixedRecordingLength / 60);
        float freeSeconds = fixedRecordingLength - minutes * 60;

        string minutesString = minutes.ToString();
        string secondsString = freeSeconds.ToString();

        _itsInputFieldMinutes.text = minutesString;
        _itsInputFieldSeconds.text = secondsString;
    }

    private char MyValidate(string theInput, char theCharToValidate)
    {
        // digits only.
        if (!itsInputValidationRegex.IsMatch(theCharToValidate.ToString()))
        {
            // Char 0 rejects the character in Unity's input field.
            return (char)0;
        }

        return theCharToValidate;
    }

    /// <summary>
    /// Shows the message for 4 seconds, passing red as the color to the static message system.
    /// </summary>
    void ShowFailMessage(string messageText)
    {
        TTGuiMessage newMessage = new TTGuiMessage();
        newMessage.itsMessage = "<color=#" + TTSceneGraphColorManager.itsColorRed + ">" + messageText + "</color>";
        newMessage.itsMessage = messageText;
        newMessage.itsDurationStay = 4;
        TTGuiMessageSystem.AddMessageStatic(newMessage, false, TTSceneGraphColorManager.itsColorRed);

    }
}
