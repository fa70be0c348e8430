/*
 * Shows a decorations pane: a vertical grid of decoration items for one location, picked through a
 * horizontal strip of location tabs with previous and next buttons. RefreshView starts
 * SetDisplayRoutine, which wires the buttons, picks the starting location, sets each tab's lock
 * state, click handler and unseen badge, and then clicks the current tab. The tab handler clears
 * the grid and starts CreateDecorationViews, which sorts the view model's items and spawns one
 * item view per frame, each with its own buy, place and detail-view callbacks. During the store
 * FTUE, a fake copy of the pink house item and a scrim are prepared so that SetupPurchaseFTUE1 and
 * then SetupPurchaseFTUE2 can lead a scripted first purchase; both depend on CreateDecorationViews
 * having built that location first.
 */
namespace QuameVio.Lannodex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using QuameVio.Frameworks.Localization;
    using QuameVio.Lannodex.Collection;
    using QuameVio.Windowing;

    using UnityEngine;
    using UnityEngine.UI;

    using Random = UnityEngine.Random;

    /// <summary>
    /// View bound to an IDecorationsPaneViewModel; the base class calls RefreshView and
    /// RefreshProperty, and every refresh rebuilds the tabs and then the grid through the current
    /// tab's click handler.
    /// </summary>
    public class DecorationsPaneView : BaseView<IDecorationsPaneViewModel>
    {
        [SerializeField]
        private CanvasGroup m_decorationsPaneCG;

        [SerializeField]
        private RectTransform m_gridParent;

        /// <summary>
        /// Vertical ScrollRect holding the decoration grid; its vertical scrolling is switched off
        /// while an unlock sequence is centered.
        /// </summary>
        [SerializeField]
        private ScrollRect scrollRect;

        /// <summary>
        /// Horizontal ScrollRect holding the location tabs; AdjustTabPositionIfOutsideViewport
        /// shifts its content along x.
        /// </summary>
        [SerializeField]
        private ScrollRect m_bottomScrollRect;

        [SerializeField]
        private ContentSizeFitter m_contentSizeFitter;

        [SerializeField]
        private Button m_infoButton;

        /// <summary>
        /// One entry per location tab, in strip order; the array index is the tab index used by the
        /// previous and next buttons.
        /// </summary>
        [SerializeField]
        private LocationDecorationUIObject[] m_locationDecorationUIObjects;

        [SerializeField]
        private DecorationDetailView m_decorationDetailView;

        [SerializeField]
        private NpcItemView m_npcItemView;

        /// <summary>
        /// Container for the fake pink house item used by the first FTUE step;
        /// CreateDecorationViews moves it far off-screen, and DelaySetupPurchaseFtue1 places it
        /// over the real item.
        /// </summary>
        [SerializeField]
        private Transform m_fakePinkHouseParent;

        [SerializeField]
        private Transform m_fakePinkHousePurchaseParent;

        [SerializeField]
        private Button m_fakePurchaseButtonParent;

        [SerializeField]
        private Button m_nextSubTabButton;

        [SerializeField]
        private Button m_previousSubTabButton;

        [SerializeField]
        private AudioClip m_purchaseSFX;

        [SerializeField]
        private GameObject m_ftueScrimObject;

        /// <summary>
        /// Location id of the tab whose decorations are shown; an empty value makes
        /// SetDisplayRoutine fall back to the first tab.
        /// </summary>
        private string m_currentSubTabLocation = string.Empty;
        /// <summary>
        /// Item view whose decoration id matched the view model's recently unlocked id during the
        /// last build; CenterOnLastUnlocked consumes it and resets it to null.
        /// </summary>
        private NpcItemView m_lastRecentlyUnlockedMivilin;
        private NpcItemView m_pinkHouseForFTUE;
        private NpcItemView m_fakePinkHouseForFTUE;
        /// <summary>
        /// Every item view spawned for the current tab, including the fake pink house, so
        /// RemoveAllDecorations can destroy them all.
        /// </summary>
        private List<NpcItemView> decorationItems;
        /// <summary>
        /// One four-element array reused for every GetWorldCorners call in
        /// AdjustTabPositionIfOutsideViewport.
        /// </summary>
        private Vector3[] m_worldCornersCache = new Vector3[4];
        private LocationDecorationUIObject m_currentLocationDecorationObject;
        private bool m_isLoadingDecorations = false;
        /// <summary>
        /// Buy callback of the real pink house item, stored only while building during the store
        /// FTUE; ClearPurchaseFTUE2 invokes it, so it must be set before that runs.
        /// </summary>
        private Action m_FTUEBuyAction;
        /// <summary>
        /// Index into m_locationDecorationUIObjects of the last tab handled, read by the previous
        /// and next buttons and by the tab scroll adjustment.
        /// </summary>
        private int m_currentSubTabIndex;

        /// <summary>
        /// Keeps the object active for exactly one frame and then deactivates it, so the pane
        /// starts hidden until something activates it again.
        /// </summary>
        private IEnumerator Start()
        {
            this.m_ftueScrimObject.SetActive(false);
            yield return null;

            this.gameObject.SetActive(false);
            yield break;
        }

        /// <summary>
        /// Undoes what SetDisplayRoutine sets up: destroys the item views, makes the pane
        /// transparent and removes the three button listeners. The object itself stays active with
        /// an alpha of zero.
        /// </summary>
        public void HidePane()
        {
            this.RemoveAllDecorations();
            this.m_decorationsPaneCG.alpha = 0.0f;
            if (this.m_infoButton)
            {
                this.m_infoButton.onClick.RemoveListener(this.ViewModel.InfoButtonClicked);
            }

            if (this.m_previousSubTabButton)
            {
                this.m_previousSubTabButton.onClick.RemoveListener(this.HandlePreviousSubTabButtonClick);
            }

            if (this.m_nextSubTabButton)
            {
                this.m_nextSubTabButton.onClick.RemoveListener(this.HandleNextSubTabButtonClick);
            }

            if (this.m_decorationDetailView.gameObject.activeSelf)
            {
                this.m_decorationDetailView.HideView();
            }
        }

        /// <summary>
        /// First FTUE step; does nothing unless CreateDecorationViews has created the fake pink
        /// house. The caller's handler is attached to the fake item, and positioning waits a frame
        /// in the coroutine.
        /// </summary>
        public void SetupPurchaseFTUE1(UnityEngine.Events.UnityAction onClick)
        {
            if (this.m_fakePinkHouseForFTUE != null)
            {
                this.m_ftueScrimObject.SetActive(true);
                this.m_fakePinkHouseForFTUE.AddButtonEvent(onClick);
                this.StartCoroutine(this.DelaySetupPurchaseFtue1());
            }
        }

        /// <summary>
        /// Waits a frame so that layout has placed the real pink house, then centers the grid on
        /// it. Reparenting the fake container under the real item with a zero anchored position
        /// puts the fake exactly on top of it. One frame later the container goes back to its saved
        /// parent with its world position kept, so it stays visually over the real item while no
        /// longer being a child of it.
        /// </summary>
        private IEnumerator DelaySetupPurchaseFtue1()
        {
            yield return null;
            this.CenterOnItem(this.m_pinkHouseForFTUE.transform);
            var originalParent = this.m_fakePinkHouseParent.parent;
            this.m_fakePinkHouseParent.SetParent(this.m_pinkHouseForFTUE.transform);
            this.m_fakePinkHouseParent.gameObject.SetActive(true);
            this.m_fakePinkHouseParent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            
            // Registered after the caller's handler, so a click on the fake runs the caller's code
            // first and then hides the fake.
            this.m_fakePinkHouseForFTUE.AddButtonEvent(this.ClearPurchaseFTUE1);
            yield return null;
            this.m_fakePinkHouseParent.SetParent(originalParent, true);
        }

        /// <summary>
        /// Hides the fake pink house and unsubscribes itself, so this cleanup runs once per setup.
        /// </summary>
        public void ClearPurchaseFTUE1()
        {
            this.m_fakePinkHouseParent.gameObject.SetActive(false);
            this.m_fakePinkHouseForFTUE.RemoveButtonEvent(this.ClearPurchaseFTUE1);
        }

        /// <summary>
        /// Second FTUE step: removes the scrim, shows the detail view price as the localized "Free"
        /// text and shows the fake purchase overlay. UnityEvent listeners run in the order they
        /// were added, so the caller's handler runs before ClearPurchaseFTUE2.
        /// </summary>
        public void SetupPurchaseFTUE2(UnityEngine.Events.UnityAction onClick)
        {
            this.m_ftueScrimObject.SetActive(false);
            this.m_decorationDetailView.ForcePriceForFTUE(Localization.GetText("Free"));
            this.m_fakePinkHousePurchaseParent.gameObject.SetActive(true);
            this.m_fakePurchaseButtonParent.onClick.AddListener(onClick);
            this.m_fakePurchaseButtonParent.onClick.AddListener(this.ClearPurchaseFTUE2);
        }

        /// <summary>
        /// Completes the scripted purchase with the pink house's real buy action (quantity, view
        /// model purchase, sound) and then hides the overlay; m_FTUEBuyAction is null unless the
        /// store FTUE build ran.
        /// </summary>
        public void ClearPurchaseFTUE2()
        {
            this.m_FTUEBuyAction();
            this.m_fakePinkHousePurchaseParent.gameObject.SetActive(false);
            this.m_fakePurchaseButtonParent.onClick.RemoveListener(this.ClearPurchaseFTUE2);
        }

        /// <summary>
        /// Stops every coroutine on this behaviour first, so a grid build that is still running
        /// cannot add views after the list is cleared. This also stops the delayed scroll
        /// reactivation and FTUE positioning coroutines.
        /// </summary>
        private void RemoveAllDecorations()
        {
            this.StopAllCoroutines();
            if (this.decorationItems != null && this.decorationItems.Count > 0)
            {
                for (int i = 0; i < this.decorationItems.Count; i++)
                {
                    Destroy(this.decorationItems[i].gameObject);
                }

                this.decorationItems.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the tab strip and selects a tab. The starting location is "villageLocation"
        /// while the store FTUE has not been shown, and otherwise the view model's current
        /// location.
        /// </summary>
        private IEnumerator SetDisplayRoutine()
        {
            // Removing first keeps a refresh while the pane is open from adding the listeners twice.
            if (this.m_infoButton)
            {
                this.m_infoButton.onClick.RemoveListener(this.ViewModel.InfoButtonClicked);
                this.m_infoButton.onClick.AddListener(this.ViewModel.InfoButtonClicked);
            }

            if (this.m_previousSubTabButton)
            {
                this.m_previousSubTabButton.onClick.RemoveListener(this.HandlePreviousSubTabButtonClick);
                this.m_previousSubTabButton.onClick.AddListener(this.HandlePreviousSubTabButtonClick);
            }

            if (this.m_nextSubTabButton)
            {
                this.m_nextSubTabButton.onClick.RemoveListener(this.HandleNextSubTabButtonClick);
                this.m_nextSubTabButton.onClick.AddListener(this.HandleNextSubTabButtonClick);
            }

            this.m_decorationsPaneCG.alpha = 1.0f;
            if (!this.ViewModel.IsStoreFTUEShown())
            {
                m_currentSubTabLocation = "villageLocation";
            }
            else
            {
                m_currentSubTabLocation = this.ViewModel.GetCurrentLocation();
            }

            for (int i = 0; i < this.m_locationDecorationUIObjects.Length; i++)
            {
                var tempLocationDecorationUiObject = this.m_locationDecorationUIObjects[i];

                // Only the first entry can fill in an empty location, so an empty id always
                // resolves to tab 0.
                if (string.IsNullOrEmpty(this.m_currentSubTabLocation) && i == 0)
                {
                    this.m_currentSubTabLocation = tempLocationDecorationUiObject.locationId;
                    this.m_currentLocationDecorationObject = tempLocationDecorationUiObject;
                }

                if (!string.IsNullOrEmpty(this.m_currentSubTabLocation))
                {
                    if (tempLocationDecorationUiObject.locationId == this.m_currentSubTabLocation)
                    {
                        this.m_currentLocationDecorationObject = tempLocationDecorationUiObject;
                    }
                }

                // May be null; the locked-tab handler below then ignores clicks instead of opening
                // a tooltip.
                CollectionLocationData? tempLocationData =
                    CollectionLocationDatabase.Instance.GetLocationData(tempLocationDecorationUiObject.locationId);
                bool isLocationUnlocked = this.ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId);
                // Copied into a per-iteration local because the loop variable i is shared by every
                // iteration, and each closure needs its own index.
                int tabIndex = i;
                // The last display's tab listeners are removed, so each tab holds one.
                tempLocationDecorationUiObject.tabButton.onClick.RemoveAllListeners();
                if (isLocationUnlocked)
                {
                    // Unlocked tabs select their location on click; the Reset trigger restarts the
                    // lock animation from the new isLocked state.
                    tempLocationDecorationUiObject.lockAnimator.SetBool("isLocked", false);
                    tempLocationDecorationUiObject.lockAnimator.SetTrigger("Reset");
                    tempLocationDecorationUiObject.tabButton.onClick.AddListener(() =>
                    {
                        this.HandleTabButtonClickEvent(tabIndex, tempLocationDecorationUiObject);
                    });
                }
                else
                {
                    // Locked tabs only open a tooltip naming the required level.
                    tempLocationDecorationUiObject.lockAnimator.SetBool("isLocked", true);
                    tempLocationDecorationUiObject.lockAnimator.SetTrigger("Reset");
                    tempLocationDecorationUiObject.tabButton.onClick.AddListener(() =>
                    {
                        if (tempLocationData != null)
                        {
                            this.HandleLockedTabClickEvent(
                                tempLocationData.Value,
                                tempLocationDecorationUiObject.tabButton.transform);
                        }
                    });
                }

                // Every active marker is cleared before the current tab is invoked.
                // HandleTabButtonClickEvent returns early when the clicked tab is current and its
                // marker is active, so this forces a reload on every refresh.
                tempLocationDecorationUiObject.activeTabObject.SetActive(false);
                if (tempLocationDecorationUiObject.locationId == this.m_currentSubTabLocation)
                {
                    // Invoking the current tab runs the handler set above. For an unlocked tab
                    // this selects it and builds the grid; for a locked tab it only opens the
                    // tooltip.
                    tempLocationDecorationUiObject.tabButton.onClick.Invoke();
                }

                if (tempLocationDecorationUiObject.badgeObject != null)
                {
                    if (isLocationUnlocked)
                    {
                        int unseenNpcCount = this.ViewModel.GetUnseenNpcCountForLocation(
                            tempLocationDecorationUiObject.locationId);

                        // A badge appears only for other unlocked tabs with unseen items. For
                        // example, a count of 3 on a non-current tab shows "3", and the current
                        // tab's badge is always hidden.
                        if (unseenNpcCount > 0 &&
                            this.m_currentSubTabLocation != tempLocationDecorationUiObject.locationId)
                        {
                            tempLocationDecorationUiObject.badgeObject.SetActive(true);
                            tempLocationDecorationUiObject.badgeNumberText.text = unseenNpcCount.ToString();
                        }
                        else
                        {
                            tempLocationDecorationUiObject.badgeObject.SetActive(false);
                        }
                    }
                    else
                    {
                        tempLocationDecorationUiObject.badgeObject.SetActive(false);
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Selects a tab: records its index, swaps the active marker, scrolls the strip so the tab
        /// is visible, rebuilds the grid and tells the view model. The struct is copied into
        /// m_currentLocationDecorationObject, but its GameObject fields are references, so
        /// SetActive on the copy affects the real tab.
        /// </summary>
        private void HandleTabButtonClickEvent(int tabIndex, LocationDecorationUIObject uiLocationDecorationUiObject)
        {
            this.m_currentSubTabIndex = tabIndex;

            // Clicking the tab that is already selected and shown does nothing, so the grid is not
            // rebuilt.
            if (m_currentLocationDecorationObject.locationId == uiLocationDecorationUiObject.locationId &&
                this.m_currentLocationDecorationObject.activeTabObject.activeSelf)
            {
                return;
            }

            if (uiLocationDecorationUiObject.badgeObject != null)
            {
                uiLocationDecorationUiObject.badgeObject.SetActive(false);
            }

            this.m_currentLocationDecorationObject.activeTabObject.SetActive(false);
            this.m_currentLocationDecorationObject = uiLocationDecorationUiObject;

            this.m_currentSubTabLocation = uiLocationDecorationUiObject.locationId;

            uiLocationDecorationUiObject.activeTabObject.SetActive(true);
            this.AdjustTabPositionIfOutsideViewport();

            // The old views are removed and coroutines stopped before the new build starts; in the
            // other order StopAllCoroutines would kill the build just started.
            this.RemoveAllDecorations();
            this.StartCoroutine(this.CreateDecorationViews());
            this.ViewModel.HandleTabClickedEvent(this.m_currentSubTabLocation);
        }

        /// <summary>
        /// Scrolls the tab strip horizontally by the smallest amount that brings the current tab
        /// inside the viewport. GetWorldCorners gives bottom-left at index 0 and bottom-right at
        /// index 3, so those x values are the left and right edges. Example: a tab spanning x 90 to
        /// 130 in a viewport spanning 100 to 300 gives a distance of -10, and the content moves 10
        /// to the right.
        /// </summary>
        private void AdjustTabPositionIfOutsideViewport()
        {
            var currentTabButton = this.m_locationDecorationUIObjects[this.m_currentSubTabIndex];
            currentTabButton.rectTransform.GetWorldCorners(this.m_worldCornersCache);
            float currentTabMin = this.m_worldCornersCache[0].x;
            float currentTabMax = this.m_worldCornersCache[3].x;

            this.m_bottomScrollRect.viewport.GetWorldCorners(this.m_worldCornersCache);
            float viewportMin = this.m_worldCornersCache[0].x;
            float viewportMax = this.m_worldCornersCache[3].x;

            float distanceToMove = 0.0f;
            if (currentTabMin < viewportMin)
            {
                distanceToMove = currentTabMin - viewportMin;
            }
            else if (currentTabMax > viewportMax)
            {
                distanceToMove = currentTabMax - viewportMax;
            }

            RectTransform content = m_bottomScrollRect.content;
            content.position = content.position - (Vector3.right * distanceToMove);
        }

        /// <summary>
        /// Opens the locked-tab tooltip with the location's required level as its only text field,
        /// positioned half a world unit above the tab button.
        /// </summary>
        private void HandleLockedTabClickEvent(CollectionLocationData collectionLocationData, Transform positionOfButton)
        {
            ToolTips.ToolTipText tooltipTextView =
                ToolTips.ToolTipService.instance.GetToolTip<ToolTips.ToolTipText>("DecorationTabLockedText");
            tooltipTextView.toolTipText.fields = new string[] { collectionLocationData.RequiredLevelNumber.ToString() };
            tooltipTextView.toolTipText.id = "DecorationSubTabLocked_Text";
            ToolTips.ToolTipService.instance.OpenAt(
                tooltipTextView,
                (Vector2)positionOfButton.position + new Vector2(0, 0.5f));
        }

        /// <summary>
        /// Moves one tab to the right only if it exists and is unlocked. A locked neighbour stops
        /// the move, and locked tabs are never skipped over.
        /// </summary>
        private void HandleNextSubTabButtonClick()
        {
            int nextIndex = m_currentSubTabIndex + 1;
            if (nextIndex <= this.m_locationDecorationUIObjects.Length - 1)
            {
                var tempLocationDecorationUiObject = this.m_locationDecorationUIObjects[nextIndex];

                if (this.ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId))
                {
                    this.HandleTabButtonClickEvent(nextIndex, tempLocationDecorationUiObject);
                }
            }
        }

        /// <summary>
        /// Mirror of the next button: index 0 has no previous tab, and a locked neighbour stops the
        /// move.
        /// </summary>
        private void HandlePreviousSubTabButtonClick()
        {
            int previousIndex = m_currentSubTabIndex - 1;
            if (previousIndex >= 0)
            {
                var tempLocationDecorationUiObject = this.m_locationDecorationUIObjects[previousIndex];

                if (this.ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId))
                {
                    this.HandleTabButtonClickEvent(previousIndex, tempLocationDecorationUiObject);
                }
            }
        }
        
        /// <summary>
        /// Sorts a copy, so the view model's list keeps its order.
        /// </summary>
        private List<DecorationsPaneViewModel.DecorationItemData> GetSortedDecorationList(List<DecorationsPaneViewModel.DecorationItemData> unsortedList)
        {
            var sortedDecorationList = new List<DecorationsPaneViewModel.DecorationItemData>(unsortedList);
            sortedDecorationList.Sort(new DecorationsSorter());
            return sortedDecorationList;
        }

        /// <summary>
        /// Builds the grid for m_currentSubTabLocation, one item view per frame. It first scrolls
        /// the grid to the top, and finishes by centering on a recently unlocked item and calling
        /// PaneLoaded. A tab change stops this coroutine through RemoveAllDecorations.
        /// </summary>
        private IEnumerator CreateDecorationViews()
        {
            var tempViewportPosition = this.scrollRect.content.anchoredPosition;
            tempViewportPosition.y = 0.0f;
            this.scrollRect.content.anchoredPosition = tempViewportPosition;

            this.decorationItems = new List<NpcItemView>();
            var locationDecorationsList =
                this.ViewModel.GetDecorationsForLocation(this.m_currentSubTabLocation);

            var sortedList = GetSortedDecorationList(locationDecorationsList);

            string recentlyUnlockedId = this.ViewModel.GetRecentlyUnlockedId(this.m_currentSubTabLocation);
            // True while the store FTUE has not been shown yet, the same test SetDisplayRoutine
            // uses to force the village tab.
            bool isShowingStoreFtue = !this.ViewModel.IsStoreFTUEShown();

            for (int i = 0; i < sortedList.Count; i++)
            {
                // The sorter places null entries last; they are logged and get no view.
                if (sortedList[i] == null)
                {
                    LogIt.Error(this, "null sortedList[" + i + "]");
                    continue;
                }

                var tempDecorationItemData = sortedList[i];
                var tempItemView = Instantiate(
                    this.m_npcItemView,
                    Vector3.zero,
                    Quaternion.identity,
                    this.m_gridParent);

                tempItemView.transform.localPosition = Vector3.zero;

                // The lambdas below capture tempItemView and tempDecorationItemData, which are
                // declared inside the loop, so each item's callbacks act on their own view and
                // data.
                Action<Vector3, string> npcPlaceAction = (position, npcId) =>
                            {
                                this.ViewModel.PlaceDecoration(position, npcId);
                            };

                // this will be called after the action made on the detail view
                Action buyActionFromDetailView = () =>
                    {              
                        if(this.m_infoButton)
                        {
                            this.m_infoButton.gameObject.SetActive(true);
                        }
                        tempItemView.ShowPlaceButton();
                        tempItemView.IncrementQuanity();
                        this.ViewModel.BuyDecoration(
                            tempDecorationItemData,
                            tempItemView.transform.position);

                        if (this.m_purchaseSFX)
                        {
                            AudioManager.instance.PlaySoundEffect(this.m_purchaseSFX);
                        }
                    };

                Action cancelActionFromDetailView = () =>
                    {
                        if (this.m_infoButton)
                        {
                            this.m_infoButton.gameObject.SetActive(true);
                        }
                    };

                Action openCoinShopAction = () =>
                    {
                        this.ViewModel.OpenCoinShop();
                    };

                // this is the action from the buy button on the itemView, leading to the detail view
                Action buyButtonAction = () =>
                                {
                                    var detailViewModel = new DecorationDetailViewModel(
                                        tempDecorationItemData.decorationData,
                                        tempDecorationItemData.npcItemPrice,
                                        tempDecorationItemData.isQuestObject,
                                        buyActionFromDetailView,
                                        cancelActionFromDetailView,
                                        openCoinShopAction);

                                    this.m_decorationDetailView.gameObject.SetActive(true);
                                    this.m_decorationDetailView.ViewModel = detailViewModel;
                                    if(this.m_infoButton)
                                    {
                                        this.m_infoButton.gameObject.SetActive(false);
                                    }
                                };

                // An item counts as recently unlocked only if it is unlocked and its id matches;
                // if several matched, the last one built would be centered.
                bool isRecentlyUnlocked = false;
                if (sortedList[i].isUnlocked)
                {
                    isRecentlyUnlocked = recentlyUnlockedId == sortedList[i].decorationId;
                    if (isRecentlyUnlocked)
                    {
                        this.m_lastRecentlyUnlockedMivilin = tempItemView;
                    }
                }

                var tempItemViewModel = new NpcItemViewModel(
                    sortedList[i].decorationData,
                    NpcType.DECORATION,
                    sortedList[i].npcItemPrice,
                    sortedList[i].isStored,
                    sortedList[i].isQuestObject,
                    sortedList[i].quantityStored,
                    sortedList[i].isUnlocked,
                    sortedList[i].isBuyable,
                    isRecentlyUnlocked,
                    sortedList[i].isSeenByPlayer,
                    npcPlaceAction,
                    buyButtonAction);

                tempItemView.ViewModel = tempItemViewModel;

                this.decorationItems.Add(tempItemView);
                // Each view gets its own frame, so a long list fills in over several frames.
                yield return null;

                // During the store FTUE, the pink house gets a fake twin under
                // m_fakePinkHouseParent. The twin shares the real item's callbacks, is added to
                // decorationItems so RemoveAllDecorations destroys it, and is parked far
                // off-screen behind the scrim until SetupPurchaseFTUE1 moves it. The real item is
                // then given the same view model as the twin.
                if (sortedList[i].decorationId == "MivilinHousePinkDecor")
                {
                    if (isShowingStoreFtue)
                    {
                        this.m_FTUEBuyAction = buyActionFromDetailView;
                        this.m_pinkHouseForFTUE = tempItemView;
                        this.m_fakePinkHouseForFTUE =
                            Instantiate(
                                this.m_npcItemView,
                                Vector3.zero,
                                Quaternion.identity,
                                this.m_fakePinkHouseParent);

                        this.m_fakePinkHouseForFTUE.transform.localPosition = Vector3.zero;

                        var tempItemViewModel2 = new NpcItemViewModel(
                            sortedList[i].decorationData,
                            NpcType.DECORATION,
                            sortedList[i].npcItemPrice,
                            false,
                            true,
                            true,
                            false,
                            true,
                            npcPlaceAction,
                            buyButtonAction);

                        this.m_fakePinkHouseParent.gameObject.SetActive(true);

                        this.m_fakePinkHouseForFTUE.ViewModel = tempItemViewModel2;
                        this.decorationItems.Add(this.m_fakePinkHouseForFTUE);

                        this.m_fakePinkHouseParent.transform.position = Vector3.left * 10000f;
                        this.m_ftueScrimObject.SetActive(true);

                        tempItemView.ViewModel = tempItemViewModel2;
                        yield return new WaitForEndOfFrame();
                    }
                }

                // Disabling and re-enabling the fitter marks the layout for rebuild, so the
                // content size follows each added item.
                if (this.m_contentSizeFitter)
                {
                    this.m_contentSizeFitter.enabled = false;
                    this.m_contentSizeFitter.enabled = true;
                }
            }

            this.CenterOnLastUnlocked();
            this.ViewModel.PaneLoaded();
        }

        /// <summary>
        /// Scroll input is off while centering. With a recently unlocked item, it plays the unlock
        /// sequence, clears the id in the view model so it plays once, and re-enables scrolling 0.8
        /// seconds later; without one, it re-enables at once.
        /// </summary>
        private void CenterOnLastUnlocked()
        {
            this.DeactivateScrollView();
            if (this.m_lastRecentlyUnlockedMivilin != null)
            {
                this.CenterOnItem(this.m_lastRecentlyUnlockedMivilin.transform);
                this.m_lastRecentlyUnlockedMivilin.ShowUnlockSequence();
                this.ViewModel.ClearRecentlyUnlockedId(this.m_currentSubTabLocation);
                this.StartCoroutine(this.DelayScrollActivation());
            }
            else
            {
                this.ActiveScrollView();
            }

            this.m_lastRecentlyUnlockedMivilin = null;
        }

        private IEnumerator DelayScrollActivation()
        {
            yield return new WaitForSeconds(0.8f);
            this.ActiveScrollView();
        }

        private void ActiveScrollView()
        {
            if (this.scrollRect != null)
            {
                this.scrollRect.vertical = true;
            }
        }

        private void DeactivateScrollView()
        {
            if (this.scrollRect != null)
            {
                this.scrollRect.vertical = false;
            }
        }

        /// <summary>
        /// Shifts the content up by the negative of the target's world y, then clamps it against
        /// the bounds of the ScrollRect's own rect. Content corners are converted into that rect's
        /// local space. If the content's bottom sits above the bottom of the rect, the content
        /// moves down by the gap; if its top sits below the top, it moves up. Example: a content
        /// bottom of -200 against a bottom of -300 lowers the anchored y by 100.
        /// </summary>
        private void CenterOnItem(Transform target)
        {
            float targetY = -target.position.y;

            RectTransform newContentPosition = this.scrollRect.content;
            newContentPosition.position = newContentPosition.position + (Vector3.up * targetY);


            RectTransform vpRect = this.scrollRect.GetComponent<RectTransform>();
            Bounds viewportLocalBounds = new Bounds(vpRect.rect.center, vpRect.rect.size);
            Vector3 p0 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),
                    p1 = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Matrix4x4 worldToLocalMatrix = vpRect.worldToLocalMatrix;
            var corners = new Vector3[4];
            this.scrollRect.content.GetWorldCorners(corners);
            for (int j = 0; j < 4; j++)
            {
                Vector3 v = worldToLocalMatrix.MultiplyPoint3x4(corners[j]);
                p0 = Vector3.Min(v, p0);
                p1 = Vector3.Max(v, p1);
            }

            Bounds contentLocalBounds = new Bounds(p0, Vector3.zero);
            contentLocalBounds.Encapsulate(p1);
            if (contentLocalBounds.min.y > viewportLocalBounds.min.y)
            {
                float newY = contentLocalBounds.min.y - viewportLocalBounds.min.y;
                this.scrollRect.content.anchoredPosition -= (Vector2.up * newY);
            }
            else if (contentLocalBounds.max.y < viewportLocalBounds.max.y)
            {
                float d = viewportLocalBounds.max.y - contentLocalBounds.max.y;
                this.scrollRect.content.anchoredPosition += (Vector2.up * d);
            }
        }


        protected override void RefreshView()
        {
            this.StartCoroutine(this.SetDisplayRoutine());
        }

        /// <summary>
        /// Any property change triggers a full refresh, whatever the key.
        /// </summary>
        protected override void RefreshProperty(string key)
        {
            this.RefreshView();
        }

        /// <summary>
        /// Orders items with nulls last, then stored before not stored, then unlocked before
        /// locked, then by localized name with string.Compare. Example: a stored locked item comes
        /// before an unstored unlocked one, because isStored is checked first.
        /// </summary>
        private class DecorationsSorter : IComparer<DecorationsPaneViewModel.DecorationItemData>
        {
            public int Compare(
                DecorationsPaneViewModel.DecorationItemData x,
                DecorationsPaneViewModel.DecorationItemData y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                // A negative result places x first, so a non-null x goes before a null y.
                if (x != null && y == null)
                {
                    return -1;
                }

                if (x == null)
                {
                    return 1;
                }

                if (x.isStored != y.isStored)
                {
                    if (!x.isStored)
                    {
                        return 1;
                    }

                    return -1;
                }

                if (x.isUnlocked != y.isUnlocked)
                {
                    if (!x.isUnlocked)
                    {
                        return 1;
                    }

                    return -1;
                }

                var xString = Localization.GetText(x.decorationData.nameLocalizationId);
                var yString = Localization.GetText(y.decorationData.nameLocalizationId);
                return string.Compare(xString, yString);
            }
        }
       
        /// <summary>
        /// Serialized inspector data for one location tab; as a struct it is copied into closures
        /// and fields, while its Unity object fields still point to the same scene objects.
        /// </summary>
        [Serializable]
        private struct LocationDecorationUIObject
        {
            public string locationId;
            public GameObject activeTabObject;
            public Button tabButton;
            public GameObject badgeObject;
            public Text badgeNumberText;
            public Animator lockAnimator;
            public RectTransform rectTransform;
        }
    }
}
