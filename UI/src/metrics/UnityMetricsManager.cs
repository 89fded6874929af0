/*
 * A static facade that sends game metrics to two Android bridges. Plain and keyed events, default
 * event data, debug logging and flushing go to SOLVEDEXMetrics; timed events, their ending, and
 * the user's age, gender and id go to SOLVEDEXFlurry. Init stores the game name and the device
 * identifier in static fields, logs the identifier, and initializes SOLVEDEXMetrics with the game
 * name and the local key string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace metrics {
	public class UnityMetricsManager {

		private static string gameName;
		private static string unityDeviceID;
		
		public UnityMetricsManager () {
		}
		
	/* SDK Wrappers */
	
		public static void Init (string game){
			string flurryKey = "";
			gameName = game;
			// SystemInfo.deviceUniqueIdentifier is read once and kept in a static field; the shown
			// code uses it only in the log line below.
			unityDeviceID = SystemInfo.deviceUniqueIdentifier;
			SOLVEDEXDebug.Log( "UnityMetricsManager::unityDeviceID: " + unityDeviceID );
			SOLVEDEXMetrics.Init(gameName, flurryKey);
		}

		public static void LogEvent(string eventID){
			SOLVEDEXMetrics.LogEvent( eventID );
		}

		public static void LogEvent(string eventID, string key, string value){
			SOLVEDEXMetrics.LogEvent( eventID, key, value );
		}

		public static void LogEvent(string eventID, Dictionary<string, string> eventParams){
			SOLVEDEXMetrics.LogEvent( eventID, eventParams );
		}

		public static void LogTimedEvent(string eventID){
			SOLVEDEXFlurry.LogEvent(eventID, true);
		}

		public static void LogTimedEvent(string eventID, string key, string value){
			// The single pair is wrapped in a new one-entry dictionary, so this overload always
			// reaches the Java call; the dictionary overload drops a null map silently.
			SOLVEDEXFlurry.LogEvent(eventID, new Dictionary<string, string>() { { key, value } }, true);
		}

		public static void LogTimedEvent(string eventID, Dictionary<string, string> eventParams){
			SOLVEDEXFlurry.LogEvent(eventID, eventParams, true);
		}
		
		public static void EndTimedEvent(string eventID, Dictionary<string, string> eventParams){
			// A null eventParams is ignored by SOLVEDEXFlurry, so the timed event is not ended.
			SOLVEDEXFlurry.EndTimedEvent(eventID, eventParams);
		}
		
		public static void SetAge(int age){
			SOLVEDEXFlurry.SetAge(age);
		}
		
		public static void SetGender(string gender){
			SOLVEDEXFlurry.SetGender(gender);
		}
		
		public static void SetUserId(string userID){
			SOLVEDEXFlurry.SetUserId(userID);
		}
		
		public static void setDebugLogging(bool loggingEnabled){
			SOLVEDEXMetrics.SetDebugLogging(loggingEnabled);
		}

		public static void SetDefaultEventData(string key, string value) {
			SOLVEDEXMetrics.SetDefaultEventData(key, value);
		}

		public static void flush(){
			SOLVEDEXMetrics.Flush();
		}
	}
}
