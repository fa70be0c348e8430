/*
 * Debug display that refreshes a UI Text when enabled, and again from Update at random intervals.
 * Each refresh sets the text to an empty string. The next refresh time is the only state it keeps
 * between frames.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class ABDebugDisplay : MonoBehaviour
	{
		//===============================================================================
		// Inspector
		//===============================================================================

		#pragma warning disable 0649

		[SerializeField]
		private Text text;

		#pragma warning restore 0649

		//===============================================================================
		// Member Data
		//===============================================================================

		private float m_scheduledTextUpdateTime = 0.0f;

		//===============================================================================
		// Properties
		//===============================================================================

		private LannodexSaveService saveService
		{
			get { return LannodexSaveService.Instance; }
		}

		//===============================================================================
		// Unity
		//===============================================================================

		private void OnEnable() 
		{
			// Refreshing on enable shows the text at once instead of waiting for the next
			// scheduled time.
			UpdateText();
		}

		private void Update()
		{
			// The schedule starts at zero, so the first Update after time begins also refreshes.
			if(Time.time > m_scheduledTextUpdateTime)
			{
				UpdateText();

				// Example: a refresh at 12 seconds schedules the next one between 17 and 22
				// seconds, spreading updates over random gaps.
				m_scheduledTextUpdateTime = Time.time + Random.Range(5f, 10f);
			}
		}

		//===============================================================================
		// Private Functions
		//===============================================================================

		private void UpdateText()
		{
			// The assigned Text must be set in the inspector, or this line throws.
			text.text = string.Empty;
		}
	}
}
