using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Keeps an inspector reference to a LannodexGameplayHud; it holds no behaviour of its own.
	/// </summary>
	public class LannodexGameplayHudTester : MonoBehaviour
	{
		private LannodexGameplayHud hud { get { return m_hud; } }

		[SerializeField] private LannodexGameplayHud m_hud;
	}
}
