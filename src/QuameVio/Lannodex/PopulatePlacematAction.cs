/*
 * Prepares the placemat. It builds skeleton data for every character that does not use a prefab,
 * loading the atlas, skeleton and textures from one built-in asset bundle. It then gives the
 * placemat view model a new local player model. Coin bags spawn only when that model has NPCs, and
 * HUD scroll input is enabled when a HUD exists, before finishing.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region PopulatePlacematAction

	public class PopulatePlacematAction : CollectionAction
	{
		LannodexPlayerData Model {
			get {
				if (LannodexSaveService.Instance != null && LannodexSaveService.Instance.playerData != null) {
					return LannodexSaveService.Instance.playerData;
				} else {
					LogIt.Error (this, "Null playerData");
					return null;
				}
			}
		}

		public override void OnEnter ()
		{
			base.OnEnter ();

			// The characters that are Spine skeletons share one atlas and skeleton; each has its texture.
			var spineLannodex = MivilinDatabase.Instance.GetAllLannodex ().FindAll (mivilin => !mivilin.modelData.usePrefab);
			AssetBundleManager textures = AssetBundleManager.LoadFromFile (System.IO.Path.Combine (AssetBundleManagerSettings.instance.builtInAssetBundlesPath, CollectionNpcAnimationLoader.MivilinTexturesBundleName));
			// The id list and the texture array come from the same filtered list in the same
			// order, so each position pairs an id with its texture.
			Object.FindObjectOfType<LannodexSpineBuilder> ().CreateSkeletonDataForMultipleNpcs (spineLannodex.ConvertAll (mivilin => mivilin.id),
				textures.LoadAsset<TextAsset> ("MivilinAtlas"), textures.LoadAsset<TextAsset> ("MivilinSkeleton"),
				spineLannodex.ConvertAll (mivilin => textures.LoadAsset<Texture2D> (mivilin.modelData.spineAnimationData.textureAtlasName)).ToArray ());

			PlacematViewModel.Model = new LocalPlayerPlacematModel ();

			if (PlacematViewModel.Model.Npcs != null && PlacematViewModel.Model.Npcs.Length > 0) {
				CoinBagController.SpawnCoinBags ();
			}
            if (hud != null) {
                hud.ModifyScrollInput (true);
            }
            Finish ();
		}
	}
	#endregion
}
