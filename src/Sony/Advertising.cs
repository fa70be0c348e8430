/*
 * Decides whether a rewarded video ad may be shown, plays it and records each completed view in
 * the saved player data, enforcing daily, cooldown and collection limits. Init registers the first
 * instance as a static singleton and takes the AdService from the same GameObject. SetDisplayRules
 * must then supply the rules before any placement check, because the static methods read both
 * through that instance. PlayRewardedVideo stores the placement and callback, requests the video,
 * mutes music once it loads and plays it. OnRewardedVideoFinished restores music, updates
 * counters, saves and calls back.
 */
using System;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

namespace Sony
{
    public class Advertising : MonoBehaviour
    {
        private enum AdEventType
        {
            FAILED,
            LOADED,
            STARTED,
            REWARDED,
            DEBUG
        }

        private AdService adService;
        /// <summary>
        /// Holds only the latest request's callback, so a second PlayRewardedVideo before the first
        /// ends replaces it and only the newer caller is notified.
        /// </summary>
        private Action<bool> onRewardedAdFinished;
        public const string TargetedAdsConsentPopupShownPlayerprefsKey = "TargetedAdsConsentPopupShown";
        private float userSavedVolume = 1f;

        private AdDisplayRules adDisplayRules;
        /// <summary>
        /// Read when the video ends to choose between the collection counter and the shared daily
        /// counter.
        /// </summary>
        private AdLocation currentPlacement;
        private string currentAdReward;

        /// <summary>
        /// Set by the first Init call only; Init on any later component returns early and that
        /// component never fetches its AdService.
        /// </summary>
        private static Advertising instance;

        private static LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        private static LannodexPlayerData PlayerData
        {
            get
            {
                return LannodexSaveService.Instance.playerData;
            }
        }

        /// <summary>
        /// Restores a volume left in PlayerPrefs when the app quit while an ad had the music muted.
        /// </summary>
        private void Start()
        {
            RestoreBGM();
        }

        public void Init()
        {
            if (instance != null)
                return;

            instance = this;

            this.adService = gameObject.GetComponent<AdService>();
            if (this.adService == null)
            {
                Debug.LogError("Null AdService.");
            }
        }

        public static void ShowGdprConsentDialog(Action onConsentPopupFailed, Action<bool> onConsentPopupCompleted)
        {
            instance.adService.ShowGdprConsentDialog(onConsentPopupFailed, onConsentPopupCompleted);
        }

        public static bool IsPlacementReady(AdLocation placement)
        {
            // The cloud sync flag is tested first; the save service and its player data are
            // checked before any counter is read.
            if (!LannodexSaveService.cloudSyncSuccessful || SaveService == null || PlayerData == null || !instance.adService.IsInitialized)
                return false;

            if (!IsPlacementEnabled(placement))
                return false;

            // The collection placement has its own view count, separate from the shared daily
            // count used by every other placement.
            if (placement == AdLocation.COLLECTIONCOINS)
            {
                // With collectionTimer 60 and the window's first view at 10:00, a check at 11:01
                // resets the count to 0.
                if (!instance.adDisplayRules.collectionResetsAtMidnight &&
                     PlayerData.rvLastViewTimeCollection.AddMinutes(instance.adDisplayRules.collectionTimer) < DateTime.Now)
                {
                    PlayerData.rvCollectionViews = 0;
                }
                if (instance.adDisplayRules.collectionResetsAtMidnight)
                {
                    if (PlayerData.rvLastViewTimeCollection.Date != DateTime.Now.Date)
                    {
                        PlayerData.rvCollectionViews = 0;
                    }
                }

                // Saves even when nothing was reset, so any reset above is persisted before the
                // limit check.
                SaveService.Save(false);

                if (PlayerData.rvCollectionViews >= instance.adDisplayRules.collectionMaxViews)
                {
                    return false;
                }
            }
            else
            {
                if (instance.adDisplayRules.minimumLevel > PlayerData.lastLevelCompleted)
                    return false;


                int todaysViews;
                // Views from an earlier calendar day don't count, and the stored total is zeroed
                // so later checks agree.
                if (PlayerData.rvLastViewTime.Date == DateTime.Now.Date)
                {
                    todaysViews = PlayerData.rvViewsToday;
                }
                else
                {
                    todaysViews = 0;
                    PlayerData.rvViewsToday = 0;
                }
                if (todaysViews >= instance.adDisplayRules.sharedViewsPerDay)
                    return false;

                // With sharedTimer 5 and the last view at 12:00, the placement stays unavailable
                // until just after 12:05.
                if (DateTime.Now <= PlayerData.rvLastViewTime.AddMinutes(instance.adDisplayRules.sharedTimer))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both pre-level placements share one flag; any placement not listed is disabled.
        /// </summary>
        public static bool IsPlacementEnabled(AdLocation placement)
        {
            switch (placement)
            {
                case AdLocation.INGAMEBOOSTER:
                    return instance.adDisplayRules.allowIngameBooster;
                case AdLocation.OUTOFHEARTS:
                    return instance.adDisplayRules.allowOutOfHearts;
                case AdLocation.PRELEVELBOOSTER:
                case AdLocation.PRERANDOMBOOSTER:
                    return instance.adDisplayRules.allowPrelevelBooster;
                case AdLocation.SECONDCHANCE:
                    return instance.adDisplayRules.allowSecondChance;
                case AdLocation.COLLECTIONCOINS:
                    return instance.adDisplayRules.allowCollectionCoins;
                default:
                    return false;
            }
        }

        public static void PlayRewardedVideo(AdLocation placement, string reward, Action<bool> onVideoFinished)
        {
            // Returns without calling onVideoFinished, so the caller gets no result when the
            // service isn't ready.
            if (!instance.adService.IsInitialized)
                return;

            instance.currentPlacement = placement;
            instance.currentAdReward = reward;

            instance.onRewardedAdFinished = onVideoFinished;

            NewPopupService.Instance.LoadingIndicatorVisible = true;


            // Runs after the request finishes; the loading indicator is hidden on both success and
            // failure.
            Action<bool> prepareVideoFinished = (successfulLoad) =>
            {
                NewPopupService.Instance.LoadingIndicatorVisible = false;

                if (successfulLoad)
                {
                    instance.MuteBGM();
                    instance.adService.PlayVideo(placement, instance.OnRewardedVideoFinished);
                }
                else
                {
                    SonyLog.Log(instance, "Failed to load ad. (If in Editor, this is a test)");
                    // A failed load is reported as the generic no-internet event, and the stored
                    // callback is never called.
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                }
            };

            instance.adService.RequestVideo(placement, prepareVideoFinished);
        }

        private void OnRewardedVideoFinished(bool didWatch)
        {
            // The music muted for the ad comes back once it ends, watched or skipped.
            RestoreBGM();
            if (didWatch)
            {
                if (instance.currentPlacement != AdLocation.COLLECTIONCOINS)
                {
                    PlayerData.rvViewsToday++;
                    PlayerData.rvLastViewTime = DateTime.Now;
                }
                else
                {
                    PlayerData.rvCollectionViews++;
                    // The collection timestamp is set only on the window's first view, so the
                    // timer runs from the window start, not the latest view.
                    if (PlayerData.rvCollectionViews == 1)
                    {
                        PlayerData.rvLastViewTimeCollection = DateTime.Now;
                    }
                }

                SaveService.Save(false);
            }
            else
            {
                // Player didn't watch ad until the end.
                SonyLog.Log(this, "Video view was not completed. Will not reward. (If in Editor, this is a test)");
            }

            // Make callback
            if (onRewardedAdFinished != null)
                onRewardedAdFinished(didWatch);
        }

        #region Banner

        /// <summary>
        /// Reads false before Init instead of throwing.
        /// </summary>
        public static bool UseInGameBanners
        {
            get
            {
                return instance != null && instance.adDisplayRules.useInGameBanners;
            }
        }

        /// <summary>
        /// The volume is saved to PlayerPrefs before muting so that the ad's end, or Start on the
        /// next launch, can restore it.
        /// </summary>
        private void MuteBGM()
        {
            PlayerPrefs.SetFloat("AdsSavedBgmVolume", AudioManager.instance.bgmVolume);
            PlayerPrefs.Save();
            // Muting happens after the save, so a relaunch mid-ad still finds the volume to
            // restore.
            AudioManager.instance.SetBackgroundMusicVolume(0);
        }

        private void RestoreBGM()
        {
            // Does nothing without a saved value; deleting the key afterwards stops a second call
            // from reapplying a stale volume.
            if (PlayerPrefs.HasKey("AdsSavedBgmVolume"))
            {
                float currValue = PlayerPrefs.GetFloat("AdsSavedBgmVolume");
                AudioManager.instance.SetBackgroundMusicVolume(currValue);
                PlayerPrefs.DeleteKey("AdsSavedBgmVolume");
            }
        }

        #endregion //Banners

        /// <summary>
        /// Replaces the whole rules object; every later placement check and the banner flag read
        /// the new rules.
        /// </summary>
        public static void SetDisplayRules(AdDisplayRules rules)
        {
            instance.adDisplayRules = rules;
        }
    }
}
