/*
 * Drives the ad code through the device bridge: the tests message the UnityAdManager object as the
 * native side would, set replies for bridge calls in AndroidBridge.Replies, and read the calls
 * made, in order, from AndroidBridge.Calls. The constructor resets the engine, mounts a fresh
 * "playerState" file system for saved ad data and creates the device object. Dispose clears the
 * static state that the ad classes and LibraryMenu keep for the whole process, so tests do not
 * affect each other. Some tests start the sample game to check where the library places native
 * ads, when a drawing shows its ads and when mediation data is requested.
 */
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
    /// <summary>
    /// Prefix of every bridge call made to the mediator class; Shown and the expected call lists
    /// are built on it.
    /// </summary>
    const string Med = "com.rentalia.ads.SOLVEDEXMediator.";
    readonly GameObject device;   // the UnityAdManager that the native side messages

    public AdsTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
        FileSystem saves = new FileSystem();
        saves.addDriver(new RawFileSystemDriver(TestPaths.NewFolder()));
        // The saved ad data is written to this store, where the mediation test reads
        // localAdData.sav back.
        VFS.AddFileSystem("playerState", saves);
        // The call log is static, so it is cleared for each test to hold only that test's calls.
        AndroidBridge.Calls.Clear();
        device = new GameObject("UnityAdManager", typeof(UnityAdManager));
    }

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(device);   // AdSupport lets go of the events
        AndroidBridge.Replies.Clear();
        AdDataRequester.AppLoaded = false;
        LibraryMenu.nativeAdsCategory = LibraryMenu.nativeAdsBook = null;   // the library keeps them for the process
    }

    void Send(string message, string param) { device.SendMessage(message, param); }

    /// <summary>
    /// From here on, every hasPlacement query answers true, so placements count as configured.
    /// </summary>
    static void HasPlacements() { AndroidBridge.Replies[Med + "hasPlacement"] = a => true; }

    /// <summary>
    /// Only load and show placement calls, in the order made, which is what the drawing and native
    /// ad tests compare.
    /// </summary>
    static string[] Shown() { return AndroidBridge.Calls.Where(c => c.StartsWith(Med + "showPlacement") || c.StartsWith(Med + "loadPlacement")).ToArray(); }

    static T Child<T>(Component parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform, false);
        // Returns the component if the new object already has one, otherwise adds it, so the
        // helper works for Transform-like components as well as ordinary ones.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void MessagesRaiseEvents()
    {
        List<string> events = new List<string>();
        UnityAdManager.onAdDidLoad += (p, n, e) => events.Add("load " + p + " " + n);
        // Show and dismiss events record the listener volume: a shown ad finds the audio muted at
        // 0, and dismissing or failing finds it back at 0.5.
        UnityAdManager.onAdDidShow += (p, n, e) => events.Add("show " + AudioListener.volume);
        UnityAdManager.onAdDidDismiss += (p, n, e) => events.Add("dismiss " + AudioListener.volume);
        UnityAdManager.onAdDidFail += (p, n, e) => events.Add("fail " + AudioListener.volume);
        UnityAdManager.onAdWasClicked += (p, n, e, d) => events.Add(string.Join(" ", "click", p, n, e, d));
        UnityAdManager.onMediationSucceeded += () => events.Add("mediation");
        UnityAdManager.onNewsListSucceeded += events.Add;
        // The message parameter "12" reaches the handler as the number 12, shown by the 13 it
        // records.
        UnityAdManager.onTapjoyPointsReceived += n => events.Add("points " + (n + 1));
        UnityAdManager.onSendDeepLinkMsg += (a, q) => events.Add(a + " " + q["id"]);
        AudioListener.volume = 0.5f;
        foreach (string m in new[] { "adDidLoad", "adDidShow", "adDidDismiss", "adDidShow", "adDidFail" }) Send(m, "p,fb");
        Send("adWasClicked", "p,fb,click,extra");
        Send("mediationSucceeded", "");
        Send("newsListSucceeded", "news");
        Send("sendTapjoyPoints", "12");
        Send("sendDeepLinkMsg", "{\"action\":\"open_book\",\"params\":{\"id\":\"7\"}}");
        Assert.Equal(new[] { "load p fb", "show 0", "dismiss 0.5", "show 0", "fail 0.5", "click p fb click extra", "mediation",
            "news", "points 13", "open_book 7" }, events);
    }

    [Fact]
    public void CachedNativeAdsHandOutLoadedAdsInTurnElseFinishEmpty()
    {
        CachedNativeAds absent = new CachedNativeAds("a"), cache = new CachedNativeAds("b"), failed = new CachedNativeAds("f"), empty = new CachedNativeAds("e");
        // This cache loads before any placement exists, so it finishes empty without a
        // loadPlacement call; Shown lists only b, f and e.
        absent.Load(null);
        HasPlacements();
        string ad = "{\"id\":1,\"title\":\"t\",\"placement\":\"b\"}";
        // Placement "b" gets two ads whose ids are 1 and 2 (the replace changes only the id);
        // every other placement gets an empty string.
        AndroidBridge.Replies[Med + "getNativePlacementJson"] = a => (string)a[0] == "b" ? "{\"ad_list\":[" + ad + "," + ad.Replace('1', '2') + "]}" : "";
        AndroidBridge.Replies[Med + "getNativeMainImgData"] = a => new byte[3];
        int loaded = 0;
        cache.Load(() => loaded++);
        failed.Load(null);
        empty.Load(null);
        Assert.False(cache.HasAd());   // LibraryMenu asks at once, while the device is still loading
        Send("adDidLoad", "b,fb");
        // A second load message for "b" does not call the load callback again: loaded stays 1.
        Send("adDidLoad", "b,fb");
        Send("adDidFail", "f,fb");
        Send("adDidLoad", "e,fb");   // the device has no ads for it
        NativeAd first = cache.GetAd();
        Assert.Equal((1, false, "t", "b", 3), (loaded, cache.keepWaiting, first.title, first.placementName, first.mainImageData.Length));
        // GetAd hands the ads out in turn and starts over after the last: 1, 2, then 1 again.
        Assert.Equal(new[] { 1, 2, 1 }, new[] { first.id, cache.GetAd().id, cache.GetAd().id });
        Assert.Equal(new[] { Med + "loadPlacement(b, )", Med + "loadPlacement(f, )", Med + "loadPlacement(e, )" }, Shown());
        foreach (CachedNativeAds done in new[] { absent, failed, empty })
            Assert.False(done.keepWaiting || done.HasAd() || done.GetAd() != null);
    }

    [Fact]
    public void DeviceCallsDeleteTheStringsTheyPass()
    {
        // The count of native strings still alive must be the same after every call below, so each
        // call frees the strings it passed.
        int live = AndroidBridge.LiveStrings;
        UnityAdManager.GetMediationData("u", new Dictionary<string, string> { ["k"] = "v" });
        UnityAdManager.GetNewsListData("u", "p", new Dictionary<string, string>());
        UnityAdManager.LoadPlacement("p");
        UnityAdManager.ShowPlacement("p");
        UnityAdManager.IsPlacementLoaded("p");
        UnityAdManager.HasPlacement("p");
        UnityAdManager.CompleteAction("n", "a");
        AndroidBridge.Replies[Med + "getNativePlacementJson"] = a => "{\"ad_list\":[]}";
        UnityAdManager.GetNativeAdPlacement("p");
        NativeAd ad = new NativeAd("{\"id\":1,\"placement\":\"p\"}", null, null);
        ad.reportImpression();
        ad.reportClick();
        Assert.Equal(live, AndroidBridge.LiveStrings);
    }

    static AdsContent Content(SponsoredAdsButton button)
    {
        AdsContent content = Child<AdsContent>(button);   // 100 x 100
        content.mainImage = Child<RawImage>(content);
        content.iconImage = Child<RawImage>(content);
        content.title = Child<Text>(content);
        // Description and call-to-action share one Text, so the call-to-action text checked later
        // is whatever was written to it last.
        content.description = content.callToActionText = Child<Text>(content);
        return content;
    }

    static SponsoredAdsButton Sponsored(string main, string action)
    {
        SponsoredAdsButton button = new GameObject("ad").AddComponent<SponsoredAdsButton>();
        button.mainContent = Content(button);
        button.iconContent = Content(button);
        button.spiral = new GameObject("spiral");
        button.filter = Child<RectTransform>(button);
        // The filter is 800 × 300, which bounds the main image's height.
        button.filter.sizeDelta = new Vector2(800, 300);
        // One frame runs before Init so the button's own start-up is done before the ad arrives.
        Engine.Frame();
        button.Init(new NativeAd("{\"id\":5,\"placement\":\"c\",\"main_path\":\"" + main + "\",\"icon_path\":\"i\",\"title\":\"Caf&#xe9;\",\"description\":\"\",\"action\":\""
            + action + "\"}", new Texture2D(1200, 628).EncodeToPNG(), new Texture2D(300, 150).EncodeToPNG()));
        // The images are decoded and laid out over the next frames, so the checks wait three.
        Engine.RunFrames(3);
        return button;
    }

    [Fact]
    public void SponsoredButtonShowsTheDecodedAdAndReportsClicks()
    {
        SponsoredAdsButton button = Sponsored("m", "Go &#x2764;");
        AdsContent main = button.mainContent;
        Assert.Equal((true, false, false), (main.gameObject.activeSelf, button.iconContent.gameObject.activeSelf, button.spiral.activeSelf));
        Assert.Equal(("Café", "Go ❤"), (main.title.text, main.callToActionText.text));
        // 1200x628 fits the 300 high filter, which narrows to it; the icon fits its 100 high parent
        Assert.Equal(new Vector2(1200 * 300 / 628f, 300), main.mainImage.rectTransform.sizeDelta);
        Assert.Equal((800 - 1200 * 300 / 628f) / 2 - 400, button.filter.offsetMin.x, 3);
        Assert.Equal(new Vector2(200, 100), main.iconImage.rectTransform.sizeDelta);
        button.AdClicked();
        Assert.Equal(Med + "reportNativeAdClick(5, c)", AndroidBridge.Calls.Last());

        // no main image: the icon layout; a reference without its ';' does not stop the display
        button = Sponsored("", "100&#x");
        Assert.Equal((false, true), (button.mainContent.gameObject.activeSelf, button.iconContent.gameObject.activeSelf));
        Assert.Equal("100", button.iconContent.callToActionText.text);
    }

    // the example's game, started past the splash with the device object kept
    static Scene StartGame()
    {
        Engine.SetMousePresent(true);
        // VFS keeps its state for the whole process, so the DLC state that another test may have
        // saved is removed before the game starts.
        VFS.DeleteFile("cache:dlcinfo");
        Scene.Use(SampleContent.Build(TestPaths.NewFolder()), TestPaths.NewFolder());
        Scene scene = Scene.Load();
        // Waits up to 300 frames for the splash to offer tap-to-continue, then taps it and lets
        // two frames pass so the game's menus are in place.
        Assert.True(Engine.RunUntil(() => scene.splash.tapToContinue.activeSelf, 300));
        Engine.Click(scene.splash.gameObject);
        Engine.RunFrames(2);
        return scene;
    }

    [Fact]
    public void LibraryShowsTheNativeAdsAsSponsoredItems_ATapReportsTheClick()
    {
        LibraryMenu.nativeAdsCategory = LibraryMenu.nativeAdsBook = null;
        HasPlacements();
        // Each requested placement gets one ad naming that placement, so a click report shows
        // which list the tapped ad came from.
        AndroidBridge.Replies[Med + "getNativePlacementJson"] = a => "{\"ad_list\":[{\"id\":7,\"placement\":\"" + a[0] + "\",\"main_path\":\"m\",\"icon_path\":\"i\","
            + "\"title\":\"Paints\",\"description\":\"d\",\"action\":\"Get\"}]}";
        AndroidBridge.Replies[Med + "getNativeMainImgData"] = a => new Texture2D(1200, 628).EncodeToPNG();
        AndroidBridge.Replies[Med + "getNativeIconImgData"] = a => new Texture2D(64, 64).EncodeToPNG();
        Scene scene = StartGame();
        // The load messages arrive after the game has started, so the library must pick up ads
        // loaded late.
        Engine.UnitySendMessage("UnityAdManager", "adDidLoad", "native_category_list,fb");
        Engine.UnitySendMessage("UnityAdManager", "adDidLoad", "native_book_list,fb");
        NavBar nav = scene.ui.hud.navBar;
        Assert.True(Engine.Click(nav.galleryButton.gameObject) && Engine.Click(nav.libraryButton.gameObject));
        LibraryMenu library = Assert.IsType<LibraryMenu>(scene.ui.CurrentMenu);

        // before the third book, after the buy-all
        SponsoredAdsButton item = library.itemList.content.GetChild(3).GetComponent<SponsoredAdsButton>();
        // The sponsored item fills in once its ad is decoded, so the test waits up to 50 frames
        // for the title.
        Assert.True(Engine.RunUntil(() => item.mainContent.title.text == "Paints", 50));
        Assert.Equal(("Get", 1200, false), (item.mainContent.callToActionText.text, item.mainContent.mainImage.texture.width, item.spiral.activeSelf));
        Assert.True(Engine.Click(item.gameObject));
        Assert.Equal(Med + "reportNativeAdClick(7, native_category_list)", AndroidBridge.Calls.Last());

        // in a book, each group's second place holds the ad
        Assert.True(Engine.Click(library.itemList.content.GetComponentsInChildren<UI.Menus.Components.LibraryItemButton>().Single(b => b.label.text == "Animals").gameObject));
        Engine.RunFrames(3);
        SponsoredAdsButton[] pages = library.drawingList.content.GetComponentsInChildren<SponsoredAdsButton>();
        Assert.Equal(2, pages.Length);
        Assert.Equal(1, pages[0].transform.parent.GetSiblingIndex());
        Assert.Equal("Paints", pages[0].mainContent.title.text);
        Assert.True(Engine.Click(pages[0].gameObject));
        Assert.Equal(Med + "reportNativeAdClick(7, native_book_list)", AndroidBridge.Calls.Last());
    }

    [Fact]
    public void DrawingMenuShowsItsAdsOnlyWhenPlacedCooledDownAndNotRated()
    {
        Scene scene = StartGame();
        // Each drawing opens page 301 and runs the given step while the menu is open. It then
        // marks the drawing changed and opens the library, which closes and saves it; ads tied to
        // entering and leaving a drawing are only asked for along this path.
        Action<Action> draw = whileOpen =>
        {
            DrawingMenu menu = scene.ui.CreateMenu<DrawingMenu>();
            menu.Init(DrawingManager.Instance.CreateUserDrawing(AllData.page(301)));
            whileOpen();
            Assert.True(Engine.RunUntil(() => menu.image.gameObject.activeSelf, 100));
            menu.userDrawing.SetDirty();   // as a fill does
            scene.ui.CreateMenu<LibraryMenu>();   // closes the drawing, which saves it
            Engine.RunFrames(2);
        };

        draw(() => { });   // no placements
        HasPlacements();
        draw(() => { Send("adDidLoad", "enter_drawing,fb"); Send("adDidDismiss", "enter_drawing,fb"); });
        // within the shared cool-down: no enter_drawing; a new ad manager has none, and a rating
        draw(() =>
        {
            // Destroying the ad manager leaves a new one to be made on next use, and the rating is
            // recorded on that new manager's data.
            UnityEngine.Object.DestroyImmediate(ColouringBookAdManager.Instance.gameObject);
            ColouringBookAdManager.Instance.LocalAdData.registerShownRateGame();
        });
        // Across all three drawings exactly these four calls appear, in this order: none from the
        // first, which had no placements.
        Assert.Equal(new[] { Med + "loadPlacement(enter_drawing, )", Med + "showPlacement(enter_drawing, , true, false)",
            Med + "showPlacement(rate_the_app, , false, false)", Med + "showPlacement(exit_drawing, , false, false)" }, Shown());
    }

    [Fact]
    public void RateDismissalForcesMediationOtherwiseHourlyAndOnResume()
    {
        device.AddComponent<AdSupport>();
        // Both components sit on the device object so they receive its messages and the pause and
        // resume calls.
        device.AddComponent<AdDataRequester>();
        Engine.Frame();
        // Setting the expiry to the epoch makes the mediation data count as expired.
        AdDataRequester.MediationExpiry = DrawingManager.epoch;
        // A resume before AppLoaded is set asks for nothing: the first getMediationData comes from
        // the explicit request.
        Engine.Pause(false);   // before AppLoaded
        AdDataRequester.requestMediationData();
        // The second request right after the first is not sent; only the dismissal of rate_the_app
        // forces the next one, as the expected sequence shows.
        AdDataRequester.requestMediationData();
        Send("adDidShow", "rate_the_app,admob");
        Send("adDidDismiss", "rate_the_app,admob");
        Send("adDidFail", "exit_drawing,admob");
        // Keeps only the calls made to classes, strips the metrics class prefix and cuts each call
        // at its first comma, so only the call name and its first argument are compared.
        Assert.Equal(new[] { Med + "getMediationData(0", "com.rentalia.tenjin.analytics.SOLVEDEXTenjin.sendEvent(_IMPRESSION_ADMOB)",
            "logEvent(ad_show", Med + "getMediationData(0", "logEvent(ad_dismiss", "logEvent(ad_fail" },
            AndroidBridge.Calls.Where(c => c.StartsWith("com.")).Select(c => c.Replace("com.rentalia.metrics.SOLVEDEXMetrics.", "").Split(',')[0]));
        // The forced request after the rating carries ratedApp=1 and zero colouring counts in its
        // query.
        Assert.Matches(@"^game=colouring_book&platform=android&lang=[^&]*&colourOperations=0&timeSinceInstallSeconds=\d+[.\d]*"
            + "&newPagesColoured=0&ratedApp=1&uniquePagesColoured=0$", AndroidBridge.Calls.Last(c => c.Contains("getMediationData")).Split(", ")[1]);

        AdDataRequester.AppLoaded = true;
        ColouringBookAdManager.Instance.LocalAdData.registerColorEvent();
        // Pausing saves the ad data, now with one colour operation and the rating.
        Engine.Pause(true);
        Assert.Contains("\"colour_operations\":1,\"rated_app\":1", VFS.LoadStringFromFile("playerState", "player", "localAdData.sav"));
        // Resuming within the hour makes no request. Only after the expiry is reset does a resume
        // request, bringing the total to 3.
        Engine.Pause(false);   // within the hour
        AdDataRequester.MediationExpiry = DrawingManager.epoch;
        Engine.Pause(false);
        Assert.Equal(3, AndroidBridge.Calls.Count(c => c.Contains("getMediationData")));
    }
}
