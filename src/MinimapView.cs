/*
 * Unity UI view for an IMinimapViewModel that passes play-button clicks to the view model while
 * the view is enabled; a full refresh goes through the prize-window refresh, images first and
 * quantities second.
 */
using QuameVio;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MinimapView : BaseView<IMinimapViewModel> {
    [SerializeField]
    private Button m_playButton;
    
    [SerializeField]
    private Image[] m_prizeWindowImages;
    
    [SerializeField]
    private Text[] m_prizeWindowQuantityTexts;
    
    [SerializeField]
    private ScriptableObjectIconDatabase m_iconDatabase;

	private IIconDatabase IconDatabase { get { return m_iconDatabase; } }

	/// <summary>
	/// Adding the listener here and removing it in OnDisable keeps one subscription per enabled
	/// period; with no assigned button it logs an error and subscribes nothing.
	/// </summary>
	private void OnEnable() {
        if (m_playButton == null) {
            LogIt.Error(this, "null m_playButton");
            return;
        }

        m_playButton.onClick.AddListener(HandlePlayButtonClicked);
    }

    private void OnDisable() {
        if (m_playButton != null) {
            m_playButton.onClick.RemoveListener(HandlePlayButtonClicked);
        }
    }

    private void HandlePlayButtonClicked() {
        ViewModel.HandlePlayButtonClicked();
    }

	private void RefreshPrizeWindow() {
		RefreshPrizeImages();
		RefreshPrizeQuantities();
	}

	private void RefreshPrizeImages() {
	}

	private void RefreshPrizeQuantities() {
	}

	protected override void RefreshView() {
		RefreshPrizeWindow();
	}

	/// <summary>
	/// Per-key updates are not applied: each key is logged as an error and dropped.
	/// </summary>
	protected override void RefreshProperty(string key) {
        LogIt.Error(this, "Ignoring key " + key);
	}
}
