/*
 * Drives a popup from its isOn flag, checked every frame in Update. Turning on runs the intro
 * start and end hooks in the same frame, and turning off runs the outro hooks, whose end
 * deactivates the object. The hooks keep the transition flags and interactability in step, and the
 * Dispatch methods let subclasses fire each hook at moments of their choosing.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A popup that plays an intro when it is turned on and an outro when it is turned off, then
    /// hides. Subclasses hook the four steps.
    /// </summary>
    public class AnimatorPopup : MonoBehaviour
    {
        [SerializeField] private CanvasGroup m_canvasGroup;

        /// <summary>
        /// True from the intro until the outro begins; together with isOn it picks Update's branch.
        /// </summary>
        private bool m_isIn;

        /// <summary>Whether the popup should be showing; the popup service sets it.</summary>
        public bool isOn { get; set; }

        public bool isTransitioningIn { get; protected set; }

        public bool isTransitioningOut { get; protected set; }

        public CanvasGroup canvasGroup
        {
            get { return m_canvasGroup; }
        }

        public bool interactable { get; set; }

        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Clears the state so a popup enabled again later runs its intro afresh.
        /// </summary>
        protected virtual void OnDisable()
        {
            m_isIn = false;
            isTransitioningIn = false;
            isTransitioningOut = false;
        }

        /// <summary>
        /// There are three cases: on and not yet in starts the intro, off and in starts the outro,
        /// and off and never shown simply hides the object. The last case covers isOn being cleared
        /// before the first Update.
        /// </summary>
        protected virtual void Update()
        {
            if (isOn && !m_isIn && !isTransitioningIn)
            {
                m_isIn = true;
                OnIntroStart();
                OnIntroEnd();
            }
            else if (!isOn && m_isIn && !isTransitioningOut)
            {
                // Cleared before the hooks run, so the outro branch fires only once.
                m_isIn = false;
                OnOutroStart();
                OnOutroEnd();
            }
            else if (!isOn && !m_isIn && !isTransitioningIn)
            {
                // Closed before its intro began: it just hides.
                gameObject.SetActive(false);
            }
        }

        protected void DispatchIntroStartEvent()
        {
            OnIntroStart();
        }

        protected void DispatchIntroEndEvent()
        {
            OnIntroEnd();
        }

        protected void DispatchOutroStartEvent()
        {
            OnOutroStart();
        }

        protected void DispatchOutroEndEvent()
        {
            OnOutroEnd();
        }

        protected virtual void OnIntroStart()
        {
            isTransitioningIn = true;
        }

        protected virtual void OnIntroEnd()
        {
            isTransitioningIn = false;
            interactable = true;
            if (m_canvasGroup)
            {
                m_canvasGroup.interactable = true;
            }
        }

        protected virtual void OnOutroStart()
        {
            isTransitioningOut = true;
            // Input is blocked for the whole outro, through both the flag and the optional canvas
            // group.
            interactable = false;
            if (m_canvasGroup)
            {
                m_canvasGroup.interactable = false;
            }
        }

        protected virtual void OnOutroEnd()
        {
            isTransitioningOut = false;
            // Deactivating runs OnDisable, which resets the flags for the next showing.
            gameObject.SetActive(false);
        }
    }
}
