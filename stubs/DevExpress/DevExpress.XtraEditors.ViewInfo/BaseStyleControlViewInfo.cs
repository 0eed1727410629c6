// Stand-in for DevExpress XtraEditors.ViewInfo: BaseStyleControlViewInfo, what a control computes to draw itself.
namespace DevExpress.XtraEditors.ViewInfo
{
    public class BaseStyleControlViewInfo
    {
        public BaseStyleControlViewInfo(System.Windows.Forms.Control owner)
        {
            OwnerControl = owner;
        }

        public System.Windows.Forms.Control OwnerControl { get; }
    }
}
