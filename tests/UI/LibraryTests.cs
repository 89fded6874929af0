/*
 * Drives the library and daily page of the running game through clicks. Each instance builds new
 * content and save folders, starts the game, clears saves and taps the splash, so every test
 * begins on the library with no drawings and may delete content files freely. Helpers find buttons
 * in scroll lists by label, click them and wait for the drawing list, while Library re-checks on
 * each use that the library is the current menu.
 */
using System;
using System.IO;
using System.Linq;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The library and the daily page in the started game on the sample content: the book list, a
// book's groups and pages, the context bar, the event list, and today's page from the nav bar and
// from the daily book.
[Collection("Engine")]
public class LibraryTests
{
    /// <summary>
    /// Per-instance folders, so the missing-bundle test can delete content and cache files without
    /// touching other tests.
    /// </summary>
    readonly string content = SampleContent.Build(TestPaths.NewFolder()), saves = TestPaths.NewFolder();
    readonly Scene scene;

    public LibraryTests()
    {
        scene = StartedGame.Start(content, saves);
        StartedGame.ClearSaves();
        Engine.Click(scene.splash.gameObject);
        // Two frames after the tap; the Library property then expects the library menu to be
        // current.
        Engine.RunFrames(2);
    }

    /// <summary>
    /// Asserts the type on every read, so a test fails as soon as another menu is current.
    /// </summary>
    LibraryMenu Library { get { return Assert.IsType<LibraryMenu>(scene.ui.CurrentMenu); } }
    NavBar Nav { get { return scene.ui.hud.navBar; } }

    static void Click(Component c) { Assert.True(Engine.Click(c.gameObject)); }
    static T[] In<T>(ScrollRect list) { return list.content.GetComponentsInChildren<T>(); }
    /// <summary>
    /// First open popup of type T, null when none; GetComponentInChildren skips inactive objects by
    /// default.
    /// </summary>
    T Popup<T>() { return scene.ui.popupHolder.GetComponentInChildren<T>(); }
    void Back() { Assert.True(Engine.Click(scene.ui.hud.backButton)); }

    string[] Books(ScrollRect list) { return In<LibraryItemButton>(list).Select(b => b.label.text).ToArray(); }

    LibraryDrawingButton[] Open(string title, ScrollRect list = null)
    {
        // Defaults to the library's item list; Single fails if the title is missing or repeated.
        Click(In<LibraryItemButton>(list ?? Library.itemList).Single(b => b.label.text == title));
        Assert.True(Engine.RunUntil(() => Library.drawingList.gameObject.activeSelf, 100));
        // The HUD title switches to the book's name.
        Assert.Equal(title, scene.ui.hud.title.text);
        return In<LibraryDrawingButton>(Library.drawingList);
    }

    string[] Headers() { return In<LibraryItemHeader>(Library.drawingList).Select(h => h.label.text).ToArray(); }

    [Fact]
    public void LibraryListsTheBooks_ABookShowsItsGroupsAndLoadsPagesInView()
    {
        // the daily book, the buy-all, the priority (event) book, the others
        Transform items = Library.itemList.content;
        Assert.Equal(new[] { "Page of the day", "Holidays", "Animals" }, Books(Library.itemList));
        Assert.IsType<LibraryFeaturedItemButton>(items.GetChild(0).GetComponent<LibraryItemButton>());
        Assert.Null(items.GetChild(1).GetComponent<LibraryItemButton>());
        Assert.IsType<LibraryEventItemButton>(items.GetChild(2).GetComponent<LibraryItemButton>());

        LibraryDrawingButton[] pages = Open("Animals");
        // Pages come grouped under one header per group, in book order.
        Assert.Equal(new[] { "Birds", "Fish" }, Headers());
        Assert.Equal(new[] { "robin", "owl", "trout", "shark" }, pages.Select(p => p.page.name));
        // Nothing is bought, so every group header shows the lock.
        Assert.True(In<LibraryItemHeader>(Library.drawingList).All(h => h.lockIcon.activeSelf));
        // Clicking a locked header, here Fish, offers to unlock the group.
        Click(In<LibraryItemHeader>(Library.drawingList)[1]);
        Assert.Equal("Unlock these pages", Popup<UnlockPopup>().titleText.text);
        Popup<UnlockPopup>().Close();
        // A locked page, shark, offers the same popup.
        Click(pages[3]);
        Assert.NotNull(Popup<UnlockPopup>());
        Popup<UnlockPopup>().Close();

        // the pages load while in view, and let go of their outline when scrolled away
        Assert.True(Engine.RunUntil(() => pages.All(p => p.outline.texture != null && !p.loadingSpinner.activeSelf), 100));
        // Scrolling 3000 units puts every page out of view.
        Library.drawingList.content.anchoredPosition = new Vector2(0, 3000);
        Assert.True(Engine.RunUntil(() => pages.All(p => p.outline.texture == null && p.loadingSpinner.activeSelf), 100));
        Library.drawingList.content.anchoredPosition = Vector2.zero;
        Assert.True(Engine.RunUntil(() => pages.All(p => p.outline.texture != null), 100));

        Back();
        Assert.True(Library.itemList.gameObject.activeSelf && !Library.drawingList.gameObject.activeSelf);
        Assert.Equal("Library", scene.ui.hud.title.text);
    }

    [Fact]
    public void APageOpensANewDrawing_ThenOffersContinueShareNew_AndTheEventBookItsList()
    {
        Engine.SetMousePresent(true);
        Click(Open("Animals")[0]);
        DrawingMenu drawing = Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu);
        Assert.Equal("robin", drawing.currentPage.name);
        Assert.True(Engine.RunUntil(() => drawing.image.gameObject.activeSelf, 100));
        Vector3[] c = new Vector3[4];
        drawing.image.rectTransform.GetWorldCorners(c);
        // World corners run bottom-left, top-left, top-right, bottom-right, so Lerp at 0.1 from
        // c[0] to c[2] is a tenth of the way across and up the image.
        Assert.True(Engine.Click(drawing.image.gameObject, Vector2.Lerp(c[0], c[2], 0.1f))); // a fill
        Back(); // saves the drawing and comes back to the book
        LibraryDrawingButton robin = In<LibraryDrawingButton>(Library.drawingList)[0];
        Assert.True(Engine.RunUntil(() => robin.image.texture != null, 100)); // its thumbnail
        Click(robin);
        // A saved drawing gets these three options.
        ContextBarButton[] options = scene.ui.hud.contextBar.contentRect.GetComponentsInChildren<ContextBarButton>();
        Assert.Equal(new[] { "Continue", "Share", "New" }, options.Select(o => o.label.text));
        Click(options[0]);
        Assert.Same(robin.userDrawing, Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu).userDrawing);

        Back();
        // The library button returns to the book list from the drawing menu.
        Click(Nav.libraryButton);
        Click(In<LibraryItemButton>(Library.itemList).Single(b => b.label.text == "Holidays"));
        // The event book opens an event list before its pages.
        Assert.True(Library.eventList.gameObject.activeSelf);
        Assert.Equal(new[] { "Holidays" }, Books(Library.eventList));
        Assert.Equal("snowman", Assert.Single(Open("Holidays", Library.eventList)).page.name);
        // Back walks out one level at a time: from the book to the event list, then to the item
        // list.
        Back();
        Assert.True(Library.eventList.gameObject.activeSelf);
        Back();
        Assert.True(Library.itemList.gameObject.activeSelf);
    }

    [Fact]
    public void DailyButtonShowsTodaysPage_TheDailyBookAndTheNavBarTellOfTheNext()
    {
        // the first page counts as seen; the popup unlocks it and starts a drawing
        Assert.False(Nav.dailyDrawingNotification.activeSelf);
        Click(Nav.dailyDrawingButton);
        Assert.True(Engine.RunUntil(() => Popup<DailyDrawingPopup>() != null, 100));
        DailyDrawingPopup popup = Popup<DailyDrawingPopup>();
        ColoringBookPage first = popup.currentPage;
        // The popup shows the same page the daily data gives for today.
        Assert.Same(DailyDrawingData.Instance.GetTodaysPage(), first);
        // No drawing exists for it yet, so there is nothing to continue.
        Assert.False(popup.continueButton.activeSelf);
        Assert.True(Engine.Click(popup.transform.Find("new").gameObject));
        Assert.Same(first, Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu).currentPage);
        Assert.Equal(ColoringBookPage.PageState.UNLOCKED, first.GetState());

        Back();
        // The daily book holds only today's page so far.
        Assert.Equal(first, Assert.Single(Open("Page of the day")).page);
        Assert.Equal("Today's page", Headers()[0]);
        // A countdown in two-digit hours, minutes and seconds.
        Assert.Matches(@"^Next free page in \d\d:\d\d:\d\d$", Headers()[1]);
        // Passing true includes inactive objects, since the refresh button is hidden until the
        // page expires.
        RefreshDailyButton refresh = Library.drawingList.content.GetComponentInChildren<RefreshDailyButton>(true);
        Assert.False(refresh.gameObject.activeSelf);

        // a day later: the other page is due, and the nav bar tells of it until it is seen
        DailyDrawingData.Instance.expiryDate = DateTime.UtcNow.AddSeconds(-1);
        Engine.Frame();
        // After expiry the countdown header becomes the refresh message.
        Assert.Equal("A new page is ready", Headers()[1]);
        Click(refresh);
        Assert.Equal(new[] { "Today's page", Headers()[1], "Unlocked pages" }, Headers());
        // The daily pages are 201 and 202, and the new one is the other: with first 201, 202 + 201
        // − 201 = 202, followed by first under the unlocked header.
        Assert.Equal(new[] { 202 + 201 - first.id, first.id }, In<LibraryDrawingButton>(Library.drawingList).Select(b => b.page.id));
        Click(Nav.libraryButton);
        // The nav bar tells of the new page until its popup opens.
        Assert.True(Nav.dailyDrawingNotification.activeSelf);
        Click(Nav.dailyDrawingButton);
        Assert.True(Engine.RunUntil(() => Popup<DailyDrawingPopup>() != null, 100));
        Assert.False(Nav.dailyDrawingNotification.activeSelf);
        Popup<DailyDrawingPopup>().Close();
    }

    [Fact]
    public void EveryDailyPageUnlocked_TheDailyBookOffersTheRefresh_TheButtonSaysAllDone()
    {
        Open("Page of the day");
        DailyDrawingData.Instance.UnlockPage(AllData.page(201));
        DailyDrawingData.Instance.UnlockPage(AllData.page(202));
        DailyDrawingData.Instance.expiryDate = DateTime.UtcNow.AddSeconds(-1);
        Engine.Frame();
        // Expiry with nothing left to give must not log an exception.
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Exception"));
        Assert.Equal("A new page is ready", Headers()[1]);
        Click(Library.drawingList.content.GetComponentInChildren<RefreshDailyButton>());
        // With no page left to give, only the unlocked pages remain.
        Assert.Equal(new[] { "Unlocked pages" }, Headers());
        Assert.Equal(new[] { 201, 202 }, In<LibraryDrawingButton>(Library.drawingList).Select(b => b.page.id));
        Back();
        Assert.True(Library.itemList.gameObject.activeSelf);
        // Back leaves the book for the item list, where the back button is hidden.
        Assert.False(scene.ui.hud.backButton.activeSelf);

        Click(Nav.libraryButton);
        Assert.False(Nav.dailyDrawingNotification.activeSelf);
        Click(Nav.dailyDrawingButton);
        // Nothing is left for today, so the daily button shows a plain popup instead of a page.
        Assert.Equal("All done", Popup<BasicPopup>().titleText.text);
    }

    [Fact]
    public void FeaturedBookComesAfterThreePages_AMissingBundleAsksForTheDownload()
    {
        // Three coloured pages bring the featured book to the top of the list.
        for (int i = 0; i < 3; i++) ColouringBookAdManager.Instance.LocalAdData.registerUniquePageColored();
        Click(Nav.libraryButton);
        Assert.Equal(new[] { "Lighthouses", "Page of the day", "Holidays", "Animals" }, Books(Library.itemList));

        // With the bundle gone from both the content and the cache, the book cannot load.
        File.Delete(Path.Combine(content, "web", "dlc-content.example", "colouring", "pages"));
        Directory.Delete(Path.Combine(saves, "cache", "pages"), true);
        Click(In<LibraryItemButton>(Library.itemList).Single(b => b.label.text == "Animals"));
        Assert.True(Engine.RunUntil(() => Popup<ConfirmPopup>() != null, 100));
        Assert.Equal(("Pages missing", "This book has not been downloaded yet."), (Popup<ConfirmPopup>().titleText.text, Popup<ConfirmPopup>().descriptionText.text));
        // The library stays on the item list while it asks.
        Assert.True(Library.itemList.gameObject.activeSelf);
        Popup<ConfirmPopup>().Confirm();
        // Confirming goes back to the splash screen for the download.
        Assert.True(scene.ui.splashScreenPanel.gameObject.activeSelf);
    }
}
