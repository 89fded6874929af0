using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityCommon;
using DLC;
using System;
using UI.Popups;
using javax.json;

public class DLCManager : MonoBehaviour
{
	static DLCManager Instance_ = null;

	SplashScreen splashScreen;

	public AllDataRef allDataRef
	{ 
		get;
		set;
	}

	public IEnumerator DownloadCo(bool showAds = false)
	{
		if (!UIManager.Instance.splashScreenPanel.gameObject.activeSelf)
		{
			UIManager.Instance.splashScreenPanel.gameObject.SetActive(true);
		}
		splashScreen = UIManager.Instance.GetComponentInChildren<SplashScreen>();
		splashScreen.Tapped = false;

		GlobalLookupManager.OnStatusUpdate += DoStatusUpdate;

		DoStatusUpdate("STATUS_DLC_STARTUP");

		yield return StartCoroutine(GlobalLookupManager.Instance.Startup());

		// check if we need to hit up the dlc server
		string dlcUrl = null;
		string clientPlatform = "pc";
#if BUILD_TYPE_ANDROID_AMAZON
		clientPlatform = "android";
#elif BUILD_TYPE_ANDROID
		clientPlatform = "android";
#elif BUILD_TYPE_IOS
		clientPlatform = "ios";
#endif


		DoStatusUpdate("STATUS_DLC_FETCH");

		string clientVersionString = ClientVersion.GetClientVersionString();
		int dlcRevision = ClientVersion.Revision;
		Version clientVersion = new Version(clientVersionString);

		WWW dlcRequest = new WWW(string.Format("https://dlc-lookup.example/DlcLookup?game_id=13&platform={0}&client_version={1}", clientPlatform, clientVersion));
		SOLVEDEXDebug.Log("Checking DLC: " + dlcRequest.url);

		while (!dlcRequest.isDone)
		{
			yield return null;
		}

		
		if (string.IsNullOrEmpty(dlcRequest.error))
		{
			try
			{
				JsonReader r = JsonReader.createReader(dlcRequest.text);
				JsonObject o = r.readObject();

				if (o.containsKey("newest_dlc"))
				{
					JsonObject newestObject = o.getJsonObject("newest_dlc");
					Version minClientVersion = new Version(newestObject.getString("min_client_version"));
					
					if (clientVersion.CompareTo(minClientVersion) < 0)
					{
						// use supported version instead of newest since client is too old
						if (o.containsKey("newest_supported_dlc"))
						{
							newestObject = o.getJsonObject("newest_supported_dlc");
						}
						else
						{
							newestObject = null;
						}
						showUpdatePopup = true;
					}

					if (newestObject != null)
					{
						dlcUrl = newestObject.getString("dlc_url");
						dlcRevision = newestObject.getInt("dlc_version");
					}
					else
					{
						dlcUrl = null;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to parse DLC info " + dlcRequest.text + "\n" + e.Message + "\n" + e.StackTrace);
				// do nothing as bad as this might be, it's better than winding up on the splash screen with no way to recover and no way
				// to let the user know what went wrong
			}
		}
		dlcRequest.Dispose();

		DoStatusUpdate("STATUS_DLC_UPDATE");
		yield return StartCoroutine(GlobalLookupManager.Instance.UpdateDLC(dlcRevision, dlcUrl, true));

		GlobalLookupManager.OnStatusUpdate -= DoStatusUpdate;

		yield return StartCoroutine(SOLVEDEXLocalization.Instance.Load());

		yield return StartCoroutine(AllData.Load(allDataRef));

		DoStatusUpdate("STATUS_INIT_GAME");
		yield return null;

		DoStatusUpdate(string.Empty);
		SOLVEDEXDebug.Log("Startup Complete");
		splashScreen.ShowTapToContinue();

		if (showUpdatePopup)
		{
			ConfirmPopup popup = UIManager.Instance.CreatePopup<ConfirmPopup>();
			popup.Init("CLIENT_UPDATE_TITLE", "CLIENT_UPDATE_DESC", "UPDATE");
			popup.OnConfirm += () =>
			{
				string urlKey = "URL_STORE_ANDROID";
			#if BUILD_TYPE_ANDROID_AMAZON
				urlKey = "URL_STORE_AMAZON";
			#elif BUILD_TYPE_ANDROID
				urlKey = "URL_STORE_ANDROID";
			#elif BUILD_TYPE_IOS
				urlKey = "URL_STORE_APPLE";
			#endif
				Application.OpenURL(SOLVEDEXLocalization.Instance.getString(urlKey));
			};
		}

		yield return StartCoroutine(TapToContinueCo(showAds));
	}

	void DoStatusUpdate(string text, float numerator = 0f, float denominator = 0f)
	{
		if (splashScreen == null)
		{
			return;
		}

		if (denominator > 0)
		{
			splashScreen.UpdateStatus(string.Format("{0}: {1:0.0}%", SOLVEDEXLocalization.Instance.getString(text), Mathf.Round((numerator * 10)) / 10));
		}
		else
		{
			splashScreen.UpdateStatus(SOLVEDEXLocalization.Instance.getString(text));
		}
	}

	public IEnumerator TapToContinueCo(bool showAds = false)
	{
		while (!splashScreen.Tapped)
		{
			yield return null;
		}
		UIManager.Instance.StartupComplete();

		Canvas.ForceUpdateCanvases();

		if (showAds)
		{
			yield break;
		}
		
		yield return null;
		yield return Resources.UnloadUnusedAssets();
	}

	public IEnumerator DownloadBookCo(string bundleId)
	{
		yield return GlobalLookupManager.Instance.LoadBundleAsync(bundleId, false);
		Debug.Log("Finished Downloading Book");
	}

	public static DLCManager Instance
	{
		get
		{
			return Instance_;
		}
	}

	private void Awake()
	{
		if (Instance_)
		{
			DestroyImmediate(gameObject);
		}
		else
		{
			DontDestroyOnLoad(transform.gameObject);
			Instance_ = this;
		}
	}

	public bool showUpdatePopup { 
		get; 
		private set; 
	}
}
