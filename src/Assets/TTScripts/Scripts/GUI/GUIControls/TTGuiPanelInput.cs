/*
 * A modal single-line text prompt. Open blocks player input, chooses which characters are
 * rejected, shows the localized title and sets the starting text. Confirm or cancel calls Close,
 * which raises EventFinishedInput with the text, or EventCanceledInput. Close then unlocks the
 * inspector, restores player input and hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TTGuiPanelInput : TTGuiControl
{
    TTGUI itsTTGui;
    TTInput itsInput;

    [SerializeField]
    private bool _rememberLastInput;

    [SerializeField]
    private bool _isServerNameInput;

    [SerializeField]
    private bool _saveInputBetweenAppSessions;
    
    [SerializeField]
    private bool _overrideWithTheText = true;

    public Action<string> EventFinishedInput;
    public Action EventCanceledInput;

    public TTGuiInputField itsInputField;
    public Image itsInputFieldIcon;

    public Text itsInputFieldTitle;
    public Text itsInputFieldPlaceholder;
    public RectTransform itsPanel;

    public TTGuiButton itsButtonConfirm;
    public TTGuiButton itsButtonCancel;

    /// <summary>
    /// The default forbidden set, which also rejects '.', as in file names.
    /// </summary>
    private char[] itsForbiddenCharactersWithDots = {
        '<', '>', '"', '/', '\\','|', '?', '*', '.'
    };

    private char[] itsForbiddenCharactersWithoutDots = {
        '<', '>', '"', '/', '\\', '|', '?', '*'
    };

    private char[] itsForbiddenCharacters;

    // Start is called before the first frame update
    void Start()
    {
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsInput = KGFAccessor.GetObject<TTInput>();

        itsInputField.onEndEdit.AddListener(delegate { StopInput(); });
        // A forbidden character is turned into char 0, which Unity's input field treats as
        // rejected, so it is never inserted.
        itsInputField.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return MyValidate(addedChar);
        };

        // Hidden until Open is called.
        gameObject.SetActive(false);

        float height = itsPanel.rect.height;
        float theCenterHeight = itsCanvasScaler.referenceResolution.y / 2;

        itsButtonCancel.EventReleased += HandleEventButtonCancelReleased;
        itsButtonConfirm.EventReleased += HandleEventButtonConfirmReleased;

        // Centers the panel vertically. With a reference height of 1920 and a panel 400 high, the
        // top inset is 960 - 200 = 760.
        itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theCenterHeight - (height/2), height);
    }

    private void HandleEventButtonConfirmReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        Close(true);
    }

    private void HandleEventButtonCancelReleased(TTGuiButton arg1, PointerEventData arg2)
    {
        Close(false);
    }

    /// <summary>
    /// Relies on itsForbiddenCharacters, which is only set in Open.
    /// </summary>
    private char MyValidate(char theCharToValidate)
    {
        for (int i = 0; i < itsForbiddenCharacters.Length; i++)
        {
            if (itsForbiddenCharacters[i] == theCharToValidate)
            {
                theCharToValidate = (char)0;
                break;
            }
        }
        return theCharToValidate;
    }


    /// <summary>
    /// theAllowDots chooses the set without '.'. The title key is looked up in the "General
    /// Localization Table".
    /// </summary>
    public void Open(Sprite theSprite, string theText = "", string theTitle = "", string thePlaceHolderText = "", bool theAllowDots = false)
    {
        itsInput.SetPlayerInputActive(false);


        itsForbiddenCharacters = itsForbiddenCharactersWithDots;
        if (theAllowDots)
        {
            itsForbiddenCharacters = itsForbiddenCharactersWithoutDots;
        }

        string localizedTitle = "";
        var loadOperation =
            LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
                "General Localization Table",
                theTitle);
        // A lookup that has already finished is used at once. Otherwise the title and placeholder
        // stay empty until the callback fills them in.
        if (loadOperation.IsDone)
        {
            localizedTitle = loadOperation.Result;
        }
        else
        {
            loadOperation.Completed +=
                (op) =>
                {
                    localizedTitle = op.Result;
                    itsInputFieldPlaceholder.text = localizedTitle;
                    itsInputFieldTitle.text = localizedTitle;
                };
        }

        gameObject.SetActive(true);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(itsInputField.gameObject);
        itsInputField.text = theText;
        itsInputFieldPlaceholder.text = localizedTitle;
        itsInputFieldIcon.sprite = theSprite;
        itsInputFieldTitle.text = localizedTitle;
    }

    /// <summary>
    /// When there is no finished listener, even a confirm raises EventCanceledInput.
    /// </summary>
    public void Close(bool theFireEvent = true)
    {
        if ((EventFinishedInput != null) && theFireEvent)
        {
            var input = itsInputField.text;
            // Empty input falls back to the placeholder text, which is the localized title.
            if (input == "")
            {
                input = itsInputFieldPlaceholder.text;
            }
            EventFinishedInput(input);
        }
        else if (EventCanceledInput != null)
        {
            EventCanceledInput();
        }
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        itsInput.SetPlayerInputActive(true);
        gameObject.SetActive(false);
    }


    private void StopInput()
    {
    }

    private void OnValueChanged(string value)
    {
        string val = itsInputField.text;
        itsInputField.text = val + "1"; 
    }
}
