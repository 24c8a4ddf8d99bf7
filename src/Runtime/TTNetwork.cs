/*
 * Holds the local network identity and discovery settings. It creates a random network id each run
 * and builds the discovery broadcast string from the app version, the build number and the network
 * name. That string is pushed to TTNetworkDiscovery once TTFileIO finishes reading data, and again
 * whenever the name changes. When hosting, the discovery server is stopped and restarted so the
 * new string is broadcast. The class also tracks the host/client role with a change event, defines
 * the numeric message ids, posts icon-tagged GUI messages and checks for internet access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Networking;

public class TTNetwork : KGFObject
{

	private TTNetworkDiscovery itsNetworkDiscovery;
	private TTFileIO itsFileIO;

	/// <summary>
	/// This field is static and is given a new Guid string in Start, so it differs on every launch.
	/// GetNetworkID returns null until some TTNetwork instance has run Start.
	/// </summary>
	private static string itsNetworkID;

	private TTGuiMessageSystem itsMessageSystem;

	public enum eNetworkType {eHost,eClient,eNone}
	private eNetworkType itsNetworkType = eNetworkType.eNone;

	public int itsPort;

	public bool GetEnableLogging()
	{
		return itsEnableLogging;
	}

	public bool itsEnableLogging = false;

	void Start(){
		itsNetworkID = Guid.NewGuid().ToString();
		itsNetworkDiscovery =  GetComponent<TTNetworkDiscovery>();
		itsFileIO = KGFAccessor.GetObject<TTFileIO>();
		itsFileIO.EventFinishedReadingAllData+=HandleEventReadingAllData;
	}
	private void HandleEventReadingAllData()
	{
        RefreshBroadcastData();
	}
	private void RefreshBroadcastData()
	{

		// The broadcast string has the form version;build;name followed by a terminating NUL
		// character.
		string theData = itsFileIO.GetVersion();
		theData+=";";
		theData+=itsFileIO.GetBuildNumber();
		theData+=";";
		theData+=GetNetworkName();
		theData+="\0";
        itsNetworkDiscovery.BroadcastData = theData;  

		// A running host is stopped and restarted so it broadcasts the new string. For a client or
		// no role, only the stored data is updated.
		if(GetNetworkType()==eNetworkType.eHost)
		{
			itsNetworkDiscovery.Stop();
			StartCoroutine(WaitForBroadcastShutdownThenRestart());
		}
	}

    private IEnumerator WaitForBroadcastShutdownThenRestart()
    {
		// One end-of-frame wait separates the Stop call from StartServer.
		yield return new WaitForEndOfFrame();
        itsNetworkDiscovery.StartServer();
    }

	public static string GetNetworkID()
	{
		return itsNetworkID;
	}

	public eNetworkType GetNetworkType()
	{
		return itsNetworkType;
	}
	public void SetNetworkType(eNetworkType theType)
	{
		// The event is raised on every call, even when the type is unchanged.
		itsNetworkType = theType;
		if (EventChangedNetworkType != null)
		{
			EventChangedNetworkType(itsNetworkType);
		}
	}

	public Action<eNetworkType> EventChangedNetworkType;
	public Action EventNetworkNameChanged;

	/// <summary>
	/// These are the numeric message ids; each must stay unique. Most client-to-server ids have a
	/// server-to-all-clients counterpart exactly 300 higher, for example NodeSyncTransform 61 and
	/// 361, or LineCommandBlock 84 and 384. Client connect is 48 and its broadcast 348, while the
	/// client-list request 49 is answered by 250.
	/// </summary>
	public class NetworkMessageType
	{
		public const int MsgType_Highest = 47;
		// Client Commands To Server
		public const int C2S_ClientConnect = 48;
		public const int C2S_RequestClientList = 49;
		public const int C2S_AddDrawCommandAnimationAdd = 50;
		public const int C2S_AddDrawCommandAnimationDelete = 51;
		public const int C2S_AddDrawCommandLineAddPoint = 52;
		public const int C2S_AddDrawCommandLineInit = 53;
		public const int C2S_AddDrawCommandLineFinish = 54;
		public const int C2S_AddDrawCommandNodeCreateLayer = 55;
		public const int C2S_AddDrawCommandNodeCreateGroup = 56;
		public const int C2S_AddDrawCommandNodeCreateImage = 57;
		public const int C2S_AddDrawCommandNodeCreateViewport = 58;
		public const int C2S_AddDrawCommandNodeDelete = 59;
		public const int C2S_AddDrawCommandIncludeFile = 60;
		public const int C2S_NodeSyncTransform = 61;
		public const int C2S_NodeSyncAlpha = 62;
		public const int C2S_NodeSyncDepth = 63;
		public const int C2S_NodeSyncAnimationSpeed = 64;
		public const int C2S_NodeLock = 65;
		public const int C2S_NodeLockActive = 66;
		public const int C2S_NodeBake = 67;
		public const int C2S_TimeSync = 68;
		public const int C2S_AnimationTimesSync = 69;
		public const int C2S_AnimationsPlayPause = 70;
		public const int C2S_AnimationsOffset = 71;
		public const int C2S_AnimationStrengthLinear = 72;
		public const int C2S_AnimationManualControl = 73;
		public const int C2S_BackgroundColor = 74;
		public const int C2S_AimTrailCreate = 75;
		public const int C2S_AimTrailDestroy = 76;
		public const int C2S_AimTrailSetPosition = 77;
		public const int C2S_SendBigDataToAll = 78;
		public const int C2S_SendBigDataToOne = 79;
		public const int C2S_NodeDuplicate = 80;
		public const int C2S_LayerSetPointCount = 81;
		public const int C2S_CanvasChanged = 82;
		public const int C2S_NodesFreeze = 83;
		public const int C2S_LineCommandBlock = 84;
		public const int C2S_ClientNameChanged = 85;

		// Server Commands To Client
		public const int S2C_MessageReceived = 148;
		public const int S2AC_SendBigDataToAll = 150;
		public const int S2AC_SendBigDataToOne = 151;
		public const int S2C_ReplyClientList = 250;
		public const int S2AC_ClientConnected = 348;
		public const int S2AC_ClientDisconnected = 349;
		public const int S2AC_AddDrawCommandAnimationAdd = 350;
		public const int S2AC_AddDrawCommandAnimationDelete = 351;
		public const int S2AC_AddDrawCommandLineAddPoint = 352;
		public const int S2AC_AddDrawCommandLineInit = 353;
		public const int S2AC_AddDrawCommandLineFinish=354;
		public const int S2AC_AddDrawCommandNodeCreateLayer=355;
		public const int S2AC_AddDrawCommandNodeCreateGroup=356;
		public const int S2AC_AddDrawCommandNodeCreateImage=357;
		public const int S2AC_AddDrawCommandNodeCreateViewport=358;
		public const int S2AC_AddDrawCommandNodeDelete=359;
		public const int S2AC_AddDrawCommandIncludeFile=360;
		public const int S2AC_NodeSyncTransform = 361;
		public const int S2AC_NodeSyncAlpha = 362;
		public const int S2AC_NodeSyncDepth = 363;
		public const int S2AC_NodeSyncAnimationSpeed = 364;
		public const int S2AC_NodeLock = 365;
		public const int S2AC_NodeLockActive = 366;
		public const int S2AC_NodeBake = 367;
		public const int S2AC_TimeSync = 368;
		public const int S2AC_AnimationsTimeSync = 369;
		public const int S2AC_AnimationPlayPause = 370;
		public const int S2AC_AnimationOffset = 371;
		public const int S2AC_AnimationStrengthLinear = 372;
		public const int S2AC_AnimationManualControl = 373;
		public const int S2AC_BackgroundColor = 374;
		public const int S2AC_AimTrailCreate = 375;
		public const int S2AC_AimTrailDestroy = 376;
		public const int S2AC_AimTrailSetPosition = 377;
		public const int S2AC_LayerSetPointCount = 381;
		public const int S2AC_CanvasChanged = 382;
		public const int S2AC_NodesFreeze = 383;
		public const int S2AC_LineCommandBlock = 384;
	}

	/// <summary>
	/// This is the PlayerPrefs key under which the chosen network name is saved.
	/// </summary>
	private static string itsPlayerPrefsNetworkName = "TagtoolNetworkID";

	public UnityEngine.Texture2D itsWlanIcon;
	public UnityEngine.Texture2D itsChainIcon;

	/// <summary>
	/// Changes the name of the network in the background. Only effects new entering connections not already connected ones.
	/// </summary>
	/// <param name="theNetworkName"></param>
	public void SetNetworkName(string theNetworkName)
	{
		PlayerPrefs.SetString(itsPlayerPrefsNetworkName, theNetworkName);

		RefreshBroadcastData();
		if(EventNetworkNameChanged!=null)
		{
			EventNetworkNameChanged();
		}
	}

	public string GetNetworkName()
	{
		// The saved name is used if one exists. A missing key or an empty saved string both fall
		// back to the device name.
		string theName = SystemInfo.deviceName;
		string theNetworkNameSaved = PlayerPrefs.GetString(itsPlayerPrefsNetworkName, theName);
		if(theNetworkNameSaved==string.Empty)
		{
			theNetworkNameSaved = theName;
		}
		return theNetworkNameSaved;
	}

	public void ShowGuiMessage(string theMessage, bool theUseChainIcon = false, string color = "")
	{
		TTGuiMessage theMessageTmp = new TTGuiMessage();
		// The chain icon is used when theUseChainIcon is set, and the WLAN icon otherwise. The
		// same flag is also passed on to the message system.
		if(theUseChainIcon){
			theMessageTmp.itsTexture = itsChainIcon;
		}
		else{
			theMessageTmp.itsTexture = itsWlanIcon;
		}			
		theMessageTmp.itsMessage = theMessage;
		TTGuiMessageSystem.AddMessageStatic(theMessageTmp, theUseChainIcon, color);
	}

	public void ShowGuiMessageCombined(string theMessage, string partToCombine,  bool theUseChainIcon = false, bool addToEnd = false)
	{
		TTGuiMessage theMessageTmp = new TTGuiMessage();
		if(theUseChainIcon){
			theMessageTmp.itsTexture = itsChainIcon;
		}
		else{
			theMessageTmp.itsTexture = itsWlanIcon;
		}			
		theMessageTmp.itsMessage = theMessage;
		// partToCombine and addToEnd are handed unchanged to the message system's combined
		// variant.
		TTGuiMessageSystem.AddMessageStaticCombined(theMessageTmp, partToCombine, theUseChainIcon, addToEnd);
	}

	public bool GetIsNetworkDiscoveryRunning()
	{
		return itsNetworkDiscovery.IsRunning;
	}

	public void StopDiscovery()
	{
		itsNetworkDiscovery.Stop();
	}

	/// <summary>
	/// Sends a GET request to google.com with a new HttpClient that is disposed after each call. A
	/// success status code counts as access.
	/// </summary>
	public async Task<bool> HasInternetAccess(bool sendMessage=true)
    {
        try
        {
            using (var client = new System.Net.Http.HttpClient())
            {
               bool res = (await client.GetAsync("http://google.com")).IsSuccessStatusCode;
			   // The no-internet message is shown only when sendMessage is true and the request
			   // completed with a non-success status.
			   if(!res & sendMessage){
			   	TTGuiMessageSystem.AddMessageStatic("MSG_NoInternetConnection");
			   }
			   return res;
            }
        }
        catch
        {
			// Any exception, such as a failed connection, is treated as no access and returns
			// false.
			if(sendMessage){
				TTGuiMessageSystem.AddMessageStatic("MSG_NoInternetConnection");
			}
            return false;
        }
    }
}
