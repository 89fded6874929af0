/*
 * Routes "alias:path" locations to named layered stores and reads and writes save text in three
 * layouts. A static constructor registers "file" (packed archive on Android, resource folder,
 * asset bundles), "save" and "cache" before first use. It also hooks Update into a per-frame
 * updater so every registered store's drivers get their update call. OpenFile is the hub: it
 * resolves the alias, fires change monitors and checks reserved disk space before any create.
 * SaveStringToFile and LoadStringFromFile build on it, writing "SMPL" LZ4 data and reading "COMP",
 * "SMPL" or headerless text. One static lock guards the store table and the monitors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using LZ4ps;
using UnityCommon.Util;

namespace UnityCommon {
// VFS Main Class.
public static class VFS {
    public const string DEFAULT_SYSTEM = "file";
    private static string SAVE_PASSWORD = "SAVE_PASSWORD_PLACEHOLDER";

    /// <summary>
    /// Receives the location string exactly as it was registered, either the full "alias:path" or
    /// the bare path.
    /// </summary>
    public delegate void FileMonitor(string file);

    // Default File Systems
    public static FileSystem Default { get; set; }

    // Default Save Values
    private static readonly byte[] COMP_HEADER = System.Text.Encoding.ASCII.GetBytes("COMP");
    /// <summary>
    /// Both headers are four ASCII bytes, matched byte by byte against the first four bytes of a
    /// save file.
    /// </summary>
    private static readonly byte[] SMPL_HEADER = System.Text.Encoding.ASCII.GetBytes("SMPL");

    // Locks for System Calls
    private static object fileSystemLock = new System.Object();

    // File Systems
    private static Dictionary<string, FileSystem> fileSystems_;
    /// <summary>
    /// Holds every registered store for the per-frame update, kept apart from the alias table so
    /// all stores can be walked without the keys.
    /// </summary>
    private static List<FileSystem> allSystems_ = new List<FileSystem>();
    /// <summary>
    /// Monitors are keyed by the location string given to AddMonitor. A key is either a full
    /// "alias:path" or a bare path that stands for the "file" store.
    /// </summary>
    private static Dictionary<string, List<FileMonitor>> fileMonitors_;

    // Reserved disk space
    public static long ReservedSpaceMB { get; set; }
    /// <summary>
    /// Called with the measured free space when a create is refused because free space is below
    /// ReservedSpaceMB.
    /// </summary>
    public delegate void LowSpaceDelegate(long remaining);

    public static event LowSpaceDelegate OnLowSpace;
    private static StaticUpdater.StaticUpdate staticUpdate_;

    // Constructor
    static VFS() {
        lock (fileSystemLock) {
            fileSystems_ = new Dictionary<string, FileSystem>();
            fileMonitors_ = new Dictionary<string, List<FileMonitor>>();
        }

        // Default store priorities run from lowest to highest: archive, resource folder, asset
        // bundles. An asset bundle entry therefore shadows a resource file with the same path.
        Default = new FileSystem();
        
        // added first, so it has the lowest priority
        if (Application.platform == RuntimePlatform.Android) {
            // android - read zip archive for large files (obbs)
            Default.addDriver(new ZipFileSystemDriver(Application.dataPath, "assets"));
        }

        // default - read files from resource directory
        Default.addDriver(new RawFileSystemDriver(Utils.GetResourceDir()));

        // default,bundle - read bundles
        Default.addDriver(new AssetBundleSystemDriver(string.Empty));

        // In the "save" and "cache" stores the second driver is the newest. All Create and
        // CreateNew writes go to it, while reads find a file in either folder.
        AddFileSystem(DEFAULT_SYSTEM, Default);

        // "save" => default system for saving data - cache and no cache
        FileSystem saveFS = new FileSystem();

        // saving with backup flag
        saveFS.addDriver(new RawFileSystemDriver(Utils.GetSavePath(string.Empty, false, true)));
        
        // saving without backup flag
        saveFS.addDriver(new RawFileSystemDriver(Utils.GetSavePath(string.Empty, false, false)));
        AddFileSystem("save", saveFS);

        FileSystem cacheFS = new FileSystem();

        // caching with backup flag
        cacheFS.addDriver(new UncachedFileSystemDriver(Utils.GetSavePath(string.Empty, false, true)));
        
        // caching without backup flag
        cacheFS.addDriver(new UncachedFileSystemDriver(Utils.GetSavePath(string.Empty, false, false)));
        AddFileSystem("cache", cacheFS);

        // Add a Listener
        const string name = "VFS";
        // The delegate is kept in a static field, so the same instance is handed to StaticUpdater
        // under the name "VFS".
        if (staticUpdate_ == null) staticUpdate_ = new StaticUpdater.StaticUpdate(Update);
        StaticUpdater.Add(name, staticUpdate_);
    }

    // Update method to be called each frame.
    public static void Update() {
        lock (fileSystemLock) {
            for (int it = 0; it < allSystems_.Count; it++) {
                allSystems_[it].update();
            }
        }
    }

    // System calls
    public static void AddFileSystem(string alias, FileSystem fs) {
        // Reusing an alias replaces the table entry. The earlier store stays in allSystems_ and
        // keeps getting update calls.
        lock (fileSystemLock) {
            fileSystems_[alias] = fs;
            allSystems_.Add(fs);
        }
    }

    public static FileSystem GetFileSystem(string alias, bool ignoreError=false) {
        lock (fileSystemLock) {
            return (fileSystems_.ContainsKey(alias)) ? fileSystems_[alias] : null;
        }
    }

    public static void RemoveFileSystem(string alias) {
        lock (fileSystemLock) {
            // An unknown alias makes the dictionary indexer throw KeyNotFoundException before
            // anything is removed.
            allSystems_.Remove(fileSystems_[alias]);
            fileSystems_.Remove(alias);
        }
    }

    public static void RemoveFileSystem(FileSystem fs) {
        lock (fileSystemLock) {
            // Only the first alias mapped to this store is removed. The immediate return also
            // keeps the dictionary from being changed while the foreach still enumerates it.
            foreach (KeyValuePair<string, FileSystem> pair in fileSystems_) {
                if (pair.Value == fs) {
                    allSystems_.Remove(fs);
                    fileSystems_.Remove(pair.Key);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Splits at the first colon only. "save:profile/a.json" gives alias "save" and path
    /// "profile/a.json". "a:b:c" gives "a" and "b:c". "textures/x.png" has no colon, so it goes to
    /// the "file" store with the path unchanged.
    /// </summary>
    public static void SplitLocation(string location, out string alias, out string path) {
        int separator = location.IndexOf(':');
        alias = (separator != -1) ? location.Substring(0, separator) : DEFAULT_SYSTEM;
        path = (separator != -1) ? location.Substring(separator+1) : location;
    }

    // Open a file with the default lazy file system.
    public static Stream OpenFile(string location, FileMode mode = FileMode.Open) {
        // parse our file location
        string alias, trimmed;
        SplitLocation(location, out alias, out trimmed);

        // Begin System Call
        lock (fileSystemLock) {
            // Check for existing file system
            if (!fileSystems_.ContainsKey(alias)) {
                SOLVEDEXDebug.LogError(string.Format("Cannot open file: {0} => FileSystem \"{1}\" does not exist", trimmed, alias));
                return null;
            }

            // Update existing file monitors
            if ((mode == FileMode.Create || mode == FileMode.CreateNew)) {
                // The exact location is checked first. For "file:config.json", a monitor
                // registered as "config.json" still fires through the bare-path branch. Monitors
                // run before the space check and before the file is opened, so they fire even if
                // the create is then refused.
                if (fileMonitors_.ContainsKey(location)) {
                    List<FileMonitor> monitors = fileMonitors_[location];
                    for (int it = 0; it < monitors.Count; it++) {
                        monitors[it].Invoke(location);
                    }
                } else if (alias.Equals(DEFAULT_SYSTEM) && fileMonitors_.ContainsKey(trimmed)) {
                    List<FileMonitor> monitors = fileMonitors_[trimmed];
                    for (int it = 0; it < monitors.Count; it++) {
                        monitors[it].Invoke(trimmed);
                    }
                }
            }

            // Check for reserved space in case of save requests
            if (mode == FileMode.Create || mode == FileMode.CreateNew) {
                // Space is checked only for creating writes and only when ReservedSpaceMB is
                // positive. The larger of internal and external free space counts. A write is
                // refused only if a low-space handler is subscribed; with no handler the create
                // goes ahead whatever the space.
                if (ReservedSpaceMB > 0) {
                    long freespace = Math.Max(VFSTools.freeDiskSpace(), VFSTools.freeDiskSpace(true));
                    if (freespace < ReservedSpaceMB && OnLowSpace != null) {
                        OnLowSpace(freespace);
                        return null;
                    }
                }
            }

            // Return a file
            return fileSystems_[alias].openFile(trimmed, mode);
        }
    }

    // Open an asset file
    public static T OpenAsset<T>(string location) where T : UnityEngine.Object {
        string alias, trimmed;
        SplitLocation(location, out alias, out trimmed);

        lock (fileSystemLock) {

            if (!fileSystems_.ContainsKey(alias)) {
                SOLVEDEXDebug.LogError(string.Format(
                    "Cannot open file: {0} => FileSystem \"{1}\" does not exist",
                    trimmed, alias));
                return null;
            }

            return fileSystems_[alias].openAsset<T>(trimmed);
        }
    }

    // Delete a file from a location
    public static void DeleteFile(string location) {
        string alias, trimmed;
        SplitLocation(location, out alias, out trimmed);

        lock (fileSystemLock) {
            // Unlike OpenFile, there is no alias check here or in DeleteDirectory and Exists. An
            // unknown alias throws KeyNotFoundException from the dictionary.
            fileSystems_[alias].deleteFile(trimmed);
        }
    }

    // Delete a directory in the file system
    public static void DeleteDirectory(string location, bool recursive = false) {
        string alias, trimmed;
        SplitLocation(location, out alias, out trimmed);

        lock (fileSystemLock) {
            fileSystems_[alias].deleteDirectory(trimmed, recursive);
        }
    }

    // Check to see if a location exists
    public static bool Exists(string location, bool isDir=false) {
        string alias, trimmed;
        SplitLocation(location, out alias, out trimmed);
        
        lock (fileSystemLock) {
            return fileSystems_[alias].exists(trimmed, isDir);
        }
    }

    // Find a group of files within the given FileSystem
    public static string[] find(string alias, string root, string pattern, bool recursive) {
        lock (fileSystemLock) {
            // Fix undefined alias
            if (alias == null || alias.Equals(string.Empty)) {
                alias = DEFAULT_SYSTEM;
            }
            
            // Return File Path List
            string[] arr = fileSystems_[alias].find(root, pattern, recursive);
            for (int it = 0; it < arr.Length; it++) {
                // Results are turned back into full locations so they can be passed straight to
                // OpenFile. With alias "save", an entry "profile/a.json" becomes
                // "save:profile/a.json".
                arr[it] = string.Format("{0}:{1}", alias, arr[it]);
            }
            return arr;
        }
    }

    public static int AddMonitor(string file, FileMonitor monitor) {
        lock (fileSystemLock) {
            if (!fileMonitors_.ContainsKey(file)) {
                fileMonitors_[file] = new List<FileMonitor>();
            }

            List<FileMonitor> list = fileMonitors_[file];
            list.Add(monitor);
            // The returned index is the monitor's current position in the list for this file.
            return list.Count - 1;
        }
    }

    public static void RemoveMonitor(string file, int index) {
        lock (fileSystemLock) {
            if (!fileMonitors_.ContainsKey(file)) {
                return;
            }

            List<FileMonitor> list = fileMonitors_[file];

            // RemoveAt shifts every later monitor down by one, so indices returned for monitors
            // added after this one no longer point at them. An index past the end is ignored.
            if (index < list.Count) {
                list.RemoveAt(index);
            }
        }
    }

    public static string CreateFilePath(string fsAlias, string folder, string file) {
        // ("save", "profile", "data.json") gives "save:profile/data.json". Neither folder nor file
        // is checked for separators.
        return string.Format("{0}:{1}/{2}", fsAlias, folder, file);
    }

    // Save out a string object to a file
    public static void SaveStringToFile(string fsAlias, string folderName, string fileName, string data) {
        // A null string writes nothing and leaves any existing file untouched.
        if (data == null) {
            return;
        }

        // Begin Writing
        try {
            // Open Our File
            using (Stream stream = OpenFile(VFS.CreateFilePath(fsAlias, folderName, fileName), FileMode.Create)) {
                // If OpenFile returned null (unknown alias or refused for low space), the
                // BinaryWriter constructor throws. The catch below only logs it, so the caller is
                // never told the save failed.
                using (BinaryWriter bw = new BinaryWriter(stream)) {
                    // Write Header
                    bw.Write(VFS.SMPL_HEADER);

                    byte[] byteData = System.Text.Encoding.UTF8.GetBytes(data);
                    // The stored length is the uncompressed UTF-8 byte count, written as a 4-byte
                    // little-endian int. LoadStringFromFile hands it to the decoder as the output
                    // size.
                    bw.Write(byteData.Length);
                    
                    byteData = LZ4ps.LZ4Codec.Encode32(byteData, 0, byteData.Length);

                    // Write Data
                    bw.Write(byteData);
                }
            }
        } catch (System.Exception ex) {
            Debug.LogException(ex);
        }
    }

    // Load a string back from a file.
    public static string LoadStringFromFile(string fsAlias, string folderName, string fileName) {
        // String Data
        string json = null;

        // Begin Reading
        using (Stream stream = OpenFile(VFS.CreateFilePath(fsAlias, folderName, fileName), FileMode.Open)) {
            try {
                // Our Reading Loop
                if (stream != null) {

                    // Open a BinaryReader for our byte stream.
                    using (BinaryReader reader = new BinaryReader(stream)) {
                        // Load a Header
                        byte[] header = reader.ReadBytes(4);
                        if (header.Length < 4) throw new EndOfStreamException();
                        // Reading four bytes from a file shorter than four bytes returns a shorter
                        // array. The length check then throws, and the catch turns it into a null
                        // result, including for an empty legacy file.
                        if (header[0] == COMP_HEADER[0] && 
                            header[1] == COMP_HEADER[1] && 
                            header[2] == COMP_HEADER[2] && 
                            header[3] == COMP_HEADER[3]) {
                            // Load the Data and Decrypt it
                            int byteLen = reader.ReadInt32();
                            // Length minus 8 skips the 4-byte header and the 4-byte length, so the
                            // whole remainder is the payload.
                            byte[] byteData = reader.ReadBytes((int)reader.BaseStream.Length-8);
                            // The folder name, right-padded with '0' to at least eight characters,
                            // is the second argument; "save" becomes "save0000".
                            byteData = AESEncrypter.Lz4Decrypt(byteLen, byteData, SAVE_PASSWORD, folderName.PadRight(8, '0'));
                            json = System.Text.Encoding.UTF8.GetString(byteData);
                        } // Second Simple Format Without Password
                        else if (header[0] == SMPL_HEADER[0] &&
                                 header[1] == SMPL_HEADER[1] && 
                                 header[2] == SMPL_HEADER[2] && 
                                 header[3] == SMPL_HEADER[3]) {

                            int byteLen = reader.ReadInt32();
                            byte[] byteData = reader.ReadBytes((int)reader.BaseStream.Length-8);
                            // byteLen, taken from the file, is the size the decoder must produce,
                            // matching what SaveStringToFile stored.
                            byteData = LZ4ps.LZ4Codec.Decode32(byteData, 0, byteData.Length, byteLen);
                            json = System.Text.Encoding.UTF8.GetString(byteData);
                        } // Default Case - Return Plain Text (Legacy format)
                        else {
                            // Files without a known header are treated as raw text, so the reader
                            // rewinds to include the four bytes already consumed.
                            reader.BaseStream.Seek(0, SeekOrigin.Begin);
                            using (StreamReader streamReader = new StreamReader(stream)) {
                                json = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            } catch (System.Exception ex) {
                // Only failures while reading are caught here; the OpenFile call sits outside the
                // try. A missing file leaves the stream null and returns null without logging.
                Debug.LogException(ex);
                return null;
            }
        }

        // Finally return the JSON
        return json;
    }
}
}
