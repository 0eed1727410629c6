// Stand-in for DevExpress XtraTreeList: TreeList, records in a tree with columns, shown here through an owner-drawn
// TreeView (each node's columns side by side); data comes from a list, or from a source that serves the tree itself
// (IVirtualTreeListData), and the custom-draw events let callers paint cells, images and the empty area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class VirtualTreeGetChildNodesInfo
    {
        internal VirtualTreeGetChildNodesInfo(object node)
        {
            Node = node;
        }

        public object Node { get; }
        public IEnumerable Children { get; set; }
    }

    public class VirtualTreeGetCellValueInfo
    {
        internal VirtualTreeGetCellValueInfo(object node, TreeListColumn column)
        {
            Node = node;
            Column = column;
        }

        public object Node { get; }
        public TreeListColumn Column { get; }
        public object CellData { get; set; }
    }

    public class VirtualTreeSetCellValueInfo
    {
        internal VirtualTreeSetCellValueInfo(object node, TreeListColumn column, object oldCellData, object newCellData)
        {
            Node = node;
            Column = column;
            OldCellData = oldCellData;
            NewCellData = newCellData;
        }

        public object Node { get; }
        public TreeListColumn Column { get; }
        public object OldCellData { get; }
        public object NewCellData { get; }
        public bool Cancel { get; set; }
    }

    public class CustomDrawNodeCellEventArgs : EventArgs
    {
        internal CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, TreeListNode node, TreeListColumn column, string cellText, AppearanceObject appearance)
        {
            Cache = cache;
            Bounds = bounds;
            Node = node;
            Column = column;
            CellText = cellText;
            Appearance = appearance;
        }

        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public string CellText { get; set; }
        public object CellValue => Node.GetValue(Column);
        public AppearanceObject Appearance { get; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

    public class CustomDrawNodeImagesEventArgs : EventArgs
    {
        internal CustomDrawNodeImagesEventArgs(GraphicsCache cache, Rectangle bounds, TreeListNode node)
        {
            Cache = cache;
            Bounds = bounds;
            Node = node;
        }

        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public Rectangle SelectRect => Bounds;
        public TreeListNode Node { get; }
        public int SelectImageIndex { get; set; } = -1;
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeImagesEventHandler(object sender, CustomDrawNodeImagesEventArgs e);

    /// <summary>Paints the background of an area as a tree list does without a handler.</summary>
    public class EmptyAreaPainter
    {
        public void DrawObject(ObjectInfoArgs args)
        {
            using (var brush = new SolidBrush(SystemColors.Window))
                args.Graphics.FillRectangle(brush, args.Bounds);
        }
    }

    public class CustomDrawEmptyAreaEventArgs : EventArgs
    {
        internal CustomDrawEmptyAreaEventArgs(GraphicsCache cache, Rectangle bounds, Rectangle emptyRows, AppearanceObject appearance)
        {
            Cache = cache;
            Bounds = bounds;
            EmptyRows = emptyRows;
            Appearance = appearance;
            ObjectArgs = new ObjectInfoArgs { Bounds = bounds, Cache = cache };
        }

        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public Rectangle EmptyRows { get; }
        public AppearanceObject Appearance { get; }
        public EmptyAreaPainter Painter { get; } = new EmptyAreaPainter();
        public ObjectInfoArgs ObjectArgs { get; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawEmptyAreaEventHandler(object sender, CustomDrawEmptyAreaEventArgs e);

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(TreeListMenu menu, Point point)
        {
            Menu = menu;
            Point = point;
        }

        public TreeListMenu Menu { get; }
        public Point Point { get; }
        public bool Allow { get; set; } = true;
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
        {
            OldNode = oldNode;
            Node = node;
        }

        public TreeListNode OldNode { get; }
        public TreeListNode Node { get; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class TreeListOptionsMenu
    {
        public bool EnableNodeMenu { get; set; } = true;
        public bool EnableColumnMenu { get; set; } = true;
        public bool ShowExpandCollapseItems { get; set; } = true;
    }

    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool EnableFiltering { get; set; }
    }

    public class TreeListOptionsView
    {
        public bool ShowIndicator { get; set; } = true;
        public bool ShowColumns { get; set; } = true;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public bool ShowRoot { get; set; } = true;
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class TreeList : Control, ISupportInitialize
    {
        private readonly Panel emptyArea = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.Window, Visible = false };
        private readonly TreeView view = new TreeView { Dock = DockStyle.Fill, DrawMode = TreeViewDrawMode.OwnerDrawText, HideSelection = false, FullRowSelect = true, ShowLines = true, BorderStyle = BorderStyle.None };
        private object dataSource;
        private TreeListNode focusedNode;
        private int updateCount;
        private int nextId;

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            NodesIterator = new TreeListNodesIterator(this);
            view.DrawNode += OnDrawNode;
            view.AfterSelect += (sender, e) => SetFocusedNode(e.Node?.Tag as TreeListNode, false);
            view.AfterExpand += (sender, e) => { if (e.Node.Tag is TreeListNode node) node.Expanded = true; };
            view.AfterCollapse += (sender, e) => { if (e.Node.Tag is TreeListNode node) node.Expanded = false; };
            view.MouseUp += OnViewMouseUp;
            view.KeyDown += (sender, e) => OnKeyDown(e);
            emptyArea.Paint += (sender, e) => PaintEmptyArea(e.Graphics);
            emptyArea.Resize += (sender, e) => emptyArea.Invalidate();
            Controls.Add(view);
            Controls.Add(emptyArea);
            view.Resize += (sender, e) => view.Invalidate();
        }

        public interface IVirtualTreeListData
        {
            void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info);

            void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info);

            void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info);
        }

        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
        public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages;
        public event CustomDrawEmptyAreaEventHandler CustomDrawEmptyArea;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;

        public TreeListColumnCollection Columns { get; }
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
        public TreeListNodesIterator NodesIterator { get; }
        public List<TreeListNode> Selection { get; } = new List<TreeListNode>();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string KeyFieldName { get; set; } = string.Empty;
        public string ParentFieldName { get; set; } = string.Empty;
        public int VisibleNodesCount => CountVisible(Nodes);

        public object SelectImageList
        {
            get => view.ImageList;
            set => view.ImageList = value as ImageList;
        }

        public object DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is IBindingList oldList)
                    oldList.ListChanged -= OnListChanged;
                dataSource = value;
                if (dataSource is IBindingList newList)
                    newList.ListChanged += OnListChanged;
                RefreshDataSource();
            }
        }

        public TreeListNode FocusedNode
        {
            get => focusedNode;
            set => SetFocusedNode(value, true);
        }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            if (updateCount == 0)
                view.Invalidate();
        }

        public void BeginInit() { }

        public void EndInit() => RefreshDataSource();

        public object GetDataRecordByNode(TreeListNode node) => node?.Record;

        public TreeListNode FindNodeByID(int id)
        {
            TreeListNode found = null;
            NodesIterator.DoOperation(node =>
            {
                if (node.Id == id)
                    found = node;
            });
            return found;
        }

        public void MakeNodeVisible(TreeListNode node) => node?.ViewNode?.EnsureVisible();

        public void ExpandAll() => view.ExpandAll();

        public void CollapseAll() => view.CollapseAll();

        public void ClearNodes()
        {
            Nodes.Clear();
            view.Nodes.Clear();
        }

        /// <summary>Builds the nodes anew from the data source, keeping which records were expanded and focused.</summary>
        public void RefreshDataSource()
        {
            var expanded = new HashSet<object>();
            NodesIterator.DoOperation(node =>
            {
                if (node.Expanded && node.Record != null)
                    expanded.Add(node.Record);
            });
            var focusedRecord = focusedNode?.Record;
            Nodes.Clear();
            Selection.Clear();
            focusedNode = null;
            nextId = 0;
            if (dataSource != null)
                foreach (var record in GetChildren(dataSource, true))
                    Nodes.Add(CreateNode(record, null, 0));
            view.BeginUpdate();
            view.Nodes.Clear();
            foreach (var node in Nodes)
                view.Nodes.Add(CreateViewNode(node, expanded));
            view.EndUpdate();
            emptyArea.Visible = Nodes.Count == 0 && CustomDrawEmptyArea != null;
            view.Visible = !emptyArea.Visible;
            emptyArea.Invalidate();
            if (focusedRecord != null)
                NodesIterator.DoOperation(node =>
                {
                    if (focusedNode == null && ReferenceEquals(node.Record, focusedRecord))
                        SetFocusedNode(node, true);
                });
            view.Invalidate();
        }

        private IEnumerable GetChildren(object record, bool isRoot)
        {
            if (dataSource is IVirtualTreeListData virtualData)
            {
                var info = new VirtualTreeGetChildNodesInfo(record);
                virtualData.VirtualTreeGetChildNodes(info);
                if (info.Children != null)
                    return info.Children;
            }
            else if (record is IVirtualTreeListData recordData)
            {
                var info = new VirtualTreeGetChildNodesInfo(record);
                recordData.VirtualTreeGetChildNodes(info);
                if (info.Children != null)
                    return info.Children;
            }
            return isRoot ? ListBindingHelper.GetList(record) as IEnumerable ?? new object[0] : new object[0];
        }

        private TreeListNode CreateNode(object record, TreeListNode parent, int depth)
        {
            var node = new TreeListNode(this, record, parent) { Id = nextId++ };
            if (depth < 64)
                foreach (var child in GetChildren(record, false))
                    node.Nodes.Add(CreateNode(child, node, depth + 1));
            return node;
        }

        private TreeNode CreateViewNode(TreeListNode node, HashSet<object> expanded)
        {
            var viewNode = new TreeNode(GetNodeText(node)) { Tag = node };
            node.ViewNode = viewNode;
            foreach (var child in node.Nodes)
                viewNode.Nodes.Add(CreateViewNode(child, expanded));
            if (node.Record != null && expanded.Contains(node.Record))
                viewNode.Expand();
            return viewNode;
        }

        internal object GetNodeCellValue(TreeListNode node, TreeListColumn column)
        {
            if (node == null || column == null)
                return null;
            var source = dataSource as IVirtualTreeListData ?? node.Record as IVirtualTreeListData;
            if (source != null)
            {
                var info = new VirtualTreeGetCellValueInfo(node.Record, column);
                source.VirtualTreeGetCellValue(info);
                return info.CellData;
            }
            var property = string.IsNullOrEmpty(column.FieldName) ? null : TypeDescriptor.GetProperties(node.Record)[column.FieldName];
            return property?.GetValue(node.Record);
        }

        public void SetNodeValue(TreeListNode node, TreeListColumn column, object value)
        {
            var source = dataSource as IVirtualTreeListData ?? node.Record as IVirtualTreeListData;
            if (source != null)
            {
                var info = new VirtualTreeSetCellValueInfo(node.Record, column, GetNodeCellValue(node, column), value);
                source.VirtualTreeSetCellValue(info);
            }
            else
                TypeDescriptor.GetProperties(node.Record)[column.FieldName]?.SetValue(node.Record, value);
            view.Invalidate();
        }

        private IEnumerable<TreeListColumn> VisibleColumns => Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex);

        private string GetNodeText(TreeListNode node) => string.Join("    ", VisibleColumns.Select(column => Convert.ToString(GetNodeCellValue(node, column))));

        private void OnDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (!(e.Node.Tag is TreeListNode node) || e.Bounds.IsEmpty)
                return;
            var cache = new GraphicsCache(e.Graphics);
            var selected = (e.State & TreeNodeStates.Selected) != 0;
            var x = e.Bounds.Left;
            var imageArgs = new CustomDrawNodeImagesEventArgs(cache, new Rectangle(x, e.Bounds.Top, 16, Math.Min(16, e.Bounds.Height)), node);
            CustomDrawNodeImages?.Invoke(this, imageArgs);
            if (imageArgs.Handled)
                x += 18;
            var columns = VisibleColumns.ToList();
            var width = Math.Max(40, (view.ClientSize.Width - x) / Math.Max(1, columns.Count));
            using (var back = new SolidBrush(selected ? SystemColors.Highlight : view.BackColor))
                e.Graphics.FillRectangle(back, new Rectangle(x, e.Bounds.Top, view.ClientSize.Width - x, e.Bounds.Height));
            foreach (var column in columns)
            {
                var bounds = new Rectangle(x, e.Bounds.Top, width, e.Bounds.Height);
                var appearance = new AppearanceObject();
                appearance.ForeColor = selected ? SystemColors.HighlightText : view.ForeColor;
                var args = new CustomDrawNodeCellEventArgs(cache, bounds, node, column, Convert.ToString(GetNodeCellValue(node, column)), appearance);
                CustomDrawNodeCell?.Invoke(this, args);
                if (!args.Handled)
                    TextRenderer.DrawText(e.Graphics, args.CellText, appearance.Options.UseFont ? appearance.Font : view.Font, bounds, appearance.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
                x += width;
            }
        }

        private void OnViewMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var viewNode = view.GetNodeAt(e.Location);
            var node = viewNode?.Tag as TreeListNode;
            if (node != null)
                FocusedNode = node;
            var menu = node != null ? new TreeListNodeMenu(this, node) : new TreeListMenu(this);
            var args = new PopupMenuShowingEventArgs(menu, e.Location) { Allow = node == null || OptionsMenu.EnableNodeMenu };
            PopupMenuShowing?.Invoke(this, args);
            if (args.Allow && menu.Items.Count > 0)
                menu.ShowPopup(view, e.Location);
        }

        private void SetFocusedNode(TreeListNode node, bool selectInView)
        {
            if (focusedNode == node)
                return;
            var old = focusedNode;
            focusedNode = node;
            Selection.Clear();
            if (node != null)
                Selection.Add(node);
            if (selectInView && node?.ViewNode != null)
                view.SelectedNode = node.ViewNode;
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (updateCount > 0)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(RefreshDataSource));
            else
                RefreshDataSource();
        }

        private static int CountVisible(IEnumerable<TreeListNode> nodes)
        {
            var count = 0;
            foreach (var node in nodes)
                count += 1 + (node.Expanded ? CountVisible(node.Nodes) : 0);
            return count;
        }

        /// <summary>Lets CustomDrawEmptyArea paint the tree's area while it has no nodes (the help text of an empty tree).</summary>
        internal void PaintEmptyArea(Graphics graphics)
        {
            if (CustomDrawEmptyArea == null || Nodes.Count > 0)
                return;
            var bounds = emptyArea.ClientRectangle;
            var appearance = new AppearanceObject { BackColor = emptyArea.BackColor };
            var args = new CustomDrawEmptyAreaEventArgs(new GraphicsCache(graphics), bounds, bounds, appearance);
            CustomDrawEmptyArea(this, args);
        }
    }
}
