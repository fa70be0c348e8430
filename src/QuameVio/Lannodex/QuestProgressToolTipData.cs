/*
 * Carries a quest's progress before and after a change, its target and its title's localization
 * key to QuestProgressToolTip.InitData.
 */
namespace QuameVio.Lannodex
{
    public struct QuestProgressToolTipData
    {
        public int fromProgress;
        public int toProgress;
        public int target;
        public string titleLocKey;

        public QuestProgressToolTipData(int fromProgress, int toProgress, int target, string titleLocKey)
        {
            this.fromProgress = fromProgress;
            this.toProgress = toProgress;
            this.target = target;
            this.titleLocKey = titleLocKey;
        }
    }
}
