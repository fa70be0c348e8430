using System.IO;
using UnityEngine;

namespace QuameVio
{
    /// <summary>Where the bundles that ship with the app are.</summary>
    public class AssetBundleManagerSettings
    {
        public static readonly AssetBundleManagerSettings instance = new AssetBundleManagerSettings();

        public string builtInAssetBundlesPath
        {
            get { return Path.Combine(Application.streamingAssetsPath, "AssetBundles", AssetBundleUtility.GetActivePlatform()); }
        }
    }
}
