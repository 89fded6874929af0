/*
 * Handles downloadable content for the game: it reads the packaged and server asset bundle
 * manifests, downloads bundles into the Unity cache, tracks a load state and use count for each
 * bundle, and loads single assets by GUID. Startup must run first: it reads the persisted versions
 * and URL, waits for the cache and loads the packaged manifest and master bundle. UpdateDLC then
 * fetches the server manifest and master catalogue, rebuilds the GUID lookup and downloads every
 * uncached bundle, retrying until each succeeds. ObjLoadRequest.WaitForLoaded resolves a GUID to
 * its bundle, loads the bundle and its dependencies through LoadBundleAsync, and marks the bundle
 * IN_USE while reading the asset. Errors are held in the shared error property, which each stage
 * checks before going on.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityCommon.Singleton;
using UnityCommon;
using AdvancedInspector;


namespace DLC
{
	public class GlobalLookupManager : SingletonBehaviour<GlobalLookupManager>
    {
        /// <summary>
        /// Path of the GlobalLookupData asset inside the master bundle; Startup and UpdateDLC both
        /// load it from there to read the catalogue version.
        /// </summary>
        public const string GLOBAL_LOOKUP_DATA_ASSET = "Assets/GlobalLookupData.asset";
        public const string GLOBAL_BUNDLE_DATA_ASSET = "Assets/GlobalBundleData.asset";
        /// <summary>
        /// Name of the bundle that holds the lookup catalogue; it is fetched from the packaged
        /// folder in Startup and from the server in UpdateDLC.
        /// </summary>
        public const string MASTER_BUNDLE = "master.unity3d";

        /// <summary>
        /// Set only by UpdateDLC, and cleared to null at the start of each update, so IsReady stays
        /// false until a server manifest has been read.
        /// </summary>
        private AssetBundleManifest serverManifest;
        /// <summary>
        /// Set only by Startup from the packaged "Local" manifest; LoadFromLocalOrCacheOrDownload
        /// reads it, so Startup has to finish before any bundle is loaded.
        /// </summary>
        private AssetBundleManifest localManifest;
        private List<Coroutine> coroutines = new List<Coroutine>();

        public float forceWaitBundle = 0.0f;

        public GlobalLookupData globalData;
        public GlobalBundleData globalBundleData;

        public float forceWaitObject = 0.0f;

        /// <summary>
        /// Base URL for server downloads; it is read from the persisted dlcinfo file in load or set by
        /// UpdateDLC, and returned by GetURL for every non-local request.
        /// </summary>
        private string currentDLCURL = string.Empty;

        /// <summary>
        /// Returns false, so UpdateDLC always runs and GetURL returns the server URL whenever a
        /// non-local location is asked for.
        /// </summary>
        public static bool ignoreDLC
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Kept in the error property; a value other than None makes LoadBundleAsync, WaitForLoaded
        /// and the UpdateDLC retry loops stop or retry.
        /// </summary>
        public enum DLCError
        {
            None,
            LocalManifest,
            RemoteManifest,
            LocalBundle,
            RemoteBundle,
            UnbundledReference, //This will usually be caused by forgetting to add an object to the master bundle
        }
        public delegate void DLCErrorDelegate(DLCError error);
        /// <summary>
        /// Per-instance handlers notified by setError, including when the error is reset to None.
        /// </summary>
        private DLCErrorDelegate mOnError;

        public delegate void OnStatusUpdateDelegate(string status, float numerator, float denominator);
        /// <summary>
        /// Receives a status key or a formatted progress string; in the download loops the
        /// numerator is the number of bundles still to fetch, not the number already done.
        /// </summary>
        public static OnStatusUpdateDelegate OnStatusUpdate;

        public delegate void OnDLCStartedDelegate();
        private static OnDLCStartedDelegate mOnDLCStartedDel;
        /// <summary>
        /// Static so listeners can subscribe before the singleton exists; UpdateDLC raises it
        /// before any bundle is unloaded or downloaded.
        /// </summary>
        public static event OnDLCStartedDelegate OnDLCStarted
        {
            add
            {
                mOnDLCStartedDel = (OnDLCStartedDelegate)OnDLCStartedDelegate.Combine(mOnDLCStartedDel, value);
            }
            remove
            {
                mOnDLCStartedDel = (OnDLCStartedDelegate)OnDLCStartedDelegate.Remove(mOnDLCStartedDel, value);
            }
        }

        public delegate void OnDLCEndedDelegate(bool dlcIsNew, int version);
        private static OnDLCEndedDelegate mOnDLCEndedDel;
        /// <summary>
        /// Raised with false and the reset local version when a manifest or the catalogue could not
        /// be read, and with true and the server version once all downloads finish.
        /// </summary>
        public static event OnDLCEndedDelegate OnDLCEnded
        {
            add
            {
                mOnDLCEndedDel = (OnDLCEndedDelegate)OnDLCEndedDelegate.Combine(mOnDLCEndedDel, value);
            }
            remove
            {
                mOnDLCEndedDel = (OnDLCEndedDelegate)OnDLCEndedDelegate.Remove(mOnDLCEndedDel, value);
            }
        }

        /// <summary>
        /// Holds one bundle and its lifecycle; LOADING is set by LoadBundleAsync, IN_USE by
        /// WaitForLoaded while an asset is read, and setBundle handles the LOADED and UNLOADED
        /// changes.
        /// </summary>
        private class AssetBundleState
        {
            public enum State
            {
                UNLOADED,
                LOADING,
                LOADED,
                IN_USE,
            }
            public string name;
            protected AssetBundle bundle;
            public State state;

            /// <summary>
            /// Raised while a load or asset read is running; a non-zero count blocks setBundle from
            /// unloading unless ignoreInUse is set.
            /// </summary>
            public int useCount;

            public AssetBundleState(string name)
            {
                this.name = name;
                this.bundle = null;
                this.state = State.UNLOADED;
            }

            public AssetBundle getBundle()
            {
                return this.bundle;
            }

            // By specifying the default value as false, the 'forceUnload' option is optional when calling
            // setBundle().
            public void setBundle(AssetBundle value, bool forceUnload = false, bool ignoreInUse = false)
            {
                // IN_USE blocks every change unless ignoreInUse is true. Going from null to a
                // bundle gives LOADED; going from a bundle to null unloads it and gives UNLOADED,
                // but only when useCount is zero or ignoreInUse is set; null to null stays
                // UNLOADED. When both the old and the new value are non-null, the reference is
                // replaced without changing the state or unloading the old bundle.
                if (this.state == State.IN_USE && !ignoreInUse)
                {
                    return;
                }
                if (this.bundle == null && value != null)
                {
                    this.state = State.LOADED;
                }
                else if (this.bundle != null && value == null)
                {
                    if (this.useCount != 0 && !ignoreInUse)
                    {
                        return;
                    }
                    this.state = State.UNLOADED;
                    this.bundle.Unload(forceUnload);
                }
                else if (this.bundle == null && value == null)
                {
                    this.state = State.UNLOADED;
                }
                this.bundle = value;
            }
        }

        /// <summary>
        /// Keyed by bundle name; entries are never removed, so a bundle keeps its state object
        /// across unloads and updates.
        /// </summary>
        [Inspect]
        private UDictionary<string, AssetBundleState> bundleStates = new UDictionary<string, AssetBundleState>();

        /// <summary>
        /// Creates and stores an UNLOADED entry for any name not seen before, so reading through
        /// the indexer always yields an entry, and an unknown name adds one.
        /// </summary>
        private AssetBundleState this[string bundleName]
        {
            get
            {
                AssetBundleState result;
                if (!this.bundleStates.TryGetValue(bundleName, out result))
                {
                    this.bundleStates.Add(bundleName, result = new AssetBundleState(bundleName));
                }
                return result;
            }
        }

        //The AssetBundleManifest contains the hash of the asset bundles, we can compare this to the versions in the cache to see if anything needs updated
        public IEnumerator LoadBundleAsync(string bundleName, bool loadDependencies)
        {
            // Returns at once for LOADED or IN_USE bundles. The use count is raised before
            // anything else so a concurrent UnloadBundle cannot drop the bundle while it is being
            // fetched.
            if (this.IsBundleLoaded(bundleName))
            {
                yield break;
            }

            AssetBundleState abs = this[bundleName];
            abs.useCount++;
            // A second caller for a bundle that is already loading just waits for the first caller
            // to leave the LOADING state and undoes its own count increase; it does not check
            // whether that load succeeded.
            if (abs.state == AssetBundleState.State.LOADING)
            {
                while (abs.state == AssetBundleState.State.LOADING)
                    yield return null;
                abs.useCount--;
                yield break;
            }
            abs.state = AssetBundleState.State.LOADING;

            DoStatusUpdate("DLC_PREPARING_CONTENT", 0, 0);

            // If they've already downloaded the bundle (checks local cache) then they can use the 
            // client version, because it matches the manifest version.

            // These are the group hashes, only grab just this bundle hash rather than the manifest
            Hash128 hash = new Hash128(0,0,0,0);

            if (this.serverManifest != null)
            {
                if (loadDependencies)
                {
                    // GetAllDependencies returns the full dependency tree, so each dependency is
                    // loaded with loadDependencies set to false to avoid walking the tree again.
                    string[] dependencies = this.serverManifest.GetAllDependencies(bundleName);

                    for (int i = 0; i < dependencies.Length; i++)
                    {
                        //If it's already loaded even though we requested it don't try and load it...
                        if (!string.Equals(dependencies[i], bundleName) && !this.IsBundleLoaded(dependencies[i]))
                        {
                            // The nested enumerator is stepped by hand so its yields pass through
                            // this coroutine and the dependencies finish before this bundle is
                            // requested.
                            IEnumerator e = LoadBundleAsync(dependencies[i], false);
                            while (e.MoveNext())
                            {
                                yield return e.Current;
                            }
                        }
                        if (this.error != DLCError.None)
                        {
                            abs.useCount--;
                            abs.setBundle(null);
                            yield break;
                        }
                    }
                }

                // This hash is read but the download below takes its own hash from
                // LoadFromLocalOrCacheOrDownload.
                hash = this.serverManifest.GetAssetBundleHash(bundleName);
            }


            bool isLocal;

            // Download the asset bundle from the correct location, if it's already in the cache (checked with the hash group) it'll
            // be loaded from disk, saving time during downloads
            using (WWW www = this.LoadFromLocalOrCacheOrDownload(bundleName, out isLocal))
            {
                // Yielding the WWW suspends until the download or cache read completes.
                yield return www;

                // A failure only stops the load when the bundle is required or serverOnly; bundles
                // without a property in globalBundleData count as required.
                if (!string.IsNullOrEmpty(www.error))
                {
                    bool required = true;
                    bool serverOnly = false;

                    if (this.globalBundleData != null)
                    {
                        GlobalBundleData.BundleProperty property = this.globalBundleData.GetProperty(bundleName);

                        if (property != null)
                        {
                            required = property.required;
                            serverOnly = property.serverOnly;
                        }
                    }

                    // Clearing the bundle after lowering the count takes a LOADING entry back to
                    // UNLOADED, which releases any callers waiting in the loop above.
                    if (required || serverOnly)
                    {
                        SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
                        SOLVEDEXDebug.LogError(www.error);
                        this.setError(DLCError.RemoteBundle);
                        abs.useCount--;
                        abs.setBundle(null);
                        yield break;
                    }
                }

                // The count is lowered before setBundle so the new bundle is stored and marked
                // LOADED.
                abs.useCount--;
                abs.setBundle(www.assetBundle);
            }
            yield return null;
        }

        public int serverVersion
        {
            get;
            private set;
        }

        public int localVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// A server version of 1 or less means no server content was applied, so the local version
        /// is used; for example server 1 and local 3 give 3, while server 5 gives 5.
        /// </summary>
        public int currentVersion
        {
            get
            {
                return this.serverVersion <= 1 ? this.localVersion : this.serverVersion;
            }
        }

        //Checks to see if the manifest exists, this is set when downloading finishes
        public bool IsReady
        {
            // Both are set only by a successful UpdateDLC, so this is false after Startup alone.
            get
            {
                return this.serverManifest != null && this.globalData != null;
            }
        }

        /// <summary>
        /// Maps the running platform to a folder name and returns null for any other platform.
        /// </summary>
        private string platform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "Android";
                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return "Windows";
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return "Mac";
                    default:
                        return null;
                }
            }
        }

        //Check to see if the downloaded content is part of the local DLC or the current server version and download 
        //from the appropriate location. 
        public WWW LoadFromLocalOrCacheOrDownload(string bundleName, out bool isLocal)
        {
            // Startup must have loaded the local manifest; without a server manifest (no update
            // yet, or its download failed) the packaged copy counts as current.
            Hash128 localHash = this.localManifest.GetAssetBundleHash(bundleName);
            Hash128 serverHash = this.serverManifest != null ? this.serverManifest.GetAssetBundleHash(bundleName) : localHash;

            // For a serverOnly bundle the local hash is zeroed, so it fails to match any real
            // server hash and the server URL is used.
            if (globalBundleData != null)
            {
                GlobalBundleData.BundleProperty property = this.globalBundleData.GetProperty(bundleName);

                //bundles that should't be local
                if (property != null && property.serverOnly)
                    localHash = new Hash128(0, 0, 0, 0);
            }

            string url;
            // Matching hashes mean the packaged copy is current, so it is read from the
            // application package rather than downloaded.
            if (localHash.Equals(serverHash))
            {
                url = this.GetURL(true);
                isLocal = true;
            }
            else
            {
                url = this.GetURL(false);
                isLocal = false;
            }

            string fullpath = string.Format("{0}{1}", url, bundleName);

            // The cache is always keyed by the server hash, so a local and a downloaded copy of
            // the same version share one cache entry.
            return WWW.LoadFromCacheOrDownload(fullpath, serverHash);
        }

        /// <summary>
        /// Names that have never been requested are reported as not loaded without adding an entry.
        /// </summary>
        public bool IsBundleLoaded(string bundleName)
        {
            AssetBundleState abs;
            if (this.bundleStates.TryGetValue(bundleName, out abs))
            {
                return abs.state == AssetBundleState.State.LOADED || abs.state == AssetBundleState.State.IN_USE;
            }
            return false;
        }



        /// <summary>
        /// With ignoreInUse false, bundles that are IN_USE or have a non-zero use count are left
        /// loaded.
        /// </summary>
        public void ClearBundles(bool forceUnload, bool ignoreInUse)
        {
            Log("Unloading Bundles");
            foreach (KeyValuePair<string, AssetBundleState> kvp in this.bundleStates)
            {
                kvp.Value.setBundle(null, forceUnload, ignoreInUse);
            }
            Log("Bundles Unloaded");
        }

        /// <summary>
        /// Passes true twice so every bundle is unloaded, with its objects, even when it is marked
        /// in use.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.ClearBundles(true, true);
        }

        /// <summary>
        /// Pairs the catalogue bundle info with the asset path inside that bundle for one GUID.
        /// </summary>
        private struct BundleObj
        {
            public BundleInfo Info;
            public string Path;
        }
        /// <summary>
        /// Built from globalData by buildGuidCache; it is empty until UpdateDLC has read a
        /// catalogue, so GUID lookups fail before then.
        /// </summary>
        private Dictionary<string, BundleObj> guid2BundleObj = new Dictionary<string, BundleObj>();

        /// <summary>
        /// Needs globalData to be set; UpdateDLC calls it right after replacing the catalogue.
        /// </summary>
        private void buildGuidCache()
        {
            Log("DLC BuildGuidCache");
            this.guid2BundleObj.Clear();
            foreach (var kvp in this.globalData.GUIDS.Values)
            {
                // When a GUID appears twice, the first entry is kept and the later one is logged
                // and dropped.
                if (!this.guid2BundleObj.ContainsKey(kvp.key))
                {
                    this.guid2BundleObj.Add(kvp.key, new BundleObj
                        {
                            Info = this.globalData.bundleInfo[kvp.bundleIndex],
                            Path = kvp.path,
                        });
                }
                else
                {
                    SOLVEDEXDebug.LogError("Couldn't add GUID key: " + kvp.path);
                }
            }
        }
        /// <summary>
        /// Returns the name of the bundle that holds the referenced asset.
        /// </summary>
        public string getBundleName(ObjectRefBase objRef)
        {
            BundleObj bundleObj;
            if (!this.guid2BundleObj.TryGetValue(objRef.guid, out bundleObj))
            {
                Object dbgObj = null;
                if (dbgObj != null)
                {
                    SOLVEDEXDebug.LogError(string.Format("Error GUID not found (weak referenced object not bundled)? guid='{0}' {1}", objRef.guid, dbgObj.name));
                }
                else
                {
                    SOLVEDEXDebug.LogError(string.Format("Error GUID not found (weak referenced object not bundled)? guid='{0}' IS NULL", objRef.guid, dbgObj));
                }
            }
            // An unknown GUID leaves bundleObj at its struct default with a null Info, so an empty
            // string is returned after the error is logged.
            if (bundleObj.Info == null)
            {
                return string.Empty;
            }
            return bundleObj.Info.bundleName;
        }

        /// <summary>
        /// Only builds the request; nothing loads until ManagedWait is called on it. The log line
        /// reads globalData, so a catalogue must already be loaded.
        /// </summary>
        public ObjLoadRequest<T> LoadObjectAsync<T>(ObjectRef<T> o) where T : UnityEngine.Object
        {
            Log(string.Format("LoadGameObjectAsync<T>: guid={0} name={1}", o.guid, globalData.GetPath(o.guid).path));
            return new ObjLoadRequest<T>(this, o, false);
        }

        /// <summary>
        /// Goes through the indexer, so unloading an unknown name adds an UNLOADED entry; bundles
        /// that are in use or have a non-zero count are not unloaded.
        /// </summary>
        public void UnloadBundle(string bundleName, bool forceUnload = false)
        {
            this[bundleName].setBundle(null, forceUnload);
        }

        /// <summary>
        /// Resolves the GUID to its bundle and unloads that bundle; an unknown GUID is logged and
        /// nothing is unloaded.
        /// </summary>
        public void UnloadBundle(ObjectRefBase objref, bool forceUnload = false)
        {
            BundleObj budleobj;
            if (!this.guid2BundleObj.TryGetValue(objref.guid, out budleobj))
            {
                Object unityObj = null;
                SOLVEDEXDebug.LogError("Error GUID not found? guid='" + objref.guid + "'", unityObj);
                return;
            }
            BundleInfo info = budleobj.Info;
            this.UnloadBundle(info.bundleName, forceUnload);
        }

        /// <summary>
        /// Local requests, and all requests when ignoreDLC is set, use the packaged folder; others
        /// use the server URL from load or UpdateDLC.
        /// </summary>
        private string GetURL(bool local)
        {
            if (!local && !ignoreDLC)
                return this.currentDLCURL;

            // Builds a jar:file URL into the assets/DLC folder inside the application package,
            // with bundle names appended by the callers.
            return "jar:file://" + Application.dataPath + "!/assets/DLC/";
        }


        public DLCError error
        {
            get;
            private set;
        }

        public event DLCErrorDelegate OnError
        {
            add
            {
                this.mOnError = (DLCErrorDelegate)DLCErrorDelegate.Combine(this.mOnError, value);
            }
            remove
            {
                this.mOnError = (DLCErrorDelegate)DLCErrorDelegate.Remove(this.mOnError, value);
            }
        }

        /// <summary>
        /// Always notifies the handlers, so listeners also see each reset to None at the start of
        /// Startup, UpdateDLC and every retry.
        /// </summary>
        public void setError(DLCError error)
        {
            this.error = error;
            if (this.mOnError != null)
            {
                this.mOnError(this.error);
            }
        }

        public static void DoStatusUpdate(string status, float numerator, float denominator)
        {
            if (OnStatusUpdate != null)
            {
                OnStatusUpdate(status, numerator, denominator);
            }
        }

        public static void Log(string log)
        {
        }

        /// <summary>
        /// Splits the bundles not yet in the cache into a preload list and a later list, each with
        /// its uncached dependencies added. For example, if preload bundle A and non-preload bundle
        /// B both depend on C and none of them are cached, initial is A, C and remaining is B,
        /// because C is already in initial. A bundle whose own version is cached is skipped along
        /// with its dependencies.
        /// </summary>
        private static void GetBundleCollections(GlobalLookupData globaldata, AssetBundleManifest manifest, out List<string> initial, out List<string> remaining)
        {
            initial = new List<string>();
            foreach (var info in globaldata.bundleInfo)
            {
                if (info.preload && !initial.Contains(info.bundleName))
                {
                    if (!Caching.IsVersionCached(info.bundleName, manifest.GetAssetBundleHash(info.bundleName)))
                    {
                        initial.Add(info.bundleName);
                        foreach (string dependency in manifest.GetAllDependencies(info.bundleName))
                        {
                            if (!initial.Contains(dependency) && !Caching.IsVersionCached(dependency, manifest.GetAssetBundleHash(dependency)))
                                initial.Add(dependency);
                        }
                    }
                }
            }
            remaining = new List<string>();
            // Dependencies already in initial are skipped here, so no bundle is downloaded twice.
            foreach (var info in globaldata.bundleInfo)
            {
                if (!info.preload && !remaining.Contains(info.bundleName) && !initial.Contains(info.bundleName))
                {
                    if (!Caching.IsVersionCached(info.bundleName, manifest.GetAssetBundleHash(info.bundleName)))
                    {
                        remaining.Add(info.bundleName);
                        foreach (string dependency in manifest.GetAllDependencies(info.bundleName))
                        {
                            if (!remaining.Contains(dependency) && !initial.Contains(dependency) && !Caching.IsVersionCached(dependency, manifest.GetAssetBundleHash(dependency)))
                                remaining.Add(dependency);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Fetches one bundle and passes the finished WWW to the handler only on success; a failure
		/// logs the URL and sets RemoteBundle. The handler runs inside the using block, so it must
		/// take what it needs from the WWW before it is disposed.
		/// </summary>
		private IEnumerator bundleCoroutine(string bundleName, bool useCache, bool useLocal, int version, System.Action<WWW> handler)
		{
			// A version of 0 forces the packaged URL whatever useLocal says; Startup passes 0 for
			// its packaged downloads.
			string url = string.Format("{0}{1}", this.GetURL(version == 0 ? true : useLocal), bundleName);
			// With useCache the int version is the cache key, so a new version number forces a
			// fresh download; without it the file is read directly.
			using (var www = useCache
				? WWW.LoadFromCacheOrDownload(url, version)
				: new WWW(url))
			{
                yield return www;
				if (string.IsNullOrEmpty(www.error))
                {
                    handler(www);
                }
				else
				{
					SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
					SOLVEDEXDebug.LogError(www.error);
                    this.setError(DLCError.RemoteBundle);
                }
			}
		}

        /// <summary>
        /// Reads the persisted state written by save: two Int32 values, local then server version,
        /// followed by a length-prefixed URL string.
        /// </summary>
        private void load()
        {
            // A null stream skips the read and leaves the versions unchanged, which on first run
            // means zero, later raised to 1 below.
            using (Stream stream = VFS.OpenFile("cache:dlcinfo", FileMode.Open))
            {
                try
                {
					if (stream != null)
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // A failed read of either version sets both to zero through the outer
                        // catch; they are then raised to 1 below.
                        this.localVersion = reader.ReadInt32();
                        this.serverVersion = reader.ReadInt32();
                        try
                        {
                            // A failed URL read is treated as an empty URL without changing the
                            // versions already read.
                            this.currentDLCURL = reader.ReadString();
                        }
                        catch (System.Exception)
                        {
                            this.currentDLCURL = string.Empty;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                    this.localVersion = 0;
                    this.serverVersion = 0;
                }
            }

            // Zero means no version was stored, so both versions start at 1, the value
            // currentVersion treats as no server content.
            if (this.localVersion == 0)//make it to default as 1
                this.localVersion = 1;

            if (this.serverVersion == 0)//make it to default as 1
                this.serverVersion = 1;
        }

        private void save()
        {
            using (Stream stream = VFS.OpenFile("cache:dlcinfo", FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Writes in the same order load reads, with a null URL written as an empty
                    // string so load can read it back.
                    writer.Write(this.localVersion);
                    writer.Write(this.serverVersion);
                    if (this.currentDLCURL != null)
                        writer.Write(this.currentDLCURL);
                    else
                        writer.Write(string.Empty);
                }
            }
        }

		/// <summary>
		/// Must run before UpdateDLC or LoadBundleAsync, since it is the only place localManifest
		/// is set and the cache is confirmed ready.
		/// </summary>
		public IEnumerator Startup()
		{
            setError(DLCError.None);
            this.load();

            // Cache lookups and cached downloads cannot be used until the cache reports ready.
            while (!Caching.ready)
			{
				yield return null;
            }
                
            // Download the local bundle so that we know what the latest version is

            Coroutine c;
			// Reads the packaged manifest and unloads its bundle with false, which keeps the
			// loaded manifest object alive.
			c = StartCoroutine(bundleCoroutine("Local", false, true, 0, www => {
				this.localManifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
				www.assetBundle.Unload(false);
			}));
            this.coroutines.Add(c);
            yield return c;
            this.coroutines.Remove(c);

            AssetBundle masterBundle = null;
            // The master bundle is fetched uncached from the packaged folder only to read its
            // catalogue version.
            c = StartCoroutine(bundleCoroutine(MASTER_BUNDLE, false, true, 0, www => {
                masterBundle = www.assetBundle;
            }));
            this.coroutines.Add(c);
            yield return c;
            this.coroutines.Remove(c);

            // If the master bundle fails to load, the version from load is kept and still saved.
            if (masterBundle != null)
            {
                AssetBundleRequest r = masterBundle.LoadAssetAsync<GlobalLookupData>(GLOBAL_LOOKUP_DATA_ASSET);
                yield return r;
                // The packaged catalogue version becomes the local version; the bundle is then
                // unloaded with all its objects, since only the number is kept.
                this.localVersion = (r.asset as GlobalLookupData).version;

                masterBundle.Unload(true);
            }
            this.save();
        }
		
		/// <summary>
		/// Must run after Startup. A non-null url becomes the server URL for downloads and is
		/// saved; a null url keeps the URL restored by load.
		/// </summary>
		public IEnumerator UpdateDLC(int version, string url, bool firstLoad)
		{
			if (ignoreDLC)
			{
				yield break;
			}
			if (url != null)
				this.currentDLCURL = url;

			this.setError(DLCError.None);
			GlobalLookupManager.DoStatusUpdate("DLC_STARTED", 0, 0);

			if (mOnDLCStartedDel != null)
			{
				mOnDLCStartedDel();
			}//Send event to any system that needs to update.

			// Releases each required or serverOnly bundle that BundleManager reports in use, so
			// newer versions can take its place.
			foreach (KeyValuePair<string, AssetBundleState> kvp in this.bundleStates)
			{
				bool required = true;
				bool serverOnly = false;

				if (this.globalBundleData != null)
				{
                    GlobalBundleData.BundleProperty property = this.globalBundleData.GetProperty(kvp.Key);

					if (property != null)
					{
						required = property.required;
						serverOnly = property.serverOnly;
					}
				}

				if (required || serverOnly)
				{
					// LOADED bundles are unloaded normally, and IN_USE bundles are unloaded with
					// ignoreInUse so the IN_USE guard in setBundle does not block them.
					if (BundleManager.Instance.IsAssetBundleInUse(kvp.Key) )
					{
                        if (kvp.Value.state == AssetBundleState.State.LOADED)
                        {
                            kvp.Value.setBundle (null, true);
                        }
                        else if (kvp.Value.state == AssetBundleState.State.IN_USE)
                        {
                            //Force unload on bundles we are downloading new ones for, this will *not* force unload the actual objects, only the bundle association
                            kvp.Value.setBundle(null, true, true);
                        }
					}
				}
			}


            // Clearing these first means a failed manifest download leaves serverManifest null and
            // is caught by the RemoteManifest check below; the version is recorded only inside the
            // success handler.
            this.serverVersion = 0;
            this.serverManifest = null;
			{
				// Download the new manifest
				Coroutine c = this.StartCoroutine(this.bundleCoroutine("Server Manifest", false, false, version, (www) =>
                    {
				    this.serverManifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
					www.assetBundle.Unload(false);
                        this.serverVersion = version;
                    }));

				this.coroutines.Add(c);
				yield return c;
				this.coroutines.Remove(c);
			}

            var bundleName = GlobalLookupManager.MASTER_BUNDLE;

            {
                // Download the new bundle so we can get the correct manifest and build the bundle catalog
                GlobalLookupData newGlobalData = null;
                AssetBundle bundle = null;
                // The master bundle is cached under the requested version number; if it or its
                // catalogue fails, globalData becomes null and the GUID cache is left as it was.
                Coroutine c = this.StartCoroutine(this.bundleCoroutine(bundleName, true, false, version, (www) => {
                    bundle = www.assetBundle;
                }));
                this.coroutines.Add(c);
                yield return c;
                this.coroutines.Remove(c);
                if (bundle != null)
                {
                    AssetBundleRequest r = bundle.LoadAssetAsync<GlobalLookupData>(GlobalLookupManager.GLOBAL_LOOKUP_DATA_ASSET);
                    yield return r;
                    newGlobalData = r.asset as GlobalLookupData;
                    bundle.Unload(false);
                    if (newGlobalData != null)
                        this.localVersion = newGlobalData.version;
                }
                this.globalData = newGlobalData;
                if (this.globalData != null)
                    this.buildGuidCache();
            }

            // Without a catalogue both versions go back to 1, listeners are told nothing new
            // arrived, and that state is saved before stopping.
            if (this.globalData == null)
            {
                this.serverVersion = 1;
                this.localVersion = 1;
				if (mOnDLCEndedDel != null)
				{
					mOnDLCEndedDel(false,this.localVersion);
				}
                this.setError(DLCError.LocalManifest);
                this.save();
                yield break;
            }

            // Checked after the catalogue, so when both downloads fail the error reported is
            // LocalManifest.
            if (this.serverManifest == null)
            {
                this.serverVersion = 1;
                this.localVersion = 1;
                if (mOnDLCEndedDel != null)
                {
                    mOnDLCEndedDel(false, this.localVersion);
                }
                this.setError(DLCError.RemoteManifest);
                this.save();
                yield break;
            }

            List<string> preLoadBundles, depLoadbundles;
			// Only bundles that are not cached at their server hash are listed, so a repeated
			// update with no changes downloads nothing here.
			GetBundleCollections(this.globalData, this.serverManifest, out preLoadBundles, out depLoadbundles);
			int currentPreLoadedBundleSize = 0;
			int currentDepLoadedBundleSize = 0;

			// PreLoad
			for (int i = 0; i < preLoadBundles.Count; i++)
			{
				string preBundleName = preLoadBundles[i];
				BundleManager.Instance.ShowDLCWaitingMessage();
				// With 4 bundles and 1 done, this reports "name - 1/2 (2/4)" with numerator 3 and
				// denominator 4; the numerator counts bundles still to fetch.
				DoStatusUpdate(string.Format("{0} - 1/2 ({1}/{2})", preBundleName, currentPreLoadedBundleSize + 1, preLoadBundles.Count), preLoadBundles.Count - currentPreLoadedBundleSize, preLoadBundles.Count);

				// Retries without limit, so this coroutine only moves on once the bundle
				// downloads, and a server that keeps failing holds the update here.
				for (; ; )
				{
					Coroutine c = this.StartCoroutine(this.bundleCoroutine(preBundleName, true, false, version, www => {
						AssetBundle b = www.assetBundle;
						// The bundle is unloaded as soon as it arrives; the download only fills
						// the cache for later LoadBundleAsync calls.
						b.Unload(true);
						++currentPreLoadedBundleSize;
					}));
					this.coroutines.Add(c);
					yield return c;
					this.coroutines.Remove(c);

					if (error == DLCError.None)
						break;
					else
					{
						DoStatusUpdate("DLC_ERRORED", 0, 0);
						// After a failure it waits five seconds, clears the error and retries; the
						// clear is needed because the loop exit checks the shared error.
						yield return new WaitForSeconds(5.0f);

						this.setError(DLCError.None);
						DoStatusUpdate("DLC_STARTED", 0, 0);
					}
					// Reports the retry as "DLC_BUNDLE_RETRY:name|done+1|2|total", with the same
					// remaining-count numerator as the first attempt.
					DoStatusUpdate(string.Format("DLC_BUNDLE_RETRY:{0}|{1}|2|{2}", preBundleName, currentPreLoadedBundleSize+1, preLoadBundles.Count), preLoadBundles.Count - currentPreLoadedBundleSize, preLoadBundles.Count);
				}
			}

			//dependencies
			for (int i = 0; i < depLoadbundles.Count; i++)
			{
				// Same download and retry loop as the preload phase, for the non-preload bundles
				// and their dependencies, reported as step 2 of 2.
				string depBundleName = depLoadbundles[i];
				DoStatusUpdate(string.Format("{0} - 2/2 ({1}/{2})", depBundleName, currentDepLoadedBundleSize + 1, depLoadbundles.Count), depLoadbundles.Count - currentDepLoadedBundleSize, depLoadbundles.Count);

				for (; ; )
				{
					Coroutine c = this.StartCoroutine(this.bundleCoroutine(depBundleName, true, false, version, www => {
						AssetBundle b = www.assetBundle;
						b.Unload(true);
						++currentDepLoadedBundleSize;
					}));
					this.coroutines.Add(c);
					yield return c;
					this.coroutines.Remove(c);
					if (error == DLCError.None)
						break;
					else
					{
						DoStatusUpdate("DLC_ERRORED", 0, 0);
						yield return new WaitForSeconds(5.0f);

						this.setError(DLCError.None);
						DoStatusUpdate("DLC_STARTED", 0, 0);
					}
					DoStatusUpdate(string.Format("DLC_BUNDLE_RETRY:{0}|{1}|2|{2}", depBundleName, currentDepLoadedBundleSize + 1, depLoadbundles.Count), depLoadbundles.Count - currentDepLoadedBundleSize, depLoadbundles.Count);
				}
			}

			// When no external file override is active, the later-phase bundle list is also passed
			// to BundleManager.
			if (!AssetBundleExtensions.UseExternalFileOverride)
			{
				BundleManager.Instance.InternalEnsureBundleDownloaded(depLoadbundles.ToArray(),false);
			}

			// Passes the server version, which the manifest handler set to the requested version.
			if (mOnDLCEndedDel != null)
			{
				mOnDLCEndedDel(true, this.serverVersion);
			}//Send event to any system that needs to update.

            this.save();
		}

        /// <summary>
        /// Keeps at most one outstanding object load, and only the most recently started request
        /// may deliver its result.
        /// </summary>
        public class ObjLoadRequestManager<T> where T : UnityEngine.Object
        {
            private ObjLoadRequest<T> activeRequest;

            public ObjLoadRequestManager() { }

            public bool IsLoading
            {
                get
                {
                    return this.activeRequest != null;
                }
            }

            /// <summary>
            /// A null callback starts nothing and leaves any earlier request active.
            /// </summary>
            public void startRequest(ObjectRef<T> o, ObjLoadRequest<T>.LoadRequestCallback callback)
            {
                if (callback == null)
                {
                    return;
                }
                ObjLoadRequest<T> r = GlobalLookupManager.Instance.LoadObjectAsync(o);
                this.activeRequest = r;
                // A result that arrives after a newer request has started, or after cancelRequest,
                // is dropped without calling the callback.
                r.ManagedWait((objref, o2) => {
                    if (this.activeRequest != r)
                    {
                        return;
                    }
                    callback(objref, o2);
                    this.activeRequest = null;
                });
            }

            /// <summary>
            /// Only drops the reference; the load keeps running to the end, including its use count
            /// changes, but its result is discarded.
            /// </summary>
            public void cancelRequest()
            {
                this.activeRequest = null;
            }
        }

        /// <summary>
        /// Loads one asset by GUID. ManagedWait starts the load on the manager, and the callback
        /// receives the asset, or null together with an error.
        /// </summary>
        public class ObjLoadRequest<T> where T : UnityEngine.Object
        {
            public delegate void LoadRequestCallback(ObjectRef<T> objref, T o);
            /// <summary>
            /// Runs the load as a coroutine on the manager so it lives as long as the singleton,
            /// and records it in the manager's coroutine list.
            /// </summary>
            public void ManagedWait(LoadRequestCallback resultCallback)
            {
                this.resultCallback = resultCallback;
                Coroutine c = manager.StartCoroutine(this.WaitForLoaded());
                // An unknown GUID ends the load before StartCoroutine returns: nothing to track.
                if (this.error != DLCError.UnbundledReference)
                    this.manager.coroutines.Add(this.coroutine = c);
            }

            private LoadRequestCallback resultCallback;
            private Coroutine coroutine;
            public T ResultObject;

            private GlobalLookupManager manager;

            public ObjLoadRequest(GlobalLookupManager manager, ObjectRef<T> objref, bool loadAll)
            {
                this.manager = manager;
                this.objref = objref;
                this.loadAll = loadAll;
            }

            public ObjectRef<T> objref;
            private bool loadAll;

            /// <summary>
            /// Set to UnbundledReference when the GUID is not in the catalogue, or copied from the
            /// manager when the bundle load fails.
            /// </summary>
            public DLC.GlobalLookupManager.DLCError error;

            /// <summary>
            /// Runs through ManagedWait so the callback is set and the coroutine is tracked; run
            /// directly, it still loads but reports to no one.
            /// </summary>
            [System.Obsolete("Only GlobalLookupManager Should be calling this now!")]
            public IEnumerator WaitForLoaded()
            {
                GlobalLookupManager.BundleObj budleobj;
                // An unknown GUID ends the request with a null result and UnbundledReference,
                // without touching any bundle.
                if (!this.manager.guid2BundleObj.TryGetValue(this.objref.guid, out budleobj))
                {
                    Object dbgObj = null;
                    if (dbgObj != null)
                    {
                        SOLVEDEXDebug.LogError(string.Format("Error GUID not found (weak referenced object not bundled)? guid='{0}' {1}", this.objref.guid, dbgObj.name));
                    }
                    else
                    {
                        SOLVEDEXDebug.LogError(string.Format("Error GUID not found (weak referenced object not bundled)? guid='{0}' IS NULL", this.objref.guid, dbgObj));
                    }
                    this.error = GlobalLookupManager.DLCError.UnbundledReference;
                    if (resultCallback != null)
                    {
                        resultCallback(this.objref, null);
                    }
                    if (this.coroutine != null)
                    {
                        this.manager.coroutines.Remove(this.coroutine);
                    }
                    yield break;
                }
                // The bundle and its whole dependency tree are loaded first; a bundle that is
                // already LOADED or IN_USE skips this step.
                BundleInfo info = budleobj.Info;

                // Ensure the bundle is loaded
                if (!manager.IsBundleLoaded(info.bundleName))
                {
                    IEnumerator e = manager.LoadBundleAsync(info.bundleName, true);

                    while (e.MoveNext())
                    {
                        yield return e.Current;
                    }

					// The manager's error is shared, so a failure from any load running at the
					// same time also fails this request; an optional bundle that failed without an
					// error ends it with a null result too.
					if (this.manager.error != DLCError.None || !manager.IsBundleLoaded(info.bundleName))
					{
						this.error = this.manager.error;
						if (resultCallback != null)
						{
							resultCallback(this.objref, null);
						}
						if (this.coroutine != null)
						{
							this.manager.coroutines.Remove(this.coroutine);
						}
						yield break;
					}
                }

                // Raising the count and marking IN_USE makes setBundle ignore unload requests
                // until the asset has been read.
                AssetBundleState abs = this.manager[info.bundleName];
                abs.useCount++;//prevent unload
                abs.state = AssetBundleState.State.IN_USE;

                yield return null;

                // Sprites are stored as sub-assets, so their catalogue path holds the asset path
                // and the sprite name separated by '|'.
                if (typeof(T) == typeof(Sprite))
                {
                    // For a path "sheet|icon", "sheet" is loaded with all its sub-assets and the
                    // one named "icon" is chosen; if no name matches, ResultObject stays null.
                    string[] splitPath = budleobj.Path.Split('|');
                    {
                        AssetBundleRequest r = abs.getBundle().LoadAssetWithSubAssetsAsync<T>(splitPath[0]);
                        yield return r;
                        if (r.allAssets != null)
                        {
                            for (int i = 0; i < r.allAssets.Length; ++i)
                            {
                                if (r.allAssets[i].name.Equals(splitPath[1]))
                                {
                                    this.ResultObject = r.allAssets[i] as T;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any other type loads straight from the stored path; a missing or wrong-typed
                    // asset leaves ResultObject null.
                    AssetBundleRequest r = abs.getBundle().LoadAssetAsync<T>(budleobj.Path);
                    yield return r;
                    this.ResultObject = r.asset as T;
                }

                // The bundle goes back to LOADED only when no other reader still holds it, so
                // overlapping loads from one bundle keep it IN_USE until the last one finishes.
                abs.useCount--;
                if (abs.useCount <= 0)
                {
                    abs.state = AssetBundleState.State.LOADED;
                }

                // The callback runs even when the asset was not found, with a null object and
                // error still at None.
                if (resultCallback != null)
                {
                    resultCallback(this.objref, this.ResultObject);
                }
                if (this.coroutine != null)
                {
                    this.manager.coroutines.Remove(this.coroutine);
                }
            }
        }
    }
}
