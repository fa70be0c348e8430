/*
 * Displays one collection location from its view model. Any refresh or property change starts a
 * coroutine that first loads the thumbnail sprite asynchronously, then sets the name key, button
 * interactivity, unlock-level text, new badge and animator state. Clicks are forwarded to
 * GoToLocation unless the location is a coming-soon placeholder.
 */
using System.Linq;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace QuameVio.Lannodex
{
	public class LocationItemView : BaseView<ILocationItemViewModel>
	{
		#region inspector fields
		[SerializeField] private Animator m_artAnimator;
		[SerializeField] private Image[] m_thumbnailImages;
		[SerializeField] private Button m_button;
		[SerializeField] private UITextLocalizer m_prettyNameLocalizer;
		[SerializeField] private GameObject m_badgeIcon;
		[SerializeField] private AudioClip m_unlockSfxClip;

		[SerializeField] private Text m_unlocksAtText;
		#endregion

		#region mono behaviour
		void OnEnable()
		{
			m_button.onClick.AddListener(HandleButtonClick);
		}

		void OnDisable()
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}
		#endregion

		#region Called from ViewModel
		private void HandleButtonClick()
		{
			// Coming-soon items ignore clicks even when the button is interactable.
			if(!ViewModel.IsComingSoon)
			{
				ViewModel.GoToLocation();
			}
		}
		#endregion

		#region coroutines
		private IEnumerator SetDisplayRoutine()
		{
			yield return SetThumbnailImagesRoutine();
			SetName();
			SetButtonInteractibility();
			SetUnlocksAtText();


			// The badge marks an unlocked location the player has not visited; SetArtAnimator
			// hides it again for coming-soon items.
			m_badgeIcon.SetActive(!ViewModel.IsLocationSeen && !ViewModel.LocationIsLocked);


			//set animstate
			SetArtAnimator();
		}
		#endregion
		#region setting item displays
		private void SetArtAnimator()
		{
			if(m_artAnimator == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_artAnimator or ViewModel");
				return;
			}

			// Setting Idle and firing Reset first puts the animator in a known state before the
			// chosen state is applied below.
			m_artAnimator.SetInteger("State", (int)CollectionLocationItemState.Idle);
			m_artAnimator.SetTrigger("Reset");			

			// Precedence: the current location comes first; then New for unlocked locations whose
			// unlock was already shown; then Unlock the first time an unlocked location is
			// displayed; otherwise Locked. ComingSoon overrides all of them.
			int animState = (int)CollectionLocationItemState.Locked;

			if(ViewModel.IsCurrentLocation)
			{
				animState = (int)CollectionLocationItemState.Current;
			}
			else if(ViewModel.IsLocationSeenFirstTime && !ViewModel.LocationIsLocked)
			{
				animState = (int)CollectionLocationItemState.New;
			}
			else if(!ViewModel.IsLocationSeenFirstTime && !ViewModel.LocationIsLocked)
			{
				if(m_unlockSfxClip)
				{
					AudioManager.instance.PlaySoundEffect(m_unlockSfxClip);
				}
				animState = (int)CollectionLocationItemState.Unlock;
				// Marking the location here means the unlock sound and animation play only once;
				// on the next refresh, an unlocked location that is not current gets New.
				ViewModel.IsLocationSeenFirstTime = true;
			}

			if(ViewModel.IsComingSoon)
			{
				animState = (int)CollectionLocationItemState.ComingSoon;

				m_badgeIcon.SetActive(false);
			}
			m_artAnimator.SetInteger("State", animState);
		}

		private void SetUnlocksAtText()
		{
			if(m_unlocksAtText == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_unlocksAtText or ViewModel");
				return;
			}

			// The text is always written but is only visible while the location is locked; with an
			// unlock level of 12, it reads the localized "Level" followed by " 12".
			m_unlocksAtText.enabled = ViewModel.LocationIsLocked;
			string stringValue = Localization.GetText("Level");	
			stringValue += " " + ViewModel.UnlockLevelNumber;

			m_unlocksAtText.text = stringValue;
		}

		private void SetButtonInteractibility()
		{
			if(m_button == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_button or ViewModel");
				return;
			}

			m_button.interactable = !ViewModel.LocationIsLocked;
		}

		private void SetName()
		{
			if(m_prettyNameLocalizer == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_prettyNameLocalizer or ViewModel");
				return;
			}

			m_prettyNameLocalizer.id = ViewModel.LocationNameLocalizationId;
		}


		private IEnumerator SetThumbnailImagesRoutine()
		{
			if(m_thumbnailImages == null || m_thumbnailImages.Length <= 0)
			{
				LogIt.Error(this, "missing m_thumbnailImages");
				yield break;
			}
			if(ViewModel == null)
			{
				LogIt.Error(this, "null ViewModel");
				yield break;
			}

			string thumbnailFilename = ViewModel.ThumbnailFilename;

			if(string.IsNullOrEmpty(thumbnailFilename))
			{
				LogIt.Error(this, "ThumbnailFilename not set");
				yield break;
			}

			// The path is relative to a Resources folder, so the sprite must sit under
			// CollectionBackgrounds_Thumbs there.
			string resourcesPath = "CollectionBackgrounds_Thumbs/" + thumbnailFilename;

			if(string.IsNullOrEmpty(resourcesPath))
			{
				LogIt.Error(this, "missing resourcesPath");
				yield break;
			}

			ResourceRequest resourceRequest = Resources.LoadAsync<Sprite>(resourcesPath);

			// The display routine waits here until the load finishes. If the load fails, this
			// routine ends and leaves the images unchanged, but SetDisplayRoutine still runs its
			// remaining steps.
			yield return resourceRequest;

			if (resourceRequest.asset == null)
			{
				LogIt.Error(this, "null asset when attempting to load " + resourcesPath);
				yield break;
			}

			Sprite thumbnail = resourceRequest.asset as Sprite;

			if(thumbnail == null)
			{
				LogIt.Error(this, "null thumbnail");
				yield break;
			}

			LogIt.Garth(this, "Setting thumbnail " + thumbnail.name + " from resourcesPath " + resourcesPath);

			// Every image in the array gets the same sprite.
			for(int i = 0; i < m_thumbnailImages.Length; i++)
			{
				m_thumbnailImages[i].sprite = thumbnail;
			}
		}
		#endregion

		#region overrides
		protected override void RefreshView ()
		{
			StartCoroutine(SetDisplayRoutine());
		}

		/// <summary>
		/// Any property change redraws the whole item, and each change starts a new coroutine.
		/// </summary>
		protected override void RefreshProperty (string key)
		{
			RefreshView ();
		}
		#endregion
	}
}
