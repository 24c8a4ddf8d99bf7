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
            string anOutput = aPlayer.Run(itsSelectedStroke + itsRecordFreeHand + "tree TTSceneGraph\nframes 10\ntree TTSceneGraph\n");
            // the animation sits between the layer's recording node and its animations node
            Assert.Matches(@"\n    recordingnode_[0-9a-f]+ .*\n      animation_[0-9a-f]+ .*\n        animationsnode_[0-9a-f]+ .*\n          mesh_", anOutput);
            List<string> aPositions = GetAnimationPositions(anOutput);
            Assert.Equal(2, aPositions.Count);
            Assert.NotEqual(aPositions[0], aPositions[1]);
        }
    }

    [Fact]
    public void ATwoFingerRecordingWithAHorizontalDragMovesTheSelectionAlongALine()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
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
            string[] aFirst = aPositions[0].Split(", ");
            string[] aSecond = aPositions[1].Split(", ");
            Assert.NotEqual(aFirst[0], aSecond[0]);
            Assert.Equal(aFirst[1], aSecond[1]);
        }
    }

    [Fact]
    public void PauseHoldsTheAnimationScrubbingMovesItAndDeleteRemovesIt()
    {
        using (PlayerRun aPlayer = new PlayerRun())
        {
            string anOutput = aPlayer.Run(itsSelectedStroke + itsRecordFreeHand +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonPlayPause\nframes 1\ntree TTSceneGraph\nframes 10\ntree TTSceneGraph\n" +
                "down TTGUI/TTGuiInspectorAnimations 900 500 0\nframes 1\nmove TTGUI/TTGuiInspectorAnimations 800 500 0\nframes 1\n" +
                "move TTGUI/TTGuiInspectorAnimations 700 500 0\nframes 1\nup TTGUI/TTGuiInspectorAnimations 700 500 0\nframes 1\ntree TTSceneGraph\n" +
                "tap TTGUI/TTGuiInspectorAnimations/itsButtonDeleteAnimation\nframes 2\ntree TTSceneGraph\n");
            List<string> aPositions = GetAnimationPositions(anOutput);
            Assert.Equal(3, aPositions.Count);
            Assert.Equal(aPositions[0], aPositions[1]);
            Assert.NotEqual(aPositions[1], aPositions[2]);
            Assert.Matches(@"\n    recordingnode_[0-9a-f]+ .*\n      animationsnode_[0-9a-f]+ .*\n        mesh_[^\n]*\n[^\n]*\n?$", anOutput.Substring(anOutput.LastIndexOf("TTSceneGraph (")));
        }
    }
}
