/*
 * One layer of a FileSystem: a folder, an archive or the loaded asset bundles. Paths are relative
 * to the driver's root and use '/'.
 */
using System.IO;

namespace UnityCommon {
public interface IFileSystemDriver {
    // Called once a frame through VFS.Update.
    void update();
    bool exists(string file, bool isDir);
    Stream openFile(string file, FileMode mode);
    T openAsset<T>(string file) where T : UnityEngine.Object;
    void deleteFile(string file);
    void deleteDirectory(string file, bool recursive);
    // Paths of the files under root whose names match a pattern with * and ?.
    string[] find(string root, string pattern, bool recursive);
}
}
