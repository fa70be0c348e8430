/*
 * Shows the all-levels-completed popup, closing any others, and finishes when the popup raises its
 * close event.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region OpenAllLevelsCompletedAction
	public class OpenAllLevelsCompletedAction : CollectionAction
	{
		AllLevelsCompletedPopup m_allLevelsCompletedPopup;

		public override void OnEnter ()
		{
			base.OnEnter ();
			m_allLevelsCompletedPopup = popupService.GetPopup<AllLevelsCompletedPopup> ("AllLevelsCompletedPopup");
			// Removing before adding keeps exactly one subscription even when the state is entered
			// again with the handler still attached.
			m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;
			m_allLevelsCompletedPopup.CloseEvent += HandleCloseEvent;
			popupService.OpenAndCloseOthers (m_allLevelsCompletedPopup);
		}

		void HandleCloseEvent ()
		{
            m_allLevelsCompletedPopup.CloseEvent -= HandleCloseEvent;
			popupService.ClosePopup (m_allLevelsCompletedPopup);
			Finish ();
		}
	}
	#endregion
}
