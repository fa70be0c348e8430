using UnityEngine;

namespace QuameVio
{
    /// <summary>
    /// A loaded asset bundle, and the variant (sd or hd) of the bundles to prefer.
    /// </summary>
    public class AssetBundleManager
    {
        public static string preferredVariant;
        public static string fallbackVariant;

        private readonly AssetBundle m_bundle;

        private AssetBundleManager(AssetBundle bundle)
        {
            m_bundle = bundle;
        }

        /// <summary>The bundle at this path, or null when it can't be loaded.</summary>
        public static AssetBundleManager LoadFromFile(string path)
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            return bundle == null ? null : new AssetBundleManager(bundle);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return m_bundle.LoadAsset<T>(name);
        }
    }
}
