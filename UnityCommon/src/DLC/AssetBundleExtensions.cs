/*
 * Settings of the asset bundle system. UseExternalFileOverride marks that the bundles come from
 * files supplied outside the downloads; GlobalLookupManager then hands BundleManager nothing to
 * keep downloaded.
 */
namespace DLC
{
    public static class AssetBundleExtensions
    {
        public static bool UseExternalFileOverride { get; set; }
    }
}
