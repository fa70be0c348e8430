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

        /// <summary>The values of the text's {0}, {1}... placeholders.</summary>
        public string[] fields;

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
                string text = Localization.GetText(m_id);
                GetComponent<Text>().text = fields == null || fields.Length == 0 ? text : string.Format(text, (object[])fields);
            }
        }
    }
}
