/*
 * Each time the object is enabled, plays the "Open" trigger and a sound effect. A button click
 * sets "Rest" and raises ClickEvent. The listener is added in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MissionCompleteHud : MonoBehaviour
	{
		private const string OPEN_TRIGGER = "Open";
		private const string REST_TRIGGER = "Rest";
		public event Action ClickEvent;
		[SerializeField] private Button m_button;
		[SerializeField] private Animator m_missionCompleteAnimator;
		[SerializeField] private AudioClip m_sfxClip;
		
		private void OnEnable()
		{
			if(m_missionCompleteAnimator)
				m_missionCompleteAnimator.SetTrigger(OPEN_TRIGGER);
			
			if(m_sfxClip)
				AudioManager.instance.PlaySoundEffect(m_sfxClip);
		}
		
		private void Start()
		{
			m_button.onClick.AddListener(OnClick);
		}

		private void OnDestroy()
		{
			// Unity's overloaded bool check skips a button that has already been destroyed.
			if(m_button)
				m_button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			if(m_missionCompleteAnimator)
				m_missionCompleteAnimator.SetTrigger(REST_TRIGGER);
			
			if(ClickEvent != null)
				ClickEvent();
		}
	}
}
