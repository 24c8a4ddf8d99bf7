/*
 * Lets the user pick one recording video codec from a group of toggle buttons, and saves and
 * restores that choice. Each release handler untoggles every other codec button, passes the codec
 * to the recorder as a fixed index or by name, and most of them store a string key in the global
 * settings. LoadSettings reads that key back, toggles the matching button and applies the same
 * codec again. It runs once, shortly after Start, and again on every later enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;
using RenderHeads.Media.AVProMovieCapture;

public class TTGuiVideoCodecController : TTGuiControl {

	[SerializeField] private TTVideoRecorderAVPro itsAvProManager;

	private TTGuiMenuManager itsMenuManager;
	private TTData itsData;

	[Header("Button References")]
	public TTGuiButton itsButtonHeader;

	[Header("iOS | macOS | Windows")]
	public TTGuiButton itsButton_H264;
	public TTGuiButton itsButton_HEVC;

	[Header("iOS | macOS")]
	public TTGuiButton itsButtonOS_MJPEG;
	public TMP_Text itsMJPEG_NoCodecText;

	[Header("macOS")]
	public TTGuiButton itsButtonMacOS_ProRes422;
	public TTGuiButton itsButtonMacOS_ProRes4444;

	[Header("Windows")]
	public TTGuiButton itsButtonWindows_Hap;
	public TTGuiButton itsButtonWindows_Lagarith;
	public TTGuiButton itsLagarithSettingsButton;
	public TMP_Text itsLagarithText;
	public TMP_Text itsLagarith_NoCodecText;

	private string _defaultLagarithButtonText;

	public TMP_Text itsMJPEGText;
	private string _defaultMJPEGButtonText;

	private bool _initialized;
	private bool _lagarithInitialized;
	/// <summary>
	/// Static, so all instances share it; -1 means the scan found no codec with the Lagarith name.
	/// </summary>
	private static int _lagarithCodecIndex;

	/// <summary>
	/// Hooks the header and five of the codec buttons to their release handlers, and forces both
	/// ProRes buttons visible whatever the platform headers above say.
	/// </summary>
	public override void StartInternal () {
		base.StartInternal();

		TTGlobals.EventLanguageChanged += HandleLanguageChanged;

		itsData = KGFAccessor.GetObject<TTData>();
		itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();

		itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
		itsButton_H264.EventReleased += HandleH264Released;
		itsButton_HEVC.EventReleased += HandleHEVCReleased;

		itsButtonOS_MJPEG.EventReleased += HandleMJPEGReleased;

		itsButtonMacOS_ProRes422.gameObject.SetActive(true);
		itsButtonMacOS_ProRes422.EventReleased += HandleProRes422Released;

		itsButtonMacOS_ProRes4444.gameObject.SetActive(true);
		itsButtonMacOS_ProRes4444.EventReleased += HandleProRes4444Released;
	}

	/// <summary>
	/// The new language value is not read; the call repeats the same button setup that OnEnable
	/// performs.
	/// </summary>
	void HandleLanguageChanged (SystemLanguage obj) {
		HandleLagarithCodec();
		HandleMJPEGCodec();
	}

	void Start() {
		// Invoke finds LoadSettings by its string name, so renaming the method without changing
		// this string silently stops the saved codec from being restored; until the 0.1 s delay
		// has passed, _initialized stays false.
		Invoke("LoadSettings", 0.1f);
	}

	private void HandleLagarithCodec() {
		// Hides the Lagarith button on every call, whatever codecs are installed.
		itsButtonWindows_Lagarith.gameObject.SetActive(false);
	}

	/// <summary>
	/// Checks the name of every codec the native plugin reports against the Lagarith name. If
	/// several match, the last one wins; if none match, the index stays -1. For example, the names
	/// [A, Lagarith, B] give index 1.
	/// </summary>
	private static void InitLagarithCodecIndex() {
		int numCodecs = NativePlugin.GetVideoCodecCount();
		_lagarithCodecIndex = -1;
		for (int i = 0; i < numCodecs; ++i)
		{
			if (NativePlugin.GetVideoCodecName(i) == "Lagarith Lossless Codec")
			{
				_lagarithCodecIndex = i;
			}
		}
	}

	private void HandleLagarithSettingsReleased(object arg1, PointerEventData arg2) {
		// Guards against opening the configuration dialog when the scan found no matching codec.
		if(_lagarithCodecIndex != -1) {
			NativePlugin.ConfigureVideoCodec(_lagarithCodecIndex);
		}
	}

	private void HandleMJPEGCodec() {
		itsButtonOS_MJPEG.EventReleased += HandleMJPEGReleased;
	}

	private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData) {
		itsMenuManager.OpenMenuVideoSettings(true);
	}

	/// <summary>
	/// All release handlers share one pattern: untoggle every other codec button so at most one
	/// looks selected, set the recorder's codec, then save the key. The indices 0 to 4 and the keys
	/// must match the mapping in LoadSettings; for example, H264 is saved as "H264" and restored as
	/// index 0.
	/// </summary>
	private void HandleH264Released(TTGuiButton theButton, PointerEventData theData) {
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodec(0);
		TTGlobals.SetSettingVideoCodec("H264");
	}

	private void HandleHEVCReleased(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodec(1);
		TTGlobals.SetSettingVideoCodec("HEVC");
	}

	private void HandleMJPEGReleased(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodec(2);
		TTGlobals.SetSettingVideoCodec("MJPEG Compressor");
	}

	private void HandleProRes422Released(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodec(3);
		TTGlobals.SetSettingVideoCodec("ProRes422");
	}

	private void HandleProRes4444Released(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodec(4);
		TTGlobals.SetSettingVideoCodec("ProRes4444");
	}

	/// <summary>
	/// Hap is chosen by name and no setting is written, so LoadSettings cannot restore this choice.
	/// </summary>
	private void HandleHapReleased(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		itsAvProManager.SetVideoCodecPriority("Hap");
	}

	private void HandleLagarithReleased(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);

		// Lagarith is chosen by name priority rather than by index, and LoadSettings restores it
		// the same way.
		itsAvProManager.SetVideoCodecPriority("Lagarith Lossless Codec");
		TTGlobals.SetSettingVideoCodec("Lagarith Lossless Codec");
	}

	private void HandleUncompressedReleased(TTGuiButton theButton, PointerEventData theData) {
		itsButton_H264.SetToggled(false);
		itsButton_HEVC.SetToggled(false);
		itsButtonOS_MJPEG.SetToggled(false);
		itsButtonMacOS_ProRes422.SetToggled(false);
		itsButtonMacOS_ProRes4444.SetToggled(false);
		itsButtonWindows_Hap.SetToggled(false);
		itsButtonWindows_Lagarith.SetToggled(false);

		// Like Hap, this writes no setting, so the choice is lost once settings are reloaded.
		itsAvProManager.SetVideoCodecPriority("AVI");
	}

	private bool HasCodecInstalled( string codec ) {
		// True when the codec manager finds a video codec with exactly this name.
		return CodecManager.FindCodec(CodecType.Video, codec) != null;
	}

	/// <summary>
	/// Each known key toggles its button on and applies the same index or name that its release
	/// handler uses. Other buttons are not untoggled here. An unknown or empty key changes no
	/// button and leaves the recorder alone, but still marks the controller as initialized.
	/// </summary>
	private void LoadSettings() {
		string setting = TTGlobals.GetSettingVideoCodec();
		if (setting == "H264") {
			HandleLoadedButton(itsButton_H264);
			itsAvProManager.SetVideoCodec(0);
		} else if (setting == "HEVC") {
			HandleLoadedButton(itsButton_HEVC);
			itsAvProManager.SetVideoCodec(1);
		} else if (setting == "MJPEG Compressor") {
			HandleLoadedButton(itsButtonOS_MJPEG);
			itsAvProManager.SetVideoCodec(2);
		} else if (setting == "Lagarith Lossless Codec") {
			HandleLoadedButton(itsButtonWindows_Lagarith);
			itsAvProManager.SetVideoCodecPriority("Lagarith Lossless Codec");
		} else if (setting == "ProRes422") {
			HandleLoadedButton(itsButtonMacOS_ProRes422);
			itsAvProManager.SetVideoCodec(3);
		} else if (setting == "ProRes4444") {
			HandleLoadedButton(itsButtonMacOS_ProRes4444);
			itsAvProManager.SetVideoCodec(4);
		}
		_initialized = true;
	}

	void HandleLoadedButton(TTGuiButton button) {
		button.SetToggled(true);
	}

	void OnEnable() {
		// The first enable comes before the delayed LoadSettings has run, so nothing is loaded
		// then; each later re-enable applies the stored codec again.
		if(_initialized) {
			LoadSettings();
		}
		HandleLagarithCodec();
		HandleMJPEGCodec();
	}
}
