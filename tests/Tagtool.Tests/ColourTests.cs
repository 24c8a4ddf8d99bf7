using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// Jobs D1-D5: brush colour and size, the eyedropper, the background colour, aim trails.
public class ColourTests
{
    const string theStart = "frames 30\ntap itsButtonStart\nframes 5\n";
    const string thePaint = "TTGUI/TTGuiPanelInspectorPaint/";

    static float GetBrushScale(string theOutput, int theIndex)
    {
        // the tree shows a scale other than one
        MatchCollection aMatches = Regex.Matches(theOutput, @"itsScaleTransform \(960, 540, 0\)( scale \(([0-9.]+),)?");
        return aMatches[theIndex].Groups[2].Success ? float.Parse(aMatches[theIndex].Groups[2].Value, CultureInfo.InvariantCulture) : 1f;
    }

    [Fact]
    public void APaletteColourBecomesTheBrushColour()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(theStart + "tree " + thePaint + "itsColorPalette/Scrollview_Container/#9\ntap " + thePaint + "itsColorPalette 320 960\ntree " + thePaint + "itsBrushometer\n");
            Assert.Contains("itsButtonTemplate(Clone) (320, 960.22, 0) color (0, 0.643, 0.537, 1)", anOutput);
            Assert.Contains("itsPickingImageSolid (960, 540, 0) color (0, 0.643, 0.537, 1)", anOutput);
        }
    }

    [Fact]
    public void DraggingTheBrushometerSizesTheBrushWithinItsBounds()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string aDrag = "down " + thePaint + "itsBrushometer 960 {0}\nmove " + thePaint + "itsBrushometer 960 {1}\nmove " + thePaint + "itsBrushometer 960 {2}\nup " + thePaint + "itsBrushometer 960 {2}\ntree " + thePaint + "itsBrushometer/itsScaleTransform\n";
            string anOutput = aPlayer.Run(theStart + string.Format(aDrag, 500, 400, 300) + string.Format(aDrag, 300, 900, 1000) + string.Format(aDrag, 1000, 0, -3000));
            Assert.InRange(GetBrushScale(anOutput, 0), 0.6f, 0.74f);
            Assert.Equal(1f, GetBrushScale(anOutput, 1));
            // the smallest brush: TTData's minimum 0.1, shown as Lerp(0.1, 1, 0.1)
            Assert.Equal(0.19f, GetBrushScale(anOutput, 2), 3);
        }
    }

    [Fact]
    public void ABackgroundPaletteColourColoursTheCameras()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(theStart + "tap TTGUI/TTGuiPanelMeta/itsButtonBackground\nframes 5\ntap TTGUI/TTGuiMenuManager/itsPanelMenuBackground/itsColorPalette/itsRectTransformContainer/#7\nframes 2\ntree TTCameraManager\n");
            Assert.Contains("itsCameraGraphics (0, 0, 0) background (0.851, 0.322, 0.294, 1)", anOutput);
        }
    }

    [Fact]
    public void AimingLeavesATrailUnderTheFingerThatGoesWithTheFingerOrTheAimButton()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(theStart
                + "down " + thePaint + "itsButtonAim 100 100 0\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 1000 600 1\ntree TTAim\ntree TTGUI/TTGuiHUD\n"
                + "up TTGUI/TTGuiWorkspace 1000 600 1\nframes 1\ntree TTAim\n"
                + "down TTGUI/TTGuiWorkspace 900 500 1\nframes 1\ntree TTAim\nup " + thePaint + "itsButtonAim 100 100 0\nframes 1\ntree TTAim\n");
            // the screen point (1000, 600) in the graphics camera's view (orthographic size 25, 1920 x 1080)
            Assert.Contains("TTAim (0, 0, 0)\n  itsTrailTemplate(Clone) (1.85, 2.78, 10.11)", anOutput.Replace("\r", ""));
            Assert.Contains("itsPointerMarkerTemplateAim(Clone) (1000, 600, 0)", anOutput);
            Assert.Equal(4, Regex.Matches(anOutput, "TTAim \\(").Count);
            Assert.Equal(2, Regex.Matches(anOutput, "itsTrailTemplate\\(Clone\\)").Count);
            Assert.DoesNotMatch(@"TTAim \(0, 0, 0\)\n  itsTrailTemplate\(Clone\)[^\n]*\n\z", anOutput.Replace("\r", ""));
        }
    }
}

[Collection("in-process")]
public class ColourInputTests
{
    [Fact]
    public void TheBrushSizeControlSetsTheBrushSize()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run("frames 30\ntap itsButtonStart\nframes 5");
            aPlayer.Call("UnityEngine.InputSystem.StandInInput", "SendMidiControl", 5, 0.3f);
            string anOutput = aPlayer.Run("frames 2\ntree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer/itsScaleTransform");
            Assert.Contains("itsScaleTransform (960, 540, 0) scale (0.37, 0.37, 0.37)", anOutput);
        }
    }

    [Fact]
    public void ThePickColorKeyPicksUnderTheFingerThroughThePickerCamera()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run("frames 30\ntap itsButtonStart\nframes 5");
            aPlayer.Call("UnityEngine.InputSystem.StandInInput", "Press", "<Keyboard>/c");
            string anOutput = aPlayer.Run("frames 1\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 950 550 1\nframes 2\ntree TTGUI/TTGuiHUD\ntree TTColorPicker");
            aPlayer.Call("UnityEngine.InputSystem.StandInInput", "Release", "<Keyboard>/c");
            anOutput += aPlayer.Run("frames 1\ntree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer\nup TTGUI/TTGuiWorkspace 950 550 1\ntree TTGUI/TTGuiHUD");
            // the stand-in renders nothing: the picked colour is empty, shown grey, and the brush keeps its colour
            Assert.Contains("itsPointerMarkerTemplatePick(Clone) (950, 550, 0)\n    PointerMarkerPickSolid (950, 550, 0) color (0.5, 0.5, 0.5, 1)", anOutput.Replace("\r", ""));
            Assert.Contains("itsColorPickerPrefab(Clone) (-0.46, 0.46, 0)", anOutput);
            Assert.Contains("itsPickingImageBorder [off]", anOutput);
            Assert.Contains("itsPickingImageSolid (960, 540, 0)\n", anOutput.Replace("\r", ""));
            Assert.DoesNotContain("Exception", anOutput);
        }
    }
}
