/*
 * Stand-in for the game's DLC server and DLC lookup service: builds the sample content from the
 * plain files of stubs/dlc into a folder, as the engine stand-in reads it. Under app/assets/DLC go
 * the packaged bundles: Local (the manifest of packaged bundles; none are packaged) and
 * master.unity3d (the catalogue shipped with the app, version 1). Under web/, the folder that
 * Engine.WebRoot serves, go the lookup answer (stubs/dlc/DlcLookup) and, at its dlc_url, the
 * Server Manifest, master.unity3d (the catalogue at its dlc_version) and one bundle per folder of
 * stubs/dlc/bundles. The catalogue names each asset by its path, a sprite by "path|name". A
 * "*.strings" file (KEY=text lines) becomes the localizer's language data, its keys hashed as
 * SOLVEDEXLanguageData looks them up; the app gets a copy under app/Localization, from which the
 * scene takes the startup's strings. Another source folder of the same layout may stand in for
 * stubs/dlc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DLC;
using UnityEngine;

public static class SampleContent
{
	public static readonly string Source = Path.Combine(Scene.Repo, "stubs", "dlc");
	public const string AllDataGuid = "Assets/AllData.asset";
	public const string LocalizationGuid = "Assets/Localization/Localization.asset";

	// Builds the content into root and returns root.
	public static string Build(string root, string source = null)
	{
		source = source ?? Source;
		string lookup = File.ReadAllText(Path.Combine(source, "DlcLookup"));
		JsonElement newest = JsonDocument.Parse(lookup).RootElement.GetProperty("newest_dlc");
		Uri url = new Uri(newest.GetProperty("dlc_url").GetString());
		string server = Path.Combine(root, "web", url.Host) + url.AbsolutePath;
		string package = Path.Combine(root, "app", "assets", "DLC"), app = Directory.CreateDirectory(Path.Combine(root, "app", "Localization")).FullName;
		Directory.CreateDirectory(Path.Combine(root, "web", "dlc-lookup.example"));
		File.WriteAllText(Path.Combine(root, "web", "dlc-lookup.example", "DlcLookup"), lookup);

		var guids = new Dictionary<string, object>();
		var bundles = new List<object>();
		var hashes = new Dictionary<string, object>();
		foreach (string dir in Directory.GetDirectories(Path.Combine(source, "bundles")).OrderBy(d => d))
		{
			string name = Path.GetFileName(dir);
			var entries = new Dictionary<string, byte[]>();
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				string path = Path.GetRelativePath(dir, file).Replace('\\', '/');
				bool strings = path.EndsWith(".strings");
				if (strings) File.Copy(file, Path.Combine(app, Path.GetFileName(file))); // the app ships every language's startup strings
				path = strings ? Path.ChangeExtension(path, "asset") : path;
				entries[path] = strings ? Json(Language(Strings(file))) : File.ReadAllBytes(file);
				foreach (string guid in path.EndsWith(".png") ? new[] { path, path + "|" + Path.GetFileNameWithoutExtension(path) } : new[] { path })
					guids[guid] = new { key = guid, bundleIndex = bundles.Count, path = guid };
			}
			// the game's data comes first; the pages follow
			bundles.Add(new { bundleName = name, preload = name == "data" });
			Engine.WriteBundle(Path.Combine(server, name), entries);
			hashes[name] = new { hash = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(Path.Combine(server, name)))) };
		}
		Manifest(Path.Combine(server, "Server Manifest"), hashes);
		Manifest(Path.Combine(package, "Local"), new Dictionary<string, object>());
		Catalogue(Path.Combine(server, GlobalLookupManager.MASTER_BUNDLE), newest.GetProperty("dlc_version").GetInt32(), guids, bundles);
		Catalogue(Path.Combine(package, GlobalLookupManager.MASTER_BUNDLE), 1, guids, bundles);
		return root;
	}

	public static IEnumerable<KeyValuePair<string, string>> Strings(string file)
	{
		return File.ReadAllLines(file).Where(l => l.Contains('=')).Select(l => l.Split('=', 2)).Select(p => KeyValuePair.Create(p[0], p[1]));
	}

	static Dictionary<string, object> Language(IEnumerable<KeyValuePair<string, string>> strings)
	{
		return new Dictionary<string, object>
		{
			{ "$type", typeof(SOLVEDEXLanguageData).FullName },
			{ "hashes", strings.Select(s => Hash(s.Key)) },
			{ "strings", strings.Select(s => s.Value) },
		};
	}

	public static int Hash(string key)
	{
		int h = 0;
		foreach (char c in key) h = h * 31 + c;
		return h;
	}

	static void Manifest(string file, Dictionary<string, object> bundles)
	{
		Engine.WriteBundle(file, new Dictionary<string, byte[]> { { "AssetBundleManifest", Json(new { bundles }) } });
	}

	static void Catalogue(string file, int version, object guids, object bundles)
	{
		var data = new Dictionary<string, object> { { "$type", typeof(GlobalLookupData).FullName }, { "version", version }, { "GUIDS", guids }, { "bundleInfo", bundles } };
		Engine.WriteBundle(file, new Dictionary<string, byte[]> { { GlobalLookupManager.GLOBAL_LOOKUP_DATA_ASSET, Json(data) } });
	}

	static byte[] Json(object o)
	{
		return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(o));
	}
}
