// Stand-in for DevExpress XtraBars.Ribbon: RibbonForm (a form with a ribbon and status bar), RibbonStatusBar (a
// status strip of bar item links) and ApplicationMenu (the application button's menu).
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonForm : XtraForm
    {
        private RibbonControl ribbon;

        public RibbonControl Ribbon
        {
            get => ribbon;
            set
            {
                ribbon = value;
                if (ribbon != null && ribbon.Parent == null)
                    Controls.Add(ribbon);
            }
        }

        public RibbonStatusBar StatusBar { get; set; }
        public bool AllowDisplayRibbon { get; set; } = true;
        public bool AllowMdiBar { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowRibbonFormGlass { get; set; }
        public RibbonVisibility RibbonVisibility { get; set; }
    }

    public class RibbonStatusBar : Control
    {
        private readonly StatusStrip strip = new StatusStrip { Dock = DockStyle.Fill, SizingGrip = false };
        private RibbonControl ribbon;

        public RibbonStatusBar()
        {
            ItemLinks = new BarItemLinks(this);
            ItemLinks.CollectionChanged += (sender, e) => Rebuild();
            Dock = DockStyle.Bottom;
            Height = 24;
            Controls.Add(strip);
        }

        public BarItemLinks ItemLinks { get; }
        public bool ShowSizeGrip { get => strip.SizingGrip; set => strip.SizingGrip = value; }

        public RibbonControl Ribbon
        {
            get => ribbon;
            set
            {
                ribbon = value;
                if (ribbon != null)
                    ribbon.StatusBar = this;
            }
        }

        private void Rebuild()
        {
            strip.Items.Clear();
            ItemLinks.FillToolStrip(strip.Items, false, strip);
            foreach (ToolStripItem item in strip.Items)
                if (item is ToolStripLabel label && label.Tag == null)
                    label.Alignment = ToolStripItemAlignment.Left;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Rebuild();
        }
    }

    public class ApplicationMenu : PopupMenu
    {
        public ApplicationMenu() { }

        public ApplicationMenu(IContainer container) : base(container) { }

        public Control RightPaneControlContainer { get; set; }
        public Control BottomPaneControlContainer { get; set; }
        public bool ShowRightPane { get; set; }
        public int RightPaneWidth { get; set; }
    }
}
