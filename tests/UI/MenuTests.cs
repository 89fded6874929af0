/*
 * Builds a UIManager by hand: prefabs sit under an inactive holder, and the root's menus and
 * popups arrays are all that CreateMenu and CreatePopup can draw on. The HUD and the root are
 * filled while inactive and only then activated, so their components wake with every field in
 * place. The tests walk a back stack built from LastState links, list and buy store items, and
 * unlock content. They complete purchases by calling ProcessPurchase directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityCommon;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityIAP;
using Xunit;

// The menus' back stack, the store menu and the unlock popup, in a UIManager built as a scene holds it.
[Collection("Engine")]
public class MenuTests
{
    private readonly UIManager ui;
    private readonly HUD hud;
    private readonly Transform prefabs;

    public MenuTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
        // prefabs sit under an inactive holder: they never wake, their copies do
        prefabs = new GameObject("prefabs").transform;
        prefabs.gameObject.SetActive(false);

        // Purchases are read from a new, empty folder mounted under "playerState", so nothing
        // starts out bought.
        FileSystem saves = new FileSystem();
        saves.addDriver(new RawFileSystemDriver(TestPaths.NewFolder()));
        VFS.AddFileSystem("playerState", saves);
        StoreInventory.Instance.LoadPurchases();

        GameObject hudObject = new GameObject("hud");
        // The HUD stays inactive until every field is set, and it is activated below, so its Awake
        // and OnEnable see a complete HUD.
        hudObject.SetActive(false);
        hud = hudObject.AddComponent<HUD>();
        hud.contextBar = Child(prefabs, "context").AddComponent<ContextBar>();
        hud.navBar = Child(prefabs, "nav").AddComponent<NavBar>();
        hud.drawingNavBar = Child(prefabs, "drawingNav").AddComponent<DrawingNavBar>();
        hud.framingNavBar = Child(prefabs, "framingNav").AddComponent<FramingNavBar>();
        hud.header = Panel("header");
        hud.footer = Panel("footer");
        hud.menuHolder = Child(hudObject.transform, "menus").GetComponent<RectTransform>();
        hud.title = Child(hudObject.transform, "title").AddComponent<Text>();
        hud.backButton = Child(hudObject.transform, "back");
        hud.optionsButton = Child(hudObject.transform, "options");
        hud.shareButton = Child(hudObject.transform, "share");
        hudObject.SetActive(true);

        GameObject gallery = Child(prefabs, "GalleryMenu");
        GalleryMenu galleryMenu = gallery.AddComponent<GalleryMenu>();
        // Titles are string IDs. No table is loaded here, so the test expects the HUD to show the
        // ID unchanged.
        galleryMenu.title = "MENU_GALLERY";
        galleryMenu.drawingList = gallery.AddComponent<ScrollRect>();
        galleryMenu.drawingList.content = Child(gallery.transform, "content").GetComponent<RectTransform>();
        galleryMenu.drawingList.viewport = Child(gallery.transform, "viewport").GetComponent<RectTransform>();

        GameObject store = Child(prefabs, "StoreMenu");
        StoreMenu storeMenu = store.AddComponent<StoreMenu>();
        storeMenu.title = "MENU_STORE";
        storeMenu.itemList = Child(store.transform, "items").GetComponent<RectTransform>();
        // The item prefab lives under the inactive holder too. The store menu is expected to copy
        // it once per product into itemList.
        storeMenu.storeItemPrefab = Child(prefabs, "item");
        storeMenu.storeItemPrefab.AddComponent<Button>();
        StoreItemButton item = storeMenu.storeItemPrefab.AddComponent<StoreItemButton>();
        item.titleLabel = Child(item.transform, "title").AddComponent<Text>();
        item.priceLabel = Child(item.transform, "price").AddComponent<Text>();

        GameObject unlock = Child(prefabs, "UnlockPopup");
        UnlockPopup unlockPopup = unlock.AddComponent<UnlockPopup>();
        unlockPopup.titleText = Child(unlock.transform, "title").AddComponent<Text>();
        unlockPopup.descriptionText = Child(unlock.transform, "description").AddComponent<Text>();
        unlockPopup.priceText = Child(unlock.transform, "price").AddComponent<Text>();
        GameObject loading = Child(prefabs, "LoadingPopup");
        loading.AddComponent<LoadingPopup>();

        GameObject root = new GameObject("ui");
        root.SetActive(false);
        ui = root.AddComponent<UIManager>();
        ui.hud = hud;
        // Only GalleryMenu and StoreMenu, and the two popups below, can be created by type in
        // these tests.
        ui.menus = new[] { gallery, store };
        ui.popups = new[] { unlock, loading };
        ui.popupsPanel = Child(root.transform, "popupsPanel").GetComponent<RectTransform>();
        // The holder sits inside the panel, so hiding the panel hides every popup. Popups() counts
        // the children of this holder.
        ui.popupHolder = Child(ui.popupsPanel, "popupHolder").GetComponent<RectTransform>();
        root.SetActive(true);
    }

    private static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private RectTransform Panel(string name)
    {
        // The layout element is a sibling under the holder, not a child. The HUD's header and
        // footer are read through this indirect element.
        IndirectLayoutElement indirect = Child(prefabs, name).AddComponent<IndirectLayoutElement>();
        indirect.layoutElement = Child(prefabs, name + "Layout").AddComponent<LayoutElement>();
        return indirect.GetComponent<RectTransform>();
    }

    private static string GameResources([CallerFilePath] string file = null)
    {
        // CallerFilePath fills in this source file's path at compile time. From tests/UI, two
        // levels up reach the root, and then UI/Resources.
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "UI", "Resources"));
    }

    private static void InitStore()
    {
        // The path is set first, as the handler's Init is expected to load its products from the
        // game's resources.
        Engine.SetResourcesPath(GameResources());
        UnityIAPHandler.Instance.Init();
        Engine.Frame();
    }

    private T Open<T>() where T : MenuScript
    {
        // The frame after creation lets the menu start, which is when the HUD title is expected to
        // change.
        T menu = ui.CreateMenu<T>();
        Engine.Frame();
        return menu;
    }

    private PopupScript[] Popups()
    {
        return ui.popupHolder.GetComponentsInChildren<PopupScript>();
    }

    [Fact]
    public void BackRunsRegisteredActionsThenReturnsToLastStatesMenu()
    {
        GalleryMenu gallery = Open<GalleryMenu>();
        Assert.Equal("MENU_GALLERY", hud.title.text);
        Assert.False(gallery.HasBackAction);
        StoreMenu store = ui.CreateMenu<StoreMenu>();
        // Each menu's LastState points back at the one before: second returns to store, and store
        // returns to gallery.
        store.LastState = gallery.GetState();
        Engine.Frame();
        GalleryMenu second = ui.CreateMenu<GalleryMenu>();
        second.LastState = store.GetState();
        Engine.Frame();
        List<string> ran = new List<string>();
        second.RegisterBackButtonEvent(() => ran.Add("first"));
        second.RegisterBackButtonEvent(() => ran.Add("second"));
        Assert.True(hud.backButton.activeSelf);

        // Back runs registered actions newest first, one per press, and stays on the same menu
        // while any remain.
        hud.Back();
        hud.Back();
        Assert.Equal(new[] { "second", "first" }, ran);
        Assert.Same(second, ui.CurrentMenu);

        // With no action left, Back destroys second and restores the store from its LastState. The
        // frame lets that settle.
        hud.Back();
        Engine.Frame();
        Assert.IsType<StoreMenu>(ui.CurrentMenu);
        Assert.Equal("MENU_STORE", hud.title.text);
        Assert.True(hud.backButton.activeSelf);
        Assert.True(second == null);

        hud.Back();
        Engine.Frame();
        Assert.IsType<GalleryMenu>(ui.CurrentMenu);
        Assert.False(ui.CurrentMenu.HasBackAction);
        // The gallery was given no LastState, so the back button hides. The last Back is expected
        // to change nothing and run no action again.
        Assert.False(hud.backButton.activeSelf);
        hud.Back();
        Assert.Equal(2, ran.Count);
    }

    [Fact]
    public void StoreMenuListsProductsAndBuysUnpaidBehindLoadingPopup()
    {
        InitStore();
        StoreMenu store = Open<StoreMenu>();
        StoreItemButton[] items = store.itemList.GetComponentsInChildren<StoreItemButton>();
        // There is one button per product, in the handler's product order.
        Assert.Equal(UnityIAPHandler.Instance.Products.Select(p => p.definition.id), items.Select(i => i.ItemId()));

        StoreItemButton premium = items.Single(i => i.ItemId() == "palette_premium");
        // A click opens a loading popup that cannot be dismissed. Two frames later the purchase
        // has ended unpaid, the popup and panel are gone, and the price reads "0.00".
        premium.Click();
        Assert.IsType<LoadingPopup>(Assert.Single(Popups()));
        Assert.False(Popups()[0].settings.dismissable);
        Engine.RunFrames(2);
        Assert.Empty(Popups());
        Assert.False(ui.popupsPanel.gameObject.activeSelf);
        Assert.False(StoreInventory.Instance.ItemPurchased("palette_premium"));
        Assert.Equal("0.00", premium.priceLabel.text);

        // a purchase that test code completes marks its button
        premium.Click();
        // Completing the purchase by hand with the item's id closes the loading popup at once and
        // marks the button "Purchased".
        UnityIAPHandler.Instance.ProcessPurchase(new PurchaseEventArgs(new Product(
            new ProductDefinition("palette_premium", "palette_premium", ProductType.NonConsumable),
            new ProductMetadata("0.99", "palette_premium", "", "USD", 0.99m), "test-receipt")));
        Assert.Empty(Popups());
        Assert.Equal("Purchased", premium.priceLabel.text);
        GameObject.DestroyImmediate(store.gameObject);
    }

    [Fact]
    public void UnlockPopupUnlocksOnlyOnCompletedPurchaseOfItsProduct()
    {
        InitStore();
        Palette palette = ScriptableObject.CreateInstance<Palette>();
        palette.storeItemId = "palette_premium";
        ColoringBook book = ScriptableObject.CreateInstance<ColoringBook>();
        book.storeItemId = "book_animals";
        book.groups.Add(new ColoringBookGroup());
        AllData data = ScriptableObject.CreateInstance<AllData>();
        data.allColoringBooks.books.Add(book);
        AllData.Instance = data;
        AllData.page(0); // links the group to its book

        UnlockPopup popup = ui.CreatePopup<UnlockPopup>();
        popup.Init(palette);
        int unlocked = 0;
        popup.OnUnlock += () => unlocked++;
        // Unlock puts a loading popup above the unlock popup, hence two.
        popup.Unlock();
        Assert.Equal(2, Popups().Length);
        // After two frames the unpaid purchase leaves only the unlock popup, OnUnlock is not
        // raised, and the palette stays locked.
        Engine.RunFrames(2);
        Assert.Same(popup, Assert.Single(Popups()));
        Assert.False(palette.Unlocked());

        UnityIAPHandler.Instance.ProcessPurchase(new PurchaseEventArgs(new Product(
            new ProductDefinition("palette_premium", "palette_premium", ProductType.NonConsumable),
            new ProductMetadata("0.99", "palette_premium", "", "USD", 0.99m), "test-receipt")));
        // A completed purchase of the palette's product raises OnUnlock once and closes all
        // popups.
        Assert.Equal(1, unlocked);
        Assert.Empty(Popups());
        Assert.True(palette.Unlocked());
        Engine.Frame();

        // a group without a product of its own sells its book's product
        UnlockPopup groupPopup = ui.CreatePopup<UnlockPopup>();
        groupPopup.Init(book.groups[0]);
        // The log is expected to name "book_animals", the book that AllData.page(0) linked the
        // group to.
        groupPopup.Unlock();
        Engine.RunFrames(2);
        Assert.Contains("purchase of book_animals answered unpaid", string.Join("\n", Engine.Logs));
        Assert.False(book.groups[0].Unlocked());
        GameObject.DestroyImmediate(groupPopup.gameObject);
    }
}
