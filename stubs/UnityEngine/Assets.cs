/*
 * Stand-in for Unity's assets: TextAsset, ScriptableObject, AssetBundle (with its requests and
 * AssetBundleManifest), Resources and JsonUtility. The bundle format is the stand-in's own:
 * - A bundle is a zip whose entry names are asset paths ("Assets/GlobalLookupData.asset",
 *   "Assets/Books/x.png"); names are matched case-insensitively, by full path or by file name
 *   with or without extension. Each asset loads once per bundle; Unload(true) destroys them.
 * - .png/.jpg entries load as Texture2D, or as Sprites when a Sprite is asked for: with a sidecar
 *   entry "<path>.sprites.json" = {"name":{"x":0,"y":0,"width":16,"height":16}, ...} (pixels,
 *   bottom-left origin) one sprite per named rect, else one sprite named as the file.
 * - .asset/.json entries are ScriptableObjects: {"$type":"Full.TypeName" (or assembly-qualified),
 *   "field":value, ...} filling public and [SerializeField] fields (nested [Serializable] classes,
 *   lists, arrays, enums, Color {"r":..}, Vector2 {"x":..}). A field of a UnityEngine.Object type
 *   holds an asset path in the same bundle, "path|spriteName" for one sprite of a sheet.
 * - An entry named "AssetBundleManifest" is the manifest:
 *   {"bundles":{"name":{"hash":"<32 hex>","dependencies":["a","b"]}}}.
 * - Any other entry (or any entry asked for as TextAsset) is a TextAsset.
 * Host side: Engine.WriteBundle(zipPath, entries) writes such a zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Writes a bundle zip from asset paths and their contents.</summary>
        public static void WriteBundle(string zipPath, IDictionary<string, byte[]> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath)));
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, byte[]> e in entries)
                    using (Stream s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
            }
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] bytes_;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { bytes_ = Encoding.UTF8.GetBytes(text); }
        /// <summary>Not Unity's: lets hosts and bundles make one from raw bytes.</summary>
        public TextAsset(byte[] bytes) { bytes_ = bytes; }

        public byte[] bytes { get { return bytes_; } }
        public string text { get { return Encoding.UTF8.GetString(bytes_).TrimStart('\uFEFF'); } }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded_ = new List<AssetBundle>();
        private ZipArchive zip_;
        private readonly Dictionary<string, Object[]> assets_ = new Dictionary<string, Object[]>();
        private readonly JsonSerializer json_;

        private AssetBundle(ZipArchive zip, string name)
        {
            zip_ = zip;
            this.name = name;
            json_ = JsonUtility.Serializer();
            json_.Converters.Add(new RefConverter(this));
        }

        /// <summary>The bundle in a zip's bytes, or null when they are not a zip.</summary>
        internal static AssetBundle FromBytes(byte[] bytes, string name)
        {
            try
            {
                AssetBundle b = new AssetBundle(new ZipArchive(new MemoryStream(bytes)), name);
                lock (loaded_)
                {
                    loaded_.RemoveAll(x => x == null);
                    loaded_.Add(b);
                }
                return b;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (loaded_) return loaded_.Where(b => b != null).ToArray();
        }

        public bool Contains(string name) { return Find(name) != null; }
        public string[] GetAllAssetNames() { return zip_ == null ? new string[0] : zip_.Entries.Select(e => e.FullName.ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name, Type type) { return Load(name, type).FirstOrDefault(); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) };
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object
        {
            Object[] all = Load(name, typeof(T));
            return new AssetBundleRequest { asset = all.FirstOrDefault(), allAssets = all };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in assets_.Values.SelectMany(a => a)) DestroyImmediate(o);
            assets_.Clear();
            zip_?.Dispose();
            zip_ = null;
            lock (loaded_) loaded_.Remove(this);
        }

        private ZipArchiveEntry Find(string name)
        {
            if (zip_ == null || name == null) return null;
            Func<string, bool> same = s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase);
            return zip_.Entries.FirstOrDefault(e => same(e.FullName))
                ?? zip_.Entries.FirstOrDefault(e => same(e.Name) || same(Path.GetFileNameWithoutExtension(e.Name)));
        }

        private static byte[] Read(ZipArchiveEntry e)
        {
            using (Stream s = e.Open())
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        /// <summary>The assets of one entry that are of the given type (sprites of a sheet are several).</summary>
        private Object[] Load(string name, Type type)
        {
            ZipArchiveEntry e = Find(name);
            if (e == null) return new Object[0];
            string ext = Path.GetExtension(e.Name).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            string kind = type == typeof(TextAsset) ? "text"
                : image ? (type == typeof(Sprite) ? "sprite" : "texture")
                : e.Name == "AssetBundleManifest" ? "manifest"
                : ext == ".asset" || ext == ".json" ? "object" : "text";
            string key = e.FullName + "|" + kind;
            if (!assets_.TryGetValue(key, out Object[] found))
            {
                string file = Path.GetFileNameWithoutExtension(e.Name);
                switch (kind)
                {
                    case "texture":
                        Texture2D tex = new Texture2D(2, 2);
                        tex.LoadImage(Read(e));
                        found = new Object[] { tex };
                        break;
                    case "sprite":
                        Texture2D sheet = (Texture2D)Load(e.FullName, typeof(Texture2D))[0];
                        ZipArchiveEntry side = zip_.GetEntry(e.FullName + ".sprites.json");
                        Dictionary<string, Rect> rects = side != null
                            ? JObject.Parse(Encoding.UTF8.GetString(Read(side))).ToObject<Dictionary<string, Rect>>(json_)
                            : new Dictionary<string, Rect> { { file, new Rect(0, 0, sheet.width, sheet.height) } };
                        found = rects.Select(r =>
                        {
                            Sprite sprite = Sprite.Create(sheet, r.Value, new Vector2(0.5f, 0.5f));
                            sprite.name = r.Key;
                            return (Object)sprite;
                        }).ToArray();
                        break;
                    case "manifest":
                        found = new Object[] { new AssetBundleManifest(JObject.Parse(Encoding.UTF8.GetString(Read(e)))) };
                        break;
                    case "object":
                        JObject data = JObject.Parse(Encoding.UTF8.GetString(Read(e)).TrimStart('\uFEFF'));
                        string typeName = (string)data["$type"];
                        Type t = Type.GetType(typeName ?? string.Empty)
                            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName ?? string.Empty)).FirstOrDefault(x => x != null);
                        if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t))
                        {
                            Debug.LogError("Asset " + e.FullName + " has an unknown $type " + typeName);
                            found = new Object[0];
                            break;
                        }
                        data.Remove("$type");
                        ScriptableObject so = ScriptableObject.CreateInstance(t);
                        assets_[key] = new Object[] { so };
                        json_.Populate(data.CreateReader(), so);
                        found = new Object[] { so };
                        break;
                    default:
                        found = new Object[] { new TextAsset(Read(e)) };
                        break;
                }
                if (kind != "sprite")
                    foreach (Object o in found) o.name = file;
                assets_[key] = found;
            }
            return found.Where(o => type.IsInstanceOfType(o)).ToArray();
        }

        /// <summary>Reads a UnityEngine.Object field of a bundled asset: a path in the bundle.</summary>
        private sealed class RefConverter : JsonConverter
        {
            private readonly AssetBundle bundle_;
            public RefConverter(AssetBundle bundle) { bundle_ = bundle; }
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type != JTokenType.String) return null;
                string[] parts = ((string)token).Split('|');
                Object[] found = bundle_.Load(parts[0], objectType);
                return parts.Length > 1 ? found.FirstOrDefault(o => o.name == parts[1]) : found.FirstOrDefault();
            }
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, Hash128> hashes_ = new Dictionary<string, Hash128>();
        private readonly Dictionary<string, string[]> dependencies_ = new Dictionary<string, string[]>();

        internal AssetBundleManifest(JObject json)
        {
            foreach (JProperty p in ((JObject)json["bundles"]).Properties())
            {
                hashes_[p.Name] = Hash128.Parse((string)p.Value["hash"]);
                dependencies_[p.Name] = p.Value["dependencies"]?.ToObject<string[]>() ?? new string[0];
            }
        }

        public string[] GetAllAssetBundles() { return hashes_.Keys.ToArray(); }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return hashes_.TryGetValue(assetBundleName, out Hash128 h) ? h : default(Hash128); }
        public string[] GetDirectDependencies(string assetBundleName) { return dependencies_.TryGetValue(assetBundleName, out string[] d) ? (string[])d.Clone() : new string[0]; }

        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> all = new List<string>();
            void Walk(string name)
            {
                foreach (string d in GetDirectDependencies(name))
                    if (d != assetBundleName && !all.Contains(d)) { all.Add(d); Walk(d); }
            }
            Walk(assetBundleName);
            return all.ToArray();
        }
    }

    public static partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.Objects(typeof(T)).Cast<T>().ToArray(); }

        /// <summary>Nothing is held outside the managed heap, so there is nothing to free early.</summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>Lets the collector take unreferenced assets; done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation();
        }
    }

    /// <summary>Unity's JSON of serialized fields; the game names it only, the bundles use its settings.</summary>
    public static class JsonUtility
    {
        internal static JsonSerializer Serializer() { return JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new FieldResolver() }); }

        /// <summary>Public and [SerializeField] fields, as Unity serializes them; no properties.</summary>
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> fields = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}
