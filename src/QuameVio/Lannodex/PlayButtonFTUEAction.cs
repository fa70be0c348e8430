/*
 * Runs the play-button tutorial only the first time. Its key is recorded and saved before anything
 * is shown; then a down arrow is spawned under the popup attach point, the tutorial popup opens,
 * and input is limited to playing a level. Later entries finish immediately.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region PlayButtonFTUEAction
	public class PlayButtonFTUEAction : CollectionAction
	{
		public GameObject downArrow;
		public Vector3 localPositionForArrow;

		const string MIVILIN_INITIAL_FTUE_PLAY_BUTTON = "lannodex_initial_ftue_play_button";

		public override void OnEnter ()
		{
			base.OnEnter ();
			bool ftueShown = saveService.playerData.completedFtues.Contains (MIVILIN_INITIAL_FTUE_PLAY_BUTTON);
			if (!ftueShown) {
				saveService.playerData.completedFtues.Add (MIVILIN_INITIAL_FTUE_PLAY_BUTTON);
				saveService.Save ();
				GameObject spawnedArrow = Object.Instantiate (downArrow);
				spawnedArrow.transform.SetParent (popupService.attachPoint);
				spawnedArrow.transform.localPosition = localPositionForArrow;
				// SetParent keeps the world transform, so position and scale are set afterwards to
				// place the arrow relative to the attach point.
				spawnedArrow.transform.localScale = Vector3.one;
				hud.OpenFTUEPlayButtonPopup ();
				InputLocker.allowedInputs = InputLocker.Inputs.PLAY_LEVEL;
                Sony.Analytics.Tutorial_Event("playButtonFTUE");
			} else {
				Finish ();
			}
		}
	}
	#endregion
}
