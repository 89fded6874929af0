/*
 * Drives the full start of the game scene against sample content built in a fresh folder. Before
 * each start, the test writes the DLC lookup's answer as a file under the content's web folder.
 * Start resets the engine, points the scene at the content and save folders, and runs until the
 * splash shows its tap prompt. Books then taps through to the library and reads the book labels.
 * Each test varies the lookup answer and checks the status messages, the chosen server version,
 * the update popup and the listed books.
 */
using System.IO;
using System.Linq;
using DLC;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityCommon;
using UnityEngine;
using Xunit;

// The game's start in the example's scene on the sample content: the splash, the DLC lookup's
// answer, the update popup, the library after the tap, and a start without the lookup service.
[Collection("Engine")]
public class StartTests
{
    private const string Url = "https://dlc-content.example/colouring/";
    /// <summary>
    /// Each test instance builds its own content and save folders, so a lookup file or save written
    /// in one test does not reach another.
    /// </summary>
    private readonly string content = SampleContent.Build(TestPaths.NewFolder()), saves = TestPaths.NewFolder();

    public StartTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
        // Deleting the cached DLC info lets the lookup's answer decide the version, not an answer
        // cached by an earlier test.
        VFS.DeleteFile("cache:dlcinfo");
    }

    /// <summary>
    /// Builds one DLC entry of the lookup answer. For example, Dlc(7, "1.0") names version 7 for
    /// clients from 1.0 on.
    /// </summary>
    private static string Dlc(int version, string minClient)
    {
        return "{\"dlc_url\": \"" + Url + "\", \"dlc_version\": " + version + ", \"min_client_version\": \"" + minClient + "\"}";
    }

    // Writes the lookup service's answer; null takes the service down.
    private void Lookup(string answer)
    {
        string file = Path.Combine(content, "web", "dlc-lookup.example", "DlcLookup");
        if (answer == null) File.Delete(file);
        else File.WriteAllText(file, answer);
    }

    private Scene Start()
    {
        // Reset again here because a test may call Start several times, and each start must begin
        // from a fresh engine.
        Engine.Reset();
        Scene.Use(content, saves);
        Scene scene = Scene.Load();
        // The test fails if the tap prompt is not shown within the limit of 300 passed to
        // RunUntil.
        Assert.True(Engine.RunUntil(() => scene.splash.tapToContinue.activeSelf, 300));
        return scene;
    }

    private static string[] Books(Scene scene)
    {
        Assert.True(Engine.Click(scene.splash.gameObject));
        // Two frames let the click switch menus before the library is read.
        Engine.RunFrames(2);
        LibraryMenu library = Assert.IsType<LibraryMenu>(scene.ui.CurrentMenu);
        Assert.True(scene.ui.hud.navBar.gameObject.activeSelf);
        Assert.Equal("Library", scene.ui.hud.title.text);
        return library.itemList.content.GetComponentsInChildren<LibraryItemButton>().Select(b => b.label.text).ToArray();
    }

    private static ConfirmPopup Popup(Scene scene)
    {
        return scene.ui.popupHolder.GetComponentInChildren<ConfirmPopup>();
    }

    [Fact]
    public void TooOldClient_GetsSupportedContent_AnUpdatePopupAndTheLibrary()
    {
        // The newest DLC needs client 9.0, so the game takes the newest supported DLC, version 7,
        // and offers an update.
        Lookup("{\"newest_dlc\": " + Dlc(9, "9.0") + ", \"newest_supported_dlc\": " + Dlc(7, "1.0") + "}");
        Scene scene = Start();
        Assert.Equal(new[] { "Starting up", "Looking for new pages", "Updating the pages" }, scene.statuses.Take(3));
        Assert.Equal(new[] { "Sharpening the crayons", "" }, scene.statuses.TakeLast(2));
        Assert.Equal(7, GlobalLookupManager.Instance.serverVersion);
        Assert.Equal("Deep sea", SOLVEDEXLocalization.Instance.getString(AllData.Instance.allPalettes.palettes[1].title));
        Assert.Equal("Update available", Popup(scene).titleText.text);
        Assert.Equal(new[] { "Page of the day", "Holidays", "Animals" }, Books(scene));
    }

    [Fact]
    public void WithoutLookupAnswer_UsesTheSavedUrl()
    {
        Scene scene = Start();
        // Before any Lookup call, version 2 is expected and no update popup appears.
        Assert.Equal(2, GlobalLookupManager.Instance.serverVersion);
        Assert.Null(Popup(scene));

        // Deleting the answer file takes the service down; the library must still list all three
        // books.
        Lookup(null);
        Assert.Equal(new[] { "Page of the day", "Holidays", "Animals" }, Books(Start()));

        // too old a client without supported content updates from the saved URL too
        Lookup("{\"newest_dlc\": " + Dlc(9, "9.0") + "}");
        scene = Start();
        Assert.NotNull(Popup(scene));
        Assert.Equal(3, Books(scene).Length);
    }
}
