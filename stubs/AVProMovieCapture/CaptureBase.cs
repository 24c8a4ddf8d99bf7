// Stand-in for RenderHeads AVPro Movie Capture (RenderHeads.Media.AVProMovieCapture): capture components
// that hold their settings and their capturing state and count the frames; nothing is encoded (rendering
// output is plain in the stand-in): the file a capture writes holds a line naming what it was made with.
// Start and stop are logged. The codec list is a setting (NativePlugin.VideoCodecNames).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public enum CodecType
    {
        Video,
        Audio
    }

    public enum AudioCaptureSource
    {
        None,
        Unity,
        Microphone,
        Manual
    }

    public class Codec
    {
        internal Codec(CodecType theType, int theIndex, string theName)
        {
            CodecType = theType;
            Index = theIndex;
            Name = theName;
        }

        public CodecType CodecType { get; private set; }
        public int Index { get; private set; }
        public string Name { get; private set; }
    }

    public static class NativePlugin
    {
        /// <summary>Setting: the video codecs this machine offers, by name.</summary>
        public static List<string> VideoCodecNames = new List<string> { "H264", "HEVC", "MJPEG", "ProRes 422", "ProRes 4444" };

        /// <summary>Setting: the audio codecs this machine offers, by name.</summary>
        public static List<string> AudioCodecNames = new List<string> { "AAC" };

        public static int GetVideoCodecCount()
        {
            return VideoCodecNames.Count;
        }

        public static string GetVideoCodecName(int index)
        {
            return index >= 0 && index < VideoCodecNames.Count ? VideoCodecNames[index] : string.Empty;
        }

        /// <summary>Opens the codec's own settings dialog: there is none here.</summary>
        public static void ConfigureVideoCodec(int index)
        {
            Debug.Log("AVPro Movie Capture: configure video codec " + GetVideoCodecName(index));
        }
    }

    public static class CodecManager
    {
        public static Codec FindCodec(CodecType codecType, string name)
        {
            List<string> aNames = codecType == CodecType.Video ? NativePlugin.VideoCodecNames : NativePlugin.AudioCodecNames;
            for (int i = 0; i < aNames.Count; i++)
            {
                if (string.Equals(aNames[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return new Codec(codecType, i, aNames[i]);
                }
            }
            return null;
        }
    }

    /// <summary>Handed to CompletedFileWritingAction when a capture's file is complete.</summary>
    public class FileWritingHandler
    {
        internal FileWritingHandler(string thePath)
        {
            Path = thePath;
        }

        public string Path { get; private set; }
    }

    public class VideoEncoderHints
    {
        public float quality;
    }

    public class EncoderHints
    {
        public VideoEncoderHints videoHints = new VideoEncoderHints();
    }

    public class CaptureBase : MonoBehaviour
    {
        public string OutputFolderPath = "";
        public string FilenamePrefix = "MovieCapture";
        public string FilenameExtension = "mp4";
        public bool AppendFilenameTimestamp = true;
        public float FrameRate = 30f;
        public bool IsRealTime = true;
        public AudioCaptureSource AudioCaptureSource = AudioCaptureSource.None;
        public string[] VideoCodecPriorityWindows = new string[0];
        public string[] VideoCodecPriorityMacOS = new string[0];
        public int NativeForceVideoCodecIndex = -1;

        public Action<FileWritingHandler> CompletedFileWritingAction;

        private EncoderHints itsEncoderHints = new EncoderHints();

        public EncoderHints GetEncoderHints()
        {
            return itsEncoderHints;
        }

        private bool itsIsCapturing;
        private bool itsIsPaused;
        private int itsNumFrames;
        private float itsCaptureTime;

        public string LastFilePath { get; private set; }

        /// <summary>The codec a capture would use: the forced index, else the first of the priority lists found.</summary>
        public Codec SelectedVideoCodec
        {
            get
            {
                if (NativeForceVideoCodecIndex >= 0 && NativeForceVideoCodecIndex < NativePlugin.VideoCodecNames.Count)
                {
                    return new Codec(CodecType.Video, NativeForceVideoCodecIndex, NativePlugin.VideoCodecNames[NativeForceVideoCodecIndex]);
                }
                // This stub searches the Windows list and then the macOS list, whatever platform
                // is running, while AVPro Movie Capture takes the priority list of the running
                // platform only.
                List<string> aPriority = new List<string>(VideoCodecPriorityWindows);
                aPriority.AddRange(VideoCodecPriorityMacOS);
                foreach (string aName in aPriority)
                {
                    Codec aCodec = CodecManager.FindCodec(CodecType.Video, aName);
                    if (aCodec != null)
                    {
                        return aCodec;
                    }
                }
                return NativePlugin.VideoCodecNames.Count > 0 ? new Codec(CodecType.Video, 0, NativePlugin.VideoCodecNames[0]) : null;
            }
        }

        public int NumEncodedFrames
        {
            // This stub counts the Update calls made while capturing and not paused, as nothing is
            // encoded, while in AVPro Movie Capture this is the number of frames the encoder has
            // taken.
            get { return itsNumFrames; }
        }

        public float CaptureTime
        {
            get { return itsCaptureTime; }
        }

        public virtual bool StartCapture()
        {
            if (itsIsCapturing)
            {
                return true;
            }
            string aName = FilenamePrefix + (AppendFilenameTimestamp ? "-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") : "") + "." + FilenameExtension;
            LastFilePath = Path.Combine(OutputFolderPath ?? "", aName);
            if (!string.IsNullOrEmpty(OutputFolderPath))
            {
                Directory.CreateDirectory(OutputFolderPath);
            }
            itsNumFrames = 0;
            itsCaptureTime = 0f;
            itsIsPaused = false;
            itsIsCapturing = true;
            Debug.Log("AVPro Movie Capture: capturing to " + LastFilePath + " (" + GetDescription() + ")");
            return true;
        }

        public virtual void StopCapture(bool skipPendingFrames = false, bool ignorePendingFileWrites = false)
        {
            if (!itsIsCapturing)
            {
                return;
            }
            itsIsCapturing = false;
            itsIsPaused = false;
            string aDescription = GetDescription() + ", " + itsNumFrames + " frames, " + itsCaptureTime.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s";
            File.WriteAllText(LastFilePath, aDescription + "\n");
            Debug.Log("AVPro Movie Capture: wrote " + LastFilePath + " (" + aDescription + ")");
            if (CompletedFileWritingAction != null)
            {
                CompletedFileWritingAction(new FileWritingHandler(LastFilePath));
            }
        }

        string GetDescription()
        {
            Codec aCodec = SelectedVideoCodec;
            return "codec " + (aCodec != null ? aCodec.Name : "none") + ", " + FrameRate.ToString(System.Globalization.CultureInfo.InvariantCulture) + " fps, quality " + itsEncoderHints.videoHints.quality.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + (IsRealTime ? "realtime" : "offline") + ", audio " + AudioCaptureSource + GetSourceDescription();
        }

        protected virtual string GetSourceDescription()
        {
            return "";
        }

        public void PauseCapture()
        {
            itsIsPaused = itsIsCapturing;
        }

        public void ResumeCapture()
        {
            itsIsPaused = false;
        }

        public bool IsCapturing()
        {
            return itsIsCapturing;
        }

        public bool IsPaused()
        {
            return itsIsPaused;
        }

        protected virtual void Update()
        {
            if (itsIsCapturing && !itsIsPaused)
            {
                itsNumFrames++;
                itsCaptureTime += IsRealTime ? Time.deltaTime : 1f / Mathf.Max(1f, FrameRate);
            }
        }
    }

    public class CaptureFromTexture : CaptureBase
    {
        private Texture itsSourceTexture;

        public void SetSourceTexture(Texture texture)
        {
            itsSourceTexture = texture;
        }

        public Texture GetSourceTexture()
        {
            return itsSourceTexture;
        }

        protected override string GetSourceDescription()
        {
            return itsSourceTexture != null ? ", source " + itsSourceTexture.name + " " + itsSourceTexture.width + "x" + itsSourceTexture.height : ", no source";
        }
    }
}
