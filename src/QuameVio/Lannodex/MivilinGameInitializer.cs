/*
 * Runs once when the scene starts: it reads the mode flags and level index, picks the level data
 * for that mode, points the shared RewardSystem at a new HeartService and the reward database,
 * then configures m_game and calls its Init with everything. It also forwards the game's
 * bubble-shooter event to its own listeners. If no level data is found, nothing is set up.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Starts the gameplay scene: reads the level configuration the last scene set, loads the
    /// level, makes the heart service, and hands all of it to the game.
    /// </summary>
    public class MivilinGameInitializer : MonoBehaviour
    {
        [SerializeField] private LannodexActualGame m_game;
        [SerializeField] private RewardDatabase m_rewardDatabase;
        [SerializeField] private LannodexGameplayHud m_hud;
        [SerializeField] private MivilinInventory m_inventory;
        [SerializeField] private LannodexBubbleShooter m_bubbleShooterPrefab;

        public event Action<QuameVio.BubbleShooter.BubbleShooter> BubbleShooterInstantiated;

        private void Start()
        {
            int levelIndex = BaseGameInitializer.GetLevelConfiguration("levelIndex", 0);
            bool isInfinity = BaseGameInitializer.GetLevelConfiguration("isInfinity", false);
            bool isMiniMapLevel = BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false);
            LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
            // The infinity flag wins over the minimap flag. Minimap levels use the index as given,
            // but normal levels are looked up one-based, so levelIndex 0 asks for GetLevelData(1).
            // The infinity lookup takes the player's played-level count by ref, so the call may
            // change the saved data.
            ILevelData levelData = isInfinity
                ? InfinityModeLevelDatabase.GetInfinityLevel(playerData.highestInfinityLevelCompleted, ref playerData.infinityLevelsPlayed, playerData.currentInfinityLevelInfo)
                : isMiniMapLevel
                    ? LevelDatabase.GetMinimapLevelData(levelIndex)
                    : LevelDatabase.GetLevelData(levelIndex + 1);
            // Returning here leaves RewardSystem and m_game untouched, so the game is never
            // initialised.
            if (levelData == null)
            {
                LogIt.Error(this, "No level to play for level index " + levelIndex);
                return;
            }

            // The same instance goes to RewardSystem and to m_game.Init, so both work on one heart
            // service.
            var heartService = new HeartService();
            RewardSystem.heartService = heartService;
            RewardSystem.rewardDatabase = m_rewardDatabase;

            m_game.isInfinityLevel = isInfinity;
            m_game.isMinimapLevel = isMiniMapLevel;
            m_game.bubbleShooterPrefab = m_bubbleShooterPrefab;
            // The handler is subscribed before Init, so a shooter created during Init is still
            // relayed.
            m_game.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
            m_game.Init(levelIndex, levelData, heartService, NewPopupService.Instance, m_inventory, m_hud);
        }

        private void HandleBubbleShooterInstantiated(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            // With no listener, nothing is raised.
            BubbleShooterInstantiated?.Invoke(bubbleShooter);
        }
    }
}
