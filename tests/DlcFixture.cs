// Writes the content that the DLC tests run on, as the engine stand-in reads it: packaged bundles
// under the app folder (assets/DLC) and server bundles under the web root, plus a cache folder;
// records what GlobalLookupManager reports. Subscriptions to its static events end on Dispose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using DLC;
using UnityCommon;
using UnityEngine;
using Xunit;

public sealed class DlcFixture : IDisposable
{
    public const string Url = "http://dlc.test/v5/";
    public readonly string Root, Package, Server, Cache;
    public readonly List<string> Statuses = new List<string>();
    public readonly List<(bool isNew, int version)> Ended = new List<(bool, int)>();
    public int Started;
    public Action<string> OnStatus;

    public DlcFixture()
    {
        Engine.Reset();
        Root = Path.Combine(Path.GetTempPath(), "dlc-" + Guid.NewGuid().ToString("N"));
        Engine.SetPaths(Path.Combine(Root, "app"), Path.Combine(Root, "data"));
        Package = Path.Combine(Root, "app", "assets", "DLC");
        Engine.WebRoot = Path.Combine(Root, "web");
        Server = Path.Combine(Engine.WebRoot, "dlc.test", "v5");
        Engine.CacheRoot = Cache = Path.Combine(Root, "cache");
        VFS.DeleteFile("cache:dlcinfo");
        GlobalLookupManager.OnStatusUpdate += Status;
        GlobalLookupManager.OnDLCStarted += Start;
        GlobalLookupManager.OnDLCEnded += End;
    }

    private void Status(string status, float n, float d) { Statuses.Add(status); OnStatus?.Invoke(status); }
    private void Start() { Started++; }
    private void End(bool isNew, int version) { Ended.Add((isNew, version)); }

    public void Dispose()
    {
        GlobalLookupManager.OnStatusUpdate -= Status;
        GlobalLookupManager.OnDLCStarted -= Start;
        GlobalLookupManager.OnDLCEnded -= End;
        Engine.WebRoot = Engine.CacheRoot = null;
        Directory.Delete(Root, true);
    }

    public static GlobalLookupManager Glm { get { return GlobalLookupManager.Instance; } }

    /// <summary>Runs a coroutine on the manager until it ends.</summary>
    public static void Run(IEnumerator routine, int maxFrames = 1000)
    {
        bool done = false;
        Glm.StartCoroutine(Then(routine, () => done = true));
        Assert.True(Engine.RunUntil(() => done, maxFrames), "coroutine did not end");
    }

    private static IEnumerator Then(IEnumerator routine, Action end)
    {
        yield return routine;
        end();
    }

    public static byte[] Png(int w, int h) { return new Texture2D(w, h).EncodeToPNG(); }
    public static byte[] Json(object o) { return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(o)); }
    public static string Hash(string name) { return (name.GetHashCode() & 0x7fffffff).ToString("x8").PadRight(32, 'e'); }

    public static void Bundle(string folder, string name, params (string path, byte[] data)[] entries)
    {
        string file = Path.Combine(folder, name);
        if (File.Exists(file)) File.Delete(file);
        Engine.WriteBundle(file, entries.ToDictionary(e => e.path, e => e.data));
    }

    /// <summary>A manifest bundle; each bundle is "name" or "name>dep1,dep2", hashed by name.</summary>
    public static void Manifest(string folder, string name, params string[] bundles)
    {
        var all = bundles.Select(b => b.Split('>')).ToDictionary(p => p[0], p => (object)new
        {
            hash = Hash(p[0]),
            dependencies = p.Length > 1 ? p[1].Split(',') : new string[0],
        });
        Bundle(folder, name, ("AssetBundleManifest", Json(new Dictionary<string, object> { { "bundles", all } })));
    }

    /// <summary>master.unity3d; bundles are "name" or "name*" (preload), guids "guid=index:path".</summary>
    public static void Master(string folder, int version, string[] bundles, params string[] guids)
    {
        var data = new Dictionary<string, object>
        {
            { "$type", typeof(GlobalLookupData).FullName },
            { "version", version },
            { "bundleInfo", bundles.Select(b => new { bundleName = b.TrimEnd('*'), preload = b.EndsWith("*") }) },
            { "GUIDS", guids.Select(g => g.Split('=', ':')).ToDictionary(g => g[0], g => (object)new { key = g[0], bundleIndex = int.Parse(g[1]), path = g[2] }) },
        };
        Bundle(folder, GlobalLookupManager.MASTER_BUNDLE, (GlobalLookupManager.GLOBAL_LOOKUP_DATA_ASSET, Json(data)));
    }

    /// <summary>
    /// The usual content: a preload bundle "a" with a sprite sheet, "b" (a 4x4 texture and a text
    /// file) that depends on "c" (a 2x2 texture). The package holds "a" at the server's hash and
    /// an older catalogue (version 3); the server's catalogue is version 5.
    /// </summary>
    public void Standard()
    {
        string[] bundles = { "a*", "b", "c" };
        string[] guids = { "icon=0:Assets/sheet.png|icon", "tex=1:Assets/tex.png", "ctex=2:Assets/c.png" };
        Manifest(Server, "Server Manifest", "a", "b>c", "c");
        Master(Server, 5, bundles, guids);
        ServerA();
        Bundle(Server, "b", ("Assets/tex.png", Png(4, 4)), ("Assets/notes.txt", Encoding.UTF8.GetBytes("hello")));
        Bundle(Server, "c", ("Assets/c.png", Png(2, 2)));
        Manifest(Package, "Local", "a");
        Master(Package, 3, bundles, guids);
        Bundle(Package, "a", SheetEntries());
    }

    public void ServerA() { Bundle(Server, "a", SheetEntries()); }

    private static (string, byte[])[] SheetEntries()
    {
        return new[]
        {
            ("Assets/sheet.png", Png(8, 4)),
            ("Assets/sheet.png.sprites.json", Json(new { icon = new { x = 0, y = 0, width = 3, height = 4 }, other = new { x = 4, y = 0, width = 4, height = 4 } })),
        };
    }

    /// <summary>Startup, then UpdateDLC(5, Url).</summary>
    public void Update()
    {
        Run(Glm.Startup());
        Run(Glm.UpdateDLC(5, Url, true));
        Assert.Equal(GlobalLookupManager.DLCError.None, Glm.error);
    }

    /// <summary>Loads an object by GUID through LoadObjectAsync and ManagedWait.</summary>
    public static T Load<T>(string guid, out GlobalLookupManager.DLCError error) where T : UnityEngine.Object
    {
        bool called = false;
        T result = null;
        var request = Glm.LoadObjectAsync(new ObjectRef<T> { guid = guid });
        request.ManagedWait((r, o) => { called = true; result = o; });
        Assert.True(Engine.RunUntil(() => called, 100), "no callback");
        error = request.error;
        return result;
    }
}
