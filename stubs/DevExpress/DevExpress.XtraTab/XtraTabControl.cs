// Stand-in for DevExpress XtraTab: XtraTabControl and XtraTabPage (a TabControl and its TabPages), the header
// enums and the page-changed event (custom header buttons are kept and raise their event when clicked from code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTab.Buttons;

namespace DevExpress.XtraTab
{
    public enum TabHeaderLocation { Top, Bottom, Left, Right }

    public enum TabOrientation { Default, Horizontal, Vertical }

    public enum ClosePageButtonShowMode { Default, InAllTabPageHeaders, InActiveTabPageHeader, InTabControlHeader, InActiveTabPageAndTabControlHeader, InAllTabPagesAndTabControlHeader, InActiveTabPageHeaderAndOnMouseHover }

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page)
        {
            PrevPage = prevPage;
            Page = page;
        }

        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
        public TabPageChangingEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(prevPage, page) { }

        public bool Cancel { get; set; }
    }

    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);

    public class XtraTabPageImageOptions
    {
        private readonly XtraTabPage page;

        internal XtraTabPageImageOptions(XtraTabPage page)
        {
            this.page = page;
        }

        public Image Image
        {
            get => page.Image;
            set => page.Image = value;
        }
    }

    public class XtraTabPage : TabPage
    {
        private Image image;

        public XtraTabPage()
        {
            ImageOptions = new XtraTabPageImageOptions(this);
            UseVisualStyleBackColor = true;
        }

        public XtraTabPageImageOptions ImageOptions { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string Tooltip { get => ToolTipText; set => ToolTipText = value; }
        public bool PageVisible { get; set; } = true;
        public bool PageEnabled { get; set; } = true;
        public DefaultBoolean ShowCloseButton { get; set; }
        public SuperToolTip SuperTip { get; set; }

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                (Parent as XtraTabControl)?.UpdateImages();
            }
        }
    }

    public class XtraTabPageCollection : IEnumerable<XtraTabPage>
    {
        private readonly XtraTabControl owner;

        internal XtraTabPageCollection(XtraTabControl owner)
        {
            this.owner = owner;
        }

        public int Count => owner.BaseTabPages.Count;

        public XtraTabPage this[int index] => (XtraTabPage)owner.BaseTabPages[index];

        public XtraTabPage Add() => Add(string.Empty);

        public XtraTabPage Add(string text)
        {
            var page = new XtraTabPage { Text = text };
            Add(page);
            return page;
        }

        public void Add(XtraTabPage page) => owner.BaseTabPages.Add(page);

        public void AddRange(XtraTabPage[] pages)
        {
            foreach (var page in pages)
                Add(page);
        }

        public void Insert(int index, XtraTabPage page) => owner.BaseTabPages.Insert(index, page);

        public void Remove(XtraTabPage page) => owner.BaseTabPages.Remove(page);

        public void RemoveAt(int index) => owner.BaseTabPages.RemoveAt(index);

        public void Clear() => owner.BaseTabPages.Clear();

        public bool Contains(XtraTabPage page) => owner.BaseTabPages.Contains(page);

        public int IndexOf(XtraTabPage page) => owner.BaseTabPages.IndexOf(page);

        public IEnumerator<XtraTabPage> GetEnumerator()
        {
            foreach (TabPage page in owner.BaseTabPages)
                yield return (XtraTabPage)page;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        private readonly ImageList images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        private XtraTabPage previous;
        private DefaultBoolean showTabHeader;

        public XtraTabControl()
        {
            TabPages = new XtraTabPageCollection(this);
            ImageList = images;
            CustomHeaderButtons.CollectionChanged += (sender, e) => Invalidate();
        }

        public event TabPageChangedEventHandler SelectedPageChanged;
        public event TabPageChangingEventHandler SelectedPageChanging;
        public event EventHandler CloseButtonClick;
        public event DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventHandler CustomHeaderButtonClick;

        public new XtraTabPageCollection TabPages { get; }
        internal TabControl.TabPageCollection BaseTabPages => base.TabPages;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public CustomHeaderButtonCollection CustomHeaderButtons { get; } = new CustomHeaderButtonCollection();
        public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }
        public TabOrientation HeaderOrientation { get; set; }
        public DefaultBoolean MultiLine { get => Multiline ? DefaultBoolean.True : DefaultBoolean.Default; set => Multiline = value == DefaultBoolean.True; }
        public XtraTabbedMdi.CloseTabOnMiddleClick CloseTabOnMiddleClick { get; set; }

        public TabHeaderLocation HeaderLocation
        {
            get => Alignment == TabAlignment.Bottom ? TabHeaderLocation.Bottom : Alignment == TabAlignment.Left ? TabHeaderLocation.Left : Alignment == TabAlignment.Right ? TabHeaderLocation.Right : TabHeaderLocation.Top;
            set => Alignment = value == TabHeaderLocation.Bottom ? TabAlignment.Bottom : value == TabHeaderLocation.Left ? TabAlignment.Left : value == TabHeaderLocation.Right ? TabAlignment.Right : TabAlignment.Top;
        }

        /// <summary>Hiding the headers shrinks them to nothing; the pages still switch from code.</summary>
        public DefaultBoolean ShowTabHeader
        {
            get => showTabHeader;
            set
            {
                showTabHeader = value;
                if (value == DefaultBoolean.False)
                {
                    Appearance2 = TabAppearance.FlatButtons;
                    ItemSize = new Size(0, 1);
                    SizeMode = TabSizeMode.Fixed;
                }
                else
                    SizeMode = TabSizeMode.Normal;
            }
        }

        private TabAppearance Appearance2 { get => base.Appearance; set => base.Appearance = value; }

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set => SelectedTab = value;
        }

        public int SelectedTabPageIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        public void BeginInit() { }

        public void EndInit() => UpdateImages();

        public void BeginUpdate() => SuspendLayout();

        public void EndUpdate() => ResumeLayout();

        public void RaiseCustomHeaderButtonClick(CustomHeaderButton button) => CustomHeaderButtonClick?.Invoke(this, new DevExpress.XtraBars.Docking2010.Views.CustomHeaderButtonEventArgs(button, SelectedTabPage));

        internal void UpdateImages()
        {
            images.Images.Clear();
            foreach (TabPage page in base.TabPages)
            {
                var image = (page as XtraTabPage)?.Image;
                if (image != null)
                {
                    images.Images.Add(image);
                    page.ImageIndex = images.Images.Count - 1;
                }
                else
                    page.ImageIndex = -1;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            UpdateImages();
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            var args = new TabPageChangingEventArgs(previous, e.TabPage as XtraTabPage);
            SelectedPageChanging?.Invoke(this, args);
            if (args.Cancel || (e.TabPage is XtraTabPage page && !page.PageEnabled))
                e.Cancel = true;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var current = SelectedTabPage;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(previous, current));
            previous = current;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Middle && CloseTabOnMiddleClick == XtraTabbedMdi.CloseTabOnMiddleClick.OnMouseUp)
                CloseButtonClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
