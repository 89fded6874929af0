/*
 * Stand-in for Unity's Resources.Load: the files of the game's Resources folders, as text assets.
 * Host side (the stand-in's own): Engine.SetResourcesPath names the folder that stands for them.
 * Load("a/b") finds the file "a/b.<any extension>" there, as Unity drops the last extension.
 */
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static string ResourcesPath;

        public static void SetResourcesPath(string folder) { ResourcesPath = folder; }
    }

    public static partial class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string full = Path.Combine(Engine.ResourcesPath ?? string.Empty, path);
            string dir = Path.GetDirectoryName(full);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            if (file == null || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) } as T;
        }
    }
}
