/*
 * Serves, read-only, the assets of the asset bundles that are loaded at the time of each call.
 * Paths are asset paths inside the bundles, under an optional root folder. openAsset loads the
 * asset from a bundle that holds it, openFile reads a text asset's bytes, and deletes do nothing.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityCommon {
public class AssetBundleSystemDriver : IFileSystemDriver {

    // Members
    public string Root { get; private set; }

    // Constructor
    public AssetBundleSystemDriver(string root) {
        Root = root;
    }

    private string getfullPath(string file) {
        return string.Format("{0}{1}{2}", Root, !string.IsNullOrEmpty(Root) ? "/" : string.Empty, file);
    }

    // The first loaded bundle that holds the asset, or null.
    private AssetBundle bundleOf(string path) {
        foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles()) {
            if (bundle.Contains(path)) {
                return bundle;
            }
        }
        return null;
    }

    // VFS Methods
    public void update() {}

    public bool exists(string file, bool isDir) {
        if (!isDir) {
            return bundleOf(getfullPath(file)) != null;
        }
        string dir = getfullPath(file) + '/';
        foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles()) {
            foreach (string name in bundle.GetAllAssetNames()) {
                if (name.StartsWith(dir, System.StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
        }
        return false;
    }

    // Only text assets have bytes to read; the stream cannot be written.
    public Stream openFile(string file, FileMode mode) {
        TextAsset text = openAsset<TextAsset>(file);
        return text != null ? new MemoryStream(text.bytes, false) : null;
    }

    public T openAsset<T>(string file) where T : UnityEngine.Object {
        AssetBundle bundle = bundleOf(getfullPath(file));
        return bundle != null ? bundle.LoadAsset<T>(getfullPath(file)) : null;
    }

    // Bundles cannot be changed.
    public void deleteFile(string file) {}

    public void deleteDirectory(string file, bool recursive) {}

    // Asset paths of the loaded bundles that match the pattern ('*' and '?' within one folder name).
    public string[] find(string root, string pattern, bool recursive) {
        string dir = getfullPath(root).TrimEnd('/');
        Regex search = new Regex("^" + Regex.Escape(dir.Length > 0 ? dir + "/" : dir) + (recursive ? "(.*/)?" : string.Empty)
            + Regex.Escape(pattern).Replace("\\*", "[^/]*").Replace("\\?", "[^/]") + "$", RegexOptions.IgnoreCase);
        List<string> results = new List<string>();
        foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles()) {
            foreach (string name in bundle.GetAllAssetNames()) {
                // Results drop the root folder, as the paths given to openFile do.
                string path = string.IsNullOrEmpty(Root) ? name : name.Substring(Root.Length + 1);
                if (search.IsMatch(name) && !results.Contains(path)) {
                    results.Add(path);
                }
            }
        }
        return results.ToArray();
    }
}
}
