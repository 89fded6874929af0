/*
 * Checks the gallery menu of the running game: saved drawings listed newest first with their
 * images, Continue and New opening the drawing menu, large drawings written whole with their
 * thumbnails, delete after a confirm, and drawings whose page bundle is gone kept out until a
 * download brings it back. SavedDrawings holds the scene that Start creates, and Hud, OpenGallery,
 * Context and Popup all read it, so Start must run first in each test. Save writes through the
 * DrawingManager singleton after Start has cleared the saves, so each test sees only the drawings
 * it saved.
 */
using System;
using System.IO;
using System.Linq;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using Xunit;

// The started game on the sample content, with drawings that the test saves (shared by the framing tests).
public abstract class SavedDrawings
{
    /// <summary>
    /// Static in the abstract base, so every derived test class shares one sample content build,
    /// made on the first read of Value; a test that changes content files builds its own root
    /// instead.
    /// </summary>
    protected static readonly Lazy<string> content = new Lazy<string>(() => SampleContent.Build(TestPaths.NewFolder()));
    protected Scene scene;
    /// <summary>
    /// Null until Start assigns scene.
    /// </summary>
    protected HUD Hud { get { return scene.ui.hud; } }

    protected void Start(string root)
    {
        scene = StartedGame.Start(root, TestPaths.NewFolder());
        Engine.Click(scene.splash.gameObject);
        // RunUntil reports false when the condition has not held within its limit of 100, so a
        // start that never reaches a menu fails here.
        Assert.True(Engine.RunUntil(() => scene.ui.CurrentMenu != null, 100));
        // Runs after the first menu is up, so the drawings Save adds later are the only saved
        // ones; the tests compare exact lists.
        StartedGame.ClearSaves();
    }

    // A page coloured in one colour, saved minutesAgo, its images unloaded as the drawing menu leaves them.
    protected static UserDrawing Save(int page, Color32 colour, int minutesAgo)
    {
        UserDrawing drawing = DrawingManager.Instance.CreateUserDrawing(AllData.page(page));
        Texture2D texture = new Texture2D(16, 16);
        // 16 × 16 = 256 pixels, so the repeated colour fills every pixel.
        texture.SetPixels32(Enumerable.Repeat(colour, 256).ToArray());
        drawing.UpdateTexture(texture);
        DrawingManager.Instance.SaveUserDrawing(drawing);
        // Backdates the drawing to fix the gallery order: Save(…, 10) then Save(…, 1) puts the one
        // saved 1 minute ago first.
        drawing.lastModified = DateTime.UtcNow.AddMinutes(-minutesAgo);
        // With both images unloaded, the gallery has to load them itself, which the first test
        // checks through the button texture and its spinner.
        drawing.UnloadImage();
        drawing.UnloadThumbnail();
        return drawing;
    }

    protected GalleryDrawingButton[] OpenGallery()
    {
        Assert.True(Engine.Click(Hud.navBar.transform.Find("gallery").gameObject));
        Engine.RunFrames(3);
        // Buttons come back in child order, which is the order the gallery lists them.
        return Assert.IsType<GalleryMenu>(scene.ui.CurrentMenu).drawingList.content.GetComponentsInChildren<GalleryDrawingButton>();
    }

    // Clicks a drawing, then the context bar's button with that label.
    protected void Context(GalleryDrawingButton drawing, string label)
    {
        Assert.True(Engine.Click(drawing.gameObject));
        // One frame lets the context bar fill with the selected drawing's buttons before they are
        // searched.
        Engine.Frame();
        // Single fails when no button, or more than one, carries the label.
        Assert.True(Engine.Click(Hud.contextBar.contentRect.GetComponentsInChildren<ContextBarButton>().Single(b => b.label.text == label).gameObject));
    }

    protected T Popup<T>() where T : PopupScript
    {
        // The last open popup of type T, so the newest when several are stacked; null when none is
        // open.
        return scene.ui.popupHolder.GetComponentsInChildren<T>().LastOrDefault();
    }
}

[Collection("Engine")]
public class GalleryTests : SavedDrawings
{
    static readonly Color32 red = new Color32(255, 0, 0, 255), blue = new Color32(0, 0, 255, 255);

    [Fact]
    public void ListsDrawingsNewestFirstAndContinueOrNewOpensThemInTheDrawingMenu()
    {
        Start(content.Value);
        UserDrawing robin = Save(301, red, 10), trout = Save(303, blue, 1);
        GalleryDrawingButton[] buttons = OpenGallery();
        // trout, saved 1 minute ago, comes before robin, saved 10 minutes ago.
        Assert.Equal(new[] { trout, robin }, buttons.Select(b => b.userDrawing));
        Assert.Equal((Color)blue, ((Texture2D)buttons[0].image.texture).GetPixel(100, 100));
        Assert.All(buttons, b => Assert.False(b.loadingSpinner.activeSelf));

        // buttons[1] is robin, the older drawing.
        Context(buttons[1], "Continue");
        Engine.Frame();
        DrawingMenu drawing = Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu);
        Assert.True(Engine.RunUntil(() => drawing.image.gameObject.activeSelf, 100));
        Assert.Same(robin, drawing.userDrawing);
        Assert.Equal((Color)red, ((Texture2D)drawing.image.texture).GetPixel(5, 5));

        Hud.Back();
        Engine.RunFrames(3);
        // Last() is again robin; New starts a fresh drawing on the same page 301 rather than
        // reopening the saved one.
        Context(OpenGallery().Last(), "New");
        Engine.Frame();
        drawing = Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu);
        Assert.True(Engine.RunUntil(() => drawing.image.gameObject.activeSelf, 100));
        Assert.NotSame(robin, drawing.userDrawing);
        // The new drawing is not saved yet, so it has no save path.
        Assert.Equal((301, null), (drawing.userDrawing.pageId, drawing.userDrawing.savePath));
        Assert.Equal(Color.clear, ((Texture2D)drawing.image.texture).GetPixel(5, 5));
    }

    [Fact]
    public void ADrawingOver4KBIsSavedWholeWithItsThumbnail()
    {
        Start(content.Value);
        UserDrawing drawing = DrawingManager.Instance.CreateUserDrawing(AllData.page(301));
        Texture2D texture = new Texture2D(300, 300);
        // 300 × 300 = 90000, one colour per pixel; the channels vary with i so the image is not
        // one flat colour.
        texture.SetPixels32(Enumerable.Range(0, 90000).Select(i => new Color32((byte)i, (byte)(i / 300), (byte)(i * 7), 255)).ToArray());
        drawing.UpdateTexture(texture);
        DrawingManager.Instance.SaveUserDrawing(drawing);
        // Compares the file byte for byte with the texture's own PNG encoding.
        Assert.Equal(texture.EncodeToPNG(), File.ReadAllBytes(drawing.FullSavePath));
        Assert.Equal(drawing.thumbnail.EncodeToPNG(), File.ReadAllBytes(drawing.FullThumbPath));
    }

    [Fact]
    public void DeleteAsksThenRemovesTheDrawingAndItsFiles()
    {
        Start(content.Value);
        UserDrawing robin = Save(301, red, 10), trout = Save(303, blue, 1);
        GalleryDrawingButton[] buttons = OpenGallery();
        // buttons[0] is trout, the newest.
        Context(buttons[0], "Delete");
        // Closing the popup cancels, so the file must still be there.
        Popup<ConfirmPopup>().Close();
        Assert.True(File.Exists(trout.FullSavePath));

        Context(buttons[0], "Delete");
        Popup<ConfirmPopup>().Confirm();
        Engine.Frame();
        // Unity objects convert to false once destroyed, so this checks the button was removed.
        Assert.False(buttons[0]);
        Assert.False(File.Exists(trout.FullSavePath) || File.Exists(trout.FullThumbPath));
        Assert.True(File.Exists(robin.FullSavePath));
        // A fresh manager reads the saves from disk, showing the deletion was saved and not only
        // dropped from memory.
        DrawingManager saved = new DrawingManager();
        saved.Load();
        Assert.Equal(new[] { robin.FullSavePath }, saved.GetAllUserDrawings().Select(d => d.FullSavePath));
        Assert.Equal(new[] { robin }, OpenGallery().Select(b => b.userDrawing));
    }

    [Fact]
    public void ADrawingWhoseBundleIsMissingIsLeftOutUntilTheOfferedDownloadBringsItBack()
    {
        // the page bundle goes from the server and from the cache after startup
        string root = SampleContent.Build(TestPaths.NewFolder());
        Start(root);
        string bundle = Path.Combine(root, "web", "dlc-content.example", "colouring", "pages");
        // The bundle is moved aside rather than deleted so it can be put back later; this root was
        // built for this test alone, so the shared content stays whole.
        File.Move(bundle, bundle + ".away");
        Directory.Delete(Path.Combine(Engine.CacheRoot, "pages"), true);
        UserDrawing robin = Save(301, red, 1);
        // The gallery leaves the drawing out while the manager still holds it.
        Assert.Empty(OpenGallery());
        Assert.Equal(new[] { robin }, DrawingManager.Instance.GetAllUserDrawings());
        ConfirmPopup popup = Popup<ConfirmPopup>();
        Assert.Equal("Pages missing", popup.titleText.text);

        File.Move(bundle + ".away", bundle);
        // Confirming with the bundle back restarts through the splash screen; after tapping on,
        // the drawing is listed again.
        popup.Confirm();
        Assert.True(scene.ui.splashScreenPanel.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => scene.splash.tapToContinue.activeSelf));
        Engine.Click(scene.splash.gameObject);
        Assert.True(Engine.RunUntil(() => scene.ui.CurrentMenu is LibraryMenu, 100));
        Assert.Equal(new[] { robin }, OpenGallery().Select(b => b.userDrawing));
    }
}
