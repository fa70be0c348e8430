using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
    /// <summary>
    /// Shows the localized text of its id on the Text beside it.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class UITextLocalizer : MonoBehaviour
    {
        [SerializeField] private string m_id;

        public string id
        {
            get { return m_id; }
            set
            {
                m_id = value;
                Refresh();
            }
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (!string.IsNullOrEmpty(m_id))
            {
                GetComponent<Text>().text = Localization.GetText(m_id);
            }
        }
    }
}
