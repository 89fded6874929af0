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
		}

		public static void LogTimedEvent(string eventID, string key, string value){
		}

		public static void LogTimedEvent(string eventID, Dictionary<string, string> eventParams){
		}
		
		public static void EndTimedEvent(string eventID, Dictionary<string, string> eventParams){
		}
		
		public static void SetAge(int age){
		}
		
		public static void SetGender(string gender){
		}
		
		public static void SetUserId(string userID){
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
