/*
 * Keeps a per-update record of which files were opened through this driver on top of the plain
 * file driver's file access. Opening a file adds its full path to the record; each update call
 * empties it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace UnityCommon {
public class UncachedFileSystemDriver : RawFileSystemDriver {
    private List<string> noBackupFlags_ = new List<string>();

    // Constructor
    public UncachedFileSystemDriver(string root) : base(root) {}

    // VFS implementation
    public override void update() {
        noBackupFlags_.Clear();
    }

    /// <summary>
    /// The same full path is recorded once per update cycle, however often it is opened. The file
    /// is then opened by the base driver whatever the mode.
    /// </summary>
    public override Stream openFile(string file, FileMode mode) {
        string fixedPath = getfullPath(file);
        if (!noBackupFlags_.Contains(fixedPath)) {
            noBackupFlags_.Add(fixedPath);
        }

        return base.openFile(file, mode);
    }

    public override T openAsset<T>(string file) {
        // No asset support
        return null;
    }
}
}
