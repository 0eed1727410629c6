// Stand-in for DevExpress XtraBars.Ribbon.BackStageView: what a backstage view computes to draw itself.
namespace DevExpress.XtraBars.Ribbon.BackStageView
{
    public class BackstageViewInfo
    {
        public BackstageViewInfo(BackstageViewControl control)
        {
            Control = control;
        }

        public BackstageViewControl Control { get; }
    }
}
