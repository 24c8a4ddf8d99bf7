/*
 * Dialog for entering a custom canvas width and height. Open fills both fields with the current
 * custom size, disables player input and locks the inspector and dropdowns. Apply checks the
 * fields: neither may be empty and both must lie between 100 and 15360. It then closes, and Close
 * stores the width and aspect ratio in TTGlobals and reports "width;height" through
 * EventFinishedInput. Cancel restores input and hides the panel without storing anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;


public class TTGuiPanelInputResolution : TTGuiControl
{

    public System.Action<string> EventFinishedInput;


    public TTGuiInputField itsInputFieldWidth;
    public TTGuiInputField itsInputFieldHeight;


    public RectTransform itsPanel;


    public TTGuiButton itsButtonApply;
    public TTGuiButton itsButtonCancel;


    TTGUI itsTTGui;
    TTInput itsInput;
    TTGuiMenuManager itsMenuManager;
    Regex itsInputValidationRegex;





    void Start()
    {
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsTTGui = KGFAccessor.GetObject<TTGUI>();

        // Every typed character goes through MyValidate. Returning '\0' from an InputField
        // validator drops the character, so only digits reach the fields.
        itsInputFieldWidth.onValidateInput += delegate (string input, int charIndex, char addedChar) { return MyValidate(input, addedChar); };
        itsInputFieldHeight.onValidateInput += delegate (string input, int charIndex, char addedChar) { return MyValidate(input, addedChar); };

        // The panel is placed vertically centred on the canvas reference height. With a reference
        // height of 1080 and a panel 300 high, the top inset is 540 - 150 = 390.
        float panelHeight = itsPanel.rect.height;
        float setHeight = itsCanvasScaler.referenceResolution.y/2;

        itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, setHeight - panelHeight / 2, panelHeight);

        itsButtonApply.EventReleased += HandleButtonApply;
        itsButtonCancel.EventReleased += HandleButtonCancel;

        // Matches exactly one digit character, so signs, spaces and decimal points are refused
        // while typing.
        itsInputValidationRegex = new Regex(@"^\d$");
    }


	


    public override void StartInternal()
    {
        // Open, Cancel and Close all call into itsInput, so they rely on StartInternal having run.
        itsInput = KGFAccessor.GetObject<TTInput>();
    }





    void HandleButtonCancel(TTGuiButton theButton, PointerEventData theData)
    {
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        itsInput.SetPlayerInputActive(true);
        gameObject.SetActive(false);
    }



    void HandleButtonApply(TTGuiButton theButton, PointerEventData theData)
    {
        // if one or more fields are empty show error message
        if (itsInputFieldWidth.text == "" || itsInputFieldHeight.text == "")
        {
            TTGuiMessageSystem.AddMessageStatic(new TTGuiMessage()
            {
                itsMessage = "MSG_ResolutionInputEmpty"
            }, false, TTSceneGraphColorManager.itsColorRed);

            return;
        }

        // if custom resolution is above maximum resolution show error message
        int theWidth = int.Parse(itsInputFieldWidth.text);
        int theHeight = int.Parse(itsInputFieldHeight.text);
        // The same bound applies to width and height, and it is passed along as the value shown in
        // the error message.
        int theMaximumResolution = 15360;
        if (theWidth > theMaximumResolution || theHeight > theMaximumResolution)
        {
            TTGuiMessageSystem.AddDynamicMessageStatic(new TTGuiMessage()
            {
                itsMessage = "MSG_MaximumResolution"
            }, theMaximumResolution.ToString(), false, TTSceneGraphColorManager.itsColorRed);
            return;
        }


        // if custom resolution is below minimum resolution show error message
        if (theWidth < 100 || theHeight < 100)
        {
            TTGuiMessageSystem.AddDynamicMessageStatic(new TTGuiMessage()
            {
                itsMessage = "MSG_MinimumResolution"
            }, 100.ToString(), false, TTSceneGraphColorManager.itsColorRed);
            return;
        }

        // Only reached when both values lie within 100..15360.
        StopInput();
    }


    char MyValidate(string theInput, char theCharToValidate)
    {
        if (itsInputValidationRegex.IsMatch(theCharToValidate.ToString()))
        {
            return theCharToValidate;
        }
        // '\0' tells the InputField to discard the character.
        return '\x00'; ;
    }






    public void Open()
    {
        gameObject.SetActive(true);
        itsInput.SetPlayerInputActive(false);
        // Open can run before Start has fetched the GUI, so the reference is looked up here if it
        // is still missing.
        if (!itsTTGui)
        {
            itsTTGui = KGFAccessor.GetObject<TTGUI>();
        }
        itsTTGui.ActivatePanelLockInspectorAndDropdowns(true);

        // Focuses the width field so typing goes straight into it.
        EventSystem.current.SetSelectedGameObject(itsInputFieldWidth.gameObject);

        int width = TTGlobals.GetCanvasResolutionCustomWidth();
        int height = TTGlobals.GetCanvasResolutionCustomHeight();
        itsInputFieldWidth.text = width.ToString();
        itsInputFieldHeight.text = height.ToString();
    }


    public void Close()
    {
        // Settings are only written when a listener is attached. Without one, Close just restores
        // input and hides the panel.
        if (EventFinishedInput != null)
        {
            int width = int.Parse(itsInputFieldWidth.text);
            int height = int.Parse(itsInputFieldHeight.text);
            // The ratio is stored instead of the height. 1920 by 1080 gives 1.777…
            float format = (float)width / (float)height;

            TTGlobals.SetSettingCanvas(width, format);
            TTGlobals.SetCanvasDefaultFormat(-1);

            string theMessageContent = itsInputFieldWidth.text + ";" + itsInputFieldHeight.text;
            if (theMessageContent == "")
            {
                theMessageContent = "invalid;invalid";
            }

            // Listeners receive both values joined by a semicolon, for example "1920;1080".
            EventFinishedInput(theMessageContent);
        }

        itsTTGui.ActivatePanelLockInspectorAndDropdowns(false);
        itsInput.SetPlayerInputActive(true);
        gameObject.SetActive(false);
    }



    void StopInput()
    {
        Close();
    }


    void OnValueChanged()
    {
    }

}
