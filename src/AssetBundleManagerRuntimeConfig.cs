/*
 * At load time, low-end devices prefer "sd" asset bundle variants and others prefer "hd", with
 * "sd" as the fallback.
 */
using UnityEngine;
using QuameVio;


public class AssetBundleManagerRuntimeConfig
{
    [RuntimeInitializeOnLoadMethod]
    private static void SetAssetBundleManagerRuntimeConfig()
    {
        AssetBundleManager.preferredVariant = QualitySettingsManager.IsLowEndDevice ? "sd" : "hd";
        AssetBundleManager.fallbackVariant = "sd";
    }
}
