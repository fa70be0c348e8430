/*
 * Fills the new-location popup's title text and thumbnail from its view model whenever one is
 * assigned, logging an error for each UI reference that is not set instead of writing to it.
 */
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine.UI;

public class NewLocationPopupView : ExtraClosePopup, QuameVio.Windowing.IView<INewLocationPopupViewModel>
{
    [UnityEngine.SerializeField] private UnityEngine.UI.Text m_locationPrettyNameText;
    [UnityEngine.SerializeField] private UnityEngine.UI.Image m_locationThumbnailImage;

    INewLocationPopupViewModel m_viewModel;

    public INewLocationPopupViewModel ViewModel {
        private get { return m_viewModel; }
        set {
            m_viewModel = value;
            RefreshView();
        }
    }
    /// <summary>
    /// The two fields are checked separately, so a missing title still lets the thumbnail be set,
    /// and a missing thumbnail still lets the title be set.
    /// </summary>
    void RefreshView() {
        if (m_locationPrettyNameText == null) {
            LogIt.Error(this, "null m_locationPrettyNameText");
        } else {
            m_locationPrettyNameText.text = ViewModel.LocalizedPrettyName;
        }

        if (m_locationThumbnailImage == null) {
            LogIt.Error(this, "null m_locationThumbnailImage");
        } else {
            m_locationThumbnailImage.sprite = ViewModel.LocationThumbnailSprite;
        }
    }
}
