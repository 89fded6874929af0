/*
 * Drives the drawing menu through simulated clicks, scrolls and touches on a 16-texel sample page,
 * reading the fill texture to check what each action painted. The tests cover region fills with
 * solid and gradient brushes, undo and its 25-step limit, palette paging, zoom and pan bounds, and
 * saving on close or pause. Each test starts a fresh game from new content and save folders and
 * passes the splash. Open mirrors the library's page button, and At maps a texel to the screen
 * point a click uses. A last test checks the texture extension helpers and the approximate square
 * root on small hand-built textures.
 */
using System.IO;
using System.Linq;
using UI;
using UI.Menus;
using UI.Menus.Components;
using UI.Popovers;
using UI.Popups;
using UnityEngine;
using Xunit;
using F = DrawingUtils.FillType;

// The drawing menu in the example's scene on the sample page (two regions, x 1-6 and 9-14, between
// lines), and the texture helpers.
[Collection("Engine")]
public class DrawingTests : System.IDisposable
{
    /// <summary>
    /// Colours the sample brushes are expected to paint: first brush, its reversed-gradient end,
    /// the second brush's first colour, and fully transparent for unpainted fill texels.
    /// </summary>
    private static readonly Color32 Red = new Color32(230, 51, 51, 255), DarkRed = new Color32(128, 26, 26, 255), Sunset = new Color32(255, 204, 51, 255), Clear = new Color32();
    private readonly string content = SampleContent.Build(TestPaths.NewFolder()), saves = TestPaths.NewFolder();
    private readonly Scene scene;

    /// <summary>
    /// Each test gets its own game: the splash is clicked away and two frames run so the library
    /// menu is current before a test opens a drawing.
    /// </summary>
    public DrawingTests()
    {
        scene = StartedGame.Start(content, saves);
        Engine.Click(scene.splash.gameObject);
        Engine.RunFrames(2);
    }

    // the scene unloads as Unity's does, so that no brush grid stays subscribed to the store
    public void Dispose()
    {
        Object.DestroyImmediate(scene.ui.gameObject);
        Engine.SetMousePresent(true);
    }

    private DrawingNavBar Nav { get { return scene.ui.hud.drawingNavBar; } }

    // Opens the drawing (a new one of page 301 by default) as the library's page button does.
    private DrawingMenu Open(UserDrawing drawing = null)
    {
        // The current menu's state is handed to the drawing menu so that back returns to it. The
        // test then waits up to 100 frames for the page image to show, plus one more frame.
        MenuState last = scene.ui.CurrentMenu.GetState();
        DrawingMenu menu = scene.ui.CreateMenu<DrawingMenu>();
        menu.LastState = last;
        menu.Init(drawing ?? DrawingManager.Instance.CreateUserDrawing(AllData.page(301)));
        Assert.True(Engine.RunUntil(() => menu.image.gameObject.activeSelf, 100));
        Engine.RunFrames(1);
        return menu;
    }

    // The screen point over texel (x, y) of the page.
    private static Vector2 At(DrawingMenu menu, float x, float y)
    {
        Vector3[] c = new Vector3[4];
        menu.image.rectTransform.GetWorldCorners(c);
        // Corner 0 is bottom-left and corner 2 top-right, and the page is 16 texels across, so
        // adding 0.5 aims at a texel's centre. For example, x = 3 lands 3.5/16 of the width from
        // the left edge.
        return new Vector2(c[0].x + (c[2].x - c[0].x) * (x + 0.5f) / 16, c[0].y + (c[2].y - c[0].y) * (y + 0.5f) / 16);
    }

    private static void Tap(DrawingMenu menu, int x, int y) { Assert.True(Engine.Click(menu.image.gameObject, At(menu, x, y))); }

    private static Color32 Pixel(Texture texture, int x, int y) { return ((Texture2D)texture).GetPixel(x, y); }

    private static Color32 Fill(DrawingMenu menu, int x, int y) { return Pixel(menu.fillImage.texture, x, y); }

    /// <summary>
    /// Looked up again on each use, because the grid holding the palette's brush buttons is rebuilt
    /// when the palette changes.
    /// </summary>
    private BrushButton[] Brushes { get { return Nav.paletteHolder.GetComponentsInChildren<BrushButton>(); } }

    [Fact]
    public void Fill_PaintsTheRegionWithTheBrush_NotTheLine_AndUndoRestores()
    {
        DrawingMenu menu = Open();
        Assert.Equal(16, menu.outlineImage.texture.width);
        Assert.False(Nav.UndoButton.interactable);

        // A tap in the left region fills all of it, including (1, 14) far from the tap, but leaves
        // the right region clear.
        Tap(menu, 3, 5);
        Assert.Equal(Red, Fill(menu, 1, 14));
        Assert.Equal(Clear, Fill(menu, 12, 5));
        Color32[] before = ((Texture2D)menu.fillImage.texture).GetPixels32();
        // A tap on the dividing line at x 7, and one at (12, 0), must leave every fill texel
        // unchanged.
        Tap(menu, 7, 5);
        Tap(menu, 12, 0);
        Assert.Equal(before, ((Texture2D)menu.fillImage.texture).GetPixels32());

        // the second brush is the sunset gradient: a solid fill takes its first colour
        Assert.True(Engine.Click(Brushes[1].gameObject));
        Assert.Same(AllData.Instance.allPalettes.palettes[0].brushes[1], menu.currentBrush);
        Tap(menu, 12, 5);
        Tap(menu, 3, 5);
        Assert.Equal(Sunset, Fill(menu, 12, 5));
        Assert.Equal(Sunset, Fill(menu, 3, 5));

        // Three fills were made, so three undos step back through sunset on the right, red on the
        // left, and empty. After the third, undo is disabled.
        Assert.True(Engine.Click(Nav.UndoButton.gameObject));
        Assert.Equal(Red, Fill(menu, 3, 5));
        Nav.Undo();
        Assert.Equal(Clear, Fill(menu, 12, 5));
        Nav.Undo();
        Assert.Equal(Clear, Fill(menu, 3, 5));
        Assert.False(Nav.UndoButton.interactable);
    }

    [Fact]
    public void Undo_KeepsTheLast25Fills()
    {
        DrawingMenu menu = Open();
        // Fill i uses brush i % 2, so odd fills use the second (sunset) brush and even fills the
        // first.
        for (int i = 1; i <= 30; i++)
        {
            Brushes[i % 2].Click();
            Tap(menu, 3, 5);
        }
        // Only 25 of the 30 fills can be undone. Twenty-five undos land on fill 5, which used the
        // sunset brush, and the 26th finds nothing left.
        for (int i = 0; i < 26; i++) Nav.Undo();
        // back to the fifth fill, made with the second brush
        Assert.Equal(Sunset, Fill(menu, 3, 5));
        Assert.False(Nav.UndoButton.interactable);
    }

    [Fact]
    public void GradientPopover_SetsTheFill_EachGradientRunsFromTheTap()
    {
        DrawingMenu menu = Open();
        Assert.True(Engine.Click(Nav.selectedBrushIcon.gameObject));
        GradientPopover popover = Nav.GetComponentInChildren<GradientPopover>();
        // Seven buttons exist in all: solid plus three gradients, each with a reversed twin. Only
        // four are active at a time, so invert swaps the three gradients for their reversed forms.
        GradientButton[] buttons = popover.buttonGrid.GetComponentsInChildren<GradientButton>(true);
        System.Func<F[]> shown = () => popover.buttonGrid.GetComponentsInChildren<GradientButton>().Select(b => b.fillType).ToArray();
        Assert.Equal(7, buttons.Length);
        Assert.Equal(new[] { F.SOLID, F.RADIAL, F.VERTICAL, F.HORIZONTAL }, shown());
        Assert.True(Engine.Click(popover.transform.Find("invert").gameObject));
        Assert.Equal(new[] { F.SOLID, F.RADIAL_REVERSE, F.VERTICAL_REVERSE, F.HORIZONTAL_REVERSE }, shown());

        foreach (GradientButton button in buttons.Skip(1))
        {
            // Picking a gradient closes the popover, so it is reopened each round. The set is
            // inverted whenever the next button is among the hidden ones.
            if (!popover.gameObject.activeSelf) Nav.ToggleGradientPopover();
            if (!button.gameObject.activeSelf) popover.InvertGradients();
            Assert.True(Engine.Click(button.gameObject));
            Assert.False(popover.gameObject.activeSelf);
            // in the right-hand region, whose fill reaches the page's last column
            Tap(menu, 12, 7);
            F type = button.fillType;
            // The tapped texel takes the brush's first colour, or the dark end for a reversed
            // fill, and the colour differs elsewhere in the region.
            Assert.Equal(DrawingUtils.IsReverseFill(type) ? DarkRed : Red, Fill(menu, 12, 7));
            Assert.NotEqual(Fill(menu, 12, 7), Fill(menu, 14, 2));
            if (type == F.VERTICAL || type == F.VERTICAL_REVERSE)
                Assert.Equal(Fill(menu, 9, 2), Fill(menu, 15, 2));
            else if (type == F.HORIZONTAL || type == F.HORIZONTAL_REVERSE)
                Assert.Equal(Fill(menu, 9, 2), Fill(menu, 15, 12));
            else
                Assert.Equal(Fill(menu, 12, 4), Fill(menu, 12, 10));
        }
        // reopened on a reversed fill, it shows the reversed set with that fill marked
        Nav.ToggleGradientPopover();
        Assert.Contains(F.HORIZONTAL_REVERSE, shown());
        // The loop ends on the reversed horizontal button, so that is what the popover reopens to.
        Assert.True(buttons.Last().Selected);
    }

    [Fact]
    public void Palettes_NextAndPrevious_ALockedOneOffersItsUnlock()
    {
        DrawingMenu menu = Open();
        Assert.False(Nav.premiumPaletteStar.gameObject.activeSelf);
        Assert.True(Engine.Click(Nav.NextButton.gameObject));
        // Twenty frames run before the palette is checked. Paging to the locked second palette
        // shows its star but keeps the current brush from the first palette.
        Engine.RunFrames(20);
        Assert.Same(AllData.Instance.allPalettes.palettes[1], Nav.CurrentPalette);
        Assert.Equal("Deep sea", Nav.paletteNameText.text);
        Assert.True(Nav.premiumPaletteStar.gameObject.activeSelf);
        Assert.Same(AllData.Instance.allPalettes.palettes[0].brushes[0], menu.currentBrush);

        BrushGrid grid = Nav.paletteHolder.GetComponentsInChildren<BrushGrid>().Single();
        // The locked palette's grid shows a premium button that opens the unlock popup.
        Assert.True(Engine.Click(grid.premiumButton.gameObject));
        Assert.Equal("Unlock this palette", scene.ui.popupHolder.GetComponentInChildren<UnlockPopup>().titleText.text);

        Assert.True(Engine.Click(Nav.PrevButton.gameObject));
        Engine.RunFrames(20);
        Assert.Same(AllData.Instance.allPalettes.palettes[0], Nav.CurrentPalette);
        Assert.False(Nav.premiumPaletteStar.gameObject.activeSelf);
    }

    [Fact]
    public void ZoomAndPan_StayInBounds_WithMouseAndTouches()
    {
        DrawingMenu menu = Open();
        Transform image = menu.image.transform;
        Vector2 middle = At(menu, 7.5f, 7.5f);
        Engine.SetMouse(middle);
        Engine.SetScroll(10);
        Engine.Frame();
        // Scrolling in by 10 hits the zoom limit, giving a scale of 4.
        Assert.Equal(4f, image.localScale.x);

        // a drag moves the page until its edge meets the menu's; the click that ends it paints nothing
        Engine.SetMouseButton(0, true);
        Engine.Frame();
        Engine.SetMouse(middle + new Vector2(1000, -20));
        Engine.Frame();
        // The 1000-pixel drag right is clamped at 150 so the page edge meets the menu's, while the
        // 20-pixel drop in y is kept.
        Assert.Equal(new Vector2(150, -20), menu.image.rectTransform.anchoredPosition);
        Engine.SetMouseButton(0, false);
        Engine.Frame();
        // A tap in the same frame the drag ended paints nothing. One frame later the same tap
        // fills the left region, checked at (3, 5).
        Tap(menu, 1, 8);
        Assert.Equal(Clear, Fill(menu, 1, 8));
        Engine.Frame();
        Tap(menu, 1, 8);
        Assert.Equal(Red, Fill(menu, 3, 5));

        Engine.SetScroll(-10);
        Engine.Frame();
        // Zooming back out to scale 1 also recentres the page.
        Assert.Equal(1f, image.localScale.x);
        Assert.Equal(Vector2.zero, menu.image.rectTransform.anchoredPosition);

        // a touch screen: two fingers spreading zoom in, up to the limit; one drags
        Engine.SetMousePresent(false);
        Touches(TouchPhase.Began, 10);
        Touches(TouchPhase.Moved, 10);
        Touches(TouchPhase.Moved, 25);
        // Spreading the fingers from 10 to 25 apart scales by the ratio 25 / 10 = 2.5. At 100
        // apart the scale stops at the limit of 4.
        Assert.Equal(2.5f, image.localScale.x, 3);
        Touches(TouchPhase.Moved, 100);
        Assert.Equal(4f, image.localScale.x);
        Touches(TouchPhase.Ended, 100);
        Engine.SetTouches(new Touch { phase = TouchPhase.Began });
        Engine.Frame();
        Engine.SetTouches(new Touch { position = new Vector2(0, 400), phase = TouchPhase.Moved });
        Engine.Frame();
        // A single finger dragged 400 up is clamped at 150, the same bound as the mouse drag.
        Assert.Equal(new Vector2(0, 150), menu.image.rectTransform.anchoredPosition);
    }

    // Two fingers distance apart around the menu's middle.
    private static void Touches(TouchPhase phase, float distance)
    {
        // The first finger keeps the default id 0 and the second has id 1, so the two count as
        // separate touches.
        Engine.SetTouches(new Touch { position = new Vector2(-distance / 2, 0), phase = phase }, new Touch { fingerId = 1, position = new Vector2(distance / 2, 0), phase = phase });
        Engine.Frame();
    }

    [Fact]
    public void Close_SavesTheDrawing_CountsThePage_AndPauseSavesToo()
    {
        DrawingMenu menu = Open();
        UserDrawing drawing = menu.userDrawing;
        // The unique-page count may only rise if the page had no saved drawings before this one.
        bool unique = DrawingManager.Instance.GetUserDrawings(menu.currentPage) == null;
        Tap(menu, 3, 5);
        Assert.True(Engine.Click(scene.ui.hud.backButton));
        Engine.RunFrames(2);
        Assert.IsType<LibraryMenu>(scene.ui.CurrentMenu);
        // Leaving saves the painted page and a 256-pixel-wide thumbnail, and counts one newly
        // coloured page.
        Assert.Equal(Red, Pixel(Saved(drawing.FullSavePath), 3, 5));
        Assert.Equal(256, Saved(drawing.FullThumbPath).width);
        Assert.Equal(1, ColouringBookAdManager.Instance.LocalAdData.NewPagesColoured);
        Assert.Equal(unique ? 1 : 0, ColouringBookAdManager.Instance.LocalAdData.UniquePagesColoured);

        // continued, the new fill is merged over the earlier image; a pause saves and starts afresh
        menu = Open(drawing);
        Assert.Equal(Red, Pixel(menu.image.texture, 3, 5));
        Brushes[1].Click();
        Tap(menu, 12, 5);
        // Pausing writes the earlier red and the new sunset fill into one saved image. It then
        // clears the fill layer and the undo history, and does not count the page again.
        Engine.Pause(true);
        Assert.Equal(Red, Pixel(Saved(drawing.FullSavePath), 3, 5));
        Assert.Equal(Sunset, Pixel(Saved(drawing.FullSavePath), 12, 5));
        Assert.Equal(Clear, Fill(menu, 12, 5));
        Assert.False(Nav.UndoButton.interactable);
        Assert.Equal(1, ColouringBookAdManager.Instance.LocalAdData.NewPagesColoured);
    }

    private static Texture2D Saved(string file)
    {
        // LoadImage resizes this 1x1 placeholder to the file's dimensions.
        Texture2D texture = new Texture2D(1, 1);
        texture.LoadImage(File.ReadAllBytes(file));
        return texture;
    }

    [Fact]
    public void TextureExtension_BlendsAndResizes_ApproximateSqrtIsClose()
    {
        Color32 red = new Color32(255, 0, 0, 255), blue = new Color32(0, 0, 255, 255);
        Texture2D bottom = Texture(2, 2, red, red, red, new Color32(255, 0, 0, 128));
        Texture2D top = Texture(2, 2, new Color32(0, 0, 255, 128), new Color32(0, 0, 255, 0), blue, new Color32(0, 0, 255, 128));
        // Blue at alpha 128 over opaque red gives 255·127/255 = 127 red and 128 blue, fully
        // opaque. Fully transparent blue leaves the red, and opaque blue replaces it. With both at
        // alpha 128 the alpha becomes 128 + 128·127/255 ≈ 192, split 85/170. Textures of different
        // sizes throw.
        Assert.Equal(new[] { new Color32(127, 0, 128, 255), red, blue, new Color32(85, 0, 170, 192) }, bottom.AlphaBlend(top).GetPixels32());
        Assert.Throws<System.InvalidOperationException>(() => bottom.AlphaBlend(new Texture2D(4, 2)));

        // SetPixels32 fills row by row, so i % 4 is the column: columns 0-1 are red and 2-3 blue.
        Texture2D halves = Texture(4, 4, Enumerable.Range(0, 16).Select(i => i % 4 < 2 ? red : blue).ToArray());
        halves.filterMode = FilterMode.Point;
        Texture2D small = halves.CreateResizedTexture(2, 2);
        Assert.Equal(new[] { red, blue, red, blue }, small.GetPixels32());
        // Resizing returns a new texture and leaves the source's filter mode as it was.
        Assert.Equal(FilterMode.Point, halves.filterMode);
        small.ResizeWithPixels(4, 4);
        Assert.Equal(new[] { red, blue }, new[] { Pixel(small, 0, 3), Pixel(small, 3, 0) });
        halves.ResizeWithPixels(2, 2);
        Assert.Equal(new[] { red, blue, red, blue }, halves.GetPixels32());

        Assert.Equal(0f, Approximate.Sqrt(0));
        foreach (float z in new[] { 0.01f, 0.5f, 3f, 10f, 12345.6f, 1e8f })
            Assert.InRange(Approximate.Sqrt(z) / Mathf.Sqrt(z), 0.93f, 1.07f);
    }

    private static Texture2D Texture(int width, int height, params Color32[] pixels)
    {
        Texture2D texture = new Texture2D(width, height);
        texture.SetPixels32(pixels);
        return texture;
    }
}
