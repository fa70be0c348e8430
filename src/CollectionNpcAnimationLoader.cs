/*
 * Creates character instances for the collection screen and hands each one to a callback once it
 * is built. The work runs as a coroutine on the MonoBehaviour given at construction. When the
 * model data does not use a prefab, a shell prefab from Resources gets a Spine skeleton from
 * LannodexSpineBuilder, an animator controller chosen by gender, and a texture from the built-in
 * mivilin-textures bundle. When it does use a prefab, a generic shell gets a model prefab from an
 * asset bundle, chosen by NPC type and, for decorations, by unlock location. Failures found once
 * the callback is known end with the callback getting null.
 */
using System.Collections;
using System.IO;
using QuameVio;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;

/// <summary>
/// Builds collection characters either from a Spine skeleton with a texture from the bundled
/// mivilin-textures bundle, or from a prefab held in an asset bundle.
/// </summary>
public class CollectionNpcAnimationLoader
{
    /// <summary>
    /// The mivilin and local decoration bundles are read from the built-in bundles path. The CDN
    /// name gets the active platform appended and is resolved through the download manager's local
    /// path.
    /// </summary>
    public const string MivilinTexturesBundleName = "mivilin-textures";
    public const string LocalDecorationsPrefabsBundleName = "local-collection-object-prefab-models";
    public const string CDNDecorationsPrefabsBundleName = "cdn-collection-object-prefab-models";

    /// <summary>
    /// Coroutines run on this behaviour, so deactivating its GameObject or destroying it stops
    /// loads in progress, and their callbacks are then never called.
    /// </summary>
    private readonly MonoBehaviour coroutineRunner;

    /// <summary>
    /// A null runner is only logged here; GetAnimInstance later answers every request with null.
    /// </summary>
    public CollectionNpcAnimationLoader(MonoBehaviour parentCoroutineRunner)
    {
        if (parentCoroutineRunner == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null parentCoroutineRunner");
        }

        this.coroutineRunner = parentCoroutineRunner;
    }

    /// <summary>
    /// The checks run before the coroutine starts, so a missing runner or id reaches the callback
    /// as null within this same call. A null callback is only logged, because there is nothing to
    /// report to.
    /// </summary>
    public void GetAnimInstance(string npcId, ModelData modelData, System.Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
    {
        if (loadedCallback == null)
        {
            LogIt.Error("CollecitonNpcAnimationLoader", "null loadedCallback");
            return;
        }

        if (this.coroutineRunner == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null coroutineRunner");
            loadedCallback(null);
            return;
        }

        if (string.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcAnimationLoader", "null or empty npcId");
            loadedCallback(null);
            return;
        }

        this.coroutineRunner.StartCoroutine(LoadInstantiatedNpcAnim(npcId, modelData, loadedCallback, parent));
    }

    /// <summary>
    /// Hands this loader, the id and the model data to an AnimationResourceRequest, for callers
    /// that want a request object rather than passing a callback.
    /// </summary>
    public AnimationResourceRequest GetAnimInstanceAsync(string npcId, ModelData modelData)
    {
        return new AnimationResourceRequest(this, npcId, modelData);
    }

    public AnimationResourceRequest GetAnimInstanceAsync(string npcId, ModelData modelData, Transform parent)
    {
        return new AnimationResourceRequest(this, npcId, modelData, parent);
    }

    private IEnumerator LoadInstantiatedNpcAnim(string npcId, ModelData modelData, System.Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
    {
        // Base cases, fail fast
        if (loadedCallback == null)
        {
            LogIt.Error("CollectionNpcAnimationLoader", "LoadNpcAnimRoutine got a null loadedCallback");
            yield break;
        }

        if (string.IsNullOrEmpty(npcId))
        {
            LogIt.Error("CollectionNpcAnimationLoader", "LoadNpcAnimRoutine got a null or empty npcId");
            loadedCallback(null);
            yield break;
        }

        // In the Spine path, animatorPath stays empty for a gender other than MALE or FEMALE. Such
        // a character is still built, but gets no animator controller and only an error is logged.
        if (modelData.usePrefab==false)
        { 
            string animatorPath = string.Empty;

            if (modelData.gender == NpcGender.MALE)
            {
                animatorPath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.AnimatorFilePath;
            }
            else if (modelData.gender == NpcGender.FEMALE)
            {
                animatorPath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.AnimatorFilePath;
            }
            // The texture bundle is loaded from file on each call, and the texture is looked up by
            // the Spine data's atlas name.
            string assetBundlePath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath, MivilinTexturesBundleName);
            AssetBundleManager assetBundle = AssetBundleManager.LoadFromFile(assetBundlePath);
            Texture2D npcTexture = null;
            if (assetBundle != null)
            {
                npcTexture = assetBundle.LoadAsset<Texture2D>(modelData.spineAnimationData.textureAtlasName);
            }
            else
            {
                LogIt.Error(this, "Could not load asset bundle :" + MivilinTexturesBundleName + "for npc:" + npcId);
            }
            // Without the texture nothing is instantiated, and the callback gets null.
            if (npcTexture != null)
            {
                // The shell loads asynchronously, and the coroutine resumes once Resources has
                // finished.
                ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcAnimController>("SpineFiles/CollectionMivilinAssetBundlePrefab");
                yield return loadAnimRequest;

                CollectNpcAnimController loadedPrefab = (loadAnimRequest.asset as CollectNpcAnimController);
                if (loadedPrefab == null)
                {
                    LogIt.Error("CollectionNpcAnimationLoader", "null loadedPrefab");
                    loadedCallback(null);
                    yield break;
                }

                CollectNpcAnimController animInstance = null;
                // In both cases localPosition is reset to zero next. That puts the shell on the
                // parent's origin, or on the world origin for an instance at the scene root.
                if (parent == null)
                {
                    animInstance = GameObject.Instantiate(loadedPrefab);
                }
                else
                {
                    animInstance = GameObject.Instantiate(loadedPrefab, parent);
                }

                if (animInstance == null)
                {
                    LogIt.Error("CollectionNpcAnimationLoader", "null animInstance for npcid:" + npcId);
                    loadedCallback(null);
                    yield break;
                }

                animInstance.transform.localPosition = Vector3.zero;

                Spine.Unity.SkeletonAnimator tempSkeletonAnimator = null;
                Spine.Unity.SkeletonDataAsset tempSkeletonDataAsset = null;
                // Polls the spine builder once per frame and does not continue until it returns
                // skeleton data for this id; the loop sets no limit on how many frames it waits.
                while (tempSkeletonDataAsset == null)
                {
                    tempSkeletonDataAsset = LannodexSpineBuilder.Instance.GetSkeletonData(npcId);
                    yield return null;
                }
                tempSkeletonAnimator = LannodexSpineBuilder.Instance.CreateInstance(tempSkeletonDataAsset);

                if (tempSkeletonAnimator != null)
                {
                    tempSkeletonAnimator.initialSkinName = modelData.spineAnimationData.skinName;

                    // Without ArtRoot the skeleton is not reparented, scaled or positioned here.
                    if (animInstance.ArtRoot != null)
                    {
                        tempSkeletonAnimator.transform.SetParent(animInstance.ArtRoot);
                        // A modelScale of 0 is treated as unset and gives scale 1, while 1.5
                        // scales the skeleton by 1.5 on every axis.
                        if (modelData.spineAnimationData.modelScale == 0)
                        {
                            tempSkeletonAnimator.transform.localScale = Vector3.one;
                        }
                        else
                        {
                            tempSkeletonAnimator.transform.localScale = Vector3.one * modelData.spineAnimationData.modelScale;
                        }
                        tempSkeletonAnimator.transform.localPosition = Vector3.zero;
                        
                    }
                    // One end-of-frame wait falls between placing the skeleton and attaching its
                    // controller and initializing it.
                    yield return new WaitForEndOfFrame();

                    RuntimeAnimatorController tempRuntimeAnimatorController = null;
                    if (!string.IsNullOrEmpty(animatorPath))
                    {
                        tempRuntimeAnimatorController = Resources.Load(animatorPath, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
                    }

                    // A missing controller is logged, but the instance is still initialized and
                    // passed to the callback.
                    if (tempRuntimeAnimatorController != null)
                    {
                        animInstance.SetSkeletonAnimator(tempSkeletonAnimator, tempRuntimeAnimatorController);
                    }
                    else
                    {
                        LogIt.Error(this, "Runtime animation controller not found for npc id:" + npcId);
                    }
                    // Runs after initialSkinName was set, so the skin from the model data is the
                    // one the skeleton starts with.
                    tempSkeletonAnimator.Initialize(true);

                    MeshRenderer spineRenderer = tempSkeletonAnimator.GetComponent<MeshRenderer>();
                    if (spineRenderer != null)
                    {
                        spineRenderer.sortingLayerName = "Default";

                        // Puts the bundle texture on one material only: the first non-null one
                        // that has no main texture, or whose main texture has the same name as the
                        // bundle's. These are shared materials, so the change also shows on every
                        // other renderer that uses that material.
                        Material[] sharedMaterials = spineRenderer.sharedMaterials;
                        if (sharedMaterials != null && sharedMaterials.Length > 0)
                        {
                            for (int i = 0; i < sharedMaterials.Length; i++)
                            {
                                if (sharedMaterials[i] == null)
                                {
                                    continue;
                                }

                                if (sharedMaterials[i].mainTexture == null)
                                {
                                    sharedMaterials[i].mainTexture = npcTexture;
                                    break;
                                }

                                if (sharedMaterials[i].mainTexture.name == npcTexture.name)
                                {
                                    sharedMaterials[i].mainTexture = npcTexture;
                                    break;
                                }
                            }
                        }
                    }

                    loadedCallback(animInstance);
                }
                else
                {
                    // Without a skeleton the instance is dropped and the caller gets null.
                    GameObject.Destroy(animInstance.gameObject);
                    loadedCallback(null);
                }
            }
            else
            {
                LogIt.Error(this, "Could not load texture :" + modelData.spineAnimationData.textureAtlasName + "for npc id :" + npcId);
                loadedCallback(null);
            }
            yield break;
        }


        if (modelData.usePrefab==true)
        {
            // The shell prefab is instantiated before the bundle path is known, so it is destroyed
            // again when the bundle or the decoration's data cannot be had.
            CollectNpcAnimController mainPrefab = Resources.Load<CollectNpcAnimController>("CollectionAnims/CollectionGenericNpcPrefab");
            CollectNpcAnimController animInstance = GameObject.Instantiate(mainPrefab, parent);
            string assetBundlePath = string.Empty;
            NpcType tempNpcType = MivilinDatabase.Instance.GetNpcType(npcId);
            // Decorations unlocked in DEFAULTLOCATION or "winterLocation" use the local bundle.
            // Others use the platform's CDN bundle, e.g. "cdn-collection-object-prefab-models."
            // plus the platform, from the download path. A decoration without data, or a type that
            // is neither DECORATION nor MIVILIN, leaves the path empty; then the shell is
            // destroyed and the callback gets null.
            if (tempNpcType == NpcType.DECORATION)
            {
                DecorationData tempDecorationData;
                if (MivilinDatabase.Instance.TryGetDecorationData(npcId, out tempDecorationData))
                {
                    if(tempDecorationData.npcUnlockLocation==CollectionLocationDatabase.DEFAULTLOCATION || tempDecorationData.npcUnlockLocation == "winterLocation")
                    {
                        assetBundlePath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath, LocalDecorationsPrefabsBundleName);
                    }
                    else
                    {
                        string activePlatform = AssetBundleUtility.GetActivePlatform();
                        string bundleName = CDNDecorationsPrefabsBundleName + "." + activePlatform;
                        assetBundlePath = QuameVio.ServerService.DownloadManager.Instance.GenerateLocalPath(bundleName);
                    }
                }
            }
            else if (tempNpcType == NpcType.MIVILIN)
            {
                // Lannodex that use prefabs always load from the bundle bundled with the app.
                assetBundlePath = Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath, LocalDecorationsPrefabsBundleName);
            }
            if (!string.IsNullOrEmpty(assetBundlePath))
            {
                AssetBundleManager assetBundle = AssetBundleManager.LoadFromFile(assetBundlePath);
                if (assetBundle == null)
                {
                    GameObject.Destroy(animInstance.gameObject);
                    loadedCallback(null);
                    yield break;
                }
                GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(modelData.prefabName);
                // The model sits at zero position and unit scale under ArtScalerRoot. Its first
                // NonDrawingGraphic found by GetComponentInChildren becomes the shell's click
                // target.
                GameObject modelInstance = GameObject.Instantiate<GameObject>(modelPrefab, animInstance.ArtScalerRoot);
                modelInstance.transform.localPosition = Vector3.zero;
                modelInstance.transform.localScale = Vector3.one;
                animInstance.clickTarget = modelInstance.GetComponentInChildren<NonDrawingGraphic>();
                // The character stays fully transparent until the end of the frame it was
                // assembled in. It is shown at full alpha just before the callback receives it.
                animInstance.SetAlpha(0.0f);
                animInstance.transform.localScale = Vector3.one;
                animInstance.SetSortingLayer("Default");
                animInstance.SetSortingOrder(1);
                yield return new WaitForEndOfFrame();
                animInstance.SetAlpha(1.0f);

                loadedCallback(animInstance);

                yield break;
            }            
            // Reached when no bundle path was found; the shell is dropped, and the final line
            // passes null.
            GameObject.Destroy(animInstance.gameObject);
        }

        // All base cases failed
        loadedCallback(null);
    }
}
