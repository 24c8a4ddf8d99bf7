using System;
using UnityEngine;
using RenderHeads.Media.AVProMovieCapture;

// Records the canvas into a video file with AVPro Movie Capture.
// Recording follows TTData's recording start and stop; codec, frame rate, realtime mode, microphone and
// output folder come from the settings. A recording stops by itself at the fixed recording length (when
// that is used).

public class TTVideoRecorderAVPro : KGFObject
{
	// Public

	// the capture component of AVPro Movie Capture that encodes the source texture
	public CaptureFromTexture itsMovieCapture;

	// longest fixed recording length in seconds, without and with Tagtool Pro (the fixed-length input keeps
	// to it and names the one it met); the scene's values: no caller implies the numbers
	public float itsMaxRecordingTimeBasic = 60f;
	public float itsMaxRecordingTimePro = 3600f;

	public Action OnRecordingStart;
	public Action OnRecordingEnd;

	// Private

	private TTData itsData;
	private TTSceneGraphCameraManager itsSceneGraphCameraManager;

	// codec names (as AVPro Movie Capture lists them) of the codec numbers 0 .. 4
	private static readonly string[] itsVideoCodecNames = { "H264", "HEVC", "MJPEG", "ProRes 422", "ProRes 4444" };
	// the same codecs as the codec menu saves them (TTGlobals.SetSettingVideoCodec)
	private static readonly string[] itsVideoCodecSettings = { "H264", "HEVC", "MJPEG Compressor", "ProRes422", "ProRes4444" };

	void Start()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
		itsData.EventRecordingStart += HandleEventRecordingStart;
		itsData.EventRecordingStop += HandleEventRecordingStop;

		// the codec chosen in an earlier session, before the codec menu is opened
		int aCodec = Array.IndexOf(itsVideoCodecSettings, TTGlobals.GetSettingVideoCodec());
		if (aCodec >= 0)
		{
			SetVideoCodec(aCodec);
		}
		else
		{
			SetVideoCodecPriority(TTGlobals.GetSettingVideoCodec());
		}
	}

	void Update()
	{
		if (GetIsRecording() && TTGlobals.GetSetting(TTSetting.UseFixedRecordingLength) && itsMovieCapture.CaptureTime >= TTGlobals.GetSettingFixedRecordingLength())
		{
			itsData.SetRecordingStop();
		}
	}

	/// <summary>
	/// Chooses the video codec: 0 = H264, 1 = HEVC, 2 = MJPEG, 3 = ProRes 422, 4 = ProRes 4444.
	/// </summary>
	public void SetVideoCodec(int theCodec)
	{
		Codec aCodec = null;
		if (theCodec >= 0 && theCodec < itsVideoCodecNames.Length)
		{
			aCodec = CodecManager.FindCodec(CodecType.Video, itsVideoCodecNames[theCodec]);
		}
		itsMovieCapture.NativeForceVideoCodecIndex = aCodec != null ? aCodec.Index : -1;
	}

	/// <summary>
	/// Chooses the video codec by name (Windows codecs like Hap or Lagarith): the first found in the priority list is used.
	/// </summary>
	public void SetVideoCodecPriority(string theCodecName)
	{
		itsMovieCapture.NativeForceVideoCodecIndex = -1;
		itsMovieCapture.VideoCodecPriorityWindows = new string[] { theCodecName };
	}

	public void SetSourceTexture(RenderTexture theTexture)
	{
		itsMovieCapture.SetSourceTexture(theTexture);
	}

	public bool GetIsRecording()
	{
		return itsMovieCapture.IsCapturing();
	}

	/// <summary>
	/// The longest fixed recording length in seconds.
	/// </summary>
	public float GetMaxRecordingTime()
	{
		return TTGlobals.GetIsPro() ? itsMaxRecordingTimePro : itsMaxRecordingTimeBasic;
	}

	public void StartRecording()
	{
		if (GetIsRecording())
		{
			return;
		}

		bool aRealtime = TTGlobals.GetSetting(TTSetting.VideoRealtimeRecording);
		itsMovieCapture.IsRealTime = aRealtime;
		itsMovieCapture.FrameRate = (float)TTGlobals.GetSettingVideoRecordingFramerate();
		itsMovieCapture.GetEncoderHints().videoHints.quality = TTGlobals.GetSettingVideoRecordingQuality() == eVideoQuality.High ? 1f : 0.5f;
		itsMovieCapture.AudioCaptureSource = aRealtime && TTGlobals.GetSetting(TTSetting.RecordMicWithVideo) ? AudioCaptureSource.Microphone : AudioCaptureSource.None;
		itsMovieCapture.OutputFolderPath = TTGlobals.GetSettingSaveMediaLocation();
		// the viewport camera renders the canvas into the source texture while recording
		itsSceneGraphCameraManager.ActivateViewportCamera();

		if (itsMovieCapture.StartCapture() && OnRecordingStart != null)
		{
			OnRecordingStart();
		}
	}

	public void StopRecording()
	{
		if (!GetIsRecording())
		{
			return;
		}

		itsMovieCapture.StopCapture();
		itsSceneGraphCameraManager.SetViewportCameraActive(false);
		if (OnRecordingEnd != null)
		{
			OnRecordingEnd();
		}
	}

	private void HandleEventRecordingStart()
	{
		StartRecording();
	}

	private void HandleEventRecordingStop()
	{
		StopRecording();
	}
}
