/*
 * Supplies the product list, Android key and receipt validator that BasePurchaseServiceInitializer
 * reads through these overrides. One instance is created at startup and stored in the base class's
 * Instance. The key is kept encrypted in a constant and decrypted on every read of AndroidIapKey.
 */
namespace QuameVio.Lannodex
{
	using Purchasing;
	using UnityEngine;

	public class LannodexPurchaseServiceInitializer : BasePurchaseServiceInitializer
	{
		/// <summary>
		/// Held only in encrypted form; Encryption.Decrypt produces the key passed to the base
		/// class.
		/// </summary>
		private const string EncryptedKey = "ENCRYPTED_ANDROID_IAP_KEY_PLACEHOLDER";
		/// <summary>
		/// The two application identifiers this build recognizes; any other identifier still gets
		/// the same key, after an error log.
		/// </summary>
		private const string LannodexBubbleStoryBundleId = "com.telbetra.smurfslostvillage";
		private const string LannodexBubbleStoryQuameVioBundleId = "com.tictocgames.lannodex";

		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			// A second run only logs; it still creates a new object and replaces Instance.
			if (BasePurchaseServiceInitializer.Instance != null)
			{
				LogIt.Error("MbIapServiceInitializer", "CreateInstance is running twice!");
			}
			var go = new GameObject("LannodexPurchaseServiceInitializer");
			Instance = go.AddComponent<LannodexPurchaseServiceInitializer>();
		}

		/// <summary>
		/// Each read builds a new array. The ids share one prefix and fall into coin packs (with
		/// "b" variants), combos, starter combos, payer and non-payer sales, a starter pack, whale
		/// packs, VIP packs with "b" and "c" variants, and location packs with "s" variants.
		/// </summary>
		protected override string[] Skus
		{
			get
			{
				return new[]
				{
					"com.telbetra.smurfslostvillage.coinpack1",
					"com.telbetra.smurfslostvillage.coinpack2",
					"com.telbetra.smurfslostvillage.coinpack3",
					"com.telbetra.smurfslostvillage.coinpack4",
					"com.telbetra.smurfslostvillage.coinpack5",
					"com.telbetra.smurfslostvillage.coinpack6",
					"com.telbetra.smurfslostvillage.coinpack1b",
					"com.telbetra.smurfslostvillage.coinpack2b",
					"com.telbetra.smurfslostvillage.coinpack3b",
					"com.telbetra.smurfslostvillage.coinpack4b",
					"com.telbetra.smurfslostvillage.coinpack5b",
					"com.telbetra.smurfslostvillage.coinpack6b",
					"com.telbetra.smurfslostvillage.coinpack7b",
					"com.telbetra.smurfslostvillage.coinpack8b", 
					"com.telbetra.smurfslostvillage.combo1",
					"com.telbetra.smurfslostvillage.combo2",
					"com.telbetra.smurfslostvillage.combo3", "com.telbetra.smurfslostvillage.startercombo1",
					"com.telbetra.smurfslostvillage.startercombo2",
					"com.telbetra.smurfslostvillage.startercombo3", "com.telbetra.smurfslostvillage.payersale1",
					"com.telbetra.smurfslostvillage.payersale2", "com.telbetra.smurfslostvillage.payersale3",
					"com.telbetra.smurfslostvillage.payersale4", "com.telbetra.smurfslostvillage.payersale5",
					"com.telbetra.smurfslostvillage.payersale6", "com.telbetra.smurfslostvillage.payersale7",
					"com.telbetra.smurfslostvillage.payersale8", "com.telbetra.smurfslostvillage.payersale9",
					"com.telbetra.smurfslostvillage.payersale10", "com.telbetra.smurfslostvillage.payersale11",
					"com.telbetra.smurfslostvillage.payersale12", "com.telbetra.smurfslostvillage.payersale13",
					"com.telbetra.smurfslostvillage.payersale14", "com.telbetra.smurfslostvillage.payersale15",
					"com.telbetra.smurfslostvillage.payersale16", "com.telbetra.smurfslostvillage.nonpayersale1",
					"com.telbetra.smurfslostvillage.nonpayersale2", "com.telbetra.smurfslostvillage.nonpayersale3",
					"com.telbetra.smurfslostvillage.nonpayersale4", "com.telbetra.smurfslostvillage.nonpayersale5",
					"com.telbetra.smurfslostvillage.nonpayersale6", "com.telbetra.smurfslostvillage.nonpayersale7",
					"com.telbetra.smurfslostvillage.nonpayersale8", "com.telbetra.smurfslostvillage.starterpack",
					"com.telbetra.smurfslostvillage.whalepack2", "com.telbetra.smurfslostvillage.whalepack1",
					"com.telbetra.smurfslostvillage.vippack1", "com.telbetra.smurfslostvillage.vippack1b",
					"com.telbetra.smurfslostvillage.vippack1c", "com.telbetra.smurfslostvillage.vippack2",
					"com.telbetra.smurfslostvillage.vippack2b", "com.telbetra.smurfslostvillage.vippack2c",
					"com.telbetra.smurfslostvillage.vippack3", "com.telbetra.smurfslostvillage.vippack3b",
					"com.telbetra.smurfslostvillage.vippack3c", "com.telbetra.smurfslostvillage.vippack4",
					"com.telbetra.smurfslostvillage.vippack4b", "com.telbetra.smurfslostvillage.vippack4c", "com.telbetra.smurfslostvillage.locationpack1",
					"com.telbetra.smurfslostvillage.locationpack2", "com.telbetra.smurfslostvillage.locationpack3",
					"com.telbetra.smurfslostvillage.locationpack4", "com.telbetra.smurfslostvillage.locationpack5",
					"com.telbetra.smurfslostvillage.locationpack1s", "com.telbetra.smurfslostvillage.locationpack2s",
					"com.telbetra.smurfslostvillage.locationpack3s", "com.telbetra.smurfslostvillage.locationpack4s",
					"com.telbetra.smurfslostvillage.locationpack5s"
				};
			}
		}

		protected override string AndroidIapKey
		{
			get
			{
				// Both branches return the same decrypted key; the identifier check only decides
				// whether an error is logged first.
				if (Application.identifier == LannodexBubbleStoryBundleId ||
					Application.identifier == LannodexBubbleStoryQuameVioBundleId)
				{
					return Encryption.Decrypt(EncryptedKey);
				}
				LogIt.Error(this, "MbIapServiceInitializer does not recognize bundle id " + Application.identifier + ". Setting up for Lannodex");
				return Encryption.Decrypt(EncryptedKey);
			}
		}

		protected override IReceiptValidator ReceiptValidator
		{
			// A new validator is returned on each read.
			get { return new LannodexReceiptValidator(); }
		}
	}
}
