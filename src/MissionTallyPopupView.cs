/*
 * Shows the end-of-level mission tally popup. Assigning a view model fills the sub-header, picks
 * either the collect-button layout or the regular home/share/play layout, and puts the streak
 * crown on whichever layout is visible. Button clicks are wired in OnEnable, unwired in OnDisable
 * and passed to the view model, so the view only reads state and reports clicks.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MissionTallyPopupView : ClosePopup, IView<IMissionTallyPopupViewModel> {
    [SerializeField]
    private Text m_subHeaderText;
    [SerializeField]
    private GameObject m_regularButtonsParent;
    [SerializeField]
    private GameObject m_collectButtonParent;
    [SerializeField]
    private Button m_homeButton;
    [SerializeField]
    private Button m_collectButton;
    [SerializeField]
    private Button m_shareButton;
    [SerializeField]
    private Button m_playButton;
    [SerializeField]
    private Image m_playButtonStreakImage;
    [SerializeField]
    private Image m_collectButtonStreakImage;
    [SerializeField]
    private GameObject m_alertBadgeObject;

    private IMissionTallyPopupViewModel m_viewModel;

    /// <summary>
    /// Setting this refreshes the view at once, so the serialized references must already be in
    /// place. The getter is private, so other code can only push in a new view model.
    /// </summary>
    public IMissionTallyPopupViewModel ViewModel {
        private get { return m_viewModel; }
        set {
            m_viewModel = value;
            RefreshView();
        }
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable as a pair, so re-enabling the popup
    /// does not stack duplicate handlers. Each button is optional.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();

        if (m_homeButton) {
            m_homeButton.onClick.AddListener(HandleHomeButtonClick);
        }

        if (m_collectButton) {
            m_collectButton.onClick.AddListener(HandleCollectButtonClick);
        }

        if (m_shareButton) {
            m_shareButton.onClick.AddListener(HandleShareButtonClick);
        }

        if (m_playButton) {
            m_playButton.onClick.AddListener(HandlePlayButtonClick);
        }
    }

    protected override void OnDisable() {
        base.OnDisable();

        if (m_homeButton) {
            m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
        }

        if (m_collectButton) {
            m_collectButton.onClick.RemoveListener(HandleCollectButtonClick);
        }

        if (m_shareButton) {
            m_shareButton.onClick.RemoveListener(HandleShareButtonClick);
        }

        if (m_playButton) {
            m_playButton.onClick.RemoveListener(HandlePlayButtonClick);
        }
    }

    /// <summary>
    /// Closing, Home and Collect all lead to the same view model call.
    /// </summary>
    protected override void OnCloseClicked() {
        base.OnCloseClicked();

        ViewModel.GotoCollection();
    }

    private void HandleHomeButtonClick() {
        ViewModel.GotoCollection();
    }

    private void HandleCollectButtonClick() {
        ViewModel.GotoCollection();
    }

    private void HandleShareButtonClick() {
        ViewModel.HandleShareButtonClick();
    }

    private void HandlePlayButtonClick() {
        ViewModel.GotoNextLevel();
    }

    private void RefreshView() {
        // A positive level number is formatted into the description, e.g. 5 fills the text's
        // placeholder with 5. Zero or below uses the level-0 text instead.
        m_subHeaderText.text = (ViewModel.LevelNumberCompleted > 0) ? string.Format(Localization.GetText("Mission_LevelEnd_Description"), ViewModel.LevelNumberCompleted) : Localization.GetText("Mission_LevelEnd_Description_Level0");

        // Both crowns start hidden so that only the crown on the visible layout can be shown
        // below.
        m_collectButtonStreakImage.gameObject.SetActive(false);
        m_playButtonStreakImage.gameObject.SetActive(false);

        Sprite streakImage = ViewModel.GetStreakCrown();
        // Falls back to "CONTROL" when game constants are not loaded, which gives the regular
        // layout unless IsMivilinUnlocked is true.
        string levelEndAction = "CONTROL";
        if (GameConstants.ConstantsLoaded) {
            levelEndAction = GameConstants.GetString("LEVEL_END_ACTION");
        }

        // The collect layout wins when either condition holds. Each branch turns one parent on and
        // the other off, and shows its crown only when the view model returned a sprite.
        if( ViewModel.IsMivilinUnlocked || (levelEndAction == "B")) {
			m_collectButtonParent.SetActive( true );
			m_regularButtonsParent.SetActive( false );
			if( streakImage != null ) {
    	        m_collectButtonStreakImage.gameObject.SetActive( true );
        	    m_collectButtonStreakImage.sprite = streakImage;
       	 	}
		} else {
			m_regularButtonsParent.SetActive( true );
			m_collectButtonParent.SetActive( false );
			if( streakImage != null ) {
    	        m_playButtonStreakImage.gameObject.SetActive( true );
        	    m_playButtonStreakImage.sprite = streakImage;
       	 	} 
		}

        m_alertBadgeObject.SetActive(false);            
    }
}
