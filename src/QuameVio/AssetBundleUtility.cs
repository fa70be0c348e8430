using UnityEngine;

namespace QuameVio
{
    public static class AssetBundleUtility
    {
        /// <summary>The platform folder of the bundles built for this device.</summary>
        public static string GetActivePlatform()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
        }
    }
}
