// Stand-in for DevExpress XtraBars.Docking2010.Views.Tabbed: TabbedView, documents as the pages of a tab control,
// with the document group's settings and custom header buttons (shown as a strip of buttons above the tabs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTab.Buttons;

namespace DevExpress.XtraBars.Docking2010.Views.Tabbed
{
    public class Document : BaseDocument
    {
        public DocumentGroup Parent => (View as TabbedView)?.DocumentGroups[0];
    }

    public class DocumentGroupProperties
    {
        internal Action Changed;
        private bool showTabHeader = true;

        public bool ShowTabHeader
        {
            get => showTabHeader;
            set { showTabHeader = value; Changed?.Invoke(); }
        }

        public XtraTabbedMdi.CloseTabOnMiddleClick CloseTabOnMiddleClick { get; set; }
        public DefaultBoolean AllowClose { get; set; }
        public CustomHeaderButtonCollection CustomHeaderButtons { get; } = new CustomHeaderButtonCollection();
        public XtraTab.TabHeaderLocation HeaderLocation { get; set; }
        public DefaultBoolean ShowDocumentSelectorButton { get; set; }
        public DefaultBoolean AllowPinTabs { get; set; }
    }

    public class DocumentSelectorProperties
    {
        public bool ShowPreview { get; set; } = true;
    }

    public class DocumentGroup
    {
        private bool visible = true;
        internal Action<bool> VisibleChanged;

        public List<Document> Items { get; } = new List<Document>();

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                VisibleChanged?.Invoke(value);
            }
        }
    }

    public class DockingContainer
    {
        public List<DockingContainer> Nodes { get; } = new List<DockingContainer>();
        public DocumentGroup Element { get; internal set; }
    }

    public class TabbedView : BaseView
    {
        private TabControl tabs;
        private FlowLayoutPanel buttons;
        private readonly Dictionary<BaseDocument, TabPage> pages = new Dictionary<BaseDocument, TabPage>();
        private readonly ImageList images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        private bool selecting;

        public TabbedView()
        {
            DocumentGroupProperties.Changed = ApplyGroupProperties;
            DocumentGroups[0].VisibleChanged = visible =>
            {
                if (tabs != null)
                    tabs.Visible = visible;
            };
            DocumentGroupProperties.CustomHeaderButtons.CollectionChanged += (sender, e) => RebuildButtons();
        }

        public TabbedView(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventHandler CustomHeaderButtonClick;

        public DocumentGroupProperties DocumentGroupProperties { get; } = new DocumentGroupProperties();
        public DocumentSelectorProperties DocumentSelectorProperties { get; } = new DocumentSelectorProperties();
        public List<DocumentGroup> DocumentGroups { get; } = new List<DocumentGroup> { new DocumentGroup() };

        /// <summary>The root of the document groups' layout: one node holding the one group of tabs.</summary>
        public DockingContainer RootContainer
        {
            get
            {
                var root = new DockingContainer();
                if (Documents.Count > 0)
                    root.Nodes.Add(new DockingContainer { Element = DocumentGroups[0] });
                return root;
            }
        }

        protected override BaseDocument CreateDocument() => new Document();

        protected override Control CreateHost()
        {
            var host = new Panel();
            tabs = new TabControl { Dock = DockStyle.Fill, ImageList = images };
            buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Visible = false };
            tabs.SelectedIndexChanged += (sender, e) =>
            {
                if (!selecting && tabs.SelectedTab?.Tag is BaseDocument document)
                    SetActiveDocument(document);
            };
            tabs.MouseUp += (sender, e) =>
            {
                var document = DocumentAt(e.Location);
                if (document == null)
                    return;
                if (e.Button == MouseButtons.Right)
                    ShowDocumentMenu(document, e.Location);
                else if (e.Button == MouseButtons.Middle && DocumentGroupProperties.CloseTabOnMiddleClick == XtraTabbedMdi.CloseTabOnMiddleClick.OnMouseUp && (document.Properties.AllowClose == DefaultBoolean.True || document.Properties.AllowClose == DefaultBoolean.Default && DocumentProperties.AllowClose))
                    Controller.Close(document);
            };
            host.Controls.Add(tabs);
            host.Controls.Add(buttons);
            ApplyGroupProperties();
            RebuildButtons();
            return host;
        }

        private BaseDocument DocumentAt(Point point)
        {
            for (int i = 0; i < tabs.TabCount; i++)
                if (tabs.GetTabRect(i).Contains(point))
                    return tabs.TabPages[i].Tag as BaseDocument;
            return null;
        }

        protected override void ShowDocument(BaseDocument document)
        {
            if (tabs == null || pages.ContainsKey(document) || document.IsFloating)
                return;
            var page = new TabPage(document.Caption) { Tag = document };
            document.Control.Dock = DockStyle.Fill;
            page.Controls.Add(document.Control);
            pages[document] = page;
            DocumentGroups[0].Items.Add((Document)document);
            tabs.TabPages.Add(page);
            UpdatePage(document);
        }

        protected override void HideDocument(BaseDocument document)
        {
            if (!pages.TryGetValue(document, out var page))
                return;
            pages.Remove(document);
            DocumentGroups[0].Items.Remove(document as Document);
            page.Controls.Remove(document.Control);
            tabs.TabPages.Remove(page);
            page.Dispose();
        }

        protected override void SelectDocument(BaseDocument document)
        {
            if (!pages.TryGetValue(document, out var page))
                return;
            selecting = true;
            tabs.SelectedTab = page;
            selecting = false;
        }

        internal override void OnDocumentChanged(BaseDocument document)
        {
            if (pages.ContainsKey(document))
                UpdatePage(document);
            if (document.Form != null)
                document.Form.Text = document.Caption;
        }

        private void UpdatePage(BaseDocument document)
        {
            var page = pages[document];
            page.Text = document.Caption;
            if (document.Image != null)
            {
                images.Images.Add(document.Image);
                page.ImageIndex = images.Images.Count - 1;
            }
            else
                page.ImageIndex = -1;
        }

        private void ApplyGroupProperties()
        {
            if (tabs == null)
                return;
            if (DocumentGroupProperties.ShowTabHeader)
            {
                tabs.Appearance = TabAppearance.Normal;
                tabs.SizeMode = TabSizeMode.Normal;
                tabs.ItemSize = new Size(0, 18);
            }
            else
            {
                tabs.Appearance = TabAppearance.FlatButtons;
                tabs.SizeMode = TabSizeMode.Fixed;
                tabs.ItemSize = new Size(0, 1);
            }
        }

        private void RebuildButtons()
        {
            if (buttons == null)
                return;
            buttons.Controls.Clear();
            foreach (var headerButton in DocumentGroupProperties.CustomHeaderButtons)
            {
                if (!headerButton.Visible)
                    continue;
                var current = headerButton;
                var button = new Button { Text = headerButton.Image == null ? (string.IsNullOrEmpty(headerButton.Caption) ? "…" : headerButton.Caption) : string.Empty, Image = headerButton.Image, AutoSize = true, Enabled = headerButton.Enabled, FlatStyle = FlatStyle.Flat };
                button.Click += (sender, e) =>
                {
                    current.RaiseClick(this);
                    CustomHeaderButtonClick?.Invoke(this, new DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventArgs(current, ActiveDocument));
                };
                buttons.Controls.Add(button);
            }
            buttons.Visible = buttons.Controls.Count > 0;
        }
    }
}
