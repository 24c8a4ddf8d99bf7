using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    // The start of Tagtool: does the Unity host's part. It builds the scene (Scene.Build), runs frames
    // through the stand-in's loop and reads typed input, a command a line, from a file given as argument
    // or from standard input:
    //   frames N | tap PATH [X Y] | down|move|up PATH X Y [FINGER] | key KEY | midi note N [VELOCITY] |
    //   midi control N VALUE | type [PATH] TEXT | displays N | tree [PATH] | quit
    // Options: --data DIR (persistent data, PlayerPrefs, documents), --port N (TCP), --discovery-port N,
    // --discovery-address ADDR, --screen WxH, --display WxH (external displays), --gallery FILE, --folder DIR, --midi,
    // --photon-folder DIR (the Photon cloud's rooms, shared by the players that name it), --offline. Other arguments (-v, -f,
    // -h NAME [online [public]], -s) are Tagtool's own command line.
    public static class Program
    {
        public static int Main(string[] theArgs)
        {
            string anInput = null;
            Options anOptions = Options.Parse(theArgs, out anInput);
            if (anOptions == null)
            {
                return 2;
            }
            Start(anOptions);
            TextReader aReader = anInput != null ? new StreamReader(anInput) : Console.In;
            string aLine;
            while (!StandIn.QuitRequested && (aLine = aReader.ReadLine()) != null)
            {
                if (!Run(aLine, Console.Out))
                {
                    break;
                }
            }
            // the application ends as Unity's player does: with the threads its scripts started
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        // Sets the stand-in up from the options, builds the scene and runs its first frames.
        public static void Start(Options theOptions)
        {
            // the documents folder (Environment.SpecialFolder.MyDocuments) is the data folder's Documents
            Directory.CreateDirectory(Path.Combine(theOptions.itsDataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", theOptions.itsDataFolder);
            StandIn.DataFolder = theOptions.itsDataFolder;
            StandIn.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            StandIn.ScreenWidth = theOptions.itsScreenWidth;
            StandIn.ScreenHeight = theOptions.itsScreenHeight;
            StandIn.ExternalDisplayWidth = theOptions.itsDisplayWidth;
            StandIn.ExternalDisplayHeight = theOptions.itsDisplayHeight;
            theOptions.Apply();
            Scene.Build();
            Component aNetwork = Scene.GetSingleton("TTNetwork");
            aNetwork?.GetType().GetField("itsPort")?.SetValue(aNetwork, theOptions.itsPort);
            StandIn.RunFrames(theOptions.itsStartFrames);
        }

        // One command; false when the input asks to stop. The scene runs with Unity's synchronization
        // context on the thread, as on Unity's main thread: an await goes on in a later frame.
        public static bool Run(string theLine, TextWriter theOut)
        {
            string[] aParts = theLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (aParts.Length == 0 || aParts[0].StartsWith("#"))
            {
                return true;
            }
            SynchronizationContext aContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Main);
            try
            {
                switch (aParts[0])
                {
                    case "frames":
                        StandIn.RunFrames(aParts.Length > 1 ? int.Parse(aParts[1]) : 1);
                        break;
                    case "tap":
                        {
                            GameObject aTarget = Find(aParts[1]);
                            Vector2 aPosition = aParts.Length > 3 ? new Vector2(float.Parse(aParts[2]), float.Parse(aParts[3])) : GetCentre(aTarget);
                            StandInPointer.Down(aTarget, 0, aPosition);
                            StandIn.RunFrame();
                            StandInPointer.Up(aTarget, 0, aPosition);
                            StandIn.RunFrame();
                        }
                        break;
                    case "down":
                    case "move":
                    case "up":
                        {
                            GameObject aTarget = Find(aParts[1]);
                            Vector2 aPosition = new Vector2(float.Parse(aParts[2]), float.Parse(aParts[3]));
                            int aFinger = aParts.Length > 4 ? int.Parse(aParts[4]) : 0;
                            if (aParts[0] == "down")
                            {
                                StandInPointer.Down(aTarget, aFinger, aPosition);
                            }
                            else if (aParts[0] == "move")
                            {
                                StandInPointer.Move(aTarget, aFinger, aPosition);
                            }
                            else
                            {
                                StandInPointer.Up(aTarget, aFinger, aPosition);
                            }
                            StandIn.RunFrame();
                        }
                        break;
                    case "key":
                        {
                            // the key for the legacy Input (a KeyCode) and for the Input System's keyboard ("<Keyboard>/pageUp")
                            KeyCode aKey;
                            if (Enum.TryParse(aParts[1], true, out aKey))
                            {
                                StandIn.PressKey(aKey);
                            }
                            string aPath = "<Keyboard>/" + char.ToLowerInvariant(aParts[1][0]) + aParts[1].Substring(1);
                            UnityEngine.InputSystem.StandInInput.Press(aPath);
                            StandIn.RunFrame();
                            UnityEngine.InputSystem.StandInInput.Release(aPath);
                            StandIn.RunFrame();
                        }
                        break;
                    case "type":
                        {
                            // type PATH TEXT: the text set into the input field on PATH, as its own text setter takes it;
                            // type TEXT: the rest of the line (\n Enter, \b Backspace) typed in one frame into the focused field
                            string aText = theLine.Substring(theLine.IndexOf("type") + 4).Trim();
                            UnityEngine.UI.InputField aField = aParts.Length > 1 ? FindInputField(aParts[1]) : null;
                            if (aField != null)
                            {
                                aField.text = aText.Substring(aParts[1].Length).Trim();
                            }
                            else
                            {
                                StandIn.TypeText(aText.Replace("\\n", "\n").Replace("\\b", "\b"));
                            }
                            StandIn.RunFrame();
                        }
                        break;
                    case "midi":
                        // midi note N [VELOCITY 0..1]: a pad struck and let go; midi control N VALUE (0..1)
                        if (aParts[1] == "note")
                        {
                            UnityEngine.InputSystem.StandInInput.SendMidiNote(int.Parse(aParts[2]), aParts.Length > 3 ? float.Parse(aParts[3], System.Globalization.CultureInfo.InvariantCulture) : 1f);
                            StandIn.RunFrame();
                            UnityEngine.InputSystem.StandInInput.SendMidiNote(int.Parse(aParts[2]), 0f);
                        }
                        else
                        {
                            UnityEngine.InputSystem.StandInInput.SendMidiControl(int.Parse(aParts[2]), float.Parse(aParts[3], System.Globalization.CultureInfo.InvariantCulture));
                        }
                        StandIn.RunFrame();
                        break;
                    case "displays":
                        StandIn.DisplayCount = int.Parse(aParts[1]);
                        StandIn.RunFrame();
                        break;
                    case "tree":
                        PrintTree(aParts.Length > 1 ? Find(aParts[1]).transform : null, theOut);
                        break;
                    case "quit":
                        return false;
                    default:
                        theOut.WriteLine("unknown command: " + aParts[0]);
                        break;
                }
            }
            catch (Exception anException)
            {
                theOut.WriteLine("error: " + theLine + ": " + (anException.GetBaseException()));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(aContext);
            }
            return !StandIn.QuitRequested;
        }

        // An object by its path from a root ("TTGUI/TTGuiMenuManager/itsPanelMenuMain"; "#N" is the Nth child), or by a name
        // that only one active object carries.
        public static GameObject Find(string thePath)
        {
            string[] aNames = thePath.Split('/');
            foreach (GameObject aRoot in StandIn.GetRootGameObjects())
            {
                if (aRoot.name != aNames[0])
                {
                    continue;
                }
                Transform aTransform = aRoot.transform;
                for (int i = 1; i < aNames.Length && aTransform != null; i++)
                {
                    aTransform = aNames[i].StartsWith("#") ? aTransform.GetChild(int.Parse(aNames[i].Substring(1))) : aTransform.Find(aNames[i]);
                }
                if (aTransform != null)
                {
                    return aTransform.gameObject;
                }
            }
            List<GameObject> aFound = new List<GameObject>();
            foreach (GameObject aRoot in StandIn.GetRootGameObjects())
            {
                Collect(aRoot.transform, thePath, aFound);
            }
            if (aFound.Count == 1)
            {
                return aFound[0];
            }
            throw new ArgumentException(aFound.Count == 0 ? "no active object " + thePath : thePath + " names " + aFound.Count + " objects: " + string.Join(", ", aFound.Select(GetPath)));
        }

        static UnityEngine.UI.InputField FindInputField(string thePath)
        {
            try
            {
                return Find(thePath).GetComponent<UnityEngine.UI.InputField>();
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static void Collect(Transform theTransform, string theName, List<GameObject> theFound)
        {
            if (!theTransform.gameObject.activeInHierarchy)
            {
                return;
            }
            if (theTransform.name == theName)
            {
                theFound.Add(theTransform.gameObject);
            }
            for (int i = 0; i < theTransform.childCount; i++)
            {
                Collect(theTransform.GetChild(i), theName, theFound);
            }
        }

        public static string GetPath(GameObject theGameObject)
        {
            string aPath = theGameObject.name;
            for (Transform aParent = theGameObject.transform.parent; aParent != null; aParent = aParent.parent)
            {
                aPath = aParent.name + "/" + aPath;
            }
            return aPath;
        }

        // The screen point at the centre of an object's rect, or of its world position.
        public static Vector2 GetCentre(GameObject theGameObject)
        {
            RectTransform aRect = theGameObject.transform as RectTransform;
            if (aRect == null)
            {
                return theGameObject.transform.position;
            }
            Vector3[] aCorners = new Vector3[4];
            aRect.GetWorldCorners(aCorners);
            return (aCorners[0] + aCorners[2]) / 2f;
        }

        // The screen: names, active state, positions, a scale other than one, a UI graphic's colour other
        // than white, a camera's background colour, and the text of Text and TMP_Text. An inactive
        // object is shown without its children.
        public static void PrintTree(Transform theRoot, TextWriter theOut)
        {
            if (theRoot != null)
            {
                PrintNode(theRoot, 0, theOut);
                return;
            }
            foreach (GameObject aRoot in StandIn.GetRootGameObjects())
            {
                PrintNode(aRoot.transform, 0, theOut);
            }
        }

        static void PrintNode(Transform theTransform, int theDepth, TextWriter theOut)
        {
            GameObject aGameObject = theTransform.gameObject;
            StringBuilder aLine = new StringBuilder();
            aLine.Append(' ', theDepth * 2).Append(aGameObject.name);
            aLine.Append(aGameObject.activeSelf ? "" : " [off]");
            Vector3 aPosition = theTransform.position;
            aLine.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##}, {2:0.##})", aPosition.x, aPosition.y, aPosition.z);
            Vector3 aScale = theTransform.localScale;
            if (aScale != Vector3.one)
            {
                aLine.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " scale ({0:0.###}, {1:0.###}, {2:0.###})", aScale.x, aScale.y, aScale.z);
            }
            UnityEngine.UI.Graphic aGraphic = aGameObject.GetComponent<UnityEngine.UI.Graphic>();
            if (aGraphic != null && aGraphic.color != Color.white)
            {
                Color aColor = aGraphic.color;
                aLine.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " color ({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", aColor.r, aColor.g, aColor.b, aColor.a);
            }
            Camera aCamera = aGameObject.GetComponent<Camera>();
            if (aCamera != null)
            {
                Color aColor = aCamera.backgroundColor;
                aLine.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " background ({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", aColor.r, aColor.g, aColor.b, aColor.a);
            }
            string aText = GetText(aGameObject);
            if (aText != null)
            {
                aLine.Append(" \"").Append(aText.Replace("\n", "\\n")).Append('"');
            }
            theOut.WriteLine(aLine.ToString());
            if (!aGameObject.activeSelf)
            {
                return;
            }
            for (int i = 0; i < theTransform.childCount; i++)
            {
                PrintNode(theTransform.GetChild(i), theDepth + 1, theOut);
            }
        }

        static string GetText(GameObject theGameObject)
        {
            UnityEngine.UI.Text aText = theGameObject.GetComponent<UnityEngine.UI.Text>();
            if (aText != null)
            {
                return aText.text;
            }
            TMPro.TMP_Text aTmpText = theGameObject.GetComponent<TMPro.TMP_Text>();
            return aTmpText != null ? aTmpText.text : null;
        }
    }
}
