/*
 * Builds a grid of background-color buttons and sends the picked color to the shared data and the
 * network client. The palette starts from a built-in list and is replaced by colors parsed from
 * the background data when the file reader raises its finished event. The buttons are then created
 * in rows of six under the container. Awake subscribes to that event, and Start fetches the data
 * and network objects the press handler uses. The first button created is toggled on at the first
 * enable after the grid exists.
 */
using UnityEngine;
using System;
using System.Globalization;
using UnityEngine.EventSystems;

public class TTGuiBackgroundPalette : MonoBehaviour 
{
    public TTFileIO itsFileIO;
    /// <summary>
    /// Default palette as RGB bytes divided by 255. InitColors replaces the whole array when
    /// non-empty file data arrives.
    /// </summary>
    Color[] itsColorsBG = new Color[]
    {
        new Color(0/255f,   0/255f,   0/255f),
        new Color(49/255f,  49/255f,  49/255f),
        new Color(70/255f,  70/255f,  70/255f),
        new Color(97/255f,  95/255f,  87/255f),
        new Color(145/255f, 140/255f, 134/255f),
        new Color(154/255f, 154/255f, 154/255f),

        new Color(242/255f, 242/255f, 242/255f),
        new Color(217/255f, 82/255f,  75/255f),
        new Color(213/255f, 145/255f, 0/255f),
        new Color(2/255f,   156/255f, 128/255f),
        new Color(28/255f,  143/255f, 197/255f),
        new Color(16/255f,  70/255f,  110/255f)
    };
    TTData itsData;
    bool itsIsInitialized;
    TTNetworkClient itsNetworkClient;

    public RectTransform itsRectTransformContainer;

    public TTGuiButton itsButtonTemplate;
    TTGuiButton itsButtonToSelectAtStart;

    void Awake()
    {
        itsFileIO.EventFinishedReadingBackgrounds += HandleEventFinishedReadingBackgrounds;
    }

    void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    void HandleEventFinishedReadingBackgrounds()
    {
        string aFileContent = itsFileIO.GetBackgroundData();

        // Colors are parsed before the buttons are built, because InitGUIControls sizes the grid
        // from itsColorsBG.Length.
        InitColors(ref itsColorsBG, aFileContent);
		InitGUIControls(itsRectTransformContainer);
    }

    void InitColors(ref Color[] theColors, string theFileContent)
    {
        string aFile = theFileContent;

        // Empty content keeps the default palette. Otherwise entries are split on ';' and channels
        // on ',', each channel a hexadecimal byte, so "FF,80,00" gives 1, 128/255 and 0. An empty
        // entry, such as one after a trailing ';', makes int.Parse throw.
        if (aFile != string.Empty)
        {
            string[] aSplitArray = aFile.Split(';');
            int aLineCount = aSplitArray.Length;

            theColors = new Color[aLineCount];

            for (int i = 0; i < aLineCount; i++)
            {
                string[] aRGBArray = aSplitArray[i].Split(',');

                float aRIntensity = ((int)int.Parse(aRGBArray[0], NumberStyles.HexNumber)) / 255f;
                float aGIntensity = ((int)int.Parse(aRGBArray[1], NumberStyles.HexNumber)) / 255f;
                float aBIntensity = ((int)int.Parse(aRGBArray[2], NumberStyles.HexNumber)) / 255f;
                theColors[i] = new Color(aRIntensity, aGIntensity, aBIntensity);
            }
        }
    }

    void InitGUIControls(RectTransform theContainer)
    {   
        int aButtonsPerRow = 6;
        int aButtonAmount = itsColorsBG.Length;
        // Integer division builds only full rows of six. With 14 colors, two rows appear and the
        // last two colors get no button.
        int aRows = aButtonAmount / aButtonsPerRow;
        float aPadding = 0;
        RectTransform aRTContainer = GetComponent<RectTransform>();
        // Width and height both come from this object's width, so the cells are square: a 300 px
        // wide panel gives 50 px cells.
        float aWidth = ((aRTContainer.rect.width - (2 * aPadding)) / aButtonsPerRow); //(trim button for y - padding)
        float aHeight = ((aRTContainer.rect.width - (2 * aPadding)) / aButtonsPerRow); //(trim button for y - padding)

        TTGuiToggleGroup aToggleGroup = GetComponent<TTGuiToggleGroup>();

        int aButtonIndex = 0;

        for (int aRowIndex = 0; aRowIndex < aRows; aRowIndex++)
        {
            for (int aButtonIndexInCurrentRow = 0; aButtonIndexInCurrentRow < aButtonsPerRow; aButtonIndexInCurrentRow++)
            {
                TTGuiButton aButton = Instantiate<TTGuiButton>(itsButtonTemplate);
                aButton.gameObject.name = "color_" + itsColorsBG[aButtonIndex];
                aButton.StartInternal();

                RectTransform aRectTransform = aButton.GetComponent<RectTransform>();
                aRectTransform.SetParent(theContainer, false);

                aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aWidth * aButtonIndexInCurrentRow, aWidth);
                aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aHeight * aRowIndex, aHeight);

                aRectTransform.SetScaleRecursively(Vector3.one);
                aRectTransform.SetLPZ(0);

                aButton.itsIgnoreSkin = false;
                aButton.SetColor(itsColorsBG[aButtonIndex]);
                aButton.itsIgnoreSkin = true;
                aButton.EventPressed += HandleColorButtonPressed;
                aToggleGroup.AddButton(aButton);

                aButtonIndex++;

                // aButtonIndex has already been incremented, so a value of 1 means this is the
                // first button created.
                if(aButtonIndex == 1) //HACK. Sorry -,-
                {
                    itsButtonToSelectAtStart = aButton;
                }
            }
        }

        Destroy(itsButtonTemplate.gameObject);
    }

    void OnEnable()
    {
        // Selection waits until a button exists. If the grid is built after this object was
        // enabled, the toggle happens on a later enable.
        if(!itsIsInitialized)
        {
            if(itsButtonToSelectAtStart != null)
            {
                itsButtonToSelectAtStart.SetToggled(true);
                itsIsInitialized = true;
            }
        }
    }

    void HandleColorButtonPressed(TTGuiButton theButton, PointerEventData theData)
    {
        // The value stored and sent is the HSL form of the button's RGB color.
        Color aColorHex = KGFUtility.RGB_to_HSL(theButton.GetColor());
        itsData.SetBackgroundColorHSLA(aColorHex, false);
        itsNetworkClient.SendChangeBackgroundColor(aColorHex);
    }
}
