// Stand-in for DevExpress XtraTabbedMdi: when a middle click closes a tab.
namespace DevExpress.XtraTabbedMdi
{
    public enum CloseTabOnMiddleClick { Default, Never, OnMouseDown, OnMouseUp }
}
