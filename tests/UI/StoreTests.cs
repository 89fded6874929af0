/*
 * Runs the store flows of a started game. Each test starts the game on shared sample content with
 * a new save folder, taps past the splash into the first menu and adds an AdSupport object. A
 * click on a store or unlock button begins a purchase and shows a loading popup. The test then
 * either lets two frames pass, which ends the purchase unpaid, or calls Complete to hand the IAP
 * handler a finished purchase. Dispose destroys the UI and ads objects after each test.
 */
using System;
using System.Linq;
using Game;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityIAP;
using Xunit;

// The store in the started game: the store menu and the library's unlock popups on the billing
// stand-in, with purchases that the test completes itself.
[Collection("Engine")]
public class StoreTests : IDisposable
{
    /// <summary>
    /// The sample content is built once, on first use, and shared by every test in the class; only
    /// the save folder is new per test.
    /// </summary>
    static readonly Lazy<string> content = new Lazy<string>(() => SampleContent.Build(TestPaths.NewFolder()));
    readonly Scene scene;
    readonly GameObject ads;

    public StoreTests()
    {
        scene = StartedGame.Start(content.Value, TestPaths.NewFolder());
        Engine.Click(scene.splash.gameObject);
        Assert.True(Engine.RunUntil(() => scene.ui.CurrentMenu != null, 100));
        ads = new GameObject("ads", typeof(AdSupport));
        Engine.Frame();
        // Cleared so each test sees only the bridge calls it causes itself.
        AndroidBridge.Calls.Clear();
    }

    public void Dispose()
    {
        // lets go of the handler's events
        UnityEngine.Object.DestroyImmediate(scene.ui.gameObject);
        UnityEngine.Object.DestroyImmediate(ads);
    }

    /// <summary>
    /// Hands the handler a completed non-consumable purchase of the given id, priced 2.50 USD, as
    /// if the store had answered.
    /// </summary>
    static void Complete(string id)
    {
        UnityIAPHandler.Instance.ProcessPurchase(new PurchaseEventArgs(new Product(
            new ProductDefinition(id, id, ProductType.NonConsumable),
            new ProductMetadata("2.50", id, "", "USD", 2.5m), "test-receipt")));
    }

    /// <summary>
    /// Clicks the component's object, or its child of the given name; the assert fails if the click
    /// does not land.
    /// </summary>
    static void Click(Component c, string child = null)
    {
        Assert.True(Engine.Click((child == null ? c.transform : c.transform.Find(child)).gameObject));
    }

    /// <summary>
    /// Counts the loading popups in the popup holder; a purchase in progress shows one.
    /// </summary>
    int Loading()
    {
        return scene.ui.popupHolder.GetComponentsInChildren<LoadingPopup>().Length;
    }

    /// <summary>
    /// Expects exactly one unlock popup with the given title and a 0.00 price, presses its unlock
    /// button and checks that a purchase has begun.
    /// </summary>
    UnlockPopup Unlock(string title)
    {
        UnlockPopup popup = Assert.Single(scene.ui.popupHolder.GetComponentsInChildren<UnlockPopup>());
        Assert.Equal((title, "0.00"), (popup.titleText.text, popup.priceText.text));
        Click(popup, "unlock");
        Assert.Equal(1, Loading());
        return popup;
    }

    [Fact]
    public void StoreMenuSellsTheProductsAndMarksOneBought()
    {
        Click(scene.ui.hud.navBar, "store");
        Engine.Frame();
        StoreMenu store = Assert.IsType<StoreMenu>(scene.ui.CurrentMenu);
        StoreItemButton[] items = store.itemList.GetComponentsInChildren<StoreItemButton>();
        // The buy-all product comes first, then the book and the palette, each shown at 0.00 here.
        Assert.Equal(new[] { StoreInventory.BUY_ALL_STORE_ID + " 0.00", "book_animals 0.00", "palette_premium 0.00" },
            items.Select(i => i.titleLabel.text + " " + i.priceLabel.text));

        StoreItemButton book = items[1];
        Click(book);
        Assert.Equal(1, Loading());
        Engine.RunFrames(2); // answered unpaid
        Assert.Equal(0, Loading());
        Assert.False(StoreInventory.Instance.ItemPurchased("book_animals"));

        Click(book);
        // The second click starts a new purchase, which Complete finishes at once, closing the
        // loading popup.
        Complete("book_animals");
        Assert.Equal(0, Loading());
        Assert.Equal("Purchased", book.priceLabel.text);
        // Clicking an item already bought must not start another purchase.
        Engine.Click(book.gameObject);
        Assert.Equal(0, Loading());
        // The tracked amount, 0.025, is one hundredth of the 2.50 price that Complete reports.
        Assert.Contains("com.rentalia.tenjin.analytics.SOLVEDEXTenjin.trackPurchase(book_animals, 0.025)", AndroidBridge.Calls);
        StoreInventory.Instance.LoadPurchases(); // recorded in the save
        Assert.True(StoreInventory.Instance.ItemPurchased("book_animals"));
    }

    [Fact]
    public void LibraryUnlockPopupsBuyAGroupAPageAndEverything()
    {
        LibraryMenu library = (LibraryMenu)scene.ui.CurrentMenu;
        // Opens the animals book; its drawing list becomes active once the book's pages are shown.
        Click(library.itemList.content.GetComponentsInChildren<LibraryItemButton>().Single(b => b.book.storeItemId == "book_animals"));
        Assert.True(Engine.RunUntil(() => library.drawingList.gameObject.activeSelf, 100));
        LibraryItemHeader[] headers = library.drawingList.content.GetComponentsInChildren<LibraryItemHeader>();
        // Only pages that are not free need unlocking and carry a premium marker.
        LibraryDrawingButton[] locked = library.drawingList.content.GetComponentsInChildren<LibraryDrawingButton>().Where(b => !b.page.free).ToArray();
        Assert.Equal(2, headers.Length);
        Assert.Equal(2, locked.Length);

        // a failed purchase hides the loading popup and unlocks nothing
        Click(headers[0]);
        UnlockPopup group = Unlock("Unlock these pages");
        Engine.RunFrames(2);
        Assert.Equal(0, Loading());
        // Every header still shows its lock and every locked page its premium marker.
        Assert.True(headers.All(h => h.lockIcon.activeSelf) && locked.All(b => b.premiumObj.activeSelf));
        Click(group, "close");
        Engine.Frame();

        // a page sells its group's book; buying it unlocks the headers and the pages
        Click(locked[1]);
        Unlock("Unlock these pages");
        Complete("book_animals");
        Assert.Equal(0, Loading());
        Assert.Empty(scene.ui.popupHolder.GetComponentsInChildren<PopupScript>());
        Assert.True(headers.All(h => !h.lockIcon.activeSelf) && locked.All(b => !b.premiumObj.activeSelf && b.IsUnlocked()));

        // the buy-all unlocks every palette, and its button leaves the library
        Click(scene.ui.hud, "back");
        // The buy-all entry is the only button in the item list without a LibraryItemButton.
        Button buyAll = library.itemList.content.GetComponentsInChildren<Button>().Single(b => b.GetComponent<LibraryItemButton>() == null);
        Click(buyAll);
        Unlock("Unlock everything");
        // Before the buy-all completes, at least one palette is still locked.
        Assert.False(AllData.Instance.allPalettes.palettes.All(p => p.Unlocked()));
        Complete(StoreInventory.BUY_ALL_STORE_ID);
        Engine.Frame();
        Assert.True(AllData.Instance.allPalettes.palettes.All(p => p.Unlocked()));
        Assert.DoesNotContain(library.itemList.content.GetComponentsInChildren<Button>(), b => b.GetComponent<LibraryItemButton>() == null);
    }

    [Fact]
    public void AnAddedProductJoinsTheListAndItsJson()
    {
        // Builds a configuration from the inventory JSON shipped as a resource.
        string list = Resources.Load<TextAsset>("unityiapInventory.json").text;
        UnityIAPConfiguration configuration = new UnityIAPConfiguration(javax.json.JsonReader.createReader(list).readObject());
        PurchasableItem item = configuration.AddItem();
        Assert.Same(item, configuration.getItemById(item.Id));
        javax.json.JsonArray json = configuration.toJson().getJsonArray("inventory");
        // The added item is written as the last entry of the inventory array.
        Assert.Equal(item.Id, json.getJsonObject(json.size() - 1).getString("id"));
    }
}
