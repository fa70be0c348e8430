/*
 * Creates portrait instances from a graphic prefab in Resources and gives each one to a callback
 * from a coroutine run on the MonoBehaviour passed in. The prefab path comes from the shared
 * decoration data for decorations and from the default male mivilin data for mivilins; any other
 * type fails with null. The instance then gets a sprite from a face texture in Resources when
 * mivilin data exists for the id. It gets one from a thumbnail bundle when decoration data exists,
 * and the thumbnail wins when both are found.
 */
using System.Collections;
using System.IO;
using QuameVio;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;

/// <summary>
/// Builds still portrait instances. Lannodex get a face texture from Resources, and decorations get a
/// thumbnail from an asset bundle.
/// </summary>
public class CollectionNpcGraphicLoader
{
    /// <summary>
    /// Face textures are loaded from this Resources folder by id, as "UI/Characters/" plus the id.
    /// </summary>
    private const string NPC_UI_RESOURCE_PATH = "UI/Characters/";
    private const string LocalDecorationBundleName = "local-decoration-thumbnails";
    private const string CDNDecorationBundleName = "cdn-decoration-thumbnails";

    private readonly MonoBehaviour coroutineRunner;

    private static ResourceRequest loadingGraphicDatabaseRequest = null;

    public CollectionNpcGraphicLoader(MonoBehaviour parentCoroutineRunner)
    {
        if (parentCoroutineRunner == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null parentCoroutineRunner");
        }

        this.coroutineRunner = parentCoroutineRunner;
    }

    /// <summary>
    /// A missing runner or id is reported to the callback as null straight away. Otherwise the
    /// portrait arrives from the coroutine after its asynchronous loads have finished.
    /// </summary>
    public void GetGraphicInstance(string npcId, System.Action<CollectNpcGraphicController> loadedCallback, Transform parent = null)
    {
        if (this.coroutineRunner == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null coroutineRunner");
            loadedCallback(null);
            return;
        }

        if (string.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null or empty npcId");
            loadedCallback(null);
            return;
        }

        this.coroutineRunner.StartCoroutine(
            LoadInstantiatedNpcGraphic(
                npcId,
                loadedCallback,
                parent));
    }

    public GraphicResourceRequest GetGraphicInstanceAsync(string npcId)
    {
        return new GraphicResourceRequest(this, npcId);
    }

    public GraphicResourceRequest GetGraphicInstanceAsync(string npcId, Transform parent)
    {
        return new GraphicResourceRequest(this, npcId, parent);
    }

    private IEnumerator LoadInstantiatedNpcGraphic(
        string npcId,
        System.Action<CollectNpcGraphicController> loadedCallback,
        Transform parent = null)
    {
        // Base cases
        if (loadedCallback == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "LoadNpcAnimRoutine got a null loadedCallback");
            yield break;
        }

        if (string.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcGraphicLoader", "LoadNpcAnimRoutine got a null or empty npcId");
            loadedCallback(null);
            yield break;
        }

        string graphicResourcePath = string.Empty;

        // Decorations
        NpcType npcTypeFromId = MivilinDatabase.Instance.GetNpcType(npcId);
        if (npcTypeFromId == NpcType.DECORATION)
        {
            graphicResourcePath = MivilinDatabase.Instance.SharedDecorationData.graphicResourcePath;
        }
        else if (npcTypeFromId == NpcType.MIVILIN)
        {
            // Needed for the popup and the welcome popup
            graphicResourcePath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.graphicResourcePath;
        }
        else
        {
            LogIt.Error("CollectionNpcGraphicLoader", "Npctype is OTHER for npcId:" + npcId);
            loadedCallback(null);
            yield break;
        }

        // Reached when the shared data for the type has no resource path.
        if (string.IsNullOrEmpty(graphicResourcePath) == true)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "Could not find npcAnimData for " + npcId);
            loadedCallback(null);
            yield break;
        }

        ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcGraphicController>(graphicResourcePath);
        yield return loadAnimRequest;

        CollectNpcGraphicController loadedPrefab = (loadAnimRequest.asset as CollectNpcGraphicController);
        if (loadedPrefab == null)
        {
            LogIt.Error("CollectionNpcGraphicLoader", "null loadedPrefab : " + npcId);
            loadedCallback(null);
            yield break;
        }

        CollectNpcGraphicController graphicInstance = null;
        // Without a parent the instance goes to the scene root at the prefab's own position.
        if (parent == null)
        {
            graphicInstance = GameObject.Instantiate(loadedPrefab);
        }
        else
        {
            graphicInstance = GameObject.Instantiate(loadedPrefab, parent);
        }
        if (graphicInstance == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null animInstance");
            loadedCallback(null);
            yield break;
        }

        MivilinData tempMivilinData;

        // The texture name comes from the stored data's id rather than from npcId.
        if (MivilinDatabase.Instance.TryGetMivilinData(npcId, out tempMivilinData))
        {
            // BACK is removed from the id so that a back-facing variant uses the same face texture
            // as its base mivilin.
            string tempNpcId = tempMivilinData.id.Replace(RarityAnimationController.BACK, string.Empty);

            Sprite tempSprite = null;
            // Input texture face pictures for NPCs ..

            ResourceRequest textureRequest = Resources.LoadAsync<Texture2D>(NPC_UI_RESOURCE_PATH + tempNpcId);
            yield return textureRequest;
            Texture2D tempTexture = textureRequest.asset as Texture2D;
            if (tempTexture != null)
            {
                // The sprite covers the whole texture with its pivot at the centre. A missing
                // texture leaves whatever sprite the prefab already has.
                tempSprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
            }

            if (tempSprite != null)
            {
                graphicInstance.SetSprite(tempSprite);
            }
        }

        DecorationData tempDecorationData;
        if (MivilinDatabase.Instance.TryGetDecorationData(npcId, out tempDecorationData))
        {
            string assetBundlePath = string.Empty;
            // This uses the same local-or-CDN rule as the animation loader's prefab bundles, but
            // with the thumbnail bundles. The thumbnail is then looked up by npcId.
            if (tempDecorationData.npcUnlockLocation == CollectionLocationDatabase.DEFAULTLOCATION || tempDecorationData.npcUnlockLocation == "winterLocation")
            {
                assetBundlePath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath, LocalDecorationBundleName);
            }
            else
            {
                string activePlatform = AssetBundleUtility.GetActivePlatform();
                string bundleName = CDNDecorationBundleName + "." + activePlatform;
                assetBundlePath = QuameVio.ServerService.DownloadManager.Instance.GenerateLocalPath(bundleName);
            }
            if (!string.IsNullOrEmpty(assetBundlePath))
            {
                AssetBundleManager assetBundle = AssetBundleManager.LoadFromFile(assetBundlePath);
                if (assetBundle != null)
                {
                    Texture2D decorationSprite = assetBundle.LoadAsset<Texture2D>(npcId);
                    if (decorationSprite != null)
                    {
                        graphicInstance.SetSprite(Sprite.Create(decorationSprite, new Rect(0, 0, decorationSprite.width, decorationSprite.height), new Vector2(0.5f, 0.5f)));
                    }
                }
            }
        }

        // The instance is returned even when no sprite was found, so it shows whatever the prefab
        // holds.
        loadedCallback(graphicInstance);
        yield break;
    }
}
