// Stand-in for DevExpress XtraEditors: IStyleController (a shared look that controls take from a layout control),
// the editors' small enums and the context image of a text editor.
using System;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public interface IStyleController
    {
        AppearanceObject Appearance { get; }
        event EventHandler PropertiesChanged;
    }

    public enum EditValueChangedFiringMode { Default, Buffered }

    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public enum SplitFixedPanel { None, Panel1, Panel2 }

    public enum SplitPanelVisibility { Both, Panel1, Panel2 }

    public enum ImageLocation { Default, MiddleCenter, MiddleLeft, MiddleRight, TopCenter, TopLeft, TopRight, BottomCenter, BottomLeft, BottomRight }

    public class ContextImageOptions
    {
        public Image Image { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public ContextImageAlignment Alignment { get; set; }
    }

    public enum ContextImageAlignment { Near, Far }

    public class StyleController : System.ComponentModel.Component, IStyleController
    {
        public event EventHandler PropertiesChanged;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public Controls.BorderStyles BorderStyle { get; set; }

        public void Refresh() => PropertiesChanged?.Invoke(this, EventArgs.Empty);
    }
}
