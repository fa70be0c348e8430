/*
 * Tracks the player's coin balance by recording timestamped transactions in the save service's
 * player data and reading the total back. AddCoins and RemoveCoins are static: each writes a
 * transaction, rereads the balance, raises CoinCountChanged on the inventory found in the scene,
 * and reports analytics unless the effector is SIMULATED_MPA. RemoveCoins also reports the balance
 * dropping below 1000 and requests a low-coins message the first time it falls to the threshold.
 * The coinCount property reads the same balance but returns -1 instead of throwing.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class MivilinInventory : MonoBehaviour {
        /// <summary>
        /// Returns -1 for every failure, including caught exceptions, so a negative value means the
        /// balance could not be read.
        /// </summary>
        public int coinCount {
            get {
                try {
                    if (this.gameObject == null) {
                        LogIt.Error(this, "null gameObject");
                        return -1;
                    }

                    if (saveService == null) {
                        Debug.LogError("MivilinInventory cannot find MivilinSaveService.");
                        return -1;
                    }
                    if (saveService.playerData == null) {
                        Debug.LogError("MivilinInventory got a null playerData from MivilinSaveService.");
                        return -1;
                    }

                    return saveService.playerData.GetCoins();
                } catch (Exception e) {
                    LogIt.Error(this, "Received exception " + e);
                    return -1;
                }
            }
        }

        public static int AddCoins(int amountToAdd, CoinEffector effector) {
            // A non-positive amount is only logged; the transaction is still recorded with that
            // amount.
            if (amountToAdd <= 0) {
                LogIt.Error("MivilinInventory", "AddCoins with effector " + effector + " is being used to remove coins.");
            }

            // The id joins the current UTC tick count and the effector name with a hyphen.
            string id = DateTimeOffset.UtcNow.UtcTicks + "-" + effector;
            saveService.playerData.AddCoinTransaction(id, amountToAdd);
            int newCoinCount = saveService.playerData.GetCoins();
            DispatchCoinCountChanged(newCoinCount);
            if (effector != CoinEffector.SIMULATED_MPA) {
                Sony.Analytics.Coins_Event(effector, amountToAdd, string.Empty);
            }
            return newCoinCount;
        }

        public static void DispatchCoinCountChanged(int newCoinCount) {
            // The first MivilinInventory found in the scene receives the event, looked up anew on
            // each call.
            MivilinInventory instance = UnityEngine.GameObject.FindObjectOfType<MivilinInventory>();
            if (instance.CoinCountChanged != null)
                instance.CoinCountChanged(newCoinCount);
        }

        public event Action<int> CoinCountChanged;

        public static int RemoveCoins(int amountToRemove, CoinEffector effector, string details = null) {
            int lowCoinThresh = GameConstants.GetInt("LOW_COIN_THRESHOLD");
            int prevCoinCount = saveService.playerData.GetCoins();
            string id = DateTimeOffset.UtcNow.UtcTicks + "-" + effector;
            saveService.playerData.AddCoinTransaction(id, -amountToRemove);
            int result = saveService.playerData.GetCoins();
            DispatchCoinCountChanged(result);
            if (effector != CoinEffector.SIMULATED_MPA) {
                Sony.Analytics.Coins_Event(effector, -amountToRemove, details);
            }

            // Fires only on the call that crosses the line, e.g. 1050 minus 100 gives 950.
            if (prevCoinCount >= 1000 && result < 1000) {
                Sony.Analytics.Coins_Event(CoinEffector.BELOW_1000, result, effector.ToString());
            }

            // With a threshold of 50, going from 60 to 40 requests the message; going from 40 to
            // 30 does not.
            if (saveService.playerData.GetCoins() <= lowCoinThresh && prevCoinCount > lowCoinThresh) {
                Sony.IAM.Request("iam.lowCoinsReached", null, null, null);
            }

            UserLevelStats.currencySpentSoft += amountToRemove;

            return result;
        }

        /// <summary>
        /// Logs when the singleton is missing but still returns it, so a null reaches the caller.
        /// </summary>
        static LannodexSaveService saveService {
            get {
                if (LannodexSaveService.Instance == null)
                    LogIt.Error("MivilinInventory", "null LannodexSaveService.Instance");
                return LannodexSaveService.Instance;
            }
        }
    }
}
