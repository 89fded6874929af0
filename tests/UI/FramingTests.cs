/*
 * Opens the framing menu for a saved drawing from the gallery's context menu. The device's
 * installed platforms are faked by answering the bridge's PlatformExist query. The tests check
 * frame and texture tabs and selection, that share buttons list the reported platforms with the
 * native share last, and that a screenshot is written only when the framing has changed and is
 * deleted on leaving. They also check that the device's permission answer decides whether a share
 * call is made. A last test reads the resource helper's private use counts to check the outline is
 * released or kept correctly across leaving a loading drawing and sharing from it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using Xunit;

// The framing menu and the share buttons, opened from the gallery, on the device bridge stand-in.
[Collection("Engine")]
public class FramingTests : SavedDrawings
{
    const string Manager = "com.rentalia.sharing.SharingManager.instance";
    static readonly Color32 green = new Color32(0, 255, 0, 255);
    UserDrawing robin;

    // Opens the framing menu of a saved drawing on a device that has the given platforms.
    FramingNavBar Open(params string[] installed)
    {
        AndroidBridge.Replies.Clear();
        // Set before Start, so the platform list is answered when the share grid is built.
        AndroidBridge.Replies[Manager + ".PlatformExist"] = args => installed.Contains((string)args[0]);
        Start(content.Value);
        robin = Save(301, green, 1);
        Context(OpenGallery()[0], "Share");
        Engine.Frame();
        FramingMenu menu = Assert.IsType<FramingMenu>(scene.ui.CurrentMenu);
        Assert.True(Engine.RunUntil(() => menu.image.texture != null, 100));
        // Cleared once the framed image is ready, so assertions see only calls made by the test
        // itself.
        AndroidBridge.Calls.Clear();
        return Hud.framingNavBar;
    }

    static ShareButton[] Shares(FramingNavBar nav)
    {
        return nav.shareButtonGrid.GetComponentsInChildren<ShareButton>();
    }

    static string[] Screenshots()
    {
        return Directory.GetFiles(Application.persistentDataPath, FramingNavBar.SCREENSHOT_NAME_PREFIX + "*");
    }

    [Fact]
    public void FramesTheDrawingSharesItsImageOncePerChangeAndDeletesItOnLeaving()
    {
        FramingNavBar nav = Open("TWITTER", "EMAIL");
        DrawingRenderer renderer = Object.FindObjectOfType<DrawingRenderer>();
        Assert.Equal((Color)green, ((Texture2D)renderer.image.texture).GetPixel(3, 3));
        Assert.Equal(("frame1", "paper1"), (renderer.frame.sprite.name, renderer.image.material.GetTexture("_Texture2").name));

        // tabs, next/previous and a click on the other frame and texture
        Assert.True(Engine.Click(nav.transform.Find("frames").gameObject));
        Assert.Equal((true, false, true), (nav.frameTab.activeSelf, nav.shareTab.activeSelf, nav.framesButton.Highlighted));
        FrameButton[] frames = nav.frameButtonGrid.GetComponentsInChildren<FrameButton>();
        // With two frames the three buttons wrap around. Next shifts each by one, and selection
        // follows frame id 1.
        Assert.Equal(new[] { 1, 2, 1 }, frames.Select(f => f.drawingFrame.id));
        Assert.True(Engine.Click(nav.frameTab.transform.Find("next").gameObject));
        Assert.Equal(new[] { 2, 1, 2 }, frames.Select(f => f.drawingFrame.id));
        Assert.Equal(new[] { false, true, false }, frames.Select(f => f.Selected));
        Assert.True(Engine.Click(frames[0].gameObject));
        Assert.True(Engine.Click(nav.transform.Find("textures").gameObject));
        Assert.Equal((false, true), (nav.frameTab.activeSelf, nav.textureTab.activeSelf));
        TextureButton[] textures = nav.textureButtonGrid.GetComponentsInChildren<TextureButton>();
        Assert.True(Engine.Click(textures[1].gameObject));
        Engine.RunFrames(2);
        // Two frames run before the renderer shows the chosen frame and paper.
        Assert.Equal(("frame2", "paper2"), (renderer.frame.sprite.name, renderer.image.material.GetTexture("_Texture2").name));
        Assert.Equal(new[] { true, false, true }, frames.Select(f => f.Selected));

        // the device has two of the platforms; the native share comes last
        Assert.True(Engine.Click(nav.transform.Find("share").gameObject));
        ShareButton[] shares = Shares(nav);
        Assert.Equal(new[] { "TWITTER", "EMAIL", "NATIVE" }, shares.Select(s => s.PlatformName));
        Assert.True(Engine.Click(shares[0].gameObject));
        string image = nav.screenshotPath;
        Assert.Equal(new[] { image }, Screenshots());
        // The first byte is 0xFF, as a JPEG's is, rather than a PNG's 0x89.
        Assert.Equal(0xFF, File.ReadAllBytes(image)[0]);
        BasicPopup reason = Popup<BasicPopup>();
        Assert.Equal("Saving pictures needs access to your photos.", reason.descriptionText.text);
        // The share waits behind the permission explanation popup and is sent only once that popup
        // closes.
        Assert.DoesNotContain(AndroidBridge.Calls, c => c.StartsWith(Manager + ".Share"));
        reason.Close();
        Assert.Contains(Manager + ".Share(TWITTER, file://" + image + ", My colouring, My colouring)", AndroidBridge.Calls);

        // no change, no new image; a change makes the next one
        File.Delete(image);
        // With nothing changed since the last screenshot, the native share writes no new file,
        // even though the old one was deleted.
        Engine.Click(shares[2].gameObject);
        Popup<BasicPopup>().Close();
        Assert.Empty(Screenshots());
        Engine.Click(nav.transform.Find("textures").gameObject);
        Assert.True(Engine.Click(textures[0].gameObject));
        Engine.Click(nav.transform.Find("share").gameObject);
        Engine.RunFrames(2);
        Engine.Click(shares[2].gameObject);
        // Changing the texture makes the next share write a new file under a new name, replacing
        // the old one.
        Assert.NotEqual(image, nav.screenshotPath);
        Assert.Equal(new[] { nav.screenshotPath }, Screenshots());

        Popup<BasicPopup>().Close();
        Hud.Back();
        Engine.RunFrames(2);
        Assert.IsType<GalleryMenu>(scene.ui.CurrentMenu);
        // Going back to the gallery removes the framing screenshots.
        Assert.Empty(Screenshots());
    }

    [Theory]
    [InlineData("PERMISSION_GRANTED", null)]
    [InlineData("PERMISSION_NEVER_ASK_AGAIN", "Settings")]
    public void TheDevicesPermissionAnswerDecidesTheShare(string answer, string popup)
    {
        FramingNavBar nav = Open("FACEBOOK", "TWITTER", "INSTAGRAM", "EMAIL");
        // Four platforms are installed, but the grid shows three of them ahead of the native
        // share.
        Assert.Equal(new[] { "FACEBOOK", "TWITTER", "INSTAGRAM", "NATIVE" }, Shares(nav).Select(s => s.PlatformName));
        Engine.UnitySendMessage("NativeShare", "permissionRequestCallbackInternal", answer);
        Assert.Equal(popup, Popup<BasicPopup>()?.descriptionText.text);
        Popup<BasicPopup>()?.Close();

        Engine.Click(Shares(nav)[3].gameObject);
        Assert.Equal(popup, Popup<BasicPopup>()?.descriptionText.text);
        // A granted permission gives no popup and sends the native share. "Never ask again" shows
        // the settings popup and sends nothing. The screenshot is written either way.
        Assert.Equal(popup == null, AndroidBridge.Calls.Any(c => c.StartsWith(Manager + ".Share(NATIVE")));
        Assert.True(File.Exists(nav.screenshotPath));
    }

    [Fact]
    public void ShareFromTheDrawingLeavesTheOutlineCountedForTheFraming_LeavingWhileItLoadsReleasesIt()
    {
        Start(content.Value);
        Save(301, green, 1);
        // The helper's private map counts how many users each loaded object has. Summing it shows
        // whether a menu's resources have been released.
        var users = (Dictionary<Object, int>)typeof(ResourceHelper).GetField("users_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ResourceHelper.Instance);
        GalleryDrawingButton[] buttons = OpenGallery();
        int galleryCount = users.Values.Sum();
        Context(buttons[0], "Continue");
        DrawingMenu drawing = null;
        // Leaving the gallery for a drawing that is still loading must not leave extra counts
        // behind, and going back must restore exactly the gallery's total.
        Assert.True(Engine.RunUntil(() => !buttons[0] && (drawing = scene.ui.CurrentMenu as DrawingMenu) != null && users.Values.Sum() == galleryCount, 100));
        Assert.False(drawing.image.gameObject.activeSelf);
        Hud.Back();
        Engine.RunFrames(3);
        Assert.Equal(galleryCount, users.Values.Sum());

        Context(OpenGallery()[0], "Continue");
        Engine.Frame();
        drawing = Assert.IsType<DrawingMenu>(scene.ui.CurrentMenu);
        Assert.True(Engine.RunUntil(() => drawing.image.gameObject.activeSelf, 100));
        Assert.True(Engine.Click(Hud.shareButton));
        FramingMenu menu = Assert.IsType<FramingMenu>(scene.ui.CurrentMenu);
        Assert.True(Engine.RunUntil(() => menu.image.texture != null, 100));
        Engine.RunFrames(2);
        // After sharing from an opened drawing, the framing's outline texture is held once, not
        // once more for the drawing menu it came from.
        Assert.Equal(1, users.GetValueOrDefault(Object.FindObjectOfType<DrawingRenderer>().outlineImage.texture));
    }
}
