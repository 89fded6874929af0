using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The parts that reach the device: the texture dump button, sharing and the disk tools.
[Collection("Engine")]
public class BridgeTests
{
    public BridgeTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
    }

    [Fact]
    public void DumpButtonWritesLoadedTextures()
    {
        string csv = Path.Combine(Application.persistentDataPath, "loaded_textures.csv");
        // The file may be left from an earlier run; deleting it lets the checks see only what this
        // test writes.
        File.Delete(csv);
        // The textures are held by nothing here; the dump finds them itself, and its output has
        // one row, for the 8x4 page, with none for page-fmt.
        new Texture2D(8, 4) { name = "page" };
        new Texture2D(2, 2) { name = "page-fmt" };
        new GameObject("dump").AddComponent<DumpTextures>();
        Engine.Frame();
        Assert.False(File.Exists(csv));
        // a click inside the button's rect (GUI y runs down from the top)
        Engine.SetMouse(new Vector3(50, Screen.height - 25, 0));
        // Press and release fall on separate frames, and the file is read only after the release
        // frame.
        Engine.SetMouseButton(0, true);
        Engine.Frame();
        Engine.SetMouseButton(0, false);
        Engine.Frame();
        string[] rows = File.ReadAllLines(csv);
        Assert.Single(rows);
        Assert.Matches(@"^texture,\d+,8,4,RGBA32,page,\d+$", rows[0]);
    }

    [Fact]
    public void NativeShareAndVfsToolsReachTheDevice()
    {
        NativeShare.HasPermissions();
        NativeShare.Share("facebook", "msg", "subject", "/pics/a.jpg");
        Assert.Contains("com.rentalia.sharing.SharingManager.instance.HasPermissions(WRITE_EXTERNAL_STORAGE, true)", AndroidBridge.Calls);
        Assert.Contains("com.rentalia.sharing.SharingManager.instance.Share(facebook, file:///pics/a.jpg, msg, subject)", AndroidBridge.Calls);

        Assert.Equal(0, VFSTools.totalDiskSpace(true));
        Assert.Null(VFSTools.getSaveDir());
        Assert.Contains("com.rentalia.VFSTools.VFSTools.totalDiskSpace(true)", AndroidBridge.Calls);
        Assert.Contains("com.rentalia.VFSTools.VFSTools.getSaveDir(com.unity3d.player.UnityPlayer.currentActivity, false)", AndroidBridge.Calls);
        // Replies is static and keyed by class and method; the finally removes the entry so it
        // cannot reach other tests. Here true gives 7, false 3.
        AndroidBridge.Replies["com.rentalia.VFSTools.VFSTools.freeDiskSpace"] = args => (bool)args[0] ? 7L : 3L;
        try
        {
            Assert.Equal(7, VFSTools.freeDiskSpace(true));
        }
        finally
        {
            AndroidBridge.Replies.Remove("com.rentalia.VFSTools.VFSTools.freeDiskSpace");
        }
    }

    [Fact]
    public void PermissionRepliesMapToTheTwoFlags()
    {
        GameObject host = new GameObject("host");
        host.AddComponent<NativeShare>();
        List<(bool, bool)> answers = new List<(bool, bool)>();
        NativeShare.PermissionRequestCallback = (granted, never) => answers.Add((granted, never));
        try
        {
            // the Java side answers through UnitySendMessage("NativeShare", ...)
            foreach (string reply in new[] { "PERMISSION_GRANTED", "PERMISSION_NEVER_ASK_AGAIN", "PERMISSION_DENIED", "anything" })
                Engine.UnitySendMessage("NativeShare", "permissionRequestCallbackInternal", reply);
        }
        finally
        {
            NativeShare.PermissionRequestCallback = null;
        }
        // Only the two named replies set a flag; any other text maps to (false, false).
        Assert.Equal(new[] { (true, false), (false, true), (false, false), (false, false) }, answers);
    }
}
