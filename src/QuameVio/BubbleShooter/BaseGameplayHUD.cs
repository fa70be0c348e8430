/*
 * Ties a HUD to a shooter and turns its pause button into the PauseRequested event. Init may run
 * again for a new shooter: it first unbinds the old listener so a click raises the event once,
 * then binds and calls Setup, the hook subclasses fill in. Bind and UnBind must stay paired when
 * overridden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>The in-level HUD, bound to a bubble shooter. Its pause button asks for a pause.</summary>
    public class BaseGameplayHUD : MonoBehaviour
    {
        [SerializeField] private Button m_pauseButton;

        private bool m_interactable;

        public event Action PauseRequested;

        public BubbleShooter bubbleShooter { get; private set; }

        public Button pauseButton
        {
            get { return m_pauseButton; }
        }

        public bool isOn { get; set; }

        public bool interactable
        {
            get { return m_interactable; }
            set
            {
                m_interactable = value;
                // Keeps the button in step with the flag, so a HUD that is not interactable cannot
                // request a pause.
                m_pauseButton.interactable = value;
            }
        }

        public void Init(BubbleShooter bubbleShooter)
        {
            if (this.bubbleShooter != null)
            {
                UnBind();
            }
            this.bubbleShooter = bubbleShooter;
            Bind();
            Setup();
        }

        protected virtual void Bind()
        {
            m_pauseButton.onClick.AddListener(HandlePauseClicked);
        }

        protected virtual void UnBind()
        {
            m_pauseButton.onClick.RemoveListener(HandlePauseClicked);
        }

        protected virtual void Setup()
        {
        }

        private void HandlePauseClicked()
        {
            PauseRequested?.Invoke();
        }
    }
}
