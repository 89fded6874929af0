/*
 * Runs the sample game from freshly built content and an emptied save folder, past its splash, and
 * drives it as a player would: through engine clicks, Escape presses and the nav bar's named
 * buttons. Every helper ends with a frame, so what a test reads afterward is the UI's answer to
 * that input. The checks follow the current menu, the HUD title, the back button, the bars, the
 * header and footer heights, and the popups under popupHolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Navigation between menus and popups, the back key, the HUD and its bars, in the example's scene.
[Collection("Engine")]
public class NavigationTests
{
    /// <summary>
    /// Field initializers run before the constructor body, so both folders exist when the game
    /// starts, and xUnit builds them again for each test.
    /// </summary>
    private readonly string content = SampleContent.Build(TestPaths.NewFolder()), saves = TestPaths.NewFolder();
    private readonly UIManager ui;
    private HUD Hud { get { return ui.hud; } }

    public NavigationTests()
    {
        Scene scene = StartedGame.Start(content, saves);
        StartedGame.ClearSaves();
        Engine.Click(scene.splash.gameObject);
        Engine.RunFrames(2);
        ui = scene.ui;
    }

    private static void Click(GameObject go)
    {
        // A click the engine reports as missed fails here, not later on a menu that never changed.
        Assert.True(Engine.Click(go));
        Engine.Frame();
    }

    private void Nav(string button)
    {
        // Buttons are found by object name, e.g. "store" or "library". A name with no such child
        // makes Find return null, and the access then throws.
        Click(Hud.navBar.transform.Find(button).gameObject);
    }

    private static void Escape()
    {
        // The key is down for one frame and up for the next, so each call is a single press.
        Engine.SetKey(KeyCode.Escape, true);
        Engine.Frame();
        Engine.SetKey(KeyCode.Escape, false);
        Engine.Frame();
    }

    private PopupScript[] Popups()
    {
        return ui.popupHolder.GetComponentsInChildren<PopupScript>();
    }

    // Which of the nav bar, the drawing nav bar, the share and the options buttons are shown.
    private bool[] Shown()
    {
        return new[] { Hud.navBar.gameObject, Hud.drawingNavBar.gameObject, Hud.shareButton, Hud.optionsButton }.Select(g => g.activeSelf).ToArray();
    }

    private LibraryMenu OpenBook(string title)
    {
        // This fails unless the library is current. The book is picked by its shown label, then
        // the test waits, up to a limit of 100, for the drawing list.
        LibraryMenu library = Assert.IsType<LibraryMenu>(ui.CurrentMenu);
        Click(library.itemList.content.GetComponentsInChildren<LibraryItemButton>().Single(b => b.label.text == title).gameObject);
        Assert.True(Engine.RunUntil(() => library.drawingList.gameObject.activeSelf, 100));
        return library;
    }

    [Fact]
    public void CreateMenu_ShowsItInTheHud_TheCurrentOneOnlyResets_UnknownNamesThrow()
    {
        List<string> changed = new List<string>();
        ui.OnMenuChanged += changed.Add;
        LibraryMenu library = Assert.IsType<LibraryMenu>(ui.CurrentMenu);
        Assert.True(Hud.navBar.libraryButton.Highlighted);
        Nav("store");
        StoreMenu store = Assert.IsType<StoreMenu>(ui.CurrentMenu);
        Assert.Same(Hud.menuHolder, store.transform.parent);
        Assert.True(library == null);
        Assert.Equal("Store", Hud.title.text);
        Assert.False(Hud.navBar.libraryButton.Highlighted);

        Nav("gallery");
        Assert.IsType<GalleryMenu>(ui.CurrentMenu);
        Assert.True(Hud.navBar.galleryButton.Highlighted);
        Nav("library");
        library = OpenBook("Animals");
        Assert.Equal("Animals", Hud.title.text);
        Assert.True(Hud.backButton.activeSelf);
        // Pressing the library button on the library keeps the same object but returns it from the
        // book to its item list.
        Nav("library");
        Assert.Same(library, ui.CurrentMenu);
        Assert.True(library.itemList.gameObject.activeSelf);
        Assert.Equal("Library", Hud.title.text);
        Assert.False(Hud.backButton.activeSelf);
        Assert.True(Hud.navBar.libraryButton.Highlighted);
        // There are only three entries: the second library press raised no change.
        Assert.Equal(new[] { "StoreMenu", "GalleryMenu", "LibraryMenu" }, changed);
        Assert.Single(Hud.menuHolder.GetComponentsInChildren<MenuScript>());

        Assert.Throws<Exception>(() => ui.CreateMenu("MainMenu"));
        Assert.Throws<Exception>(() => ui.CreatePopup("QuitPopup"));
    }

    [Fact]
    public void Escape_ClosesThePopup_ThenCancelsTheContextBar_ThenGoesBack_ThenAsksToQuit()
    {
        LibraryMenu library = OpenBook("Animals");
        // Opening options from both the HUD button and the nav bar stacks two popups.
        Click(Hud.optionsButton);
        Nav("options");
        Assert.Equal(2, Popups().OfType<OptionsPopup>().Count());
        Assert.True(ui.popupsPanel.gameObject.activeSelf);
        bool ran = false;
        ContextBar.ContextInfo[] context = {
            new ContextBar.ContextInfo { name = "BUTTON_NEW", action = () => ran = true },
            new ContextBar.ContextInfo { name = "BUTTON_DELETE", buttonType = ContextBarButton.ButtonType.DANGER } };
        Hud.contextBar.ShowContext(context);
        Assert.Equal(Color.red, Hud.contextBar.GetComponentsInChildren<ContextBarButton>()[1].label.color);

        // Each Escape closes the top popup, and the panel hides only with the last one.
        Escape();
        Assert.True(ui.popupsPanel.gameObject.activeSelf);
        Escape();
        Assert.False(ui.popupsPanel.gameObject.activeSelf);
        Assert.True(Hud.contextBar.gameObject.activeSelf);
        // With no popup left, Escape cancels the context bar without running any of its actions.
        Escape();
        Assert.False(Hud.contextBar.gameObject.activeSelf);
        Assert.False(ran);
        // The same info twice still gives two buttons. Clicking one runs its action and hides the
        // bar.
        Hud.contextBar.ShowContext(new[] { context[0], context[0] });
        ContextBarButton[] buttons = Hud.contextBar.GetComponentsInChildren<ContextBarButton>();
        Assert.Equal(2, buttons.Length);
        Click(buttons[0].gameObject);
        Assert.True(ran);
        Assert.False(Hud.contextBar.gameObject.activeSelf);
        Escape();
        Assert.True(library.itemList.gameObject.activeSelf);
        Assert.Equal("Library", Hud.title.text);

        // a popup that cannot be dismissed stays
        ui.ShowLoadingPopup("test");
        Escape();
        Assert.IsType<LoadingPopup>(Assert.Single(Popups()));
        ui.HideLoadingPopup("test");
        Assert.Empty(Popups());

        // On the root menu with nothing to close, Escape opens a quit confirm. The next Escape
        // dismisses it and a third reopens it, and only the confirm button quits.
        Escape();
        ConfirmPopup quit = Assert.IsType<ConfirmPopup>(Assert.Single(Popups()));
        Assert.Equal("Quit?", quit.titleText.text);
        Escape();
        Assert.Empty(Popups());
        Escape();
        Assert.DoesNotContain("Log: Application.Quit", Engine.Logs);
        Click(Popups()[0].transform.Find("confirm").gameObject);
        Assert.Contains("Log: Application.Quit", Engine.Logs);
        Assert.True(Application.QuitRequested);
        Assert.False(ui.popupsPanel.gameObject.activeSelf);
    }

    [Fact]
    public void Back_FromFramingToTheDrawing_ThenToTheLibrarysBook_WithTheHudsBars()
    {
        LibraryMenu library = OpenBook("Animals");
        LayoutElement header = Hud.header.GetComponent<IndirectLayoutElement>().layoutElement, footer = Hud.footer.GetComponent<IndirectLayoutElement>().layoutElement;
        // Expected header and footer heights: 125/160 in the library, 150/300 in the drawing,
        // 125/260 in framing, and 125/160 again on return.
        Assert.Equal(new[] { 125f, 160f }, new[] { header.minHeight, footer.minHeight });
        Hud.OpenShareMenu();
        Assert.Same(library, ui.CurrentMenu);
        Click(library.drawingList.content.GetComponentInChildren<LibraryDrawingButton>().gameObject);
        DrawingMenu drawing = Assert.IsType<DrawingMenu>(ui.CurrentMenu);
        Assert.Equal(new[] { false, true, true, false }, Shown());
        Assert.Equal(new[] { 150f, 300f }, new[] { header.minHeight, footer.minHeight });

        Assert.True(Engine.RunUntil(() => drawing.image.gameObject.activeSelf, 100));
        Click(Hud.shareButton);
        FramingMenu framing = Assert.IsType<FramingMenu>(ui.CurrentMenu);
        // Framing works on the same drawing object the drawing menu held, and Back hands it on
        // again.
        Assert.Same(drawing.userDrawing, framing.userDrawing);
        Assert.True(Hud.framingNavBar.gameObject.activeSelf);
        Assert.Equal(new[] { false, false, false, false }, Shown());
        Assert.Equal(new[] { 125f, 260f }, new[] { header.minHeight, footer.minHeight });

        Click(Hud.backButton);
        Assert.Same(framing.userDrawing, Assert.IsType<DrawingMenu>(ui.CurrentMenu).userDrawing);
        Assert.False(Hud.framingNavBar.gameObject.activeSelf);
        Click(Hud.backButton);
        library = Assert.IsType<LibraryMenu>(ui.CurrentMenu);
        Assert.True(library.drawingList.gameObject.activeSelf);
        Assert.Equal("Animals", Hud.title.text);
        Assert.Equal(new[] { true, false, false, true }, Shown());
        Assert.Equal(new[] { 125f, 160f }, new[] { header.minHeight, footer.minHeight });
        Click(Hud.backButton);
        Assert.True(library.itemList.gameObject.activeSelf);
        Assert.False(Hud.backButton.activeSelf);
    }

    [Fact]
    public void ABookLeftByBackOrByTheNavBar_IsNotWhereTheDailyDrawingGoesBack()
    {
        // Both ways of leaving a book are tried, each starting from the state the last round left.
        foreach (Action leave in new Action[] { Escape, () => Nav("library") })
        {
            LibraryMenu library = OpenBook("Animals");
            leave();
            // The daily drawing is expected to offer a popup with a "new" button. Back from its
            // drawing must land on the library's item list, not on the book left before.
            Click(Hud.navBar.dailyDrawingButton.gameObject);
            Assert.True(Engine.RunUntil(() => Popups().Length > 0, 100));
            Click(Popups()[0].transform.Find("new").gameObject);
            Assert.IsType<DrawingMenu>(ui.CurrentMenu);
            Click(Hud.backButton);
            library = Assert.IsType<LibraryMenu>(ui.CurrentMenu);
            Assert.True(library.itemList.gameObject.activeSelf);
            Assert.Equal("Library", Hud.title.text);
        }
    }

    [Fact]
    public void BasicButton_ColoursAndSpritesFollowHighlighted()
    {
        GameObject go = new GameObject("button");
        Button button = go.AddComponent<Button>();
        button.targetGraphic = go.AddComponent<Image>();
        BasicButton basic = go.AddComponent<BasicButton>();
        Image icon = basic.icon = new GameObject("icon").AddComponent<Image>();
        Color blue = new Color(0.32156864f, 0.7254902f, 0.9137255f);
        // Without overrides, a highlighted button is blue with a white icon, and an unhighlighted
        // one swaps the two.
        basic.Highlighted = true;
        Assert.Equal(new[] { blue, Color.white }, new[] { button.targetGraphic.color, icon.color });
        basic.Highlighted = false;
        Assert.Equal(new[] { Color.white, blue }, new[] { button.targetGraphic.color, icon.color });

        basic.overrideColor = true;
        basic.colorOn = Color.red;
        basic.colorOff = Color.black;
        basic.iconOn = Color.green;
        basic.iconOff = Color.gray;
        basic.spriteOn = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        basic.spriteOff = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        // With overrides, the button takes colorOn or colorOff. The icon is expected to take the
        // opposite icon colour, as in the default swap, while the sprite follows the state
        // directly.
        basic.Highlighted = true;
        Assert.Equal(new[] { Color.red, Color.gray }, new[] { button.targetGraphic.color, icon.color });
        Assert.Same(basic.spriteOn, icon.sprite);
        basic.Highlighted = false;
        Assert.Equal(new[] { Color.black, Color.green }, new[] { button.targetGraphic.color, icon.color });
        Assert.Same(basic.spriteOff, icon.sprite);
    }
}
