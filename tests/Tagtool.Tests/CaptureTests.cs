/*
 * Drives the player with text scripts of frame waits, taps, typed input and tree dumps, then
 * checks the printed scene trees, the text of the recorded MovieCapture file and PlayerPrefs.txt.
 * The PlayerRun tests pass a whole script to Run and check its printed output, and one test runs
 * the same PlayerRun twice so that settings made in the first session shape the second. The
 * IsolatedPlayer tests alternate Run with reflective Call into player types. That is how they
 * complete the Pro purchase and read the global _ViewportRT texture's size and sample count.
 */
using System.IO;
using System.Linq;
using Xunit;

// Jobs F1-F5: recording a video, sharing the canvas, external displays and fullscreen, the canvas
// format, anti-aliasing and the other graphics settings, run from the player as their user does.
public class CaptureTests
{
    /// <summary>
    /// Every menu path below is built on this prefix, so renaming a panel under the menu manager
    /// breaks each tap that names it.
    /// </summary>
    const string itsMenu = "TTGUI/TTGuiMenuManager/";
    /// <summary>
    /// Waits 30 frames, then walks from the main menu through desktop and capture settings into the
    /// video settings panel. Tests append one video settings button after it and repeat the whole
    /// walk to reopen the panel, since a chosen framerate leaves its panel off.
    /// </summary>
    const string itsOpenVideoSettings = "frames 30\ntap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonDesktopSettings\ntap " + itsMenu + "itsPanelMenuCaptureSettings/itsButtonVideoSettigs\n";
    /// <summary>
    /// Seventy frames of recording give the 7x frame counts the assertions match, and the two
    /// frames after stopping come before the file is read.
    /// </summary>
    const string itsRecord = "tap itsButtonStartRecording\nframes 70\ntap itsButtonStopRecording\nframes 2\n";

    /// <summary>
    /// Assert.Single fails on zero or on several matches, so a test may leave only one recording in
    /// the folder it reads.
    /// </summary>
    static string ReadVideo(string theFolder)
    {
        string[] aFiles = Directory.GetFiles(theFolder, "MovieCapture-*.mp4");
        Assert.Single(aFiles);
        return File.ReadAllText(aFiles[0]);
    }

    /// <summary>
    /// The scene graph is dumped once while recording and once after stopping. The first regex
    /// finds the viewport camera on with TTCameraRecording and itsWaterMark beneath it, and the
    /// Contains finds the same camera off again.
    /// </summary>
    [Fact]
    public void F1_RecordingAttachesTheWatermarkedRecordingCameraAndWritesTheViewportIntoTheSaveFolder()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run("frames 30\ntap itsButtonStartRecording\nframes 70\ntree TTSceneGraph\ntap itsButtonStopRecording\nframes 2\ntree TTSceneGraph\ntree TTCameraManager\n");
            // while recording the viewport camera renders, with the recording camera and its watermark on it
            Assert.Matches(@"itsViewportCameraPrefab\(Clone\) \(.*\n( .*\n)*? +TTCameraRecording .*\n +itsWaterMark ", anOutput);
            Assert.Contains("itsViewportCameraPrefab(Clone) [off]", anOutput);
            // The recording camera is indented two spaces and the watermark four, so the watermark
            // must be the recording camera's child.
            Assert.Matches(@"\nTTCameraManager .*\n( .*\n)*  TTCameraRecording .*\n    itsWaterMark ", anOutput);
            // With no folder chosen the video goes to Cache under the data folder, using the
            // defaults of H264, 30 fps, quality 0.5, realtime, microphone audio and a 1280x720
            // viewport source.
            Assert.Matches(@"codec H264, 30 fps, quality 0.5, realtime, audio Microphone, source ViewportRT 1280x720, 7\d frames, 1\.\d+ s", ReadVideo(Path.Combine(aPlayer.itsDataFolder, "Cache")));
        }
    }

    /// <summary>
    /// The first Run only changes settings and picks the save location given by --folder. The
    /// second Run only records, so the result shows that every choice outlived the first session.
    /// </summary>
    [Fact]
    public void F1_CodecFrameRateRealtimeAndSaveFolderChosenInTheMenusMakeTheNextSessionsVideo()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string aFolder = Path.Combine(aPlayer.itsDataFolder, "Videos");
            Directory.CreateDirectory(aFolder);
            // The chain picks Standard quality, toggles realtime off, picks HEVC, goes back
            // through the codec header, picks 25 fps and finally taps the save location. Standard
            // still reads as quality 0.5 in the video.
            aPlayer.Run(itsOpenVideoSettings
                + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoQuality\ntap " + itsMenu + "itsPanelMenuVideoQuality/itsButtonStandard\n" + itsOpenVideoSettings
                + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonRealtimeRecording\n"
                + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoCodec\ntap " + itsMenu + "itsPanelVideoCodec/itsButton_HEVC\n"
                + "tap " + itsMenu + "itsPanelVideoCodec/itsButtonHeader\ntap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoFramerate\n"
                + "tap " + itsMenu + "itsPanelMenuVideoFramerate/itsButtonFramerate25\n"
                + "tap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonDesktopSettings\ntap " + itsMenu + "itsPanelMenuCaptureSettings/itsButtonSaveLocation\n", "--folder", aFolder);
            aPlayer.Run("frames 30\n" + itsRecord);
            // offline: one frame of the chosen rate each frame, and no microphone
            Assert.Matches(@"^codec HEVC, 25 fps, quality 0.5, offline, audio None, source ViewportRT \d+x\d+, 7\d frames, 2\.\d+ s", ReadVideo(aFolder));
        }
    }

    [Fact]
    public void F1_FiftyAndSixtyFramesAndHighQualityAnswerWithTheProMessageAndKeepTheSetting()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Taps 60 fps and dumps the framerate panel and messages, then taps High quality and
            // 50 fps, each after reopening the video settings. The script ends with a recording
            // made under whatever was kept.
            string anOutput = aPlayer.Run(itsOpenVideoSettings
                + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoFramerate\ntap " + itsMenu + "itsPanelMenuVideoFramerate/itsButtonFramerate60\nframes 3\ntree " + itsMenu + "itsPanelMenuVideoFramerate\ntree TTGuiMessageSystem\n"
                + itsOpenVideoSettings + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoQuality\ntap " + itsMenu + "itsPanelMenuVideoQuality/itsButtonHigh\n"
                + itsOpenVideoSettings + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoFramerate\ntap " + itsMenu + "itsPanelMenuVideoFramerate/itsButtonFramerate50\n"
                + itsRecord);
            // The framerate panel closes after the refused choice, and the Pro message appears in
            // the message system's tree.
            Assert.Contains("itsPanelMenuVideoFramerate [off]", anOutput);
            Assert.Contains("\"This is a Tagtool Pro feature.\"", anOutput);
            // The recording is still at the default 30 fps, so none of the three refused choices
            // took effect.
            Assert.Contains("codec H264, 30 fps", anOutput);
            string aPrefs = File.ReadAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"));
            // The missing keys show that refused Pro choices are never written to the prefs, not
            // just left unapplied.
            Assert.DoesNotContain("VideoRecordingFramerate", aPrefs);
            Assert.DoesNotContain("VideoRecordingQuality", aPrefs);
        }
    }

    /// <summary>
    /// Opens the length panel and switches it to a fixed length, which the input panel then fills
    /// in.
    /// </summary>
    const string itsOpenLength = itsOpenVideoSettings + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoLength\ntap " + itsMenu + "itsPanelVideoLength/_itsButtonUseFixedLength\n";
    const string itsEnterLength = "tap " + itsMenu + "itsPanelVideoLength/_itsButtonEnterFixedLength\n";
    /// <summary>
    /// Applies the typed length, waits three frames, and dumps the length panel's label and any
    /// message so both can be matched.
    /// </summary>
    const string itsApplyLength = "tap " + itsMenu + "itsPanelVideoLengthInput/_itsButtonApply\nframes 3\ntree " + itsMenu + "itsPanelVideoLength\ntree TTGuiMessageSystem\n";

    [Fact]
    public void F1_AFixedLengthStopsTheRecordingByItself()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Sets 0 minutes and 3 seconds, starts recording and never taps stop. The 240 frames
            // leave time for the length to end the recording.
            string anOutput = aPlayer.Run(itsOpenLength + itsEnterLength + "type " + itsMenu + "itsPanelVideoLengthInput/_itsInputFieldMinutes 0\ntype " + itsMenu + "itsPanelVideoLengthInput/_itsInputFieldSeconds 3\n" + itsApplyLength
                + "tap itsButtonStartRecording\nframes 240\n");
            Assert.Contains("_itsLengthText (960, 540, 0) \"Length:   0m 3s\"", anOutput);
            // Worked example: 18x frames lasting 3.x s matches the 3 second length, well short of
            // the 240 frames the script ran, so the player stopped on its own.
            Assert.Matches(@", 18\d frames, 3\.\d+ s", ReadVideo(Path.Combine(aPlayer.itsDataFolder, "Cache")));
        }
    }

    /// <summary>
    /// Only the minutes field is typed. Without Pro, 5 minutes is cut to the 1m 0s maximum. Zero is
    /// raised to 0m 1s, and each row expects its own message.
    /// </summary>
    [Theory]
    [InlineData("5", "1m 0s", "This length is longer than Tagtool allows.")]
    [InlineData("0", "0m 1s", "The recording must be at least 1 second long.")]
    public void F1_TheFixedLengthInputKeepsToTheMaximumWithoutProAndToOneSecond(string theMinutes, string theLength, string theMessage)
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(itsOpenLength + itsEnterLength + "type " + itsMenu + "itsPanelVideoLengthInput/_itsInputFieldMinutes " + theMinutes + "\n" + itsApplyLength);
            Assert.Contains("\"Length:   " + theLength + "\"", anOutput);
            Assert.Contains(theMessage, anOutput);
        }
    }

    [Fact]
    public void F2_SyphonAndNdiShareTheViewportWhileTheyRun()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string aMain = itsMenu + "itsPanelMenuMain/";
            // Starts and stops the Syphon server with tree dumps between, then starts and stops
            // the NDI sender without dumps.
            string anOutput = aPlayer.Run("frames 30\ntap itsButtonMainMenu\ntap " + aMain + "itsButtonStartSyphon\nframes 3\ntree TTSceneGraph\ntap " + aMain + "itsButtonStopSyphon\nframes 3\ntree TTSceneGraph\n"
                + "tap " + aMain + "itsButtonStartNdi\nframes 3\ntap " + aMain + "itsButtonStopNdi\nframes 3\n");
            // While Syphon runs the viewport camera is on with an extdisplay child, and after the
            // stop line it is off again.
            Assert.Matches(@"Syphon server TTCameraStream publishes ViewportRT 1280x720\n(.*\n)*? +itsViewportCameraPrefab\(Clone\) \(.*\n +extdisplay (.*\n)*Syphon server TTCameraStream stopped\n(.*\n)*? +itsViewportCameraPrefab\(Clone\) \[off\]", anOutput);
            Assert.Matches(@"NDI sender tagtool publishes ViewportRT 1280x720\n(.*\n)*NDI sender tagtool stopped", anOutput);
        }
    }

    [Fact]
    public void F3_AnExternalDisplayGetsACameraFittedToItAndTheAutoCanvasTakesItsSize()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // --display sets the second display's size, and "displays 2" connects it, with 130
            // frames before the dump. Dropping back to "displays 1" must remove the external
            // camera.
            string anOutput = aPlayer.Run("frames 30\ndisplays 2\nframes 130\ntree TTSceneGraph\n" + itsRecord + "displays 1\nframes 3\ntree TTSceneGraph\n", "--display", "1280x1024");
            // The aspect 1.25 is 1280 / 1024, taken from the --display argument.
            Assert.Contains("CreateExternalDisplayCamera2  size: 16 aspect: 1.25", anOutput);
            Assert.Matches(@"itsViewportCameraPrefab\(Clone\) \(.*\n +extdisplay .*\n +ExternalDisplayCamera ", anOutput);
            // The automatic canvas follows the external display, so the recording's source texture
            // is 1280x1024 instead of 1280x720.
            Assert.Contains("source ViewportRT 1280x1024", anOutput);
            // Without Multiline, $ matches only at the output's end, so the last dumped line must
            // be the viewport camera switched off with no child below it.
            Assert.Matches(@"itsViewportCameraPrefab\(Clone\) \[off\] \(0, 0, 10\)[^\n]*\n$", anOutput);
        }
    }

    [Fact]
    public void F3_FullscreenShowsTheViewportThroughAFullscreenCameraUntilATap()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // itsButtonClickAnywhere is the tap that leaves fullscreen. The second dump must end
            // with the viewport camera off.
            string anOutput = aPlayer.Run("frames 30\ntap itsButtonFullscreen\nframes 3\ntree TTSceneGraph\ntap itsButtonClickAnywhere\nframes 3\ntree TTSceneGraph\n");
            Assert.Matches(@"itsViewportCameraPrefab\(Clone\) \(.*\n +extdisplay .*\n +FullscreenCamera ", anOutput);
            Assert.Matches(@"itsViewportCameraPrefab\(Clone\) \[off\] \(0, 0, 10\)[^\n]*\n$", anOutput);
        }
    }

    [Fact]
    public void F4_TheCanvasFormatOfTheMainMenuRenewsTheSharedViewportAndKeepsFullHdForPro()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string aFormat = itsMenu + "itsPanelMenuGraphicsSettingsCanvasFormat/";
            // NDI is started first, so changing the canvas format has to renew a texture that is
            // already shared. 1024 is free, while the 1920 tap needs Pro.
            string anOutput = aPlayer.Run("frames 30\ntap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonStartNdi\nframes 3\ntap " + itsMenu + "itsPanelMenuMain/itsButtonCanvasFormat\n"
                + "tap " + aFormat + "itsButton1024\nframes 20\ntap " + aFormat + "itsButton1920\nframes 20\ntree TTGuiMessageSystem\n");
            // The sender stops and publishes again at 1024x768 after the 1024 choice.
            Assert.Matches(@"publishes ViewportRT 1280x720\n(.*\n)*NDI sender tagtool stopped\n(.*\n)*NDI sender tagtool publishes ViewportRT 1024x768", anOutput);
            // The refused 1920 choice never reaches the texture, the sender or the log.
            Assert.DoesNotContain("1920x1080", anOutput);
            Assert.Contains("\"This is a Tagtool Pro feature.\"", anOutput);
            string aPrefs = File.ReadAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"));
            // The prefs file holds one entry per line as type letter, key and value separated by
            // tabs, with i for an integer.
            Assert.Contains("i\tCanvasResolution\t1024\n", aPrefs);
        }
    }

    [Fact]
    public void F4_ThePlayerMenuSetsTheCanvasFormat()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The data folder has to exist before the prefs file can be written into it.
            Directory.CreateDirectory(aPlayer.itsDataFolder);
            // A PlayerMode of 1 in the prefs makes the player open its player menu, which the taps
            // below start from.
            File.WriteAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"), "i\tPlayerMode\t1\n");
            aPlayer.Run("frames 30\ntap " + itsMenu + "itsPanelMenuPlayer/itsButtonSettings\ntap " + itsMenu + "itsPanelMenuPlayerSettings/itsButtonCanvasFormat\ntap " + itsMenu + "itsPanelMenuPlayerCanvasFormat/itsButton1280\n");
            string aPrefs = File.ReadAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"));
            Assert.Contains("i\tCanvasResolution\t1280\n", aPrefs);
            // A fixed choice in the player menu also turns the automatic canvas size off.
            Assert.Contains("i\tCanvasResolutionAuto\t0\n", aPrefs);
        }
    }
}

// The jobs' Pro side and the render texture they hand on, in the player's own process: a test's own
// purchase through the store stand-in, a look at the viewport texture.
[Collection("in-process")]
public class CaptureInProcessTests
{
    const string itsMenu = "TTGUI/TTGuiMenuManager/";

    /// <summary>
    /// Lets the player start for 30 frames, completes the pro_version purchase through StandInStore
    /// and asserts that it returned true. Three more frames pass before the test goes on.
    /// </summary>
    static void BuyPro(IsolatedPlayer thePlayer)
    {
        thePlayer.Run("frames 30");
        Assert.True((bool)thePlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
        thePlayer.Run("frames 3");
    }

    [Fact]
    public void F4_TheCustomCanvasSizeChecksItsInputAndIsTakenWithPro()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            BuyPro(aPlayer);
            string aPanel = itsMenu + "itsPanelMenuCustomCanvasResolution/";
            // Each apply waits 3 frames, dumps the messages, then waits 300 frames before the next
            // input.
            string anApply = "tap " + aPanel + "itsButtonApply\nframes 3\ntree TTGuiMessageSystem\nframes 300";
            // Applies an empty width, then 50, then 20000, and finally 1600 by 900. The last step
            // dumps the canvas format panel.
            string anOutput = aPlayer.Run("tap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonCanvasFormat\ntap " + itsMenu + "itsPanelMenuGraphicsSettingsCanvasFormat/itsButtonCustom\n"
                + "type " + aPanel + "itsInputFieldWidth\n" + anApply + "\n"
                + "type " + aPanel + "itsInputFieldWidth 50\n" + anApply + "\n"
                + "type " + aPanel + "itsInputFieldWidth 20000\n" + anApply + "\n"
                + "type " + aPanel + "itsInputFieldWidth 1600\ntype " + aPanel + "itsInputFieldHeight 900\n" + anApply + "\n"
                + "tree " + itsMenu + "itsPanelMenuGraphicsSettingsCanvasFormat");
            // The three refusals must appear in this order, one for each bad input.
            Assert.Matches(@"Please enter a resolution\.[\s\S]*The resolution is too low\.[\s\S]*The resolution is too high\.", anOutput);
            // The custom button's label shows the size it accepted.
            Assert.Contains("_customButtonLabel (960, 540, 0) \" (1600x900)\"", anOutput);
            // The texture comes back as a plain object, so its width and height are read by
            // reflection.
            object aTexture = aPlayer.Call("UnityEngine.Shader", "GetGlobalTexture", "_ViewportRT");
            Assert.Equal("1600x900", aTexture.GetType().GetProperty("width").GetValue(aTexture) + "x" + aTexture.GetType().GetProperty("height").GetValue(aTexture));
        }
    }

    [Fact]
    public void F1_WithProTheFixedLengthMayBeLonger()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            BuyPro(aPlayer);
            string anOutput = aPlayer.Run("tap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonDesktopSettings\ntap " + itsMenu + "itsPanelMenuCaptureSettings/itsButtonVideoSettigs\n"
                + "tap " + itsMenu + "itsPanelMenuVideoSettings/itsButtonVideoLength\ntap " + itsMenu + "itsPanelVideoLength/_itsButtonUseFixedLength\ntap " + itsMenu + "itsPanelVideoLength/_itsButtonEnterFixedLength\n"
                + "type " + itsMenu + "itsPanelVideoLengthInput/_itsInputFieldMinutes 5\ntap " + itsMenu + "itsPanelVideoLengthInput/_itsButtonApply\ntree " + itsMenu + "itsPanelVideoLength");
            // With Pro, 5 minutes is kept as 5m 0s, where the free test cut it to 1m 0s.
            Assert.Contains("\"Length:   5m 0s\"", anOutput);
        }
    }

    [Fact]
    public void F5_TheChosenMsaaCountReachesTheViewportTextureAndTheOtherSettingsAreKept()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            string anAA = itsMenu + "itsPanelAASettings/";
            string aGraphics = itsMenu + "itsPanelMenuGraphicsSettings/";
            // Waits 80 frames, then picks MSAA at 2x from the anti-aliasing panel.
            aPlayer.Run("frames 80\ntap itsButtonMainMenu\ntap " + itsMenu + "itsPanelMenuMain/itsButtonGraphicsSettings\ntap " + aGraphics + "itsButtonAASettings\n"
                + "tap " + anAA + "itsButtonMSAA\ntap " + anAA + "itsButton2xMSAA");
            object aTexture = aPlayer.Call("UnityEngine.Shader", "GetGlobalTexture", "_ViewportRT");
            // The viewport texture carries the chosen 2 samples.
            Assert.Equal(2, aTexture.GetType().GetProperty("antiAliasing").GetValue(aTexture));
            // Switches to FXAA, goes back, and taps the super sampling and target frame rate
            // buttons.
            aPlayer.Run("tap " + anAA + "itsButtonFXAA\ntap " + anAA + "itsButtonBack\ntap " + aGraphics + "itsButtonSuperSampling\ntap " + aGraphics + "itsButtonTargetFrameRate");
            aTexture = aPlayer.Call("UnityEngine.Shader", "GetGlobalTexture", "_ViewportRT");
            // Under FXAA the texture drops to 1 sample.
            Assert.Equal(1, aTexture.GetType().GetProperty("antiAliasing").GetValue(aTexture));
            string aPrefs = File.ReadAllText(Path.Combine(aPlayer.itsDataFolder, "PlayerPrefs.txt"));
            Assert.Contains("s\tAAType\tFXAA\n", aPrefs);
            // The MSAA quality is kept as x2 even though FXAA is now in use.
            Assert.Contains("s\tMSAAQuality\tx2\n", aPrefs);
            Assert.Contains("i\tSuperSampling\t1\n", aPrefs);
            Assert.Contains("i\tTargetFrameRate\t50\n", aPrefs);
        }
    }
}
