/*
 * Shows the current quest's progress, time left, objective icon and pay-to-advance cost, and
 * raises WinFillEvent when its pay button is pressed. It does not spend anything itself; the
 * subscriber decides what the payment does. Init must run before the popup is shown, because it
 * loads the quest from the service singleton. Until then, Update leaves the texts alone.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup for letting the user use the quest currency.
/// </summary>
public class PapaQuestPayToAdvancePopup : ClosePopup
{
    [SerializeField] private Button m_PayToWinButton;
    [SerializeField] private Text m_progressText;
    [SerializeField] private Image m_objectiveIcon;
    [SerializeField] private Text m_buttonAmountText;
    [SerializeField] private Text m_timerText;
    [SerializeField] private Color m_timerTextColor;
    [SerializeField] private Color m_timerTextAlertColor;
    [SerializeField] private ImageFillMeter m_progressMeter;

    /// <summary>
    /// Cached by Init from the service singleton; it is not set before Init runs.
    /// </summary>
    private PapaQuestService m_papaQuestService;

    public event System.Action WinFillEvent;

    /// <summary>
    /// Quest state read in Init. While this is null, Update skips every text refresh.
    /// </summary>
    private ActivePapaQuest quest;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The click listener is added on enable and removed on disable, so re-enabling the popup
        // never stacks a second listener.
        m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unity's object truth test is false for a destroyed button, so removal is skipped during
        // teardown.
        if(m_PayToWinButton)
            m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
    }

    protected override void Update()
    {
        if (quest != null)
        {
            m_PayToWinButton.gameObject.SetActive(true);

            // Progress comes from the per-player state, and the target comes from the static quest
            // definition; for example, progress 3 with amount 10 shows "3/10".
            m_progressText.text = string.Empty + quest.progress + "/" + ActivePapaQuest.quest.amount;
            m_timerText.text = quest.TimeRemainingText();
            // Under five hours left, for example 4.5 hours, the timer switches to the alert
            // colour; at exactly 5 hours or more it uses the normal colour.
            if (quest.TimeRemaining().TotalHours < 5)
            {
                m_timerText.color = m_timerTextAlertColor;
            }
            else
            {
                m_timerText.color = m_timerTextColor;
            }
            // An empty remaining-time text is treated as expired and replaced after the colour is
            // chosen.
            if (m_timerText.text == string.Empty) m_timerText.text = "EXPIRED";
        }
        base.Update();
    }

    public override void ClearListeners()
    {
        // Drops all WinFillEvent subscribers along with the base listeners, so a reused popup does
        // not call old handlers.
        WinFillEvent = null;
        base.ClearListeners();
    }

    public void Init()
    {
        m_papaQuestService = PapaQuestService.instance;
        quest = m_papaQuestService.GetCurrentQuestState();
        m_papaQuestService.DisplayCurrentState();
        // The meter starts from the progress the player last viewed, not the current progress.
        m_progressMeter.SetInitialValue(m_papaQuestService.GetUserViewedProgress());
        if (!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
        {
            m_objectiveIcon.sprite = m_papaQuestService.GetIcon(ActivePapaQuest.quest.questIcon);
        }
        // The cost text is set only when the label exists and a quest is loaded.
        if (m_buttonAmountText && quest != null)
        {
            m_buttonAmountText.text = string.Empty + Localization.ConvertInt(quest.PayToWinCost());
        }
    }

    protected virtual void OnPayToWinClicked()
    {
        // With no subscribers the event is null, so a click does nothing.
        if (WinFillEvent != null)
        {
            WinFillEvent();
        }
    }
}
