/*
 * Grants the new-player coin bonus once. On enter, it looks for saved player data with no coin
 * transaction under either key. If it finds it, it records the constants' coin amount, saves,
 * sends a coin analytics event and announces the new total. The action finishes in every case.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;

namespace QuameVio
{
namespace Lannodex
{

[ActionCategory("Collection")]
public class AddNewPlayerCoinsMaybeAction : CollectionAction
{
	private const string OldNewCoinsGuid = "e474d574";
	private const string NewCoinsGuid = "NewGame";

	public override void OnEnter()
	{
		base.OnEnter();

		if (saveService != null && saveService.playerData != null)
		{
			LannodexPlayerData data = saveService.playerData;
			var transactions = data.coinTransactions;
			// Checking both keys keeps a player who got the bonus under the older key from getting
			// it again.
			bool exists = transactions.ContainsKey(OldNewCoinsGuid) || transactions.ContainsKey(NewCoinsGuid);
			if (!exists) // new players only
			{
				int newCoins = GameConstants.GetInt("NEW_USER_COINS");
				data.AddCoinTransaction(NewCoinsGuid, newCoins);
				saveService.Save(true);
				Sony.Analytics.Coins_Event(CoinEffector.NEWPLAYER, newCoins, string.Empty);
				MivilinInventory.DispatchCoinCountChanged(data.GetCoins());
			}

			Finish();
		}
		else
		{
			Finish();
		}
	}
}
}
}
