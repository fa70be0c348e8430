namespace QuameVio
{
    /// <summary>
    /// Which variant of the asset bundles to load: the preferred one, else the fallback.
    /// </summary>
    public static class AssetBundleManager
    {
        public static string preferredVariant;
        public static string fallbackVariant;
    }
}
