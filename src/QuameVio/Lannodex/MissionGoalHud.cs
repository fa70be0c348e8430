/*
 * Writes the reward level into a localized format string and forwards button clicks through
 * ClickEvent.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MissionGoalHud : MonoBehaviour
	{
		public event Action ClickEvent;

		[SerializeField] private Button m_button;
		[SerializeField] private StringFormattedUITextLocalizer m_stringFormattedLocalizer;

		public void SetUI(int rewardAtLevel)
		{
			// Doubled braces escape the placeholder: rewardAtLevel 12 gives "{0} 12", leaving {0}
			// for the localizer to fill.
			m_stringFormattedLocalizer.format = string.Format("{{0}} {0}", rewardAtLevel);
		}

		private void Start()
		{
			m_button.onClick.AddListener(OnClick);
		}

		private void OnDestroy()
		{
			if(m_button)
				m_button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			if(ClickEvent != null)
				ClickEvent();
		}
	}
}
