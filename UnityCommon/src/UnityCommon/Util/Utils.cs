/*
 * Paths and times the library shares: the folder of the packaged files, the two save folders
 * (one the device backs up, one it does not) and milliseconds since the Unix epoch.
 */
using System;
using System.IO;
using UnityEngine;

namespace UnityCommon.Util {
public static class Utils {
    private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // The packaged files; on Android they sit in the package's assets/ folder instead.
    public static string GetResourceDir() {
        return Application.streamingAssetsPath;
    }

    // Saves go to "save" (backed up) or "nobackup" under the persistent data path; the folder is
    // created. external (a device's card) is not kept apart from the persistent data path here.
    public static string GetSavePath(string file, bool external, bool backup) {
        string dir = Path.Combine(Application.persistentDataPath, backup ? "save" : "nobackup");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, file);
    }

    public static long TimeSinceEpoch(DateTime time) {
        return (long)(time - EPOCH).TotalMilliseconds;
    }
}
}
