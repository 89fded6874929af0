/*
 * Passes metrics calls from C# to a static Java metrics class through raw JNI on Android. Each
 * public method forwards to a private one. That private method finds the class, resolves the
 * static method by name and JNI signature, fills a jvalue array, makes the call, and then deletes
 * the local references it created. Init passes the application context taken from Unity's current
 * activity. The dictionary overload builds a java.util.HashMap from the pairs before calling. No
 * C# state is kept, so every call repeats the lookups.
 */
using UnityEngine;
using System.Collections.Generic;

namespace metrics {
	public class SOLVEDEXMetrics {
		
		public SOLVEDEXMetrics () {
		}

		public static void Init(string gameName, string gameKey) {
			init(gameName, gameKey);
		}
		
		public static void LogEvent(string eventID) {
			logEvent(eventID);
		}

		public static void LogEvent(string eventID, string key, string value) {
			logEvent(eventID, key, value);
		}

		public static void LogEvent(string eventID, Dictionary<string, string> kvPairs) {
			logEvent(eventID, kvPairs);
		}

		public static void SetDefaultEventData(string key, string value) {
			setDefaultEventData(key, value);
		}

		public static void SetDebugLogging(bool enableLogging) {
			setDebugLogging(enableLogging);
		}
		
		public static void Flush() {
			metrics_flush();
		}

		private static void init(string gameName, string gameKey) {

            // NewLocalRef makes a second reference to the class; both are deleted at the end of
            // the method.
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "init",
                                                                 "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;)V");

            // The Java init takes an android.content.Context; it is taken as the application
            // context of the activity that UnityPlayer exposes as currentActivity.
            var unityPlayerCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayerCls.GetStatic<AndroidJavaObject>("currentActivity");
            var context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            jvalue[] parameters = new jvalue[3];
			// Only the raw pointer goes into the array, so the context wrapper must stay alive
			// until the call returns; it is disposed after the call.
			parameters[0].l = context.GetRawObject();
            parameters[1].l = AndroidJNI.NewStringUTF(gameName);
            parameters[2].l = AndroidJNI.NewStringUTF(gameKey);
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);
            // Only the two NewStringUTF strings are deleted here; the context reference belongs to
            // its AndroidJavaObject and is released by Dispose.
            AndroidJNI.DeleteLocalRef(parameters[1].l);
            AndroidJNI.DeleteLocalRef(parameters[2].l);
            context.Dispose();
            currentActivity.Dispose();
            unityPlayerCls.Dispose();

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}
		
		private static void logEvent(string eventID) {
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "logEvent",
                                                                 "(Ljava/lang/String;)V");

            jvalue[] parameters = new jvalue[1];
            parameters[0].l = AndroidJNI.NewStringUTF(eventID);
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);
            // Deleting the string after the call keeps this method from adding local references to
            // the calling thread.
            AndroidJNI.DeleteLocalRef(parameters[0].l);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}

		private static void logEvent(string eventID, string key, string value) {
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "logEvent",
                                                                 "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");

            // Three strings in the descriptor's order: event id, key, value; all three are deleted
            // once the call returns.
            jvalue[] parameters = new jvalue[3];
            parameters[0].l = AndroidJNI.NewStringUTF(eventID);
            parameters[1].l = AndroidJNI.NewStringUTF(key);
            parameters[2].l = AndroidJNI.NewStringUTF(value);
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);
            AndroidJNI.DeleteLocalRef(parameters[0].l);
            AndroidJNI.DeleteLocalRef(parameters[1].l);
            AndroidJNI.DeleteLocalRef(parameters[2].l);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}

		private static void logEvent(string eventID, Dictionary<string, string> kvPairs) {
            // The map is built with bare JNI calls: the class, then its no-argument constructor
            // "<init>" with descriptor ()V, then a new instance.
            System.IntPtr class_obj_hash_map = AndroidJNI.FindClass("java/util/HashMap");
            System.IntPtr method_id_ctor = AndroidJNI.GetMethodID(class_obj_hash_map, "<init>", "()V");
            System.IntPtr hash_map_obj = AndroidJNI.NewObject(class_obj_hash_map, method_id_ctor, new jvalue[0]);
            System.IntPtr method_id_put = AndroidJNI.GetMethodID(class_obj_hash_map, "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

            // A null dictionary throws here, because this overload does not check for null the way
            // SOLVEDEXFlurry does.
            foreach (KeyValuePair<string, string> kvp in kvPairs) {
                jvalue[] paramsPut = new jvalue[2];
                paramsPut[0].l = AndroidJNI.NewStringUTF(kvp.Key);
                paramsPut[1].l = AndroidJNI.NewStringUTF(kvp.Value);
                // put's return value (the previous value) is ignored; with duplicate keys the
                // later put replaces the earlier one.
                AndroidJNI.CallObjectMethod(hash_map_obj, method_id_put, paramsPut);
                // The key and value strings are deleted right after put, since the map keeps its
                // own references. This holds the local reference count steady for large
                // dictionaries.
                AndroidJNI.DeleteLocalRef(paramsPut[0].l);
                AndroidJNI.DeleteLocalRef(paramsPut[1].l);
            }

            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "logEvent",
                                                                 "(Ljava/lang/String;Ljava/util/Map;)V");

            jvalue[] parameters = new jvalue[2];
            parameters[0].l = AndroidJNI.NewStringUTF(eventID);
            // The raw HashMap pointer is passed as the object argument and stays valid until it is
            // deleted below.
            parameters[1].l = hash_map_obj;
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);
            AndroidJNI.DeleteLocalRef(parameters[0].l);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
            
            // The HashMap class and instance references are released last, after the Java call has
            // used the map.
            AndroidJNI.DeleteLocalRef(class_obj_hash_map);
            AndroidJNI.DeleteLocalRef(hash_map_obj);
		}

		private static void setDefaultEventData(string key, string value) {
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "setDefaultEventData",
                                                                 "(Ljava/lang/String;Ljava/lang/String;)V");

            jvalue[] parameters = new jvalue[3];
            parameters[0].l = AndroidJNI.NewStringUTF(key);
            parameters[1].l = AndroidJNI.NewStringUTF(value);
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);
            AndroidJNI.DeleteLocalRef(parameters[0].l);
            AndroidJNI.DeleteLocalRef(parameters[1].l);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}

		private static void setDebugLogging(bool enableLogging) {
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "setDebugLogging",
                                                                 "(Z)V");

            jvalue[] parameters = new jvalue[1];
            // The z field carries the Java boolean for the (Z)V descriptor.
            parameters[0].z = enableLogging;
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}
		
		private static void metrics_flush() {
            System.IntPtr class_obj = AndroidJNI.FindClass("com/rentalia/metrics/SOLVEDEXMetrics");
            System.IntPtr class_obj_ref = AndroidJNI.NewLocalRef(class_obj);
            // The Java flush takes no arguments, per its ()V descriptor.
            System.IntPtr method_id = AndroidJNI.GetStaticMethodID(class_obj_ref,
                                                                 "flush", "()V");

            jvalue[] parameters = new jvalue[1];
            AndroidJNI.CallStaticVoidMethod(class_obj_ref, method_id, parameters);

            AndroidJNI.DeleteLocalRef(class_obj);
            AndroidJNI.DeleteLocalRef(class_obj_ref);
		}
	}
}
