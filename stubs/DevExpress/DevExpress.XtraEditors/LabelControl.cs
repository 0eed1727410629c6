// Stand-in for DevExpress XtraEditors: the simple controls (label, hyperlink label, button, drop-down button,
// panel, group box, split container, splitter), each the nearest WinForms control with the settings callers use.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class LabelControlAppearanceObject : AppearanceObject
    {
    }

    public class LabelControl : Label
    {
        private LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;

        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += (sender, e) => ApplyAppearance();
        }

        public LabelControlAppearanceObject Appearance { get; } = new LabelControlAppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public bool AllowHtmlString { get; set; }

        public new BorderStyles BorderStyle
        {
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Simple;
            set => base.BorderStyle = value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
        }
        public LabelLineOrientation LineOrientation { get; set; }
        public bool LineVisible { get; set; }
        public LabelLineStyle LineStyle { get; set; }
        public LabelControlImageOptions ImageOptions { get; } = new LabelControlImageOptions();
        public IStyleController StyleController { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public string ToolTip { get; set; }
        public LabelImageAlignToText ImageAlignToText { get; set; }

        public new LabelAutoSizeMode AutoSizeMode
        {
            get => autoSizeMode;
            set
            {
                autoSizeMode = value;
                AutoSize = value != LabelAutoSizeMode.None && value != LabelAutoSizeMode.Vertical;
                if (value == LabelAutoSizeMode.Vertical)
                    Height = Math.Max(Height, PreferredHeightFor(Width));
            }
        }

        private int PreferredHeightFor(int width) => TextRenderer.MeasureText(Text ?? string.Empty, Font, new Size(Math.Max(1, width), int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (autoSizeMode == LabelAutoSizeMode.Vertical)
                Height = PreferredHeightFor(Width);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (autoSizeMode == LabelAutoSizeMode.Vertical)
            {
                var height = PreferredHeightFor(Width);
                if (height != Height)
                    Height = height;
            }
        }

        private void ApplyAppearance()
        {
            if (Appearance.Options.UseFont)
                Font = Appearance.Font;
            if (Appearance.Options.UseForeColor)
                ForeColor = Appearance.ForeColor;
            if (Appearance.Options.UseBackColor)
                BackColor = Appearance.BackColor;
            if (Appearance.Image != null)
                Image = Appearance.Image;
            TextAlign = ToContentAlignment(Appearance.TextOptions.HAlignment, Appearance.TextOptions.VAlignment);
        }

        internal static ContentAlignment ToContentAlignment(HorzAlignment horizontal, VertAlignment vertical)
        {
            var column = horizontal == HorzAlignment.Center ? 1 : horizontal == HorzAlignment.Far ? 2 : 0;
            var row = vertical == VertAlignment.Center ? 1 : vertical == VertAlignment.Bottom ? 2 : 0;
            return (ContentAlignment)(1 << (row * 4 + column));
        }
    }

    public enum LabelLineOrientation { Default, Horizontal, Vertical }

    public enum LabelLineStyle { Default, Solid, Dashed }

    public enum LabelImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

    public class LabelControlImageOptions
    {
        public Image Image { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public ImageAlignToText Alignment { get; set; }
    }

    public class HyperlinkClickEventArgs : EventArgs
    {
        public string Link { get; set; }
        public string Text { get; set; }
        public MouseEventArgs MouseArgs { get; set; }
    }

    public delegate void HyperlinkClickEventHandler(object sender, HyperlinkClickEventArgs e);

    public class HyperlinkLabelControl : LabelControl
    {
        public HyperlinkLabelControl()
        {
            Cursor = Cursors.Hand;
            ForeColor = Color.Blue;
        }

        public event HyperlinkClickEventHandler HyperlinkClick;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            HyperlinkClick?.Invoke(this, new HyperlinkClickEventArgs { Link = Text, Text = Text });
        }
    }

    public class SimpleButtonImageOptions
    {
        public Image Image { get; set; }
        public ImageLocation Location { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
        public int ImageIndex { get; set; } = -1;
        public object ImageList { get; set; }
        public ImageAlignToText ImageToTextAlignment { get; set; }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            ImageOptions.Changed += (sender, e) => { };
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public ButtonImageOptionsHolder ImageOptions { get; } = new ButtonImageOptionsHolder();
        public BorderStyles ButtonStyle { get; set; }

        public BorderStyles BorderStyle
        {
            get => ButtonStyle;
            set
            {
                ButtonStyle = value;
                FlatStyle = value == BorderStyles.NoBorder ? FlatStyle.Flat : FlatStyle.Standard;
                if (value == BorderStyles.NoBorder)
                    FlatAppearance.BorderSize = 0;
            }
        }
        public IStyleController StyleController { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public string ToolTip { get; set; }
        public bool AllowFocus { get; set; } = true;
        public bool AllowHtmlDraw { get; set; }
        public bool AutoWidthInLayoutControl { get; set; }
        public ImageLocation ImageLocation { get => ImageOptions.Location; set => ImageOptions.Location = value; }
        public PaintStyles PaintStyle { get; set; }

        private Drawing.BaseControlPainter painter;

        protected virtual Drawing.BaseControlPainter CreatePainter() => new Drawing.BaseButtonPainter();

        protected override void OnPaint(PaintEventArgs pevent)
        {
            PaintImage();
            base.OnPaint(pevent);
            painter = painter ?? CreatePainter();
            painter.Draw(new Drawing.ControlGraphicsInfoArgs(this, new GraphicsCache(pevent.Graphics), ClientRectangle));
        }

        private void PaintImage()
        {
            if (Image != ImageOptions.Image)
            {
                Image = ImageOptions.Image;
                if (Image != null)
                {
                    ImageAlign = ImageOptions.Location == ImageLocation.MiddleCenter ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
                    TextImageRelation = string.IsNullOrEmpty(Text) ? TextImageRelation.Overlay : TextImageRelation.ImageBeforeText;
                }
            }
        }
    }

    public enum PaintStyles { Default, Light }

    public class ButtonImageOptionsHolder : SimpleButtonImageOptions
    {
        public event EventHandler Changed;
    }

    public class DropDownButton : SimpleButton
    {
        public event EventHandler ArrowButtonClick;
        public event CancelEventHandler ShowDropDownControl;

        public object DropDownControl { get; set; }
        public bool ShowArrowButton { get; set; } = true;
        public bool ActAsDropDown { get; set; }
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public XtraBars.BarManager MenuManager { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (ActAsDropDown)
                ShowDropDown();
            else
                base.OnClick(e);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            if (!ActAsDropDown && ShowArrowButton && mevent.X > Width - 16)
            {
                ArrowButtonClick?.Invoke(this, EventArgs.Empty);
                ShowDropDown();
            }
        }

        public void ShowDropDown()
        {
            var cancel = new CancelEventArgs();
            ShowDropDownControl?.Invoke(this, cancel);
            if (cancel.Cancel)
                return;
            var point = PointToScreen(new Point(0, Height));
            if (DropDownControl is XtraBars.PopupMenuBase menu)
                menu.ShowPopup(point);
            else if (DropDownControl is XtraBars.PopupControlContainer container)
                container.ShowPopup(point);
        }

        public void HideDropDown()
        {
            (DropDownControl as XtraBars.PopupMenuBase)?.HidePopup();
            (DropDownControl as XtraBars.PopupControlContainer)?.HidePopup();
        }
    }

    public enum DropDownArrowStyle { Default, SplitButton, Show, Hide }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }

        private BorderStyles borderStyle = BorderStyles.Default;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public bool ShowCaption { get; set; }
        public IStyleController StyleController { get; set; }

        public new BorderStyles BorderStyle
        {
            get => borderStyle;
            set
            {
                borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (Appearance.Options.UseBackColor && BackColor != Appearance.BackColor)
                BackColor = Appearance.BackColor;
            base.OnPaintBackground(e);
        }
    }

    public class GroupControl : PanelControl
    {
        private const int CaptionHeight = 20;

        public GroupControl()
        {
            ShowCaption = true;
            Padding = new Padding(2, CaptionHeight + 2, 2, 2);
        }

        public event DevExpress.XtraBars.Docking2010.BaseButtonEventHandler CustomButtonClick;
        public event DevExpress.XtraBars.Docking2010.BaseButtonEventHandler CustomButtonChecked;

        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public ButtonsPanelControl.GroupBoxButtonCollection CustomHeaderButtons { get; } = new ButtonsPanelControl.GroupBoxButtonCollection();
        public Locations CaptionLocation { get; set; }
        public GroupElementLocation2 GroupStyle { get; set; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowCaption)
                return;
            var bounds = new Rectangle(0, 0, Width, CaptionHeight);
            using (var brush = new SolidBrush(SystemColors.ControlLight))
                e.Graphics.FillRectangle(brush, bounds);
            TextRenderer.DrawText(e.Graphics, Text, AppearanceCaption.Options.UseFont ? AppearanceCaption.Font : Font, new Rectangle(4, 0, Width - 8, CaptionHeight), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }

        internal void RaiseCustomButtonClick(ButtonPanel.IBaseButton button) => CustomButtonClick?.Invoke(this, new DevExpress.XtraBars.Docking2010.BaseButtonEventArgs(button));
    }

    public enum GroupElementLocation2 { Default, Light, Title, Card, Inherited }

    public class SplitGroupPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }

        public new BorderStyles BorderStyle
        {
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Simple;
            set => base.BorderStyle = value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool ShowCaption { get; set; }
        public string Caption { get; set; }
    }

    public class SplitContainerControl : ContainerControl, ISupportInitialize
    {
        private readonly SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
        private SplitFixedPanel fixedPanel = SplitFixedPanel.Panel1;
        private SplitPanelVisibility panelVisibility;
        private bool collapsed;

        public SplitContainerControl()
        {
            Panel1 = new SplitGroupPanel { Dock = DockStyle.Fill };
            Panel2 = new SplitGroupPanel { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(Panel1);
            split.Panel2.Controls.Add(Panel2);
            split.SplitterMoved += (sender, e) => SplitterPositionChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(split);
            Size = new Size(300, 200);
        }

        public event EventHandler SplitterPositionChanged;
        public event SplitGroupPanelCollapsedEventHandler SplitGroupPanelCollapsed;

        public SplitGroupPanel Panel1 { get; }
        public SplitGroupPanel Panel2 { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public bool ShowCaption { get; set; }
        public BorderStyles BorderStyle { get; set; }
        public bool AlwaysScrollActiveControlIntoView { get; set; }
        public SplitCollapsePanel CollapsePanel { get; set; }
        public bool ShowSplitGlyph { get; set; }
        public DefaultBoolean AllowSplitterResize { get; set; }

        public bool Horizontal
        {
            get => split.Orientation == Orientation.Vertical;
            set => split.Orientation = value ? Orientation.Vertical : Orientation.Horizontal;
        }

        public int SplitterPosition
        {
            get => fixedPanel == SplitFixedPanel.Panel2 ? (Horizontal ? split.Width : split.Height) - split.SplitterDistance - split.SplitterWidth : split.SplitterDistance;
            set
            {
                var total = Horizontal ? split.Width : split.Height;
                var distance = fixedPanel == SplitFixedPanel.Panel2 ? total - value - split.SplitterWidth : value;
                if (distance > split.Panel1MinSize && distance < total - split.Panel2MinSize)
                    split.SplitterDistance = distance;
            }
        }

        public SplitFixedPanel FixedPanel
        {
            get => fixedPanel;
            set
            {
                fixedPanel = value;
                split.FixedPanel = value == SplitFixedPanel.Panel1 ? System.Windows.Forms.FixedPanel.Panel1 : value == SplitFixedPanel.Panel2 ? System.Windows.Forms.FixedPanel.Panel2 : System.Windows.Forms.FixedPanel.None;
            }
        }

        public SplitPanelVisibility PanelVisibility
        {
            get => panelVisibility;
            set
            {
                panelVisibility = value;
                split.Panel1Collapsed = value == SplitPanelVisibility.Panel2;
                split.Panel2Collapsed = value == SplitPanelVisibility.Panel1;
            }
        }

        public bool Collapsed
        {
            get => collapsed;
            set
            {
                collapsed = value;
                if (CollapsePanel == SplitCollapsePanel.Panel1 || (CollapsePanel == SplitCollapsePanel.None && fixedPanel == SplitFixedPanel.Panel1))
                    split.Panel1Collapsed = value;
                else
                    split.Panel2Collapsed = value;
                SplitGroupPanelCollapsed?.Invoke(this, new SplitGroupPanelCollapsedEventArgs(value));
            }
        }

        public new ControlCollection Controls => base.Controls;

        public void BeginInit() { }

        public void EndInit() { }

        public void SetPanelCollapsed(bool value) => Collapsed = value;
    }

    public enum SplitCollapsePanel { None, Panel1, Panel2 }

    public class SplitGroupPanelCollapsedEventArgs : EventArgs
    {
        public SplitGroupPanelCollapsedEventArgs(bool collapsed)
        {
            Collapsed = collapsed;
        }

        public bool Collapsed { get; }
    }

    public delegate void SplitGroupPanelCollapsedEventHandler(object sender, SplitGroupPanelCollapsedEventArgs e);

    public class SplitterControl : Splitter
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
    }
}
