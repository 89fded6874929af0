/*
 * Bridges the game to an Android ad mediation library in both directions. Public static methods
 * format their arguments and call static Java methods through raw JNI. Each wrapper catches and
 * logs failures, so callers get a default value instead of an exception. The single persistent
 * instance kept by Awake receives string messages from the native side, parses comma-separated or
 * JSON payloads, and raises the matching static events. Static fields link the two directions:
 * showing an ad saves and mutes the game volume, and a later dismissal, or a failure after a show,
 * restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityCommon.Util;
using UnityEngine;

namespace ads
{
    /// <summary>
    /// As a MonoBehaviour it exists only on a GameObject. The instance kept by Awake is the object
    /// whose private handlers below receive the native messages.
    /// </summary>
    public class UnityAdManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance that runs Awake and never reset in this class. Later instances
        /// destroy themselves instead of replacing it.
        /// </summary>
        public static UnityAdManager Instance;
        /// <summary>
        /// Volume to restore after an ad. ShowPlacement and adDidShow write it, and adDidFail and
        /// adDidDismiss read it. It starts at 1.0, so a dismiss that arrives before any show
        /// restores full volume.
        /// </summary>
        private static float gameVolume = 1.0f;
        /// <summary>
        /// True between adDidShow and the next adDidFail or adDidDismiss. It lets adDidFail restore
        /// the volume only when an ad actually muted it.
        /// </summary>
        private static bool adShown;

        #region static implementation
        // Raised when get tapjoy points action completes
        public delegate void TapjoyCallback (int points);
        public static event TapjoyCallback onTapjoyPointsReceived;
        
        // Raised when mediation succeeds or fails
        public delegate void MediationSucceededCallback ();
        public delegate void MediationFailedCallback ();
        public static event MediationSucceededCallback onMediationSucceeded;
        public static event MediationFailedCallback onMediationFailed;
        
        // Raised when news list matches to deep link event succeeds or fails
        public delegate void NewsListSucceededCallback (string data);
        public delegate void NewsListFailedCallback ();
        public static event NewsListSucceededCallback onNewsListSucceeded;
        public static event NewsListFailedCallback onNewsListFailed;
        
        // Raised when we send an event depending on the change in state of an interstitial ad
        public delegate void AdDidFailCallback (string placement, string network, string eventName);
        public delegate void AdDidLoadCallback (string placement, string network, string eventName);
        public delegate void AdDidShowCallback (string placement, string network, string eventName);
        public delegate void AdDidDismissCallback (string placement, string network, string eventName);
        public delegate void AdWasClickedCallback (string placement, string network, string eventName, string additionalData);
        public static event AdDidFailCallback onAdDidFail;
        public static event AdDidLoadCallback onAdDidLoad;
        public static event AdDidShowCallback onAdDidShow;
        public static event AdDidDismissCallback onAdDidDismiss;
        public static event AdWasClickedCallback onAdWasClicked;
        
        // Raised when we are notified of a deep link
        public delegate void SendDeepLinkMsgCallback(string action, Dictionary<string,string> queryDict);
        public static event SendDeepLinkMsgCallback onSendDeepLinkMsg;

        #endregion

        /// <summary>
        /// Keeps exactly one receiver alive. When Instance is already set, the newcomer's whole
        /// GameObject is destroyed at once, so any other components on that object are destroyed
        /// with it.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                // Already have a single global instance of this object. Additional instances should be destroyed.
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
            else
            {
                // Survives scene loads, so native callbacks that arrive after a scene change still
                // find this object.
                UnityEngine.Object.DontDestroyOnLoad(transform.gameObject);
                Instance = this;
            }
		}
		
        // Use this for initialization
        void Start()
        {
        }
        
        #region calls to native AAR

        // Requests mediation data from the native mediator.
        public static void GetMediationData(string userID, Dictionary<string,string> extraParams, string paramsFromServer = "", bool autoClearOldData = true)
        {
            // Builds key=value pairs, each followed by '&', in the dictionary's enumeration order,
            // with keys and values appended verbatim. Both extraParams and paramsFromServer are
            // dereferenced, so neither may be null.
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string,string> kvp in extraParams){
                builder.Append(kvp.Key);
                builder.Append("=");
                builder.Append(kvp.Value);
                builder.Append("&");
            }

            // With extraParams {a:1, b:2} the builder holds "a=1&b=2&". A non-empty
            // paramsFromServer such as "c=3" goes after that trailing '&', giving "a=1&b=2&c=3";
            // otherwise the '&' is trimmed to give "a=1&b=2". An empty dictionary with an empty
            // server string yields "".
            if (paramsFromServer.Length > 0)
            {
                builder.Append(paramsFromServer);
            }

            else if (builder.Length > 0)
            {
                // Removes only the final '&'. The length guard keeps an empty builder from being
                // shortened below zero.
                builder.Length--;
            }
            
            getMediationData(userID, builder.ToString(), autoClearOldData);
        }

        // Clears the cache of mediation data.
        public static void ClearMediationData()
        {
            clearMediationData();
        }
        
        // Starts loading a placement
        public static void LoadPlacement (string placement, string paramsToSend = "")
        {
            // The report goes out before the load request, and each runs inside its own try/catch,
            // so a failed report does not stop the load.
            createReport("load", placement);

            loadPlacement(placement, paramsToSend);
        }
        
        // Shows a placement
        public static void ShowPlacement (string placement, string paramsToSend = "", bool requireLoad = true, bool requireLoadingIndicator = false)
        {
            // Saves the current volume before the show request. adDidShow saves it again just
            // before muting, and adDidFail or adDidDismiss restore whichever value was saved last.
            gameVolume = AudioListener.volume;

            createReport("show", placement);

            showPlacement(placement, paramsToSend, requireLoad, requireLoadingIndicator);
        }
        
        // Return true if the placement is loaded locally, false otherwise
        public static bool IsPlacementLoaded(string placement)
        {
            // isPlacementLoaded logs any native failure and reports false, so false here can mean
            // an error as well as an unloaded placement.
            return isPlacementLoaded(placement);
        }
        
        // Return true if the placement exists for the current mediation, false otherwise
        public static bool HasPlacement(string placement)
        {
            // As with IsPlacementLoaded, false is also the result when the native call fails.
            return hasPlacement(placement);
        }
        
        // Marks an action as completed.
        public static void CompleteAction (string network, string action)
        {
            completeAction(network, action);
        }
        
        // Requests tapjoy points. onTapjoyPointsReceived is raised when we have the result.
        public static void GetTapjoyPoints ()
        {
            getTapjoyPoints();
        }
		
		// Returns the current native ads for a placement.
		public static NativeAdPlacement GetNativeAdPlacement(string placement)
		{
            // An empty string from the native side makes this return null before any image is
            // fetched. That includes the string.Empty that getNativeAdPlacement returns after a
            // caught exception.
            string json = getNativeAdPlacement(placement);
            if (string.IsNullOrEmpty(json)) return null;
            // Either array may be null when the native side returns no data or the call fails, and
            // NativeAd stores the null as is.
            byte[] mainImgData = getNativeAdMainImg(placement);
            byte[] iconImgData = getNativeAdIconImg(placement);
            Debug.Log("json = " + json);
            return new NativeAdPlacement(json,mainImgData,iconImgData);
		}
        
        public static void SendImpression (NativeAd ad)
        {
            // Called from NativeAd.reportImpression. Only the ad's id and placementName cross to
            // the native side, so its other fields play no part in the report.
            sendNativeAdImpression (ad.id, ad.placementName);
        }
        
        public static void SendClick (NativeAd ad)
        {
            sendNativeAdClick(ad.id, ad.placementName);
        }
        
        // Requests the current news list
        public static void GetNewsListData(string userID, string placement, Dictionary<string,string> extraParams, bool autoClearOldData = true)
        {
            // There is no server string to append here, so the trailing '&' is always trimmed once
            // any pair is written. For example, {k:v} gives "k=v" and an empty dictionary gives
            // "".
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string,string> kvp in extraParams){
                builder.Append(kvp.Key);
                builder.Append("=");
                builder.Append(kvp.Value);
                builder.Append("&");
            }
            
            if (builder.Length > 0)
            {
                builder.Length--;
            }
            getNewsListData(userID, placement, builder.ToString(), autoClearOldData);
        }

        #endregion
        
        #region calls to underlying platform
        // Calls through to the underlying platform
        private static void getMediationData (string userID, string paramsToSend, bool autoClearOldData)
        {
			try {	
				// Every JNI wrapper below uses this sequence: find the Java class, take a second
				// local reference to it, look up the static method by name and signature, box
				// arguments into a jvalue array, make the call, and delete the local references it
				// created. Any exception along the way is logged by the catch and swallowed.
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				// obj is a second local reference to the same class. It is the receiver for the
				// static lookup and call, and both references are deleted at the end.
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// JNI signature notation: two java.lang.String parameters, a boolean (Z) and a
				// void return (V). It has to match the Java method exactly for the lookup to find
				// it.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "getMediationData", "(Ljava/lang/String;Ljava/lang/String;Z)V");
				jvalue[] args = new jvalue[3];
				// NewStringUTF creates Java string local references, and these are deleted right
				// after the call.
				args [0].l = AndroidJNI.NewStringUTF (userID);
				args [1].l = AndroidJNI.NewStringUTF (paramsToSend);
                // The z field of the jvalue union carries a Java boolean.
                args [2].z = autoClearOldData;
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				// Local references are released explicitly because JNI limits how many can be live
				// at once.
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

		/// <summary>
		/// Returns the placement JSON produced by the Java side, or string.Empty after a caught
		/// exception. GetNativeAdPlacement treats empty and null the same way.
		/// </summary>
		private static string getNativeAdPlacement(string placement) 
		{
            string result = string.Empty;
            try
            {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "getNativePlacementJson", "(Ljava/lang/String;)Ljava/lang/String;");
				jvalue[] args = new jvalue[1];
				args [0].l = AndroidJNI.NewStringUTF (placement);
				// CallStaticStringMethod hands back an already converted C# string.
				result = AndroidJNI.CallStaticStringMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);	
			}
			catch (Exception e){
				Debug.LogFormat ("Native Java Exception: {0}", e.Message);
				result = string.Empty;
			}
			return result;
		}
		
        /// <summary>
        /// Returns the main image bytes for the placement, or null when the Java method returns no
        /// array or the call fails.
        /// </summary>
        private static byte[] getNativeAdMainImg(string placement) 
		{
			byte[] result = null;
			try {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// "[B" in the signature is a Java byte[] return type.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "getNativeMainImgData", "(Ljava/lang/String;)[B");
				jvalue[] args = new jvalue[1];
				args [0].l = AndroidJNI.NewStringUTF (placement);
                // A Java null arrives as IntPtr.Zero. Only a real array is converted to a managed
                // byte[], after which its local reference is deleted.
                IntPtr resultPtr = AndroidJNI.CallStaticObjectMethod(obj, methodID, args);
                if (resultPtr != IntPtr.Zero)
                {
                    result = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(resultPtr);
                    AndroidJNI.DeleteLocalRef(resultPtr);
                }
				AndroidJNI.DeleteLocalRef (args [0].l);
	    		AndroidJNI.DeleteLocalRef (cls);
                AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e){
				Debug.LogFormat ("Native Java Exception: {0}", e.Message);
				result = null;
			}
			return result;
		}

        /// <summary>
        /// Same steps as getNativeAdMainImg, but it calls getNativeIconImgData.
        /// </summary>
        private static byte[] getNativeAdIconImg(string placement)
        {
            byte[] result = null;
            try
            {
                IntPtr cls = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr obj = AndroidJNI.NewLocalRef(cls);
                IntPtr methodID = AndroidJNI.GetStaticMethodID(obj, "getNativeIconImgData", "(Ljava/lang/String;)[B");
                jvalue[] args = new jvalue[1];
                args[0].l = AndroidJNI.NewStringUTF(placement);
                IntPtr resultPtr = AndroidJNI.CallStaticObjectMethod(obj, methodID, args);
                if (resultPtr != IntPtr.Zero)
                {
                    result = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(resultPtr);
                    AndroidJNI.DeleteLocalRef(resultPtr);
                }
                AndroidJNI.DeleteLocalRef(args[0].l);
                AndroidJNI.DeleteLocalRef(cls);
                AndroidJNI.DeleteLocalRef(obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// The id travels as a Java int in field i and the placement as a string. Only the string
        /// reference needs deleting, because an int is not a reference.
        /// </summary>
        private static void sendNativeAdImpression(int id, string placement)
        {
            try
            {
                IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr obj = AndroidJNI.NewLocalRef (cls);
                // "I" is an int parameter, so this signature reads (int, String) returning void.
                IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "reportNativeAdImpression", "(ILjava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args [0].i = id;
                args [1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
                AndroidJNI.DeleteLocalRef (args [1].l);
                AndroidJNI.DeleteLocalRef (cls);
                AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Mirrors sendNativeAdImpression but calls reportNativeAdClick.
        /// </summary>
        private static void sendNativeAdClick(int id, string placement)
        {
            try
            {
                IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr obj = AndroidJNI.NewLocalRef (cls);
                IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "reportNativeAdClick", "(ILjava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args [0].i = id;
                args [1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
                AndroidJNI.DeleteLocalRef (args [1].l);
                AndroidJNI.DeleteLocalRef (cls);
                AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        // Calls through to the underlying platform
        private static void getNewsListData (string userID, string placement, string paramsToSend, bool autoClearOldData)
        {
            try
            {
				// Targets a different Java class from the mediator wrappers.
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXNewsList");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// Arguments go in the order userID, placement, the joined params string, and the
				// auto-clear flag as a boolean.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "getNewsListData", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Z)V");
				jvalue[] args = new jvalue[4];
				args [0].l = AndroidJNI.NewStringUTF (userID);
				args [1].l = AndroidJNI.NewStringUTF (placement);
				args [2].l = AndroidJNI.NewStringUTF (paramsToSend);
                args [3].z = autoClearOldData;
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
				AndroidJNI.DeleteLocalRef (args [2].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

        // Clears all cached mediation data, set by getMediationData()
        private static void clearMediationData()
        {
            try
            {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// "()V" takes no arguments, so an empty jvalue array is passed.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "clearMediationData", "()V");
				jvalue[] args = new jvalue[0];
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
	    		AndroidJNI.DeleteLocalRef (cls);
	    		AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }

        // Calls through to the Mediation Manager
        private static void loadPlacement (string placement, string extraDataForNetwork)
        {
            try
            {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "loadPlacement", "(Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] args = new jvalue[2];
				// Sent even when empty. LoadPlacement's default of "" produces an empty Java
				// string, not a null reference.
				args [0].l = AndroidJNI.NewStringUTF (placement);
				args [1].l = AndroidJNI.NewStringUTF (extraDataForNetwork);
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
	    		AndroidJNI.DeleteLocalRef (cls);
	    		AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        
        // Calls through to the Mediation Manager
        private static void showPlacement (string placement, string extraDataForNetwork, bool requireLoad, bool requireLoadingIndicator)
        {
            try
            {    
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// The two Z entries are requireLoad and requireLoadingIndicator, which fill slots
				// 2 and 3 in that order.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "showPlacement", "(Ljava/lang/String;Ljava/lang/String;ZZ)V");
				jvalue[] args = new jvalue[4];
				args [0].l = AndroidJNI.NewStringUTF (placement);
				args [1].l = AndroidJNI.NewStringUTF (extraDataForNetwork);
				args [2].z = requireLoad;
				args [3].z = requireLoadingIndicator;
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
	    		AndroidJNI.DeleteLocalRef (cls);
	    		AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        // Calls through to the mediation manager
        private static bool isPlacementLoaded(string placement)
        {
            try {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "isPlacementLoaded", "(Ljava/lang/String;)Z");
				jvalue[] args = new jvalue[1];
				args [0].l = AndroidJNI.NewStringUTF (placement);
				// The result is held in a local and returned only after cleanup. The catch path
				// returns false instead.
				bool loaded = AndroidJNI.CallStaticBooleanMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
				return loaded;
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                return false;
            }
        }
        
        // Calls through to the mediation manager
        private static bool hasPlacement(string placement)
        {
            try {
                Debug.Log("UnityAdManager.hasPlacement() placement = " + placement);
                
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "hasPlacement", "(Ljava/lang/String;)Z");
				jvalue[] args = new jvalue[1];
				args [0].l = AndroidJNI.NewStringUTF (placement);
				bool has = AndroidJNI.CallStaticBooleanMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
				return has;
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
                return false;
            }
        }
        
        // Calls through to the underlying platform
        private static void createReport (string reportType, string placement)
        {
            try
            {
				// Uses a separate reporting Java class. reportType is the literal "load" from
				// LoadPlacement or "show" from ShowPlacement.
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXReporter");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "createSuperReport", "(Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] args = new jvalue[2];
				args [0].l = AndroidJNI.NewStringUTF (reportType);
				args [1].l = AndroidJNI.NewStringUTF (placement);
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        private static void completeAction (string network, string action)
        {
            try
            {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "completeAction", "(Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] args = new jvalue[2];
				args [0].l = AndroidJNI.NewStringUTF (network);
				args [1].l = AndroidJNI.NewStringUTF (action);
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (args [0].l);
				AndroidJNI.DeleteLocalRef (args [1].l);
				AndroidJNI.DeleteLocalRef (cls);
    			AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        
        // Calls through to the underlying platform to get points
        private static void getTapjoyPoints ()
        {
            try
            {
				IntPtr cls = AndroidJNI.FindClass ("com/rentalia/ads/SOLVEDEXMediator");
				IntPtr obj = AndroidJNI.NewLocalRef (cls);
				// The void call only starts the request. The total comes back later as a message
				// to sendTapjoyPoints.
				IntPtr methodID = AndroidJNI.GetStaticMethodID (obj, "getTapjoyPoints", "()V");
				jvalue[] args = new jvalue[0];
				AndroidJNI.CallStaticVoidMethod (obj, methodID, args);
				AndroidJNI.DeleteLocalRef (cls);
				AndroidJNI.DeleteLocalRef (obj);
            }
            catch (Exception e)
            {
                Debug.LogFormat ("Native Java Exception: {0}", e.Message);
            }
        }
        #endregion
        #region messages from native AAR

        // called from our native Java SDK wrapper, this method sends an event through to
        // any UnityAdManagerListeners that might be added
        private void sendTapjoyPoints(string pointsTotal)
        {
            // Convert.ToInt32 turns null into 0. It throws on text that is not an integer or is
            // outside int range, and in that case the event is not raised.
            int points = System.Convert.ToInt32(pointsTotal);
            
            SOLVEDEXDebug.Log("sending tapjoy points: " + points);

            // The null check skips raising the event when nobody has subscribed. Because the
            // events are static, subscribers stay attached until they unsubscribe.
            if (onTapjoyPointsReceived != null)
                onTapjoyPointsReceived(points);
        }
        
        // Called when mediation fails
        private void mediationFailed (string param)
        {
            SOLVEDEXDebug.Log("mediation failed");
			if (onMediationFailed != null)
				onMediationFailed();
        }
        
        // Called when mediation succeeds
        private void mediationSucceeded (string param)
        {
            SOLVEDEXDebug.Log("mediation succeeded");
			if (onMediationSucceeded != null)
				onMediationSucceeded();
        }

        // Called when the news list fails
        private void newsListFailed ()
        {
            SOLVEDEXDebug.Log("news list failed");
            if (onNewsListFailed != null)
                onNewsListFailed();
        }
        
        // Called when the news list succeeds
        private void newsListSucceeded (string placement)
        {
            SOLVEDEXDebug.Log("news list succeeded");
            if (onNewsListSucceeded != null)
                onNewsListSucceeded(placement);
        }
        
        // Called when the native adapter sends an adDidFail event
        private void adDidFail (string param)
        {
            // param is read as "placement,network". Only those two fields are forwarded, and the
            // event name is passed as empty. A param without a comma throws at tokens[1] before
            // any subscriber runs.
            SOLVEDEXDebug.Log("ad did fail: " + param);
            // Restores the volume only after adDidShow has muted it. A failure that arrives before
            // any show leaves a volume the player changed since ShowPlacement untouched.
            if (adShown)
                AudioListener.volume = gameVolume;
            adShown = false;
            var tokens = param.Split(',');
            if (onAdDidFail != null)
                onAdDidFail (tokens[0], tokens[1], string.Empty);
        }

        // Called when the native adapter sends an adDidLoad event
        private void adDidLoad (string param)
        {
            SOLVEDEXDebug.Log("ad did load: " + param);
            var tokens = param.Split(',');
            if (onAdDidLoad != null)
                onAdDidLoad (tokens[0], tokens[1], string.Empty);
        }
        
        // Called when the native adapter sends an adDidShow event
        private void adDidShow (string param)
        {
            SOLVEDEXDebug.Log("ad did show: " + param);
            // Saves the live volume before muting. For example, 0.8 is stored, the listener drops
            // to 0, and adDidDismiss later puts 0.8 back.
            gameVolume = AudioListener.volume;
            AudioListener.volume = 0.0f;
            adShown = true;
            var tokens = param.Split(',');
            if (onAdDidShow != null)
                onAdDidShow (tokens[0], tokens[1], string.Empty);
        }
        
        // Called when the native adapter sends an adDidDismiss event
        private void adDidDismiss (string param)
        {
            SOLVEDEXDebug.Log("ad did dismiss: " + param);
            // Restores unconditionally, unlike adDidFail. A dismiss with no prior show sets the
            // volume to the last saved value, which starts at 1.0.
            AudioListener.volume = gameVolume;
            adShown = false;
            var tokens = param.Split(',');
            if (onAdDidDismiss != null)
                onAdDidDismiss (tokens[0], tokens[1], string.Empty);
        }
        
        // Called when the native adapter sends an adWasClicked event
        private void adWasClicked (string param)
        {
            SOLVEDEXDebug.Log("ad was clicked: " + param);
            
            // Click messages carry four comma-separated fields: placement, network, event name and
            // extra data. A comma inside the extra data splits it into more tokens, and only
            // tokens[3] is forwarded. Fewer than four fields throws at tokens[2] or tokens[3].
            var tokens = param.Split(',');
            if (onAdWasClicked != null)
                onAdWasClicked (tokens[0], tokens[1], tokens[2], tokens[3]);
        }
        
		private void sendDeepLinkMsg(string param)
		{		
			// param is a JSON object holding a string "action" and a "params" object. A missing
			// "params" object makes Cast throw on null.
			var hashtable = MiniJsonExtensions.hashtableFromJson(param);
			string action = hashtable["action"] as string;
			var paramsHash = hashtable["params"] as Hashtable;
			// Copies the non-generic Hashtable into a Dictionary for the event. Keys and values
			// are both cast to string, so a number or nested object among the values throws
			// InvalidCastException.
			Dictionary<string, string> newParams = paramsHash.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value);
			
			if (onSendDeepLinkMsg != null)
				onSendDeepLinkMsg(action, newParams);
		}
        #endregion
    }
}
