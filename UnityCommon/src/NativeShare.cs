/*
 * Bridges the game to a Java sharing manager on Android. The first call to HasPermissions or Share
 * runs initialize, which creates a persistent host GameObject for this component if none exists
 * and loads the Java class and the current activity; each entry point then binds the manager
 * singleton to that activity once. Permission results come back from Java as a string to
 * permissionRequestCallbackInternal, which turns them into two flags for
 * PermissionRequestCallback.
 */
using System;
using UnityEngine;

public class NativeShare : MonoBehaviour {
	
	private static NativeShare instance;
	private static bool initialized = false;
	
	// Permission callback
	public static Action<bool, bool> PermissionRequestCallback;
	
	// Permissions
	private const string WRITE_EXTERNAL_STORAGE = "WRITE_EXTERNAL_STORAGE";
	private const string PERMISSION_GRANTED = "PERMISSION_GRANTED";
	private const string PERMISSION_DENIED = "PERMISSION_DENIED";
	private const string PERMISSION_NEVER_ASK_AGAIN = "PERMISSION_NEVER_ASK_AGAIN";

	// Native Share GameObject
	private const string NATIVE_SHARE_NAME = "NativeShare";

    // For Android native actions
    private static AndroidJavaClass sharingManagerClass;
    private static AndroidJavaObject sharingManager;

    private static AndroidJavaObject activity;

	public void Awake () {
		instance = this;
		GameObject.DontDestroyOnLoad(this.gameObject);
		// UnitySendMessage finds the receiving GameObject by name, so the Java callback reaches
		// this component only if the name matches.
		if ( name != NATIVE_SHARE_NAME )
			name = NATIVE_SHARE_NAME;
    }

    // Initial setup
    static void initialize() {
		// Instance required for Android UI thread callbacks
		// Create instance if not available
		if ( instance == null ) {
			GameObject nativeObject = new GameObject();
			instance = nativeObject.AddComponent<NativeShare>();
			nativeObject.name = NATIVE_SHARE_NAME;
		}
        sharingManagerClass = new AndroidJavaClass("com.rentalia.sharing.SharingManager");
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        initialized = true;
    }

	/// <summary>
	/// Test permissions.
	/// </summary>
    public static void HasPermissions() {
		if ( !initialized )
			initialize();
        // Later calls reuse the bound manager, so setContext runs only once.
        if ( sharingManager == null && sharingManagerClass != null ) {
            sharingManager = sharingManagerClass.CallStatic<AndroidJavaObject>("instance");
            sharingManager.Call("setContext", new object[] { activity });
        }

        sharingManager.Call<bool>("HasPermissions", WRITE_EXTERNAL_STORAGE, true);
    }

	/// <summary>
	/// The name of the platform you want the shared msg to appear on.
	/// e.g. "facebook", "twitter", etc
	/// </summary>
	/// <param name="platform">Platform.</param>
	public static void Share(string platform, string msg, string subject, string imagePath, string url = "") {
		if ( !initialized )
			initialize();

		imagePath = string.Compare(platform, "google_plus", true) == 0 ? imagePath : "file://" + imagePath;
		
        if ( sharingManager == null && sharingManagerClass != null ) {
            sharingManager = sharingManagerClass.CallStatic<AndroidJavaObject>("instance");
            sharingManager.Call("setContext", new object[] { activity });
        }
		
        sharingManager.Call("Share", platform, imagePath, msg, subject);
    }
	
	// Permission callback internal
	// Receives callback from SharingManager via UnitySendMessage()
	void permissionRequestCallbackInternal(string message) {
		UnityEngine.Debug.Log("permissionRequestCallbackInternal message: " + message);
		// Only the exact granted string counts as granted, and the second flag is true only for
		// the never-ask-again reply, so a plain denial gives (false, false).
		bool status = (message == PERMISSION_GRANTED);
		if ( PermissionRequestCallback != null ) {
			UnityEngine.Debug.Log("PermissionRequestCallback: " + status);
			PermissionRequestCallback(status, message == PERMISSION_NEVER_ASK_AGAIN);
		}
	}
}
