/*
 * Tracks the boosters chosen for the next level and, among them, the free ones won from videos.
 * BindTo resets both sets, hooks the popup's booster toggles and cancel, and draws the HUD. Every
 * change goes through Show, which redraws the HUD and publishes a copy of the chosen set as the
 * level configuration. Taking a booster from the inventory, returning it or buying it with coins
 * saves the player data. Finish, also reached on cancel, unhooks from the popup and publishes an
 * empty set.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The boosters chosen on the popup before a level. A chosen booster leaves the inventory at
    /// once and goes back if it is given up or the popup is cancelled; one the player has none of
    /// is offered for coins. The choice is the level configuration "startBoosters", which the
    /// level reads when it starts.
    /// </summary>
    public class BoosterHelper
    {
        private const string StartBoostersKey = "startBoosters";

        /// <summary>
        /// Boosters in startBoosters; owned ones have already left the inventory, while bought and
        /// free ones never entered it.
        /// </summary>
        private readonly HashSet<BoosterType> m_chosen = new HashSet<BoosterType>();
        /// <summary>
        /// A subset of m_chosen that ignores toggles and is never returned to the inventory.
        /// </summary>
        private readonly HashSet<BoosterType> m_free = new HashSet<BoosterType>();
        private MivilinLevelInfoPopup m_popup;
        private IPopupService m_popupService;
        private MivilinInventory m_inventory;
        private BoosterDatabase m_boosterDatabase;
        private IconDatabase m_iconDatabase;
        /// <summary>
        /// Remembered while the buy popup is open, because HandleBuyConfirmed reads it later.
        /// </summary>
        private BoosterType m_boosterForSale;
        private CoinStoreFlowController m_coinStoreFlowController;

        private static LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        public void BindTo(MivilinLevelInfoPopup popup, IPopupService popupService, MivilinInventory inventory, BoosterDatabase boosterDatabase, IconDatabase iconDatabase)
        {
            m_popup = popup;
            m_popupService = popupService;
            m_inventory = inventory;
            m_boosterDatabase = boosterDatabase;
            m_iconDatabase = iconDatabase;
            m_chosen.Clear();
            m_free.Clear();
            popup.boosters.playerData = SaveService.playerData;
            popup.boosters.StarShowerToggleRequested += HandleStarShowerToggleRequested;
            popup.boosters.SuperFillToggleRequested += HandleSuperFillToggleRequested;
            popup.boosters.MoreBubblesRequested += HandleMoreBubblesRequested;
            popup.CancelEvent += HandleCancel;
            // Show runs with both sets empty, so both the HUD and the configuration start from
            // nothing chosen.
            Show();
        }

        public void UnbindFrom(MivilinLevelInfoPopup popup)
        {
            popup.boosters.StarShowerToggleRequested -= HandleStarShowerToggleRequested;
            popup.boosters.SuperFillToggleRequested -= HandleSuperFillToggleRequested;
            popup.boosters.MoreBubblesRequested -= HandleMoreBubblesRequested;
            popup.CancelEvent -= HandleCancel;
        }

        /// <summary>The level is over: its boosters are not carried to the next one.</summary>
        public void Finish()
        {
            // m_popup stays null only when BindTo never ran; removing handlers that are already
            // gone does nothing, so a second Finish is harmless.
            if (m_popup != null)
            {
                UnbindFrom(m_popup);
            }
            m_chosen.Clear();
            m_free.Clear();
            // A new empty set is published rather than clearing the one given before.
            BaseGameInitializer.SetLevelConfiguration(StartBoostersKey, new HashSet<BoosterType>());
        }

        /// <summary>A booster won from a video is chosen for free and cannot be given up.</summary>
        public void HandleRandomBoosterAwarded(BoosterType type)
        {
            m_chosen.Add(type);
            m_free.Add(type);
            Show();
        }

        private void HandleStarShowerToggleRequested()
        {
            Toggle(BoosterType.StarShower);
        }

        private void HandleSuperFillToggleRequested()
        {
            Toggle(BoosterType.SuperFill);
        }

        private void HandleMoreBubblesRequested()
        {
            Toggle(BoosterType.MoreBubbles);
        }

        private void Toggle(BoosterType type)
        {
            BoosterInventory boosters = SaveService.playerData.boosterInventory;
            // Free boosters stay on whatever the player taps.
            if (m_free.Contains(type))
            {
                return;
            }
            // Giving one up puts it into the inventory, including a booster bought with coins.
            if (m_chosen.Remove(type))
            {
                boosters.Add(type, 1);
            }
            else if (m_boosterDatabase.BoosterIsLocked(type, SaveService.playerData.highestLevelCompletedIndex + 1))
            {
                return;
            }
            else if (boosters.GetQuantity(type) > 0)
            {
                boosters.Remove(type, 1);
                m_chosen.Add(type);
            }
            else
            {
                // With none owned, the state stays as it is until the purchase is confirmed, so
                // there is no save or redraw yet.
                OpenBuyBoosterPopup(type);
                return;
            }
            // Saved right after a booster moved in or out of the inventory, then redrawn.
            SaveService.Save(false);
            Show();
        }

        private void HandleCancel()
        {
            foreach (BoosterType type in m_chosen)
            {
                if (!m_free.Contains(type))
                {
                    // Bought boosters are also added, since they are chosen but not free; the
                    // coins stay spent.
                    SaveService.playerData.boosterInventory.Add(type, 1);
                }
            }
            SaveService.Save(false);
            Finish();
        }

        private void Show()
        {
            LevelInfoBoosterHud hud = m_popup.boosters;
            hud.starShowerIsOn = m_chosen.Contains(BoosterType.StarShower);
            hud.superFillIsOn = m_chosen.Contains(BoosterType.SuperFill);
            hud.moreBubblesIsOn = m_chosen.Contains(BoosterType.MoreBubbles);
            if (m_free.Contains(BoosterType.StarShower))
            {
                // Free boosters are forced on after the plain flags are set.
                hud.EnforceActiveStarShower();
            }
            if (m_free.Contains(BoosterType.SuperFill))
            {
                hud.EnforceActiveSuperFill();
            }
            if (m_free.Contains(BoosterType.MoreBubbles))
            {
                hud.EnforceActiveMoreBubbles();
            }
            hud.UpdateInventoryCount();
            // A copy, so later changes to m_chosen do not reach the level until the next Show.
            BaseGameInitializer.SetLevelConfiguration(StartBoostersKey, new HashSet<BoosterType>(m_chosen));
        }

        private void OpenBuyBoosterPopup(BoosterType type)
        {
            m_boosterForSale = type;
            BuyBoosterPopup popup = m_popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            // CloseBuyBoosterPopup removes both handlers, on cancel and after a purchase, so they
            // do not build up across openings.
            popup.ConfirmEvent += HandleBuyConfirmed;
            popup.CancelEvent += CloseBuyBoosterPopup;
            popup.DisplayBooster(type, m_inventory);
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleBuyConfirmed()
        {
            int cost = m_boosterDatabase.GetCoinCost(m_boosterForSale);
            // Cost 200 with 150 coins: the buy popup stays open, the coin store flow starts, and
            // nothing is chosen.
            if (SaveService.playerData.GetCoins() < cost)
            {
                Sony.IAM.Request("iam.shop.noCoinsPopup");
                m_coinStoreFlowController = new CoinStoreFlowController();
                m_coinStoreFlowController.StartFlow(m_iconDatabase);
                return;
            }
            Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), cost);
            MivilinInventory.RemoveCoins(cost, CoinEffector.OTHER, m_boosterForSale.ToString());
            // A bought booster goes straight into m_chosen without passing through the inventory.
            m_chosen.Add(m_boosterForSale);
            CloseBuyBoosterPopup();
            SaveService.Save(true);
            Show();
        }

        private void CloseBuyBoosterPopup()
        {
            BuyBoosterPopup popup = m_popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            popup.ConfirmEvent -= HandleBuyConfirmed;
            popup.CancelEvent -= CloseBuyBoosterPopup;
            m_popupService.ClosePopup(popup);
        }
    }
}
