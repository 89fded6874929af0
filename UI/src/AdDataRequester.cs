/*
 * Throttles mediation-data requests to at most one per hour unless forced, and sends a freshly
 * rebuilt set of usage statistics each time. All state is static, so every instance and caller
 * shares one expiry and one parameter dictionary. LocalAdData also writes the expiry into the
 * saved ad data and reads it back. Pause and resume events do nothing until other code sets
 * AppLoaded; after that, pausing saves the local ad data and resuming triggers a request that may
 * be throttled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ads;

public class AdDataRequester : MonoBehaviour
{
	/// <summary>
	/// Starts at DrawingManager.epoch, so the first request always passes the expiry check.
	/// </summary>
	private static DateTime mediationExpiry = DrawingManager.epoch;
	private static Dictionary<string, string> mediationParams = null;
	private static bool requestingMediation = false;
	private static bool appLoaded = false;

	// The amount of time in ms the request is valid for
	private const int AD_FREQUENCY = 3600000;

	public static bool RequestingMediation {
		get { return requestingMediation; }
		set { requestingMediation = value; }
	}

	public static DateTime MediationExpiry {
		get { return mediationExpiry; }
		set { mediationExpiry = value; }
	}

	public static bool AppLoaded {
		set { appLoaded = value; }
	}

	/// <summary>
	/// Returns null until a request has built the dictionary; after that it rebuilds the values
	/// before returning them.
	/// </summary>
	private static Dictionary<string,string> getMediationParams ()
	{
		if (mediationParams != null) {
			updateMediationParams ();
		}
		return mediationParams;	
	}

	/// <summary>
	/// The expiry moves forward before the request is sent. A call at time T therefore blocks
	/// further unforced calls until T plus 3600000 ms (one hour), whatever the request's outcome.
	/// </summary>
	public static void requestMediationData (bool forceRequest = false)
	{
		if (forceRequest || DateTime.UtcNow >= mediationExpiry) {
			mediationExpiry = DateTime.UtcNow.AddMilliseconds (AD_FREQUENCY);
			updateMediationParams ();
			RequestingMediation = true;
			string userID = "0";
			UnityAdManager.GetMediationData (userID, mediationParams, string.Empty, true);
		}
	}

	private static void updateMediationParams ()
	{
		if (mediationParams == null) {
			mediationParams = new Dictionary<string,string> ();
		}

		// A lang value already in the dictionary wins over the current localization language, so
		// the first language sent is kept on every rebuild.
		string strLang = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.CurrentLanguage;
		if (mediationParams.ContainsKey ("lang")) {
			strLang = mediationParams ["lang"];
		}

		// Clearing before re-adding keeps Add from meeting existing keys; the rebuilt set always
		// holds the same seven keys.
		mediationParams.Clear ();
		mediationParams.Add ("game", "colouring_book");
		mediationParams.Add ("platform", "android");
		mediationParams.Add ("lang", strLang);
		mediationParams.Add ("colourOperations", 
            UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.ColourOperations.ToString ());
		// Seconds with a fractional part, counted from the stored install time. For example, 90
		// minutes after the install time the value starts at 5400.
		mediationParams.Add ("timeSinceInstallSeconds", 
            (DateTime.UtcNow - UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.InstallTime).
			TotalSeconds.ToString ());
		mediationParams.Add ("newPagesColoured", 
            UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.NewPagesColoured.ToString ());
		mediationParams.Add ("ratedApp", 
            UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.RatedApp.ToString ());
		mediationParams.Add ("uniquePagesColoured", 
            UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.LocalAdData.UniquePagesColoured.ToString ());
	}

	void OnApplicationPause (bool paused)
	{
		// Events are ignored until AppLoaded has been set, so pauses during startup neither save
		// nor request.
		if (appLoaded) {
			if (paused) {
				UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>.Instance.SaveLocalAdData ();
			} else {
				requestMediationData ();
			}
		}
	}
}
