using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The shooter of a boss level: every bubble that pops or drops hits the boss, and the level
    /// is won when its health is gone (and, with characters to free, when they are free too).
    /// </summary>
    public class BossBubbleShooter : LannodexBubbleShooter
    {
        public event System.Action<int, int> BossHealthChanged;

        public int bossHealth { get; private set; }
        public int bossMaxHealth { get; private set; }

        public override void SetupDataForModes()
        {
            base.SetupDataForModes();
            var data = levelData as LannodexLevelData;
            bossMaxHealth = data == null ? 0 : data.bossHealth;
            bossHealth = bossMaxHealth;
            BossHealthChanged?.Invoke(bossHealth, bossMaxHealth);
        }

        protected override void OnBubblePopped(IBubble bubble)
        {
            base.OnBubblePopped(bubble);
            HitBoss();
        }

        protected override void OnBubbleDropped(IBubble bubble)
        {
            base.OnBubbleDropped(bubble);
            HitBoss();
        }

        private void HitBoss()
        {
            if (bossHealth > 0)
            {
                bossHealth--;
                BossHealthChanged?.Invoke(bossHealth, bossMaxHealth);
            }
        }

        protected override bool AreGoalsMet()
        {
            return bossHealth <= 0 && (levelData.GameMode == GameMode.BossOnly.ToString() || base.AreGoalsMet());
        }
    }
}
