// Downloadable content end to end on the engine stand-in's bundles: GlobalLookupManager's startup,
// update, faults and object loads, AlphaSpriteRef, and the VFS "file" store over loaded bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DLC;
using UnityCommon;
using UnityEngine;
using Xunit;
using static DlcFixture;

/// <summary>
/// Joins the "Engine" collection, which turns off parallel runs, because these tests share the
/// engine's and VFS's static state.
/// </summary>
[Collection("Engine")]
public class DlcTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own fixture, which Dispose
    /// releases when the test ends.
    /// </summary>
    private readonly DlcFixture fx = new DlcFixture();

    public void Dispose() { fx.Dispose(); }

    /// <summary>
    /// An empty component whose only job is to be destroyed while a load it owns is still pending.
    /// </summary>
    private class Watch : MonoBehaviour { }

    [Fact]
    public void Startup_ReadsThePackageAndLaterTheSavedState()
    {
        fx.Standard();
        Run(Glm.Startup());
        // After the first Startup, localVersion is 3 and serverVersion is 1, and the state it
        // writes to "cache:dlcinfo" must already exist.
        Assert.Equal(3, Glm.localVersion);
        Assert.Equal(1, Glm.serverVersion);
        Assert.True(VFS.Exists("cache:dlcinfo"));

        Run(Glm.UpdateDLC(5, Url, true));
        // With the manager's object destroyed and the packaged master bundle gone, the next
        // Startup can only get its versions from the state the update saved, so both read 5.
        UnityEngine.Object.DestroyImmediate(Glm.gameObject);
        File.Delete(Path.Combine(fx.Package, GlobalLookupManager.MASTER_BUNDLE));
        Run(Glm.Startup());
        Assert.Equal((5, 5), (Glm.localVersion, Glm.serverVersion));
        // no url given: the saved one serves the update
        Run(Glm.UpdateDLC(5, null, false));
        // Each entry in fx.Ended is the success flag and version of one finished update.
        Assert.Equal((true, 5), fx.Ended.Last());
    }

    [Fact]
    public void UpdateDLC_DownloadsEverythingOnceAndSavesTheUrl()
    {
        fx.Standard();
        fx.Update();
        Assert.Equal(1, fx.Started);
        // The statuses come in exactly this order: start, waiting, then one line for each of the
        // three bundles.
        Assert.Equal(new[] { "DLC_STARTED", "DLC_WAITING", "a - 1/2 (1/1)", "b - 2/2 (1/2)", "c - 2/2 (2/2)" }, fx.Statuses);
        Assert.Equal(new[] { (true, 5) }, fx.Ended);
        Assert.True(Glm.IsReady);
        Assert.Equal(5, Glm.currentVersion);
        // The saved state is two Int32 values followed by a string, read back in that order.
        using (BinaryReader r = new BinaryReader(VFS.OpenFile("cache:dlcinfo")))
            Assert.Equal((5, 5, Url), (r.ReadInt32(), r.ReadInt32(), r.ReadString()));

        // the second update finds everything in the cache
        foreach (string name in new[] { "a", "b", "c" }) File.Delete(Path.Combine(fx.Server, name));
        Engine.RunFrames(2);
        // The server copies are deleted, so this update can only succeed from the cache, with no
        // error status, and it must not leave the master bundle marked in use.
        Run(Glm.UpdateDLC(5, Url, false));
        Assert.Equal(new[] { (true, 5), (true, 5) }, fx.Ended);
        Assert.DoesNotContain("DLC_ERRORED", fx.Statuses);
        Assert.False(BundleManager.Instance.IsAssetBundleInUse(GlobalLookupManager.MASTER_BUNDLE));
    }

    [Fact]
    public void UpdateDLC_WithoutCatalogue_FailsWithLocalManifest()
    {
        fx.Standard();
        // Without the master bundle on the server the update ends with LocalManifest, reporting
        // version 1, the server version Startup read.
        File.Delete(Path.Combine(fx.Server, GlobalLookupManager.MASTER_BUNDLE));
        Run(Glm.Startup());
        Run(Glm.UpdateDLC(5, Url, true));
        Assert.Equal(GlobalLookupManager.DLCError.LocalManifest, Glm.error);
        Assert.Equal(new[] { (false, 1) }, fx.Ended);
        Assert.False(Glm.IsReady);
    }

    [Fact]
    public void UpdateDLC_WithoutServerManifest_FailsWithRemoteManifest()
    {
        fx.Standard();
        File.Delete(Path.Combine(fx.Server, "Server Manifest"));
        Run(Glm.Startup());
        Run(Glm.UpdateDLC(5, Url, true));
        Assert.Equal(GlobalLookupManager.DLCError.RemoteManifest, Glm.error);
        Assert.Equal(new[] { (false, 1) }, fx.Ended);
        // the packaged copy still serves its bundle
        Run(Glm.LoadBundleAsync("a", false));
        Assert.True(Glm.IsBundleLoaded("a"));
    }

    [Fact]
    public void UpdateDLC_RetriesAFailedBundleAfterFiveSeconds()
    {
        fx.Standard();
        File.Delete(Path.Combine(fx.Server, "a"));
        float failedAt = 0, retriedAt = 0;
        // On the first error the handler records the time and puts "a" back on the server, so the
        // retry can succeed. The retry status must come at least 5 s of engine time after the
        // error.
        fx.OnStatus = s =>
        {
            if (s == "DLC_ERRORED") { failedAt = Time.time; fx.ServerA(); }
            if (s.StartsWith("DLC_BUNDLE_RETRY")) retriedAt = Time.time;
        };
        fx.Update();
        Assert.Contains("DLC_BUNDLE_RETRY:a|1|2|1", fx.Statuses);
        Assert.True(retriedAt - failedAt >= 5f);
        Assert.Equal(new[] { (true, 5) }, fx.Ended);
    }

    [Fact]
    public void LoadObjectAsync_LoadsATextureAfterItsDependencies()
    {
        fx.Standard();
        fx.Update();
        // "tex" is in bundle "b", which depends on "c", so both get loaded. Its width of 4 is that
        // of the server's copy.
        Texture tex = Load<Texture>("tex", out var error);
        Assert.Equal((4, GlobalLookupManager.DLCError.None), (tex.width, error));
        Assert.True(Glm.IsBundleLoaded("c") && Glm.IsBundleLoaded("b"));
    }

    [Fact]
    public void LoadObjectAsync_FindsASpriteOfASheet()
    {
        fx.Standard();
        fx.Update();
        Sprite sprite = Load<Sprite>("icon", out _);
        Assert.Equal(("icon", 3f), (sprite.name, sprite.rect.width));
    }

    [Fact]
    public void LoadObjectAsync_UnknownGuid_CallsBackWithNull()
    {
        fx.Standard();
        fx.Update();
        Assert.Null(Load<Texture>("nope", out var error));
        Assert.Equal(GlobalLookupManager.DLCError.UnbundledReference, error);
    }

    [Fact]
    public void ObjLoadRequestManager_DeliversOnlyTheNewestRequest()
    {
        fx.Standard();
        fx.Update();
        var manager = new GlobalLookupManager.ObjLoadRequestManager<Texture>();
        List<string> got = new List<string>();
        // The second request is started before the first finishes. After loading ends, 30 more
        // frames pass to give a late callback for "tex" time to show; only "ctex" may arrive.
        manager.startRequest(new TextureRef { guid = "tex" }, (r, t) => got.Add(r.guid));
        manager.startRequest(new TextureRef { guid = "ctex" }, (r, t) => got.Add(r.guid));
        Engine.RunUntil(() => !manager.IsLoading, 100);
        Engine.RunFrames(30);
        Assert.Equal(new[] { "ctex" }, got);
    }

    [Fact]
    public void UnloadAndClear_KeepBundlesInUse()
    {
        fx.Standard();
        fx.Update();
        // Loading "tex" loads "b" and "c", so unloading "b" afterwards is not blocked by any
        // pending read.
        Load<Texture>("tex", out _);
        Glm.UnloadBundle("b");
        Assert.False(Glm.IsBundleLoaded("b"));

        // "c" is read from while the bundles are cleared
        Texture tex = null;
        Glm.LoadObjectAsync(new TextureRef { guid = "ctex" }).ManagedWait((r, t) => tex = t);
        // "c" is still being read for "ctex", so clearing keeps it loaded. Once the 2 × 2 texture
        // has arrived, the same clear unloads it.
        Glm.ClearBundles(false, false);
        Assert.True(Glm.IsBundleLoaded("c"));
        Engine.RunUntil(() => tex != null, 100);
        Glm.ClearBundles(false, false);
        Assert.False(Glm.IsBundleLoaded("c"));
        Assert.Equal(2, tex.width);
    }

    [Fact]
    public void ServerOnlyBundle_IsNotReadFromThePackage()
    {
        fx.Standard();
        // The package now has its own "b" holding a 1 × 1 texture. Because "b" is marked
        // serverOnly, the loaded texture must be the server's 4 × 4 one.
        Manifest(fx.Package, "Local", "a", "b>c");
        Bundle(fx.Package, "b", ("Assets/tex.png", Png(1, 1)));
        Glm.globalBundleData = ScriptableObject.CreateInstance<GlobalBundleData>();
        Glm.globalBundleData.properties.Add(new GlobalBundleData.BundleProperty { bundleName = "b", serverOnly = true });
        fx.Update();
        Assert.Equal(4, Load<Texture>("tex", out _).width);
    }

    [Fact]
    public void FailingDependency_StopsTheLoadOnlyWhenRequired()
    {
        fx.Standard();
        fx.Update();
        // "c" is marked not required, then deleted from both the server and the cache, so it
        // cannot load.
        Glm.globalBundleData = ScriptableObject.CreateInstance<GlobalBundleData>();
        var c = new GlobalBundleData.BundleProperty { bundleName = "c", required = false };
        Glm.globalBundleData.properties.Add(c);
        File.Delete(Path.Combine(fx.Server, "c"));
        Directory.Delete(Path.Combine(fx.Cache, "c"), true);

        // "tex" still loads through "b" although its dependency "c" fails, while "ctex", which
        // lives in "c", gives null.
        Assert.Equal(4, Load<Texture>("tex", out _).width);
        Assert.False(Glm.IsBundleLoaded("c"));
        Assert.Null(Load<Texture>("ctex", out _));

        // With "b" unloaded and "c" now required, loading "tex" again fails with RemoteBundle.
        Glm.UnloadBundle("b");
        c.required = true;
        Assert.Null(Load<Texture>("tex", out var error));
        Assert.Equal(GlobalLookupManager.DLCError.RemoteBundle, error);

        // once "c" is back, a new update lets "b" load again
        Bundle(fx.Server, "c", ("Assets/c.png", Png(2, 2)));
        // Once "c" is back on the server, a new update brings it in and "tex" loads again.
        Run(Glm.UpdateDLC(5, Url, false));
        Assert.Equal(4, Load<Texture>("tex", out _).width);
    }

    [Fact]
    public void AlphaSpriteRef_DeliversSpriteAndAlpha()
    {
        fx.Standard();
        fx.Update();
        var results = new List<AlphaSprite>();
        // The first load's alpha is the 2 × 2 "ctex". The second's unknown alpha guid still
        // delivers the sprite, with a null alpha.
        new AlphaSpriteRef { sprite = new SpriteRef { guid = "icon" }, alpha = new TextureRef { guid = "ctex" } }.load(null, results.Add);
        new AlphaSpriteRef { sprite = new SpriteRef { guid = "icon" }, alpha = new TextureRef { guid = "nope" } }.load(null, results.Add);
        Watch watch = new GameObject("w").AddComponent<Watch>();
        new AlphaSpriteRef { sprite = new SpriteRef { guid = "icon" } }.load(watch, results.Add);
        // The third load's owner is destroyed before any frame runs, so only the first two deliver
        // a result.
        UnityEngine.Object.DestroyImmediate(watch);
        Engine.RunFrames(20);
        Assert.Equal(2, results.Count);
        Assert.Contains(results, r => r.sprite.name == "icon" && r.alpha != null && r.alpha.width == 2);
        Assert.Contains(results, r => r.sprite.name == "icon" && r.alpha == null);
    }

    [Fact]
    public void FileStore_ServesAnAssetOfALoadedBundle()
    {
        fx.Standard();
        fx.Update();
        Engine.RunFrames(2);
        // The asset is visible through VFS only once bundle "b" has been loaded.
        Assert.False(VFS.Exists("Assets/notes.txt"));
        Run(Glm.LoadBundleAsync("b", true));
        Assert.True(VFS.Exists("Assets/notes.txt"));
        using (StreamReader r = new StreamReader(VFS.OpenFile("file:Assets/notes.txt")))
            Assert.Equal("hello", r.ReadToEnd());
        // The search returns a lower-cased path, though the asset was named "Assets/notes.txt".
        Assert.Contains("file:assets/notes.txt", VFS.find("file", "assets", "*.txt", false));
    }
}
