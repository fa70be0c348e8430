using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Asks the player's age: the age typed into the field is sent with AgeReceived when confirmed.
    /// Anything that is not an age keeps the popup waiting.
    /// </summary>
    public class AgeGatePopup : AnimatorPopup
    {
        [SerializeField] private InputField m_ageInput;
        [SerializeField] private Button m_confirmButton;

        public event Action<int> AgeReceived;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_confirmButton.onClick.AddListener(OnConfirmClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_confirmButton.onClick.RemoveListener(OnConfirmClicked);
        }

        private void OnConfirmClicked()
        {
            int age;
            if (!int.TryParse(m_ageInput.text, out age) || age < 0 || age > 150)
            {
                return;
            }
            if (AgeReceived != null)
            {
                AgeReceived(age);
            }
        }
    }
}
