using System;
using System.Collections.Generic;
using metrics;
using UnityEngine;
using Xunit;

// Analytics: the metrics managers, Flurry, Tenjin and Tapjoy, each on its class of the device bridge.
[Collection("Engine")]
public class AnalyticsTests
{
    const string M = "com.rentalia.metrics.SOLVEDEXMetrics.", F = "com.flurry.android.FlurryAgent.";

    public AnalyticsTests()
    {
        Engine.Reset();
        AndroidBridge.Calls.Clear();
    }

    [Fact]
    public void MetricsManagersHandEveryEventWithItsDataToTheMetricsClass()
    {
        UnityMetricsManager.Init("colouring_book");
        UnityMetricsManager.LogEvent("start");
        UnityMetricsManager.LogEvent("undo", "k", "v");
        UnityMetricsManager.LogEvent("closed", new Dictionary<string, string> { { "fill_count", "3" } });
        Metrics.MetricsManager.LogAdEvent(Metrics.EventNames.AD_SHOW, "exit_drawing", "admob", "e", new Dictionary<string, string> { { "page_id", "7" } });
        UnityMetricsManager.SetDefaultEventData("lang", "fr");
        UnityMetricsManager.setDebugLogging(true);
        UnityMetricsManager.flush();
        Assert.Equal(new[] {
            "com.unity3d.player.UnityPlayer.currentActivity", "com.unity3d.player.UnityPlayer.currentActivity.getApplicationContext()",
            M + "init(com.unity3d.player.UnityPlayer.currentActivity.getApplicationContext, colouring_book, )",
            M + "logEvent(start)", M + "logEvent(undo, k, v)",
            "new java.util.HashMap()", "java.util.HashMap.put(fill_count, 3)", M + "logEvent(closed, java.util.HashMap)",
            "new java.util.HashMap()", "java.util.HashMap.put(page_id, 7)", "java.util.HashMap.put(placement, exit_drawing)",
            "java.util.HashMap.put(network, admob)", "java.util.HashMap.put(event_name, e)", M + "logEvent(ad_show, java.util.HashMap)",
            M + "setDefaultEventData(lang, fr)", M + "setDebugLogging(true)", M + "flush()" }, AndroidBridge.Calls);
        Assert.Equal(86400, Metrics.MetricsManager.ConvertToUnixTimestamp(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
    }

    [Fact]
    public void FlurryTenjinAndTapjoyCallTheirClasses()
    {
        SOLVEDEXFlurry.LogEvent("draw", null, false);   // these three send nothing
        SOLVEDEXFlurry.EndTimedEvent("draw", null);
        UnityMetricsManager.SetGender("unknown");
        UnityMetricsManager.LogTimedEvent("draw");
        UnityMetricsManager.LogTimedEvent("draw", "k", "v");
        UnityMetricsManager.EndTimedEvent("draw", new Dictionary<string, string>());
        UnityMetricsManager.SetAge(30);
        UnityMetricsManager.SetGender("Female");
        UnityMetricsManager.SetGender("Male");
        UnityMetricsManager.SetUserId("u1");
        SOLVEDEXTenjin.SendEvent("open");
        SOLVEDEXTenjin.SendEvent("level", 3);
        SOLVEDEXTenjin.trackPurchase("palette", 2.5);
        SOLVEDEXTapjoyEvents.TrackEvent("open");
        SOLVEDEXTapjoyEvents.TrackEvent("open", "menu");
        SOLVEDEXTapjoyEvents.TrackPurchase("palette", 2.5);
        SOLVEDEXTapjoyEvents.SetUserLevel(4);
        const string T = "com.rentalia.tenjin.analytics.SOLVEDEXTenjin.", J = "com.rentalia.ads.SOLVEDEXTapjoyEvents.";
        Assert.Equal(new[] {
            F + "logEvent(draw, true)",
            "new java.util.HashMap()", "new java.lang.String(k)", "new java.lang.String(v)",
            "java.util.HashMap.put(new java.lang.String(k), new java.lang.String(v))", F + "logEvent(draw, new java.util.HashMap(), true)",
            "new java.util.HashMap()", F + "endTimedEvent(draw, new java.util.HashMap())",
            F + "setAge(30)", F + "setGender(0)", F + "setGender(1)", F + "setUserId(u1)",
            T + "sendEvent(open)", T + "sendEvent(level, 3)", T + "trackPurchase(palette, 2.5)",
            J + "trackEvent(open)", J + "trackEvent(open, menu)", J + "trackPurchase(palette, 2.5)", J + "setUserLevel(4)" }, AndroidBridge.Calls);
    }
}
