/*
 * Stand-in for Unity's WWW and Caching, with no network. Each request completes at once.
 * file://PATH reads a file; jar:file://ARCHIVE!/ENTRY reads ENTRY from ARCHIVE, a zip or a folder;
 * http(s)://HOST/PATH?QUERY reads Engine.WebRoot/HOST/PATH (the query is dropped). A missing file
 * gives a non-null error. LoadFromCacheOrDownload keeps bundles in Engine.CacheRoot as
 * NAME/HASH/__data (NAME the URL's last segment, an int version is the hash 0,0,0,version), which
 * Caching.IsVersionCached(NAME, HASH) answers for.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Folder standing in for the web (host setting): http(s)://HOST/PATH is WebRoot/HOST/PATH.</summary>
        public static string WebRoot;
        /// <summary>Folder of the bundle cache (host setting); null means temporaryCachePath/UnityCache.</summary>
        public static string CacheRoot;

        internal static string CacheFolder { get { return CacheRoot ?? Path.Combine(Application.temporaryCachePath, "UnityCache"); } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private byte[] bytes_;
        private AssetBundle bundle_;

        public WWW(string url)
        {
            this.url = url;
            try
            {
                bytes_ = Fetch(url);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                error = e.Message;
            }
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return !isDone; } }
        public byte[] bytes { get { return bytes_; } }
        public string text { get { return bytes_ == null ? string.Empty : Encoding.UTF8.GetString(bytes_).TrimStart('\uFEFF'); } }

        /// <summary>A new texture from the downloaded PNG/JPG, as Unity makes one per call.</summary>
        public Texture2D texture
        {
            get
            {
                if (bytes_ == null) return null;
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes_);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle_ == null && bytes_ != null)
                {
                    bundle_ = AssetBundle.FromBytes(bytes_, LastSegment(url));
                    if (bundle_ == null) Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it is not a valid AssetBundle.");
                }
                return bundle_;
            }
        }

        public void Dispose() { bytes_ = null; }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, new Hash128(0, 0, 0, (uint)version)); }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            string file = Caching.PathOf(url, hash);
            WWW www = new WWW(File.Exists(file) ? "file://" + file : url);
            www.url = url;
            if (www.error == null && www.assetBundle == null) www.error = "'" + url + "' is not a valid AssetBundle.";
            else if (www.error == null && !File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, www.bytes_);
            }
            return www;
        }

        internal static string LastSegment(string url)
        {
            string path = url.Split('?')[0].TrimEnd('/');
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        private static byte[] Fetch(string url)
        {
            if (url.StartsWith("file://")) return File.ReadAllBytes(url.Substring(7));
            if (url.StartsWith("jar:file://"))
            {
                string[] parts = url.Substring(11).Split("!/", 2);
                if (parts.Length < 2) throw new IOException("Bad jar URL " + url);
                if (Directory.Exists(parts[0])) return File.ReadAllBytes(Path.Combine(parts[0], parts[1]));
                using (ZipArchive zip = ZipFile.OpenRead(parts[0]))
                {
                    ZipArchiveEntry entry = zip.GetEntry(parts[1]) ?? throw new FileNotFoundException("No entry " + parts[1] + " in " + parts[0]);
                    using (Stream s = entry.Open())
                    using (MemoryStream m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        return m.ToArray();
                    }
                }
            }
            int scheme = url.IndexOf("://");
            string kind = scheme < 0 ? string.Empty : url.Substring(0, scheme);
            if ((kind == "http" || kind == "https") && Engine.WebRoot != null)
            {
                string rest = Uri.UnescapeDataString(url.Substring(scheme + 3).Split('?', '#')[0]);
                string file = Path.Combine(Engine.WebRoot, rest);
                if (!File.Exists(file)) throw new FileNotFoundException("404 Not Found");
                return File.ReadAllBytes(file);
            }
            throw new IOException("Cannot resolve destination host: " + url);
        }
    }

    public static partial class Caching
    {
        /// <summary>True once the cache folder exists (it is made on first ask).</summary>
        public static bool ready { get { return Directory.CreateDirectory(Engine.CacheFolder).Exists; } }

        public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(PathOf(url, hash)); }

        internal static string PathOf(string url, Hash128 hash)
        {
            return Path.Combine(Engine.CacheFolder, WWW.LastSegment(url), hash.ToString(), "__data");
        }
    }
}
