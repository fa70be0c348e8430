/*
 * Closable popup for a finished seasonal event; while it is enabled, its OK button calls the
 * inherited OnCloseClicked, on top of the base class's own enable and disable work.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;


public class SeasonalEventCompletedPopup : ClosePopup
{
    [SerializeField]
    private Button m_OKButton;

    protected override void OnEnable()
    {
        base.OnEnable();

        if ( m_OKButton )
        {
            m_OKButton.onClick.AddListener( OnCloseClicked );
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if ( m_OKButton )
        {
            m_OKButton.onClick.RemoveListener( OnCloseClicked );
        }
    }
}
