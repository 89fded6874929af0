/*
 * Forwards analytics calls to static methods of a Java class through Unity's Android bridge. Each
 * call opens a fresh AndroidJavaClass, invokes one static method by name with the given arguments,
 * and then disposes the handle, so nothing is cached between calls.
 */
using UnityEngine;

public class SOLVEDEXTapjoyEvents
{
	private const string TAPJOY_CLASS = "com.rentalia.ads.SOLVEDEXTapjoyEvents";
	
	public static void TrackEvent(string eventName)
	{
		AndroidJavaClass jc = new AndroidJavaClass(TAPJOY_CLASS);
		jc.CallStatic("trackEvent", eventName);
		jc.Dispose();
	}

	public static void TrackEvent(string eventName, string eventData)
	{
		AndroidJavaClass jc = new AndroidJavaClass(TAPJOY_CLASS);
		jc.CallStatic("trackEvent", eventName, eventData);
		jc.Dispose();
	}

	public static void TrackPurchase(string productIdentifier, double price)
	{
		AndroidJavaClass jc = new AndroidJavaClass(TAPJOY_CLASS);
		jc.CallStatic("trackPurchase", productIdentifier, price);
		jc.Dispose();
	}

	public static void SetUserLevel(int userLevel)
	{
		AndroidJavaClass jc = new AndroidJavaClass(TAPJOY_CLASS);
		jc.CallStatic("setUserLevel", userLevel);
		jc.Dispose();
	}
}
