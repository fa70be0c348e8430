/*
 * Popup with a play button that passes clicks to a single expected PlayEvent listener, logging
 * whenever that expectation is broken.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    public class MissionPopup : ClosePopup {
        [SerializeField]
        private Button m_playButton;

        /// <summary>
        /// A second listener is still added, but an error is logged when one is already attached.
        /// </summary>
        public event Action PlayEvent {
            add {
                if (m_playEvent != null) {
                    LogIt.Error(this, "Adding another listener to PlayEvent");
                }
                m_playEvent += value;
            }
            remove {
                m_playEvent -= value;
            }
        }

        private event Action m_playEvent;

        /// <summary>
        /// Drops every PlayEvent listener before the base listeners, with a warning if any were
        /// still attached.
        /// </summary>
        public override void ClearListeners() {
            if (m_playEvent != null) {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }

            m_playEvent = null;

            base.ClearListeners();
        }

        protected override void OnEnable() {
            base.OnEnable();

            if (m_playButton) {
                m_playButton.onClick.AddListener(RequestPlayEvent);
            }
        }

        protected override void OnDisable() {
            base.OnDisable();

            if (m_playButton) {
                m_playButton.onClick.RemoveListener(RequestPlayEvent);
            }
        }


        /// <summary>
        /// This method is virtual, so a subclass can change what a play click does. With no
        /// listener it logs an error and returns, so nothing is started.
        /// </summary>
        protected virtual void RequestPlayEvent() {
            if(m_playEvent == null) {
                //If this happens, then things were caught in the chain and the level did not start.  USE THIS LOG TO FIND THAT OBSTRUCTED CHAIN
                LogIt.Error(this, "Want to play but no one noticed");
                return;
            }

            m_playEvent();
        }
    }
}
