/*
 * Binds the streak popup to its view model. Setting ViewModel writes the streak count and crown
 * sprite into the view at once, and the Continue button forwards to the view model's Continue.
 */
using QuameVio.BubbleShooter;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The win streak popup: the streak reached and its crown; Continue goes on.</summary>
    public class StreakEventPopupView : ClosePopup, IView<StreakEventPopupViewModel>
    {
        [SerializeField] private Text m_progressText;
        [SerializeField] private Image m_crownImage;
        [SerializeField] private Button m_continueButton;

        private StreakEventPopupViewModel m_viewModel;

        public StreakEventPopupViewModel ViewModel
        {
            get { return m_viewModel; }
            // The setter reads the new value's fields immediately, so it expects a non-null view
            // model.
            set
            {
                m_viewModel = value;
                m_progressText.text = value.streakProgress.ToString();
                m_crownImage.sprite = value.crown;
            }
        }

        /// <summary>
        /// The listener is added on enable and removed on disable, so reopening the popup does not
        /// stack click handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_continueButton.onClick.AddListener(HandleContinueClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_continueButton.onClick.RemoveListener(HandleContinueClicked);
        }

        private void HandleContinueClicked()
        {
            // A click before any view model is set does nothing.
            m_viewModel?.Continue();
        }
    }
}
