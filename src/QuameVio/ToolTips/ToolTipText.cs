using QuameVio.Frameworks.Localization;

namespace QuameVio.ToolTips
{
    /// <summary>A tooltip that shows a localized text.</summary>
    public class ToolTipText : ToolTipBase
    {
        public UITextLocalizer toolTipText;
    }
}
