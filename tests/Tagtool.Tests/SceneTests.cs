/*
 * Checks drawing, selection, grouping, layer order, the view and picture import by typing input to
 * the player and matching what it prints. SceneTests starts a separate PlayerRun process per test
 * and reads results from the printed tree with regular expressions. SceneInProcessTests uses
 * IsolatedPlayer and reflection to call methods on scene components whose values the tree does not
 * print. The input snippets Start, Stroke, TwoLayers and BoxOnLayerArea build the scenes both
 * classes start from. SceneInProcessTests is in the xUnit collection "in-process", so its tests do
 * not run in parallel with others of that collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

// Drawing and the scene (jobs B1-B7, A2), typed to the player as its user does; the screen is the tree.
public class SceneTests
{
    /// <summary>
    /// The welcome menu's start button; the inputs that draw from a fresh start begin with it.
    /// </summary>
    const string Start = "tap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonStart\n";

    // a stroke in the workspace from (x, y) to (x + 200, y + 100)
    public static string Stroke(int x, int y, int theFinger = 0)
    {
        // Placeholders 0 to 5 are x, y, x + 100, x + 200, the finger and y + 100, so Stroke(800,
        // 500) gives down 800 500, move 900 500, move 1000 600 and up 1000 600, all with finger 0.
        return string.Format("down TTGUI/TTGuiWorkspace {0} {1} {4}\nmove TTGUI/TTGuiWorkspace {2} {1} {4}\nmove TTGUI/TTGuiWorkspace {3} {5} {4}\nup TTGUI/TTGuiWorkspace {3} {5} {4}\n",
            x, y, x + 100, x + 200, theFinger, y + 100);
    }

    // two layers: a stroke, animation mode (OK), paint again (the layer area's paint button), a second stroke, OK
    public static readonly string TwoLayers = Start + Stroke(800, 500) + "tap TTGUI/itsButtonOK\ntap TTGUI/TTGuiLayerArea/itsButtonLagacyPaint\n"
        + Stroke(300, 300) + "tap TTGUI/itsButtonOK\nframes 5\n";

    // the select button held, a finger drags over the whole layer area
    public const string BoxOnLayerArea = "down TTGUI/itsButtonSelectBig 960 540 0\ndown TTGUI/TTGuiLayerArea 50 1079 1\nmove TTGUI/TTGuiLayerArea 50 500 1\nmove TTGUI/TTGuiLayerArea 50 1 1\nup TTGUI/TTGuiLayerArea 50 1 1\nup TTGUI/itsButtonSelectBig 960 540 0\nframes 3\n";

    const string FirstCard = "TTGUI/TTGuiLayerArea/itsLayerCardContainer/itsLayerCardUITemplate(Clone)";

    // how many nodes the inspector shows as selected: its transparency slider for one, for several, or none
    const string ShowSelection = "tree TTGUI/TTGuiInspectorActions/itsSliderTransparencyRectTransform\ntree TTGUI/TTGuiInspectorActions/itsSliderTransparencyMultiRectTransform\n";

    /// <summary>
    /// Group 1 is the single slider's " [off]" and group 3 the multi slider's: an active single
    /// slider gives "1", an inactive single with an active multi gives "2", both inactive give "0",
    /// one digit per ShowSelection in input order.
    /// </summary>
    static string ReadSelections(string theOutput)
    {
        string aCounts = "";
        foreach (Match aMatch in Regex.Matches(theOutput, @"\nitsSliderTransparencyRectTransform( \[off\])? .*\n(  .*\n)*itsSliderTransparencyMultiRectTransform( \[off\])? "))
        {
            aCounts += !aMatch.Groups[1].Success ? "1" : !aMatch.Groups[3].Success ? "2" : "0";
        }
        return aCounts;
    }

    [Fact]
    public void AStrokeIsALineWithItsMeshOnANewLayerAndAnEraserStrokeAnEraserLine()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The eraser button is held by its own down and up around a stroke with finger 1; key
            // e is pressed before the third stroke.
            string anOutput = aPlayer.Run(Start + Stroke(800, 500)
                + "down TTGUI/TTGuiInspectorActions/itsButtonErasor 960 864\n" + Stroke(800, 600, 1) + "up TTGUI/TTGuiInspectorActions/itsButtonErasor 960 864\n"
                + "key e\n" + Stroke(800, 700) + "tree TTSceneGraph\n");
            // the layer sits where the stroke began; its bounds come from the line's mesh
            Match aLayer = Regex.Match(anOutput, @"\n  layer_\w+ \(-7.41, -1.85, 4000\)\n    BoundsCenter \(([-0-9.]+), [-0-9.]+, [0-9.]+\)\n    recordingnode_\w+ .*\n      animationsnode_\w+ .*\n        line_\w+ .*\n        eraser_");
            // The whole output is the failure message, so a mismatch shows the tree.
            Assert.True(aLayer.Success, anOutput);
            // The captured BoundsCenter x must not print as 0.
            Assert.NotEqual("0", aLayer.Groups[1].Value);
            // the Erase action (key e) erases only while it is held: the stroke after it is a line
            Assert.Matches(@"\n        eraser_\S+ .*\n        line_", anOutput);
        }
    }

    [Fact]
    public void AnimationModeBakesTheLinesAndTheNextStrokeInPaintModeStartsANewLayer()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // a new layer left empty (key n) is removed at the next OK, without an error
            string anOutput = aPlayer.Run(TwoLayers + "tree TTSceneGraph\nkey n\nframes 3\ntap TTGUI/itsButtonOK\nframes 5\n");
            // Each pattern skips two lines, BoundsCenter and the recording node, and requires a
            // mesh_ under the animations node: the first layer at z 4000, the later one at
            // 3999.98.
            Assert.Matches(@"\n  layer_\w+ \(-7.41, -1.85, 4000\)\n.*\n.*\n      animationsnode_\w+ .*\n        mesh_\w+ ", anOutput);
            Assert.Matches(@"\n  layer_\w+ \(-30.56, -11.11, 3999.98\)\n.*\n.*\n      animationsnode_\w+ .*\n        mesh_\w+ ", anOutput);
            // the baked lines wait, inactive, in the nirvana
            Assert.Equal(2, Regex.Matches(anOutput, @"\n    line_\w+ \[off\]").Count);
            // Removing the empty layer must print neither message.
            Assert.DoesNotContain("Error:", anOutput);
            Assert.DoesNotContain("cannot find node", anOutput);
        }
    }

    [Fact]
    public void ACardTapTheBoxesOnTheLayerAreaAndInTheWorkspaceAndATapOnAStrokeSelectATapOnNothingDeselects()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Six ShowSelection blocks give one digit each: after a tap at 50 50 on the layer
            // area, a card tap, the box on the layer area, a tap at 1500 900 in the workspace, a
            // workspace box with the select button held for 70 frames, and a tap at 900 540.
            string anOutput = aPlayer.Run(TwoLayers
                + "tap TTGUI/TTGuiLayerArea 50 50\n" + ShowSelection
                + "tap " + FirstCard + "\nframes 3\n" + ShowSelection
                + BoxOnLayerArea + ShowSelection
                + "tap TTGUI/TTGuiWorkspace 1500 900\nframes 3\n" + ShowSelection
                + "down TTGUI/itsButtonSelectBig 960 540 0\ndown TTGUI/TTGuiWorkspace 250 250 1\nmove TTGUI/TTGuiWorkspace 600 400 1\nmove TTGUI/TTGuiWorkspace 1050 650 1\nframes 70\nup TTGUI/TTGuiWorkspace 1050 650 1\nup TTGUI/itsButtonSelectBig 960 540 0\nframes 3\n" + ShowSelection
                + "tap TTGUI/TTGuiWorkspace 900 540\nframes 3\n" + ShowSelection);
            // Against those steps: none, one node, two, none, two, one.
            Assert.Equal("012021", ReadSelections(anOutput));
        }
    }

    [Fact]
    public void TheSelectionMovesRotatesScalesAndFlipsAndTheViewPansAndZooms()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The drag moves finger 0 from (900, 540) to (1000, 640); the rotation moves fingers
            // at 800 and 1000 on y 540 to (900, 440) and (900, 640), turning their line from
            // horizontal to vertical; the scale moves fingers 200 apart to 700 and 1100, 400
            // apart, a factor of 2. With itsButtonTagtool held, one finger then pans and two
            // fingers zoom the same way.
            string anOutput = aPlayer.Run(Start + Stroke(800, 500) + "tap TTGUI/itsButtonOK\ntap " + FirstCard + "\n"
                + "down TTGUI/TTGuiWorkspace 900 540 0\nmove TTGUI/TTGuiWorkspace 950 540 0\nmove TTGUI/TTGuiWorkspace 1000 640 0\nup TTGUI/TTGuiWorkspace 1000 640 0\n" + "tree TTSceneGraph\n"
                + "down TTGUI/TTGuiWorkspace 800 540 0\ndown TTGUI/TTGuiWorkspace 1000 540 1\nmove TTGUI/TTGuiWorkspace 900 440 0\nmove TTGUI/TTGuiWorkspace 900 640 1\nup TTGUI/TTGuiWorkspace 900 640 1\nup TTGUI/TTGuiWorkspace 900 440 0\n" + "tree TTSceneGraph\n"
                + "down TTGUI/TTGuiWorkspace 800 540 0\ndown TTGUI/TTGuiWorkspace 1000 540 1\nmove TTGUI/TTGuiWorkspace 700 540 0\nmove TTGUI/TTGuiWorkspace 1100 540 1\nup TTGUI/TTGuiWorkspace 1100 540 1\nup TTGUI/TTGuiWorkspace 700 540 0\n" + "tree TTSceneGraph\n"
                + "tap TTGUI/TTGuiInspectorActions/itsButtonFlipNode\n" + "tree TTSceneGraph\n"
                + "down TTGUI/itsButtonTagtool 960 540 0\ndown TTGUI/TTGuiWorkspace 900 540 1\nmove TTGUI/TTGuiWorkspace 950 540 1\nmove TTGUI/TTGuiWorkspace 1000 540 1\nup TTGUI/TTGuiWorkspace 1000 540 1\n" + "tree TTCameraManager/itsCameraGraphics\n"
                + "down TTGUI/TTGuiWorkspace 800 540 2\ndown TTGUI/TTGuiWorkspace 1000 540 3\nmove TTGUI/TTGuiWorkspace 700 540 2\nmove TTGUI/TTGuiWorkspace 1100 540 3\nup TTGUI/TTGuiWorkspace 1100 540 3\nup TTGUI/TTGuiWorkspace 700 540 2\nup TTGUI/itsButtonTagtool 960 540 0\n" + "tree TTCameraManager/itsCameraGraphics\n");
            // The scene holds one layer, so each of the four scene dumps gives one position, in
            // input order; the camera dumps print no layer lines.
            string[] aPositions = Regex.Matches(anOutput, @"\n  layer_\w+ (\([^)]*\))[^\n]*\n").Select(theMatch => theMatch.Groups[1].Value).ToArray();
            // moved by the finger's way, turned a quarter about the first finger, doubled, mirrored about the cursor
            Assert.Equal(new[] { "(-2.78, 2.78, 4000)", "(-5.56, 0, 4000)", "(-8.33, 0, 4000)" }, aPositions.Take(3));
            // The flip keeps x and z; y is only checked to begin with 2.
            Assert.Matches(@"^\(-8.33, 2[0-9.]+, 4000\)$", aPositions[3]);
            // The camera's x after the pan, -4.63, must be printed before its x after the zoom,
            // -5.99.
            Assert.Matches(@"\nitsCameraGraphics \(-4.63, 0, 0\)[^\n]*\n(.*\n)*itsCameraGraphics \(-5.99, 0, 0\)", anOutput);
        }
    }

    [Fact]
    public void TheSelectionGroupsUngroupsAndTheDeletedGroupTakesItsLayersAndCards()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Splitting at each scene graph's root line and dropping the text before the first
            // leaves one piece per dump; the card container's tree, printed last, falls into the
            // third piece.
            string[] aScreens = aPlayer.Run(TwoLayers + BoxOnLayerArea
                + "tap TTGUI/TTGuiInspectorActions/itsButtonGroupNodeds\nframes 3\ntree TTSceneGraph\n"
                + "tap TTGUI/TTGuiInspectorActions/itsButtonUngroupNodes\nframes 3\ntree TTSceneGraph\n"
                + BoxOnLayerArea + "tap TTGUI/TTGuiInspectorActions/itsButtonGroupNodeds\nframes 3\ntap TTGUI/TTGuiInspectorActions/itsButtonDeleteNode\nframes 3\ntree TTSceneGraph\ntree TTGUI/TTGuiLayerArea/itsLayerCardContainer\n")
                .Split("\nTTSceneGraph (").Skip(1).ToArray();
            // Three dumps: after grouping, after ungrouping, after grouping again and deleting.
            Assert.Equal(3, aScreens.Length);
            // Grouped: an empty_ node at the top with both layer_ nodes eight spaces deep below
            // it.
            Assert.Matches(@"\n  empty_\w+ \(.*\)\n(    .*\n)*        layer_\w+ .*\n(    .*\n)*        layer_\w+ ", aScreens[0]);
            // Ungrouped: both layers are top-level again and the group node is gone.
            Assert.Equal(2, Regex.Matches(aScreens[1], @"\n  layer_\w+ ").Count);
            Assert.DoesNotContain("empty_", aScreens[1]);
            // After the delete, neither a layer nor a card is left.
            Assert.DoesNotContain("layer_", aScreens[2]);
            Assert.DoesNotContain("itsLayerCardUITemplate(Clone)", aScreens[2]);
        }
    }

    [Fact]
    public void DraggingOnTheLayerAreaPutsTheSelectedLayerBehindTheOther()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The tapped card's layer is dragged upward on the layer area, from y 540 to 200.
            string anOutput = aPlayer.Run(TwoLayers + "tap " + FirstCard + "\n"
                + "down TTGUI/TTGuiLayerArea 50 540\nmove TTGUI/TTGuiLayerArea 50 300\nmove TTGUI/TTGuiLayerArea 50 200\nup TTGUI/TTGuiLayerArea 50 200\nframes 3\ntree TTSceneGraph\n");
            // the first layer was in front (z 4000, then 3999.98); now it is behind
            Assert.Matches(@"\n  layer_\w+ \(-7.41, -1.85, 3999.98\)\n", anOutput);
            Assert.Matches(@"\n  layer_\w+ \(-30.56, -11.11, 4000\)\n", anOutput);
        }
    }

    [Fact]
    public void TheCommandLineOpensTheViewportsAndStartsFullscreen()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run("frames 10\ntree TTGUI/TTGuiLayerArea/itsLayerCardContainer\ntree TTGUI/TTGuiMenuManager/itsPanelMenuWelcome\n", "-v", "-f");
            // the viewport has its card; fullscreen, without the welcome menu
            Assert.Contains("\n  itsLayerCardUITemplate(Clone) ", anOutput);
            Assert.Contains("\nitsPanelMenuWelcome [off]", anOutput);
        }
    }
}

// Jobs whose result the tree does not show, or whose opener no button reaches: the player in this process,
// and the test's own look at the scene.
[Collection("in-process")]
public class SceneInProcessTests
{
    // a component of the scene's object at thePath, of Tagtool's type theType
    static object GetComponent(IsolatedPlayer thePlayer, string thePath, string theType)
    {
        // Player.Program.Find gives the object at thePath; theType is looked up in every assembly
        // of that object's load context, and First throws when none defines it.
        object aGameObject = thePlayer.Call("Player.Program", "Find", thePath);
        Type aType = AssemblyLoadContext.GetLoadContext(aGameObject.GetType().Assembly).Assemblies.Select(theAssembly => theAssembly.GetType(theType)).First(theFound => theFound != null);
        // GetComponent(Type) is chosen by its parameter list and invoked by reflection.
        return aGameObject.GetType().GetMethod("GetComponent", new[] { typeof(Type) }).Invoke(aGameObject, new object[] { aType });
    }

    /// <summary>
    /// Each case takes a port and the next one for discovery, so the four ports differ: 47961 and
    /// 47962, 47963 and 47964.
    /// </summary>
    [Theory]
    [InlineData(47961, new string[0], "Joined session")]
    [InlineData(47963, new[] { "Stage" }, "Sent C2S_ClientConnect: Stage,")]
    public void TheCommandLineHostsWithOrWithoutANameOncePaid(int thePort, string[] theName, string theExpected)
    {
        // -h without a name: the host name argument is the boxed false
        string[] anArgs = new[] { "--port", thePort.ToString(), "--discovery-port", (thePort + 1).ToString(), "-h" }.Concat(theName).ToArray();
        using (IsolatedPlayer aPlayer = new IsolatedPlayer(anArgs))
        {
            aPlayer.Run("frames 10");
            // The purchase completes through the store's test call after ten frames of running.
            aPlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version");
            string anOutput = aPlayer.Run("frames 330");
            // the host's own client connects in real time, on threads of its own
            for (int i = 0; i < 300 && !anOutput.Contains(theExpected); i++)
            {
                System.Threading.Thread.Sleep(10);
                anOutput += aPlayer.Run("frames 1");
            }
            Assert.Contains(theExpected, anOutput);
            // Neither case may print InvalidCast anywhere.
            Assert.DoesNotContain("InvalidCast", anOutput);
            aPlayer.Run("quit");
        }
    }

    /// <summary>
    /// Finds the method by name and by the runtime types of theArgs, public or not, on the
    /// instance; a null argument throws at GetType, so every argument must be non-null.
    /// </summary>
    public static object Invoke(object theObject, string theMethod, params object[] theArgs)
    {
        return theObject.GetType().GetMethod(theMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, theArgs.Select(theArg => theArg.GetType()).ToArray(), null).Invoke(theObject, theArgs);
    }

    /// <summary>
    /// Indexes the root layers in the order GetSceneGraphRootLayers lists them; an index past the
    /// end throws.
    /// </summary>
    public static object GetLayer(IsolatedPlayer thePlayer, int theIndex)
    {
        object aSceneGraph = GetComponent(thePlayer, "TTSceneGraph", "TTSceneGraph");
        return ((IList)Invoke(aSceneGraph, "GetSceneGraphRootLayers"))[theIndex];
    }

    [Fact]
    public void TheTransparencySliderSetsTheLayersAlphaAndTheRewindSliderHidesItsLastPoints()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // The first card selects a layer, then its transparency slider is dragged from x 1800
            // to 480.
            aPlayer.Run(SceneTests.TwoLayers + "tap TTGUI/TTGuiLayerArea/itsLayerCardContainer/itsLayerCardUITemplate(Clone)\n"
                + "down TTGUI/TTGuiInspectorActions/itsSliderTransparency 1800 540\nmove TTGUI/TTGuiInspectorActions/itsSliderTransparency 1200 540\nmove TTGUI/TTGuiInspectorActions/itsSliderTransparency 480 540\nup TTGUI/TTGuiInspectorActions/itsSliderTransparency 480 540\nframes 3");
            // That layer's alpha lands between 0.2 and 0.4 while the other layer's stays 1.
            Assert.InRange((float)Invoke(GetLayer(aPlayer, 0), "GetAlphaGlobal"), 0.2f, 0.4f);
            Assert.Equal(1f, (float)Invoke(GetLayer(aPlayer, 1), "GetAlphaGlobal"));

            // The paint button and a stroke with six moves make a third root layer.
            aPlayer.Run("tap TTGUI/TTGuiLayerArea/itsButtonLagacyPaint\ndown TTGUI/TTGuiWorkspace 600 500\nmove TTGUI/TTGuiWorkspace 700 520\nmove TTGUI/TTGuiWorkspace 800 540\nmove TTGUI/TTGuiWorkspace 900 560\n"
                + "move TTGUI/TTGuiWorkspace 1000 580\nmove TTGUI/TTGuiWorkspace 1100 600\nmove TTGUI/TTGuiWorkspace 1200 620\nup TTGUI/TTGuiWorkspace 1200 620\nframes 3");
            // The layer object is kept so its point count can be read again after the rewind.
            object aLayer = GetLayer(aPlayer, 2);
            int aPoints = (int)Invoke(aLayer, "GetNumberOfVisiblePoints");
            aPlayer.Run("down TTGUI/TTGuiInspectorActions/itsSliderRewind 1900 540\nmove TTGUI/TTGuiInspectorActions/itsSliderRewind 1400 540\nmove TTGUI/TTGuiInspectorActions/itsSliderRewind 960 540\nup TTGUI/TTGuiInspectorActions/itsSliderRewind 960 540\nframes 3");
            // The rewind, dragged from 1900 to 960, must hide some points but not all: the count
            // stays between 1 and one less than before.
            Assert.InRange((int)Invoke(aLayer, "GetNumberOfVisiblePoints"), 1, aPoints - 1);
        }
    }

    [Fact]
    public void ThePictureFromTheGalleryOrTheCameraIsAnImageOnANewLayerAndACancelledOneNothing()
    {
        // A unique temp file, deleted in finally even when an assertion fails.
        string aFile = Path.Combine(Path.GetTempPath(), "tagtool-test-" + Guid.NewGuid().ToString("N") + ".png");
        // a 1x1 red PNG
        File.WriteAllBytes(aFile, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
        try
        {
            const string anImport = "tap TTGUI/itsButtonImport\ntap TTGUI/TTGuiMenuManager/itsPanelMenuImport/";
            // With --gallery, both the imported picture and the photo give an image layer, so two
            // image_ nodes are counted.
            using (IsolatedPlayer aPlayer = new IsolatedPlayer("--gallery", aFile))
            {
                string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n" + anImport + "itsButtonImportPicture\nframes 3\n"
                    + anImport + "itsButtonTakePhoto\nframes 3\ntree TTSceneGraph");
                Assert.Equal(2, Regex.Matches(anOutput, @"\n  layer_\w+ .*\n(    .*\n)*        image_\w+ ").Count);
                // the picture shows: its layer is opaque, as a new layer is
                Assert.Equal(1f, (float)Invoke(GetLayer(aPlayer, 0), "GetAlphaGlobal"));
            }
            // Without --gallery, the chooser reports cancellation and no image node appears.
            using (IsolatedPlayer aPlayer = new IsolatedPlayer())
            {
                string anOutput = aPlayer.Run("frames 10\ntap TTGUI/TTGuiMenuManager/itsPanelMenuWelcome/itsButtonClose\n" + anImport + "itsButtonImportPicture\nframes 3\ntree TTSceneGraph");
                Assert.Contains("image chooser cancelled", anOutput);
                Assert.DoesNotContain("image_", anOutput);
            }
        }
        finally
        {
            File.Delete(aFile);
        }
    }

    [Fact]
    public void ADeletedGroupsLayersLeaveTheDataStore()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run(SceneTests.TwoLayers);
            // The IDs are read before the delete, while both layers still exist.
            object[] aLayerIDs = { Invoke(GetLayer(aPlayer, 0), "GetID"), Invoke(GetLayer(aPlayer, 1), "GetID") };
            aPlayer.Run(SceneTests.BoxOnLayerArea + "tap TTGUI/TTGuiInspectorActions/itsButtonGroupNodeds\nframes 3\ntap TTGUI/TTGuiInspectorActions/itsButtonDeleteNode\nframes 3");
            object aDataStore = GetComponent(aPlayer, "TTDataStore", "TTDataStore");
            // GetNode must answer null for both IDs.
            Assert.All(aLayerIDs, theID => Assert.Null(Invoke(aDataStore, "GetNode", theID)));
        }
    }

    [Fact]
    public void UngroupingWithNoGroupSelectedLeavesTheLayers()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run(SceneTests.TwoLayers);
            // Calls the ungroup method directly on TTGUI's TTData component, with only the layers
            // TwoLayers made and no group node among them.
            Invoke(GetComponent(aPlayer, "TTGUI", "TTData"), "UnGroupSelectedLayers");
            string anOutput = aPlayer.Run("frames 3\ntree TTSceneGraph");
            Assert.Equal(2, Regex.Matches(anOutput, @"\n  layer_\w+ ").Count);
        }
    }
}
