/*
 * Each test feeds a player a script of touches, taps, frame steps and "tree TTSceneGraph" dumps,
 * then checks the returned text with regular expressions. Scripts are built by joining constants
 * such as itsSelectedStroke and itsRecordFreeHand, so each later part relies on the state the
 * earlier parts leave. GetAnimationPositions returns the coordinates of the animation nodes in
 * output order, so with one animation per dump, index n is the n-th dump, and a dump without one
 * shortens the list. AnimationProTests reuses both and completes a purchase between two Run calls
 * on one IsolatedPlayer.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// C1-C3: recording, playing and editing the animations of the selection, as a user does it.
public class AnimationTests
{
    // a stroke on a new layer, animation mode, the layer's card tapped; a finger held in the workspace
    // (finger 1) keeps the selection active while the record button (finger 5, with 6 for a linear
    // recording) is held
    public const string itsSelectedStroke =
        "frames 10\n" +
        "down TTGuiWorkspaceDraw 500 500\nframes 2\nmove TTGuiWorkspaceDraw 550 520\nframes 2\n" +
        "move TTGuiWorkspaceDraw 600 560\nframes 2\nup TTGuiWorkspaceDraw 600 560\nframes 5\n" +
        "tap TTGUI/itsButtonOK\nframes 5\n" +
        "tap TTGUI/TTGuiLayerArea/itsLayerCardContainer/itsLayerCardUITemplate(Clone)\nframes 5\n";

    /// <summary>
    /// Finger 5 holds the record button and finger 1 the selection, then finger 0 drags through
    /// four points; the drag and selection fingers are lifted before the record button, so the
    /// whole path is made while recording is held.
    /// </summary>
    public const string itsRecordFreeHand =
        "down TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 100 100 5\nframes 2\n" +
        "down TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2\n" +
        "down TTGuiWorkspaceTransform 900 500 0\nframes 2\n" +
        "move TTGuiWorkspaceTransform 950 500 0\nframes 3\nmove TTGuiWorkspaceTransform 1000 550 0\nframes 3\n" +
        "move TTGuiWorkspaceTransform 1050 600 0\nframes 3\nmove TTGuiWorkspaceTransform 1000 650 0\nframes 3\n" +
        "up TTGuiWorkspaceTransform 1000 650 0\nup TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2\n" +
        "up TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 100 100 5\nframes 2\n";

    // the positions of the animation nodes of the scene, one a tree
    public static List<string> GetAnimationPositions(string theOutput)
    {
        List<string> aPositions = new List<string>();
        // The pattern needs an indented line with "animation_", hex digits, a space and a
        // parenthesis, so "animationsnode_" lines never match; for "      animation_3f (12.5, 3,
        // 0)" the captured group is "12.5, 3, 0".
        foreach (Match aMatch in Regex.Matches(theOutput, @"\n\s+animation_[0-9a-f]+ \(([^)]*)\)"))
        {
            aPositions.Add(aMatch.Groups[1].Value);
        }
        return aPositions;
    }

    [Fact]
    public void AFreeHandRecordingOfTheSelectionPlaysBackFrameByFrame()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The two dumps are ten frames apart with no input between them, so their positions
            // can only differ if the recording plays back on its own.
            string anOutput = aPlayer.Run(itsSelectedStroke + itsRecordFreeHand + "tree TTSceneGraph\nframes 10\ntree TTSceneGraph\n");
            // the animation sits between the layer's recording node and its animations node
            Assert.Matches(@"\n    recordingnode_[0-9a-f]+ .*\n      animation_[0-9a-f]+ .*\n        animationsnode_[0-9a-f]+ .*\n          mesh_", anOutput);
            List<string> aPositions = GetAnimationPositions(anOutput);
            // One animation node in each of the two dumps.
            Assert.Equal(2, aPositions.Count);
            Assert.NotEqual(aPositions[0], aPositions[1]);
        }
    }

    [Fact]
    public void ATwoFingerRecordingWithAHorizontalDragMovesTheSelectionAlongALine()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Fingers 5 and 6 together on the record button choose the linear recording; the drag
            // on TTGuiWorkspace keeps y at 500 while x goes from 900 to 1000.
            string anOutput = aPlayer.Run(itsSelectedStroke +
                "down TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 100 100 5\n" +
                "down TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 120 100 6\nframes 2\n" +
                "down TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2\n" +
                "down TTGuiWorkspace 900 500 0\nframes 2\nmove TTGuiWorkspace 950 500 0\nframes 3\n" +
                "move TTGuiWorkspace 1000 500 0\nframes 3\nup TTGuiWorkspace 1000 500 0\nup TTGuiWorkspaceSelectionFinal 900 500 1\nframes 2\n" +
                "up TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 120 100 6\n" +
                "up TTGUI/TTGuiInspectorAnimations/itsButtonRecordAnimation 100 100 5\nframes 2\n" +
                "tree TTSceneGraph\nframes 5\ntree TTSceneGraph\n");
            List<string> aPositions = GetAnimationPositions(anOutput);
            Assert.Equal(2, aPositions.Count);
            // Split keeps the coordinates as printed, so between the dumps five frames apart x
            // must change while y stays the same text.
            string[] aFirst = aPositions[0].Split(", ");
            string[] aSecond = aPositions[1].Split(", ");
            Assert.NotEqual(aFirst[0], aSecond[0]);
            Assert.Equal(aFirst[1], aSecond[1]);
        }
    }

    [Fact]
    public void PauseHoldsTheAnimationScrubbingMovesItPlayResumesItAndDeleteRemovesIt()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // Five dumps: after pausing, ten frames later, after a leftward drag across the
            // animations inspector, ten frames after tapping play again, and after delete; the
            // last has no animation node, so only four positions are found.
            string anOutput = aPlayer.Run(itsSelectedStroke + itsRecordFreeHand +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 1\ntree TTSceneGraph\nframes 10\ntree TTSceneGraph\n" +
                "down TTGUI/TTGuiInspectorAnimations 900 500 0\nframes 1\nmove TTGUI/TTGuiInspectorAnimations 800 500 0\nframes 1\n" +
                "move TTGUI/TTGuiInspectorAnimations 700 500 0\nframes 1\nup TTGUI/TTGuiInspectorAnimations 700 500 0\nframes 1\ntree TTSceneGraph\n" +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 10\ntree TTSceneGraph\n" +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonDeleteAnimation\nframes 2\ntree TTSceneGraph\n");
            List<string> aPositions = GetAnimationPositions(anOutput);
            Assert.Equal(4, aPositions.Count);
            // Indices 0 and 1 are the two paused dumps, 2 follows the scrub and 3 the resumed
            // play.
            Assert.Equal(aPositions[0], aPositions[1]);
            Assert.NotEqual(aPositions[1], aPositions[2]);
            Assert.NotEqual(aPositions[2], aPositions[3]);
            // Only the last dump is matched, and the pattern is anchored at its end: the recording
            // node's child is now the animations node, with one line left after the mesh line.
            Assert.Matches(@"\n    recordingnode_[0-9a-f]+ .*\n      animationsnode_[0-9a-f]+ .*\n        mesh_[^\n]*\n[^\n]*\n?$", anOutput.Substring(anOutput.LastIndexOf("TTSceneGraph (")));
        }
    }

    [Fact]
    public void UngroupingAnAnimatedGroupClearsItsAnimationAndLeavesTheLayersWhereItShowedThem()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            // The layers are grouped before the free-hand recording, so the animation is the
            // group's; it is paused before the first dump, and the second dump comes after
            // ungrouping.
            string anOutput = aPlayer.Run(SceneTests.TwoLayers + SceneTests.BoxOnLayerArea + "tap TTGUI/TTGuiInspectorActions/itsButtonGroupNodeds\nframes 3\n" + itsRecordFreeHand +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 1\ntree TTSceneGraph\n" +
                "tap TTGUI/TTGuiInspectorActions/itsButtonUngroupNodes\nframes 3\ntree TTSceneGraph\n");
            // Splitting on the dump heading gives the text before the first dump and then one
            // entry per dump, hence three.
            string[] aScreens = anOutput.Split("\nTTSceneGraph (");
            Assert.Equal(3, aScreens.Length);
            // Before ungrouping, the group shows as an empty_ node at the top indent, with a
            // recording node one level below it and the animation below that.
            Assert.Matches(@"\n  empty_\w+ .*\n.*\n    recordingnode_\w+ .*\n      animation_\w+ ", aScreens[1]);
            Assert.DoesNotContain("empty_", aScreens[2]);
            Assert.DoesNotContain("animation_", aScreens[2]);
            // the animation deleted as a group's keeps the layers where its paused frame had them
            foreach (Match aLayer in Regex.Matches(aScreens[1], @"\n          (layer_\w+ \([-0-9.]+, [-0-9.]+),"))
            {
                // The capture is a layer name with its first two coordinates as printed inside the
                // group, ten spaces in; after ungrouping the same text must appear at the top
                // indent followed by a comma, so x and y match exactly.
                Assert.Contains("\n  " + aLayer.Groups[1].Value + ",", aScreens[2]);
            }
            // Exactly two layers remain at the top level.
            Assert.Equal(2, Regex.Matches(aScreens[2], @"\n  layer_").Count);
        }
    }
}

/// <summary>
/// xUnit runs the test classes of one named collection one after another, never side by side.
/// </summary>
[Collection("in-process")]
public class AnimationProTests
{
    /// <summary>
    /// Fingers 0, 1 and 2 each move 100 pixels left in one step on the animations inspector,
    /// followed by one dump.
    /// </summary>
    const string itsThreeFingerDrag =
        "down TTGUI/TTGuiInspectorAnimations 900 500 0\ndown TTGUI/TTGuiInspectorAnimations 950 500 1\ndown TTGUI/TTGuiInspectorAnimations 1000 500 2\nframes 1\n" +
        "move TTGUI/TTGuiInspectorAnimations 800 500 0\nmove TTGUI/TTGuiInspectorAnimations 850 500 1\nmove TTGUI/TTGuiInspectorAnimations 900 500 2\nframes 1\n" +
        "up TTGUI/TTGuiInspectorAnimations 800 500 0\nup TTGUI/TTGuiInspectorAnimations 850 500 1\nup TTGUI/TTGuiInspectorAnimations 900 500 2\nframes 1\ntree TTSceneGraph\n";

    // the distance an animation node moved between two screens, one number a layer
    static List<float> GetShifts(List<string> thePositions, int theFrom, int theTo)
    {
        // For the two animation nodes of each dump, the straight-line distance in x and y between
        // the dump at theFrom and the one at theTo: from (10, 0) to (13, 4) gives 5. The indices
        // take exactly two animation nodes per dump, in the same order each time.
        List<float> aShifts = new List<float>();
        for (int i = 0; i < 2; i++)
        {
            float[] aFrom = System.Array.ConvertAll(thePositions[theFrom + i].Split(", "), theValue => float.Parse(theValue, System.Globalization.CultureInfo.InvariantCulture));
            float[] aTo = System.Array.ConvertAll(thePositions[theTo + i].Split(", "), theValue => float.Parse(theValue, System.Globalization.CultureInfo.InvariantCulture));
            aShifts.Add(System.MathF.Sqrt((aTo[0] - aFrom[0]) * (aTo[0] - aFrom[0]) + (aTo[1] - aFrom[1]) * (aTo[1] - aFrom[1])));
        }
        return aShifts;
    }

    [Fact]
    public void ThreeFingersSpreadTheOffsetsOfTheSelectedLayersOnlyWithPro()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            // The first Run gives two dumps of two nodes each: one after pausing and one after the
            // drag without Pro.
            string anOutput = aPlayer.Run(SceneTests.TwoLayers + SceneTests.BoxOnLayerArea + AnimationTests.itsRecordFreeHand +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 1\ntree TTSceneGraph\n" + itsThreeFingerDrag);
            // Pro is bought in between the two Run calls on the same player.
            aPlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version");
            anOutput += aPlayer.Run(itsThreeFingerDrag);
            List<string> aPositions = AnimationTests.GetAnimationPositions(anOutput);
            // Three dumps of two animation nodes each.
            Assert.Equal(6, aPositions.Count);
            // without Pro the drag leaves both; with it the first moves on its way further than the second
            Assert.Equal(aPositions.GetRange(0, 2), aPositions.GetRange(2, 2));
            // Shifts from the dump after the drag without Pro to the dump after the drag with it.
            List<float> aShifts = GetShifts(aPositions, 2, 4);
            // Both nodes must move, and by different amounts; the positions become the failure
            // message.
            Assert.True(aShifts[0] > 0 && aShifts[1] > 0 && aShifts[0] != aShifts[1], string.Join("; ", aPositions));
        }
    }
}
