/*
 * Properties of single bundles: whether a failed download stops the load (required) and whether
 * the bundle must always come from the server, never from the packaged copy (serverOnly).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DLC
{
    public class GlobalBundleData : ScriptableObject
    {
        [Serializable]
        public class BundleProperty
        {
            public string bundleName;
            public bool required = true;
            public bool serverOnly;
        }

        public List<BundleProperty> properties = new List<BundleProperty>();

        /// <summary>
        /// Null for a bundle without a property; the callers then treat it as required.
        /// </summary>
        public BundleProperty GetProperty(string bundleName)
        {
            return this.properties.Find(p => p.bundleName == bundleName);
        }
    }
}
