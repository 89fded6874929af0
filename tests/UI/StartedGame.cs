using UnityCommon;
using UnityEngine;
using Xunit;

// The game of the example's scene as the tests start it.
public static class StartedGame
{
    // A fresh engine and DLC info; the scene loads on content and saves and runs up to the splash's tap.
    public static Scene Start(string content, string saves)
    {
        Engine.Reset();
        TestPaths.Ensure();
        VFS.DeleteFile("cache:dlcinfo");
        Scene.Use(content, saves);
        Scene scene = Scene.Load();
        Assert.True(Engine.RunUntil(() => scene.splash.tapToContinue.activeSelf, 300));
        return scene;
    }

    // Empties the drawings and the daily pages, saves that outlive a game in this process.
    public static void ClearSaves()
    {
        new DailyDrawingData().Save();
        DailyDrawingData.Instance.Load();
        foreach (UserDrawing d in DrawingManager.Instance.GetAllUserDrawings()) DrawingManager.Instance.DeleteUserDrawing(d);
    }
}
