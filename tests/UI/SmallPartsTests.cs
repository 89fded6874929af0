// The small UI parts: layout, font, drag threshold, development objects, icon buttons, helpers.
using DLC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DlcFixture;

/// <summary>
/// Being in the "Engine" collection, these never run alongside other engine tests.
/// </summary>
[Collection("Engine")]
public class SmallPartsTests
{
    public SmallPartsTests() { Engine.Reset(); }

    private class Menu : MonoBehaviour { }

    [Fact]
    public void IndirectLayoutElement_CopiesTargetLayoutPlusOffset_AndHidesItsGraphic()
    {
        GameObject parent = new GameObject("p"), target = new GameObject("t"), self = new GameObject("s");
        ((RectTransform)parent.transform).sizeDelta = new Vector2(400, 300);
        target.transform.SetParent(parent.transform);
        self.transform.SetParent(parent.transform);
        RectTransform other = (RectTransform)target.transform, rt = (RectTransform)self.transform;
        other.anchoredPosition = new Vector2(20, 30);
        Image image = target.AddComponent<Image>();
        // The element is set up while its object is inactive, so it wakes with its target already
        // assigned.
        self.SetActive(false);
        var indirect = self.AddComponent<IndirectLayoutElement>();
        indirect.layoutElement = target.AddComponent<LayoutElement>();
        indirect.positionOffset = new Vector2(5, 7);
        self.SetActive(true);
        Engine.Frame();
        // The target's own Image is hidden while the indirect element follows it.
        Assert.False(image.enabled);
        // Size copies the target's rect, and position is the target's local position plus (5, 7).
        Assert.Equal((other.rect, other.localPosition + new Vector3(5, 7)), (rt.rect, rt.localPosition));

        // a stretched target: its size is its rect, not its sizeDelta
        other.anchorMin = Vector2.zero;
        // Anchors at 0 and 1 stretch the target over its parent, after which its rect and its
        // sizeDelta differ. The copy must follow the rect.
        other.anchorMax = other.offsetMax = Vector2.one;
        Engine.Frame();
        Assert.Equal(other.rect, rt.rect);

        // a target given after Start, as in the editor: followed from the next frame
        var late = new GameObject("l").AddComponent<IndirectLayoutElement>();
        late.transform.SetParent(parent.transform);
        Engine.Frame();
        // The target is assigned only after the frame that ran Start, and the next frame is
        // expected to pick it up.
        late.layoutElement = indirect.layoutElement;
        Engine.Frame();
        Assert.Equal(other.rect, ((RectTransform)late.transform).rect);
        // Deactivating the element is expected to deactivate its target too.
        self.SetActive(false);
        Assert.False(target.activeSelf);
    }

    [Fact]
    public void TheScenesDragThresholdFollowsTheDpi_TheHudTitleTakesItsFont_DevelopmentOnlyRemovesItsObject()
    {
        // DPI 440 holds for this test only. The finally block puts back 320, so later tests see
        // the usual screen even if an assert fails.
        Engine.SetScreen(1080, 1920, 440);
        try
        {
            Scene scene = StartedGame.Start(SampleContent.Build(TestPaths.NewFolder()), TestPaths.NewFolder());
            // Integer arithmetic: 6 * 440 = 2640, and 2640 / 210 = 12 with the remainder dropped.
            Assert.Equal(6 * 440 / 210, scene.ui.eventSystem.pixelDragThreshold);
            Engine.Click(scene.splash.gameObject);
            Engine.RunFrames(2);
            Assert.Equal((56, Color.white), (scene.ui.hud.title.fontSize, scene.ui.hud.title.color));
        }
        finally
        {
            Engine.SetScreen(1080, 1920, 320);
        }

        GameObject dev = new GameObject("dev");
        dev.AddComponent<DevelopmentOnly>();
        // The object is gone right after the component is added, with no frame run.
        Assert.True(dev == null);
    }

    // a button with its icon, and a menu that runs its loads
    private static (T, Image, Menu) Button<T>() where T : MonoBehaviour
    {
        GameObject go = new GameObject("b");
        // The icon Image shares the button's object, and the menu gets an object of its own.
        return (go.AddComponent<T>(), go.AddComponent<Image>(), new GameObject("m").AddComponent<Menu>());
    }

    [Fact]
    public void TextureAndFrameButtons_LoadIcons_ReportClicks_LastLoadWins()
    {
        using (var fx = new DlcFixture())
        {
            fx.Standard();
            // "slow" comes from a bundle that is not loaded yet
            Master(fx.Server, 5, new[] { "a*", "b", "c" }, "icon=0:Assets/sheet.png|icon", "slow=1:Assets/tex.png|tex");
            fx.Update();
            var (frame, icon, menu) = Button<FrameButton>();
            frame.icon = icon;
            frame.border = new GameObject("border").AddComponent<Image>();
            // This points at the "icon" entry, which unlike "slow" can load at once.
            frame.drawingFrame = new DrawingFrame { iconRef = new SpriteRef { guid = "icon" } };
            FrameButton clicked = null;
            frame.OnClick += b => clicked = b;
            frame.UpdateIcon(menu);
            // Selected shows the border, and Click raises OnClick with the button itself.
            frame.Selected = true;
            frame.Click();
            // The test waits, up to a limit of 50, for the load to set a sprite.
            Assert.True(Engine.RunUntil(() => icon.sprite != null, 50));
            Assert.Equal(("icon", true, frame), (icon.sprite.name, frame.border.gameObject.activeSelf, clicked));

            var (tex, texIcon, texMenu) = Button<TextureButton>();
            tex.icon = texIcon;
            tex.drawingTexture = new DrawingTexture { iconRef = new SpriteRef { guid = "slow" } };
            // Two loads run in a row: the "slow" one starts first but must not overwrite the later
            // "icon" one, even if it finishes after it.
            tex.UpdateIcon(texMenu);
            tex.drawingTexture = new DrawingTexture { iconRef = new SpriteRef { guid = "icon" } };
            tex.UpdateIcon(texMenu);
            Engine.RunFrames(50);
            Assert.Equal("icon", texIcon.sprite.name);
        }
    }

    [Fact]
    public void MultiKeyDictionary_AndSystemLanguageComparer()
    {
        var d = new MultiKeyDictionary<string, int, string>();
        Assert.False(d.ContainsKey("a", 1));
        // Indexing by the first key gives the inner map, and assigning through it adds the pair.
        // Other key combinations stay absent.
        d["a"][1] = "x";
        Assert.True(d.ContainsKey("a", 1));
        Assert.False(d.ContainsKey("a", 2) || d.ContainsKey("b", 1));
        // The comparer tells languages apart by value.
        Assert.True(SystemLanguageComparer.Instance.Equals(SystemLanguage.Thai, SystemLanguage.Thai));
        Assert.False(SystemLanguageComparer.Instance.Equals(SystemLanguage.Thai, SystemLanguage.Turkish));
    }
}
