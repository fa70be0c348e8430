/*
 * Drives one item cell in the placeable-item list. When the view model changes, SetDisplayRoutine
 * sets the quantity, the quest star and the background, then applies either LockItem or
 * UnlockItem. Both of those set m_shouldLoadNpc. Update then requests the item's graphic once, the
 * first frame the cell's rect is visible from the popup camera, and after loading it shows or
 * hides the graphic as visibility changes. LoadedCallback tints the graphic according to the lock
 * and stored state current at that time. Place and buy clicks are passed on to the view model. The
 * animator's LockState value is 1 for locked or just unlocked, 2 for the unlock sequence, and 3
 * for already unlocked.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Logical;
using QuameVio.Lannodex.Collection;


namespace QuameVio.Lannodex
{
    public class NpcItemView : BaseView<INpcItemViewModel>
    {
        [SerializeField] private Color m_lockedColor;
        [SerializeField] private Color m_unlockedColor;
        [SerializeField] private Transform m_mivilinPlacement;
        [SerializeField] private Text m_itemTitleText;
        [SerializeField] private GameObject m_recentlyUnlockedBadge;
        [SerializeField] private Image m_blueBG, m_pinkBG;
        [SerializeField] private Animator m_itemAnimator;
        [SerializeField] private RectTransform m_rectTransform;
        [FormerlySerializedAs("m_placeButtonObject")]
        [SerializeField] private Button m_placeButton;
        [SerializeField] private Color m_defaultColorForNPC;
        [SerializeField] private Color m_notStoredColorForNPC;
        [SerializeField] private Button m_buyButton;
        [SerializeField] private GameObject m_priceBGObject;
        [SerializeField] private Text m_priceText;
        [SerializeField] private GameObject m_starObject;
        [SerializeField] private Text m_quantityText;

        /// <summary>
        /// The loader is created in SetDisplayRoutine if missing, and Update replaces it with a new
        /// loader each time it starts a load.
        /// </summary>
        private CollectionNpcGraphicLoader m_loader;
        private CollectNpcGraphicController m_npcGraphicController;
       
        /// <summary>
        /// This is set to true before the load request completes, so later frames do not request
        /// the graphic again while it is still loading.
        /// </summary>
        private bool m_isNpcLoaded;
        private bool m_shouldLoadNpc;

        private bool m_isLocked;

        private const string missionsKey = "Mission";
        private const string animatorLockKey = "LockState";
        private const string animatorStoredKey = "Stored";

        private Camera m_popupCamera;
        /// <summary>
        /// The popup camera is fetched from the popup service on first use and then cached.
        /// </summary>
        private Camera popupCamera
        {
            get { return m_popupCamera ?? (m_popupCamera = NewPopupService.Instance.PopupupCamera); }
        }

        /// <summary>
        /// Callers can add listeners to the buy button on top of the HandleBuyButtonClick listener
        /// that OnEnable adds. They must remove them through RemoveButtonEvent.
        /// </summary>
        public void AddButtonEvent(UnityAction onClick)
        {
            m_buyButton.onClick.AddListener(onClick);
        }

        public void RemoveButtonEvent(UnityAction onClick)
        {
            m_buyButton.onClick.RemoveListener(onClick);
        }

        private void SetDisplayRoutine()
        {
            UpdateQuantity();
            UpdateStarObject();

            if (m_loader == null)
            {
                m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
            }

            // Non-player item types always get the blue background. Player-type items get blue
            // when unlocked and pink when locked.
            if(ViewModel.NpcType != NpcType.PLAYER)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else if (ViewModel.IsUnlocked)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else
            {
                m_blueBG.gameObject.SetActive(false);
                m_pinkBG.gameObject.SetActive(true);
            }

            if (ViewModel.IsUnlocked == true)
            {
                UnlockItem();
            }
            else
            {
                LockItem();
            }
        }

        private void UpdateQuantity()
        {
            if(m_quantityText == null)
            {
                return;
            }

            // A stored quantity of 3 displays as "x3".
            m_quantityText.text = "x" + ViewModel.QuantityStored;
        }

        private void UpdateStarObject()
        {
            if (m_starObject)
            {
                m_starObject.SetActive(ViewModel.IsQuestObject);
            }
        }

        void OnEnable()
        {
            if (m_placeButton)
            {
                m_placeButton.onClick.AddListener(HandlePlaceButtonClick);
            }

            if (m_buyButton)
            {
                m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            }
        }

        void OnDisable()
        {
            if (m_placeButton)
            {
                m_placeButton.onClick.RemoveListener(HandlePlaceButtonClick);
            }

            if (m_buyButton)
            {
                m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            }
        }

        void Update()
        {
            // The graphic is loaded only after a refresh has asked for it, only once, and only
            // when the cell is on screen. Cells scrolled out of view therefore never trigger a
            // load.
            if (m_shouldLoadNpc && !m_isNpcLoaded && m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_isNpcLoaded = true;
                m_loader = new CollectionNpcGraphicLoader(CoroutineRunner.Instance);
                m_loader.GetGraphicInstance(ViewModel.NpcData.id, LoadedCallback, m_mivilinPlacement);
                // m_isLocked was set by the last LockItem or UnlockItem call. A locked item never
                // shows the place button.
                if (!m_isLocked)
                {
                    m_placeButton.gameObject.SetActive(ViewModel.IsStored);
                    m_itemAnimator.SetBool(animatorStoredKey, ViewModel.IsStored);
                }
                else
                {
                    m_placeButton.gameObject.SetActive(false);
                }
            }

            // The controller stays null until LoadedCallback runs. After that, its active state
            // follows the cell's visibility on every frame.
            if (m_isNpcLoaded && m_npcGraphicController)
            {
                if (m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    if (m_npcGraphicController.gameObject.activeSelf == false)
                    {
                        m_npcGraphicController.gameObject.SetActive(true);
                    }
                }
                else if (m_npcGraphicController.gameObject.activeSelf)
                {
                    m_npcGraphicController.gameObject.SetActive(false);
                }
            }
        }

        void LoadedCallback(CollectNpcGraphicController collectNpcGraphicController)
        {
            m_npcGraphicController = collectNpcGraphicController;


            // The tint is chosen when the load finishes, using the lock and stored state current
            // at that moment, because the graphic may arrive after UnlockItem has already run.
            if (m_isLocked == true)
            {
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_lockedColor);
                }
            }
            else
            {
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_unlockedColor);
                    // This call runs right after the unlocked colour, so the final tint is the
                    // default colour for stored items and the not-stored colour otherwise.
                    m_npcGraphicController.SetColor(ViewModel.IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
                }
                if (m_itemTitleText)
                {
                    m_itemTitleText.text = Localization.GetText(ViewModel.NpcData.nameLocalizationId);
                }
            }
            // Setting the flag here as well keeps it true in case the callback is reached without
            // going through Update.
            m_isNpcLoaded = true;
        }

        void HandlePlaceButtonClick()
        {
            // The quest progress tooltip opens only for quest items, only when a pinned event is
            // active, and only when the player is in that event's location.
            if(ViewModel.IsQuestObject)
            {
                var activeEvent = PinnedQuestsManager.GetActiveEvent();

                if (activeEvent != null)
                {
                    if (LannodexSaveService.Instance.playerData.CurrentCollectionLocationId == activeEvent.Value.LocationId)
                    {
                        var qProgressToolTip = ToolTips.ToolTipService.instance.GetToolTip<QuestProgressToolTip>("QuestProgressToolTip");
                        // The cast drops any fraction. The tooltip then shows progress moving from
                        // p to p + 1, for example from 2 to 3 out of PinnedQuestAmount, and the
                        // analytics event reports the p + 1 value.
                        int progress = (int)PinnedQuestsManager.GetProgressForQuest(activeEvent.Value);
                        qProgressToolTip.InitData(new QuestProgressToolTipData(progress, (progress + 1), activeEvent.Value.PinnedQuestAmount, activeEvent.Value.QuestTitleLocKey));
                        ToolTips.ToolTipService.instance.Open(qProgressToolTip);
                        Sony.Analytics.PinnedQuest_Event(PinnedQuestEffector.PROGRESS, activeEvent.Value, (progress + 1));
                    }
                }
            }            
                
            // The place request is always forwarded, whether or not the quest tooltip was shown.
            ViewModel.PlaceClicked(gameObject.transform.position, ViewModel.NpcData.id);
        }

        void HandleBuyButtonClick()
        {
            // Buy clicks are ignored while decoration purchase input is locked.
            if (InputLocker.IsLocked(InputLocker.Inputs.DECORATIONPURCHASE)) return;

            ViewModel.BuyClicked(m_buyButton.transform.position);
        }

        void LockItem()
        {
            m_shouldLoadNpc = true;

            m_isLocked = true;
            // A locked item hides the recently-unlocked badge and the buy button, and its title
            // shows the localized "Mission" text instead of the item's name.
            m_recentlyUnlockedBadge.SetActive(false);
            m_itemAnimator.SetInteger(animatorLockKey, 1);
            m_itemAnimator.SetTrigger("Reset");

            if (m_buyButton)
            {
                m_buyButton.gameObject.SetActive(false);
            }

            if (m_itemTitleText)
            {
                m_itemTitleText.text = Localization.GetText(missionsKey);
            }
        }

        void UnlockItem()
        {
            m_shouldLoadNpc = true;

            if (m_itemTitleText)
            {
                m_itemTitleText.text = Localization.GetText(ViewModel.NpcData.nameLocalizationId);
            }

            // Items that were unlocked earlier go to LockState 3. Recently unlocked items stay at
            // 1, the same value LockItem uses, until ShowUnlockSequence sets 2.
            if (ViewModel.IsRecentlyUnlocked == false){
                m_itemAnimator.SetInteger(animatorLockKey, 3);
                m_itemAnimator.SetTrigger("Reset");
            }
            else
            {
                m_itemAnimator.SetInteger(animatorLockKey, 1);
                m_itemAnimator.SetTrigger("Reset");
            }
            m_isLocked = false;
            // The badge stays visible until the player has seen the item.
            m_recentlyUnlockedBadge.SetActive(!ViewModel.IsSeenByPlayer);
            // If the graphic has not loaded yet, this tinting is skipped and LoadedCallback
            // applies the colours instead.
            if (m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor); 
            }

                m_placeButton.gameObject.SetActive(ViewModel.IsStored);
                m_itemAnimator.SetBool(animatorStoredKey, ViewModel.IsStored);
                if (m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(ViewModel.IsStored ? m_defaultColorForNPC : m_notStoredColorForNPC);
                }

                if (m_buyButton)
                {
                    // The buy button and the price appear only for items that are not stored and
                    // are buyable.
                    if (!ViewModel.IsStored && ViewModel.isBuyable)
                    {
                        m_buyButton.gameObject.SetActive(true);

                        if (m_priceBGObject != null)
                        {
                            m_priceBGObject.SetActive(true);
                        }

                        m_priceText.text = ViewModel.NpcPrice.ConvertInt();
                    }
                    else
                    {
                        m_buyButton.gameObject.SetActive(false);

                        if (m_priceBGObject != null)
                        {
                            m_priceBGObject.SetActive(false);
                        }
                    }


                    // For unstored decorations, the item with id "MivilinHousePinkDecor" shows a
                    // localized "Free" label until the shop first-time popup has been shown. Other
                    // decorations with a price of zero or less hide the price background, but the
                    // buy button keeps whatever state the block above gave it.
                    if (ViewModel.NpcType == NpcType.DECORATION && !ViewModel.IsStored)
                    {
                        if (ViewModel.NpcData.id == "MivilinHousePinkDecor" && LannodexSaveService.Instance.playerData.shopFTUEPopupShown == false)
                        {
                            m_priceText.text = Localization.GetText("Free");
                        }
                        else if (ViewModel.NpcPrice <= 0 && m_priceBGObject != null)
                        {
                            m_priceBGObject.SetActive(false);
                        }
                    }
                }
            
        }

        public void ShowUnlockSequence()
        {
            // The unlock animation plays only if the cell is currently visible. Otherwise the
            // animator keeps its current LockState.
            if (m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_itemAnimator.SetInteger(animatorLockKey, 2);
                m_itemAnimator.SetTrigger("Reset");
            }
        }

        public void ShowPlaceButton()
        {
            // Swaps the buy button for the place button without changing the view model.
            m_buyButton.gameObject.SetActive(false);
            m_placeButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// This shows one more than the view model's count without changing the view model. For
        /// example, a stored count of 2 displays as "x3" until the next refresh writes "x2" again.
        /// </summary>
        public void IncrementQuanity()
        {
            if (m_quantityText == null)
            {
                return;
            }
            m_quantityText.text = "x" + (ViewModel.QuantityStored + 1);
        }

        protected override void RefreshView()
        {
            SetDisplayRoutine();
        }

        /// <summary>
        /// Any property change, whatever its key, runs a full refresh.
        /// </summary>
        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }
    }
}
