/*
 * The content catalogue kept in the master bundle: its version, the bundles of the content, and for
 * each GUID the bundle that holds the object and the object's path inside that bundle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AdvancedInspector;

namespace DLC
{
    [Serializable]
    public class BundleInfo
    {
        public string bundleName;
        /// <summary>
        /// Preload bundles are downloaded first by UpdateDLC, before all the others.
        /// </summary>
        public bool preload;
    }

    public class GlobalLookupData : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string key;
            /// <summary>
            /// Index into bundleInfo.
            /// </summary>
            public int bundleIndex;
            /// <summary>
            /// Asset path in the bundle; a sprite adds its name after '|'.
            /// </summary>
            public string path;
        }

        public int version;
        public UDictionary<string, Entry> GUIDS = new UDictionary<string, Entry>();
        public List<BundleInfo> bundleInfo = new List<BundleInfo>();

        /// <summary>
        /// An unknown GUID gives an empty entry, whose path is null.
        /// </summary>
        public Entry GetPath(string guid)
        {
            Entry entry;
            return guid != null && this.GUIDS.TryGetValue(guid, out entry) ? entry : new Entry();
        }
    }
}
