// Localization: language choice, lookups over configs, loading through the DLC, localized labels.
using System;
using System.IO;
using System.Linq;
using UI.Menus.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DlcFixture;

/// <summary>
/// Tests in the "Engine" collection run one at a time under xUnit, as they share the one engine and
/// localization instance.
/// </summary>
[Collection("Engine")]
public class LocalizationTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts from a reset engine and leaves
    /// English set behind it.
    /// </summary>
    public LocalizationTests() { Engine.Reset(); }
    public void Dispose() { Engine.SetLanguage(SystemLanguage.English); }

    private static SOLVEDEXLocalization Loc => SOLVEDEXLocalization.Instance;

    // Tables written in the editor hold Mono's string hashes (31 * h + c), the same in every run.
    private static int Hash(string s) { int h = 0; foreach (char c in s) h = h * 31 + c; return h; }

    // a language table; pairs are "ID=text"
    private static SOLVEDEXLanguageData Lang(string code, params string[] pairs)
    {
        var data = ScriptableObject.CreateInstance<SOLVEDEXLanguageData>();
        data.name = code; // the language code
        // Only the ID before the '=' is hashed: "HI" gives 72 * 31 + 73 = 2305. Unchecked int
        // arithmetic lets long IDs wrap rather than throw.
        data.hashes = pairs.Select(p => Hash(p.Split('=')[0])).ToArray();
        // Index 1 holds the text only up to a second '=', and a pair with no '=' throws. Both
        // arrays keep the order of the pairs, so hashes and strings stay aligned.
        data.strings = pairs.Select(p => p.Split('=')[1]).ToArray();
        return data;
    }

    /// <summary>
    /// The name is what addConfiguration compares when it decides between adding a config on top
    /// and replacing one in place.
    /// </summary>
    private static SOLVEDEXLocalizerConfig Config(string name, params SOLVEDEXLanguageData[] langs)
    {
        var mtf = ScriptableObject.CreateInstance<SOLVEDEXMasterText>();
        mtf.data = langs;
        var config = ScriptableObject.CreateInstance<SOLVEDEXLocalizerConfig>();
        config.name = name;
        config.mtfAll = new[] { mtf };
        return config;
    }

    [Fact]
    public void Localization_PicksLanguage_NewestConfigWins_SameNameReplacesInPlace()
    {
        Engine.SetLanguage(SystemLanguage.French);
        Loc.addConfiguration(Config("base", Lang("en", "HI=Hello", "BYE=Bye"), Lang("fr", "HI=Bonjour", "BYE=Salut")));
        // An ID found in no table comes back unchanged.
        Assert.Equal(("fr", "Bonjour", "NOPE"), (Loc.CurrentLanguage, Loc.getString("HI"), Loc.getString("NOPE")));
        Assert.True(Loc.hasString("BYE") && !Loc.hasString("NOPE") && !Loc.hasString(null));

        // A config added later sits above the older ones, so its "HI" hides the one in "base".
        Loc.addConfiguration(Config("extra", Lang("fr", "HI=Coucou")));
        Assert.Equal("Coucou", Loc.getString("HI"));
        // "base" again: its old strings go, and it stays below "extra"
        Loc.addConfiguration(Config("base", Lang("fr", "HI=Allo", "NEW=Neuf")));
        // Traced: "HI" still comes from "extra" on top, and "NEW" comes only from the new "base".
        // "BYE" was held only by the old "base", so it now falls through to its ID.
        Assert.Equal(("Coucou", "Neuf", "BYE"), (Loc.getString("HI"), Loc.getString("NEW"), Loc.getString("BYE")));
    }

    [Fact]
    public void Localization_FallsBackToEnglish()
    {
        Engine.SetLanguage(SystemLanguage.German);
        Loc.addConfiguration(Config("c", Lang("en", "HI=Hello"), Lang("fr", "HI=Salut")));
        // With no German table, English wins even though French is present.
        Assert.Equal("en", Loc.CurrentLanguage);
    }

    [Fact]
    public void Localization_LoadsItsConfigThroughTheDlc()
    {
        using (var fx = new DlcFixture())
        {
            fx.Standard();
            Manifest(fx.Server, "Server Manifest", "a", "b>c", "c", "loc");
            Master(fx.Server, 5, new[] { "a*", "b", "c", "loc" }, "loc=3:Assets/loc.asset");
            Bundle(fx.Server, "loc",
                ("Assets/loc.asset", Asset<SOLVEDEXLocalizerConfig>(new { mtfAll = new[] { "Assets/m.asset" } })),
                ("Assets/m.asset", Asset<SOLVEDEXMasterText>(new { data = new[] { "Assets/en.asset" } })),
                ("Assets/en.asset", Asset<SOLVEDEXLanguageData>(new { hashes = new[] { Hash("HI") }, strings = new[] { "Hello" } })));
            fx.Update();
            // The guid is the key declared in the master above. It is set after the fixture's
            // Update and before Load.
            Loc.localization = new SOLVEDEXLocalizerConfigRef { guid = "loc" };
            Run(Loc.Load());
            Assert.Equal("Hello", Loc.getString("HI"));
        }
    }

    // a bundled asset of type T with the given fields
    private static byte[] Asset<T>(object fields)
    {
        // Each public property of the anonymous object becomes a key, e.g. new { data = ... }
        // gives "data". "$type" adds T's full name, the same key the hand-written Master.asset
        // below uses.
        var all = fields.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(fields));
        all["$type"] = typeof(T).FullName;
        return Json(all);
    }

    // The game on the sample content with German strings beside the English ones, past the splash.
    private static Scene StartOnGermanContent(SystemLanguage device)
    {
        // The sample content is copied, so adding the German table and rewriting the master never
        // touch the shared source.
        string source = TestPaths.NewFolder();
        foreach (string file in Directory.GetFiles(SampleContent.Source, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(source, Path.GetRelativePath(SampleContent.Source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        string strings = Path.Combine(source, "bundles", "data", "Assets", "Localization");
        File.WriteAllLines(Path.Combine(strings, "de.strings"), new[] { "STATUS_DLC_STARTUP=Startet", "MENU_LIBRARY=Bibliothek", "MENU_GALLERY=Galerie", "BOOK_ANIMALS=Tiere" });
        File.WriteAllText(Path.Combine(strings, "Master.asset"), "{ \"$type\": \"SOLVEDEXMasterText\", \"data\": [\"Assets/Localization/en.asset\", \"Assets/Localization/de.asset\"] }");
        // The language is set before Start, since the scene is expected to speak the device's
        // language from its first status.
        Engine.SetLanguage(device);
        Scene scene = StartedGame.Start(SampleContent.Build(TestPaths.NewFolder(), source), TestPaths.NewFolder());
        Engine.Click(scene.splash.gameObject);
        Engine.RunFrames(2);
        return scene;
    }

    [Fact]
    public void TheScene_SpeaksTheDevicesLanguageFromTheStart_ElseEnglish_ItsLabelsToo()
    {
        Scene scene = StartOnGermanContent(SystemLanguage.German);
        NavBar nav = scene.ui.hud.navBar;
        Assert.Equal("Startet", scene.statuses[0]);
        Assert.Equal(("Bibliothek", "Galerie"), (nav.libraryButton.GetComponentInChildren<Text>().text, nav.galleryButton.GetComponentInChildren<Text>().text));
        Assert.Contains("Tiere", scene.ui.CurrentMenu.GetComponentsInChildren<LibraryItemButton>().Select(b => b.label.text));

        // A French device finds no French table, so statuses and labels come out in English.
        scene = StartOnGermanContent(SystemLanguage.French);
        Assert.Equal(("Starting up", "Library"), (scene.statuses[0], scene.ui.hud.navBar.libraryButton.GetComponentInChildren<Text>().text));
    }

    [Fact]
    public void UILocalize_TakesItsOwnText_ContextBarButton_ColoursByType()
    {
        Loc.addConfiguration(Config("c", Lang("en", "HI=Hello", "Own=Mine")));
        GameObject b = new GameObject("b");
        b.AddComponent<Text>().text = "Own";
        b.AddComponent<UILocalizeSOLVEDEX>();
        Engine.Frame();
        // The label's own text "Own" served as the ID. After one frame it reads "Mine" and the
        // component is gone.
        Assert.Equal("Mine", b.GetComponent<Text>().text);
        Assert.Null(b.GetComponent<UILocalizeSOLVEDEX>());

        var button = new GameObject("c").AddComponent<ContextBarButton>();
        button.label = b.GetComponent<Text>();
        button.buttonColors = new[] { Color.white, Color.red };
        // "HI" is looked up as an ID, and DANGER is expected to take the second of buttonColors,
        // red.
        button.Init(new ContextBar.ContextInfo { name = "HI", buttonType = ContextBarButton.ButtonType.DANGER });
        Assert.Equal(("Hello", Color.red), (button.label.text, button.label.color));
    }
}
