/*
 * Shares the viewport image over NDI or Syphon by adding a sender component to this object in
 * StartStream and destroying it in StopStream. Both methods run as handlers of TTData's
 * video-sharing start and stop events. Four things trigger RestartVideoSharing, which requests a
 * stop and then a start: network canvas changes, canvas or supersampling settings changes, a newly
 * created viewport render texture, and regaining focus after losing it mid-stream. While
 * itsRestarting is set, StopStream leaves the viewport camera and texture subscription in place,
 * and HandleViewportRTCreated does not start a second restart. Joining a session while not serving
 * stops sharing and resumes it once the join finishes.
 */
using UnityEngine;
using System;
using System.Collections;

public class TTCameraStream : KGFObject
{
	#region FIELDS
	//
	//FIELDS
	//
	[Tooltip("Set from Packages/jp.keijiro.klak.ndi/Runtime/Resource/NdiResources.asset")]
	[SerializeField] Klak.Ndi.NdiResources _ndiResources = null;
	private TTData itsData;
	private TTNetworkClient itsNetworkClient;
	private TTNetworkServer itsNetworkServer;
	private RenderTexture itsRenderTexture;
	private bool itsRestartAfterNetworkSessionJoin = false;
	private TTDisplayManager itsDisplayManager;
	private TTSceneGraphCameraManager itsSceneGraphCameraManager;
	private bool itsStreamActive = false;
	private bool itsRestarting = false;
	private bool _viewportRTCreationHandlingRegistered = false;
	private bool _restartOnFocusGained = false;
	#endregion


	#region EVENTS
	//
	//EVENTS
	//
	public Action<RenderTexture> EventRenderTextureCreated;
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	protected override void KGFAwake()
	{
		base.KGFAwake();
	}
	void Start()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
		itsSceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
		itsNetworkClient.EventBeforeJoinSession += HandleEventBeforeJoinNetworkSession;
		itsNetworkClient.EventJoinedSession += HandleEventJoinSessionComplete;
		// A failed join uses the same handler, so sharing that was stopped before the join resumes
		// either way.
		itsNetworkClient.EventJoinSessionFailed += HandleEventJoinSessionComplete;
		itsNetworkClient.EventReceivedCanvasChanged += HandleEventSessionCanvasChanged;
		itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer> ();
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
		itsDisplayManager = KGFAccessor.GetObject<TTDisplayManager>();
		// The stream is started and stopped from these data events, so SetVideoSharingStart and
		// SetVideoSharingStop elsewhere reach StartStream and StopStream.
		itsData.EventVideoSharingStart += StartStream;
		itsData.EventVideoSharingStop += StopStream;
		// With the eStartSpout startup argument, sharing starts automatically 5 seconds after
		// Start.
		if((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartSpout) == true)
		{
			StartCoroutine (StartVideoSharingDelayed ());
		}
	}
	void HandleEventSessionCanvasChanged(TTNetworkMessageCanvasChanged canvasMessage)
	{
		if (itsData.GetVideoSharingRunning () == true)
		{
			StartCoroutine (RestartVideoSharing ());
		}
	}
	void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
	{
		if ((theSetting == TTSetting.CanvasResolution) || (theSetting == TTSetting.CanvasAspect) || (theSetting == TTSetting.CanvasResolutionAuto) || (theSetting == TTSetting.SuperSampling))
		{
			if(itsData.GetVideoSharingRunning () == true)
			{
				itsRestarting = true;
				StartCoroutine (RestartVideoSharing ());
			}
		}
	}
	void HandleEventBeforeJoinNetworkSession ()
	{
		// Sharing is stopped only when this instance is not running a server. The flag records
		// that it must resume after the join.
		if((itsData.GetVideoSharingRunning () == true)&&(itsNetworkServer.GetIsRunning () == false))
		{
			itsData.SetVideoSharingStop ();
			itsRestartAfterNetworkSessionJoin = true;
		}
	}
	void HandleEventJoinSessionComplete ()
	{
		if(itsRestartAfterNetworkSessionJoin == true)
		{
			itsRestartAfterNetworkSessionJoin = false;
			// The flag is cleared before the coroutine starts, so a later join event does not
			// restart sharing a second time.
			StartCoroutine (StartVideoSharingDelayed (0.1f));
		}

	}
	IEnumerator StartVideoSharingDelayed ()
	{
		yield return new WaitForSeconds(5.0f);
		itsData.SetVideoSharingStart (itsData.GetUseNDI ());
	}
	IEnumerator StartVideoSharingDelayed (float delay)
	{
		yield return new WaitForSeconds(delay);
		itsData.SetVideoSharingStart (itsData.GetUseNDI ());
	}
	IEnumerator RestartVideoSharing()
	{
		// The order matters. The flag lets SetTargetTextureToNull act and makes StopStream keep
		// the viewport camera active. The target texture is detached, and the stop waits until two
		// frames have finished. The start follows 0.1 s later, and StartStream clears the flag.
		itsRestarting = true;
		SetTargetTextureToNull ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		itsData.SetVideoSharingStop ();
		yield return new WaitForSeconds(0.1f);
		itsData.SetVideoSharingStart (itsData.GetUseNDI ());
	}
	public void StopStream()
	{
		itsStreamActive = false;
		// Outside a restart, stopping also deactivates the viewport camera and drops the
		// render-texture subscription. During a restart both are kept for the following
		// StartStream.
		if(itsRestarting == false)
		{
			itsSceneGraphCameraManager.SetViewportCameraActive(false, false);
			UnregisterViewportRenderTextureHandling();
		}
		GetComponent<Camera>().enabled = false;
		// The sender destroyed depends on the current GetUseNDI value at stop time.
		if(itsData.GetUseNDI())
		{
			if(GetComponent<Klak.Ndi.NdiSender>() != null)
			{
				Destroy(GetComponent<Klak.Ndi.NdiSender>());
			}
		}
		else
		{
			Destroy(GetComponent<Klak.Syphon.SyphonServer>());
		}
	}
	public void StartStream()
	{
		// Registration is guarded by a flag, so repeated starts subscribe only once.
		RegisterViewortRenderTextureHandling();
		if(itsRestarting == true)
		{
			itsRestarting = false;
		}
		// The viewport camera is activated first, because the NDI branch reads its targetTexture
		// just below.
		itsSceneGraphCameraManager.SetViewportCameraActive(true, true);
		itsStreamActive = true;
		GetComponent<Camera>().enabled = true;
		if(itsData.GetUseNDI())
		{
			// An existing NDI sender is left untouched, including its sourceTexture.
			if(GetComponent<Klak.Ndi.NdiSender>() == null)
			{
				Klak.Ndi.NdiSender aSpoutSender = gameObject.AddComponent<Klak.Ndi.NdiSender>();
				aSpoutSender.SetResources(_ndiResources);
				aSpoutSender.keepAlpha = true;
				aSpoutSender.ndiName = "tagtool";
				aSpoutSender.sourceTexture = itsSceneGraphCameraManager.GetViewportCamera().GetCamera().targetTexture;
				Debug.Log("spout texture: "+itsSceneGraphCameraManager.GetViewportCamera().GetGameObject().name+"/"+aSpoutSender.sourceTexture);
				aSpoutSender.captureMethod = Klak.Ndi.CaptureMethod.Texture;
			}
		}
		else
		{
			if(GetComponent<Klak.Syphon.SyphonServer>() == null)
			{
				// In the Syphon path, this camera renders into the viewport render texture, and
				// the server reads the same texture.
				GetComponent<Camera>().targetTexture = itsSceneGraphCameraManager.GetViewportRenderTexture ();
				gameObject.AddComponent<Klak.Syphon.SyphonServer>();
				GetComponent<Klak.Syphon.SyphonServer>().alphaSupport = true;
				GetComponent<Klak.Syphon.SyphonServer>().sourceTexture = itsSceneGraphCameraManager.GetViewportRenderTexture ();
			}
		}
	}
	void RegisterViewortRenderTextureHandling()
	{
		// Without this flag, a second subscription would make each texture-created event run the
		// handler twice.
		if (_viewportRTCreationHandlingRegistered == false)
		{
			itsSceneGraphCameraManager.OnViewportRenderTextureCreated += HandleViewportRTCreated;
			_viewportRTCreationHandlingRegistered = true;
		}
	}
	void UnregisterViewportRenderTextureHandling()
	{
		if (_viewportRTCreationHandlingRegistered)
		{
			itsSceneGraphCameraManager.OnViewportRenderTextureCreated -= HandleViewportRTCreated;
			_viewportRTCreationHandlingRegistered = false;
		}
	}
	void HandleViewportRTCreated(RenderTexture rt)
	{
		// The NDI sender's sourceTexture is captured once in StartStream. A new viewport texture
		// therefore needs a full restart to be picked up, unless a restart is already running.
		if (itsData.GetVideoSharingRunning() && !itsRestarting)
		{
			StartCoroutine (RestartVideoSharing ());
		}
	}
	public bool GetStreamActive()
	{
		return itsStreamActive;
	}
	void OnDestroy()
	{
		itsData.EventVideoSharingStart -= StartStream;
		itsData.EventVideoSharingStop -= StopStream;
		itsNetworkClient.EventBeforeJoinSession -= HandleEventBeforeJoinNetworkSession;
		itsNetworkClient.EventJoinedSession -= HandleEventJoinSessionComplete;
		itsNetworkClient.EventJoinSessionFailed -= HandleEventJoinSessionComplete;
		itsNetworkClient.EventReceivedCanvasChanged -= HandleEventSessionCanvasChanged;
		TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;
	}
	#endregion

	#region PRIVATE_METHODS
	//
	//PRIVATE
	//
	void SetTargetTextureToNull()
	{
		// The texture is cleared only while a restart is in progress. Otherwise the call does
		// nothing.
		if(itsRestarting == false)
		{
			return;
		}
		GetComponent<Camera>().targetTexture = null;
	}
	#endregion

	void OnApplicationFocus(bool hasFocus) {

		if (hasFocus)
		{
			if (_restartOnFocusGained)
			{
				StartCoroutine (RestartVideoSharing ());
			}
		}
		else
		{
			// On losing focus, the method remembers whether the stream was active. Regaining focus
			// restarts sharing only in that case.
			_restartOnFocusGained = itsStreamActive;
		}

    }

}
