using System;
using System.Collections.Generic;
using System.Linq;
using ads;
using UI.Menus;
using UnityCommon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The ads: UnityAdManager on the device bridge, native ads, the sponsored button and the ad rules.
[Collection("Engine")]
public class AdsTests : IDisposable
{
    const string Med = "com.rentalia.ads.SOLVEDEXMediator.";
    readonly GameObject device;   // the UnityAdManager that the native side messages
    readonly List<string> events = new List<string>();

    public AdsTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
        FileSystem saves = new FileSystem();
        saves.addDriver(new RawFileSystemDriver(TestPaths.NewFolder()));
        VFS.AddFileSystem("playerState", saves);
        AndroidBridge.Calls.Clear();
        AndroidBridge.Replies.Clear();
        device = new GameObject("UnityAdManager", typeof(UnityAdManager));
        AudioListener.volume = 0.5f;
    }

    public void Dispose()
    {
        AndroidBridge.Replies.Clear();
        AdDataRequester.AppLoaded = false;
    }

    void Send(string message, string param) { device.SendMessage(message, param); }

    static void HasPlacements() { AndroidBridge.Replies[Med + "hasPlacement"] = a => true; }

    static string[] Shown() { return AndroidBridge.Calls.Where(c => c.StartsWith(Med + "showPlacement") || c.StartsWith(Med + "loadPlacement")).ToArray(); }

    static string Saved() { return VFS.LoadStringFromFile("playerState", "player", "localAdData.sav"); }

    static T Child<T>(Component parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void CallsCarryTheirArgumentsAndMessagesRaiseEvents()
    {
        UnityAdManager.GetMediationData("0", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
        UnityAdManager.GetMediationData("0", new Dictionary<string, string> { { "a", "1" } }, "s=3", false);
        UnityAdManager.ShowPlacement("p", "x", true, false);
        AndroidBridge.Replies[Med + "hasPlacement"] = a => (string)a[0] == "p";
        Assert.True(UnityAdManager.HasPlacement("p") && !UnityAdManager.HasPlacement("q"));
        Assert.Equal(new[] { Med + "getMediationData(0, a=1&b=2, true)", Med + "getMediationData(0, a=1&s=3, false)",
            "com.rentalia.ads.SOLVEDEXReporter.createSuperReport(show, p)", Med + "showPlacement(p, x, true, false)",
            Med + "hasPlacement(p)", Med + "hasPlacement(q)" }, AndroidBridge.Calls);

        UnityAdManager.onAdDidLoad += (p, n, e) => events.Add("load " + p + " " + n);
        UnityAdManager.onAdDidShow += (p, n, e) => events.Add("show " + AudioListener.volume);
        UnityAdManager.onAdDidDismiss += (p, n, e) => events.Add("dismiss " + AudioListener.volume);
        UnityAdManager.onAdDidFail += (p, n, e) => events.Add("fail " + AudioListener.volume);
        UnityAdManager.onAdWasClicked += (p, n, e, d) => events.Add(string.Join(" ", "click", p, n, e, d));
        UnityAdManager.onMediationSucceeded += () => events.Add("mediation");
        UnityAdManager.onNewsListSucceeded += p => events.Add("news " + p);
        UnityAdManager.onTapjoyPointsReceived += n => events.Add("points " + (n + 1));
        UnityAdManager.onSendDeepLinkMsg += (a, q) => events.Add(a + " " + q["id"]);
        foreach (string m in new[] { "adDidLoad", "adDidShow", "adDidDismiss", "adDidShow", "adDidFail" }) Send(m, "p,fb");
        Send("adWasClicked", "p,fb,click,extra");
        Send("mediationSucceeded", "");
        Send("newsListSucceeded", "news");
        Send("sendTapjoyPoints", "12");
        Send("sendDeepLinkMsg", "{\"action\":\"open_book\",\"params\":{\"id\":\"7\"}}");
        Assert.Equal(new[] { "load p fb", "show 0", "dismiss 0.5", "show 0", "fail 0.5", "click p fb click extra", "mediation",
            "news news", "points 13", "open_book 7" }, events);
    }

    static string Ad(int id) { return "{\"id\":" + id + ",\"title\":\"t" + id + "\",\"placement\":\"b\",\"main_path\":\"m\"}"; }

    [Fact]
    public void CachedNativeAdsHandOutTheLoadedAdsInTurnAndFinishEmptyOtherwise()
    {
        CachedNativeAds absent = new CachedNativeAds("a"), cache = new CachedNativeAds("b"), failed = new CachedNativeAds("f"), empty = new CachedNativeAds("e");
        absent.Load(null);
        HasPlacements();
        AndroidBridge.Replies[Med + "getNativePlacementJson"] = a => (string)a[0] == "b" ? "{\"placement_name\":\"b\",\"ad_list\":[" + Ad(1) + "," + Ad(2) + "]}" : "";
        AndroidBridge.Replies[Med + "getNativeMainImgData"] = a => new byte[3];
        int loaded = 0;
        cache.Load(() => loaded++);
        failed.Load(null);
        empty.Load(null);
        Assert.True(cache.keepWaiting);
        Assert.False(cache.HasAd());   // LibraryMenu asks at once, while the device is still loading
        Send("adDidLoad", "b,fb");
        Send("adDidLoad", "b,fb");
        Send("adDidFail", "f,fb");
        Send("adDidLoad", "e,fb");   // the device has no ads for it
        NativeAd first = cache.GetAd();
        Assert.Equal((1, false, "t1", "b", "m", 3), (loaded, cache.keepWaiting, first.title, first.placementName, first.mainImagePath, first.mainImageData.Length));
        Assert.Equal(new[] { 1, 2, 1 }, new[] { first.id, cache.GetAd().id, cache.GetAd().id });
        first.reportImpression();
        Assert.Equal(Med + "reportNativeAdImpression(1, b)", AndroidBridge.Calls.Last());
        Assert.Equal(new[] { Med + "loadPlacement(b, )", Med + "loadPlacement(f, )", Med + "loadPlacement(e, )" }, Shown());
        foreach (CachedNativeAds done in new[] { absent, failed, empty })
            Assert.False(done.keepWaiting || done.HasAd() || done.GetAd() != null);
    }

    static AdsContent Content(SponsoredAdsButton button)
    {
        AdsContent content = Child<AdsContent>(button);
        content.mainImage = Child<RawImage>(content);
        RectTransform cell = Child<RectTransform>(content);
        cell.sizeDelta = new Vector2(100, 50);
        content.iconImage = Child<RawImage>(cell);
        content.title = Child<Text>(content);
        content.description = Child<Text>(content);
        content.callToActionText = Child<Text>(content);
        return content;
    }

    static SponsoredAdsButton Sponsored(string main, string description)
    {
        SponsoredAdsButton button = new GameObject("ad").AddComponent<SponsoredAdsButton>();
        button.mainContent = Content(button);
        button.iconContent = Content(button);
        button.spiral = new GameObject("spiral");
        button.filter = Child<RectTransform>(button);
        button.filter.sizeDelta = new Vector2(800, 300);
        Engine.Frame();
        button.Init(new NativeAd("{\"id\":5,\"placement\":\"c\",\"main_path\":\"" + main + "\",\"icon_path\":\"i\",\"title\":\"Caf&#xe9; time\","
            + "\"description\":\"" + description + "\",\"action\":\"Go\"}", new Texture2D(1200, 628).EncodeToPNG(), new Texture2D(100, 100).EncodeToPNG()));
        Engine.RunFrames(3);
        return button;
    }

    [Fact]
    public void SponsoredButtonShowsTheDecodedAdInItsLayoutAndReportsClicks()
    {
        SponsoredAdsButton button = Sponsored("m", "Fresh &#x2764; ideas");
        AdsContent main = button.mainContent;
        Assert.Equal((true, false, false), (main.gameObject.activeSelf, button.iconContent.gameObject.activeSelf, button.spiral.activeSelf));
        Assert.Equal(("Café time", "Fresh ❤ ideas", "Go"), (main.title.text, main.description.text, main.callToActionText.text));
        // 1200x628 in a 300 high cell, the filter narrowed to it on both sides; the icon fits its 50 high cell
        Assert.Equal(new Vector2(1200 * 300 / 628f, 300), main.mainImage.rectTransform.sizeDelta);
        Assert.Equal((800 - 1200 * 300 / 628f) / 2 - 400, button.filter.offsetMin.x, 3);
        Assert.Equal(new Vector2(50, 50), main.iconImage.rectTransform.sizeDelta);
        button.AdClicked();
        Assert.Equal(Med + "reportNativeAdClick(5, c)", AndroidBridge.Calls.Last());

        // no main image: the icon layout; a reference without its ';' does not stop the display
        button = Sponsored("", "100&#x");
        Assert.Equal((false, true), (button.mainContent.gameObject.activeSelf, button.iconContent.gameObject.activeSelf));
        Assert.Equal(("Café time", "100"), (button.iconContent.title.text, button.iconContent.description.text));
    }

    [Fact]
    public void PlacementsShareOneCoolDownThatOutlivesARestart()
    {
        ColouringBookAdManager ads = ColouringBookAdManager.Instance;
        ads.RequestAd("exit_drawing", false);
        ads.RequestAd("unlock_drawing");
        string[] placements = { "enter_drawing", "exit_drawing", "on_app_launch", "unlock_drawing", "rate_the_app" };
        Assert.Equal(new[] { false, false, false, false, true }, placements.Select(ads.CanShowAd));
        Assert.Equal(new[] { Med + "loadPlacement(unlock_drawing, )" }, Shown());
        ads.LocalAdData.registerShownRateGame();
        ads.SaveLocalAdData();
        UnityEngine.Object.DestroyImmediate(ads.gameObject);
        ads = ColouringBookAdManager.Instance;
        Assert.True(ads.CanShowAd("enter_drawing"));
        ads.LoadLocalAdData();
        Assert.Equal(new[] { false, false, false, false, true }, placements.Select(ads.CanShowAd));
        Assert.Equal(1, ads.LocalAdData.RatedApp);
    }

    [Fact]
    public void DrawingMenuShowsEnterAndExitAdsOnlyWhenThePlacementExistsAndTheCoolDownAllows()
    {
        // the parts of the scene that the menu reads: the HUD's undo button and the page
        GameObject uiObject = new GameObject("ui"), hud = new GameObject("hud");
        uiObject.SetActive(false);
        hud.SetActive(false);
        UIManager ui = uiObject.AddComponent<UIManager>();
        ui.menus = ui.popups = new GameObject[0];
        ui.popupsPanel = Child<RectTransform>(ui);
        ui.hud = hud.AddComponent<HUD>();
        ui.hud.drawingNavBar = hud.AddComponent<DrawingNavBar>();
        ui.hud.drawingNavBar.UndoButton = hud.AddComponent<Button>();
        uiObject.SetActive(true);
        ColoringBookPage page = new ColoringBookPage { id = 77, free = true };
        AllData.Instance = ScriptableObject.CreateInstance<AllData>();
        AllData.Instance.allColoringBooks.books.Add(ScriptableObject.CreateInstance<ColoringBook>());
        AllData.Instance.allColoringBooks.books[0].groups.Add(new ColoringBookGroup { pages = { page } });
        Func<DrawingMenu> open = () =>
        {
            DrawingMenu menu = new GameObject("drawing").AddComponent<DrawingMenu>();
            menu.image = Child<RawImage>(menu);
            menu.loadingSpinner = new GameObject("spinner");
            menu.Init(new UserDrawing(page));
            return menu;
        };

        open().Close();   // no placements
        Assert.Empty(Shown());
        HasPlacements();
        DrawingMenu drawing = open();
        Send("adDidLoad", "enter_drawing,fb");
        Send("adDidDismiss", "enter_drawing,fb");
        drawing.Close();   // within the shared cool-down
        Assert.Equal(new[] { Med + "loadPlacement(enter_drawing, )", Med + "showPlacement(enter_drawing, , true, false)" }, Shown());
        Assert.Contains("com.rentalia.metrics.SOLVEDEXMetrics.logEvent(drawing_ad_dismiss, java.util.HashMap)", AndroidBridge.Calls);
        UnityEngine.Object.DestroyImmediate(ColouringBookAdManager.Instance.gameObject);
        drawing.Close();
        open();
        Assert.Equal(Med + "showPlacement(exit_drawing, , false, false)", Shown().Last());
    }

    [Fact]
    public void AdSupportCountsTheRateDismissalAndLogsAdEvents()
    {
        GameObject support = new GameObject("support", typeof(AdSupport));
        Engine.Frame();
        AdDataRequester.MediationExpiry = DateTime.UtcNow.AddHours(1);
        Send("adDidShow", "rate_the_app,admob");
        Send("adDidDismiss", "rate_the_app,admob");
        Send("adDidDismiss", "exit_drawing,admob");
        Send("adDidFail", "exit_drawing,admob");
        UnityEngine.Object.DestroyImmediate(support);
        Send("adDidFail", "exit_drawing,admob");
        Assert.Contains("\"rated_app\":1", Saved());
        Assert.Equal(new[] { "com.rentalia.tenjin.analytics.SOLVEDEXTenjin.sendEvent(_IMPRESSION_ADMOB)", "logEvent(ad_show",
            Med + "getMediationData(0", "logEvent(ad_dismiss", "logEvent(ad_dismiss", "logEvent(ad_fail" },
            AndroidBridge.Calls.Where(c => c.StartsWith("com.")).Select(c => c.Replace("com.rentalia.metrics.SOLVEDEXMetrics.", "").Split(',')[0]));
        Assert.Contains("ratedApp=1", AndroidBridge.Calls.Single(c => c.Contains("getMediationData")));
    }

    [Fact]
    public void MediationIsRequestedHourlyUnlessForcedAndOnResumeAfterAppLoaded()
    {
        AdDataRequester.MediationExpiry = DrawingManager.epoch;
        ColouringBookAdManager.Instance.LocalAdData.registerColorEvent();
        ColouringBookAdManager.Instance.LocalAdData.registerInstallTime(DateTime.UtcNow.AddSeconds(-90));
        AdDataRequester.requestMediationData();
        AdDataRequester.requestMediationData();
        Assert.Matches(@"^com\.rentalia\.ads\.SOLVEDEXMediator\.getMediationData\(0, game=colouring_book&platform=android&lang=[^&]*"
            + @"&colourOperations=1&timeSinceInstallSeconds=9\d[.\d]*&newPagesColoured=0&ratedApp=0&uniquePagesColoured=0, true\)$",
            Assert.Single(AndroidBridge.Calls));
        AdDataRequester.requestMediationData(true);

        new GameObject("requester", typeof(AdDataRequester));
        AdDataRequester.MediationExpiry = DrawingManager.epoch;
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Null(Saved());
        AdDataRequester.AppLoaded = true;
        Engine.Pause(true);
        Assert.Contains("\"colour_operations\":1", Saved());
        Engine.Pause(false);
        Engine.Pause(false);
        Assert.Equal(3, AndroidBridge.Calls.Count);
    }
}
