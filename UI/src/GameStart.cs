/*
 * Starts the game: the component that the first scene holds next to DLCManager and UIManager. It
 * registers the playerState store that the saves use, loads the saves, starts metrics and the
 * store, and runs DLCManager's startup with the scene's AllDataRef; once the player has tapped
 * through the splash, ad mediation data is requested.
 */
using System.Collections;
using UnityEngine;
using UnityCommon;
using UnityCommon.Util;
using Game;
using metrics;
using UnityIAP;

public class GameStart : MonoBehaviour
{
	public AllDataRef allDataRef;

	IEnumerator Start()
	{
		FileSystem playerState = new FileSystem();
		playerState.addDriver(new RawFileSystemDriver(Utils.GetSavePath("playerState", false, true)));
		VFS.AddFileSystem("playerState", playerState);

		DrawingManager.Instance.Load();
		DailyDrawingData.Instance.Load();
		StoreInventory.Instance.LoadPurchases();
		ColouringBookAdManager.Instance.LoadLocalAdData();
		if (ColouringBookAdManager.Instance.LocalAdData.InstallTime == DrawingManager.epoch)
		{
			// the first launch is the install
			ColouringBookAdManager.Instance.LocalAdData.registerInstallTime(System.DateTime.UtcNow);
			ColouringBookAdManager.Instance.SaveLocalAdData();
		}

		UnityMetricsManager.Init("colouring_book");
		UnityIAPHandler.Instance.Init();

		DLCManager.Instance.allDataRef = allDataRef;
		yield return DLCManager.Instance.StartCoroutine(DLCManager.Instance.DownloadCo());

		AdDataRequester.AppLoaded = true;
		AdDataRequester.requestMediationData();
	}
}
