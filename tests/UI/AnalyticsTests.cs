/*
 * Runs one pass of events through the metrics front ends and checks, in order, the full list of
 * calls the Android bridge recorded. Each front end's calls must reach its own Java class with its
 * arguments. A timed event that was never started, and a gender the code does not recognise, must
 * add nothing to that list.
 */
using metrics;
using UnityEngine;
using Xunit;

// Analytics: the metrics managers, Flurry, Tenjin and Tapjoy, each on its class of the device bridge.
[Collection("Engine")]
public class AnalyticsTests
{
    [Fact]
    public void EventsReachTheirDeviceClassesWithTheirData()
    {
        // The engine and the recorded calls are reset first because the final assertion compares
        // the whole ordered list, so any leftover or extra call fails the test.
        Engine.Reset();
        AndroidBridge.Calls.Clear();
        UnityMetricsManager.Init("book");
        UnityMetricsManager.LogEvent("undo", "k", "v");
        Metrics.MetricsManager.LogAdEvent("ad_show", "exit", "admob", "e");
        UnityMetricsManager.flush();
        SOLVEDEXFlurry.EndTimedEvent("draw", null);   // sends nothing, nor does an unknown gender
        UnityMetricsManager.SetGender("unknown");
        UnityMetricsManager.LogTimedEvent("draw", "k", "v");
        UnityMetricsManager.SetGender("Female");
        SOLVEDEXTenjin.trackPurchase("palette", 2.5);
        SOLVEDEXTapjoyEvents.TrackEvent("open", "menu");
        // These three prefixes only shorten the expected strings. The ad event's map takes plain
        // strings, while the timed event's key and value are each wrapped in a new
        // java.lang.String before the put.
        string M = "com.rentalia.metrics.SOLVEDEXMetrics.", F = "com.flurry.android.FlurryAgent.", A = "com.unity3d.player.UnityPlayer.currentActivity";
        Assert.Equal(new[] { A, A + ".getApplicationContext()", M + "init(" + A + ".getApplicationContext, book, )", M + "logEvent(undo, k, v)",
            "new java.util.HashMap()", "java.util.HashMap.put(placement, exit)", "java.util.HashMap.put(network, admob)",
            "java.util.HashMap.put(event_name, e)", M + "logEvent(ad_show, java.util.HashMap)", M + "flush()",
            "new java.util.HashMap()", "new java.lang.String(k)", "new java.lang.String(v)",
            "java.util.HashMap.put(new java.lang.String(k), new java.lang.String(v))", F + "logEvent(draw, new java.util.HashMap(), true)",
            F + "setGender(0)", "com.rentalia.tenjin.analytics.SOLVEDEXTenjin.trackPurchase(palette, 2.5)",
            "com.rentalia.ads.SOLVEDEXTapjoyEvents.trackEvent(open, menu)" }, AndroidBridge.Calls);
    }
}
