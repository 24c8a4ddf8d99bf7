// Stand-in for Unity (UnityEngine.Application, Screen, Display, SystemInfo, QualitySettings,
// Resources): paths, sizes and device values come from the settings in StandIn; what the code
// sets is held. OpenURL writes what it would open to the log; Quit sets StandIn.QuitRequested.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    // Unity's values.
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public class Application
    {
        static string Folder(string thePath)
        {
            Directory.CreateDirectory(thePath);
            return thePath;
        }

        public static string dataPath { get { return StandIn.DataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }
        public static string streamingAssetsPath { get { return StandIn.StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return Folder(StandIn.DataFolder); } }
        public static string temporaryCachePath { get { return Folder(Path.Combine(StandIn.DataFolder, "Cache")); } }

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Fixed values in this stub, unlike Unity, where they reflect whether code runs in the
        /// editor and in play mode.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static SystemLanguage systemLanguage { get { return StandIn.SystemLanguage; } }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void Quit() { StandIn.QuitRequested = true; }
    }

    public sealed class Screen
    {
        public static int width { get { return StandIn.ScreenWidth; } }
        public static int height { get { return StandIn.ScreenHeight; } }
        public static int sleepTimeout { get; set; } = -2;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }

    // StandIn.DisplayCount displays: the first of screen size, the others of the external display size.
    public class Display
    {
        public delegate void DisplaysUpdatedDelegate();

        static readonly List<Display> theAll = new List<Display>();

        public static Display[] displays = CreateDisplays();
        public static event DisplaysUpdatedDelegate onDisplaysUpdated;

        readonly int itsIndex;
        int itsRenderingWidth, itsRenderingHeight;

        Display(int theIndex)
        {
            itsIndex = theIndex;
            active = theIndex == 0;
        }

        public static Display main { get { return theAll[0]; } }

        public bool active { get; private set; }
        public int systemWidth { get { return itsIndex == 0 ? StandIn.ScreenWidth : StandIn.ExternalDisplayWidth; } }
        public int systemHeight { get { return itsIndex == 0 ? StandIn.ScreenHeight : StandIn.ExternalDisplayHeight; } }
        public int renderingWidth { get { return itsRenderingWidth > 0 ? itsRenderingWidth : systemWidth; } }
        public int renderingHeight { get { return itsRenderingHeight > 0 ? itsRenderingHeight : systemHeight; } }

        public void Activate() { active = true; }

        public void SetRenderingResolution(int w, int h)
        {
            itsRenderingWidth = w;
            itsRenderingHeight = h;
        }

        // The same Display objects for the same indices, as long as the process runs.
        static Display[] CreateDisplays()
        {
            var aDisplays = new Display[Math.Max(1, StandIn.DisplayCount)];
            for (int i = 0; i < aDisplays.Length; i++)
            {
                if (i == theAll.Count) theAll.Add(new Display(i));
                aDisplays[i] = theAll[i];
            }
            return aDisplays;
        }

        internal static void Update(bool theNotify)
        {
            displays = CreateDisplays();
            if (theNotify && onDisplaysUpdated != null) onDisplaysUpdated();
        }

        internal static void Reset()
        {
            theAll.Clear();
            displays = CreateDisplays();
        }
    }

    public sealed class SystemInfo
    {
        public static int maxTextureSize { get { return StandIn.MaxTextureSize; } }
        public static string deviceName { get { return StandIn.DeviceName; } }
    }

    public sealed class QualitySettings
    {
        static int theLevel;

        public static int GetQualityLevel() { return theLevel; }
        public static void SetQualityLevel(int index) { theLevel = index; }
        /// <summary>
        /// applyExpensiveChanges is ignored and only the index is stored; Unity uses the flag to
        /// decide whether costly settings such as anti-aliasing change at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { theLevel = index; }

        internal static void Reset() { theLevel = 0; }
    }

    public sealed class Resources
    {
        /// <summary>
        /// Unloads nothing and returns a new AsyncOperation, unlike Unity, which frees assets no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
