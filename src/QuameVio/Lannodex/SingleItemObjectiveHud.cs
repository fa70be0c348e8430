/*
 * Shows a single level objective as an icon with a "completed / required" counter. The quantity
 * setters redraw the text, and the id setter picks the icon sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class SingleItemObjectiveHud : MonoBehaviour
	{
		public RectTransform iconTransform { get { return m_objectiveImage.rectTransform; } }

		/// <summary>
		/// Setting either quantity redraws the counter. For example, 3 completed and 10 required
		/// shows "3 / 10".
		/// </summary>
		public int completedQuantity
		{
			get { return m_completedQuantity ; }
			set
			{
				m_completedQuantity = value;
				UpdateObjectiveText();
			}
		}

		public int requiredQuantity
		{
			get  { return m_requiredQuantity; }
			set
			{
				m_requiredQuantity = value;
				UpdateObjectiveText();
			}
		}

		public string itemId
		{
			get { return m_itemId; }
			// Decoration items get no icon, so the error is logged and the current sprite stays;
			// other ids fall back from the icon database to a Resources sprite and then to the
			// "mivilinBubble" icon.
			set
			{
				m_itemId = value;

				Sprite icon = null;

				if ( m_mivilinDatabase.HasDecorationData( m_itemId ) )
				{
					icon = null;
				}
				else
				{
					icon = m_iconDatabase.GetIcon( m_itemId );
					if ( icon == null )
					{
						icon = Resources.Load<Sprite>( "MissionItemSprites/" + m_itemId );
						if ( icon == null )
						{
							icon = m_iconDatabase.GetIcon( "mivilinBubble" );
						}
					}
				}

				if ( icon == null )
				{
					LogIt.Error( "SingleItemObjectiveHud", "Unable to find an icon for " + m_itemId );
				}
				else
				{
					m_objectiveImage.sprite = icon;
				}
			}
		}

		/// <summary>
		/// Both values are read from the fields each time, so the text stays correct whichever
		/// setter ran last.
		/// </summary>
		private void UpdateObjectiveText()
		{
			m_objectiveText.text = completedQuantity + " / " + requiredQuantity;
		}

		[SerializeField] private Image m_objectiveImage;
		[SerializeField] private Text m_objectiveText;
		[SerializeField] private IconDatabase m_iconDatabase;
		[SerializeField] private MivilinDatabase m_mivilinDatabase;

		private int m_completedQuantity;
		private int m_requiredQuantity;
		private string m_itemId;
	}
}
