/*
 * Keeps per-placement ad cool-down timers and usage counters and persists them as JSON in the
 * player save file. ColouringBookAdManager owns one LocalAdData: RequestAd starts a 15-minute
 * cool-down and loads the placement, CanShowAd checks that cool-down, and LoadLocalAdData and
 * SaveLocalAdData move the data to and from disk. The enter-drawing, exit-drawing and launch
 * placements share one timer under the key "shared", so requesting any of them delays the others.
 * LocalAdData also carries AdDataRequester's static mediation expiry through the same JSON, so
 * that expiry survives restarts.
 */
using UnityEngine;
using System;
using javax.json;
using UnityCommon.Util;
using System.Collections.Generic;
using UnityCommon;
using ads;

public class ColouringBookAdManager : UnityCommon.Singleton.SingletonBehaviour<ColouringBookAdManager>
{
	private LocalAdData localAdData;

	private const string PLAYER_PACK_NAME = "playerState";
	private const string PLAYER_FOLDER_NAME = "player";
	private const string SAVE_FILE_NAME = "localAdData.sav";
	private const string LOCAL_AD_DATA = "local_ad_data";

	static protected JsonBuilderFactory JsonFactory = new JsonBuilderFactory ();

	public const string ENTER_DRAWING_PLACEMENT = "enter_drawing";
	public const string EXIT_DRAWING_PLACEMENT = "exit_drawing";
	public const string UNLOCK_DRAWING_PLACEMENT = "unlock_drawing";
	public const string ON_APP_LAUNCH = "on_app_launch";
	public const string RATE_APP_PLACEMENT = "rate_the_app";
	public const string SHARED = "shared";

	// The amount of time in ms the request is valid for
	private const int AD_FREQUENCY = 900000;
	/// <summary>
	/// Placements in this list are stored under SHARED instead of under their own names.
	/// </summary>
	private static List<string> sharedTimerPlacements = new List<string> () {
		ENTER_DRAWING_PLACEMENT,
		EXIT_DRAWING_PLACEMENT,
		ON_APP_LAUNCH
	};

	/// <summary>
	/// Provides default data until LoadLocalAdData replaces it.
	/// </summary>
	public ColouringBookAdManager ()
	{
		localAdData = new LocalAdData ();
	}

    public LocalAdData LocalAdData {
        get { return localAdData; }
    }

	/// <summary>
	/// Example: RequestAd("exit_drawing") at time T stores T plus 900000 ms (15 minutes) under
	/// "shared". CanShowAd("enter_drawing") then returns false until that time, while
	/// "unlock_drawing" keeps its own timer. The real placement name, not the shared key, is what
	/// gets loaded, and the data is saved on every call.
	/// </summary>
	public void RequestAd (string placement, bool loadPlacement = true)
	{
		string strPlacement = placement;
		if (sharedTimerPlacements.Contains (strPlacement)) {
			strPlacement = SHARED;
		}
		localAdData.modifyTime (strPlacement, DateTime.UtcNow.AddMilliseconds (AD_FREQUENCY));
		if (loadPlacement) {
			UnityAdManager.LoadPlacement (placement);
		}
		SaveLocalAdData ();
	}

	/// <summary>
	/// Returns true when the placement has no stored time (it reads back as DrawingManager.epoch)
	/// or when its stored expiry has passed.
	/// </summary>
	public bool CanShowAd (string placement)
	{
		if (sharedTimerPlacements.Contains (placement)) {
			placement = SHARED;
		}

		bool bShow = false;

		// If this date hasn't been set, then we can request an ad now.
		if (localAdData.getTime (placement) == DrawingManager.epoch) {
			bShow = true;
		} else if (DateTime.UtcNow >= localAdData.getTime (placement)) {
			bShow = true;
		}
		return bShow;
	}

	/// <summary>
	/// With no saved file, the current data is kept. A file without the local_ad_data key resets
	/// the data to defaults. Reading the JSON also sets AdDataRequester.MediationExpiry when that
	/// value is present.
	/// </summary>
	public void LoadLocalAdData ()
	{
		string localAdDataString = VFS.LoadStringFromFile (PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME);
		if (localAdDataString == null) {
			return;
		}
			
		JsonReader jr = JsonReader.createReader (localAdDataString);
		JsonObject json = jr.readObject ();
		if (json.containsKey (LOCAL_AD_DATA)) {
			localAdData = new LocalAdData (json.getJsonObject (LOCAL_AD_DATA));
		} else {
			localAdData = new LocalAdData ();
		}
	}

	/// <summary>
	/// Wraps the data under the local_ad_data key, which is where LoadLocalAdData looks for it.
	/// </summary>
	public void SaveLocalAdData ()
	{
		JsonObjectBuilder json = JsonFactory.createObjectBuilder ();
		json.add (LOCAL_AD_DATA, localAdData.toJson ());
		VFS.SaveStringToFile (PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME, json.build ().toString ());
	}
}

/// <summary>
/// Holds usage statistics and placement expiry times in a form that round-trips through JSON.
/// Counters only increase, through the register methods. Every JSON key is optional; a missing one
/// leaves its default.
/// </summary>
public class LocalAdData
{
	protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory ();
	private const string TIMESTAMPS = "ad_timestamps";
	private const string INSTALL_TIME = "install_time";
	private const string NEW_PAGES_COLOURED = "new_pages_coloured";
	private const string COLOUR_OPERATIONS = "colour_operations";
	private const string RATED_APP = "rated_app";
	private const string MEDIATION_EXPIRY = "mediation_expiry";
	private const string UNIQUE_PAGES_COLOURED = "unique_pages_coloured";

	/// <summary>
	/// Sorted by placement name, so the saved array order is stable.
	/// </summary>
	private SortedDictionary<string, DateTime> times = new SortedDictionary<string, DateTime> ();
	private DateTime installTime = new DateTime (1970, 1, 1, 0, 0, 0); //Epoch
	private int colourOperations = 0;
	private int newPagesColoured = 0;
	private int ratedApp = 0;
	private int uniquePagesColoured = 0;

	public LocalAdData ()
	{
	}

	public LocalAdData (JsonObject json)
	{
		if (json.containsKey (TIMESTAMPS)) {
			times = jsonArrayToList (json.getJsonArray (TIMESTAMPS));
		}
		if (json.containsKey (INSTALL_TIME)) {
			// Times are stored as milliseconds counted from DrawingManager.epoch.
			installTime = DrawingManager.epoch.AddMilliseconds (json.getJsonNumber (INSTALL_TIME).longValue ());
		}
		if (json.containsKey (NEW_PAGES_COLOURED)) {
			newPagesColoured = json.getInt (NEW_PAGES_COLOURED);
		}
		if (json.containsKey (COLOUR_OPERATIONS)) {
			colourOperations = json.getInt (COLOUR_OPERATIONS);
		}
		if (json.containsKey(RATED_APP)) {
			ratedApp = json.getInt (RATED_APP);
		}
		if (json.containsKey(MEDIATION_EXPIRY)) {
			// Writes shared static state rather than a field of this object.
			AdDataRequester.MediationExpiry = DrawingManager.epoch.AddMilliseconds (json.getJsonNumber (MEDIATION_EXPIRY).longValue ());
		}
		if (json.containsKey(UNIQUE_PAGES_COLOURED)) {
			uniquePagesColoured = json.getInt (UNIQUE_PAGES_COLOURED);
		}


	}

	public int ColourOperations {
		get { return colourOperations; }
	}

	public int NewPagesColoured {
		get { return newPagesColoured; }
	}

	public DateTime InstallTime {
		get { return installTime; }
	}

	public int RatedApp {
		get { return ratedApp; }
	}

	public int UniquePagesColoured {
		get { return uniquePagesColoured; }
	}

	public JsonObject toJson ()
	{
		JsonObjectBuilder json = JsonFactory.createObjectBuilder ();
		json.add (TIMESTAMPS, listToJsonArray (times));
		json.add (INSTALL_TIME, Utils.TimeSinceEpoch (installTime));
		json.add (NEW_PAGES_COLOURED, newPagesColoured);
		json.add (COLOUR_OPERATIONS, colourOperations);
		json.add (RATED_APP, ratedApp);
		// Reads the static mediation expiry so it is saved alongside these counters.
		json.add (MEDIATION_EXPIRY, Utils.TimeSinceEpoch (AdDataRequester.MediationExpiry));
		json.add (UNIQUE_PAGES_COLOURED, uniquePagesColoured);
		return json.build ();
	}

	/// <summary>
	/// Each entry becomes a two-element array of placement name and time, for example ["shared",
	/// milliseconds].
	/// </summary>
	private static JsonArray listToJsonArray (SortedDictionary<string, DateTime> dict)
	{
		JsonArrayBuilder arr = JsonFactory.createArrayBuilder ();
		foreach (KeyValuePair<string, DateTime> entry in dict) {
			JsonArrayBuilder pair = JsonFactory.createArrayBuilder ();
			pair.add (entry.Key);
			pair.add (Utils.TimeSinceEpoch (entry.Value));
			arr.add (pair.build ());
		}
		return arr.build ();
	}

	/// <summary>
	/// Expects the name-and-milliseconds pairs written by listToJsonArray; a name that appears
	/// twice makes Add throw.
	/// </summary>
	private static SortedDictionary<string,DateTime> jsonArrayToList (JsonArray contents)
	{
		SortedDictionary<string,DateTime> temp = new SortedDictionary<string, DateTime> ();
		for (int i = 0; i < contents.size (); ++i) {
			JsonArray arrPair = contents.getJsonArray (i);

			temp.Add (arrPair.getString (0), DrawingManager.epoch.AddMilliseconds (arrPair.getJsonNumber (1).longValue ()));
		}
		return temp;
	}

	/// <summary>
	/// Inserts or overwrites, so the latest expiry given for a placement always wins.
	/// </summary>
	public void modifyTime (string placement, DateTime time)
	{
		if (times.ContainsKey (placement)) {
			times [placement] = time;
		} else {
			times.Add (placement, time);
		}
	}

	/// <summary>
	/// Missing placements read as DrawingManager.epoch, which CanShowAd treats as never requested.
	/// </summary>
	public DateTime getTime (string placement)
	{
		if (times.ContainsKey (placement)) {
			return times [placement];
		}
		return DrawingManager.epoch;
	}

	public void registerColorEvent ()
	{
		++colourOperations;
	}

	public void registerNewPageColor ()
	{
		++newPagesColoured;
	}

	public void registerInstallTime (DateTime now)
	{
		installTime = now;
	}

	public void registerShownRateGame ()
	{
		++ratedApp;
	}

	public void registerUniquePageColored ()
	{
		++uniquePagesColoured;
	}

}
