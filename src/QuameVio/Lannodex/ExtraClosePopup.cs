using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A close popup with a second button that also closes it.
    /// </summary>
    public class ExtraClosePopup : ClosePopup
    {
        [SerializeField] private Button m_extraCloseButton;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_extraCloseButton.onClick.AddListener(OnCloseClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
        }
    }
}
