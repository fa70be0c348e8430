/*
 * Drives an optional rewarded-video button that offers a random coin amount. Once game constants
 * are loaded, it polls every five seconds. When the player is not a minor, an ad is ready and the
 * constants give a nonzero range, it rolls the amount, shows the button and stops polling. A tap
 * may first pass a one-time targeted-ads consent dialog for EU players. A watched video opens the
 * reward popup, and closing that popup grants and saves the coins and resumes polling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using QuameVio.Popups;
using QuameVio.Lannodex;

public class RewardedAdFreeCoins : MonoBehaviour
{

    [SerializeField]
    private Button videoBtn;
    /// <summary>
    /// Built by the latest successful poll and read when the popup opens and when coins are
    /// granted.
    /// </summary>
    private RewardData m_rewardData;
    private IPopupService m_popupService;
    private LannodexSaveService m_saveService;

    private void Awake()
    {
        m_popupService = NewPopupService.Instance;
        m_saveService = LannodexSaveService.Instance;

        // Hidden until a poll finds an ad ready; the click listener is added once per Awake.
        videoBtn.gameObject.SetActive(false);
        videoBtn.onClick.AddListener(ShowAd);

        // Polling reads constants, so it starts immediately only if they are loaded, otherwise
        // when the load event fires.
        if (GameConstants.ConstantsLoaded)
        {
            Setup();
        }
        else
        {
            GameConstants.ConstantsLoadedEvent += Setup;
        }
    }

    private void OnDestroy()
    {
        // A button destroyed before the constants load must not be set up by them.
        GameConstants.ConstantsLoadedEvent -= Setup;
    }

    private void Setup()
    {
        // Unsubscribing keeps a later load event from starting a second repeating poll.
        GameConstants.ConstantsLoadedEvent -= Setup;
        // First poll after one second, then every five seconds until CancelInvoke.
        InvokeRepeating("CheckToShowAdButton", 1f, 5f);
    }

    private void CheckToShowAdButton()
    {
        if (CoppaCompliance.IsMinor)
            return;

        if (!Sony.Advertising.IsPlacementReady(Sony.AdLocation.COLLECTIONCOINS))
        {
            return;
        }

        var minAmount = GameConstants.GetInt("COLLECTION_AD_COINS_MIN_AMOUNT");
        var maxAmount = GameConstants.GetInt("COLLECTION_AD_COINS_MAX_AMOUNT");

        // Either bound being zero is treated as missing data: a warning is logged and the next
        // poll tries again.
        if (minAmount == 0 || maxAmount == 0)
        {
            LogIt.Warn(this, "Why are we giving users 0 coins. Data is not received from swrve properly. Min amount :" + minAmount + " Max amount :" + maxAmount);
            return;
        }

        m_rewardData = new RewardData();
        // Random.Range with ints excludes maxAmount, and the roll is then rounded to a multiple of
        // five. With min 10 and max 50, a roll of 23 gives 4.6, rounded to 5, so 25; a roll of 47
        // gives 9.4, so 45. An integer divided by 5 never ends in .5, so no tie rounding occurs.
        var rewardCoins = UnityEngine.Random.Range(minAmount, maxAmount);
        rewardCoins = Mathf.RoundToInt(rewardCoins / 5f) * 5;
        m_rewardData.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, rewardCoins, string.Empty));

        videoBtn.gameObject.SetActive(true);
        // Stops polling so the amount offered is not rerolled before the player taps.
        CancelInvoke();
    }

    private void ShowAd()
    {
        // EU players who are not minors and have never seen the dialog get the consent dialog
        // first. Its completion handler comes back here through CloseTargetedAdsConsentPopup.
        if (GDPRCompliance.IsInEU && !GDPRCompliance.IsMinor && PlayerPrefs.GetInt("TargetedAdsConsentPopupShown", 0) == 0)
        {
            ShowTargetedAdsConsentPopup();
        }
        else if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.COLLECTIONCOINS))
        {
            Sony.Advertising.PlayRewardedVideo(Sony.AdLocation.COLLECTIONCOINS, "coins", OnVideoFinished);
        }
    }

    private void ShowTargetedAdsConsentPopup()
    {
        Sony.Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
    }

    private void OnConsentPopupCompleted(bool didGrantConsent)
    {
        // Stored before either branch so the second pass through ShowAd goes straight to the ad.
        PlayerPrefs.SetInt("TargetedAdsConsentPopupShown", 1);
        PlayerPrefs.Save();

        if (didGrantConsent)
        {
            TargetedAdsConsentPopupOnConfirmEvent();
        }
        else
        {
            TargetedAdsConsentPopupOnCancelEvent();
        }
    }

    private void TargetedAdsConsentPopupOnConfirmEvent()
    {
        QuameVio.Lannodex.LannodexSaveService.Instance.playerData.hasOptedInForTargetedAds = true;
        QuameVio.Lannodex.LannodexSaveService.Instance.Save(false);

        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("itemName", "targetAds-opted-IN");
        Sony.Analytics.Custom_Event("privacy", parms);

        CloseTargetedAdsConsentPopup();
    }

    private void TargetedAdsConsentPopupOnCancelEvent()
    {
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("itemName", "targetAds-opted-OUT");
        // The ad id is sent only when one was stored in PlayerPrefs.
        if (PlayerPrefs.HasKey("Sony_PlatformAdId"))
        {
            parms.Add("adid_google", PlayerPrefs.GetString("Sony_PlatformAdId"));
        }
        Sony.Analytics.Custom_Event("privacy", parms);

        CloseTargetedAdsConsentPopup();
    }
    private void CloseTargetedAdsConsentPopup()
    {
        ShowAd();
    }

    private void OnVideoFinished(bool didWatch)
    {
        // Hides the button. Polling, which rolls a new coin amount for the next ad, starts again
        // only once the coins shown are granted, so it cannot change them while they are shown.
        videoBtn.gameObject.SetActive(false);
        if (didWatch)
        {
            OpenRewardSequencePopup();
        }
        else
        {
            InvokeRepeating("CheckToShowAdButton", 1f, 5f);
        }
    }

    private void RewardSequenceDoneCallback()
    {
        QuameVio.Lannodex.LannodexSaveService.Instance.Save(true);
    }

    private void OpenRewardSequencePopup()
    {
        var rewardSequencePopup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
        rewardSequencePopup.chestType = ChestType.None;
        rewardSequencePopup.rewardSequenceType = RewardSequenceType.VIDEO_AD;
        rewardSequencePopup.ClearRewards();
        foreach (BoosterTouple boosterTouple in m_rewardData.boosters)
        {
            // NPC unlocks are not shown; a zero quantity is only logged and not added to the
            // popup.
            if (boosterTouple.booster != BoosterType.NPCUnlock)
            {
                int quantity = boosterTouple.GetRolledQuantity();
                if (quantity > 0)
                    rewardSequencePopup.SetBoosterReward(boosterTouple.booster, quantity);
                else
                    UnityEngine.Debug.LogWarning("Quantity is 0.");
            }
        }

        // Removed again in CloseRewardSequencePopup so handlers do not pile up across ads.
        rewardSequencePopup.DoneEvent += OnRewardSequenceDone;

        m_popupService.OpenAndGoToFrontOfQueue(rewardSequencePopup);
    }

    private void OnRewardSequenceDone()
    {
        CloseRewardSequencePopup();
        // Coins are granted only after the popup is done; then the data is saved and polling
        // restarts for the next ad.
        RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.VIDEO_AD);
        m_saveService.Save(true);
        InvokeRepeating("CheckToShowAdButton", 1f, 5f);
    }

    private void CloseRewardSequencePopup()
    {
        var rewardSequencePopup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
        rewardSequencePopup.DoneEvent -= OnRewardSequenceDone;
        m_popupService.ClosePopup(rewardSequencePopup);
    }

}
