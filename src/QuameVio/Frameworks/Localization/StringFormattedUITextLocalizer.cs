using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
    /// <summary>
    /// Shows the localized text of its id put into a format on the Text beside it: "{0} 15" gives
    /// the text, then 15.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class StringFormattedUITextLocalizer : MonoBehaviour
    {
        [SerializeField] private string m_id;

        private string m_format = "{0}";

        public string format
        {
            get { return m_format; }
            set
            {
                m_format = value;
                GetComponent<Text>().text = string.Format(m_format, Localization.GetText(m_id));
            }
        }
    }
}
