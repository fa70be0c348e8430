/*
 * Row shown while quests are locked. It displays the unlock level from QuestManager and, when
 * tapped, opens the locked-quest tooltip just above itself with that level filled in.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LockedQuestItem : MonoBehaviour
    {
        [SerializeField] private Button m_button;
        [SerializeField] private Text m_text;

        void Start()
        {
            m_button.onClick.AddListener(OnClicked);
            m_text.text = Localization.GetText("Level") + " " + QuestManager.GetRequiredLevelToUnlock();
        }

        void OnDestroy()
        {
            // The button may already be destroyed during teardown; Unity's null check then skips
            // removing the listener.
            if (m_button)
            {
                m_button.onClick.RemoveListener(OnClicked);
            }
        }

        void OnClicked()
        {
            var toolTip = ToolTipService.instance.GetToolTip<ToolTipText>("QuestLockedToolTip");

            toolTip.toolTipText.fields = new string[] { QuestManager.GetRequiredLevelToUnlock().ToString() };
            // The text id is assigned on every click and replaces whatever the fetched tooltip
            // held.
            toolTip.toolTipText.id = "DecorationSubTabLocked_Text";

            ToolTipService.instance.OpenAt(toolTip, transform.position + new Vector3(0, 0.5f, 0));

        }
    }
}
