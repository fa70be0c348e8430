/*
 * Shows a boss level's health as "health / max text" and hides itself when the shooter it is given
 * is not a boss shooter. SetUp moves the health listener from the previous boss shooter to the new
 * one and writes the current values at once. Begin and Finish only toggle visibility, and Begin
 * keeps the HUD hidden when no boss shooter was set up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The boss's health on a boss level; hidden on the others.</summary>
    public class BossHud : MonoBehaviour
    {
        [SerializeField] private Text m_healthText;

        private BossBubbleShooter m_bossShooter;

        public void SetUp(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            // Unsubscribing the previous shooter stops a reused HUD from still updating for an
            // earlier level's shooter.
            if (m_bossShooter != null)
            {
                m_bossShooter.BossHealthChanged -= HandleBossHealthChanged;
            }
            m_bossShooter = bubbleShooter as BossBubbleShooter;
            gameObject.SetActive(m_bossShooter != null);
            if (m_bossShooter != null)
            {
                m_bossShooter.BossHealthChanged += HandleBossHealthChanged;
                // Health 10 of 10 shows "10 / 10" straight away, before any hit raises the event.
                HandleBossHealthChanged(m_bossShooter.bossHealth, m_bossShooter.bossMaxHealth);
            }
        }

        public void Begin()
        {
            gameObject.SetActive(m_bossShooter != null);
        }

        public void Finish()
        {
            gameObject.SetActive(false);
        }

        private void HandleBossHealthChanged(int health, int maxHealth)
        {
            m_healthText.text = health + " / " + maxHealth;
        }
    }
}
