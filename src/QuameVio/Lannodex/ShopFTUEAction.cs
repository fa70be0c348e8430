using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The first-purchase tutorial, once the player reaches the shop's level: the decorations tab
	/// opens from its tutorial button, the pink house is tapped and bought for free, and the shop
	/// counts as shown from then on.
	/// </summary>
	[ActionCategory("Collection")]
	public class ShopFTUEAction : CollectionAction
	{
		public int levelNumber = 10;

		public override void OnEnter ()
		{
			base.OnEnter ();
			if (saveService.playerData.shopFTUEPopupShown || saveService.playerData.highestLevelCompletedIndex + 1 < levelNumber) {
				Finish ();
				return;
			}
			PanesController.OverrideShopFtueBool = true;
			PanesController.IsInShopFTUE = true;
			PanesController.RefreshDecorationsBadge ();
			PanesController.GetGameObjectOfFTUEPurchase_DecorationTab ().SetActive (true);
			PanesController.GetButtonOfFTUEPurchase_DecorationTab ().gameObject.SetActive (true);
			PanesController.DecorationsPaneLoadedEvent += HandleDecorationsPaneLoaded;
			Sony.Analytics.Tutorial_Event ("shopFTUE");
			// The tutorial goes on from its buttons while the machine moves on.
			Finish ();
		}

		private void HandleDecorationsPaneLoaded ()
		{
			PanesController.DecorationsPaneLoadedEvent -= HandleDecorationsPaneLoaded;
			PanesController.GetGameObjectOfFTUEPurchase_DecorationTab ().SetActive (false);
			PanesController.GetButtonOfFTUEPurchase_DecorationTab ().gameObject.SetActive (false);
			PanesController.GetPaneOfFTUEPurchase_DecorationTab ().SetupPurchaseFTUE1 (HandlePinkHouseTapped);
		}

		private void HandlePinkHouseTapped ()
		{
			PanesController.GetPaneOfFTUEPurchase_DecorationTab ().SetupPurchaseFTUE2 (HandleFreePurchaseTapped);
		}

		private void HandleFreePurchaseTapped ()
		{
			// The free purchase runs after this listener, so the shop counts as shown a frame later.
			hud.StartCoroutine (EndTutorial ());
		}

		private IEnumerator EndTutorial ()
		{
			yield return null;
			saveService.playerData.shopFTUEPopupShown = true;
			PanesController.IsInShopFTUE = false;
			PanesController.OverrideShopFtueBool = false;
			PanesController.RefreshDecorationsBadge ();
			saveService.Save ();
		}
	}
}
