/*
 * Holds the services a level needs and the hooks for its outcome. The four-argument Init stores
 * the popup service, inventory and HUD before calling the virtual Init, so an override can use
 * them; the base virtual Init does nothing. InitializeBubbleShooter and InitializeHUD build the
 * pieces, Bind connects the shooter's win and loss and the HUD's pause request to the virtual Win,
 * Lose and Pause, and StartGame starts the HUD before the shooter. Unbind runs on destroy.
 */
using System;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// One level's play: makes the bubble shooter and the HUD, starts the game, and turns the
    /// shooter's win and loss into Win and Lose.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public event Action<BubbleShooter> BubbleShooterInstantiated;

        public BubbleShooter bubbleShooter { get; set; }

        /// <summary>The shooter this game makes, handed in by whoever starts the scene.</summary>
        public BubbleShooter bubbleShooterPrefab { get; set; }

        protected BaseGameplayHUD gameplayHud { get; set; }

        protected LannodexGameplayHud hud { get; private set; }

        protected IPopupService popupService { get; private set; }

        protected MivilinInventory inventory { get; private set; }

        public virtual void Init(ILevelData lData)
        {
        }

        /// <summary>
        /// The services are stored before Init(lData) runs, so an override of it can already use
        /// them.
        /// </summary>
        public void Init(ILevelData lData, IPopupService popupService, MivilinInventory inventory, LannodexGameplayHud hud)
        {
            this.popupService = popupService;
            this.inventory = inventory;
            this.hud = hud;
            Init(lData);
        }

        protected virtual BubbleShooter InitializeBubbleShooter(ILevelData lData)
        {
            // Listeners of BubbleShooterInstantiated see the new shooter before it is initialised
            // and loaded; it is then loaded for play, with level index 0.
            BubbleShooter shooter = Instantiate(bubbleShooterPrefab);
            AnnounceBubbleShooterInstantiated(shooter);
            shooter.Init();
            shooter.Load(lData, 0, false);
            return shooter;
        }

        protected void AnnounceBubbleShooterInstantiated(BubbleShooter shooter)
        {
            shooter.name = "BubbleShooter";
            BubbleShooterInstantiated?.Invoke(shooter);
        }

        protected virtual BaseGameplayHUD InitializeHUD()
        {
            hud.Init(bubbleShooter, inventory);
            return hud;
        }

        protected void StartGame()
        {
            hud.Begin();
            bubbleShooter.Begin();
        }

        /// <summary>
        /// Each -= before += keeps a single subscription even if Bind runs more than once.
        /// </summary>
        protected virtual void Bind()
        {
            bubbleShooter.GameWonEvent -= Win;
            bubbleShooter.GameWonEvent += Win;
            bubbleShooter.GameLostEvent -= Lose;
            bubbleShooter.GameLostEvent += Lose;
            hud.PauseRequested -= Pause;
            hud.PauseRequested += Pause;
        }

        protected virtual void Unbind()
        {
            // Unity's object check skips a shooter or HUD that has already been destroyed.
            if (bubbleShooter)
            {
                bubbleShooter.GameWonEvent -= Win;
                bubbleShooter.GameLostEvent -= Lose;
            }
            if (hud)
            {
                hud.PauseRequested -= Pause;
            }
        }

        protected virtual void Win()
        {
        }

        protected virtual void Lose()
        {
        }

        protected virtual void Pause()
        {
        }

        protected virtual void GoToWorldMap()
        {
        }

        /// <summary>Plays the level again from the start.</summary>
        protected virtual void Replay()
        {
            // Reloads the active scene by its name through LoadingScreen.
            LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnDestroy()
        {
            Unbind();
        }
    }
}
