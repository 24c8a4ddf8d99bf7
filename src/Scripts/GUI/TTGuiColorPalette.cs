/*
 * Palette of color buttons whose colors come from text read by itsFileIO, or from the built-in
 * list when that text is empty. Nothing is built at awake. Once the file reader signals
 * completion, the colors are parsed, each of the three containers gets its own grid of buttons
 * cloned from the template, and the template is destroyed. Pressing any button forwards its color
 * through EventColorChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TTGuiColorPalette : TTGuiButton
{
    public TTFileIO itsFileIO;
    public Action<Color> EventColorChanged;
    public RectTransform itsRectTransformContainer;
    public RectTransform itsRectTransformContainerTop;
    public RectTransform itsRectTransformContainerBottom;
    public TTGuiButtonColor itsButtonTemplate;

    /// <summary>
    /// Default palette, kept when the color data is empty; with 16 entries and three columns, only
    /// the first 15 get a button.
    /// </summary>
    private Color[] itsColorsPaint = new Color[]
       {
       new Color(0.003921569f,0.27450982f,0.68235296f), Color.white, Color.black, new Color(0.4627451f,0.4745098f,0.49411765f), new Color(0.65882355f,0.6627451f,0.67058825f), new Color(0.827451f,0.827451f,0.81960785f),
       new Color(0.6431373f,0.30980393f,0.5647059f), new Color(0.8666667f,0.17254902f,0.4862745f), new Color(0.99607843f,0.4f,0.0627451f), new Color(0f,0.6431373f,0.5372549f), new Color(0f,0.69411767f,0.73333335f),
       new Color(0.85490197f,0.8235294f,0.8745098f), new Color(0.99215686f,0.7882353f,0.84313726f), new Color(0.9764706f,0.9019608f,0.84705883f), new Color(0.58431375f,0.7372549f,0.6666667f),
       new Color(0.75686276f,0.8862745f,0.90588236f)
       };

   protected override void KGFAwake()
    {
        base.KGFAwake();

        // Buttons are built only after the file reader finishes, so the palette stays empty until
        // then.
        itsFileIO.EventFinishedReadingColors += HandleEventFinishedReadingColors;
    }

    private void HandleEventFinishedReadingColors()
    {
        string theFileContent = itsFileIO.GetColorData();
        // Colors must be parsed before the grids are built, because InitGUIControls sizes its rows
        // from itsColorsPaint.Length.
        InitColors(ref itsColorsPaint, theFileContent);
        InitGUIControls(itsRectTransformContainer);
        InitGUIControls(itsRectTransformContainerTop);
        InitGUIControls(itsRectTransformContainerBottom);
        // The template is destroyed only after all three containers have cloned it.
        Destroy(itsButtonTemplate.gameObject);
    }

    /// <summary>
    /// Parses entries separated by ';', each made of three comma-separated hex bytes; for example,
    /// "FF,80,00" gives (1, 0.502, 0). The array is replaced with a new one sized to the entry
    /// count, and an empty string leaves the array untouched.
    /// </summary>
    private void InitColors(ref Color[] aColorArray, string theFileContent)
    {
        string theResult = theFileContent;
        if (theResult != string.Empty)
        {
            string[] theParts = theResult.Split(';');
            int theLength = theParts.Length;

            aColorArray = new Color[theLength];

            float theMax = 255.0f;
            for (int i = 0; i < theLength; i++)
            {
                string[] theColors = theParts[i].Split(',');
                float theR = int.Parse(theColors[0], System.Globalization.NumberStyles.HexNumber) / theMax;
                float theG = int.Parse(theColors[1], System.Globalization.NumberStyles.HexNumber) / theMax;
                float theB = int.Parse(theColors[2], System.Globalization.NumberStyles.HexNumber) / theMax;
                aColorArray[i] = new Color(theR, theG, theB);
            }
        }
    }

    /// <summary>
    /// Lays out rows of three buttons; the row count is Length / 3 in integer division, so leftover
    /// colors get no button. Example: a palette 300 wide gives buttons 100 wide and rows 100.15
    /// tall, and 5 rows make each container 500.75 tall.
    /// </summary>
    private void InitGUIControls(RectTransform theContainer)
    {
        int theClms = 3;

        int theRowAmount = itsColorsPaint.Length / theClms;

        float theGapWidth = 0.0f;
        RectTransform theRect = this.GetComponent<RectTransform>();

        int theButtonWidth = (int)((theRect.rect.width - 2 * theGapWidth) / theClms);

        float theRight = (theRect.rect.width - 2 * theGapWidth) / theClms;
        theRight = theRight + 0.15f;
        float theBottom = theRowAmount * (theRight);

        // Every call re-places all three containers, each one grid tall: the main one at the top,
        // the bottom one directly below it and the top one directly above it.
        itsRectTransformContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, theBottom);
        itsRectTransformContainerBottom.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theBottom, theBottom);
        itsRectTransformContainerTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -theBottom, theBottom);

        TTGuiToggleGroupColor theGroup = this.GetComponent<TTGuiToggleGroupColor>();

        int theCount = 0;
        for (int i = 0; i < theRowAmount; i++)
        {
            for (int j = 0; j < theClms; j++)
            {
                TTGuiButtonColor theButton = Instantiate(itsButtonTemplate);
                theButton.StartInternal();
                RectTransform theButtonRect = theButton.GetComponent<RectTransform>(); ;
                theButtonRect.SetParent(theContainer, false);
                theButtonRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theRight * i, theRight);
                theButtonRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, theButtonWidth * j, theButtonWidth);

                KGFUtility.SetScaleRecursively(theButtonRect, Vector3.one);
                KGFUtility.SetLPZ(theButtonRect, 0);

                // theCount runs across rows and then columns, so button k gets color k in
                // row-major order.
                theButton.SetColor(itsColorsPaint[theCount]);
                theButton.EventPressed += HandleColorButtonPressed;
                // Buttons from all three containers join the same toggle group on this object.
                theGroup.AddButton(theButton);
                theCount++;
            }
        }
    }

    /// <summary>
    /// Forwards the pressed button's color to EventColorChanged listeners, if there are any.
    /// </summary>
    private void HandleColorButtonPressed(TTGuiButtonColor theButton)
    {
        if (EventColorChanged != null)
        {
            EventColorChanged(theButton.GetColor());
        }
    }
}
