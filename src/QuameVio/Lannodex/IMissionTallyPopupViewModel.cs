using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>What the popup after a won level shows, and its buttons.</summary>
    public interface IMissionTallyPopupViewModel : IViewModel
    {
        bool IsMivilinUnlocked { get; }

        int LevelNumberCompleted { get; }

        int? DailyGiveActive { get; set; }

        Sprite GetStreakCrown();

        Sprite GetIconForId(string iconId);

        void GotoCollection();

        void GotoNextLevel();

        void HandleShareButtonClick();
    }
}
