/*
 * Combines several drivers into one layered store, where later-added drivers take priority. Reads
 * and asset loads go to the newest driver that reports the file. New or truncating writes go
 * straight to the newest driver. Deletes are sent to every driver, and existence checks combine
 * every driver's answer. All access goes through one lock, so drivers can be added or removed
 * while other threads use the store.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace UnityCommon {
public class FileSystem {
    // Lock for driver access
    private object driversLock = new object();

    // Drivers, the last one added has the highest priority
    private List<IFileSystemDriver> drivers_ = new List<IFileSystemDriver>();

    // Constructor
    public FileSystem() {}

    /// <summary>
    /// Order matters: a driver added later is tried before every earlier one when opening and when
    /// finding.
    /// </summary>
    public void addDriver(IFileSystemDriver driver) {
        lock (driversLock) {
            drivers_.Add(driver);
        }
    }

    public void removeDriver(IFileSystemDriver driver) {
        lock (driversLock) {
            drivers_.Remove(driver);
        }
    }

    // Open a file from the first driver that holds it, or create it with the last driver
    public Stream openFile(string file, FileMode mode) {
        lock (driversLock) {
            // Open and OpenOrCreate look for an existing copy, so a newer driver shadows an older
            // one holding the same path. Every other mode (Create, CreateNew, Truncate, Append) is
            // sent to the newest driver without checking existence. For example, with drivers
            // [zip, raw, bundle], Create always lands in bundle.
            switch (mode) {
            case FileMode.Open:
            case FileMode.OpenOrCreate:
                for (int it = drivers_.Count - 1; it >= 0; it--) {
                    IFileSystemDriver driver = drivers_[it];
                    if (driver.exists(file, false)) {
                        return driver.openFile(file, mode);
                    }
                }
                // No driver reported the file: Open returns null, and OpenOrCreate creates it in the
                // newest driver.
                if (mode == FileMode.Open) {
                    break;
                }
                goto default;
            default:
                if (drivers_.Count > 0) {
                    return drivers_[drivers_.Count - 1].openFile(file, mode);
                }
                break;
            }
        }
        return null;
    }

    public T openAsset<T>(string file) where T : UnityEngine.Object {
        lock (driversLock) {
            for (int it = drivers_.Count - 1; it >= 0; it--) {
                IFileSystemDriver driver = drivers_[it];
                if (driver.exists(file, false)) {
                    return driver.openAsset<T>(file);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Every driver gets the delete, so a file shadowed in several layers is removed from all that
    /// support deletion.
    /// </summary>
    public void deleteFile(string file) {
        lock (driversLock) {
            foreach (IFileSystemDriver driver in drivers_) {
                driver.deleteFile(file);
            }
        }
    }

    public void deleteDirectory(string file, bool recursive = false) {
        lock (driversLock) {
            foreach (IFileSystemDriver driver in drivers_) {
                driver.deleteDirectory(file, recursive);
            }
        }
    }

    /// <summary>
    /// The result is true if any driver has the path; the loop does not stop at the first hit.
    /// </summary>
    public bool exists(string file, bool isDir) {
        lock (driversLock) {
            bool doesExist = false;
            foreach (IFileSystemDriver driver in drivers_) {
                doesExist |= driver.exists(file, isDir);
            }
            return doesExist;
        }
    }

    public bool contains(IFileSystemDriver driver) {
        lock (driversLock) {
            return drivers_.Contains(driver);
        }
    }

    // Find a group of files in all drivers, without duplicates
    public string[] find(string root, string pattern, bool recursive) {
        lock (driversLock) {
            List<string> results = new List<string>();
            // Drivers are walked newest first, so the higher-priority driver's entries come first
            // in the result. A path already listed by a newer driver is skipped.
            for (int it = drivers_.Count - 1; it >= 0; it--) {
                IFileSystemDriver driver = drivers_[it];
                string[] found = driver.find(root, pattern, recursive);
                for (int index = 0; index < found.Length; index++) {
                    if (results.Contains(found[index])) {
                        continue;
                    }
                    results.Add(found[index]);
                }
            }
            return results.ToArray();
        }
    }

    /// <summary>
    /// Drivers are updated in the order they were added, the reverse of lookup order.
    /// </summary>
    public void update() {
        lock (driversLock) {
            for (int it = 0; it < drivers_.Count; it++) {
                drivers_[it].update();
            }
        }
    }
}
}
