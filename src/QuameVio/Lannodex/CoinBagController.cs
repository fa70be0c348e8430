/*
 * Keeps coin bags in the saved placemat data: SpawnCoinBags rolls for each character without a
 * bag, and CollectCoinBag empties one bag into the inventory. Both save and then refresh the
 * scene's placemat view, if one exists with a model, so the drawn bags follow the saved state.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The coin bags of the placemat's characters: at each visit a character without one may get
    /// one (COIN_BAG_CHANCE in a hundred) of COIN_BAG_COINS coins, which a tap collects.
    /// </summary>
    public static class CoinBagController
    {
        private static LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        public static void SpawnCoinBags()
        {
            NpcPlacematData[] npcs = SaveService.playerData.placematPositions.npcs;
            for (int i = 0; i < npcs.Length; i++)
            {
                // A bag already there is never rolled over, so its coins stay, and only MIVILIN
                // types roll. With a chance of 30, Random.Range(0, 100) gives 0..99, so 30 of 100
                // values win.
                if (!npcs[i].HasCoinBag && MivilinDatabase.Instance.GetNpcType(npcs[i].npcId) == NpcType.MIVILIN &&
                    Random.Range(0, 100) < GameConstants.GetInt("COIN_BAG_CHANCE"))
                {
                    npcs[i].HasCoinBag = true;
                    npcs[i].CoinsInBag = GameConstants.GetInt("COIN_BAG_COINS");
                }
            }
            SaveService.Save();
            RefreshPlacemat();
        }

        public static void CollectCoinBag(string uniqueNpcId)
        {
            NpcPlacematData[] npcs = SaveService.playerData.placematPositions.npcs;
            // Only a character that still has a bag matches, so a repeated tap or an unknown id
            // returns without adding coins or saving.
            int i = System.Array.FindIndex(npcs, n => n.uniqueNpcId == uniqueNpcId && n.HasCoinBag);
            if (i < 0)
            {
                return;
            }
            // The coin count is read before the bag is cleared, and the bag is emptied before the
            // coins are added.
            int coins = npcs[i].CoinsInBag;
            npcs[i].HasCoinBag = false;
            npcs[i].CoinsInBag = 0;
            MivilinInventory.AddCoins(coins, CoinEffector.OTHER);
            SaveService.Save(true);
            RefreshPlacemat();
        }

        private static void RefreshPlacemat()
        {
            PlacematViewModel placemat = Object.FindObjectOfType<PlacematViewModel>();
            if (placemat != null && placemat.Model != null)
            {
                placemat.Refresh();
            }
        }
    }
}
