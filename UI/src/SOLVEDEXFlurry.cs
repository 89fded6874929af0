/*
 * Forwards analytics calls from C# to the Java FlurryAgent class through raw JNI on Android. Each
 * public static method passes its arguments to a private method of the same name. That private
 * method finds the Java class and static method by name and JNI signature, packs the arguments
 * into a jvalue array and invokes the method. The overloads that take a dictionary first copy it
 * entry by entry into a new java.util.HashMap. No state is kept between calls, so every call
 * repeats the class and method lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class SOLVEDEXFlurry
{

	public SOLVEDEXFlurry()
	{
	}

	/// <summary>
	/// isTimed is forwarded unchanged as the Java boolean argument; UnityMetricsManager's timed
	/// wrappers always pass true.
	/// </summary>
	public static void LogEvent(string eventName, bool isTimed){
		logEvent(eventName, isTimed);
	}
	
	/// <summary>
	/// A null dictionary returns before any JNI work, so nothing is logged; pass an empty
	/// dictionary to log an event with no parameters.
	/// </summary>
	public static void LogEvent(string eventName, Dictionary<string, string> parameters, bool isTimed){
		if(parameters == null){
			return;
		}
		logEventWithParameters(eventName, parameters, isTimed);
	}
	
	/// <summary>
	/// Same null rule as the logging overload: with a null dictionary the Java endTimedEvent is
	/// never called.
	/// </summary>
	public static void EndTimedEvent(string eventName, Dictionary<string, string> parameters){
		if(parameters == null){
			return;
		}
		endTimedEvent(eventName, parameters);
	}
	
	public static void SetAge(int age){
		setAge(age);
	}
	
	public static void SetGender(string gender){
		setGender(gender);
	}
	
	public static void SetUserId(string userId){
		setUserId(userId);
	}
	
	// Native calls
	private static void logEvent(string eventName, bool isTimed){
		// The class is found by its slash-separated JNI name on every call, because nothing is
		// cached in C#.
		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
        // The descriptor must match the Java overload exactly: a String and a boolean, returning a
        // FlurryEventRecordStatus object.
        System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                                                                "logEvent",
                                                                "(Ljava/lang/String;Z)Lcom/flurry/android/FlurryEventRecordStatus;");

		jvalue[] parameters = new jvalue[2];
        parameters[0].l = AndroidJNI.NewStringUTF(eventName);
        parameters[1].z = isTimed;

        // An object-returning call is needed because the Java method returns a status object,
        // which is discarded here.
        AndroidJNI.CallStaticObjectMethod(jniClassRef, jniMethodId, parameters);
	}
	
	private static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed){
		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
		// Same Java method name as above; the Map in the descriptor selects the three-argument
		// overload.
		System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                            													"logEvent",
                            													"(Ljava/lang/String;Ljava/util/Map;Z)Lcom/flurry/android/FlurryEventRecordStatus;"
		                            											);

		// The using block disposes the HashMap wrapper only after the static call below has read
		// its raw object pointer.
		using(AndroidJavaObject jniMap  = new AndroidJavaObject("java.util.HashMap")) {
			// put is resolved once per call and reused for each dictionary entry.
			System.IntPtr jniMethodPut = AndroidJNIHelper.GetMethodID(jniMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
			object[] args = new object[2];
			foreach (KeyValuePair<string, string> kvp in parameters) {
				// Each key and value becomes a Java String wrapper that is disposed right after
				// put, once the map holds the entry.
				using( AndroidJavaObject jniKey = new AndroidJavaObject("java.lang.String", kvp.Key) ){
					using( AndroidJavaObject jniValue = new AndroidJavaObject("java.lang.String", kvp.Value) ){
						args[0] = jniKey;
						args[1] = jniValue;
						AndroidJNI.CallObjectMethod(jniMap.GetRawObject(), jniMethodPut, AndroidJNIHelper.CreateJNIArgArray(args));
					}
				}
			}

			// The slot order must follow the descriptor: event name, then the map, then the
			// boolean.
			jvalue[] jniArgs = new jvalue[3];
			jniArgs[0].l = AndroidJNI.NewStringUTF(eventName);
			jniArgs[1].l = jniMap.GetRawObject();
			jniArgs[2].z = isTimed;
			AndroidJNI.CallStaticObjectMethod(jniClassRef, jniMethodId, jniArgs);
		}
	}
	
	private static void endTimedEvent(string eventName, Dictionary<string, string> parameters){
		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
        // endTimedEvent returns void (V), so it is invoked with CallStaticVoidMethod below.
        System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                                                                "endTimedEvent",
                                                                "(Ljava/lang/String;Ljava/util/Map;)V"
		                                                        );


		using(AndroidJavaObject jniMap  = new AndroidJavaObject("java.util.HashMap")) {
			System.IntPtr jniMethodPut = AndroidJNIHelper.GetMethodID(jniMap.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
			object[] args = new object[2];
			foreach (KeyValuePair<string, string> kvp in parameters) {
				using( AndroidJavaObject jniKey = new AndroidJavaObject("java.lang.String", kvp.Key) ){
					using( AndroidJavaObject jniValue = new AndroidJavaObject("java.lang.String", kvp.Value) ){
						args[0] = jniKey;
						args[1] = jniValue;
						AndroidJNI.CallObjectMethod(jniMap.GetRawObject(), jniMethodPut, AndroidJNIHelper.CreateJNIArgArray(args));
					}
				}
			}

			// Two slots only: unlike logging, ending an event takes no boolean.
			jvalue[] jniArgs = new jvalue[2];
			jniArgs[0].l = AndroidJNI.NewStringUTF(eventName);
			jniArgs[1].l = jniMap.GetRawObject();
			AndroidJNI.CallStaticVoidMethod(jniClassRef, jniMethodId, jniArgs);
		}
	}
	
	private static void setAge(int age){
		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
        System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                                                                "setAge",
                                                                "(I)V"
		                                                        );

		jvalue[] jniArgs = new jvalue[1];
		// The i field carries a Java int, matching the (I)V descriptor.
		jniArgs[0].i = age;
		AndroidJNI.CallStaticVoidMethod(jniClassRef, jniMethodId, jniArgs);
	}
	
	private static void setGender(string gender){
		byte jgender;
		// The match ignores case: "Female" gives 0 and "MALE" gives 1; any other text returns
		// before any JNI call, and a null gender throws from ToLower.
		if(gender.ToLower().Equals("male")){
			jgender = 1;
		}else if(gender.ToLower().Equals("female")){
			jgender = 0;
		}else{
			return;
		}

		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
        System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                                                                "setGender",
                                                                "(B)V"
		                                                        );

		jvalue[] jniArgs = new jvalue[1];
		// The b field carries a Java byte, matching the (B)V descriptor.
		jniArgs[0].b = jgender;
		AndroidJNI.CallStaticVoidMethod(jniClassRef, jniMethodId, jniArgs);
	}
	
	private static void setUserId(string userId){
		System.IntPtr jniClass = AndroidJNI.FindClass("com/flurry/android/FlurryAgent");
        System.IntPtr jniClassRef = AndroidJNI.NewLocalRef(jniClass);
        System.IntPtr jniMethodId = AndroidJNI.GetStaticMethodID(jniClassRef,
                                                                "setUserId",
                                                                "(Ljava/lang/String;)V"
		                                                        );

		jvalue[] jniArgs = new jvalue[1];
		// The C# string is converted to a new Java string for the single String argument.
		jniArgs[0].l = AndroidJNI.NewStringUTF(userId);
		AndroidJNI.CallStaticVoidMethod(jniClassRef, jniMethodId, jniArgs);
	}
	
}
