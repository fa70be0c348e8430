/*
 * Shows, after a level, the quest meter filling from the progress before the level to the current
 * progress. PopulateData must be called before the intro starts. OnIntroStart sets the meter, text
 * and icon to the old value, and OnIntroEnd starts the fill. When the fill finishes, a win
 * analytics event is sent if the target was reached, and the popup closes after a short wait.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuameVio.Lannodex
{
	public class PapaQuestVictoryFlowPopup : ClosePopup 
	{
		[SerializeField] private Text m_progressText;
		[SerializeField] private Image m_objectiveIcon;
		[SerializeField] private ImageFillMeter m_progressMeter;
		[SerializeField] private AudioClip m_meterFillingSFX;

		private ActivePapaQuest m_currentQuest;
		private int m_questProgressBeforeLevel;
		
		
		public void PopulateData(ActivePapaQuest quest, int questProgressBeforeLevel)
		{
			m_currentQuest = quest;
			m_questProgressBeforeLevel = questProgressBeforeLevel;
		}
		
		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			// The cast avoids integer division, so 3 of 10 gives 0.3 rather than 0.
			float progressRatio = (float)m_questProgressBeforeLevel / ActivePapaQuest.quest.amount;
			m_progressText.text = m_questProgressBeforeLevel +"/"+ ActivePapaQuest.quest.amount;
			m_progressMeter.SetInitialValue(progressRatio);
			if (!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
			{
				m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActivePapaQuest.quest.questIcon);
			}
		}
		
		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			UpdateData();
		}
		
		private void UpdateData() {

			int progressFill = m_questProgressBeforeLevel;
			int progressFillTarget = m_currentQuest.progress;
			int progressTotal = ActivePapaQuest.quest.amount;

			// The filling sound plays only when progress actually went up and a clip is assigned.
			if (progressFill < progressFillTarget && m_meterFillingSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
			}
			// Tweens a captured int over 0.5 s, so the meter and text step through whole counts.
			// For example, from 3 to 7 of 10 the meter goes from 0.3 to 0.7.
			DOTween.To(
				()=>progressFill,
				(x) => {
					progressFill = x; },
				progressFillTarget, 0.5f).OnUpdate (
				() => {
					m_progressMeter.fillAmount = (float)progressFill / progressTotal;
					m_progressText.text = string.Empty + progressFill +"/"+ progressTotal;
				}).OnComplete(
				() => {

					// Checks the final tweened value against the target amount.
					bool hitQuestTarget = progressFill >= progressTotal;

					//Analytics Call for Quest Win
					if (hitQuestTarget)
					{
						Sony.Analytics.Quest_Event(QuestEffector.WIN, m_currentQuest, string.Empty);
					}
				StartCoroutine(InitiateCloseSequence()); 
			});
		}
		
		private IEnumerator InitiateCloseSequence()
		{
			// Waits 0.78 s after the fill ends so the result stays visible before the popup
			// closes.
			yield return new WaitForSeconds(0.78f);
			
			OnCloseClicked();
		}
	}
}
