/*
 * ToolTipBase subclass that exposes a Text field for its tooltip content.
 */
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class HeftysTooltipText : QuameVio.ToolTips.ToolTipBase
	{
		public Text tooltipText;
	}
}
