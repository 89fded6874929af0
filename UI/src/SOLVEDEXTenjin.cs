/*
 * Sends events and purchases to a static Java plugin class on Android. Each call creates an
 * AndroidJavaClass for the class name, invokes one static method with the given arguments, and
 * then disposes the wrapper. Nothing is kept between calls.
 */
using System;
using UnityEngine;

public class SOLVEDEXTenjin
{
	private const String TENJIN_CLASS = "com.rentalia.tenjin.analytics.SOLVEDEXTenjin";
	
	public static void SendEvent(String eventName)
	{
		var tenjinPlugin = new AndroidJavaClass(TENJIN_CLASS);
		tenjinPlugin.CallStatic("sendEvent", eventName);
		tenjinPlugin.Dispose();
	}

	public static void SendEvent(String eventName, int eventData)
	{
		var tenjinPlugin = new AndroidJavaClass(TENJIN_CLASS);
		tenjinPlugin.CallStatic("sendEvent", eventName, eventData);
		tenjinPlugin.Dispose();
	}

  public static void trackPurchase(String purchaseId, double amount)
  {
    var tenjinPlugin = new AndroidJavaClass(TENJIN_CLASS);
    tenjinPlugin.CallStatic("trackPurchase", purchaseId, amount);
    tenjinPlugin.Dispose();
  }
}
