/*
 * Shows a resource Gantt chart above a collapsible panel of four grids. The grids list constraint
 * rows from the same model, and the Gantt interface members simply forward to the inner Gantt
 * view. BindModel hands the model to the Gantt view, binds each grid to one of the model's four
 * row lists and subscribes to their ListChanged events. Added rows, or a reset of a non-empty
 * list, request that the lower panel open. That request waits for the window handle, then goes
 * through BeginInvoke so a burst of changes queues one expansion. Grid read-only state and the
 * Delete All button follow the model's host, refreshed when the handle is created and when the
 * split panel raises its collapse event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using App.Elements2;
using App.Editors;
using App.Interop;
using Commands;
using App.ListViews;
using Timeline;

using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

namespace App.Experimentation {
    internal class ResourceGanttAndRunConstraintsView : XtraUserControl, IResourceGanttView, global::App.Interop.IGanttControl, IViewStateful {
        /// <summary>
        /// Stays null until BindModel finishes. UpdateReadOnlyState guards against that with
        /// null-conditionals, but OnHeaderButtonClick dereferences it directly.
        /// </summary>
        private ResourceGanttBase model;
        /// <summary>
        /// Set when an expansion is wanted before the handle exists (from BindModel or
        /// RequestExpand). OnHandleCreated reads it to issue the deferred request.
        /// </summary>
        private bool pendingExpand = false;
        /// <summary>
        /// True from the moment a BeginInvoke is posted until ExpandConstraintsPanel runs. Repeated
        /// list changes in between therefore queue no extra calls.
        /// </summary>
        private bool expandQueued = false;
        private System.ComponentModel.IContainer components = null;
        private global::DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private BandedGridHost resourceAllocationDependenciesGridView;
        private BandedGridHost resourceListRequirementsGridView;
        private ResourceGanttView resourceGanttView1;
        private global::DevExpress.XtraLayout.LayoutControl layoutControl1;
        private BandedGridHost nodeListRequirementsGridView;
        private BandedGridHost nodeListRoutingDependenciesGridView;
        private global::DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private global::DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private global::DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private global::DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private global::DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private global::DevExpress.XtraLayout.SplitterItem splitterItem1;
        private global::DevExpress.XtraLayout.SplitterItem splitterItem2;
        private global::DevExpress.XtraLayout.SplitterItem splitterItem3;

        public ResourceGanttAndRunConstraintsView() {
            this.InitializeComponent();
            // InitializeComponent sets MoveNotificationsEnabled to false. This assignment comes
            // after it, so notifications end up enabled.
            resourceGanttView1.MoveNotificationsEnabled = true;
        }

        /// <summary>
        /// Binds the grids to the model's lists and subscribes to each list's changes: secondary
        /// rows go to resource list requirements, primary to resource allocation dependencies,
        /// quaternary to node list requirements, tertiary to node list routing dependencies.
        /// Existing rows only set pendingExpand instead of calling RequestExpand, so the panel
        /// opens once OnHandleCreated runs. The model field is assigned last.
        /// </summary>
        public void BindModel(ResourceGanttBase ganttModel, CommandManager commandManager) {
            resourceGanttView1.BindPresenter(ganttModel, commandManager);
            resourceListRequirementsGridView.BoundDataSource = ganttModel.GetSecondaryRows();
            resourceAllocationDependenciesGridView.BoundDataSource = ganttModel.GetPrimaryRows();
            nodeListRequirementsGridView.BoundDataSource = ganttModel.GetQuaternaryRows();
            nodeListRoutingDependenciesGridView.BoundDataSource = ganttModel.GetTertiaryRows();
            ganttModel.GetSecondaryRows().ListChanged += OnResourceListRequirementsChanged;
            ganttModel.GetPrimaryRows().ListChanged += OnResourceAllocationDependenciesChanged;
            ganttModel.GetQuaternaryRows().ListChanged += OnNodeListRequirementsChanged;
            ganttModel.GetTertiaryRows().ListChanged += OnNodeListRoutingDependenciesChanged;
            // Example: primary rows holds 3 items and the other lists are empty. The condition is
            // true, pendingExpand becomes true, and the panel opens after the handle is created.
            if (ganttModel.GetSecondaryRows().Count > 0 || ganttModel.GetPrimaryRows().Count > 0 || ganttModel.GetQuaternaryRows().Count > 0 || ganttModel.GetTertiaryRows().Count > 0) {
                pendingExpand = true;
            }
            model = ganttModel;
        }

        /// <summary>
        /// Raised for the Stipulations group's only custom header button, Delete All. The grids see
        /// the outcome through their bound lists rather than being cleared here.
        /// </summary>
        private void OnHeaderButtonClick(object sender, BaseButtonEventArgs e) {
            model.ClearAllRows();
        }

        protected override void OnHandleCreated(EventArgs e) {
            if (pendingExpand) {
                // The handle already exists inside OnHandleCreated, so RequestExpand takes its
                // BeginInvoke path rather than just setting the flag again.
                RequestExpand();
            }
            base.OnHandleCreated(e);
            // Runs after the base handler so the grids and header button are set up before their
            // read-only state is applied.
            UpdateReadOnlyState();
        }

        private void UpdateReadOnlyState() {
            // Editable only when model, Host(), b() and BH() all yield values and BH() returns
            // true. An unbound model or any null in the chain gives read-only true.
            var readOnly = !(model?.Host()?.b()?.BH() ?? false);
            resourceListRequirementsGridView.HVz = readOnly;
            resourceAllocationDependenciesGridView.HVz = readOnly;
            nodeListRequirementsGridView.HVz = readOnly;
            nodeListRoutingDependenciesGridView.HVz = readOnly;
            // Index 0 is the single Delete All button added in InitializeComponent. It is enabled
            // exactly when the grids are editable.
            DevExpress.XtraEditors.ButtonPanel.IBaseButton deleteButton = layoutControlGroup1.CustomHeaderButtons[0];
            if (deleteButton != null) {
                deleteButton.Properties.Enabled = !readOnly;
            }
        }

        private void OnSplitGroupPanelCollapsed(object sender, SplitGroupPanelCollapsedEventArgs e) {
            // Re-applies the same read-only rules whenever the split container raises this event.
            UpdateReadOnlyState();
        }

        #region ListChanged Callbacks

        /// <summary>
        /// All four ListChanged handlers share this test. ItemAdded always requests expansion.
        /// Reset does so only when the sender is an IBindingList that still has rows. Example:
        /// clearing a list raises Reset with Count 0, so nothing happens. Deletions never expand,
        /// and nothing here collapses the panel.
        /// </summary>
        private void OnNodeListRequirementsChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded || sender is IBindingList && ((IBindingList)sender).Count > 0 && e.ListChangedType == ListChangedType.Reset) {
                RequestExpand();
            }
        }

        private void OnResourceListRequirementsChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded || sender is IBindingList && ((IBindingList)sender).Count > 0 && e.ListChangedType == ListChangedType.Reset) {
                RequestExpand();
            }
        }

        private void OnResourceAllocationDependenciesChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded || sender is IBindingList && ((IBindingList)sender).Count > 0 && e.ListChangedType == ListChangedType.Reset) {
                RequestExpand();
            }
        }

        private void OnNodeListRoutingDependenciesChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded || sender is IBindingList && ((IBindingList)sender).Count > 0 && e.ListChangedType == ListChangedType.Reset) {
                RequestExpand();
            }
        }

        /// <summary>
        /// Before the handle exists, BeginInvoke cannot be used, so the request is remembered in
        /// pendingExpand for OnHandleCreated.
        /// </summary>
        private void RequestExpand() {
            if (!IsHandleCreated) {
                pendingExpand = true;
                return;
            }
            if (!expandQueued) {
                expandQueued = true;
                // BeginInvoke posts to the UI thread's message queue, so the expansion runs after
                // the current handler returns. Example: five ItemAdded events in one call stack
                // set expandQueued on the first and queue a single ExpandConstraintsPanel.
                BeginInvoke(new MethodInvoker(ExpandConstraintsPanel));
            }
        }

        #endregion ListChanged Callbacks

        #region Gantt View Members

        /// <summary>
        /// Every member in this region passes its arguments straight to resourceGanttView1 and
        /// returns its result unchanged. The four constraint grids are never touched by these
        /// calls.
        /// </summary>
        public void SetTimeRange(DateTime start, DateTime end) {
            resourceGanttView1.SetTimeRange(start, end);
        }

        public void GetTimeRange(out DateTime start, out DateTime end) {
            resourceGanttView1.GetTimeRange(out start, out end);
        }

        public void DefineColumn(int column, string caption, int width, IComparer comparer) {
            resourceGanttView1.DefineColumn(column, caption, width, comparer);
        }

        public void RemoveColumn(int column) {
            resourceGanttView1.RemoveColumn(column);
        }

        public void Sort(int column) {
            resourceGanttView1.Sort(column);
        }

        public object DefineLayerOn(object row, int layerIndex) {
            return resourceGanttView1.DefineLayerOn(row, layerIndex);
        }

        public object DefineLayerOn(object row, int layerIndex, object tag, string firstText, string secondText, string thirdText) {
            return resourceGanttView1.DefineLayerOn(row, layerIndex, tag, firstText, secondText, thirdText);
        }

        public object AddRootRow(string text, object tag, bool expanded) {
            return resourceGanttView1.AddRootRow(text, tag, expanded);
        }

        public object AddSubRowTo(object parentRow, string text, object tag, bool expanded) {
            return resourceGanttView1.AddSubRowTo(parentRow, text, tag, expanded);
        }

        public void AddRootRow(object row) {
            resourceGanttView1.AddRootRow(row);
        }

        public void AddSubRowTo(object parentRow, object row) {
            resourceGanttView1.AddSubRowTo(parentRow, row);
        }

        public object AddTimeItemToLayer(object layer, object tag, DateTime start, DateTime end) {
            return resourceGanttView1.AddTimeItemToLayer(layer, tag, start, end);
        }

        public void ClearLayer(object layer) {
            resourceGanttView1.ClearLayer(layer);
        }

        public void SetCellValue(object row, int column, object value) {
            resourceGanttView1.SetCellValue(row, column, value);
        }

        public void SetCellColor(object row, int column, Color color) {
            resourceGanttView1.SetCellColor(row, column, color);
        }

        public void RemoveRow(object row) {
            resourceGanttView1.RemoveRow(row);
        }

        public void RemoveAllRows() {
            resourceGanttView1.RemoveAllRows();
        }

        public void SetRowVisibility(object row, bool visible) {
            resourceGanttView1.SetRowVisibility(row, visible);
        }

        public void SetRowExpanded(object row, bool expanded) {
            resourceGanttView1.SetRowExpanded(row, expanded);
        }

        public void SetLayerVisibility(object layer, bool visible) {
            resourceGanttView1.SetLayerVisibility(layer, visible);
        }

        public bool GetLayerVisibility(object layer) {
            return resourceGanttView1.GetLayerVisibility(layer);
        }

        public void SetTimeItemVisibility(object item, bool visible) {
            resourceGanttView1.SetTimeItemVisibility(item, visible);
        }

        public void SelectRow(object row) {
            resourceGanttView1.SelectRow(row);
        }

        public void SelectRowItem(object item) {
            resourceGanttView1.SelectRowItem(item);
        }

        public void SelectRowItems(IEnumerable<object> items) {
            resourceGanttView1.SelectRowItems(items);
        }

        public void SetVisibleBounds(DateTime start, DateTime end) {
            resourceGanttView1.SetVisibleBounds(start, end);
        }

        public void GetVisibleBounds(out DateTime start, out DateTime end) {
            resourceGanttView1.GetVisibleBounds(out start, out end);
        }

        public void EnsureSomethingIsVisible() {
            resourceGanttView1.EnsureSomethingIsVisible();
        }

        public void BeginUpdate() {
            resourceGanttView1.BeginUpdate();
        }

        public void EndUpdate() {
            resourceGanttView1.EndUpdate();
        }

        public void GetViewState(GanttViewState state) {
            resourceGanttView1.GetViewState(state);
        }

        public void RestoreViewState(GanttViewState state) {
            resourceGanttView1.RestoreViewState(state);
        }

        public void MoveRowItemTo(object item, DateTime start) {
            resourceGanttView1.MoveRowItemTo(item, start);
        }

        public void MoveRowItemToNewRow(object item, object row) {
            resourceGanttView1.MoveRowItemToNewRow(item, row);
        }

        /// <summary>
        /// Returns the inner view's Task as is, so callers await the Gantt view's own load
        /// operation.
        /// </summary>
        public Task DoIterativeLoadOperation(Func<IEnumerable<int>> operation) {
            return resourceGanttView1.DoIterativeLoadOperation(operation);
        }

        public void NotifyGanttCleared() {
            resourceGanttView1.NotifyGanttCleared();
        }

        #endregion Gantt View Members

        /// <summary>
        /// Releases the designer components container, then lets the base control dispose its child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Stacks the Gantt chart in Panel1 over a layout control of four grids in Panel2, since
        /// Horizontal is false. Panel2 is fixed, is the collapsible side and starts collapsed, so
        /// the grids stay hidden until ExpandConstraintsPanel runs. This method also adds the
        /// Delete All button and wires the collapse and button handlers.
        /// </summary>
        private void InitializeComponent() {
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions1 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            this.splitContainerControl1 = new global::DevExpress.XtraEditors.SplitContainerControl();
            this.resourceGanttView1 = new ResourceGanttView();
            this.layoutControl1 = new global::DevExpress.XtraLayout.LayoutControl();
            this.nodeListRoutingDependenciesGridView = new global::Timeline.BandedGridHost();
            this.nodeListRequirementsGridView = new global::Timeline.BandedGridHost();
            this.resourceListRequirementsGridView = new global::Timeline.BandedGridHost();
            this.resourceAllocationDependenciesGridView = new global::Timeline.BandedGridHost();
            this.layoutControlGroup1 = new global::DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem1 = new global::DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new global::DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new global::DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new global::DevExpress.XtraLayout.LayoutControlItem();
            this.splitterItem1 = new global::DevExpress.XtraLayout.SplitterItem();
            this.splitterItem2 = new global::DevExpress.XtraLayout.SplitterItem();
            this.splitterItem3 = new global::DevExpress.XtraLayout.SplitterItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).BeginInit();
            this.splitContainerControl1.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).BeginInit();
            this.splitContainerControl1.Panel2.SuspendLayout();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem3)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Collapsed = true;
            this.splitContainerControl1.CollapsePanel = global::DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitContainerControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.FixedPanel = global::DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitContainerControl1.Horizontal = false;
            this.splitContainerControl1.Location = new global::System.Drawing.Point(0, 0);
            this.splitContainerControl1.Name = "splitContainerControl1";
            // 
            // splitContainerControl1.Panel1
            // 
            this.splitContainerControl1.Panel1.Controls.Add(this.resourceGanttView1);
            this.splitContainerControl1.Panel1.Text = "Panel1";
            // 
            // splitContainerControl1.Panel2
            // 
            this.splitContainerControl1.Panel2.Controls.Add(this.layoutControl1);
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new global::System.Drawing.Size(1074, 651);
            this.splitContainerControl1.SplitterPosition = 238;
            this.splitContainerControl1.TabIndex = 0;
            this.splitContainerControl1.Text = "splitContainerControl1";
            this.splitContainerControl1.SplitGroupPanelCollapsed += new global::DevExpress.XtraEditors.SplitGroupPanelCollapsedEventHandler(this.OnSplitGroupPanelCollapsed);
            // 
            // resourceGanttView1
            // 
            this.resourceGanttView1.MoveNotificationsEnabled = false;
            this.resourceGanttView1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.resourceGanttView1.Location = new global::System.Drawing.Point(0, 0);
            this.resourceGanttView1.Name = "resourceGanttView1";
            this.resourceGanttView1.Size = new global::System.Drawing.Size(1074, 641);
            this.resourceGanttView1.TabIndex = 0;
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.nodeListRoutingDependenciesGridView);
            this.layoutControl1.Controls.Add(this.nodeListRequirementsGridView);
            this.layoutControl1.Controls.Add(this.resourceListRequirementsGridView);
            this.layoutControl1.Controls.Add(this.resourceAllocationDependenciesGridView);
            this.layoutControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new global::System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new global::System.Drawing.Rectangle(402, 795, 870, 399);
            this.layoutControl1.OptionsView.RightToLeftMirroringApplied = true;
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new global::System.Drawing.Size(0, 0);
            this.layoutControl1.TabIndex = 1;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // nodeListRoutingDependenciesDorvetecDataGridView
            // 
            this.nodeListRoutingDependenciesGridView.BoundDataSource = null;
            this.nodeListRoutingDependenciesGridView.Location = new global::System.Drawing.Point(546, 40);
            this.nodeListRoutingDependenciesGridView.Name = "nodeListRoutingDependenciesDorvetecDataGridView";
            this.nodeListRoutingDependenciesGridView.Size = new global::System.Drawing.Size(164, 1);
            this.nodeListRoutingDependenciesGridView.TabIndex = 0;
            // 
            // nodeListRequirementsDorvetecDataGridView
            // 
            this.nodeListRequirementsGridView.BoundDataSource = null;
            this.nodeListRequirementsGridView.Location = new global::System.Drawing.Point(368, 40);
            this.nodeListRequirementsGridView.Name = "nodeListRequirementsDorvetecDataGridView";
            this.nodeListRequirementsGridView.Size = new global::System.Drawing.Size(164, 1);
            this.nodeListRequirementsGridView.TabIndex = 0;
            // 
            // resourceListRequirementsDorvetecDataGridView
            // 
            this.resourceListRequirementsGridView.BoundDataSource = null;
            this.resourceListRequirementsGridView.Location = new global::System.Drawing.Point(12, 40);
            this.resourceListRequirementsGridView.Name = "resourceListRequirementsDorvetecDataGridView";
            this.resourceListRequirementsGridView.Size = new global::System.Drawing.Size(164, 1);
            this.resourceListRequirementsGridView.TabIndex = 0;
            // 
            // resourceAllocationDependenciesDorvetecDataGridView
            // 
            this.resourceAllocationDependenciesGridView.BoundDataSource = null;
            this.resourceAllocationDependenciesGridView.Location = new global::System.Drawing.Point(190, 40);
            this.resourceAllocationDependenciesGridView.Name = "resourceAllocationDependenciesDorvetecDataGridView";
            this.resourceAllocationDependenciesGridView.Size = new global::System.Drawing.Size(164, 1);
            this.resourceAllocationDependenciesGridView.TabIndex = 0;
            // 
            // layoutControlGroup1
            // 
            buttonImageOptions1.Image = global::App.Resources.ImageResources.Delete12x12;
            this.layoutControlGroup1.CustomHeaderButtons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Delete All", true, buttonImageOptions1, global::DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, true, null, -1)});
            this.layoutControlGroup1.HeaderButtonsLocation = global::DevExpress.Utils.GroupElementLocation.AfterText;
            this.layoutControlGroup1.Items.AddRange(new global::DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1,
            this.layoutControlItem2,
            this.layoutControlItem3,
            this.layoutControlItem4,
            this.splitterItem1,
            this.splitterItem2,
            this.splitterItem3});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Padding = new global::DevExpress.XtraLayout.Utils.Padding(9, 0, 0, 0);
            this.layoutControlGroup1.Size = new global::System.Drawing.Size(713, 44);
            this.layoutControlGroup1.Text = "Stipulations";
            this.layoutControlGroup1.CustomButtonClick += new global::DevExpress.XtraBars.Docking2010.BaseButtonEventHandler(this.OnHeaderButtonClick);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.nodeListRoutingDependenciesGridView;
            this.layoutControlItem1.Location = new global::System.Drawing.Point(534, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new global::System.Drawing.Size(168, 21);
            this.layoutControlItem1.Text = "Node List Routing Dependencies";
            this.layoutControlItem1.TextLocation = global::DevExpress.Utils.Locations.Top;
            this.layoutControlItem1.TextSize = new global::System.Drawing.Size(164, 13);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.nodeListRequirementsGridView;
            this.layoutControlItem2.Location = new global::System.Drawing.Point(356, 0);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new global::System.Drawing.Size(168, 21);
            this.layoutControlItem2.Text = "Node List Requirements";
            this.layoutControlItem2.TextLocation = global::DevExpress.Utils.Locations.Top;
            this.layoutControlItem2.TextSize = new global::System.Drawing.Size(164, 13);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.resourceAllocationDependenciesGridView;
            this.layoutControlItem3.Location = new global::System.Drawing.Point(178, 0);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new global::System.Drawing.Size(168, 21);
            this.layoutControlItem3.Text = "Resource Allocation Dependencies";
            this.layoutControlItem3.TextLocation = global::DevExpress.Utils.Locations.Top;
            this.layoutControlItem3.TextSize = new global::System.Drawing.Size(164, 13);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.resourceListRequirementsGridView;
            this.layoutControlItem4.Location = new global::System.Drawing.Point(0, 0);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new global::System.Drawing.Size(168, 21);
            this.layoutControlItem4.Text = "Resource List Requirements";
            this.layoutControlItem4.TextLocation = global::DevExpress.Utils.Locations.Top;
            this.layoutControlItem4.TextSize = new global::System.Drawing.Size(164, 13);
            // 
            // splitterItem1
            // 
            this.splitterItem1.Location = new global::System.Drawing.Point(524, 0);
            this.splitterItem1.Name = "splitterItem1";
            this.splitterItem1.Size = new global::System.Drawing.Size(10, 21);
            // 
            // splitterItem2
            // 
            this.splitterItem2.Location = new global::System.Drawing.Point(346, 0);
            this.splitterItem2.Name = "splitterItem2";
            this.splitterItem2.Size = new global::System.Drawing.Size(10, 21);
            // 
            // splitterItem3
            // 
            this.splitterItem3.Location = new global::System.Drawing.Point(168, 0);
            this.splitterItem3.Name = "splitterItem3";
            this.splitterItem3.Size = new global::System.Drawing.Size(10, 21);
            // 
            // ResourceGanttAndRunConstraintsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl1);
            this.Name = "ResourceGanttAndRunConstraintsView";
            this.Size = new global::System.Drawing.Size(1074, 651);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel1)).EndInit();
            this.splitContainerControl1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1.Panel2)).EndInit();
            this.splitContainerControl1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem3)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code

        private void ExpandConstraintsPanel() {
            // The flag is cleared first so any list change after this point can queue a new
            // expansion. Setting Collapsed to false reveals Panel2 with the grids.
            expandQueued = false;
            splitContainerControl1.Collapsed = false;
        }
    }
}
