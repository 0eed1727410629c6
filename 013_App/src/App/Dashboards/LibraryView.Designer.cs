namespace App.Dashboards {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using App.Drawing;
    using App.Editors;
    using App.ListViews;
    using App.Views;
    using Constraints;
    using Csv;
    using Timeline;
    using App.Resources;
    using App.FunctionBases;
    using LibraryManager = App.Containers.LibraryManager;

    internal class LibraryView : DevExpress.XtraEditors.XtraUserControl {
        private System.Windows.Forms.IMessageFilter messageFilter;
        private LibraryManager libraryManager;
        private Dorvetec.Engine.Libraries.IExternalObject pressedObject;
        private int expandedWidth;
        private LibraryManager.LayoutState pendingLayout;
        private System.Windows.Forms.Control contextMenuSource;
        private System.Drawing.Point contextMenuLocation;
        private View3DControl hostWindow;
        
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraNavBar.NavBarControl libraryNavBar;
        private DevExpress.XtraNavBar.NavBarGroup overallLibrariesGroup;
        private DevExpress.XtraNavBar.NavBarGroupControlContainer navBarGroupControlContainer1;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DevExpress.XtraLayout.LayoutControl externalLibraryLayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup externalLibraryRootLayoutControlGroup;
        private DevExpress.XtraLayout.LayoutControl projectLibraryLayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup projectLibraryRootLayoutControlGroup;
        private DevExpress.Utils.ToolTipController toolTipController;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private readonly SearchControlClientHub searchClientHub = new SearchControlClientHub();
        private System.Windows.Forms.ToolStripMenuItem subclassToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem unloadLibraryToolStripMenuItem;
        private DevExpress.XtraEditors.SearchControl searchControl1;
        private System.Windows.Forms.ToolStripMenuItem showFilterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadLibraryToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem showDeprecatedObjectsToolStripMenuItem;

        private readonly Dictionary<ILibrary2, LibraryGroupHost> libraryGroups = new Dictionary<ILibrary2, LibraryGroupHost>();
        private System.Drawing.Point mouseDownLocation = System.Drawing.Point.Empty;

        public LibraryView() {
            InitializeComponent();

            if (components == null) {
                components = new System.ComponentModel.Container();
            }

            components.Add(new DisposeNotifier(OnDisposing));

            messageFilter = MouseWheelFilter.Attach(libraryNavBar);

            searchControl1.Client = searchClientHub;

            DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged += OnLookAndFeelStyleChanged;

            // The default for this property is broken, so we have to manually set it
            externalLibraryLayoutControl.OptionsFocus.EnableAutoTabOrder = false;
            projectLibraryLayoutControl.OptionsFocus.EnableAutoTabOrder = false;
        }

        private void OnDisposing(bool disposing) {
            foreach (var kvp in libraryGroups) {
                var libraryGroup = kvp.Value;

                libraryGroup.HideLoadingPanel();
            }

            if (messageFilter != null) {
                System.Windows.Forms.Application.RemoveMessageFilter(messageFilter);

                messageFilter = null;
            }

            var libraries = libraryManager?.GetLibraries();

            if (libraries != null) {
                libraries.LibraryAdded -= OnLibraryAdded;
                libraries.LibraryChanged -= OnLibraryChanged;
                libraries.LibraryRemoved -= OnLibraryRemoved;
                libraries.LibraryActivated -= OnLibraryActivated;
            }

            if (libraryManager != null) {
                libraryManager.RemoveDrawStateChangedHandler(OnDrawStateChanged);
                libraryManager.RemoveLayoutProvider(GetLayoutState);
                libraryManager.RemoveLayoutReceiver(SetLayoutState);
            }

            DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged -= OnLookAndFeelStyleChanged;
        }

        public void BindLibraryManager(LibraryManager manager) {
            libraryManager = manager;

            var libraries = manager.GetLibraries();

            searchControl1.Visible = libraryManager.GetShowFilter();

            for (var index = 0; index < libraries.NumberOfLibraries; index++) {
                var library = libraries[index];

                AddLibrary(library, false);
            }

            libraries.LibraryAdded += OnLibraryAdded;
            libraries.LibraryChanged += OnLibraryChanged;
            libraries.LibraryRemoved += OnLibraryRemoved;
            libraries.LibraryActivated += OnLibraryActivated;

            libraryManager.AddDrawStateChangedHandler(OnDrawStateChanged);
            libraryManager.SetLayoutProvider(GetLayoutState);
            libraryManager.SetLayoutReceiver(SetLayoutState);
        }

        private void OnDrawStateChanged(DrawingViewBase.DrawState state) {
            if (state != DrawingViewBase.DrawState.None) return;

            ClearAllSelections();
        }

        private void ClearAllSelections() {
            foreach (var kvp in libraryGroups) {
                var libraryGroup = kvp.Value;
                var libraryLayoutGroup = libraryGroup.GetGroup();

                if (libraryLayoutGroup.Items.Count <= 0) continue;

                var item = libraryLayoutGroup.Items[0] as DevExpress.XtraLayout.LayoutControlItem;
                var control = item?.Control as DevExpress.XtraGrid.GridControl;

                ClearSelection(control);
            }
        }

        private void ClearSelection(DevExpress.XtraGrid.GridControl gridControl, int keptRowHandle = -1) {
            var externalObjectView = gridControl?.MainView as DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView;

            if (externalObjectView == null) return;

            var selectedRows = externalObjectView.GetSelectedRows();

            foreach (var rowHandle in selectedRows) {
                if (rowHandle == keptRowHandle) continue;

                externalObjectView.InvertRowSelection(rowHandle);
            }

            if (keptRowHandle != -1) return;

            externalObjectView.FocusInvalidRow();
        }

        private void OnLookAndFeelStyleChanged(object sender, EventArgs e) {
            foreach (var kvp in libraryGroups) {
                var libraryGroup = kvp.Value;
                var libraryLayoutGroup = libraryGroup.GetGroup();

                if (libraryLayoutGroup.Items.Count <= 0) continue;

                var item = libraryLayoutGroup.Items[0] as DevExpress.XtraLayout.LayoutControlItem;
                var gridControl = item?.Control as DevExpress.XtraGrid.GridControl;

                if (gridControl == null || gridControl.Views.Count <= 0) continue;

                var winExplorerView = gridControl.Views[0] as DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView;

                if (winExplorerView == null) continue;

                ApplyItemMargins(winExplorerView);
            }
        }

        private void ApplyItemMargins(DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView view) {
            var scale = DpiHelper.A();

            if (scale <= 1.0) return;

            var skin = DevExpress.Skins.GridSkins.GetSkin(view);
            var skinElement = skin[DevExpress.Skins.GridSkins.SkinWinExplorerViewItem];
            var margins = skinElement.ContentMargins;

            view.OptionsViewStyles.Small.ContentMargins = new System.Windows.Forms.Padding(margins.Left, margins.Top, margins.Right, margins.Bottom);
        }

        private void OnLibraryAdded(ILibrary2 library) {
            AddLibrary(library, false);
        }

        private void AddLibrary(ILibrary2 library, bool expanded) {
            var isInternal = library.IsInternal;
            var libraryName = library.Name;
            var gridControl = new DevExpress.XtraGrid.GridControl {Name = $"{libraryName}_GridControl", ToolTipController = toolTipController};

            gridControl.MouseDown += OnGridMouseDown;
            gridControl.MouseMove += OnGridMouseMove;
            gridControl.MouseUp += OnLibraryMouseUp;
            gridControl.Load += OnGridLoad;

            var explorerView = new DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView(gridControl);
            
            explorerView.CustomDrawItem += OnCustomDrawItem;
            explorerView.FocusedRowChanged += OnFocusedRowChanged;

            gridControl.MainView = explorerView;

            explorerView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            explorerView.OptionsView.Style = DevExpress.XtraGrid.Views.WinExplorer.WinExplorerViewStyle.Small;
            explorerView.OptionsViewStyles.Small.ImageSize = new System.Drawing.Size(20, 20);
            explorerView.OptionsViewStyles.Medium.ImageSize = new System.Drawing.Size(32, 32);
            explorerView.OptionsViewStyles.Content.ImageSize = new System.Drawing.Size(32, 32);
            explorerView.OptionsBehavior.AutoScrollItemOnMouseClick = false;

            BeginInvoke(new MethodInvoker(() => ApplyItemMargins(explorerView)));

            using (var graphics = this.CreateGraphics())
            {
                var itemWidth = -1;

                foreach (Dorvetec.Engine.Libraries.IExternalObject externalObject in library.Objects) {
                    var size = TextRenderer.MeasureText(graphics, externalObject.Name, Font);
                    itemWidth = Math.Max(itemWidth, size.Width);
                }

                explorerView.OptionsViewStyles.SetItemWidth(itemWidth + 32);
            }

            explorerView.OptionsSelection.MultiSelect = true;
            explorerView.OptionsSelection.ItemSelectionMode = DevExpress.XtraGrid.Views.WinExplorer.IconItemSelectionMode.Click;

            gridControl.DataSource = library.Objects;

            explorerView.PopulateColumns(library.Objects);

            explorerView.ColumnSet.TextColumn = explorerView.Columns["Name"];
            explorerView.ColumnSet.DescriptionColumn = explorerView.Columns["Description"];
            explorerView.ColumnSet.EnabledColumn = explorerView.Columns["Available"];
            explorerView.ColumnSet.SmallImageColumn = explorerView.Columns["Icon"];
            explorerView.ColumnSet.MediumImageColumn = explorerView.Columns["Icon"];

            foreach (DevExpress.XtraGrid.Columns.GridColumn column in explorerView.Columns) {
                column.OptionsColumn.AllowEdit = false;
            }

            explorerView.OptionsView.AnimationType = DevExpress.XtraGrid.Views.Base.GridAnimationType.AnimateFocusedItem;
            explorerView.ContextButtonOptions.AnimationType = DevExpress.Utils.ContextAnimationType.None;
            explorerView.OptionsImageLoad.AnimationType = DevExpress.Utils.ImageContentAnimationType.Slide;

            var gridItem = new DevExpress.XtraLayout.LayoutControlItem
            {
                TextSize = new System.Drawing.Size(0, 0),
                TextVisible = false,
                Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0)
            };

            gridItem.Control = gridControl;

            var group = new DevExpress.XtraLayout.LayoutControlGroup
            {
                Name = libraryName,
                CaptionImage = library.Icon,
                ExpandButtonVisible = true,
                ExpandOnDoubleClick = !isInternal,
                Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0)
            };

            group.AddItem(gridItem);
            group.MouseUp += OnLibraryMouseUp;

            if (isInternal) {
                projectLibraryLayoutControl.BeginUpdate();
                group.ExpandButtonVisible = false;
                projectLibraryLayoutControl.Root.AddGroup(group);
                projectLibraryLayoutControl.EndUpdate();
            } else {
                externalLibraryLayoutControl.BeginUpdate();

                if (externalLibraryLayoutControl.Root.Items.Count > 0) {
                    var lastItem = externalLibraryLayoutControl.Root.Items[externalLibraryLayoutControl.Root.Items.Count - 1];
                    var splitter = new DevExpress.XtraLayout.SplitterItem();

                    splitter.BeginInit();

                    externalLibraryLayoutControl.Root.AddItem(splitter);
                    externalLibraryLayoutControl.Root.AddGroup(group);

                    splitter.Move(lastItem.Parent, DevExpress.XtraLayout.Utils.InsertType.Bottom);
                    group.Move(splitter, DevExpress.XtraLayout.Utils.InsertType.Bottom);

                    group.Expanded = expanded;

                    UpdateSplitterVisibility();

                    splitter.EndInit();
                } else {
                    externalLibraryLayoutControl.Root.AddGroup(group);
                }

                externalLibraryLayoutControl.EndUpdate();
            }

            searchClientHub.AddClient(gridControl);

            var groupHost = new LibraryGroupHost();

            groupHost.SetGroup(group);

            libraryGroups[library] = groupHost;

            BeginInvoke(new MethodInvoker(() => {
                if (!library.IsFullyLoaded) {
                    groupHost.ShowLoadingPanel(gridControl);
                }
            }));
        }

        private class LibraryGroupHost {
            private DevExpress.XtraLayout.LayoutGroup group;
            private DevExpress.XtraWaitForm.ProgressPanel loadingPanel;
            private System.Windows.Forms.Control loadingPanelParent;

            public DevExpress.XtraLayout.LayoutGroup GetGroup() {
                return group;
            }

            public void SetGroup(DevExpress.XtraLayout.LayoutGroup value) {
                group = value;
            }

            public void ShowLoadingPanel(System.Windows.Forms.Control parent) {
                if (loadingPanel != null) return;

                loadingPanelParent = parent;

                loadingPanel = new DevExpress.XtraWaitForm.ProgressPanel {
                    Dock = System.Windows.Forms.DockStyle.Fill,
                    BackColor = System.Drawing.Color.FromArgb(192, System.Drawing.SystemColors.Control),
                    WaitAnimationType = DevExpress.Utils.Animation.WaitingAnimatorType.Line,
                    Caption = "Loading...",
                    Description = string.Empty,
                    ContentAlignment = System.Drawing.ContentAlignment.MiddleCenter
                };

                loadingPanelParent.Controls.Add(loadingPanel);
            }

            public void HideLoadingPanel() {
                if (loadingPanel == null || loadingPanelParent == null) return;

                loadingPanelParent.Controls.Remove(loadingPanel);
                loadingPanel.Dispose();

                loadingPanel = null;
            }
        }

        private void OnGridLoad(object sender, EventArgs e) {
            ClearSelection(sender as DevExpress.XtraGrid.GridControl);
        }

        private void OnCustomDrawItem(object sender, DevExpress.XtraGrid.Views.WinExplorer.WinExplorerViewCustomDrawItemEventArgs e) {
            if (e.IsSelected) {
                e.DrawItemBackground();
            }

            e.DrawItemImage();
            e.DrawItemCheckBox();
            e.DrawItemText();
            e.DrawItemSeparator();
            e.DrawContextButtons();

            e.Handled = true;
        }

        private void OnFocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e) {
            if (e.FocusedRowHandle != int.MinValue)
                (sender as DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView)?.FocusInvalidRow();
        }

        private void OnLibraryActivated(ILibrary2 library) {
            if (ApplyPendingLayout()) return;

            externalLibraryLayoutControl.BeginUpdate();

            foreach (var kvp in libraryGroups) {
                if (kvp.Key.IsInternal) continue;
                
                kvp.Value.GetGroup().Expanded = kvp.Key == library;
            }

            externalLibraryLayoutControl.EndUpdate();
        }

        private void OnLibraryChanged(ILibrary2 library) {
            if (!libraryGroups.TryGetValue(library, out var libraryGroup)) return;

            var layoutGroup = libraryGroup.GetGroup();

            if (layoutGroup.Items.Count == 0) return;

            var gridItem = layoutGroup.Items[0] as DevExpress.XtraLayout.LayoutControlItem;
            var grid = gridItem?.Control as DevExpress.XtraGrid.GridControl;

            if (grid != null)
                grid.DataSource = library.Objects;

            if (library.IsFullyLoaded) {
                libraryGroup.HideLoadingPanel();
                return;
            }

            libraryGroup.ShowLoadingPanel(grid);
        }

        private void OnLibraryRemoved(ILibrary2 library) {
            if (!libraryGroups.TryGetValue(library, out var libraryGroup)) return;

            libraryGroups.Remove(library);

            var layoutGroup = libraryGroup.GetGroup();
            var index = externalLibraryLayoutControl.Root.Items.IndexOf(layoutGroup);

            if (index != -1) {
                externalLibraryLayoutControl.BeginUpdate();

                externalLibraryLayoutControl.Root.RemoveAt(index);

                var gridItem = layoutGroup.Items[0] as DevExpress.XtraLayout.LayoutControlItem;
                var gridControl = gridItem?.Control as DevExpress.XtraGrid.GridControl;

                if (gridControl != null) {
                    libraryGroup.HideLoadingPanel();
                    searchClientHub.RemoveClient(gridControl);

                    gridControl.MouseDown -= OnGridMouseDown;
                    gridControl.MouseMove -= OnGridMouseMove;
                    gridControl.MouseUp -= OnLibraryMouseUp;
                    gridControl.Load -= OnGridLoad;

                    gridControl.Dispose();
                }

                if (index >= externalLibraryLayoutControl.Root.Items.Count) {
                    index = externalLibraryLayoutControl.Root.Items.Count - 1;
                }

                if (index >= 0 && externalLibraryLayoutControl.Root.Items[index] is DevExpress.XtraLayout.SplitterItem) {
                    externalLibraryLayoutControl.Root.RemoveAt(index);
                }

                UpdateSplitterVisibility();

                externalLibraryLayoutControl.EndUpdate();

                if (externalLibraryLayoutControl.Root.Items.Count > 0) {
                    var layoutGroups = externalLibraryLayoutControl.Root.Items.OfType<DevExpress.XtraLayout.LayoutGroup>();

                    if (layoutGroups.Any(group => group.Expanded) == false) {
                        if (externalLibraryLayoutControl.Root.Items[0] is DevExpress.XtraLayout.LayoutGroup libraryLayoutGroup) {
                            libraryLayoutGroup.Expanded = true;
                        }
                    }
                }
            }
        }

        private void OnNavPaneStateChanged(object sender, EventArgs e) {
            if (libraryNavBar.OptionsNavPane.NavPaneState == DevExpress.XtraNavBar.NavPaneState.Collapsed) {
                expandedWidth = Width;
                Width = libraryNavBar.CalcCollapsedPaneWidth();
            } else if (libraryNavBar.OptionsNavPane.NavPaneState == DevExpress.XtraNavBar.NavPaneState.Expanded && expandedWidth != 0) {
                Width = expandedWidth;
            }
        }

        private void OnGridMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            contextMenuSource = null;

            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

            mouseDownLocation = e.Location;

            if (!(sender is DevExpress.XtraGrid.GridControl grid)) return;

            var hitInfo = grid.MainView.CalcHitInfo(mouseDownLocation) as DevExpress.XtraGrid.Views.WinExplorer.ViewInfo.WinExplorerViewHitInfo;

            if (!hitInfo.InItem) return;

            pressedObject = hitInfo.ItemInfo?.Row?.RowKey as Dorvetec.Engine.Libraries.IExternalObject;

            ClearSelection(grid, hitInfo.ItemInfo.Row.RowHandle);
        }

        private void OnGridMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (!(sender is DevExpress.XtraGrid.GridControl grid)) return;
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

            var dragDistance = e.Location.X - mouseDownLocation.X;

            if (dragDistance < 16) return;

            var hitInfo = grid.MainView.CalcHitInfo(mouseDownLocation) as DevExpress.XtraGrid.Views.WinExplorer.ViewInfo.WinExplorerViewHitInfo;

            if (hitInfo.InItem) {
                var externalObject = hitInfo.ItemInfo?.Row?.RowKey as Dorvetec.Engine.Libraries.IExternalObject;

                if (externalObject != null) {
                    grid.DoDragDrop(externalObject.DragDropID, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Link);

                    ClearSelection(grid, -1);
                }
            }

            pressedObject = null;
        }

        private void OnLibraryMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (pressedObject != null) {
                libraryManager.SelectForPlacement(pressedObject);
            }

            pressedObject = null;
            mouseDownLocation = System.Drawing.Point.Empty;

            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;

            contextMenuLocation = e.Location;

            contextMenuSource = sender as DevExpress.XtraGrid.GridControl
                  ?? (sender as DevExpress.XtraLayout.LayoutControlGroup)?.Owner?.Control
                  ?? sender as DevExpress.XtraLayout.LayoutControl;

            if (contextMenuSource != null) contextMenuStrip1.Show(contextMenuSource.PointToScreen(contextMenuLocation));
        }

        private LibraryManager.LayoutState GetLayoutState() {
            var savedGroups = new List<LibraryManager.SavedGroupState>();

            foreach (var kvp in libraryGroups) {
                if (kvp.Key.IsInternal) continue;

                savedGroups.Add(new LibraryManager.SavedGroupState { Name = kvp.Key.Name, Size = kvp.Value.GetGroup().Height, Expanded = kvp.Value.GetGroup().Expanded });
            }

            return new LibraryManager.LayoutState { Width = Width, Groups = savedGroups.ToArray() };
        }

        private void SetLayoutState(LibraryManager.LayoutState layoutState) {
            pendingLayout = layoutState;

            ApplyPendingLayout();
        }

        private bool ApplyPendingLayout() {
            if (pendingLayout == null) return false;

            if (pendingLayout.Width != 0) {
                Width = pendingLayout.Width;

                pendingLayout.Width = 0;

                if (hostWindow != null) {
                    hostWindow.ViewportWidth().ai();
                }
            }

            if (!libraryGroups.Any(pair => !pair.Key.IsInternal)) return false;

            if (pendingLayout.Groups != null) {
                foreach (var savedGroup in pendingLayout.Groups) {
                    var group = libraryGroups.Values.FirstOrDefault(libraryGroup => NameComparer.a(libraryGroup.GetGroup().Name, savedGroup.Name));
                    
                    if (group != null) {
                        group.GetGroup().Items[0].BestFitWeight = savedGroup.Size;
                        group.GetGroup().Expanded = savedGroup.Expanded;
                    }
                }

                externalLibraryLayoutControl.Root.BestFit();
            }

            pendingLayout = null;

            return true;
        }

        private void OnToolTipGetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e) {
            var grid = e.SelectedControl as DevExpress.XtraGrid.GridControl;
            if (grid == null) return;

            var view = grid.GetViewAt(e.ControlMousePosition) as DevExpress.XtraGrid.Views.WinExplorer.WinExplorerView;
            if (view == null) return;
            if (view.ColumnSet.DescriptionColumn == null) return;

            var hitInfo = view.CalcHitInfo(e.ControlMousePosition);

            if (hitInfo.InItem) {
                var text = view.GetRowCellDisplayText(hitInfo.RowHandle, view.ColumnSet.TextColumn);
                var description = view.GetRowCellDisplayText(hitInfo.RowHandle, view.ColumnSet.DescriptionColumn);

                e.Info = new DevExpress.Utils.ToolTipControlInfo(hitInfo.RowHandle, description, text) { ToolTipImage = view.GetRowCellValue(hitInfo.RowHandle, view.ColumnSet.MediumImageColumn) as System.Drawing.Image };
            }
        }

        private void OnToolTipBeforeShow(object sender, DevExpress.Utils.ToolTipControllerShowEventArgs e) {
            var hintInfo = e.SelectedObject as DevExpress.XtraNavBar.ViewInfo.NavBarHintInfo;
            if (hintInfo == null) return;

            var navLink = hintInfo.HintObject as DevExpress.XtraNavBar.NavBarItemLink;
            if (navLink == null) return;

            e.Title = navLink.Caption;

            if (navLink.Item.Tag is Dorvetec.Engine.Libraries.IExternalObject extObj) {
                e.ToolTipImage = extObj.Icon;
            }
        }

        private void OnSubclassClick(object sender, EventArgs e) {
            if (contextMenuSource is DevExpress.XtraGrid.GridControl grid) {
                var hitInfo = grid.MainView.CalcHitInfo(contextMenuLocation) as DevExpress.XtraGrid.Views.WinExplorer.ViewInfo.WinExplorerViewHitInfo;
                
                if (hitInfo.InItem) {
                    var extObj = hitInfo.ItemInfo?.Row?.RowKey as Dorvetec.Engine.Libraries.IExternalObject;

                    if (extObj != null)
                        libraryManager.SubclassObject(extObj);
                }
            }

            contextMenuSource = null;
        }

        private void OnLoadLibraryClick(object sender, EventArgs e) {
            libraryManager.OpenLibrary();
        }

        private ILibrary2 GetContextLibrary() {
            DevExpress.XtraLayout.LayoutGroup layoutGroup = null;

            if (contextMenuSource is DevExpress.XtraGrid.GridControl grid)
                layoutGroup = externalLibraryLayoutControl.Items.OfType<DevExpress.XtraLayout.LayoutControlItem>().Where(item => item.Control == grid).FirstOrDefault()?.Parent;

            if (contextMenuSource is DevExpress.XtraLayout.LayoutControl) {
                var layoutControl = contextMenuSource as DevExpress.XtraLayout.LayoutControl;
                var hitInfo = layoutControl.CalcHitInfo(contextMenuLocation);

                layoutGroup = hitInfo.Item as DevExpress.XtraLayout.LayoutGroup;
            }

            if (layoutGroup != null) {
                foreach (var kvp in libraryGroups) {
                    if (kvp.Value.GetGroup() == layoutGroup) {
                        return kvp.Key;
                    }
                }
            }

            return null;
        }

        private void OnUnloadLibraryClick(object sender, EventArgs e) {
            var library = GetContextLibrary();

            if (library != null) {
                libraryManager.RemoveLibrary(library);
            }

            contextMenuSource = null;
        }

        private void OnShowDeprecatedObjectsClick(object sender, EventArgs e) {
            var library = GetContextLibrary();

            if (library != null) {
                var showDeprecated = libraryManager.GetShowDeprecated(library);
                
                if (showDeprecated.HasValue) {
                    libraryManager.SetShowDeprecated(library, !showDeprecated.Value);
                }
            }

            contextMenuSource = null;
        }

        private void OnShowFilterClick(object sender, EventArgs e) {
            if (searchControl1.Visible && searchControl1.EditValue != null && !string.IsNullOrWhiteSpace(searchControl1.EditValue.ToString())) {
                searchControl1.EditValue = string.Empty;
                searchControl1.SendKey(new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Enter));
            }

            searchControl1.Visible = !searchControl1.Visible;
            libraryManager.SetShowFilter(searchControl1.Visible);
        }

        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!libraryManager.GetView().b().V()) {
                e.Cancel = true;
            }

            if (contextMenuSource == null)
                return;

            var grid = contextMenuSource as DevExpress.XtraGrid.GridControl;
            
            if (grid != null) {
                var hitInfo = grid.MainView.CalcHitInfo(contextMenuLocation) as DevExpress.XtraGrid.Views.WinExplorer.ViewInfo.WinExplorerViewHitInfo;

                subclassToolStripMenuItem.Enabled = hitInfo.RowHandle >= 0;
                unloadLibraryToolStripMenuItem.Enabled = grid.Parent == externalLibraryLayoutControl;
            }

            var libraryLayout = contextMenuSource as DevExpress.XtraLayout.LayoutControl;

            if (libraryLayout != null) {
                subclassToolStripMenuItem.Enabled = false;
                unloadLibraryToolStripMenuItem.Enabled = libraryLayout == externalLibraryLayoutControl && externalLibraryLayoutControl.Root.Items.Count > 0;
            }

            showFilterToolStripMenuItem.Checked = searchControl1.Visible;

            var externalLibrary = GetContextLibrary();

            showDeprecatedObjectsToolStripMenuItem.Checked = false;
            showDeprecatedObjectsToolStripMenuItem.Enabled = false;

            if (externalLibrary != null) {
                showDeprecatedObjectsToolStripMenuItem.Checked = libraryManager.GetShowDeprecated(externalLibrary) ?? false;
                showDeprecatedObjectsToolStripMenuItem.Enabled = libraryManager.GetShowDeprecated(externalLibrary).HasValue;
            }
        }

        private void OnContextMenuClosed(object sender, System.Windows.Forms.ToolStripDropDownClosedEventArgs e) {
            ClearAllSelections();
        }

        protected override void OnVisibleChanged(EventArgs e) {
            if (Visible) {
                foreach (var key in libraryGroups.Keys) {
                    if (key.IsInternal) {
                        OnLibraryChanged(key);
                    }
                }
            }

            base.OnVisibleChanged(e);
        }

        private void OnGroupExpandChanged(object sender, DevExpress.XtraLayout.Utils.LayoutGroupEventArgs e) {
            UpdateSplitterVisibility();
        }

        private void UpdateSplitterVisibility() {
            var anyExpandedBelow = false;

            for (var index = externalLibraryLayoutControl.Root.Items.Count - 1; index >= 0; index--) {
                var splitter = externalLibraryLayoutControl.Root.Items[index] as DevExpress.XtraLayout.SplitterItem;

                if (splitter != null) {
                    var visible = (externalLibraryLayoutControl.Root.Items[index - 1] as DevExpress.XtraLayout.LayoutGroup)?.Expanded == true && anyExpandedBelow;

                    splitter.Visibility = visible ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                } else {
                    var layoutGroup = externalLibraryLayoutControl.Root.Items[index] as DevExpress.XtraLayout.LayoutGroup;

                    anyExpandedBelow |= layoutGroup != null && layoutGroup.Expanded;
                }
            }
        }

        internal void SetHostWindow(View3DControl window) {
            hostWindow = window;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();

            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryView));

            splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            externalLibraryLayoutControl = new DevExpress.XtraLayout.LayoutControl();
            externalLibraryRootLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            searchControl1 = new DevExpress.XtraEditors.SearchControl();
            projectLibraryLayoutControl = new DevExpress.XtraLayout.LayoutControl();
            projectLibraryRootLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            toolTipController = new DevExpress.Utils.ToolTipController(components);
            libraryNavBar = new DevExpress.XtraNavBar.NavBarControl();
            overallLibrariesGroup = new DevExpress.XtraNavBar.NavBarGroup();
            navBarGroupControlContainer1 = new DevExpress.XtraNavBar.NavBarGroupControlContainer();
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            subclassToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            loadLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            unloadLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            showFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            showDeprecatedObjectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1.Panel1)).BeginInit();

            splitContainerControl1.Panel1.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1.Panel2)).BeginInit();

            splitContainerControl1.Panel2.SuspendLayout();
            splitContainerControl1.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(externalLibraryLayoutControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(externalLibraryRootLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(searchControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(projectLibraryLayoutControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(projectLibraryRootLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(libraryNavBar)).BeginInit();

            libraryNavBar.SuspendLayout();
            navBarGroupControlContainer1.SuspendLayout();
            contextMenuStrip1.SuspendLayout();

            SuspendLayout();

            resources.ApplyResources(splitContainerControl1, "splitContainerControl1");

            splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            splitContainerControl1.Horizontal = false;
            splitContainerControl1.Name = "splitContainerControl1";

            splitContainerControl1.Panel1.Controls.Add(externalLibraryLayoutControl);
            splitContainerControl1.Panel1.Controls.Add(searchControl1);

            resources.ApplyResources(splitContainerControl1.Panel1, "splitContainerControl1.Panel1");

            splitContainerControl1.Panel2.Controls.Add(projectLibraryLayoutControl);

            resources.ApplyResources(splitContainerControl1.Panel2, "splitContainerControl1.Panel2");

            splitContainerControl1.SplitterPosition = 85;

            externalLibraryLayoutControl.AllowCustomization = false;

            resources.ApplyResources(externalLibraryLayoutControl, "externalLibraryLayoutControl");

            externalLibraryLayoutControl.Name = "externalLibraryLayoutControl";
            externalLibraryLayoutControl.Root = externalLibraryRootLayoutControlGroup;
            externalLibraryLayoutControl.GroupExpandChanged += OnGroupExpandChanged;
            externalLibraryLayoutControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnLibraryMouseUp);

            externalLibraryRootLayoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            externalLibraryRootLayoutControlGroup.GroupBordersVisible = false;
            externalLibraryRootLayoutControlGroup.Name = "externalLibraryRootLayoutControlGroup";
            externalLibraryRootLayoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            externalLibraryRootLayoutControlGroup.Size = new System.Drawing.Size(201, 317);
            externalLibraryRootLayoutControlGroup.TextVisible = false;

            resources.ApplyResources(searchControl1, "searchControl1");

            searchControl1.Name = "searchControl1";
            searchControl1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
                                            {
                                                new DevExpress.XtraEditors.Repository.ClearButton(),
                                                new DevExpress.XtraEditors.Repository.SearchButton()
                                            });

            searchControl1.Properties.FindDelay = 100;
            searchControl1.Properties.NullValuePrompt = resources.GetString("searchControl1.Properties.NullValuePrompt");

            projectLibraryLayoutControl.AllowCustomization = false;

            resources.ApplyResources(projectLibraryLayoutControl, "projectLibraryLayoutControl");

            projectLibraryLayoutControl.Name = "projectLibraryLayoutControl";
            projectLibraryLayoutControl.Root = projectLibraryRootLayoutControlGroup;

            projectLibraryRootLayoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            projectLibraryRootLayoutControlGroup.GroupBordersVisible = false;
            projectLibraryRootLayoutControlGroup.Name = "projectLibraryRootLayoutControlGroup";
            projectLibraryRootLayoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            projectLibraryRootLayoutControlGroup.Size = new System.Drawing.Size(201, 85);
            projectLibraryRootLayoutControlGroup.TextVisible = false;

            toolTipController.Appearance.Options.UseTextOptions = true;
            toolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
            toolTipController.AutoPopDelay = 2000000000;
            toolTipController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            toolTipController.GetActiveObjectInfo += OnToolTipGetActiveObjectInfo;
            toolTipController.BeforeShow += OnToolTipBeforeShow;

            libraryNavBar.ActiveGroup = overallLibrariesGroup;
            libraryNavBar.AllowDrop = false;
            libraryNavBar.ContentButtonHint = null;
            libraryNavBar.Controls.Add(navBarGroupControlContainer1);

            resources.ApplyResources(libraryNavBar, "libraryNavBar");

            libraryNavBar.DragDropFlags = DevExpress.XtraNavBar.NavBarDragDrop.None;
            libraryNavBar.Groups.AddRange(new DevExpress.XtraNavBar.NavBarGroup[] { overallLibrariesGroup });
            libraryNavBar.Name = "libraryNavBar";
            libraryNavBar.NavigationPaneMaxVisibleGroups = 0;
            libraryNavBar.OptionsNavPane.ExpandedWidth = (int)resources.GetObject("resource.ExpandedWidth");
            libraryNavBar.OptionsNavPane.ShowOverflowPanel = false;
            libraryNavBar.OptionsNavPane.ShowSplitter = false;
            libraryNavBar.View = new DevExpress.XtraNavBar.ViewInfo.SkinNavigationPaneViewInfoRegistrator();
            libraryNavBar.NavPaneStateChanged += new System.EventHandler(this.OnNavPaneStateChanged);

            resources.ApplyResources(overallLibrariesGroup, "overallLibrariesGroup");

            overallLibrariesGroup.ControlContainer = navBarGroupControlContainer1;
            overallLibrariesGroup.Expanded = true;
            overallLibrariesGroup.GroupClientHeight = 80;
            overallLibrariesGroup.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.ControlContainer;
            overallLibrariesGroup.Name = "overallLibrariesGroup";

            navBarGroupControlContainer1.Controls.Add(splitContainerControl1);
            navBarGroupControlContainer1.Name = "navBarGroupControlContainer1";

            resources.ApplyResources(navBarGroupControlContainer1, "navBarGroupControlContainer1");

            contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                               {
                                   subclassToolStripMenuItem,
                                   toolStripMenuItem1,
                                   loadLibraryToolStripMenuItem,
                                   unloadLibraryToolStripMenuItem,
                                   toolStripSeparator1,
                                   showFilterToolStripMenuItem,
                                   showDeprecatedObjectsToolStripMenuItem
                               });

            contextMenuStrip1.Name = "contextMenuStrip1";

            resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
            contextMenuStrip1.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.OnContextMenuClosed);
            contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);

            subclassToolStripMenuItem.Image = ImageResources.SubclassFromLibrarySmall;
            subclassToolStripMenuItem.Name = "subclassToolStripMenuItem";

            resources.ApplyResources(subclassToolStripMenuItem, "subclassToolStripMenuItem");

            subclassToolStripMenuItem.Click += new System.EventHandler(this.OnSubclassClick);

            toolStripMenuItem1.Name = "toolStripMenuItem1";

            resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");

            loadLibraryToolStripMenuItem.Image = ImageResources.LoadLibrarySmall;
            loadLibraryToolStripMenuItem.Name = "loadLibraryToolStripMenuItem";

            resources.ApplyResources(loadLibraryToolStripMenuItem, "loadLibraryToolStripMenuItem");

            loadLibraryToolStripMenuItem.Click += new System.EventHandler(this.OnLoadLibraryClick);

            unloadLibraryToolStripMenuItem.Image = ImageResources.UnloadLibrarySmall;
            unloadLibraryToolStripMenuItem.Name = "unloadLibraryToolStripMenuItem";

            resources.ApplyResources(unloadLibraryToolStripMenuItem, "unloadLibraryToolStripMenuItem");

            unloadLibraryToolStripMenuItem.Click += new System.EventHandler(this.OnUnloadLibraryClick);

            toolStripSeparator1.Name = "toolStripSeparator1";

            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");

            showFilterToolStripMenuItem.Image = ImageResources.Filter;
            showFilterToolStripMenuItem.Name = "showFilterToolStripMenuItem";

            resources.ApplyResources(showFilterToolStripMenuItem, "showFilterToolStripMenuItem");

            showFilterToolStripMenuItem.Click += new System.EventHandler(this.OnShowFilterClick);

            showDeprecatedObjectsToolStripMenuItem.Name = "showDeprecatedObjectsToolStripMenuItem";

            resources.ApplyResources(showDeprecatedObjectsToolStripMenuItem, "showDeprecatedObjectsToolStripMenuItem");

            showDeprecatedObjectsToolStripMenuItem.Click += new System.EventHandler(this.OnShowDeprecatedObjectsClick);

            resources.ApplyResources(this, "$this");

            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(libraryNavBar);
            Name = "LibraryView";

            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1.Panel1)).EndInit();

            splitContainerControl1.Panel1.ResumeLayout(false);

            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1.Panel2)).EndInit();

            splitContainerControl1.Panel2.ResumeLayout(false);

            ((System.ComponentModel.ISupportInitialize)(splitContainerControl1)).EndInit();

            splitContainerControl1.ResumeLayout(false);

            ((System.ComponentModel.ISupportInitialize)(externalLibraryLayoutControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(externalLibraryRootLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(searchControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(projectLibraryLayoutControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(projectLibraryRootLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(libraryNavBar)).EndInit();

            libraryNavBar.ResumeLayout(false);
            navBarGroupControlContainer1.ResumeLayout(false);
            contextMenuStrip1.ResumeLayout(false);

            ResumeLayout(false);
        }
    }
}
