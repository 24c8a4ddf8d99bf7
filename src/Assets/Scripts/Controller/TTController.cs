using Klak.Syphon;
#if !ST_BATMAN
using Klak.Ndi;
#else
using RenderHeads.Media.AVProMovieCapture;
#endif
#if UNITY_ANDROID
using NativeGalleryNamespace;
#endif
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Playables;
#if UNITY_ANDROID || UNITY_IOS
using TMPro;
using UnityEngine.Android;
#endif

public class TTController : KGFObject
{
	public TTDeckList itsDeckList;

	string[] itsCommandLineArgs;

	TTDataStore itsDataStore;
	TTData itsData;

	public TTSceneGraph itsSceneGraph;

	public TTNetworkServer itsNetworkServer;

	public TTData.eGuiMode itsModeBeforeFullscreen = TTData.eGuiMode.eLanding;


	public static event Action<byte[]> EventImageChosen;


	#region AdaptScreenSettings
	public void AdaptScreenSettings()
	{
		Screen.sleepTimeout = -1;
		this.itsCommandLineArgs = Environment.GetCommandLineArgs();

		if(this.itsData == null)
		{
			return;
		}

		Application.targetFrameRate = this.itsData.itsTargetFrameRate;
	}
	#endregion


	protected override void KGFAwake()
	{
		base.KGFAwake();

		this.AdaptScreenSettings();
		
		//!!!_UTILITIES/START
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		//!!!_SYSTEM_SETTINGS/START
		Screen.sleepTimeout = -1; // <= Devices will never sleep. If not set, system standard setting is taken.
		Screen.orientation = ScreenOrientation.AutoRotation; // <= Let the orientation follow the device...
		Screen.autorotateToLandscapeLeft = true; // <= ...and allow only Landscape mode
		Screen.autorotateToLandscapeRight = true; // <= ...and allow only Landscape mode
		Screen.autorotateToPortrait = false; // <= ...and allow only Landscape mode
		Screen.autorotateToPortraitUpsideDown = false; // <= ...and allow only Landscape mode

		//STARTING_CONDITIONS
		for (int i = 0; i < this.itsCommandLineArgs.Length; i++)
		{
			if (this.itsCommandLineArgs[i] == "-v")
			{
				TTGlobals.SetSetting(TTSetting.EnableViewports, true);
			}
			else if (this.itsCommandLineArgs[i] == "-p")
			{
				TTGlobals.SetCommandLineArg(eCommandLineArgs.eIsPro, true);
			}
			else if (this.itsCommandLineArgs[i] == "-f")
			{
				TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartFullscreen, true);
				TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
			}
			else if (this.itsCommandLineArgs[i] == "-h")
			{
				TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartAsHost, true);
				string theHostName = i + 1 < this.itsCommandLineArgs.Length ? this.itsCommandLineArgs[i + 1] : string.Empty;
				if (theHostName != "-f" && theHostName != "-l" && theHostName != string.Empty)
				{
					TTGlobals.SetCommandLineArg(eCommandLineArgs.eHostName, theHostName);
				}

				if (i + 2 < this.itsCommandLineArgs.Length && string.Equals(this.itsCommandLineArgs[i + 2], "online", StringComparison.CurrentCultureIgnoreCase))
				{
					TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartOnlineSession, true);
					if (i + 3 < this.itsCommandLineArgs.Length && string.Equals(this.itsCommandLineArgs[i + 3], "public", StringComparison.CurrentCultureIgnoreCase))
					{
						TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartSessionPublic, true);
					}
				}
			}
			else if (this.itsCommandLineArgs[i] == "-s")
			{
				TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartSpout, true);
			}
		}
	}

	private void Start()
	{
		this.itsData = KGFAccessor.GetObject<TTData>();

		//!!!_MESSAGE_MANAGER
		this.itsData.EventNodeDelete += this.HandleEventDeleteLayer;
		this.itsData.EventFullScreenStart += this.HandleEventFullScreenStart;
		this.itsData.EventFullScreenEnd += this.HandleEventFullScreenEnd;
		this.itsData.EventOpenPictureLibrary += this.HandleEventOpenPictureLibrary;
		this.itsData.EventActivateCamera += this.HandleEventActivateCamera;

		Application.runInBackground = true;

		this.itsDataStore = KGFAccessor.GetObject<TTDataStore>();
		this.itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsNetworkServer = KGFAccessor.GetObject<TTNetworkServer>();

		Application.targetFrameRate = TTGlobals.GetSettingTargetFramerate();

		bool theConsoleTrigger = TagtoolBuddy.CurrentBuildMode == BuildMode.Beta || TagtoolBuddy.AllowConsoleOutsideBeta;
		SRDebug.Instance.IsTriggerEnabled = theConsoleTrigger;

		string path = Application.dataPath;

		Invoke(nameof(CleanUpAfterStart), 1f);
		Invoke(nameof(CleanUpAfterStart), 2f);
	}

	private void CleanUpAfterStart()
	{
		StartCoroutine(CleanUp());
	}

	private void PrintUsedMemory()
	{
		long unityReservedMemory = UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong();
		long unityAllocatedMemory = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong();

		string unityReservedInGB = ((unityReservedMemory >> 10) / 1024).ToString();
		string unityAllocatedInGB = ((unityAllocatedMemory >> 10) / 1024).ToString();

		Debug.Log($"Used Memory: {unityAllocatedInGB}");
	}

	private IEnumerator CleanUp()
	{
		System.GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	private void HandleConsoleTrigger()
	{
		if (TagtoolBuddy.CurrentBuildMode == BuildMode.Beta)
		{
			SRDebug.Instance.IsTriggerEnabled = TagtoolBuddy.CurrentBuildMode == BuildMode.Beta;
            return;
		}

        SRDebug.Instance.IsTriggerEnabled = false;
	}

    private void HandleImageChosenUniversalPlatform(byte[] theRawBytes)
    {
        EventImageChosen?.Invoke(theRawBytes);
    }

    private void HandleImageChooserCancelledUniversalPlatform()
    {
        Debug.LogWarning($"universal image chooser cancelled.");
    }

	private void HandleEventDeleteLayer()
	{
		List<TTSceneGraphNode> theDeleteList = this.itsSceneGraph.GetSceneGraphRootNodesSelected();
		List<Guid> theDeleteGuidList = new List<Guid>();

		foreach (TTSceneGraphNode theNode in theDeleteList)
		{
			theDeleteGuidList.Add(theNode.GetID());
		}

		TTDrawCommandNodeDelete theNodeDeleteCommand = new TTDrawCommandNodeDelete();
		theNodeDeleteCommand.Init(theDeleteGuidList, true);
		this.itsDataStore.AddDrawCommand(theNodeDeleteCommand, false, true, false);
	}

	private void HandleEventFullScreenStart(bool theShowCloseButton)
	{
		this.itsModeBeforeFullscreen = this.itsData.GetGuiMode();
		this.itsData.SetGuiMode(TTData.eGuiMode.eFullScreen, true);
	}

	private void HandleEventFullScreenEnd()
	{
		this.itsData.SetGuiMode(this.itsModeBeforeFullscreen, true);
	}

	private void HandleEventOpenPictureLibrary()
	{
		this.OpenGallery();
	}

	private void HandleEventActivateCamera()
	{
		this.TakePicture();
	}

	public void OpenGallery()
	{
		this.itsNetworkServer.OnApplicationPauseByCamera();
		NativeGallery.GetImageFromGallery(this.HandleImagePathChosen);
	}

	public void TakePicture()
    {
        this.itsNetworkServer.OnApplicationPauseByCamera();
        NativeCamera.TakePicture(this.HandleImagePathChosen);
	}

	// the gallery and the camera hand in the path of the picture, or null when the user cancelled
	private void HandleImagePathChosen(string thePath)
	{
		if (thePath == null)
		{
			this.HandleImageChooserCancelledUniversalPlatform();
			return;
		}
		this.HandleImageChosenUniversalPlatform(System.IO.File.ReadAllBytes(thePath));
	}
}
