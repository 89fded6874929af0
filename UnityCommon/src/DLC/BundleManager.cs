/*
 * Keeps bundles downloaded in the background, next to GlobalLookupManager's own downloads, and
 * tells the player when the game has to wait for content. A bundle counts as in use while the
 * engine holds it loaded, which keeps a newer copy of it from loading.
 */
using System.Collections;
using UnityEngine;
using UnityCommon.Singleton;

namespace DLC
{
    public class BundleManager : SingletonBehaviour<BundleManager>
    {
        public bool IsAssetBundleInUse(string bundleName)
        {
            foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles())
            {
                if (bundle.name == bundleName)
                    return true;
            }
            return false;
        }

        public void ShowDLCWaitingMessage()
        {
            GlobalLookupManager.DoStatusUpdate("DLC_WAITING", 0, 0);
        }

        /// <summary>
        /// Fetches each bundle into the cache at its server hash (from the package when the
        /// packaged copy is current), so later loads need no download; with showMessage set the
        /// waiting message is shown first.
        /// </summary>
        public void InternalEnsureBundleDownloaded(string[] bundleNames, bool showMessage)
        {
            if (showMessage)
                this.ShowDLCWaitingMessage();
            foreach (string bundleName in bundleNames)
                this.StartCoroutine(this.Download(bundleName));
        }

        private IEnumerator Download(string bundleName)
        {
            bool isLocal;
            using (WWW www = GlobalLookupManager.Instance.LoadFromLocalOrCacheOrDownload(bundleName, out isLocal))
            {
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                    www.assetBundle.Unload(true);
                else
                    SOLVEDEXDebug.LogErrorFormat("DLC Failed to retrieve: {0}", www.url);
            }
        }
    }
}
