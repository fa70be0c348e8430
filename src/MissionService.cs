using System.Collections.Generic;
using System;
using QuameVio.Lannodex;
using UnityEngine;


/// <summary>
/// Decides which mission levels come next and which mivilin or decoration each mission level awards,
/// based on the saved progress.
/// </summary>
public class MissionService : MonoBehaviour
{
	public const string smurfetteNpcId = "Smurfette";
	public const string heftyMivilinNpcId = "HeftyMivilin";
	public const string brainyMivilinNpcId = "BrainyMivilin";
	public const string clumsyMivilinNpcId = "ClumsyMivilin";
	
	private const string beachPapaMivilinId = "BeachPapaMivilin";
	private const string winterSmurfetteId = "WinterSmurfette";
	private const string jungleHeftyMivilinId = "JungleHeftyMivilin";
	private const string theatreClumsyMivilinId = "TheatreClumsyMivilin";
	private const string moonAlienMivilinId = "MoonAlienMivilin";

	/// <summary>
	/// -1 sits below every valid level index, so Smurfette is never the fixed reward of a real
	/// level.
	/// </summary>
	private const int smurfetteUnlockLevelIndex = -1;
	private const int heftyMivilinUnlockLevelIndex = 14;
	private const int brainyMivilinUnlockLevelIndex = 29;
	private const int clumsyMivilinUnlockLevelIndex = 50;

	private LannodexSaveService m_saveService;
	private MivilinDatabase m_npcDatabase;
	private HashSet<int> m_missionLevels;

	private string m_cachedNpcReward;
	/// <summary>
	/// -2 matches no level, including Smurfette's -1, so the first call always rolls.
	/// </summary>
	private int m_rolledNpcRewardLevelIndex = -2;

	private void Start()
	{
		m_saveService = LannodexSaveService.Instance;
		m_npcDatabase = MivilinDatabase.Instance;
	}

	/// <summary>
	/// Lets callers set dependencies; Start overwrites them with the singletons if it runs
	/// afterward.
	/// </summary>
	public void Init(LannodexSaveService saveService, MivilinDatabase npcDatabase)
	{
		m_saveService = saveService;
		m_npcDatabase = npcDatabase;
	}

	public bool IsMissionLevel(int levelIndex)
	{
		return LevelMetaDatabase.IsMissionLevel(levelIndex);
	}

	public bool HasCollectedLastMissionReward()
	{
		// True once the last collected reward sits at or beyond the highest completed level.
		return m_saveService.playerData.levelIndexOfLastCollectedMissionReward >= m_saveService.playerData.highestLevelCompletedIndex;
	}

	public void SetMissionRewardCollected(int levelIndex)
	{
		m_saveService.playerData.levelIndexOfLastCollectedMissionReward = levelIndex;
	}

	public bool HasNextMission()
	{
		return GetNextMissionLevelIndex() != null;
	}

	public int? GetNextMissionLevelIndex()
	{
		List<LevelMetaData> missions = LevelMetaDatabase.GetAllLevelMetaData();
		// Scanning stops at the playable cap even when more metadata exists, so missions past the
		// cap count as absent.
		int count = MaxPlayableLevel.MaxLevelNumber;

		for(int i = 0; i < missions.Count && i < count; i++)//Added consideration for level count cut off
		{
			LevelMetaData levelMetaData = missions[i];
			// Returns the first mission above the highest completed level, which relies on the
			// metadata list being in level order.
			if(levelMetaData.isMissionLevel && levelMetaData.levelIndex > m_saveService.playerData.highestLevelCompletedIndex)
				return levelMetaData.levelIndex;
		}
		return null;
	}

	public string GetNpcRewardForMission(int levelIndex)
	{
		// Only the random roll is cached, so repeat calls for one level return the same reward
		// instead of rolling again.
		if(levelIndex == m_rolledNpcRewardLevelIndex)
			return m_cachedNpcReward;

		HashSet<string> ownedNpcs = GetOwnedNpcs();
		HashSet<string> unlockedLocations = GetUnlockedLocations();

		// Fixed unlock rewards are returned uncached and only while that mivilin is not owned; once
		// owned, that level falls through to a random roll.
		if(levelIndex == smurfetteUnlockLevelIndex && !ownedNpcs.Contains(smurfetteNpcId))
			return smurfetteNpcId;

		if(levelIndex == heftyMivilinUnlockLevelIndex && !ownedNpcs.Contains(heftyMivilinNpcId))
			return heftyMivilinNpcId;

		if(levelIndex == brainyMivilinUnlockLevelIndex && !ownedNpcs.Contains(brainyMivilinNpcId))
			return brainyMivilinNpcId;

		if(levelIndex == clumsyMivilinUnlockLevelIndex && !ownedNpcs.Contains(clumsyMivilinNpcId))
			return clumsyMivilinNpcId;

		m_rolledNpcRewardLevelIndex = levelIndex;
		m_cachedNpcReward = RollForRandomNpc(ownedNpcs, unlockedLocations);
		return m_cachedNpcReward;
	}

	private string RollForRandomNpc(HashSet<string> ownedNpcs, HashSet<string> unlockedLocations)
	{
		List<string> possibleMivilinRewards = GetPossibleMivilinRewards(ownedNpcs);
		List<string> possibleDecorationRewards = GetPossibleDecorationRewards(ownedNpcs, unlockedLocations);

		// Range(0, 3) yields 0 to 2, so with lannodex available a mivilin is picked one time in three.
		int decorationMivilinIndex = UnityEngine.Random.Range(0, 3);
		// Before highest index 9, any available mivilin is always chosen over a decoration.
		bool forceMivilinReward = m_saveService.playerData.highestLevelCompletedIndex < 9 && possibleMivilinRewards.Count > 0;
		
		if((decorationMivilinIndex == 0 && possibleMivilinRewards.Count > 0) || forceMivilinReward)
		{
			int randomMivilinIndex = UnityEngine.Random.Range(0, possibleMivilinRewards.Count);
			return possibleMivilinRewards[randomMivilinIndex];
		}
		else
		{
			// If the decoration list is also empty, Range(0, 0) returns 0 and indexing the empty
			// list throws.
			int randomDecorationIndex = UnityEngine.Random.Range(0, possibleDecorationRewards.Count);
			return possibleDecorationRewards[randomDecorationIndex];
		}
	}

	private List<string> GetPossibleMivilinRewards(HashSet<string> ownedNpcs)
	{
		List<string> possibleMivilinRewards = new List<string>();

		List<MivilinData> mivilinNpcCollection = m_npcDatabase.mivilinDataCollection;
		foreach(MivilinData mivilinData in mivilinNpcCollection)
		{
			// The four fixed unlock lannodex never appear in the random pool.
			if(mivilinData.id == smurfetteNpcId || mivilinData.id == heftyMivilinNpcId || mivilinData.id == brainyMivilinNpcId || mivilinData.id == clumsyMivilinNpcId)
				continue;
			if(!IsMivilinAllowedToBeRewarded(mivilinData.id))
				continue;
			if(!mivilinData.isRainbowChestable)
				continue;
			if(ownedNpcs.Contains(mivilinData.id))
				continue;

			possibleMivilinRewards.Add(mivilinData.id);
		}

		return possibleMivilinRewards;
	}

	public List<string> GetPossibleMivilinRewards()
	{
		return GetPossibleMivilinRewards(GetOwnedNpcs());
	}

	private List<string> GetPossibleDecorationRewards(HashSet<string> ownedNpcs, HashSet<string> unlockedLocations)
	{
		List<string> possibleDecorationRewards = new List<string>();
		
		List<DecorationData> decorationCollection = m_npcDatabase.decorationDataCollection;
		foreach(DecorationData decorationData in decorationCollection)
		{
			if(!decorationData.isRainbowChestable)
				continue;
			if(!unlockedLocations.Contains(decorationData.npcUnlockLocation))
				continue;
			if(ownedNpcs.Contains(decorationData.id))
				continue;

			possibleDecorationRewards.Add(decorationData.id);
		}

		// When every eligible decoration is owned, owned ones return to the pool, so decorations
		// can repeat.
		if(possibleDecorationRewards.Count == 0)
		{
			foreach(DecorationData decorationData in decorationCollection)
			{
				if(!decorationData.isRainbowChestable)
					continue;
				if(!unlockedLocations.Contains(decorationData.npcUnlockLocation))
					continue;

				possibleDecorationRewards.Add(decorationData.id);
			}
		}

		return possibleDecorationRewards;
	}

	public List<string> GetPossibleDecorationRewards()
	{
		return GetPossibleDecorationRewards(GetOwnedNpcs(), GetUnlockedLocations());
	}

	private HashSet<string> GetOwnedNpcs()
	{
		HashSet<string> ownedNpcs = new HashSet<string>();

		// Ownership is whatever currently stands on the placemat data; ids are added once each.
		NpcPlacematData[] placematNpcs = m_saveService.playerData.placematPositions.npcs;
		foreach(NpcPlacematData npcPlacematData in placematNpcs)
		{
			if(!ownedNpcs.Contains(npcPlacematData.npcId))
				ownedNpcs.Add(npcPlacematData.npcId);
		}
		
		return ownedNpcs;
	}

	private HashSet<string> GetUnlockedLocations()
	{
		return new HashSet<string>(m_saveService.playerData.UnlockedCollectionLocations);
	}

	private bool IsMivilinAllowedToBeRewarded(string mivilinId)
	{
		//It's only fair to explain these long if statements. We unlock more stuff as the player continues on progressing,
		//but our library  bins the npcs into the Natural, Winter, Beach, Jungle, and Theatre categories. There are just conditions
		//that say "if the index is less than X, no lannodex from environment y cannot be given to the player.
		if(m_saveService.playerData.highestLevelCompletedIndex + 1 <= 35)
		{ //The winter conditional for winter smurfette happens to be the same as the beach location, that's why they share the same number
			//If the index is less than 35
			if(mivilinId == winterSmurfetteId || mivilinId == beachPapaMivilinId || mivilinId == jungleHeftyMivilinId || mivilinId == theatreClumsyMivilinId || mivilinId == moonAlienMivilinId)
			{
				return false;
			}
		}

		if(m_saveService.playerData.highestLevelCompletedIndex + 1 <= 100)
		{
			//If the index is less than 100
			if(mivilinId == beachPapaMivilinId || mivilinId == jungleHeftyMivilinId || mivilinId == theatreClumsyMivilinId || mivilinId == moonAlienMivilinId)
			{// don't give the player papa
				return false;
			}
		}

		if(m_saveService.playerData.highestLevelCompletedIndex + 1 <= 200)
		{
			//If the index is less than 200
			if(mivilinId == jungleHeftyMivilinId || mivilinId == theatreClumsyMivilinId || mivilinId == moonAlienMivilinId)
			{
				return false;
			}
		}

		if(m_saveService.playerData.highestLevelCompletedIndex + 1 <= 300)
		{
			//If the index is less than 300
			if(mivilinId == theatreClumsyMivilinId || mivilinId == moonAlienMivilinId)
			{
				return false;
			}
		}
		if(m_saveService.playerData.highestLevelCompletedIndex + 1 <= 400)
		{
			//If the index is less than 400
			if(mivilinId == moonAlienMivilinId)
			{// don't give the player moon alien mivilin
				return false;
			}
		}

		// A mivilin tied to the location currently for sale is held back whatever the progress.
		if(m_saveService.playerData.NewLocationIdForSale == "winterLocation" && mivilinId == winterSmurfetteId)
			return false;
		if(m_saveService.playerData.NewLocationIdForSale == "beachLocation" && mivilinId == beachPapaMivilinId)
			return false;
		if(m_saveService.playerData.NewLocationIdForSale == "jungleLocation" && mivilinId == jungleHeftyMivilinId)
			return false;
		if(m_saveService.playerData.NewLocationIdForSale == "theatreLocation" && mivilinId == theatreClumsyMivilinId)
			return false;
		if(m_saveService.playerData.NewLocationIdForSale == "moonLocation" && mivilinId == moonAlienMivilinId)
			return false;

		return true;
	}
}
