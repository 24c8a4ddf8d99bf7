/*
 * Checks brush colour and size, colour picking, background colour and aim trails by scripting
 * taps, drags, multi-finger moves, MIDI and key input, then reading colours, positions and scales
 * from tree dumps. GetBrushScale pulls the brush size out of any dump, and the Pro tests use it to
 * compare two pinches. The Pro classes read a free dump first, then complete a purchase through
 * StandInStore and repeat the same input on the same player.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// Jobs D1-D5: brush colour and size, the eyedropper, the background colour, aim trails.
public class ColourTests
{
    /// <summary>
    /// Waits 30 frames, taps start, and waits 5 more frames before any painting input.
    /// </summary>
    const string theStart = "frames 30\ntap itsButtonStart\nframes 5\n";
    const string thePaint = "TTGUI/TTGuiPanelInspectorPaint/";

    /// <summary>
    /// theIndex counts itsScaleTransform lines in the output, from zero. The dump prints a scale
    /// only when it differs from one, so a missing scale is read as 1. An index past the last match
    /// throws.
    /// </summary>
    internal static float GetBrushScale(string theOutput, int theIndex)
    {
        // the tree shows a scale other than one
        MatchCollection aMatches = Regex.Matches(theOutput, @"itsScaleTransform \(960, 540, 0\)( scale \(([0-9.]+),)?");
        // Worked example: "scale (0.37, 0.37, 0.37)" puts 0.37 in group 2, and a line with no
        // scale leaves group 2 unmatched and returns 1.
        return aMatches[theIndex].Groups[2].Success ? float.Parse(aMatches[theIndex].Groups[2].Value, CultureInfo.InvariantCulture) : 1f;
    }

    [Fact]
    public void APaletteColourBecomesTheBrushColour()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The dump of palette button #9 finds where it sits, and the tap at 320 960 hits that
            // button.
            string anOutput = aPlayer.Run(theStart + "tree " + thePaint + "itsColorPalette/Scrollview_Container/#9\ntap " + thePaint + "itsColorPalette 320 960\ntree " + thePaint + "itsBrushometer\n");
            Assert.Contains("itsButtonTemplate(Clone) (320, 960.22, 0) color (0, 0.643, 0.537, 1)", anOutput);
            // The brush swatch takes the exact colour of the tapped palette button.
            Assert.Contains("itsPickingImageSolid (960, 540, 0) color (0, 0.643, 0.537, 1)", anOutput);
        }
    }

    [Fact]
    public void DraggingTheBrushometerSizesTheBrushWithinItsBounds()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // One drag script with placeholders for the start, middle and end y, followed by a
            // dump of the scale. Lower y makes a smaller brush.
            string aDrag = "down " + thePaint + "itsBrushometer 960 {0}\nmove " + thePaint + "itsBrushometer 960 {1}\nmove " + thePaint + "itsBrushometer 960 {2}\nup " + thePaint + "itsBrushometer 960 {2}\ntree " + thePaint + "itsBrushometer/itsScaleTransform\n";
            // Drags 500 to 300, then 300 up to 1000, then 1000 down to -3000. The last two
            // overshoot, which tests both clamps.
            string anOutput = aPlayer.Run(theStart + string.Format(aDrag, 500, 400, 300) + string.Format(aDrag, 300, 900, 1000) + string.Format(aDrag, 1000, 0, -3000));
            Assert.InRange(GetBrushScale(anOutput, 0), 0.6f, 0.74f);
            // Dragging past the top leaves the scale unprinted, which means 1, the largest brush.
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
            // Opens the background menu and taps palette entry #7. The colour must reach the
            // graphics camera.
            string anOutput = aPlayer.Run(theStart + "tap TTGUI/TTGuiPanelMeta/itsButtonBackground\nframes 5\ntap TTGUI/TTGuiMenuManager/itsPanelMenuBackground/itsColorPalette/itsRectTransformContainer/#7\nframes 2\ntree TTCameraManager\n");
            Assert.Contains("itsCameraGraphics (0, 0, 0) background (0.851, 0.322, 0.294, 1)", anOutput);
        }
    }

    [Fact]
    public void AimingLeavesATrailUnderTheFingerThatGoesWithTheFingerOrTheAimButton()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Finger 0 holds the aim button while finger 1 draws on the workspace. The finger
            // lifts, goes down again, and finally the aim button is released, with TTAim dumped
            // after each step.
            string anOutput = aPlayer.Run(theStart
                + "down " + thePaint + "itsButtonAim 100 100 0\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 1000 600 1\ntree TTAim\ntree TTGUI/TTGuiHUD\n"
                + "up TTGUI/TTGuiWorkspace 1000 600 1\nframes 1\ntree TTAim\n"
                + "down TTGUI/TTGuiWorkspace 900 500 1\nframes 1\ntree TTAim\nup " + thePaint + "itsButtonAim 100 100 0\nframes 1\ntree TTAim\n");
            // the screen point (1000, 600) in the graphics camera's view (orthographic size 25, 1920 x 1080)
            Assert.Contains("TTAim (0, 0, 0)\n  itsTrailTemplate(Clone) (1.85, 2.78, 10.11)", anOutput.Replace("\r", ""));
            // The aim marker in the HUD sits at the finger's screen point.
            Assert.Contains("itsPointerMarkerTemplateAim(Clone) (1000, 600, 0)", anOutput);
            // Worked example: there are four TTAim dumps. A trail appears under a moving finger
            // and after the second finger-down, and is absent after the finger lifts and after the
            // aim button is released, so exactly two dumps show a trail.
            Assert.Equal(4, Regex.Matches(anOutput, "TTAim \\(").Count);
            Assert.Equal(2, Regex.Matches(anOutput, "itsTrailTemplate\\(Clone\\)").Count);
            // The last dump, taken after the aim button is released, must not end with a trail.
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
            // Worked example: MIDI control 5 at 0.3 gives 0.1 + 0.9 × 0.3 = 0.37, the same mapping
            // the brushometer uses from its 0.1 minimum.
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
            // The c key is pressed through StandInInput and held across the next Run, then
            // released before the brushometer is dumped.
            aPlayer.Call("UnityEngine.InputSystem.StandInInput", "Press", "<Keyboard>/c");
            string anOutput = aPlayer.Run("frames 1\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 950 550 1\nframes 2\ntree TTGUI/TTGuiHUD\ntree TTColorPicker");
            aPlayer.Call("UnityEngine.InputSystem.StandInInput", "Release", "<Keyboard>/c");
            anOutput += aPlayer.Run("frames 1\ntree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer\nup TTGUI/TTGuiWorkspace 950 550 1\ntree TTGUI/TTGuiHUD");
            // the stand-in renders nothing: the picked colour is empty, shown grey, and the brush keeps its colour
            Assert.Contains("itsPointerMarkerTemplatePick(Clone) (950, 550, 0)\n    PointerMarkerPickSolid (950, 550, 0) color (0.5, 0.5, 0.5, 1)", anOutput.Replace("\r", ""));
            // The picker prefab is placed under the finger while the key is held.
            Assert.Contains("itsColorPickerPrefab(Clone) (-0.46, 0.46, 0)", anOutput);
            Assert.Contains("itsPickingImageBorder [off]", anOutput);
            Assert.Contains("itsPickingImageSolid (960, 540, 0)\n", anOutput.Replace("\r", ""));
            // A pick that finds no colour must not throw anywhere along the way.
            Assert.DoesNotContain("Exception", anOutput);
        }
    }
}

// The Pro paths of D1-D4, behind the test's own purchase through the store stand-in.
[Collection("in-process")]
public class ColourProTests
{
    /// <summary>
    /// Has no trailing newline, so callers add one before their next command.
    /// </summary>
    const string theStart = "frames 30\ntap itsButtonStart\nframes 5";
    const string theChooser = "TTGUI/TTGuiPanelInspectorPaint/itsColorChooser";

    // two fingers on the chooser from x1 and x2 (y 500) to x1 + d1 and x2 + d2, in three steps
    static string TwoFingers(int x1, int x2, int d1, int d2)
    {
        // Integer steps truncate toward zero. With d = 150 the fingers move by 50, 100 and 150,
        // and with d = -100 by -33, -66 and -100, so the final up uses the exact end point.
        string aFingers = string.Format("down {0} {1} 500 0\ndown {0} {2} 500 1\nframes 1\n", theChooser, x1, x2);
        for (int i = 1; i <= 3; i++)
        {
            aFingers += string.Format("move {0} {1} 500 0\nmove {0} {2} 500 1\nframes 1\n", theChooser, x1 + d1 * i / 3, x2 + d2 * i / 3);
        }
        return aFingers + string.Format("up {0} {1} 500 0\nup {0} {2} 500 1\nframes 2\n", theChooser, x1 + d1, x2 + d2);
    }

    static void Buy(IsolatedPlayer thePlayer)
    {
        // Unlike BuyPro in the capture tests, this waits no frames, so callers follow it with
        // their own frames command.
        Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
    }

    [Fact]
    public void TheHSLChooserTakesThePalettesPlaceWithProAndSetsTheBrushColour()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // The free dump comes before the purchase, on the same player that later gets Pro.
            string aFree = aPlayer.Run(theStart + "\ntree TTGUI/TTGuiPanelInspectorPaint");
            Buy(aPlayer);
            // a tap: saturation and lightness from the point; two fingers moving right: the hue
            string anOutput = aPlayer.Run("frames 2\ntap " + theChooser + " 480 270\nframes 2\ntree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer\n"
                + TwoFingers(800, 1000, 150, 150) + "tree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer");
            Assert.Contains("itsColorChooser [off]", aFree);
            Assert.DoesNotContain("itsColorPalette [off]", aFree);
            // The tap at 480 270 sets saturation and lightness.
            Assert.Contains("itsPickingImageSolid (960, 540, 0) color (0.313, 0.188, 0.188, 1)", anOutput);
            // Moving both fingers 150 to the right changes only the middle channel, from 0.188 to
            // 0.213, a hue shift at the same saturation and lightness.
            Assert.Contains("itsPickingImageSolid (960, 540, 0) color (0.313, 0.213, 0.188, 1)", anOutput);
        }
    }

    [Fact]
    public void APinchOnTheChooserSizesTheBrush()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run(theStart);
            Buy(aPlayer);
            // First the fingers spread from 800 and 1000 to 700 and 1100, then they close from 600
            // and 1200 to 800 and 1000.
            string anOutput = aPlayer.Run("frames 2\n" + TwoFingers(800, 1000, -100, 100) + "tree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer/itsScaleTransform\n"
                + TwoFingers(600, 1200, 200, -200) + "tree TTGUI/TTGuiPanelInspectorPaint/itsBrushometer/itsScaleTransform");
            // The spread grows the brush past 0.75, and the closing pinch leaves it smaller than
            // after the spread.
            Assert.True(ColourTests.GetBrushScale(anOutput, 0) > 0.75f, anOutput);
            Assert.True(ColourTests.GetBrushScale(anOutput, 1) < ColourTests.GetBrushScale(anOutput, 0), anOutput);
        }
    }

    [Fact]
    public void TheColourPickButtonPicksUnderTheFingerOnlyWithProAndOtherwiseTheFingerDraws()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // Holds the pick button with finger 0 while finger 1 goes down and moves on the
            // workspace. The HUD is dumped before lifting and the scene graph after.
            string aPick = "down TTGUI/TTGuiPanelInspectorPaint/itsButtonColorPick 100 100 0\nframes 1\ndown TTGUI/TTGuiWorkspace 900 500 1\nmove TTGUI/TTGuiWorkspace 950 550 1\nframes 2\ntree TTGUI/TTGuiHUD\n"
                + "up TTGUI/TTGuiWorkspace 950 550 1\nup TTGUI/TTGuiPanelInspectorPaint/itsButtonColorPick 100 100 0\nframes 2\ntree TTSceneGraph";
            string aFree = aPlayer.Run(theStart + "\n" + aPick);
            Buy(aPlayer);
            string aPro = aPlayer.Run("frames 2\n" + aPick);
            // Without Pro no pick marker appears, and the finger draws one line at the depth the
            // regex matches.
            Assert.DoesNotContain("itsPointerMarkerTemplatePick(Clone)", aFree);
            Assert.Single(Regex.Matches(aFree, @"\n        line_"));
            Assert.Contains("itsPointerMarkerTemplatePick(Clone) (950, 550, 0)", aPro);
            // With Pro the pick marker follows the finger, and the scene still holds exactly one
            // line at that depth.
            Assert.Single(Regex.Matches(aPro, @"\n        line_"));
        }
    }

    [Fact]
    public void TheBackgroundChooserTakesThePalettesPlaceWithProAndColoursTheCameras()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            string aMenu = "tap TTGUI/TTGuiPanelMeta/itsButtonBackground\nframes 5\ntree TTGUI/TTGuiMenuManager/itsPanelMenuBackground\n";
            string aFree = aPlayer.Run(theStart + "\n" + aMenu);
            Buy(aPlayer);
            // The same tap at 480 270 as on the paint chooser.
            string aPro = aPlayer.Run("frames 2\n" + aMenu + "tap TTGUI/TTGuiMenuManager/itsPanelMenuBackground/itsColorChooser 480 270\nframes 2\ntree TTCameraManager");
            Assert.Contains("itsColorChooser [off]", aFree);
            Assert.DoesNotContain("itsColorChooser [off]", aPro);
            Assert.Contains("itsColorPalette [off]", aPro);
            // The camera background gets the same colour the paint chooser gave for that point.
            Assert.Contains("itsCameraGraphics (0, 0, 0) background (0.313, 0.188, 0.188, 1)", aPro);
        }
    }
}
