// Stand-in for DevExpress Utils.Layout: StackPanel, a panel that lines up its controls (a FlowLayoutPanel).
using System.Windows.Forms;

namespace DevExpress.Utils.Layout
{
    public enum StackPanelDirection { LeftToRight, RightToLeft, TopDown, BottomUp }

    public class StackPanel : FlowLayoutPanel
    {
        private StackPanelDirection layoutDirection;

        public StackPanel()
        {
            WrapContents = false;
        }

        public StackPanelDirection LayoutDirection
        {
            get => layoutDirection;
            set
            {
                layoutDirection = value;
                FlowDirection = value == StackPanelDirection.RightToLeft ? FlowDirection.RightToLeft : value == StackPanelDirection.TopDown ? FlowDirection.TopDown : value == StackPanelDirection.BottomUp ? FlowDirection.BottomUp : FlowDirection.LeftToRight;
            }
        }

        public bool UseSkinIndents { get; set; }
    }
}
