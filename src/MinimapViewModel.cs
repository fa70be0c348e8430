/*
 * Starts the minimap event's next level from the Play button once the player has a heart.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Windowing;

/// <summary>The minimap: Play starts the event's next level.</summary>
public class MinimapViewModel : BaseViewModel, IMinimapViewModel
{
    private const string GameplaySceneName = "LannodexGameplay";

    public void HandlePlayButtonClicked()
    {
        // Without a heart, the no-hearts flow runs with this method as its callback, so the click
        // is retried from there.
        if (!NoHeartsFlowController.HasHeart())
        {
            new NoHeartsFlowController().StartFlow(HandlePlayButtonClicked);
            return;
        }
        BaseGameInitializer.SetLevelConfiguration("levelIndex", LannodexMinimapEventService.Instance.LevelNumberCompleted);
        BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
        BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", true);
        BaseGameInitializer.PlayLevel(GameplaySceneName);
    }
}
