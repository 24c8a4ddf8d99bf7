/*
 * Builds the objects under test directly in this process and checks them through their public
 * calls. StandIn.Reset clears the scene state before each test that makes GameObjects, and
 * StandIn.RunFrame or RunFrames advances frames so that coroutines and destruction take effect.
 * The KGFAccessor registry, the GetText translations and PlayerPrefs are static, so each test
 * clears what it reads first, and the shared collection keeps these tests from running alongside
 * the other in-process ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KGF.Network;
using UnityEngine;
using Xunit;

// The project's own code on the Unity stand-in, in this process: the KGF framework, the settings, the
// scene graph's transforms, the file reader and the draw commands' bytes.
[Collection("in-process")]
public class FoundationTests
{
    [Fact]
    public void ANodeUnderAMovedScaledAndTurnedParentReportsItsWorldPosition()
    {
        StandIn.Reset();
        TTUniverse aUniverse = new GameObject("universe").AddComponent<TTUniverse>();
        TTSceneGraphNode aParent = new TTSceneGraphNode(Guid.NewGuid(), false, "parent", false, null, aUniverse);
        TTSceneGraphNode aChild = new TTSceneGraphNode(Guid.NewGuid(), false, "child", false, null, aUniverse);
        aChild.SetParent(aParent);
        aParent.SetPositionGlobal(new Vector2(10, 5));
        aParent.SetScaleLocal(2);
        aParent.SetRotationGlobal(Quaternion.Euler(0, 0, 90));
        // Worked through: the child's local (1, -1) scaled by 2 is (2, -2), turned 90° about z it
        // is (2, 2), and moved by the parent's (10, 5) it is (12, 7).
        aChild.SetPositionLocal(new Vector2(1, -1));

        Vector2 aPosition = aChild.GetPositionGlobal();
        Assert.Equal(12f, aPosition.x, 3);
        Assert.Equal(7f, aPosition.y, 3);
        // The child's own scale is left as it was, so its world scale is the parent's 2.
        Assert.Equal(2f, aChild.GetScaleGlobal(), 3);
    }

    [Fact]
    public void AFileReaderReadsAFileInItsCoroutine()
    {
        StandIn.Reset();
        string aPath = Path.GetTempFileName();
        File.WriteAllText(aPath, "3.0.0;300");
        TTFileReader aReader = new GameObject("reader").AddComponent<TTFileReader>();
        string aContent = null;
        // The handler keeps the content and ignores the path.
        aReader.EventFinishedReadingFile += (theContent, thePath) => aContent = theContent;

        aReader.ReadFileContent("file://" + aPath);
        // Reading happens in a coroutine, so the content arrives only once frames run; two are run
        // here.
        StandIn.RunFrames(2);

        Assert.Equal("3.0.0;300", aContent);
        File.Delete(aPath);
    }

    [Fact]
    public void TheRegistryFindsWhatWokeAndForgetsWhatWasDestroyed()
    {
        StandIn.Reset();
        GameObject aGameObject = new GameObject("universe");
        // Deactivated before the component is added, so the universe has not woken and is not
        // registered yet.
        aGameObject.SetActive(false);
        TTUniverse aUniverse = aGameObject.AddComponent<TTUniverse>();
        Assert.Null(KGFAccessor.GetObject<TTUniverse>());

        // Activating wakes it, and it is then found both under its own type and among the
        // KGFObjects.
        aGameObject.SetActive(true);
        Assert.Same(aUniverse, KGFAccessor.GetObject<TTUniverse>());
        Assert.Contains(aUniverse, KGFAccessor.GetObjects<KGFObject>());

        UnityEngine.Object.Destroy(aGameObject);
        // Destroy takes effect at the end of a frame, so a frame is run before the registry is
        // asked again.
        StandIn.RunFrame();
        Assert.Null(KGFAccessor.GetObject<TTUniverse>());
    }

    [Fact]
    public void ColoursGoToHslAndBack()
    {
        // The colour's r, g, b carry hue, saturation and lightness: hue 1/3 is green, and
        // lightness 0.25 at full saturation gives a chroma of 0.5 and an offset of 0, so the green
        // channel is 0.5 and red and blue are 0.
        Color aGreen = KGFUtility.HSL_to_RGB(new Color(1f / 3f, 1, 0.25f, 1));
        Assert.Equal(0f, aGreen.r, 4);
        Assert.Equal(0.5f, aGreen.g, 4);
        Assert.Equal(0f, aGreen.b, 4);
        // A half-transparent colour, a saturated one and a grey with no saturation each come back
        // to the same channels and alpha within four decimals.
        foreach (Color aColor in new[] { new Color(0.2f, 0.6f, 0.9f, 0.5f), new Color(0.9f, 0.1f, 0.3f, 1), new Color(0.4f, 0.4f, 0.4f, 1) })
        {
            Color aBack = KGFUtility.HSL_to_RGB(KGFUtility.RGB_to_HSL(aColor));
            Assert.Equal(aColor.r, aBack.r, 4);
            Assert.Equal(aColor.g, aBack.g, 4);
            Assert.Equal(aColor.b, aBack.b, 4);
            Assert.Equal(aColor.a, aBack.a, 4);
        }
    }

    [Fact]
    public void GetTextReadsAPoTextAndAnswersAnUnknownKeyWithTheKey()
    {
        // The translations are static, so they are cleared before and after to keep other tests
        // from seeing them.
        KGF.GetText.Clear();
        // A .po text with the header entry (empty msgid), a comment, "Join" whose msgstr continues
        // on the next quoted line, and "Custom" whose msgstr is empty.
        KGF.GetText.ReadTranslations("msgid \"\"\nmsgstr \"\"\n\"Language: de\\n\"\n\n# a comment\nmsgid \"Join\"\nmsgstr \"Verbinde \"\n\"dich\"\n\nmsgid \"Custom\"\nmsgstr \"\"\n");

        // Continued lines are joined: "Verbinde " followed by "dich".
        Assert.Equal("Verbinde dich", KGF.GetText.GetTranslation("Join"));
        // An empty msgstr answers with the key itself, as an unknown key does.
        Assert.Equal("Custom", KGF.GetText.GetTranslation("Custom"));
        Assert.Equal("Unknown key", KGF.GetText.GetTranslation("Unknown key"));
        KGF.GetText.Clear();
        // After Clear, a key that was translated comes back unchanged.
        Assert.Equal("Join", KGF.GetText.GetTranslation("Join"));
    }

    [Fact]
    public void ASettingIsKeptUnderItsNameAndReadBack()
    {
        StandIn.Reset();
        // PlayerPrefs is shared, so it is emptied first.
        PlayerPrefs.DeleteAll();
        TTGlobals.SetSetting(TTSetting.LeftHanded, true);
        // A true bool setting is stored as the int 1 under the enum member's name.
        Assert.Equal(1, PlayerPrefs.GetInt("LeftHanded", 0));
        Assert.True(TTGlobals.GetSettingLeftHanded());
        TTGlobals.SetSetting(TTSetting.LeftHanded, false);
        // The stored 0 is read as false although 1 is passed as the second argument.
        Assert.False(TTGlobals.GetSetting(TTSetting.LeftHanded, 1));
    }

    [Fact]
    public void DrawCommandsComeBackFromTheirBytesThroughFileAndNetworkConverters()
    {
        Guid aLayer = Guid.NewGuid();
        Guid aLine = Guid.NewGuid();
        TTDrawCommandNodeCreateLayer aCreate = new TTDrawCommandNodeCreateLayer();
        aCreate.Init(aLayer, Guid.NewGuid(), Guid.NewGuid(), false, false, new Vector3(1, 2, 3), 1.5f, Quaternion.Euler(0, 0, 30), 0.25f, 1, 1);
        TTDrawCommandLineInit anInit = new TTDrawCommandLineInit();
        anInit.Init(aLine, aLayer, TTData.eBrush.eEraser, new Color(0.1f, 0.2f, 0.3f, 1), 0.05f, true);
        TTDrawCommandLineAddPoint aPoint = new TTDrawCommandLineAddPoint();
        aPoint.Init(aLine, new Vector2(4, 5), 0.5f, Color.white, 1.25f, false);
        TTDrawCommandLineFinish aFinish = new TTDrawCommandLineFinish();
        aFinish.Init(aLine);
        TTDrawCommandAnimationDelete aDelete = new TTDrawCommandAnimationDelete(true);
        aDelete.Init(aLayer);
        List<TTDrawCommandBase> aCommands = new List<TTDrawCommandBase> { aCreate, anInit, aPoint, aFinish, aDelete };

        // All five commands go into one buffer and are read back as a list.
        byte[] aBytes = TTDrawCommandBase.CommandsToBytes(aCommands, new FileDataConverter());
        List<TTDrawCommandBase> aRead = TTDrawCommandBase.BytesToCommands(new FileDataConverter(aBytes));
        // Writing the read commands again gives the same bytes as the first write.
        Assert.Equal(aBytes, TTDrawCommandBase.CommandsToBytes(aRead, new FileDataConverter()));
        // The line commands report the line's ID; the layer and delete commands report the
        // layer's.
        Assert.Equal(new[] { aLayer, aLine, aLine, aLine, aLayer }, aRead.ConvertAll(theCommand => theCommand.GetNodeID()));
        // IsGroup, set through the constructor, survives the round trip.
        Assert.True(((TTDrawCommandAnimationDelete)aRead[4]).IsGroup);

        // The line init alone, through NetworkDataConverter, with true passed both when writing
        // and when decoding.
        byte[] aNetworkBytes = anInit.GetBytes(new NetworkDataConverter(), true);
        TTDrawCommandLineInit aReceived = TTDrawCommandLineInit.Decode(new NetworkDataConverter(aNetworkBytes), true);
        Assert.Equal(aNetworkBytes, aReceived.GetBytes(new NetworkDataConverter(), true));
        Assert.Equal(aLine, aReceived.GetNodeID());
        byte[] aDeleteBytes = aDelete.GetBytes(new NetworkDataConverter(), true);
        Assert.True(TTDrawCommandAnimationDelete.Decode(new NetworkDataConverter(aDeleteBytes), true).IsGroup);
    }
}
