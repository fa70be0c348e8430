/*
 * Provides a reusable watch-video button that a popup parents under its own attach point, with an
 * ad placement and reward name, and that plays a rewarded video when pressed. For users flagged as
 * in the EU and not minors, the first press instead shows a targeted-ads consent dialog, saves
 * that it was shown, records the answer, and then repeats the press. The video result is forwarded
 * through onVideoFinished. Every press that gets past the consent step detaches the button back to
 * its default parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Sony;
using QuameVio.Lannodex;

public class RewardedVideoAttachment : MonoBehaviour {
	[SerializeField] private Button btnWatch;
	[SerializeField] private Transform defaultParent;
	
	/// <summary>
	/// Set by Attach. Before any Attach call, the reward name is null and the placement is the
	/// enum's default value.
	/// </summary>
	private string rewardForVideo;
	private Transform attachPoint;
	
	/// <summary>
	/// On the video finished event with bool specifying if the player completed the video
	/// </summary>
	public event System.Action<bool> onVideoFinished;
	private Sony.AdLocation placement;

	private void Awake() {
		// The click listener is added once when the object wakes up, so repeated Attach calls
		// never add it again.
		btnWatch.onClick.AddListener(OnWatchButtonClicked);
	}

	public void Attach(Transform attachPoint, Sony.AdLocation placement, string rewardName) {
		// Parenting comes first, then the world position is matched and the scale is reset to one
		// under the new parent.
		transform.SetParent(attachPoint);
		transform.position = attachPoint.position;
		rewardForVideo = rewardName;
		this.placement = placement;

		transform.localScale = Vector3.one;
	}

	public void Detach() {
		transform.SetParent(defaultParent);
		transform.position = new Vector3(-3000, 0,0);
	}

	private void OnWatchButtonClicked() {
		if(GDPRCompliance.IsInEU && !GDPRCompliance.IsMinor && PlayerPrefs.GetInt("TargetedAdsConsentPopupShown", 0) == 0) {
			ShowTargetedAdsConsentPopup();
			return;
		}
		
		// If the placement is not ready, no video plays and the button still detaches, so no
		// finish event is raised.
		if (Advertising.IsPlacementReady(placement)) {
			Advertising.PlayRewardedVideo(placement, rewardForVideo, OnVideoFinished);	
		}	

		Detach();
	}

	private void ShowTargetedAdsConsentPopup() {
		Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
	}

	private void OnConsentPopupCompleted(bool didGrantConsent) {
		// The flag is saved before branching, so the retried press skips the consent dialog and
		// goes on to the video.
		PlayerPrefs.SetInt("TargetedAdsConsentPopupShown", 1);
		PlayerPrefs.Save();
		
		if(didGrantConsent) {
			TargetedAdsConsentPopupOnConfirmEvent();
		} else {
			TargetedAdsConsentPopupOnCancelEvent();
		}
	}

	private void TargetedAdsConsentPopupOnConfirmEvent() {
		QuameVio.Lannodex.LannodexSaveService.Instance.playerData.hasOptedInForTargetedAds = true;
		QuameVio.Lannodex.LannodexSaveService.Instance.Save();

		Dictionary<string, object> customEventData = new Dictionary<string, object>();
		customEventData.Add("itemName", "targetAds-opted-IN");
		Analytics.Custom_Event("privacy", customEventData);

		CloseTargetedAdsConsentPopup();
	}

	private void TargetedAdsConsentPopupOnCancelEvent() {
		Dictionary<string, object> customEventData = new Dictionary<string, object>();
		customEventData.Add("itemName", "targetAds-opted-OUT");

		// Add the device adid value if it exists in PlayerPrefs
		if(PlayerPrefs.HasKey("Sony_PlatformAdId")) {
			customEventData.Add( "adid_google", PlayerPrefs.GetString("Sony_PlatformAdId") );
		}

		Analytics.Custom_Event("privacy", customEventData);
	
		CloseTargetedAdsConsentPopup();
	}

	private void CloseTargetedAdsConsentPopup() {
		// Re-enters the press handler, which now finds the saved flag and proceeds to play the
		// video.
		OnWatchButtonClicked();
	}
	
	private void OnVideoFinished(bool didWatch) {
		// Subscribers receive whether the video was completed; with no subscribers the result is
		// dropped.
		if (onVideoFinished != null) {
			onVideoFinished(didWatch);
		}
	}
}
