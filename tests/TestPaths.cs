using System;
using System.IO;
using UnityEngine;

// Fixed temp folders for Application's paths. VFS's static constructor reads them once per process,
// so every test that may touch VFS calls Ensure() first (after Engine.Reset()).
public static class TestPaths
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "unitycommon-tests-" + Environment.ProcessId);
    public static readonly string Data = Path.Combine(Root, "app");
    public static readonly string Persistent = Path.Combine(Root, "data");

    static TestPaths()
    {
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    public static void Ensure()
    {
        Directory.CreateDirectory(Data);
        Engine.SetPaths(Data, Persistent);
    }

    /// <summary>A new empty folder under Root.</summary>
    public static string NewFolder()
    {
        string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
