/*
 * Plays the win background effect and dims the scene with an animated scrim for each bubble
 * shooter the game initializer creates. When a shooter appears, its win and bonus-fireworks events
 * are hooked. A win spawns a fresh effect and turns the scrim on, while bonus fireworks turn it on
 * only for m_bonusFireworksDuration seconds. Boss shooters get the effect but not the scrim. The
 * initializer subscription lasts from OnEnable to OnDisable, and shooter subscriptions last until
 * OnDestroy.
 */
namespace QuameVio.Lannodex
{
	using System.Collections;

	using QuameVio.BubbleShooter;

	using UnityEngine;

	public class WinCelebrationBackground : MonoBehaviour
	{
		[SerializeField]
		private MivilinGameInitializer m_gameInitializer;

		[SerializeField]
		private Animator m_scrimAnimator;

		/// <summary>
		/// Name of the Animator bool that drives the scrim; it must match a parameter in the
		/// controller.
		/// </summary>
		[SerializeField]
		private string m_scrimOnParameter = "on";

		[SerializeField]
		private GameObject m_winEffectPrefab;

		/// <summary>
		/// Seconds the scrim stays on after bonus fireworks start before the timer turns it off.
		/// </summary>
		[SerializeField]
		private float m_bonusFireworksDuration = 2f;

		LannodexActualGame m_game;

		bool m_listenedToGame;

		LannodexBubbleShooter m_bubbleShooter;

		GameObject m_existingEffect;

		void OnEnable()
		{
			m_gameInitializer.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
		}

		void OnDisable()
		{
			m_gameInitializer.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
		}

		void HandleBubbleShooterInstantiated(BubbleShooter newBubbleShooter)
		{
			// The cast yields null for any shooter that is not a LannodexBubbleShooter, and the next
			// line would then throw.
			m_bubbleShooter = newBubbleShooter as LannodexBubbleShooter;
			// Removing before adding keeps at most one win handler if the same shooter is
			// announced twice.
			m_bubbleShooter.WinEventStart -= HandleWinEventStart;
			m_bubbleShooter.WinEventStart += HandleWinEventStart;
			m_bubbleShooter.BonusFireworksStartedEvent += HandleBonusFireworksStarted;
		}

		private void HandleBonusFireworksStarted()
		{
			if(m_bubbleShooter is BossBubbleShooter)
			{
				return;
			}
			// Cancels any earlier timer so the scrim stays on a full duration from this start,
			// e.g. a second burst 1.5 s into a 2 s timer keeps it on until 3.5 s.
			StopAllCoroutines();
			TurnOnScrim();
			StartCoroutine(ScrimTurnOffTimerRoutine());
		}

		private IEnumerator ScrimTurnOffTimerRoutine()
		{
			yield return new WaitForSeconds(m_bonusFireworksDuration);
			TurnOffScrim();
		}

		void OnDestroy()
		{
			if (m_bubbleShooter != null)
			{
				// Unhooks the last shooter seen so its events no longer reach this destroyed
				// component.
				m_bubbleShooter.WinEventStart -= HandleWinEventStart;
				m_bubbleShooter.BonusFireworksStartedEvent -= HandleBonusFireworksStarted;
			}
		}

		void HandleWinEventStart()
		{
			// Stopping coroutines cancels a pending fireworks timer, so that timer cannot switch
			// off the scrim turned on for the win.
			StopAllCoroutines();
			// Only one win effect exists at a time; the previous one is destroyed before a new one
			// is spawned.
			DestroyExistingEffect();
			InstantiateEffect();

			if(m_bubbleShooter is BossBubbleShooter)
			{
				return;
			}

			TurnOnScrim();
		}

		private void TurnOnScrim()
		{
			m_scrimAnimator.SetBool(m_scrimOnParameter, true);
		}

		private void TurnOffScrim()
		{
			m_scrimAnimator.SetBool(m_scrimOnParameter, false);
		}

		void InstantiateEffect()
		{
			m_existingEffect = Instantiate(m_winEffectPrefab, transform);

			// Reset so the effect sits at this object's origin at unit scale, whatever local
			// transform the prefab was saved with.
			m_existingEffect.transform.localScale = Vector3.one;
			m_existingEffect.transform.localPosition = Vector3.zero;
		}

		void DestroyExistingEffect()
		{
			if (m_existingEffect != null)
			{
				Destroy(m_existingEffect);
				m_existingEffect = null;
			}
		}
	}
}
