/*
 * Exercises the game's data without the game scene. The constructor resets the engine, registers
 * an empty playerState store, loads purchases from it and installs a small AllData of two books
 * and two palettes whose page ids come from this instance's id; purchases must load from the empty
 * store, and page lookups only work once AllData.Instance is set. Tests follow unlock state
 * through purchases and daily unlocks, reload saved data through fresh instances or swapped
 * stores, round-trip the product list, and drive purchases through the UnityIAPHandler singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using javax.json;
using UI.Menus.Components;
using UnityCommon;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityIAP;
using Xunit;

// The game's data: page and palette unlock state, the saves in the playerState store, the store's
// product list, and purchases through UnityIAPHandler with the billing stand-in.
[Collection("Engine")]
public class GameDataTests
{
    private static int nextId = 1000;
    /// <summary>
    /// xUnit makes a new instance per test and each adds 100, so instances get ids 1100, 1200, …
    /// and their pages, id + 1 to id + 12, never share ids with another instance's.
    /// </summary>
    private readonly int id = (nextId += 100);
    private readonly AllData data;
    private readonly ColoringBook animals, daily;
    private readonly Palette premium, basic;

    public GameDataTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
        NewPlayerState();
        // Loads from the empty store just registered, so no purchase carries over from an earlier
        // test.
        StoreInventory.Instance.LoadPurchases();
        // The Birds group, sold as group_birds, holds id + 1 and id + 2; the second group has no
        // store id and holds id + 3; the whole book sells as book_animals.
        animals = Book("animals", "book_animals", Group("group_birds", id + 1, id + 2), Group(null, id + 3));
        // Makes id + 1 FREE whatever is bought.
        animals.groups[0].pages[0].free = true;
        // No store id: its pages stay PREMIUM until unlocked as daily pages or covered by the
        // buy-all.
        daily = Book("daily", null, Group(null, id + 10, id + 11, id + 12));
        premium = NewPalette("premium", "palette_premium");
        // No store id, so the basic palette counts as unlocked from the start.
        basic = NewPalette("basic", null);
        data = ScriptableObject.CreateInstance<AllData>();
        data.allColoringBooks.books.AddRange(new[] { animals, daily });
        data.allColoringBooks.dailyPageBook = daily;
        data.allPalettes.palettes.AddRange(new[] { basic, premium });
        // AllData.page looks pages up through this instance, so it must be set before State or any
        // other page lookup.
        AllData.Instance = data;
    }

    // A new playerState store over a new folder, as the start class registers it.
    private static string NewPlayerState()
    {
        string dir = TestPaths.NewFolder();
        UsePlayerState(dir);
        // Returns the folder so a test can register it again later and read back what was saved
        // there.
        return dir;
    }

    private static void UsePlayerState(string dir)
    {
        FileSystem fs = new FileSystem();
        fs.addDriver(new RawFileSystemDriver(dir));
        // Registers under the same name each time; the store round trip relies on the latest
        // registration being the store that later loads and saves use.
        VFS.AddFileSystem("playerState", fs);
    }

    private static ColoringBookGroup Group(string storeItemId, params int[] ids)
    {
        ColoringBookGroup group = new ColoringBookGroup { storeItemId = storeItemId };
        // Every page names the same asset bundle.
        group.pages.AddRange(ids.Select(i => new ColoringBookPage { id = i, name = "page" + i, assetBundleId = "book" }));
        return group;
    }

    private static ColoringBook Book(string name, string storeItemId, params ColoringBookGroup[] groups)
    {
        ColoringBook book = ScriptableObject.CreateInstance<ColoringBook>();
        book.name = name;
        book.storeItemId = storeItemId;
        book.groups.AddRange(groups);
        return book;
    }

    private static Palette NewPalette(string name, string storeItemId)
    {
        Palette palette = ScriptableObject.CreateInstance<Palette>();
        palette.name = name;
        palette.storeItemId = storeItemId;
        BrushSolidColor brush = ScriptableObject.CreateInstance<BrushSolidColor>();
        brush.color = Color.red;
        palette.brushes.Add(brush);
        return palette;
    }

    private static ColoringBookPage.PageState State(int pageId) { return AllData.page(pageId).GetState(); }

    private static Product BoughtProduct(string productId)
    {
        // Carries a receipt, unlike the receipt-less product the failing-purchase test builds; the
        // completed-purchase test relies on it being accepted.
        return new Product(new ProductDefinition(productId, productId, ProductType.NonConsumable),
            new ProductMetadata("0.99", productId, "", "USD", 0.99m), "test-receipt");
    }

    [Fact]
    public void PageStateFollowsPurchasesAndDailyUnlocks()
    {
        Assert.Equal(ColoringBookPage.PageState.FREE, State(id + 1));
        Assert.Equal(ColoringBookPage.PageState.PREMIUM, State(id + 2));
        Assert.Equal(ColoringBookPage.PageState.PREMIUM, State(id + 10));
        Assert.False(animals.groups[0].Unlocked());
        Assert.True(basic.Unlocked());
        Assert.False(premium.Unlocked());

        // Unlocking a daily page changes only that page: id + 10 becomes UNLOCKED while id + 11
        // stays PREMIUM.
        DailyDrawingData.Instance.UnlockPage(AllData.page(id + 10));
        Assert.Equal(ColoringBookPage.PageState.UNLOCKED, State(id + 10));
        Assert.Equal(ColoringBookPage.PageState.PREMIUM, State(id + 11));

        // A group purchase covers only its group: id + 2 turns PURCHASED, while id + 3 in the
        // other group does not.
        StoreInventory.Instance.AddPurchase("group_birds");
        Assert.Equal(ColoringBookPage.PageState.PURCHASED, State(id + 2));
        Assert.Equal(ColoringBookPage.PageState.PREMIUM, State(id + 3));

        // The book purchase covers all its groups but no palette.
        StoreInventory.Instance.AddPurchase("book_animals");
        Assert.Equal(ColoringBookPage.PageState.PURCHASED, State(id + 3));
        Assert.True(animals.groups[1].Unlocked());
        Assert.False(premium.Unlocked());

        // Buy-all covers the premium palette and the remaining daily pages, while the free page
        // keeps FREE rather than PURCHASED.
        StoreInventory.Instance.AddPurchase(StoreInventory.BUY_ALL_STORE_ID);
        Assert.True(premium.Unlocked());
        Assert.Equal(ColoringBookPage.PageState.PURCHASED, State(id + 11));
        Assert.Equal(ColoringBookPage.PageState.FREE, State(id + 1));
        Assert.Null(AllData.page(-5));
    }

    [Fact]
    public void StoreInventoryRoundTrip()
    {
        string saves = NewPlayerState();
        StoreInventory.Instance.AddPurchase("book_animals");
        // The repeated purchase is stored once, as the list loaded back below shows.
        StoreInventory.Instance.AddPurchase("book_animals");
        Assert.False(StoreInventory.Instance.HasBuyAll());

        // A second, empty store takes over; loading from it finds nothing.
        NewPlayerState();
        StoreInventory.Instance.LoadPurchases();
        Assert.False(StoreInventory.Instance.HasMadePurchase());

        // Switching back to the first folder brings its saved purchase back.
        UsePlayerState(saves);
        StoreInventory.Instance.LoadPurchases();
        Assert.Equal(new[] { "book_animals" }, StoreInventory.Instance.purchasedItems);
        StoreInventory.Instance.AddPurchase(StoreInventory.BUY_ALL_STORE_ID);
        // AddPurchase has already saved the buy-all, so reloading keeps it.
        StoreInventory.Instance.LoadPurchases();
        Assert.True(StoreInventory.Instance.HasBuyAll());
    }

    [Fact]
    public void DrawingManagerRoundTrip()
    {
        ColoringBookPage page = AllData.page(id + 2);
        UserDrawing drawing = DrawingManager.Instance.CreateUserDrawing(page);
        Texture2D texture = new Texture2D(512, 512);
        Color32[] pixels = texture.GetPixels32();
        // Index 4 × 512 + 3 is row 4, column 3 of the 512-wide texture, read back below as
        // GetPixel(3, 4).
        pixels[4 * 512 + 3] = Color.green;
        texture.SetPixels32(pixels);
        drawing.UpdateTexture(texture);
        DrawingManager.Instance.SaveUserDrawing(drawing);

        Assert.StartsWith(DrawingManager.SAVE_DIRECTORY, drawing.FullSavePath);
        // LoadImage replaces the 2 × 2 size with the PNG's own size.
        Texture2D thumb = new Texture2D(2, 2);
        Assert.True(thumb.LoadImage(File.ReadAllBytes(drawing.FullThumbPath)));
        // The thumbnail is 256 square though the drawing is 512.
        Assert.Equal(256, thumb.width);
        Assert.Equal(256, thumb.height);

        DrawingManager loaded = new DrawingManager();
        loaded.Load();
        UserDrawing back = Assert.Single(loaded.GetUserDrawings(page));
        Assert.Equal(drawing.savePath, back.savePath);
        // Ticks / 10000 compares to the millisecond, so differences finer than that after the
        // round trip do not fail it.
        Assert.Equal(drawing.lastModified.Ticks / 10000, back.lastModified.Ticks / 10000);
        // LoadImageAsync is a coroutine and needs a MonoBehaviour to run on; the ad manager
        // singleton serves, and RunUntil advances frames until the texture appears.
        ColouringBookAdManager.Instance.StartCoroutine(back.LoadImageAsync());
        Assert.True(Engine.RunUntil(() => back.texture != null, 100));
        Assert.Equal(512, back.texture.width);
        Assert.Equal((Color32)Color.green, (Color32)back.texture.GetPixel(3, 4));

        Assert.True(loaded.DeleteUserDrawing(back));
        Assert.False(File.Exists(drawing.FullSavePath));
        Assert.False(File.Exists(drawing.FullThumbPath));
        DrawingManager again = new DrawingManager();
        again.Load();
        // With its only drawing deleted, the page gives null rather than an empty list.
        Assert.Null(again.GetUserDrawings(page));
    }

    [Fact]
    public void DailyDrawingDataRoundTrip()
    {
        // A separate instance rather than the singleton, so the reload below comes only from what
        // was saved.
        DailyDrawingData daily = new DailyDrawingData();
        daily.UnlockPage(AllData.page(id + 10));
        ColoringBookPage today = daily.GetTodaysPage();
        // The unlocked page is skipped, so today's page is id + 11 or id + 12.
        Assert.NotEqual(id + 10, today.id);
        Assert.Same(today, daily.GetTodaysPage());
        Assert.False(daily.HasNewPage);

        // A null page is stored as -1, as the reload shows, and leaves today's page counted as
        // new.
        daily.SetLastViewedPage(null);
        Assert.True(daily.HasNewPage);
        DailyDrawingData loaded = new DailyDrawingData();
        loaded.Load();
        Assert.Equal(today.id, loaded.todaysPageId);
        Assert.Equal(-1, loaded.lastViewedPageId);
        Assert.True(loaded.PageUnlocked(AllData.page(id + 10)));
        Assert.False(loaded.PageUnlocked(today));

        // on expiry a page not yet unlocked and not shown last time: the one left
        loaded.expiryDate = DateTime.UtcNow.AddSeconds(-1);
        ColoringBookPage next = loaded.GetTodaysPage();
        // The one of id + 11 and id + 12 that is not today: with id 1100 and today 1111, 1111 +
        // 1112 − 1111 = 1112.
        Assert.Equal((id + 11) + (id + 12) - today.id, next.id);
        loaded.UnlockPage(next);
        loaded.UnlockPage(today);
        loaded.expiryDate = DateTime.UtcNow.AddSeconds(-1);
        // With every daily page unlocked there is no page left to give.
        Assert.Null(loaded.GetTodaysPage());
    }

    [Fact]
    public void LocalAdDataRoundTrip()
    {
        ColouringBookAdManager manager = ColouringBookAdManager.Instance;
        // Showing at the exit placement blocks the enter and launch placements but not the unlock
        // one, and sets the shared time about 15 minutes ahead.
        manager.RequestAd(ColouringBookAdManager.EXIT_DRAWING_PLACEMENT, false);
        Assert.False(manager.CanShowAd(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT));
        Assert.False(manager.CanShowAd(ColouringBookAdManager.ON_APP_LAUNCH));
        Assert.True(manager.CanShowAd(ColouringBookAdManager.UNLOCK_DRAWING_PLACEMENT));
        Assert.InRange((manager.LocalAdData.getTime(ColouringBookAdManager.SHARED) - DateTime.UtcNow).TotalMinutes, 14.9, 15);
        manager.LocalAdData.registerColorEvent();
        manager.LocalAdData.registerUniquePageColored();
        manager.LocalAdData.registerShownRateGame();
        DateTime install = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        manager.LocalAdData.registerInstallTime(install);
        DateTime expiry = DateTime.UtcNow.AddHours(1);
        // A static, saved along with the ad data.
        AdDataRequester.MediationExpiry = expiry;
        manager.SaveLocalAdData();

        // Destroying the object makes Instance build a new manager with nothing loaded.
        GameObject.DestroyImmediate(manager.gameObject);
        // Resets the static so the check after loading shows the saved value came back.
        AdDataRequester.MediationExpiry = DrawingManager.epoch;
        ColouringBookAdManager fresh = ColouringBookAdManager.Instance;
        Assert.NotSame(manager, fresh);
        // Before loading, the new manager has no record of the earlier ad.
        Assert.True(fresh.CanShowAd(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT));
        fresh.LoadLocalAdData();
        Assert.False(fresh.CanShowAd(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT));
        Assert.True(fresh.CanShowAd(ColouringBookAdManager.UNLOCK_DRAWING_PLACEMENT));
        Assert.Equal(1, fresh.LocalAdData.ColourOperations);
        Assert.Equal(1, fresh.LocalAdData.UniquePagesColoured);
        Assert.Equal(1, fresh.LocalAdData.RatedApp);
        Assert.Equal(install, fresh.LocalAdData.InstallTime);
        Assert.Equal(expiry.Ticks / 10000, AdDataRequester.MediationExpiry.Ticks / 10000);
        // After a request of its own, the unlock placement is blocked as well.
        fresh.RequestAd(ColouringBookAdManager.UNLOCK_DRAWING_PLACEMENT, false);
        Assert.False(fresh.CanShowAd(ColouringBookAdManager.UNLOCK_DRAWING_PLACEMENT));
    }

    // The game's Resources folder, which holds the store's product list.
    private static string GameResources([CallerFilePath] string file = null)
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "UI", "Resources"));
    }

    [Fact]
    public void ProductListRoundTrip()
    {
        string text = File.ReadAllText(Path.Combine(GameResources(), "unityiapInventory.json.txt"));
        UnityIAPConfiguration config = new UnityIAPConfiguration(JsonReader.createReader(text).readObject());
        // Buy-all first, then the book and the palette.
        Assert.Equal(new[] { StoreInventory.BUY_ALL_STORE_ID, "book_animals", "palette_premium" }, config.inventory.Select(i => i.Id));
        Assert.Equal(3, config.AllNonConsumablePurchasableItems.Count);

        // The wrapper edits the config's own item, since toJson below carries the changes.
        WritablePurchasable edit = new WritablePurchasable(config.getItemById("palette_premium"));
        // amount is written as text and read back as the number 3.
        edit.amount = "3";
        edit.priceInLocalCurrency = 1.5f;
        edit.name = "Bright colours";
        UnityIAPConfiguration back = new UnityIAPConfiguration(config.toJson());
        PurchasableItem item = back.getItemById("palette_premium");
        Assert.Equal(3, item.amount);
        Assert.Equal(1.5f, item.priceInLocalCurrency);
        Assert.Equal("Bright colours", item.name);
        Assert.Equal(ProductType.NonConsumable, item.ProductType);
        // Untouched items keep their value from the file.
        Assert.Equal(9.99f, back.getItemById(StoreInventory.BUY_ALL_STORE_ID).priceInLocalCurrency);
        Assert.Null(back.getItemById("unknown"));
    }

    private static UnityIAPHandler InitStore()
    {
        // Points resource loading at the game's folder so Init finds the product list.
        Engine.SetResourcesPath(GameResources());
        UnityIAPHandler.Instance.Init();
        // One frame passes before the handler is used.
        Engine.Frame();
        return UnityIAPHandler.Instance;
    }

    [Fact]
    public void PurchaseWithBillingStandInFails()
    {
        UnityIAPHandler store = InitStore();
        Product product = store.GetProduct("palette_premium");
        Assert.True(store.ProductForSale(product));
        Assert.Null(store.GetProduct("palette_other"));
        List<string> failed = new List<string>();
        // Records product id and reason; a null product, as for an unknown id, shows as "none".
        Action<Product, string> onFail = (p, reason) => failed.Add((p == null ? "none" : p.definition.id) + ":" + reason);
        store.OnPurchaseFail += onFail;
        try
        {
            // Expected in turn: this purchase cancelled, the unknown id unavailable, and the
            // receipt-less product rejected.
            store.Purchase("palette_premium");
            Engine.RunFrames(2);
            store.Purchase("palette_other");
            // A product with no receipt, which the handler rejects as SignatureInvalid.
            store.ProcessPurchase(new PurchaseEventArgs(new Product(product.definition, product.metadata)));
        }
        finally
        {
            // Removes the handler so the singleton does not keep calling into this finished test.
            store.OnPurchaseFail -= onFail;
        }
        Assert.Equal(new[] { "palette_premium:UserCancelled", "none:ProductUnavailable", "palette_premium:SignatureInvalid" }, failed);
        Assert.False(StoreInventory.Instance.HasMadePurchase());
        Assert.False(premium.Unlocked());
    }

    [Fact]
    public void CompletedPurchaseUnlocksPalette()
    {
        InitStore();
        GameObject ui = new GameObject("ui");
        // Inactive while fields are set: Unity delays Awake on an inactive object until it is
        // activated, so the manager starts with menus and popups already assigned.
        ui.SetActive(false);
        UIManager manager = ui.AddComponent<UIManager>();
        manager.menus = new GameObject[0];
        manager.popups = new GameObject[0];
        manager.popupsPanel = new GameObject("popups").GetComponent<RectTransform>();
        ui.SetActive(true);

        GameObject brush = new GameObject("brush");
        // Likewise for the brush button used as the grid's prefab.
        brush.SetActive(false);
        BrushButton button = brush.AddComponent<BrushButton>();
        button.icon = new GameObject("icon").AddComponent<Image>();
        button.iconActive = new GameObject("active").AddComponent<Image>();
        button.icon.transform.SetParent(brush.transform);
        button.iconActive.transform.SetParent(brush.transform);
        brush.SetActive(true);

        BrushGrid grid = new GameObject("grid").AddComponent<BrushGrid>();
        grid.colorGrid = new GameObject("colors").AddComponent<GridLayoutGroup>();
        grid.brushPrefab = brush;
        grid.premiumButton = new GameObject("premium").AddComponent<Button>();
        Brush chosen = null;
        grid.BrushChanged += b => chosen = b;
        // The grid starts locked and shows the palette's name.
        grid.Init(premium);
        Assert.False(grid.Unlocked);
        Assert.Equal("premium", grid.Name);

        // A receipt-bearing product is accepted: the store records it, the palette unlocks, the
        // grid hides its premium button and fires BrushChanged with the palette's first brush.
        UnityIAPHandler.Instance.ProcessPurchase(new PurchaseEventArgs(BoughtProduct("palette_premium")));
        Assert.True(StoreInventory.Instance.ItemPurchased("palette_premium"));
        Assert.True(premium.Unlocked());
        Assert.True(grid.Unlocked);
        Assert.False(grid.premiumButton.gameObject.activeSelf);
        Assert.Same(premium.brushes[0], chosen);
        // Removes the grid so it does not linger into later tests.
        GameObject.DestroyImmediate(grid.gameObject);
    }
}
