// Stand-in for DevExpress XtraEditors.Drawing: the painters of controls. WinForms draws the control itself; a
// painter then draws over its content, which is where subclasses add to it.
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraEditors.Drawing
{
    public class ControlGraphicsInfoArgs : ObjectInfoArgs
    {
        public ControlGraphicsInfoArgs(object viewInfo, GraphicsCache cache, Rectangle bounds)
        {
            ViewInfo = viewInfo;
            Cache = cache;
            Bounds = bounds;
        }

        public object ViewInfo { get; }
    }

    public class BaseControlPainter
    {
        public virtual void Draw(ControlGraphicsInfoArgs info) => DrawContent(info);

        protected virtual void DrawContent(ControlGraphicsInfoArgs info) { }
    }

    public class BaseButtonPainter : BaseControlPainter
    {
    }
}
