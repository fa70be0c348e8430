/*
 * Picks chest rewards and applies rewards to the player's inventory. Regular chests (wood through
 * rainbow) draw a weighted random entry from the reward database, filtered by pool and player
 * level, and fall back to fixed rewards when nothing qualifies. Hefty chests build random booster
 * bundles plus hours of unlimited hearts. Other methods map a streak day or challenge rank to a
 * chest type and summarize what a chest can contain. rewardDatabase and heartService must be
 * assigned before use, and the drawing and summary methods share the scratch list options.
 */
using UnityEngine;
using System.Collections.Generic;

public static class RewardSystem
{
	/// <summary>
	/// Compared against each reward's pool field; GetPoolForChestType only returns the first five,
	/// since hefty chests build their rewards without a pool.
	/// </summary>
	public const int woodChestPoolNumber = 0;
	public const int silverChestPoolNumber = 1;
	public const int goldChestPoolNumber = 2;
	public const int jeweledChestPoolNumber = 3;
	public const int rainbowChestPoolNumber = 4;
	public const int hefty1ChestPoolNumber = 5;
	public const int hefty2ChestPoolNumber = 6;
	public const int hefty3ChestPoolNumber = 7;

	/// <summary>
	/// Read on every pool lookup and never assigned here, so it has to be set before any
	/// regular-chest draw or summary.
	/// </summary>
	public static RewardDatabase rewardDatabase;
	/// <summary>
	/// Receives unlimited-hearts and extra-heart grants from UpdateInventory.
	/// </summary>
	public static QuameVio.ExampleProject.HeartService heartService;

	private static QuameVio.Lannodex.LannodexSaveService saveService
	{
		get
		{
			return QuameVio.Lannodex.LannodexSaveService.Instance;
		}
	}

	/// <summary>
	/// Scratch list reused by each draw and summary call; those callers clear and refill it first,
	/// so its contents only hold within one call.
	/// </summary>
	private static List<RewardData> options = new List<RewardData>();
	/// <summary>
	/// Scratch table of booster counts for the hefty bundle being built; cleared at the start of
	/// each build.
	/// </summary>
	private static System.Collections.Generic.Dictionary<BoosterType, int> s_heftyRewardsTable = new System.Collections.Generic.Dictionary<BoosterType, int>(10);

	/// <summary>
	/// Returns a rolled RewardData built from one entry, chosen by weight from the pool's entries
	/// the player level allows, or null when none remain. A single remaining entry is taken without
	/// a raffle.
	/// </summary>
	private static RewardData GetWeightedRandomRewardFromPool(int highestLevel, int pool)
	{
		options.Clear();
		options.AddRange(rewardDatabase.currentVersionData.rewards);

		// The filter's level argument is one above the highest level reached, so rewards that need
		// the next unplayed level still qualify; the highest possible level stays as it is.
		GetRefinedRewards(highestLevel < int.MaxValue ? highestLevel + 1 : highestLevel, pool);

		Raffle<RewardData> rewardRaffle = new Raffle<RewardData>();
		for (int i = 0; i < options.Count; i++)
		{
			rewardRaffle.SetWeight(options[i], options[i].weight);
		}

		if (options.Count == 0)
		{
			return null;
		}
		RewardData winner = options[0];
		if (options.Count > 1)
		{
			winner = rewardRaffle.PickWinner();
		}

		if (winner == null)
			return null;

		// Roll is applied to the new RewardData built from the winner, not to the database entry
		// held in options.
		winner = new RewardData(winner);
		winner.Roll();
		return winner;
	}

	/// <summary>
	/// The seven booster types a hefty chest can hand out; each pick chooses one with equal chance.
	/// </summary>
	private static BoosterType[] s_boosterTypePool = new BoosterType[] { BoosterType.StarShower, BoosterType.SuperFill,
		BoosterType.MoreBubbles, BoosterType.RainbowBubble,
		BoosterType.HorizontalZap, BoosterType.VerticalZap, BoosterType.ColorClear };



	/// <summary>
	/// Maps a streak day onto a seven-day cycle: days 1–4 wood, 5–6 silver, 7 gold. Day 9 becomes 8
	/// % 7 = 1, then 2, so wood; day 14 becomes 13 % 7 = 6, then 7, so gold. Day 0 becomes -1 % 7 =
	/// -1 (C# keeps the dividend's sign), then 0, which matches no case, so the error is logged and
	/// None returned.
	/// </summary>
	public static ChestType GetBoxTypeForDay(int streakDay)
	{
		streakDay--;
		streakDay %= 7;
		streakDay++;

		switch (streakDay)
		{
			case 1:
			case 2:
			case 3:
			case 4:
				return ChestType.Wood;
			case 5:
			case 6:
				return ChestType.Silver;
			case 7:
				return ChestType.Gold;
		}
		LogIt.Error(
			"DailyGiveCalculator",
			"GetBoxTypeForDay(" + streakDay + ") got a bad streak");
		return ChestType.None;
	}

	/// <summary>
	/// Gets the reward based on the given chest type.
	/// </summary>
	/// <returns>The reward</returns>
	/// <param name="chestType">The chest type.</param>
	public static RewardData GetRewardForChestType(int highestLevel, ChestType chestType)
	{
		// Hefty chests ignore highestLevel and the database; the other types draw from their pool
		// and fall back to the fixed default when the draw finds nothing.
		RewardData reward = null;

		if (chestType == ChestType.Hefty3)
		{
			// Hefty3 gives 5 random boosters and 6 hours of unlimited hearts, Hefty2 6 and 12,
			// Hefty1 7 and 24; GetPossibleRewardsForChestType repeats these numbers, so change
			// both together.
			reward = GetRewardForHeftyChest(5, 6);
		}
		else if (chestType == ChestType.Hefty2)
		{
			reward = GetRewardForHeftyChest(6, 12);
		}
		else if (chestType == ChestType.Hefty1)
		{
			reward = GetRewardForHeftyChest(7, 24);
		}
		else
		{
			var pool = GetPoolForChestType(chestType);
			reward = GetWeightedRandomRewardFromPool(highestLevel, pool);
			if (reward == null)
			{
				reward = GetDefaultRewardForChestType(chestType);
			}
		}

		// Every result, from any branch, is wrapped in a new RewardData and rolled once more
		// before it is returned.
		reward = new RewardData(reward);
		reward.Roll();
		return reward;
	}

	/// <summary>
	/// Builds a bundle of randomBoosterCount single picks from the booster pool, merging repeats
	/// into counts. Picks StarShower, ColorClear, StarShower, SuperFill, StarShower give StarShower
	/// 3, ColorClear 1, SuperFill 1.
	/// </summary>
	private static RewardData GetRewardForHeftyChest(int randomBoosterCount, int unlimitedHeartsHours)
	{
		s_heftyRewardsTable.Clear();
		for (var i = 0; i < randomBoosterCount; i++)
		{
			// Random.Range with ints excludes the upper bound, so the index stays within 0..6.
			var boosterTypeIndex = UnityEngine.Random.Range(0, s_boosterTypePool.Length);
			var randBooster = s_boosterTypePool[boosterTypeIndex];
			if (s_heftyRewardsTable.ContainsKey(randBooster))
			{
				s_heftyRewardsTable[randBooster] += 1;
			}
			else
			{
				s_heftyRewardsTable.Add(randBooster, 1);
			}
		}

		// UnlimitedHearts is not in the booster pool, so this Add cannot collide with a key picked
		// above; its value is read as hours by UpdateInventory.
		s_heftyRewardsTable.Add(BoosterType.UnlimitedHearts, unlimitedHeartsHours);

		var result = new RewardData();
		result.boosters = new List<BoosterTouple>(s_heftyRewardsTable.Count);
		foreach (var kvp in s_heftyRewardsTable)
		{
			result.boosters.Add(new BoosterTouple(kvp.Key, kvp.Value, null));
		}
		return result;
	}

	/// <summary>
	/// Coin ranges rise with chest tier and do not overlap; any type without a branch here, such as
	/// None or a hefty type, gets a single coin.
	/// </summary>
	private static RewardData GetDefaultRewardForChestType(ChestType chestType)
	{
		RewardData data = new RewardData();
		if (chestType == ChestType.Wood)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 25;
			booster.maxQuantity = 50;
			data.boosters.Add(booster);
		}
		else if (chestType == ChestType.Silver)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 51;
			booster.maxQuantity = 100;
			data.boosters.Add(booster);
		}
		else if (chestType == ChestType.Gold)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 101;
			booster.maxQuantity = 200;
			data.boosters.Add(booster);
		}
		else if (chestType == ChestType.Jeweled)
		{
			BoosterTouple star = new BoosterTouple();
			star.booster = BoosterType.StarShower;
			star.quantity = 3;
			data.boosters.Add(star);

			BoosterTouple hearts = new BoosterTouple();
			hearts.booster = BoosterType.UnlimitedHearts;
			hearts.quantity = 1;
			data.boosters.Add(hearts);
		}
		else if (chestType == ChestType.Rainbow)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = false;
			booster.quantity = 100;
			data.boosters.Add(booster);
		}
		else
		{
			BoosterTouple singleCoins = new BoosterTouple();
			singleCoins.booster = BoosterType.CoinsSingle;
			singleCoins.quantity = 1;
			data.boosters.Add(singleCoins);
		}
		data.Roll();
		return data;
	}

	/// <summary>
	/// Get the pool for the chest type.
	/// </summary>
	/// <returns>The pool for chest type.</returns>
	/// <param name="chestType">Chest type.</param>
	private static int GetPoolForChestType(ChestType chestType)
	{
		// Types without a pool, including None and the hefty types, get -1.
		// RemoveRewardsOutsidePool then drops every entry unless one is stored with pool -1, which
		// sends callers to the default reward.
		switch (chestType)
		{
			case ChestType.Wood:
				return woodChestPoolNumber;
			case ChestType.Silver:
				return silverChestPoolNumber;
			case ChestType.Gold:
				return goldChestPoolNumber;
			case ChestType.Jeweled:
				return jeweledChestPoolNumber;
			case ChestType.Rainbow:
				return rainbowChestPoolNumber;
		}
		return -1;
	}

	/// <summary>
	/// Summarizes the range a chest can give: hefty chests return their fixed numbers, and other
	/// types scan every entry in their pool.
	/// </summary>
	public static PossibleRewards GetPossibleRewardsForChestType(ChestType chestType)
	{
		PossibleRewards possibleRewards = new PossibleRewards();

		if (chestType == ChestType.Hefty3)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 5;
			possibleRewards.maxAnyBooster = 5;
			possibleRewards.minUnlimitedHearts = 6;
			possibleRewards.maxUnlimitedHearts = 6;
			possibleRewards.hasNpc = false;
		}
		else if (chestType == ChestType.Hefty2)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 6;
			possibleRewards.maxAnyBooster = 6;
			possibleRewards.minUnlimitedHearts = 12;
			possibleRewards.maxUnlimitedHearts = 12;
			possibleRewards.hasNpc = false;
		}
		else if (chestType == ChestType.Hefty1)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 7;
			possibleRewards.maxAnyBooster = 7;
			possibleRewards.minUnlimitedHearts = 24;
			possibleRewards.maxUnlimitedHearts = 24;
			possibleRewards.hasNpc = false;
		}
		else
		{

			// Min values start at int.MaxValue and max values at int.MinValue, so the first entry
			// sets them; the has flags turn a category that never appears into zeros instead.
			bool rewardHasCoins = false;
			int minCoins = int.MaxValue;
			int maxCoins = int.MinValue;
			bool rewardHasBoosters = false;
			int minAnyBooster = int.MaxValue;
			int maxAnyBooster = int.MinValue;
			bool rewardHasUnlimitedHeart = false;
			int minUnlimitedHearts = int.MaxValue;
			int maxUnlimitedHearts = int.MinValue;

			options.Clear();
			options.AddRange(rewardDatabase.currentVersionData.rewards);
			int pool = GetPoolForChestType(chestType);
			// Only the pool filter is applied here, not the level filter, so the summary can
			// include entries the player could not yet draw.
			RemoveRewardsOutsidePool(pool);

			// An empty pool is summarized from the same default reward the draw falls back to.
			if (options.Count <= 0)
			{
				options.Add(GetDefaultRewardForChestType(chestType));
			}

			foreach (RewardData data in options)
			{
				// Boosters other than coins, hearts and NPC unlocks are summed within one entry,
				// then min and max are taken across entries. An entry with StarShower 2 plus
				// MoreBubbles 1–3 sums to 3–5, and a coins-only entry sums to 0–0, so the summary
				// shows 0 to 5.
				int boostersMinQuantity = 0;
				int boostersMaxQuantity = 0;
				foreach (BoosterTouple booster in data.boosters)
				{
					switch (booster.booster)
					{
						case BoosterType.CoinsSingle:
							rewardHasCoins = true;
							if (booster.isQuantityRandom)
							{
								minCoins = Mathf.Min(minCoins, booster.minQuantity);
								maxCoins = Mathf.Max(maxCoins, booster.maxQuantity);
							}
							else
							{
								minCoins = Mathf.Min(minCoins, booster.quantity);
								maxCoins = Mathf.Max(maxCoins, booster.quantity);
							}
							break;

						case BoosterType.UnlimitedHearts:
							rewardHasUnlimitedHeart = true;
							if (booster.isQuantityRandom)
							{
								minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, booster.minQuantity);
								maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, booster.maxQuantity);
							}
							else
							{
								minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, booster.quantity);
								maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, booster.quantity);
							}
							break;
						// NPC unlocks are not counted; hasNpc comes from the chest type alone.
						case BoosterType.NPCUnlock:
							break;

						default:
							rewardHasBoosters = true;
							if (booster.isQuantityRandom)
							{
								boostersMinQuantity += booster.minQuantity;
								boostersMaxQuantity += booster.maxQuantity;
							}
							else
							{
								boostersMinQuantity += booster.quantity;
								boostersMaxQuantity += booster.quantity;
							}
							break;
					}
				}

				// Runs for every entry, so one entry without boosters pulls minAnyBooster down to
				// 0.
				minAnyBooster = Mathf.Min(minAnyBooster, boostersMinQuantity);
				maxAnyBooster = Mathf.Max(maxAnyBooster, boostersMaxQuantity);
			}


			possibleRewards.minCoins = rewardHasCoins ? minCoins : 0;
			possibleRewards.maxCoins = rewardHasCoins ? maxCoins : 0;
			possibleRewards.minAnyBooster = rewardHasBoosters ? minAnyBooster : 0;
			possibleRewards.maxAnyBooster = rewardHasBoosters ? maxAnyBooster : 0;
			possibleRewards.minUnlimitedHearts = rewardHasUnlimitedHeart ? minUnlimitedHearts : 0;
			possibleRewards.maxUnlimitedHearts = rewardHasUnlimitedHeart ? maxUnlimitedHearts : 0;
			possibleRewards.hasNpc = chestType == ChestType.Rainbow;
		}

		return possibleRewards;
	}

	/// <summary>
	/// Applies each booster in list order through UpdateInventory; nothing here saves, so callers
	/// save afterwards, as RewardedAdFreeCoins does.
	/// </summary>
	public static void UpdateRewardDataInInventory(RewardData data, RewardSequenceType rewardSequenceType)
	{
		for (int boosterNdx = 0; boosterNdx < data.boosters.Count; boosterNdx++)
		{
			var booster = data.boosters[boosterNdx];
			UpdateInventory(booster, rewardSequenceType);
		}
	}

	/// <summary>
	/// Routes one reward by type. Coins go to the inventory tagged with a source chosen from the
	/// sequence type. Play boosters go into the saved booster inventory, hearts go to heartService,
	/// and NPC unlocks go into the unlocked list.
	/// </summary>
	public static void UpdateInventory(BoosterTouple reward, RewardSequenceType type)
	{
		if (reward == null)
		{
			LogIt.Error("RewardSystemService", "null reward");
			return;
		}
		switch (reward.booster)
		{
			case BoosterType.CoinsSingle:
				// Sequence types without a branch below are tagged CoinEffector.OTHER.
				if (type == RewardSequenceType.HEFTYSCHALLENGE)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.HEFTYCHALLENGE);
				}
				else if (type == RewardSequenceType.SEASONAL)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.GIFTSEASONAL);
				}
				else if (type == RewardSequenceType.DAILY_GIFT)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.DAILYGIFT);
				}
				else if (type == RewardSequenceType.PAPAQUEST)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.GIFTPAPA);
				}
				else if (type == RewardSequenceType.IAP)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.BUYCOINS);
				}
				else if (type == RewardSequenceType.VIDEO_AD)
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.VIDEO_AD);
				}
				else
				{
					QuameVio.Lannodex.MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.OTHER);
				}
				break;
			case BoosterType.MoreBubbles:
				saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, reward.GetRolledQuantity());
				break;
			case BoosterType.RainbowBubble:
				saveService.playerData.boosterInventory.Add(BoosterType.RainbowBubble, reward.GetRolledQuantity());
				break;
			case BoosterType.SuperFill:
				saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, reward.GetRolledQuantity());
				break;
			case BoosterType.UnlimitedHearts:
				// The rolled quantity is hours: 24 gives a one-day TimeSpan.
				heartService.GrantUnlimitedHeartsBooster(new System.TimeSpan(reward.GetRolledQuantity(), 0, 0)); //(RewardQuantity Hours)
				break;
			case BoosterType.ExtraHearts:
				heartService.AddExtraHeart(reward.GetRolledQuantity());
				break;
			case BoosterType.NPCUnlock:
				// Checked first so an NPC already unlocked is not added a second time.
				if (!saveService.playerData.unlockedNPCs.Contains(reward.NPCID))
				{
					saveService.playerData.unlockedNPCs.Add(reward.NPCID);
				}
				break;
			case BoosterType.None:
				LogIt.Error("RewardSystemService", "Unexpected BoosterType.None");
				break;
			case BoosterType.HorizontalZap:
				saveService.playerData.boosterInventory.Add(BoosterType.HorizontalZap, reward.GetRolledQuantity());
				break;
			case BoosterType.VerticalZap:
				saveService.playerData.boosterInventory.Add(BoosterType.VerticalZap, reward.GetRolledQuantity());
				break;
			case BoosterType.ColorClear:
				saveService.playerData.boosterInventory.Add(BoosterType.ColorClear, reward.GetRolledQuantity());
				break;
			case BoosterType.StarShower:
				saveService.playerData.boosterInventory.Add(BoosterType.StarShower, reward.GetRolledQuantity());
				break;
			// Accepted without any inventory change.
			case BoosterType.SuperFillInLevel:
				break;
			default:
				LogIt.Error("DailyGiftAction", "Did not recognize award " + reward);
				break;
		}
	}

	/// <summary>
	/// Applies the pool filter before the level filter to options.
	/// </summary>
	private static void GetRefinedRewards(int highestLevel, int pool)
	{
		options.AddRange(rewardDatabase.currentVersionData.rewards);

		RemoveRewardsOutsidePool(pool);
		RemoveRewardsAboveLevel(highestLevel);
	}

	private static void RemoveRewardsOutsidePool(int pool)
	{
		// Walks backwards so RemoveAt never shifts an unvisited item past the loop index.
		for (int i = options.Count - 1; i >= 0; i--)
		{
			if (options[i].pool != pool)
			{
				options.RemoveAt(i);
			}
		}
	}

	private static void RemoveRewardsAboveLevel(int level)
	{
		for (int i = options.Count - 1; i >= 0; i--)
		{
			// An entry whose required level equals the limit stays.
			if (options[i].GetRequiredLevel() > level)
			{
				options.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Passing int.MaxValue means the wood chest given to out-of-range ranks is drawn with no level
	/// limit.
	/// </summary>
	public static RewardData GetRewardBasedOnRankForHeftysChallenge(int rank)
	{
		RewardData reward;
		var chestType = GetChestTypeForHeftyRank(rank);
		reward = GetRewardForChestType(int.MaxValue, chestType);
		if (reward == null)
		{
			reward = GetDefaultRewardForChestType(chestType);
		}

		return reward;
	}

	/// <summary>
	/// Ranks 1–25 get the largest hefty chest, 26–50 the middle one and 51–200 the smallest; rank
	/// 0, negatives and ranks above 200 get a wood chest. Rank 30 gives Hefty2, so 6 boosters and
	/// 12 hours.
	/// </summary>
	public static ChestType GetChestTypeForHeftyRank(int rank)
	{
		ChestType chestType;
		if (rank >= 1 && rank <= 25)
		{
			chestType = ChestType.Hefty1;
		}
		else if (rank >= 26 && rank <= 50)
		{
			chestType = ChestType.Hefty2;
		}
		else if (rank >= 51 && rank <= 200)
		{
			chestType = ChestType.Hefty3;
		}
		else
		{
			chestType = ChestType.Wood;
		}
		return chestType;
	}
}

#region PossibleRewards

/// <summary>
/// Possible rewards of a reward list
/// </summary>
public struct PossibleRewards
{
	/// <summary>
	/// Lowest and highest coin amount any single entry in the pool can give; 0 for both when no
	/// entry gives coins.
	/// </summary>
	public int minCoins { get; set; }
	public int maxCoins { get; set; }
	/// <summary>
	/// Range of the per-entry total of play boosters, with coins, hearts and NPC unlocks left out.
	/// </summary>
	public int minAnyBooster { get; set; }
	public int maxAnyBooster { get; set; }
	/// <summary>
	/// Range of unlimited-hearts hours across entries; 0 for both when no entry has them.
	/// </summary>
	public int minUnlimitedHearts { get; set; }
	public int maxUnlimitedHearts { get; set; }
	/// <summary>
	/// True only for rainbow chests.
	/// </summary>
	public bool hasNpc { get; set; }

	public override string ToString()
	{
		return string.Format("[PossibleRewards: minCoins={0}, maxCoins={1}, minAnyBooster={2}, maxAnyBooster={3}, minUnlimitedHearts={4}, maxUnlimitedHearts={5}, hasNpc={6}]", minCoins, maxCoins, minAnyBooster, maxAnyBooster, minUnlimitedHearts, maxUnlimitedHearts, hasNpc);
	}
}

#endregion
