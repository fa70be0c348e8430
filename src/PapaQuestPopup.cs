/*
 * Shows the active quest's timer, progress count, blurb and icon, and plays its own scale-and-move
 * intro and outro tweens. Init pulls the current state from the PapaQuestService singleton. It
 * starts the fill meter at the last progress the player saw, aims it at the real progress, and
 * then records that progress as seen. Each frame, Update refreshes the texts and compares isOn
 * with isIn and the transition flags to start an intro or outro. The completed flag is read once
 * in Init and again whenever the meter reports that its transition is done. PayToWin passes the
 * pay button click to a single expected listener.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using QuameVio.Frameworks.Localization;

public class PapaQuestPopup : ClosePopup
{
	[SerializeField] private Button m_OKButton;
	[SerializeField] private Button m_PayToWinButton;
	[SerializeField] private Transform m_timerBar;
	[SerializeField] private Text m_timerText;
	[SerializeField] private Color m_timerTextColor;
	[SerializeField] private Color m_timerTextAlertColor;
	[SerializeField] private Text m_progressText;
	[SerializeField] private Image m_objectiveIcon;
	[SerializeField] private Text m_blurbText;
	[SerializeField] private ImageFillMeter m_progressMeter;
	public Transform movementTarget;

	/// <summary>
	/// A second listener is still added after the error is logged, so every attached handler runs
	/// on a click.
	/// </summary>
	public event Action PayToWin
	{
		add
		{
			if (m_payToWin != null)
			{
				LogIt.Error(this,"Adding another listener to PayToWin");
			}
			m_payToWin += value;
		}
		remove { m_payToWin -= value; }
	}

	private Action m_payToWin;

	private PapaQuestService m_papaQuestService;
	private ActivePapaQuest quest;

	private bool completed;

	/// <summary>
	/// Drops any pay-to-win handlers still attached, with a warning if there were any, before the
	/// base class clears its own listeners.
	/// </summary>
	public override void ClearListeners()
	{
		if(m_payToWin != null)
		{
			LogIt.Warn(this,"Listeners still exist on ClearListeners");
		}
		m_payToWin = null;
		base.ClearListeners();
	}

	private bool isIn;
	private bool firstLoad = true;
	/// <summary>
	/// Length in seconds of each half of a tween. The scale tweens and the move to the attach point
	/// use twice this, so at 0.2 a full intro or outro takes 0.4 s.
	/// </summary>
	private float popupSpeed = .2f;

	protected override void OnEnable()
	{
		base.OnEnable ();
		if (m_OKButton)
		{
			m_OKButton.onClick.AddListener(OnCloseClicked);
		}
		if (m_PayToWinButton) {
			m_PayToWinButton.onClick.AddListener(OnPayToWinClicked);
		}

		// On the first enable the object switches itself off, so the popup starts hidden and its
		// OnDisable removes the listeners added just above. Init clears the flag, so if Init runs
		// first this step is skipped.
		if (firstLoad) {
			gameObject.SetActive (false);
			firstLoad = false;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable ();
		if (m_OKButton)
		{
			m_OKButton.onClick.RemoveListener(OnCloseClicked);
		}
		if (m_PayToWinButton) {
			m_PayToWinButton.onClick.RemoveListener(OnPayToWinClicked);
		}
	}

	/// <summary>
	/// Does not call the base version. It marks the intro as finished and turns interaction on only
	/// if it is not already on.
	/// </summary>
	protected override void OnIntroEnd()
	{
		if (isTransitioningOut) {
			LogIt.Error(this,"Unexpected intro ending while outro is already running");
		}
		isTransitioningIn = false;
		isIn = true;
		if (canvasGroup && !interactable) {
			interactable = true;
			canvasGroup.interactable = true;
		}
	}

	public void Start()
	{
		// The meter raises this event when its fill animation ends, so completion is read again
		// once the new progress has been shown.
		m_progressMeter.TransitionDoneEvent += CheckIfComplete;
	}

	/// <summary>
	/// Order matters. The meter's start value must be read before UpdateUserViewedProgress
	/// overwrites the seen progress. For example, with 3 seen, 5 done and 10 needed, the meter goes
	/// from 0.3 to 0.5. GetCurrentQuestState also sets the static ActivePapaQuest.quest that the
	/// lines below read.
	/// </summary>
	public void Init()
	{
		firstLoad = false;
		m_papaQuestService = PapaQuestService.instance;
		quest = m_papaQuestService.GetCurrentQuestState();
		m_papaQuestService.DisplayCurrentState();
		m_progressMeter.SetInitialValue(m_papaQuestService.GetUserViewedProgress());
		m_progressMeter.fillAmount = quest.GetProgressRatio();
		m_papaQuestService.UpdateUserViewedProgress();
		CheckIfComplete(0);
		m_timerBar.gameObject.SetActive (true);
		m_PayToWinButton.gameObject.SetActive (true);
		if (!string.IsNullOrEmpty (ActivePapaQuest.quest.blurbID)) {
			// The localized blurb is a format string whose first placeholder receives the quest's
			// target amount.
			m_blurbText.text = string.Format(Localization.GetText(ActivePapaQuest.quest.blurbID), ActivePapaQuest.quest.amount);
		}
		if (!string.IsNullOrEmpty (ActivePapaQuest.quest.questIcon)) {
			this.m_objectiveIcon.sprite = m_papaQuestService.GetIcon (ActivePapaQuest.quest.questIcon);
		}
	}

	/// <summary>
	/// The fill value is ignored. The flag always comes from the service's hasCompletedQuest, which
	/// also counts a paid win.
	/// </summary>
	public void CheckIfComplete(float fill)
	{
		completed = m_papaQuestService.hasCompletedQuest;
	}

	public void StartAnimationForPopup()
	{
		DispatchIntroStartEvent();

		// The scale tween's completion callback is what ends the intro.
		movementTarget.DOScale (Vector3.one, popupSpeed * 2).SetAutoKill(true).OnComplete(OnTranstioningInComplete);

		// These two blended moves go 3 units up and then 3 down after a delay of one half, giving
		// a hop with no net vertical change.
		movementTarget.DOBlendableMoveBy (Vector3.up * 3, popupSpeed, false).SetEase (Ease.OutCirc).SetAutoKill (true);
		movementTarget.DOBlendableMoveBy (-Vector3.up * 3, popupSpeed, false).SetEase (Ease.InCirc).SetDelay (popupSpeed).SetAutoKill (true);

		// The distance is taken once, when the tween starts, so the popup travels to where the
		// attach point was at that moment.
		Vector3 distance = NewPopupService.Instance.attachPoint.position - movementTarget.position;
		movementTarget.DOBlendableMoveBy (distance, popupSpeed * 2).SetAutoKill (true);

	}

	private void OnTranstioningInComplete()
	{
		isIn = true;
		isTransitioningIn = false;

		DispatchIntroEndEvent ();
	}

	/// <summary>
	/// Mirrors the intro. It scales to zero, dips 3 units down and back up, and moves by the offset
	/// of movementTarget from this object's transform, measured when the outro starts.
	/// </summary>
	private void TransitionOut()
	{
		DispatchOutroStartEvent ();

		movementTarget.DOScale (Vector3.zero, popupSpeed * 2).SetAutoKill (true).OnComplete(TransitionOutComplete);
		movementTarget.DOBlendableMoveBy (-Vector3.up * 3, popupSpeed, false).SetEase(Ease.OutCirc).SetAutoKill(true);
		movementTarget.DOBlendableMoveBy (Vector3.up * 3, popupSpeed, false).SetEase(Ease.InCirc).SetDelay (popupSpeed).SetAutoKill (true);
		movementTarget.DOBlendableMoveBy (movementTarget.position - transform.position, popupSpeed * 2, false).SetAutoKill (true);
	}

	private void TransitionOutComplete()
	{
		isIn = false;
		isTransitioningOut = false;

		DispatchOutroEndEvent ();
	}

	/// <summary>
	/// With no listener attached, a click only logs an error.
	/// </summary>
	protected virtual void OnPayToWinClicked()
	{
		if (m_payToWin == null)
		{
			LogIt.Error(this,"Want to win but no one noticed");
		}
		else
		{
			m_payToWin();
		}
	}

	/// <summary>
	/// When the quest is complete, the timer bar is hidden and a localized "Complete!" replaces the
	/// count. Otherwise the timer text turns to the alert colour under 5 hours left (4 h 59 m shows
	/// alert, 5 h does not), and progress reads like "3/10".
	/// </summary>
	protected override void Update ()
	{
		if (quest != null) {
			if (completed) {
				if (m_timerBar == null || m_timerBar.gameObject == null) {
					LogIt.Error (this, "null m_timerBar or gameObject");
				} else {
					m_timerBar.gameObject.SetActive (false);
				}
				if (m_progressText == null) {
					LogIt.Error (this, "null m_progressText");
				} else {
					m_progressText.text = Localization.GetText ("Complete!");
				}
			} else {
				if (quest == null) {
					LogIt.Error (this, "null quest");
				} else {
					if (m_timerText == null) {
						LogIt.Error (this, "null m_timerText");
					} else {
						m_timerText.text = quest.TimeRemainingText ();
						if (quest.TimeRemaining ().TotalHours < 5.0) {
							m_timerText.color = m_timerTextAlertColor;
						} else {
							m_timerText.color = m_timerTextColor;
						}
					}
					if (m_progressText == null || ActivePapaQuest.quest == null) {
						LogIt.Error (this, "null m_progressText or quest");
					} else {
						m_progressText.text = string.Empty + quest.progress + "/" + ActivePapaQuest.quest.amount;
					}
				}
			}
		}

		// isIn flips only in the tween completion callbacks, so while a tween runs it stays
		// unchanged and a transition is not started twice.
		if (isOn && !isTransitioningIn && !isIn) {
			StartAnimationForPopup ();
		} else if (!isOn && !isTransitioningOut && isIn) {
			TransitionOut ();
		}
	}
}
