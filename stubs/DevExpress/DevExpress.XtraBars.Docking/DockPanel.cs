// Stand-in for DevExpress XtraBars.Docking: DockManager and DockPanel, captioned panels docked to a form's sides
// (shown here as docked WinForms panels with a caption bar and a close button, or floating tool windows).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }

    public enum DockVisibility { Visible, Hidden, AutoHide }

    public class ControlContainer : Panel
    {
        public DockPanel Panel => Parent as DockPanel;
    }

    public class DockPanelCancelEventArgs : CancelEventArgs
    {
        public DockPanelCancelEventArgs(DockPanel panel)
        {
            Panel = panel;
        }

        public DockPanel Panel { get; }
    }

    public class DockPanelEventArgs : EventArgs
    {
        public DockPanelEventArgs(DockPanel panel)
        {
            Panel = panel;
        }

        public DockPanel Panel { get; }
    }

    public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);

    public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);

    public class DockPanelOptions
    {
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowMaximizeButton { get; set; }
        public bool ShowMinimizeButton { get; set; }
        public bool ShowAutoHideButton { get; set; }
        public bool AllowFloating { get; set; } = true;
        public bool AllowDockFill { get; set; } = true;
        public bool FloatOnDblClick { get; set; }
        public bool AllowDockAsTabbedDocument { get; set; }
    }

    public class DockPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }

        private readonly Label captionBar = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, Padding = new Padding(4, 0, 0, 0) };
        private readonly Button closeButton = new Button { Text = "✕", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat };
        private DockVisibility visibility = DockVisibility.Visible;
        private DockingStyle dock = DockingStyle.Left;
        private Form floatForm;

        public DockPanel()
        {
            ControlContainer = new ControlContainer { Dock = DockStyle.Fill };
            captionBar.Controls.Add(closeButton);
            closeButton.Click += (sender, e) => Close();
            Controls.Add(ControlContainer);
            Controls.Add(captionBar);
            Width = 200;
        }

        public event DockPanelCancelEventHandler ClosingPanel;
        public event DockPanelEventHandler ClosedPanel;
        public event EventHandler VisibilityChanged;

        public ControlContainer ControlContainer { get; private set; }
        public DockManager DockManager { get; internal set; }
        public DockPanelOptions Options { get; } = new DockPanelOptions();
        public Guid ID { get; set; } = Guid.NewGuid();
        public DockingStyle SavedDock { get; set; }
        public int SavedIndex { get; set; }
        public DockPanel SavedParent { get; set; }
        public Size OriginalSize { get; set; }
        public Size FloatSize { get; set; } = new Size(300, 300);
        public Point FloatLocation { get; set; }
        public Form FloatForm => floatForm;
        public DockPanel ParentPanel => Parent as DockPanel;

        private DockPanel activeChild;

        /// <summary>The child panel shown in front of the others docked in this one (the selected tab of a tabbed container).</summary>
        public DockPanel ActiveChild
        {
            get => activeChild;
            set
            {
                activeChild = value;
                value?.BringToFront();
            }
        }
        public bool Tabbed { get; set; }
        public Image Image { get; set; }
        public string TabText { get; set; }
        public DevExpress.XtraTab.Buttons.CustomHeaderButtonCollection CustomHeaderButtons { get; } = new DevExpress.XtraTab.Buttons.CustomHeaderButtonCollection();
        public int Index => Parent?.Controls.GetChildIndex(this) ?? -1;

        /// <summary>The focused control inside this panel, as its form sees it.</summary>
        public Control ActiveControl
        {
            get => FindForm()?.ActiveControl is Control active && Contains(active) ? active : null;
            set
            {
                var form = FindForm();
                if (form != null && (value == null ? form.ActiveControl != null && Contains(form.ActiveControl) : Contains(value)))
                    form.ActiveControl = value;
            }
        }

        public override string Text
        {
            get => captionBar.Text;
            set => captionBar.Text = value;
        }

        public new DockingStyle Dock
        {
            get => dock;
            set
            {
                dock = value;
                if (value == DockingStyle.Float)
                    MakeFloat();
                else
                    base.Dock = ToDockStyle(value);
            }
        }

        public DockVisibility Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                    return;
                visibility = value;
                Visible = value != DockVisibility.Hidden;
                if (floatForm != null)
                    floatForm.Visible = Visible;
                VisibilityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public new void Show()
        {
            Visibility = DockVisibility.Visible;
            BringToFront();
        }

        public new void Hide() => Visibility = DockVisibility.Hidden;

        public void Close()
        {
            var args = new DockPanelCancelEventArgs(this);
            ClosingPanel?.Invoke(this, args);
            DockManager?.RaiseClosingPanel(args);
            if (args.Cancel)
                return;
            Hide();
            ClosedPanel?.Invoke(this, new DockPanelEventArgs(this));
            DockManager?.RaiseClosedPanel(new DockPanelEventArgs(this));
        }

        public DockPanel AddPanel()
        {
            var panel = new DockPanel { DockManager = DockManager };
            panel.Dock = DockingStyle.Fill;
            ControlContainer.Controls.Add(panel);
            return panel;
        }

        public void DockTo(DockPanel panel) => panel?.ControlContainer.Controls.Add(this);

        public void DockTo(DockingStyle style)
        {
            if (DockManager?.Form != null && Parent != DockManager.Form)
                DockManager.Form.Controls.Add(this);
            Dock = style;
        }

        public void DockAsTab(DockPanel panel) => DockTo(panel);

        public void MakeFloat()
        {
            if (floatForm != null)
                return;
            floatForm = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, Text = Text, Size = FloatSize, StartPosition = FormStartPosition.Manual, Location = FloatLocation };
            floatForm.FormClosing += (sender, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Close();
                }
            };
            Parent?.Controls.Remove(this);
            base.Dock = DockStyle.Fill;
            floatForm.Controls.Add(this);
            if (DockManager?.Form is Form owner)
                floatForm.Owner = owner;
            if (Visible)
                floatForm.Show();
        }

        internal static DockStyle ToDockStyle(DockingStyle style)
        {
            switch (style)
            {
                case DockingStyle.Top: return DockStyle.Top;
                case DockingStyle.Bottom: return DockStyle.Bottom;
                case DockingStyle.Left: return DockStyle.Left;
                case DockingStyle.Right: return DockStyle.Right;
                case DockingStyle.Fill: return DockStyle.Fill;
                default: return DockStyle.None;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && floatForm != null)
            {
                floatForm.Controls.Remove(this);
                floatForm.Dispose();
                floatForm = null;
            }
            base.Dispose(disposing);
        }
    }

    public class DockPanelCollection : Collection<DockPanel>
    {
        public void AddRange(DockPanel[] panels)
        {
            foreach (var panel in panels)
                Add(panel);
        }

        public DockPanel this[string name]
        {
            get
            {
                foreach (var panel in this)
                    if (panel.Name == name)
                        return panel;
                return null;
            }
        }
    }

    public class DockManager : Component, ISupportInitialize
    {
        private ContainerControl form;

        public DockManager() { }

        public DockManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event DockPanelCancelEventHandler ClosingPanel;
        public event DockPanelEventHandler ClosedPanel;
        public event DockPanelEventHandler ActivePanelChanged;

        public DockPanelCollection Panels { get; } = new DockPanelCollection();
        public DockPanelCollection RootPanels { get; } = new DockPanelCollection();
        public DockPanelCollection HiddenPanels { get; } = new DockPanelCollection();
        public System.Collections.Specialized.StringCollection TopZIndexControls { get; } = new System.Collections.Specialized.StringCollection();
        public DevExpress.XtraBars.Docking2010.Views.DockingViewStyle Style { get; set; }
        public BarAndDockingController Controller { get; set; }
        public DockPanel ActivePanel { get; set; }
        public bool DockingOptionsShowCaptionImage { get; set; }
        public object Images { get; set; }
        public BarManager MenuManager { get; set; }

        public ContainerControl Form
        {
            get => form;
            set => form = value;
        }

        public DockPanel this[string name] => Panels[name];

        public DockPanel AddPanel(DockingStyle dock) => AddPanel(dock, Guid.NewGuid());

        /// <summary>A new floating panel at the given screen location.</summary>
        public DockPanel AddPanel(Point floatLocation)
        {
            var panel = AddPanel(DockingStyle.Float);
            panel.FloatLocation = floatLocation;
            return panel;
        }

        public DockPanel AddPanel(DockingStyle dock, Guid id)
        {
            var panel = new DockPanel { DockManager = this, ID = id };
            Panels.Add(panel);
            RootPanels.Add(panel);
            if (dock != DockingStyle.Float)
                form?.Controls.Add(panel);
            panel.Dock = dock;
            return panel;
        }

        /// <summary>Puts a control in the form's client area, the space the docked panels leave.</summary>
        public void AddClientControl(Control control)
        {
            if (form == null || control == null)
                return;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            control.BringToFront();
        }

        public void RemovePanel(DockPanel panel)
        {
            Panels.Remove(panel);
            RootPanels.Remove(panel);
            HiddenPanels.Remove(panel);
            panel.Parent?.Controls.Remove(panel);
        }

        public void BeginUpdate() { }

        public void EndUpdate() { }

        public void BeginInit() { }

        public void EndInit()
        {
            foreach (var panel in RootPanels)
            {
                panel.DockManager = this;
                if (!Panels.Contains(panel))
                    Panels.Add(panel);
            }
            foreach (var panel in HiddenPanels)
            {
                panel.DockManager = this;
                panel.Visibility = DockVisibility.Hidden;
            }
        }

        public void SaveLayoutToXml(string path) { }

        public void RestoreLayoutFromXml(string path) { }

        internal void RaiseClosingPanel(DockPanelCancelEventArgs args) => ClosingPanel?.Invoke(this, args);

        internal void RaiseClosedPanel(DockPanelEventArgs args) => ClosedPanel?.Invoke(this, args);
    }
}
