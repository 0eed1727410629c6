/*
 * Shows a read-only tree of watched values drawn from an ElementListModel, using a DevExpress
 * TreeList in virtual mode. The top-level rows live in records as WatchNode wrappers: an optional
 * root row at index 0, then one row for each Hub entry. Hub list changes and the Refreshed event
 * keep these rows in step. Each WatchNode builds its children lazily from the IValueNode it wraps
 * and mirrors later changes to that child list. Assigning WatchSource unhooks the old model's
 * events and rebuilds the rows, then hooks the new model's events. Those events enable or disable
 * the tree, refresh it and push state updates. Rows can be removed from Hub with the Delete key or
 * the context menu.
 */
using App.Commands.Tables;
using App.Support2;
using App.ViewStates;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using ElementListModel = Editing.ElementListModel;

namespace App.Editors
{
    internal class WatchView : XtraUserControl
    {
        /// <summary>
        /// The top-level rows used as the tree's DataSource. The same instance is reused across
        /// WatchSource changes and is only cleared and refilled.
        /// </summary>
        private WatchRecordList records = new WatchRecordList();
        private ElementListModel watchSource;
        private IContainer components;
        private TreeList watchTreeList;
        private ImageList imageList;

        /// <summary>
        /// Through IVirtualTreeListData, the tree asks this list for each node's cell values and
        /// child list instead of reading bound properties.
        /// </summary>
        private class WatchRecordList : BindingList<WatchNode>, TreeList.IVirtualTreeListData
        {
            public void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info)
            {
                var item = info.Node as WatchNode;
                if (item != null)
                {
                    // Cells are chosen by the column's absolute index, so reordering a column
                    // keeps its value under it.
                    switch (info.Column.AbsoluteIndex)
                    {
                        case 0:
                            info.CellData = item.Name;
                            break;
                        case 1:
                            info.CellData = item.Value;
                            break;
                    }
                }
            }

            /// <summary>
            /// Children come from WatchNode.Children, so a node's child list is built only when the
            /// tree first asks for it.
            /// </summary>
            public void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info)
            {
                var item = info.Node as WatchNode;
                if (item != null)
                {
                    info.Children = item.Children;
                }
            }

            public void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info)
            {
                // Every edit is rejected. Together with Editable = false this keeps the tree
                // read-only.
                info.Cancel = true;
            }
        }

        /// <summary>
        /// Wraps one IValueNode for display, reading its name, value and type live from the wrapped
        /// record.
        /// </summary>
        private class WatchNode : INotifyPropertyChanged
        {
            private readonly IValueNode record;
            private WatchRecordList children;

            public event PropertyChangedEventHandler PropertyChanged;

            public IValueNode Record
            {
                get
                {
                    return record;
                }
            }

            public WatchNode(IValueNode node)
            {
                record = node;
                // The subscription is made only when the wrapped node raises change notifications.
                var notifier = node as INotifyPropertyChanged;
                if (notifier is not null)
                {
                    notifier.PropertyChanged += OnChildElementPropertyChanged;
                }
            }

            private void OnChildElementPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // The change is raised again with this wrapper as sender, so listeners bound to
                // the wrapper see the record's changes.
                PropertyChanged?.Invoke(this, e);
            }

            public string Name
            {
                get
                {
                    return Record.Name;
                }
            }

            public string Value
            {
                get
                {
                    return Record.DisplayValue;
                }
            }

            public bool HasValueChanged
            {
                get
                {
                    return Record.ValueChanged;
                }
            }

            /// <summary>
            /// Forwards the flag to the record. The view passes true for StateChanged and false for
            /// StateChanged2.
            /// </summary>
            public void ApplyUpdate(bool value)
            {
                Record.UpdateValue(value);
            }

            /// <summary>
            /// Maps the record's kind to the icon drawn by OnCustomDrawNodeImages. Some kinds share
            /// an icon: TableReferenceState uses the element reference image and Expression uses
            /// the function image. Any other kind returns null, and no icon is drawn for it.
            /// </summary>
            public Image GetStateImage()
            {
                switch (Record.Type)
                {
                    case ColumnKind.DiscreteState:
                        return ImageResources.DiscreteStateSmall;
                    case ColumnKind.LevelState:
                        return ImageResources.LevelStateSmall;
                    case ColumnKind.ContinuousState:
                        return ImageResources.ContinuousStateSmallImage;
                    case ColumnKind.DirectedState:
                        return ImageResources.DirectedStateSmall;
                    case ColumnKind.QueueState:
                        return ImageResources.QueueStateSmall;
                    case ColumnKind.SizeState:
                        return ImageResources.SizeStateSmall;
                    case ColumnKind.ListState:
                        return ImageResources.ListStateSmall;
                    case ColumnKind.StringState:
                        return ImageResources.StringStateSmall();
                    case ColumnKind.IntegerState:
                        return ImageResources.IntegerStateSmall;
                    case ColumnKind.DateTimeState:
                        return ImageResources.DateTimeStateSmall;
                    case ColumnKind.BooleanState:
                        return ImageResources.BooleanStateSmallImage;
                    case ColumnKind.ElementReferenceState:
                        return ImageResources.ElementReferenceStateSmall;
                    case ColumnKind.ObjectReferenceState:
                        return ImageResources.ObjectReferenceStateSmall;
                    case ColumnKind.ListReferenceState:
                        return ImageResources.ListReferenceStateSmall;
                    case ColumnKind.TableReferenceState:
                        return ImageResources.ElementReferenceStateSmall;
                    case ColumnKind.Element:
                        return ImageResources.Element;
                    case ColumnKind.FixedModel:
                        return ImageResources.FixedModelSmall();
                    case ColumnKind.Function:
                        return ImageResources.FunctionSmall;
                    case ColumnKind.Expression:
                        return ImageResources.FunctionSmall;
                    case ColumnKind.ActivityElement:
                        return ImageResources.ActivityElementSmallImage;
                    case ColumnKind.BatchLogicElement:
                        return ImageResources.BatchLogicElementSmallImage;
                    case ColumnKind.FailureElement:
                        return ImageResources.FailureElementSmall();
                    case ColumnKind.MaterialElement:
                        return ImageResources.MaterialElementSmall;
                    case ColumnKind.MonitorElement:
                        return ImageResources.MonitorElementSmall;
                    case ColumnKind.NetworkElement:
                        return ImageResources.NetworkElementSmall;
                    case ColumnKind.OperationElement:
                        return ImageResources.OperationElementSmall;
                    case ColumnKind.OutputStatisticElement:
                        return ImageResources.OutputStatsElementSmall;
                    case ColumnKind.RoutingGroupElement:
                        return ImageResources.RoutingGroupElementSmall;
                    case ColumnKind.StateStatisticElement:
                        return ImageResources.StateStatsElementSmall();
                    case ColumnKind.StationElement:
                        return ImageResources.StationElementSmall();
                    case ColumnKind.TallyStatisticElement:
                        return ImageResources.TallyStatsElementSmall;
                    case ColumnKind.TimerElement:
                        return ImageResources.TimerElementSmall;
                    case ColumnKind.Token:
                        return ImageResources.TokenSmall;
                    case ColumnKind.Process:
                        return ImageResources.ProcessViewSmall;
                    case ColumnKind.StorageElement:
                        return ImageResources.StorageElementSmall();
                    case ColumnKind.CostCenterElement:
                        return ImageResources.CostCenterElementSmallImage;
                    case ColumnKind.ContainerElement:
                        return ImageResources.ContainerElementSmallImage;
                    case ColumnKind.RegulatorElement:
                        return ImageResources.RegulatorElementSmall;
                    case ColumnKind.TaskSequenceElement:
                        return ImageResources.TaskSequenceElementSmall;
                    case ColumnKind.ChangeoverLogicElement:
                        return ImageResources.ChangeoverLogicElementSmallImage;
                    case ColumnKind.InventoryElement:
                        return ImageResources.InventoryElementSmall;
                    case ColumnKind.ConstraintLogicElement:
                        return ImageResources.ConstraintLogicElementSmallImage;
                    case ColumnKind.PeriodicStatisticElement:
                        return ImageResources.PeriodicStatisticElementSmall;
                    case ColumnKind.NeuralNetworkElement:
                        return ImageResources.NeuralNetworkElementSmall;
                    case ColumnKind.PathPlannerElement:
                        return ImageResources.PathPlannerElementSmall;
                    case ColumnKind.CounterElement:
                        return ImageResources.CounterElementSmallImage;
                    case ColumnKind.StorageBinElement:
                        return ImageResources.StorageBinElementSmall();
                    case ColumnKind.StorageAreaElement:
                        return ImageResources.StorageAreaElementSmall();
                    case ColumnKind.BillOfMaterialsElement:
                        return ImageResources.BillOfMaterialsElementSmallImage;
                    case ColumnKind.BillOfMaterialsGroupElement:
                        return ImageResources.BillOfMaterialsGroupElementSmallImage;
                    case ColumnKind.StockQuant:
                        return ImageResources.StockQuantSmall();
                    case ColumnKind.IndexedItems:
                        return ImageResources.IndexedItemsSmall;
                    case ColumnKind.StockReservationReferenceState:
                        return ImageResources.StockReservationReferenceStateSmall;
                    case ColumnKind.StockRequirement:
                        return ImageResources.StockRequirementSmall;
                    case ColumnKind.InventoryStockReservationReferenceState:
                        return ImageResources.InventoryStockReservationReferenceStateSmall;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Returns true only when the model and its Hub exist and the Hub holds this record.
            /// This method does not touch records; the row goes away through OnItemChanged when Hub
            /// reports the deletion.
            /// </summary>
            public bool RemoveFromHub(ElementListModel model)
            {
                if (model is object && model.Hub is object && model.Hub.Contains(Record))
                {
                    model.Hub.Remove(Record);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The first access that finds source children builds the cache and starts mirroring
            /// the source when it is an IBindingList. If the source children later become null, the
            /// cache is emptied and dropped. Otherwise the existing cache, or null for a node with
            /// no children, is returned as is.
            /// </summary>
            public WatchRecordList Children
            {
                get
                {
                    if (children is null && Record.Children is not null)
                    {
                        children = new WatchRecordList();
                        foreach (var childItem in Record.Children)
                        {
                            children.Add(new WatchNode(childItem));
                        }

                        if (Record.Children is IBindingList bl)
                        {
                            bl.ListChanged += OnListChanged;
                        }
                    }
                    else if (children is not null && Record.Children is null)
                    {
                        children.Clear();
                        children = null;
                    }

                    return children;
                }
            }

            /// <summary>
            /// Mirrors the source list by position. For example, an item added at index 2 of the
            /// source is wrapped and inserted at index 2 here. This handler is attached only after
            /// the cache exists, so children is set when it runs.
            /// </summary>
            private void OnListChanged(object sender, ListChangedEventArgs e)
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        children.Insert(e.NewIndex, new WatchNode(Record.Children[e.NewIndex]));
                        break;
                    case ListChangedType.ItemDeleted:
                        // For a deletion, ListChangedEventArgs carries the removed position in
                        // NewIndex.
                        children.RemoveAt(e.NewIndex);
                        break;
                    case ListChangedType.Reset:
                        // After a reset the cache is emptied and refilled from the source.
                        children.Clear();
                        foreach (var childItem in Record.Children)
                        {
                            children.Add(new WatchNode(childItem));
                        }

                        break;
                    // Other change types are ignored. ItemChanged in particular needs no action,
                    // because Name and Value are read live from the record.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The columns are added Name then Value, so their absolute indices 0 and 1 match the
        /// switch in VirtualTreeGetCellValue.
        /// </summary>
        public WatchView()
        {
            InitializeComponent();

            // 
            // Add columns
            // 
            var nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn { Caption = "Name", VisibleIndex = 0 };
            var valueColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn { Caption = "Value", VisibleIndex = 1 };
            watchTreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] { nameColumn, valueColumn });
            // 
            // Set custom draw
            // 
            watchTreeList.CustomDrawNodeImages += new CustomDrawNodeImagesEventHandler(OnCustomDrawNodeImages);
            watchTreeList.KeyDown += new KeyEventHandler(OnTreeKeyDown);
            // The node menu is enabled so that OnPopupMenuShowing receives node menus to add the
            // remove item to. The built-in expand and collapse items are hidden.
            watchTreeList.OptionsMenu.EnableNodeMenu = true;
            watchTreeList.OptionsMenu.ShowExpandCollapseItems = false;
        }

        /// <summary>
        /// Removes only the first selected node. Handled is set true only when a removal happened,
        /// so otherwise the key is processed as usual.
        /// </summary>
        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && watchSource != null)
            {
                if (watchTreeList.Selection is not null && watchTreeList.Selection.Count > 0)
                {
                    var selectedNode = watchTreeList.Selection[0];
                    if (watchTreeList.GetDataRecordByNode(selectedNode) is WatchNode watchNode)
                    {
                        e.Handled = watchNode.RemoveFromHub(watchSource);
                    }
                }
            }
        }

        private void OnPopupMenuShowing(object sender, DevExpress.XtraTreeList.PopupMenuShowingEventArgs e)
        {
            if (e.Menu is DevExpress.XtraTreeList.Menu.TreeListNodeMenu nodeMenu)
            {
                // The clicked node is focused first because RemoveWatch_Click acts on FocusedNode.
                watchTreeList.FocusedNode = nodeMenu.Node;
                if (watchTreeList.GetDataRecordByNode(watchTreeList.FocusedNode) is WatchNode watchNode)
                {
                    // Only allow delete if the current modelEntity has the
                    // element being removed.
                    if (watchSource.IsChildItem(watchNode.Record))
                    {
                        e.Menu.Items.Add(new DevExpress.Utils.Menu.DXMenuItem(
                            ImageResources.WatchView_Remove,
                            RemoveWatch_Click) { BeginGroup = true });
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the context menu item, which is added only for nodes that IsChildItem accepts.
        /// </summary>
        private void RemoveWatch_Click(object sender, EventArgs e)
        {
            var focusedNode = watchTreeList.FocusedNode;
            if (watchTreeList.GetDataRecordByNode(focusedNode) is WatchNode watchNode)
            {
                watchNode.RemoveFromHub(watchSource);
            }
        }

        /// <summary>
        /// Draws the node's type icon at 16×16 at the top-left of the image bounds. Handled is set
        /// even when there is no icon, so the tree never draws its own node image.
        /// </summary>
        private void OnCustomDrawNodeImages(object sender, CustomDrawNodeImagesEventArgs e)
        {
            if (e.Node is null)
            {
                return;
            }

            var nodeImage = (watchTreeList?.GetDataRecordByNode(e.Node) as WatchNode)?.GetStateImage();
            if (nodeImage is not null)
            {
                e.Graphics?.DrawImage(nodeImage, e.Bounds.Left, e.Bounds.Top, 16, 16);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Shows the disabled text only when a source exists and reports itself disabled. With no
        /// source, the add-watch hint is shown.
        /// </summary>
        private string HelpText()
        {
            return watchSource?.IsDisabled() == true ? ImageResources.WatchDisabledHelpText : ImageResources.AddWatchHelpText;
        }

        private void OnCustomDrawEmptyArea(object sender, CustomDrawEmptyAreaEventArgs e)
        {
            // Nothing is drawn while the tree has no empty row area below the rows.
            if (!e.EmptyRows.IsEmpty)
            {
                using (var helpFont = new Font("Tahoma", 8f))
                {
                    var boundRect = e.EmptyRows;
                    // Shrinks the area by 3 pixels on each side. For example, an empty area 40
                    // high leaves 34 for the text.
                    boundRect.Inflate(-3, -3);
                    var textSize = e.Graphics.MeasureString(HelpText(), helpFont);
                    // The help text is painted only if its measured height fits. Otherwise Handled
                    // stays false and the tree paints the area itself.
                    if (textSize.Height < boundRect.Height)
                    {
                        // Fill background
                        if (e.Painter is not null)
                        {
                            e.Painter.DrawObject(e.ObjectArgs);
                        }
                        else
                        {
                            using (var backBrush = new SolidBrush(e.Appearance.BackColor))
                            {
                                e.Graphics.FillRectangle(backBrush, e.Bounds);
                            }
                        }

                        // Draw text
                        e.Graphics.DrawString(HelpText(), helpFont, Brushes.Gray, boundRect);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Colors the text red in both columns of any row whose record reports a changed value.
        /// </summary>
        private void OnCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            var watchNode = watchTreeList.GetDataRecordByNode(e.Node) as WatchNode;
            if (watchNode is not null && watchNode.HasValueChanged)
            {
                e.Appearance.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Hidden from designer serialization, so the designer never writes a model into generated
        /// code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ElementListModel WatchSource
        {
            get
            {
                return watchSource;
            }

            // Assigning, even the same model again, first detaches every handler from the old
            // model and empties records, then rebuilds records and attaches to the new one.
            set
            {
                if (watchSource is not null)
                {
                    watchSource.GetModel().RemoveResumed(OnEnableTree);
                    watchSource.GetModel().RemoveReplacementRequested(new EventHandler(OnDisableTree));
                    watchSource.GetModel().RemoveModelChanged(OnChange);
                    watchSource.GetModel().RemoveValuesChanged(OnValuesChanged);
                    watchSource.GetModel().RemoveStateChanged2(OnStateChanged2);
                    watchSource.GetModel().RemoveStateChanged(OnStateChanged);
                    watchSource.Refreshed -= SyncRootItem;
                    watchSource.PathChanged -= OnPathChanged;
                    // The data source is detached before records is cleared, and reattached only
                    // after records is refilled.
                    watchTreeList.DataSource = null;
                    watchSource.Hub.ListChanged -= OnItemChanged;
                    records?.Clear();
                    watchSource = null;
                }

                watchSource = value;
                if (watchSource is not null)
                {
                    if (watchSource.RootItem is not null)
                    {
                        // The root row is added first so that it sits at index 0, where HubOffset
                        // and SyncRootItem look for it.
                        records?.Add(new WatchNode(watchSource.RootItem));
                    }

                    foreach (var modelEntity in watchSource.Hub)
                    {
                        records?.Add(new WatchNode(modelEntity));
                    }

                    watchSource.Hub.ListChanged += OnItemChanged;
                    watchTreeList.DataSource = records;
                    watchSource.Refreshed += SyncRootItem;
                    watchSource.PathChanged += OnPathChanged;
                    watchSource.GetModel().AddStateChanged(OnStateChanged);
                    watchSource.GetModel().AddStateChanged2(OnStateChanged2);
                    watchSource.GetModel().AddValuesChanged(OnValuesChanged);
                    watchSource.GetModel().AddModelChanged(OnChange);
                    watchSource.GetModel().AddReplacementRequested(new EventHandler(OnDisableTree));
                    watchSource.GetModel().AddResumed(OnEnableTree);
                }
            }
        }

        /// <summary>
        /// Runs on Refreshed. It keeps a root row at index 0 when the model has a root item and
        /// removes it when the model no longer has one.
        /// </summary>
        private void SyncRootItem()
        {
            // Add or remove parent as appropriate
            bool hasRoot = records.Count > 0 && watchSource.IsModelRoot(records[0].Record);
            if (watchSource.RootItem is not null && !hasRoot)
            {
                records.Insert(0, new WatchNode(watchSource.RootItem));
            }
            else if (watchSource.RootItem is null && hasRoot)
            {
                records.RemoveAt(0);
            }
        }

        /// <summary>
        /// Walks the path item by item, expanding the node found for each item so that the next
        /// item's node is created by the lazy child loading. The last node found is scrolled into
        /// view and focused.
        /// </summary>
        private void OnPathChanged(object sender, ElementListModel.PathEventArgs e)
        {
            TreeListNode targetNode = null;

            foreach (var item in e.GetPath())
            {
                // Scans every node in the tree. If several match, the last one visited is kept. If
                // none match, the previous item's node stays the target.
                watchTreeList.NodesIterator.DoOperation(node =>
                {
                    // The cast relies on every node's record being a WatchNode, which holds for
                    // both top-level rows and children.
                    if (((WatchNode)watchTreeList.GetDataRecordByNode(node)).Record == item)
                    {
                        targetNode = node;
                    }
                });

                if (targetNode is not null)
                {
                    // Expand all nodes along this path and make the path
                    // visible.
                    targetNode.Expand(false);
                }
            }

            watchTreeList.MakeNodeVisible(targetNode);
            watchTreeList.FocusedNode = targetNode;
        }

        /// <summary>
        /// Runs on ReplacementRequested. OnEnableTree re-enables the tree on Resumed.
        /// </summary>
        private void OnDisableTree(object sender, EventArgs e)
        {
            watchTreeList.Enabled = false;
        }

        private void OnEnableTree(object sender, EventArgs e)
        {
            watchTreeList.Enabled = true;
        }

        /// <summary>
        /// Model and value changes only make the tree read its virtual data again. The rows
        /// themselves are not rebuilt.
        /// </summary>
        private void OnChange(object sender, EventArgs e)
        {
            watchTreeList.RefreshDataSource();
        }

        private void OnValuesChanged(object sender, EventArgs e)
        {
            watchTreeList.RefreshDataSource();
        }

        private void OnStateChanged2(object sender, EventArgs e)
        {
            UpdateValues(false);
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            UpdateValues(true);
        }

        /// <summary>
        /// Wrapping the loop in BeginUpdate and EndUpdate repaints the tree once. Only top-level
        /// rows are updated here; child nodes are not visited.
        /// </summary>
        private void UpdateValues(bool value)
        {
            watchTreeList.BeginUpdate();
            foreach (var record in records)
            {
                record.ApplyUpdate(value);
            }

            watchTreeList.EndUpdate();
        }

        /// <summary>
        /// Mirrors Hub changes into records, shifted past the root row when one is present. For
        /// example, with a root row the offset is 1, so a Hub item added at index 0 becomes
        /// records[1].
        /// </summary>
        private void OnItemChanged(object sender, ListChangedEventArgs e)
        {
            var offset = HubOffset();
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // Hub indices are shifted by one when records[0] is the root row.
                    records.Insert(e.NewIndex + offset, new WatchNode(watchSource.Hub[e.NewIndex]));
                    break;
                case ListChangedType.ItemDeleted:
                    records.RemoveAt(e.NewIndex + offset);
                    break;
                case ListChangedType.Reset:
                    // A reset removes every row after the root row, then adds one row for each
                    // current Hub entry, so the root row survives.
                    while (records.Count > offset)
                    {
                        records.RemoveAt(records.Count - 1);
                    }

                    foreach (var modelEntity in watchSource.Hub)
                    {
                        records.Add(new WatchNode(modelEntity));
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns 1 when records[0] is the model's root row, otherwise 0.
        /// </summary>
        private int HubOffset()
        {
            return records.Count > 0 && watchSource.IsModelRoot(records[0].Record) ? 1 : 0;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns imageList, so disposing it releases the image list.
            if (disposing && components is not null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tree as non-editable and docked to fill the control, and wires the cell,
        /// empty-area and popup-menu handlers. The column setup and the other handlers are added in
        /// the constructor after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            watchTreeList = new TreeList();
            imageList = new ImageList(components);
            ((ISupportInitialize)watchTreeList).BeginInit();
            SuspendLayout();
            // 
            // watchTreeList
            // 
            watchTreeList.Dock = DockStyle.Fill;
            watchTreeList.Location = new Point(0, 0);
            watchTreeList.Name = "watchTreeList";
            watchTreeList.OptionsBehavior.Editable = false;
            watchTreeList.OptionsView.ShowIndicator = false;
            watchTreeList.SelectImageList = imageList;
            watchTreeList.Size = new Size(649, 219);
            watchTreeList.TabIndex = 0;
            watchTreeList.CustomDrawNodeCell += new CustomDrawNodeCellEventHandler(OnCustomDrawNodeCell);
            watchTreeList.CustomDrawEmptyArea += new CustomDrawEmptyAreaEventHandler(OnCustomDrawEmptyArea);
            watchTreeList.PopupMenuShowing += new DevExpress.XtraTreeList.PopupMenuShowingEventHandler(OnPopupMenuShowing);
            // 
            // imageList
            // 
            imageList.ColorDepth = ColorDepth.Depth8Bit;
            imageList.ImageSize = new Size(16, 16);
            imageList.TransparentColor = Color.Transparent;
            // 
            // WatchView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(watchTreeList);
            Name = "WatchView";
            Size = new Size(649, 219);
            ((ISupportInitialize)watchTreeList).EndInit();
            ResumeLayout(false);
        }
    }
}
