/*
 * Builds Spine skeletons at runtime from atlas text, skeleton data and textures, and caches the
 * resulting skeleton data per NPC id. Callers can fetch that data later and spawn more animators
 * from it. The single-NPC path creates and caches data and returns a new animator. The multi-NPC
 * path shares one skeleton data asset among many ids and spawns nothing. The cache is emptied when
 * a scene unloads.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio
{

namespace Lannodex
{

public class LannodexSpineBuilder : MonoBehaviour
{
	/// <summary>
	/// Overwritten by each instance that runs Awake, so it points at the most recent one.
	/// </summary>
	private static LannodexSpineBuilder m_instance;

	[System.Obsolete("WARNING: Not a singleton! Please pass a reference instead.")]
	public static LannodexSpineBuilder Instance
	{
		get
		{
			return m_instance;
		}
	}

	private System.Collections.Generic.Dictionary<string, SkeletonDataAsset> m_cachedSkeletonDataAsset = new System.Collections.Generic.Dictionary<string, SkeletonDataAsset>();

	private void Awake()
	{
		LogIt.Garth(this, "LannodexSpineBuilder.Awake " + GetHashCode());
		m_instance = this;

		// Removing before adding keeps the handler from being registered twice on the same
		// instance.
		SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
		SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
	}

	private void SceneManagerOnSceneUnloaded(Scene scene)
	{
		LogIt.Garth(this, "LannodexSpineBuilder.SceneManagerOnSceneUnloaded " + GetHashCode());
		// The handler removes itself, so only the first scene unload after Awake clears the cache;
		// later unloads leave it alone until Awake runs again.
		SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
		ClearCachedData();
	}

	public SkeletonAnimator CreateInstance(string npcId, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
	{
		Shader shader = Shader.Find("Spine/Skeleton");
		Material material = new Material(shader);
		material.renderQueue = 3000;
		material.SetFloat("_Cutoff", 0.1f);
		material.mainTexture = Texture2D.blackTexture;

		AtlasAsset atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures, material, true);
		SkeletonDataAsset dataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlasAsset, true, 0.01f);
		SkeletonAnimator skeletonAnimator = SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(dataAsset);
		// An existing entry for the same id is replaced with the new data asset.
		m_cachedSkeletonDataAsset[npcId] = dataAsset;
		return skeletonAnimator;
	}

	public void CreateSkeletonDataForMultipleNpcs(List<string> npcIds, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
	{
		if (npcIds.Count <= 0)
		{
			return;
		}

		Shader shader = Shader.Find("Spine/Special/SkeletonGhost");
		Material baseMaterial = new Material(shader);
		baseMaterial.renderQueue = 3000;
		baseMaterial.SetFloat("_Cutoff", 0.1f);
		baseMaterial.mainTexture = Texture2D.blackTexture;
		// One copy of the base material per texture, in the same order as the textures array, each
		// carrying its own texture.
		Material[] spineMaterials = new Material[textures.Length];
		for (int i = 0; i < textures.Length; i++)
		{
			spineMaterials[i] = new Material(baseMaterial);
			spineMaterials[i].mainTexture = textures[i];
		}

		AtlasAsset atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, spineMaterials, true);
		SkeletonDataAsset dataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlasAsset, true, 0.01f);
		// Every id points at the same shared data asset; nothing is spawned here, so callers use
		// GetSkeletonData and the CreateInstance overload that takes a data asset.
		for (int i = 0; i < npcIds.Count; i++)
		{
			m_cachedSkeletonDataAsset[npcIds[i]] = dataAsset;
		}
	}

	/// <summary>
	/// Returns null when the id was never cached or the cache was cleared by a scene unload.
	/// </summary>
	public SkeletonDataAsset GetSkeletonData(string npcId)
	{
		if (m_cachedSkeletonDataAsset.ContainsKey(npcId))
		{
			return m_cachedSkeletonDataAsset[npcId];
		}

		return null;
	}

	public SkeletonAnimator CreateInstance(SkeletonDataAsset _skeletonDataAsset)
	{
		return SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(_skeletonDataAsset);
	}

	private void ClearCachedData()
	{
		if (m_cachedSkeletonDataAsset != null)
		{
			m_cachedSkeletonDataAsset.Clear();
		}
		else
		{
			m_cachedSkeletonDataAsset = new Dictionary<string, SkeletonDataAsset>();
		}
	}
}
}
}
