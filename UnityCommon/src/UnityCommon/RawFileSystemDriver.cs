/*
 * Serves the files of a folder. Writes create the missing folders on the way; find matches * and ?
 * in file names and answers paths relative to the root folder, with '/'.
 */
using UnityEngine;
using System.IO;
using System.Linq;

namespace UnityCommon {
/// <summary>
/// Each call joins its path onto Root and hands it to System.IO; the mode passed to openFile sets
/// the stream's access and sharing, and deleting a missing path does nothing.
/// </summary>
public class RawFileSystemDriver : IFileSystemDriver {
    public string Root { get; private set; }

    // Constructor
    public RawFileSystemDriver(string root) {
        Root = root;
    }

    protected string getfullPath(string file) {
        // Path.Combine drops Root when file is itself a rooted path, so such a path is used as
        // given.
        return Path.Combine(Root, file);
    }

    // VFS Methods
    public virtual void update() {}

    public bool exists(string file, bool isDir) {
        string path = getfullPath(file);
        return isDir ? Directory.Exists(path) : File.Exists(path);
    }

    public virtual Stream openFile(string file, FileMode mode) {
        string path = getfullPath(file);
        if (mode == FileMode.Open) {
            // Reading opens read-only and lets others read at the same time; a missing file
            // throws.
            return new FileStream(path, mode, FileAccess.Read, FileShare.Read);
        }
        // Any other mode may create the file, so its folder is made first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // FileStream refuses Append with read access, so Append opens write-only.
        return new FileStream(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite);
    }

    // A plain file holds no asset but text.
    public virtual T openAsset<T>(string file) where T : UnityEngine.Object {
        // T may be TextAsset or a base type of it; any other T gives null without reading the
        // file.
        return typeof(T).IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllText(getfullPath(file))) as T : null;
    }

    public void deleteFile(string file) {
        string path = getfullPath(file);
        if (File.Exists(path)) {
            File.Delete(path);
        }
    }

    public void deleteDirectory(string file, bool recursive) {
        string path = getfullPath(file);
        if (Directory.Exists(path)) {
            Directory.Delete(path, recursive);
        }
    }

    public string[] find(string root, string pattern, bool recursive) {
        // A null root searches Root itself, and a missing folder gives an empty array.
        string dir = getfullPath(root ?? string.Empty);
        if (!Directory.Exists(dir)) {
            return new string[0];
        }
        // Results are relative to Root, not to the root argument, so they can be passed back as
        // file paths.
        return Directory.GetFiles(dir, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Select(found => Path.GetRelativePath(Root, found).Replace('\\', '/')).ToArray();
    }
}
}
