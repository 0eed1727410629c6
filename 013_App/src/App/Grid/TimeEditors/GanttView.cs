/*
 * Hosts a PlexityHide Gantt chart as a WinForms user control and lets a controller fill it through
 * opaque row, layer and time item handles, while user actions such as selection, drags, mouse
 * creation, Delete and double clicks go back to that controller or to virtual hooks for
 * subclasses. BindPresenter must run after construction and before data arrives, because most
 * handlers use the controller without a null check; CreateSearchControl also reads it. Row height
 * and expansion live in idsToSkip, keyed by the path of first-cell values, so GetViewState and
 * RestoreViewState can carry row layout across rebuilds. BeginUpdate and EndUpdate bracket bulk
 * changes, and EndUpdate then refits columns, re-sorts and resets search. Long loads go through
 * DoIterativeLoadOperation, which pumps the UI behind a progress overlay.
 */
#define TRACE

using System.Linq;

namespace App.Grid.TimeEditors {
    /// <summary>
    /// A base class for implementing a Gantt view user control.
    /// </summary>
    internal class GanttView : App.Dashboards.ResizingUserControl, App.Interop.IGanttControl, App.ListViews.IViewStateful, DevExpress.Utils.ISearchControlClient {
        /// <summary>
        /// Exists only while at least one NumberCrunching run is active: the first run creates it
        /// and the last run to finish removes and disposes it, leaving null otherwise.
        /// </summary>
        private DevExpress.XtraWaitForm.ProgressPanel progressPanel;
        /// <summary>
        /// Row an item is leaving during a cross-row drag, recorded by Gantt_OnTimeItem_Move only
        /// when the move was allowed; Gantt_OnTimeItem_AfterMove reads it and clears it.
        /// </summary>
        private PlexityHide.GTP.GanttRow moveSourceRow;
        /// <summary>
        /// Target row of an allowed cross-row drag; a non-null value here is what makes
        /// Gantt_OnTimeItem_AfterMove report a row change instead of a same-row move.
        /// </summary>
        private PlexityHide.GTP.GanttRow moveTargetRow;
        /// <summary>
        /// Assigned once in BindPresenter. Most handlers and IGanttControl members dereference it
        /// directly, so the view is unusable with data until BindPresenter has run; only the
        /// background painter checks it for null.
        /// </summary>
        private App.Adapters2.GanttControllerBase controller;
        /// <summary>
        /// Filter returned by MouseWheelFilter.Attach for the grid; stored so OnComponentDisposing
        /// can remove it from the application's message filters and null it, making removal a
        /// one-time step.
        /// </summary>
        private System.Windows.Forms.IMessageFilter message_filter;
        /// <summary>
        /// Same as message_filter, but for the time item area.
        /// </summary>
        private System.Windows.Forms.IMessageFilter filter;
        private DevExpress.XtraEditors.SearchControl searchControl;
        /// <summary>
        /// Set to true when the component container is disposed; from then on
        /// DoIterativeLoadOperation returns at once without calling the supplied process function.
        /// </summary>
        private bool startWork;
        private DevExpress.XtraEditors.SimpleButton moreLessButton;
        /// <summary>
        /// True when the grid splitter is widened to the sum of all column widths, false when it
        /// shows only the first column; saved and restored as the view state's Expanded flag.
        /// </summary>
        private bool moreLessButtonState;
        /// <summary>
        /// Not a column index: passed as a height to ResetUserRowHeight, where -1 selects one
        /// item's suggested height (used by the minimize commands). Any value other than -1 or 0 is
        /// applied as a pixel height.
        /// </summary>
        private const int ExpandColumnIndex = -1;
        /// <summary>
        /// Also a height sentinel: 0 makes ResetUserRowHeight use the suggested per-item height
        /// times the row's collision sub-column count (used by the reset commands).
        /// </summary>
        private const int FitToContentColumnIndex = 0;
        /// <summary>
        /// Checked by GRow_OnNodeExpandStatus; RemoveAllRows holds a scope from this lock's b()
        /// while it collapses the root rows.
        /// </summary>
        private readonly App.ResourceLocations.UpdateLock lock_idsToSkip;
        /// <summary>
        /// Built in the constructor around InvokeOperation_dropItems; BeginUpdate calls Take and
        /// EndUpdate calls B on it, and OnGanttTimeItemSelectionChanged consults its A() to decide
        /// whether to forward a selection now or store it.
        /// </summary>
        private readonly App.ResourceLocations.UpdateLock lock_ganttRow;
        /// <summary>
        /// Despite its type, holds the Gantt whose selection changed while lock_ganttRow.A() was
        /// true; InvokeOperation_dropItems forwards that selection once and sets this back to null.
        /// </summary>
        private PlexityHide.GTP.Gantt ganttRow;
        /// <summary>
        /// Text layout every label written by this class uses; created and registered in
        /// BindPresenter with a font scaled by FontScaling.
        /// </summary>
        private PlexityHide.GTP.TimeItemTextLayout drawnLayout;
        /// <summary>
        /// Registered next to drawnLayout with the same font and settings but a light gray color;
        /// within this class no label is assigned to it.
        /// </summary>
        private PlexityHide.GTP.TimeItemTextLayout fadedDrawnLayout;
        /// <summary>
        /// One shared CellLayout put on every row this view creates or binds; the skin handler
        /// recolors this single instance, so all rows using it follow a skin change.
        /// </summary>
        private PlexityHide.GTP.CellLayout cellLayout;
        /// <summary>
        /// Last start passed to SetVisibleBounds; GetVisibleBounds uses it only when the date
        /// scaler is missing.
        /// </summary>
        private System.Nullable<System.DateTime> visibleStart;
        /// <summary>
        /// Last end passed to SetVisibleBounds, with the same fallback role as visibleStart.
        /// </summary>
        private System.Nullable<System.DateTime> visibleEnd;
        /// <summary>
        /// True from the moment a hover tooltip is shown until HideToolTip hides it.
        /// </summary>
        private bool tipShowing;
        /// <summary>
        /// Screen position at which the tooltip was shown; HideToolTip without force only hides
        /// once the mouse has left this exact point.
        /// </summary>
        private System.Drawing.Point tipPoint;
        /// <summary>
        /// Row under the mouse at the last grid click of either button, or null if the click hit no
        /// cell; the grid context menu and its handlers act on it.
        /// </summary>
        private PlexityHide.GTP.GridNode rightClickedRow;
        /// <summary>
        /// Set only through SetSearchControl; IsAttachedToSearchControl reports whether it is
        /// non-null.
        /// </summary>
        private DevExpress.Utils.ISearchControl searchDropControl;
        /// <summary>
        /// Position in searchResults of the hit currently shown; FindNext and FindPrev move it and
        /// wrap around at both ends.
        /// </summary>
        private int searchResultIndex;
        /// <summary>
        /// Text that searchResults was computed for; null means no search is active, so the next
        /// FindNext recomputes hits from the search box text.
        /// </summary>
        private string searchText;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl overallocatedLabel;
        protected App.Editors.GanttChartView GanttControl;
        protected DevExpress.Utils.ToolTipController ToolTipController;
        protected System.Windows.Forms.ContextMenuStrip TimeAreaContextMenu;
        protected App.Editors.CommandBinder CommandBinder;
        private System.Windows.Forms.ToolStripMenuItem rerunMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem filterToResourceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterToEntityMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearFilterMenuItem;
        private System.Windows.Forms.ContextMenuStrip gridClickMenu;
        private System.Windows.Forms.ToolStripMenuItem toolExpand;
        private System.Windows.Forms.ToolStripMenuItem toolCollapse;
        private System.Windows.Forms.ToolStripMenuItem toolExpandRecursive;
        private System.Windows.Forms.ToolStripMenuItem toolCollapseRecursive;
        private System.Windows.Forms.ToolStripSeparator toolMinMaxSeperator;
        private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collapseAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator separatorToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolResetHeight;
        private System.Windows.Forms.ToolStripMenuItem resetAllRowHeightsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterToTaskSequenceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterToTaskMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem filterToExpressionColumnToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem placeholderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem minimizeRowHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minimizeAllRowHeightsToolStripMenuItem;
        /// <summary>
        /// Brush for the empty-chart message; replaced with the skin's control text color on every
        /// skin change.
        /// </summary>
        private System.Drawing.Brush emptyTextBrush = System.Drawing.Brushes.Black;
        /// <summary>
        /// Header colors read by DefineColumn for columns created later; the skin handler updates
        /// both and repaints existing headers.
        /// </summary>
        private System.Drawing.Color headerBackColor = System.Drawing.Color.Silver;
        private System.Drawing.Color headerFontColor = System.Drawing.Color.Black;
        /// <summary>
        /// One CancellationTokenSource per running NumberCrunching call; a count of 0 means no load
        /// is running and no progress panel is shown.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Threading.CancellationTokenSource> loadOperations = new System.Collections.Generic.List<System.Threading.CancellationTokenSource>();
        /// <summary>
        /// Start time of the item when a same-row drag began; DateTime.MaxValue means no same-row
        /// move is pending, which also suppresses notifications in AfterMove.
        /// </summary>
        private System.DateTime moveStartTime = System.DateTime.MaxValue;
        /// <summary>
        /// Point of the last mouse press or pan step in the time item area; Point.Empty means no
        /// pan is in progress.
        /// </summary>
        private System.Drawing.Point NewXY = System.Drawing.Point.Empty;
        protected System.Collections.Generic.Dictionary<System.Tuple<System.Drawing.Color, System.Drawing.Color, bool, int>, PlexityHide.GTP.TimeItemLayout> TimeItemLayoutCache = new System.Collections.Generic.Dictionary<System.Tuple<System.Drawing.Color, System.Drawing.Color, bool, int>, PlexityHide.GTP.TimeItemLayout>();
        protected System.Collections.Generic.Dictionary<System.Drawing.Color, PlexityHide.GTP.CellLayout> CellLayoutCache = new System.Collections.Generic.Dictionary<System.Drawing.Color, PlexityHide.GTP.CellLayout>();
        /// <summary>
        /// Row state store despite its name: maps the key from CreateUniqueStateKey to a
        /// GanttRowState holding height and expansion. FindGridNodeState adds entries on demand and
        /// RestoreViewState overwrites them, and entries outlive the rows, so a row removed and
        /// added again with the same first-cell path gets its stored state back.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, App.ListViews.GanttRowState> idsToSkip = new System.Collections.Generic.Dictionary<string, App.ListViews.GanttRowState>();
        /// <summary>
        /// Earliest start ever added to each layer through AddTimeItemToLayer; the value only moves
        /// earlier until ClearLayer drops the entry. RowSortComparer uses it to order rows by
        /// start.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<PlexityHide.GTP.Layer, System.DateTime> layerStartTimes = new System.Collections.Generic.Dictionary<PlexityHide.GTP.Layer, System.DateTime>();
        /// <summary>
        /// Time items hidden by SetTimeItemVisibility, mapped to the layer they were taken out of
        /// so they can be put back into it; search treats items in this map as not shown.
        /// </summary>
        private System.Collections.Generic.Dictionary<PlexityHide.GTP.TimeItem, PlexityHide.GTP.Layer> hiddenItemLayers = new System.Collections.Generic.Dictionary<PlexityHide.GTP.TimeItem, PlexityHide.GTP.Layer>();
        /// <summary>
        /// Holds SearchHit objects for cell matches and TimeItem objects for label matches, in grid
        /// traversal order.
        /// </summary>
        private readonly System.Collections.Generic.List<object> searchResults = new System.Collections.Generic.List<object>();

        /// <summary>
        /// Creates a new Gantt view.
        /// </summary>
        public GanttView() {
            // Must come first: it creates the components container, the Gantt control and the
            // menus that every later step uses.
            InitializeComponent();
            // The lock receives InvokeOperation_dropItems, the method that forwards a selection
            // stored in ganttRow.
            lock_ganttRow = new App.ResourceLocations.UpdateLock(InvokeOperation_dropItems);
            // This lock gets no callback; it is only queried in GRow_OnNodeExpandStatus and scoped
            // in RemoveAllRows.
            lock_idsToSkip = new App.ResourceLocations.UpdateLock(null);
        }

        /// <summary>
        /// Connects the controller and command manager, configures the Gantt and subscribes the
        /// grid, move and skin handlers that InitializeComponent does not wire. Everything here is
        /// done once per call, so it belongs right after construction; CreateSearchControl and the
        /// data-bound handlers depend on the controller stored here.
        /// </summary>
        protected void BindPresenter(App.Adapters2.GanttControllerBase controller, global::Commands.CommandManager commandManager)
        {
            this.controller = controller;
            this.CommandBinder.Hrm = commandManager;
            // Binds the over-allocation label to the controller's label update command through
            // CommandBinder.A, using the command manager assigned just above.
            this.CommandBinder.A(this.overallocatedLabel, controller.LabelUpdateCommand);
            this.GanttControl.CollisionDetectionSyncron = true;
            this.GanttControl.DateScaler.ReScaleWithControl = true;
            this.GanttControl.TodayLine = false;
            this.GanttControl.VerticalDayStripes = true;
            this.GanttControl.TimeItemLinks.TimeItemLinkDrawStrategy = PlexityHide.GTP.TimeItemLinkDrawStrategy.LinkWhenAllVisible;
            this.GanttControl.Grid.OnRowResize += new PlexityHide.GTP.RowResizeEventHandler(this.GRow_OnRowResize);
            this.GanttControl.Grid.OnRowResizeDone += new PlexityHide.GTP.RowResizeDoneEventHandler(this.GRow_OnRowResizeDone);
            this.GanttControl.Grid.OnNodeExpandStatus += new PlexityHide.GTP.NodeExpandStatusHandler(this.GRow_OnNodeExpandStatus);
            this.GanttControl.Grid.OnUnBindedSort += new PlexityHide.GTP.UnBindedSortHandler(this.OnGridUnBindedSort);
            // Vetoes editing for every cell, so the grid is read-only for the user.
            this.GanttControl.Grid.OnBeforeEditCell += delegate (PlexityHide.GTP.Grid grid, PlexityHide.GTP.BeforeEditEventArgs args) {
                args.editAllowed = false;
            };
            // The three move handlers cooperate through moveStartTime, moveSourceRow and
            // moveTargetRow: BeforeMove records the start, Move decides between same-row and
            // cross-row, AfterMove reports the result.
            this.GanttControl.OnTimeItem_BeforeMove += new PlexityHide.GTP.TimeItemEvent(this.Gantt_OnTimeItem_BeforeMove);
            this.GanttControl.OnTimeItem_Move += new PlexityHide.GTP.TimeItemEvent(this.Gantt_OnTimeItem_Move);
            this.GanttControl.OnTimeItem_AfterMove += new PlexityHide.GTP.TimeItemEvent(this.Gantt_OnTimeItem_AfterMove);
            // The returned filters are kept so OnComponentDisposing can unregister them; an
            // application-wide message filter left registered would outlive this control.
            this.message_filter = App.Dashboards.MouseWheelFilter.Attach(this.GanttControl.Grid);
            this.filter = App.Dashboards.MouseWheelFilter.Attach(this.GanttControl.TimeItemArea);
            // A DisposeNotifier wrapping OnComponentDisposing joins the components container,
            // which Dispose(bool) disposes; that is the route by which cleanup reaches
            // OnComponentDisposing.
            this.components.Add(new App.Dashboards.DisposeNotifier(new System.Action<bool>(this.OnComponentDisposing)));
            this.drawnLayout = new PlexityHide.GTP.TimeItemTextLayout();
            // Base size 7 times the scale factor, truncated to an int: a factor of 1.5 gives 10.5,
            // truncated to 10.
            this.drawnLayout.Font = new System.Drawing.Font("Microsoft Sans Serif", (int)(7f * App.Editors.FontScaling.GetScaleFactor()));
            this.drawnLayout.Color = System.Drawing.Color.Black;
            this.drawnLayout.NoWrap = true;
            this.drawnLayout.VertAlign = System.Drawing.StringAlignment.Center;
            this.GanttControl.TimeItemTextLayouts.Add(this.drawnLayout);
            this.fadedDrawnLayout = new PlexityHide.GTP.TimeItemTextLayout();
            this.fadedDrawnLayout.Font = new System.Drawing.Font("Microsoft Sans Serif", (int)(7f * App.Editors.FontScaling.GetScaleFactor()));
            this.fadedDrawnLayout.Color = System.Drawing.Color.LightGray;
            this.fadedDrawnLayout.NoWrap = true;
            this.fadedDrawnLayout.VertAlign = System.Drawing.StringAlignment.Center;
            this.GanttControl.TimeItemTextLayouts.Add(this.fadedDrawnLayout);
            // Registered under the name "Default" so the grid knows this layout; every row then
            // points at this same instance.
            this.cellLayout = new PlexityHide.GTP.CellLayout() { Name = "Default" };
            this.GanttControl.GridProperties.CellLayouts.Add(this.cellLayout);
            // The event is static on the default look and feel, so OnComponentDisposing
            // unsubscribes it; otherwise the static event would keep this control reachable and
            // call it after disposal.
            DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged += new System.EventHandler(this.UserLookAndFeel_Default_StyleChanged);
            // Runs once right away so the colors match the current skin before any skin change
            // happens.
            this.UserLookAndFeel_Default_StyleChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Copies the active DevExpress skin's common colors onto the Gantt, grid, shared cell
        /// layout, existing column headers and date scaler, and stores header colors for columns
        /// created later. Any exception is traced and swallowed, so a skin lookup failure leaves
        /// the earlier colors in place.
        /// </summary>
        private void UserLookAndFeel_Default_StyleChanged(object sender, System.EventArgs e)
        {
            try
            {
                DevExpress.Skins.Skin currentSkin = DevExpress.Skins.CommonSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default);
                System.Drawing.Color skinColorWindow = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.Window);
                System.Drawing.Color skinColorWindowText = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.WindowText);
                System.Drawing.Color skinColorControl = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.Control);
                System.Drawing.Color skinColorControlText = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.ControlText);
                System.Drawing.Color skinColorHighlight = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.Highlight);
                System.Drawing.Color skinColorHighlightText = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.HighlightText);
                System.Drawing.Color skinColorHideSelection = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.HideSelection);
                System.Drawing.Color skinColorInactiveCaptionText = currentSkin.Colors.GetColor(DevExpress.Skins.CommonColors.InactiveCaptionText);

                // A new brush per skin change, used by OnTimeItemAreaPaintBackground for the
                // empty-chart message.
                this.emptyTextBrush = new System.Drawing.SolidBrush(skinColorControlText);

                this.GanttControl.BackColor = skinColorControl;
                this.GanttControl.ForeColor = skinColorControlText;
                // Both pyjama colors get the window color, so alternate rows are not striped in a
                // different color under a skin.
                this.GanttControl.PyjamasColor = skinColorWindow;
                this.GanttControl.PyjamasGradientColor= skinColorWindow;
                // Grid can be null here, hence the check before grid colors and again before the
                // header loop.
                if (this.GanttControl.Grid != null)
                {
                    this.GanttControl.Grid.BackColor = skinColorControl;
                    this.GanttControl.Grid.ForeColor = skinColorControlText;
                    this.GanttControl.GridProperties.PyjamasColor = skinColorWindow;
                    this.GanttControl.GridProperties.PyjamasGradientColor = skinColorWindow;
                }
                this.cellLayout.FontColor = skinColorControlText;
                this.cellLayout.SelectedColor = skinColorHighlight;
                this.cellLayout.DeSelectedColor = skinColorHideSelection;
                this.cellLayout.FontColorSelected = skinColorHighlightText;

                this.headerBackColor = skinColorControl;
                this.headerFontColor = skinColorControlText;
                if (this.GanttControl.Grid != null)
                {
                    // Only columns that exist now are recolored; columns created later get
                    // headerBackColor and headerFontColor from DefineColumn.
                    for (int i = 0; i < this.GanttControl.Grid.Columns.Count; i++)
                    {
                        PlexityHide.GTP.GridColumn column = this.GanttControl.Grid.Columns[i];
                        column.ColumnCell.Layout.HeaderBackgroundGradiantColor = this.headerBackColor;
                        column.ColumnCell.Layout.FontColor = this.headerFontColor;
                    }
                }

                this.GanttControl.DateScaler.BackColor = skinColorControl;
                this.GanttControl.DateScaler.SpanTextColor = skinColorControlText;
                this.GanttControl.DateScaler.ForeColor = skinColorWindowText;
            }
            catch (System.Exception ex)
            {
                // The exception is only traced; the view keeps working with whatever colors were
                // set before the failure.
                System.Diagnostics.Trace.TraceError("Exception attempting to set color on gantt control. Message " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Iterates the work items to perform when pumping the user interface.
        /// </summary>
        /// <param name="process">A function that generates an enumeration of work items to process while pumping the user
        /// interface. Returning <c>null</c> is equivalent to returning a reference to an empty sequence.</param>
        /// <returns>
        /// A <see cref="System.Threading.Tasks.Task">Task</see> that completes once all work items have been processed
        /// or the operation was cancelled.
        /// </returns>
        public System.Threading.Tasks.Task DoIterativeLoadOperation(System.Func<System.Collections.Generic.IEnumerable<int>> process) {
            // Once disposal has begun, the process function is not even called, so no new work is
            // produced.
            if (this.startWork) {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            // A null process and a process returning null both end here with a completed task and
            // without cancelling running loads.
            System.Collections.Generic.IEnumerable<int> enumerable = process != null ? process() : null;
            if (enumerable != null) {
                // Every running load is cancelled before a new one starts; each stops at its next
                // per-item check and removes itself in NumberCrunching's finally block.
                foreach (System.Threading.CancellationTokenSource cancellationToken in this.loadOperations) {
                    cancellationToken.Cancel();
                }
                // Only on the WinForms UI context can Task.Delay resume on the UI thread between
                // batches, so that is the case that gets progressive pumping and the overlay.
                if (System.Threading.SynchronizationContext.Current is System.Windows.Forms.WindowsFormsSynchronizationContext) {
                    return NumberCrunching(enumerable);
                }
                else {
                    // Off the UI context the whole sequence is run synchronously to the end;
                    // unlike PumpUserInterface, a -1 item does not stop it here.
                    foreach (int task in enumerable) {
                        //Just exhaust the list nobody else has the sync context.
                    }

                    return System.Threading.Tasks.Task.CompletedTask;
                }
            }
            else {
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }

        /// <summary>
        /// Called when the Gantt control has been cleared.
        /// </summary>
        public void NotifyGanttCleared() {
            // Cancelling only signals the runs; their token sources stay in loadOperations until
            // each run's finally block removes them.
            cancelCurrentOperations();
        }

        private void cancelCurrentOperations() {
            foreach (System.Threading.CancellationTokenSource cancellationToken in this.loadOperations) {
                cancellationToken.Cancel();
            }
        }

        /// <summary>
        /// Runs one load on the UI thread. The first concurrent run creates the overlay; the run
        /// that brings loadOperations back to 0 removes it, so overlapping loads share one panel.
        /// Awaits resume on the WinForms context, so loadOperations and the panel are only touched
        /// from the UI thread.
        /// </summary>
        private async System.Threading.Tasks.Task NumberCrunching(System.Collections.Generic.IEnumerable<int> workItemSource) {
            System.Threading.CancellationTokenSource cancellationTokenSource;
            if (this.loadOperations.Count == 0) {
                this.progressPanel = new DevExpress.XtraWaitForm.ProgressPanel();
                this.progressPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                // Alpha 192 of the control color keeps the chart faintly visible behind the
                // overlay.
                this.progressPanel.BackColor = System.Drawing.Color.FromArgb(192, System.Drawing.SystemColors.Control);
                this.progressPanel.WaitAnimationType = DevExpress.Utils.Animation.WaitingAnimatorType.Ring;
                this.progressPanel.Caption = "Loading...";
                this.progressPanel.Description = string.Empty;
                this.progressPanel.ContentAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                this.Controls.Add(this.progressPanel);
                // Brought to front so it covers the Gantt, which InitializeComponent added
                // earlier.
                this.progressPanel.BringToFront();
            }
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            this.loadOperations.Add(cancellationTokenSource);
            try {
                // Returns when the sequence ends, yields -1, or this run's token is cancelled.
                await PumpUserInterface(workItemSource, cancellationTokenSource);
            } finally {
                // Runs on success, cancellation and exception alike, so a failed load cannot leave
                // its token source or the overlay behind.
                this.loadOperations.Remove(cancellationTokenSource);
                // The IsDisposed check keeps a load that finishes after disposal from touching a
                // disposed control.
                if (this.loadOperations.Count == 0 && !this.IsDisposed && this.progressPanel != null) {
                    // Focus is moved to the Gantt only when this view sits in a visible form and
                    // active document, so a background load does not pull focus from elsewhere.
                    if (hasFocus()) {
                        ((System.Windows.Forms.ContainerControl)this).ActiveControl = this.GanttControl;
                    }
                    this.Controls.Remove(this.progressPanel);
                    this.progressPanel.Dispose();
                    this.progressPanel = null;
                }
            }
        }

        /// <summary>
        /// Runs the work by enumerating the source: each MoveNext does one item of work. Every
        /// WorkItemsPerPump (50) items it checks whether PumpInterval (0.5 s) has passed since the
        /// last pause and, if so, awaits a delay so the UI can process messages. The delay starts
        /// at 1 s and shrinks by 10% per pause down to 0.25 s: 1.0, 0.9, 0.81, and so on, reaching
        /// the floor from the fifteenth pause on.
        /// </summary>
        private static async System.Threading.Tasks.Task PumpUserInterface(System.Collections.Generic.IEnumerable<int> workItemSource, System.Threading.CancellationTokenSource cancellationTokenSource) {
            System.Diagnostics.Stopwatch stopwatch;
            int workItemIndex;
            System.TimeSpan now;
            System.TimeSpan delay;
            workItemIndex = 0;
            stopwatch = System.Diagnostics.Stopwatch.StartNew();
            now = stopwatch.Elapsed;
            delay = InitialPumpDelay;
            foreach (int task in workItemSource) {
                // A yielded -1 ends the load early, before any further pause or cancellation
                // check.
                if (task == -1) {
                    break;
                }
                // The counter only decides when to look at the clock; example: items 50, 100, 150
                // each trigger a time check, and a pause happens at the first check after 0.5 s
                // have passed.
                if ((++workItemIndex) >= WorkItemsPerPump) {
                    workItemIndex = 0;
                    if (stopwatch.Elapsed - now >= PumpInterval) {
                        await System.Threading.Tasks.Task.Delay(delay);
                        // Shrinking the delay gives long loads progressively more working time
                        // between pauses.
                        delay = System.TimeSpan.FromSeconds(delay.TotalSeconds * 0.9);
                        if (delay < MinimumPumpDelay) {
                            delay = MinimumPumpDelay;
                        }
                        // The interval is measured from the end of the pause, not its start, so
                        // the delay itself does not count toward the next 0.5 s.
                        now = stopwatch.Elapsed;
                    }
                }
                // Checked after every item, so a cancelled load stops within one item rather than
                // one batch.
                if (cancellationTokenSource.IsCancellationRequested) {
                    break;
                }
            }
        }

        /// <summary>
        /// Walks up from the Gantt through visible parents. Any DocumentContainer on the way whose
        /// document is not active makes the result false. Otherwise the result is true only if the
        /// walk ends at a visible Form; it stops early at an invisible control, which then yields
        /// false.
        /// </summary>
        private bool hasFocus() {
            System.Windows.Forms.Control
                forDocCont = this.GanttControl;
            while (forDocCont.Visible && forDocCont.Parent != null)
            {
                DevExpress.XtraBars.Docking2010.DocumentContainer doc = forDocCont as DevExpress.XtraBars.Docking2010.DocumentContainer;
                if (doc != null && doc.Document != null && doc.Document.IsActive == false)
                {
                    return false;
                }

                forDocCont = forDocCont.Parent;
            }
            if (forDocCont.Visible && forDocCont is System.Windows.Forms.Form)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Defines whether move notifications are sent after an item was moved within its row.
        /// </summary>
        protected virtual bool SendMoveNotifications
        {
            get
            {
                // Default false: same-row drags then produce no OnMovedItemBeforeOthers or
                // OnMovedItemAfterOthers calls; subclasses override to get them.
                return false;
            }
        }

        /// <summary>
        /// Refuses the drag outright when QueryCanMoveItemInSameRow rejects the item; otherwise
        /// records its start so AfterMove can tell whether it moved earlier or later.
        /// </summary>
        private void Gantt_OnTimeItem_BeforeMove(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e) {
            if (!this.QueryCanMoveItemInSameRow(e.TimeItem.UserReference))
            {
                e.Allow = false;
                return;
            }

            this.moveStartTime = e.TimeItem.Start;
        }

        /// <summary>
        /// Returns the user references of matching items. Ordering by start is applied within each
        /// layer and the layers are then concatenated, so with two layers the result is layer one's
        /// items by start followed by layer two's, not one merged order.
        /// </summary>
        private object[] TimeItemsToObjects(System.Collections.Generic.IEnumerable<PlexityHide.GTP.Layer> layers,
            System.Func<PlexityHide.GTP.TimeItem, bool> positioningQueryFn) {
            return layers.SelectMany(layer => layer.OfType<PlexityHide.GTP.TimeItem>()
                .Where(positioningQueryFn)
                .OrderBy(timeItem => timeItem.Start)
                .Select(timeItem => timeItem.UserReference)).ToArray();
        }

        /// <summary>
        /// Decides each drag step. A UsageItem over a different row is treated as a row change with
        /// its time kept; everything else is judged as a same-row move. The fields set here are
        /// what AfterMove reads.
        /// </summary>
        private void Gantt_OnTimeItem_Move(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e) {
            if (e.TimeItem.UserReference is global::Timeline.UsageItem && e.NewGanttRow != null &&
                e.NewGanttRow != e.TimeItem.GanttRow) {
                // Changing rows. Cannot figure out how to prevent internal gantt logic from changing the start time so just
                // preemptively zero out the difference in start time.
                e.Diff = System.TimeSpan.Zero;
                // The destination is judged by the target row's GridNode.UserReference, the same
                // row reference given to OnMovedItemToNewRow.
                e.Allow = this.QueryCanMoveItemToNewRow(e.TimeItem.UserReference, e.NewGanttRow.GridNode.UserReference);
                // Clears the same-row marker so AfterMove does not also report this drag as a
                // same-row move.
                this.moveStartTime = System.DateTime.MaxValue;
                this.moveSourceRow = e.Allow ? e.TimeItem.GanttRow : null;
                this.moveTargetRow = e.Allow ? e.NewGanttRow : null;

                if (!e.Allow) {
                    // A refused row change snaps the item back to its own row instead of
                    // cancelling the whole drag.
                    e.NewGanttRow = e.TimeItem.GanttRow;
                }
            }
            else {
                // Also reached for items that are not UsageItem and when NewGanttRow is null, so
                // those are judged by the same-row rule alone.
                e.Allow = this.QueryCanMoveItemInSameRow(e.TimeItem.UserReference);
                // Dragging back onto the original row undoes an earlier cross-row decision; a null
                // NewGanttRow leaves the recorded rows as they were.
                if (e.NewGanttRow == e.TimeItem.GanttRow) {
                    this.moveSourceRow = null;
                    this.moveTargetRow = null;
                }
            }
        }

        /// <summary>
        /// Reports a finished drag: a row change if moveTargetRow was recorded, otherwise a
        /// same-row move when enabled. Only UsageItem items produce notifications.
        /// </summary>
        private void Gantt_OnTimeItem_AfterMove(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e) {
            if (!(e.TimeItem.UserReference is global::Timeline.UsageItem)) {
                return;
            }

            if (this.moveTargetRow != null) {
                // Called with the item, old row and new row references, then both fields are
                // cleared so the next drag starts fresh.
                this.OnMovedItemToNewRow(e.TimeItem.UserReference, this.moveSourceRow.GridNode.UserReference, this.moveTargetRow.GridNode.UserReference);
                this.moveTargetRow = null;
                this.moveSourceRow = null;
                return;
            }

            // Same-row notifications need both a recorded start and SendMoveNotifications; in
            // every other case moveStartTime is left as is until the next BeforeMove overwrites
            // it.
            if (this.moveStartTime != System.DateTime.MaxValue && this.SendMoveNotifications) {
                // Candidate rows: every node in the tree built by Csv.SequenceHelper.A from the
                // root nodes and each node's SubNodes, turned into Gantt rows, kept only if the
                // item could move there, plus the item's own row, without duplicates.
                var allGanttRows = global::Csv.SequenceHelper.A<PlexityHide.GTP.GridNode>(gantt.Grid.RootNodes.OfType<PlexityHide.GTP.GridNode>(),
                        node => node.SubNodes.OfType<PlexityHide.GTP.GridNode>())
                    .Select(node => PlexityHide.GTP.Gantt.GanttRowFromGridNode(node))
                    .Where(row => this.QueryCanMoveItemToNewRow(e.TimeItem.UserReference, row.GridNode.UserReference))
                    .Concat(new[] { e.TimeItem.GanttRow })
                    .Distinct();
                // Only the layer at the moved item's layer index is searched in each candidate
                // row; rows with fewer layers are skipped.
                var layerIndex = e.TimeItem.GanttRow.Layers.IndexOf(e.TimeItem.Layer);
                var layers = allGanttRows.Where(row => layerIndex < row.Layers.Count)
                    .Select(row => row.Layers[layerIndex]);
                var start = e.TimeItem.Start;
                // Moved earlier, e.g. from 10:00 to 08:00: items starting after 08:00 up to and
                // including 10:00 are the ones it jumped over; the moved item itself, now at
                // 08:00, is excluded by the strict bound.
                if (start < this.moveStartTime) {
                    var movedItems = this.TimeItemsToObjects(layers,
                        timeItem => timeItem.Start > start && timeItem.Start <= this.moveStartTime);
                    this.OnMovedItemBeforeOthers(e.TimeItem.UserReference, movedItems, e.TimeItem, start, this.moveStartTime);
                }
                else if (start > this.moveStartTime) {
                    // Moved later, e.g. from 10:00 to 12:00: items starting at 10:00 or later but
                    // before 12:00; the moved item at 12:00 is excluded. An unchanged start
                    // reports nothing.
                    var movedItems = this.TimeItemsToObjects(layers, timeItem => timeItem.Start >= this.moveStartTime && timeItem.Start < start);
                    this.OnMovedItemAfterOthers(e.TimeItem.UserReference, movedItems, e.TimeItem, start, this.moveStartTime);
                }

                // Reset so a later AfterMove without a new BeforeMove cannot reuse this start.
                this.moveStartTime = System.DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Hook called after an item was moved to an earlier time within the same row.
        /// </summary>
        /// <param name="userReference">The user reference of the item that was moved.</param>
        /// <param name="movedItems">The objects that lie between the new and the original start time of the moved item.</param>
        /// <param name="movedItem">The item that was moved, after the move has already occurred.</param>
        /// <param name="newStart">The start time of the item after the move.</param>
        /// <param name="originalStart">The original start time of the item before the item was moved.</param>
        protected virtual void OnMovedItemBeforeOthers(object userReference, System.Collections.Generic.IEnumerable<object> movedItems, PlexityHide.GTP.TimeItem movedItem, System.DateTime newStart, System.DateTime originalStart) {
        }

        /// <summary>
        /// Hook called after an item was moved to a later time within the same row.
        /// </summary>
        /// <param name="userReference">The user reference of the item that was moved.</param>
        /// <param name="movedItems">The objects that lie between the original and the new start time of the moved item.</param>
        /// <param name="movedItem">The item that was moved, after the move has already occurred.</param>
        /// <param name="newStart">The start time of the item after the move.</param>
        /// <param name="originalStart">The original start time of the item before the item was moved.</param>
        protected virtual void OnMovedItemAfterOthers(object userReference, System.Collections.Generic.IEnumerable<object> movedItems, PlexityHide.GTP.TimeItem movedItem, System.DateTime newStart, System.DateTime originalStart) {
        }

        /// <summary>
        /// Defines whether the item supplied can be moved in the same gantt row.
        /// </summary>
        /// <param name="itemReference">The user reference of the item that is being moved.</param>
        /// <returns>true if the item can be moved; otherwise false.</returns>
        protected virtual bool QueryCanMoveItemInSameRow(object itemReference) {
            // Default false, which makes BeforeMove refuse every drag until a subclass overrides
            // this.
            return false;
        }

        /// <summary>
        /// Defines whether the item supplied can be moved to another gantt row.
        /// </summary>
        /// <param name="itemReference">The user reference of the item that is being moved.</param>
        /// <param name="candidateDestinationRowReference">The row to move it to</param>
        /// <returns>true if the item can be moved to the row; otherwise false.</returns>
        protected virtual bool QueryCanMoveItemToNewRow(object itemReference, object candidateDestinationRowReference) {
            // Default false, which snaps every cross-row drag back until a subclass overrides
            // this.
            return false;
        }

        /// <summary>
        /// Called when a single item was successfully moved from one row to another row.
        /// </summary>
        /// <param name="itemReference">The item being moved</param>
        /// <param name="oldRowReference">The original row for the move</param>
        /// <param name="newRowReference">The destination row of the move</param>
        protected virtual void OnMovedItemToNewRow(object itemReference, object oldRowReference, object newRowReference) {
        }

        /// <summary>
        /// Cleanup run when the components container is disposed. startWork is set first so no load
        /// can begin during teardown, then running loads are cancelled, message filters removed,
        /// the search control disposed and the static skin subscription dropped.
        /// </summary>
        private void OnComponentDisposing(bool disposing) {
            this.startWork = true;
            this.cancelCurrentOperations();
            if (this.message_filter != null) {
                System.Windows.Forms.Application.RemoveMessageFilter(this.message_filter);
                this.message_filter = null;
            }

            if (this.filter != null) {
                System.Windows.Forms.Application.RemoveMessageFilter(this.filter);
                this.filter = null;
            }

            if (this.searchControl != null) {
                this.searchControl.Dispose();
            }

            DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged -= new System.EventHandler(this.UserLookAndFeel_Default_StyleChanged);
        }

        #region Show More/Less button

        /// <summary>
        /// Initializes the button in the left-hand upper corner of the gantt grid and, if enabled, the search control.
        /// </summary>
        protected void CreateSearchControl() {
            // Must run after BindPresenter, since the licensing check below reads the controller.
            // Builds a 16 by 16 non-focusable toggle at (4, 4) in the grid's parent panel.
            this.moreLessButton = new DevExpress.XtraEditors.SimpleButton();
            this.moreLessButton.SetBounds(4, 4, 16, 16);
            this.moreLessButton.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            this.moreLessButton.AllowFocus = false;
            this.moreLessButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.moreLessButton.Click += new System.EventHandler(this.OnMoreLessButton_clicked);

            // Sets the initial image and tooltip from moreLessButtonState before the button is
            // shown.
            this.RefreshMoreLessButton();

            PlexityHide.GTP.Grid
                grid = this.GanttControl.Grid;
            System.Windows.Forms.Panel
                panel = grid?.Parent as System.Windows.Forms.Panel;
            // Both controls are added only when the grid sits directly in a Panel; otherwise the
            // button is created but never shown.
            if (panel != null) {
                panel.Controls.Add(this.moreLessButton);
                // The search box is created only when
                // controller.Host().b().IsViewFeatureLicensed() returns true;
                // ShowCurrentSearchResult repeats the same check.
                if (this.controller.Host().b().IsViewFeatureLicensed()) {
                    const int
                        width = 24;
                    // Fills the panel to the right of the button with a 4 pixel margin: a 200
                    // pixel panel gives 200 - 24 - 4 = 172; the right anchor keeps it stretching
                    // with the panel.
                    int
                        searchWidth = panel.Width - width - 4;
                    this.searchControl = new DevExpress.XtraEditors.SearchControl();
                    this.searchControl.SetBounds(width, 2, searchWidth, 16);
                    this.searchControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                    this.searchControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
                    this.searchControl.Client = this;
                    this.searchControl.Properties.ShowMRUButton = true;
                    // With auto-apply off, typing alone does not search; ApplyFindFilter runs when
                    // the search control applies its text, and the arrow buttons step through
                    // hits.
                    this.searchControl.Properties.AllowAutoApply = false;
                    panel.Controls.Add(this.searchControl);
                    this.searchControl.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Left));
                    this.searchControl.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Right));
                    this.searchControl.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.searchControl_ButtonClick);
                    // After the controller updates the view, hits are recomputed for the current
                    // text, since rows and items may have changed.
                    this.controller.ViewUpdated += new System.Action(this.searchControl_ResetSearchTextRequest);
                }
            }
        }

        /// <summary>
        /// The added left and right buttons step backward and forward through hits; other button
        /// kinds are ignored here.
        /// </summary>
        private void searchControl_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e) {
            if (e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Left) {
                this.FindPrev();
            }
            else if (e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Right) {
                this.FindNext();
            }
        }

        /// <summary>
        /// Recomputes hits for the same text and returns the cursor to the first hit; with no
        /// active text the results just stay empty.
        /// </summary>
        private void searchControl_ResetSearchTextRequest() {
            this.SetSearchText(this.searchText);
        }

        /// <summary>
        /// The click event handler of the moreLessButton control.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnMoreLessButton_clicked(object sender, System.EventArgs e) {
            // When expanding, the splitter is widened first and columns are then grown to their
            // content; the second splitter update below uses the grown widths. When collapsing,
            // the splitter returns to the first column's width.
            this.moreLessButtonState = !this.moreLessButtonState;
            if (this.moreLessButtonState) {
                this.InvokeOperation_OnExpandGridWidth();
                this.FitColumnWidthsToContent();
            }

            this.RefreshMoreLessButton();
            this.InvokeOperation_OnExpandGridWidth();
        }

        /// <summary>
        /// Refreshes the more/less button image and tooltip.
        /// </summary>
        private void RefreshMoreLessButton() {
            // The image and tooltip show the action the next click performs: "show less" while
            // expanded, "show more" while collapsed.
            this.moreLessButton.Image = this.moreLessButtonState ? global::App.Resources.ImageResources.ShowLessSmall : global::App.Resources.ImageResources.ShowMoreSmall;
            this.moreLessButton.ToolTip = this.moreLessButtonState ? global::App.Resources.ImageResources.GanttView_ShowLessColumns_TooltipText : global::App.Resources.ImageResources.GanttView_ShowMoreColumns_ToolipText;
        }

        /// <summary>
        /// Applies the more/less button's state. If <seealso cref="moreLessButtonState"/> is true - expand grid columns.
        /// </summary>
        private void InvokeOperation_OnExpandGridWidth() {
            // Example: columns 120, 80 and 60 wide give a splitter at 260 when expanded and 120
            // when collapsed. The collapsed case expects at least one column.
            if (this.GanttControl?.Grid == null) {
                return;
            }

            this.GanttControl.Splitter.SplitPosition = this.moreLessButtonState
                ? this.GanttControl.Grid.Columns.SumWidth()
                : this.GanttControl.Grid.Columns[0].Width;
        }
        #endregion Show More/Less button

        /// <summary>
        /// Returns the first column whose Title matches aColumnName under Csv.NameComparer.a, or
        /// null when there is no grid or no match; used to match saved column layouts by title.
        /// </summary>
        private PlexityHide.GTP.GridColumn InvokeOperation_TryFindColumnIndex(string aColumnName) {
            if (this.GanttControl?.Grid == null) {
                return null;
            }

            foreach (PlexityHide.GTP.GridColumn column in this.GanttControl.Grid.Columns) {
                if (global::Csv.NameComparer.a(column.Title, aColumnName)) {
                    return column;
                }
            }

            return null;
        }

        /// <summary>
        /// Zooms the time scale around the mouse position when the mouse wheel is turned over the date scaler.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDateScaler_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Zooms around the time under the mouse, which keeps its relative x position. Example:
            // a 10 hour span, mouse at 30% of the width, wheel up: the mouse time is start + 3 h,
            // the span becomes 6 h 40 min, the new start is mouse time - 2 h and the new stop
            // mouse time + 4 h 40 min. Wheel down widens the span by 1.5 instead.
            try {
                var diff_between_start_stop = this.GanttControl.DateScaler.StopTime - this.GanttControl.DateScaler.StartTime;
                var diff_between_start_stop_inTicks = diff_between_start_stop.Ticks; // The timespan in ticks
                // Delta's sign alone picks zoom out (negative) or in; its size is ignored, so one
                // event zooms by one step.
                var new_diff_between_start_stop = (long)System.Math.Floor(e.Delta < 0
                    ? diff_between_start_stop_inTicks * 1.5
                    : diff_between_start_stop_inTicks / 1.5);
                var where_the_mouse = (double)e.X / this.GanttControl.DateScaler.Width;
                var where_the_mouse_time = this.GanttControl.DateScaler.StartTime +
                                           System.TimeSpan.FromTicks(
                                               (long)(diff_between_start_stop_inTicks * where_the_mouse));
                var new_start = where_the_mouse_time -
                                System.TimeSpan.FromTicks((long)(new_diff_between_start_stop * where_the_mouse));
                var new_stop = where_the_mouse_time +
                               System.TimeSpan.FromTicks(
                                   (long)(new_diff_between_start_stop * (1 - where_the_mouse)));
                this.GanttControl.DateScaler.AnimateScaleTransition(new_start, new_stop, 3);
            }
            catch {
            }
        }

        /// <summary>
        /// Scrolls the grid rows when the mouse wheel is turned over the time item area.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTimeItemArea_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Scrolls exactly one row per event regardless of Delta's size, clamped to the
            // scrollbar's range; wheel down moves toward later rows.
            if (e.Delta < 0) {
                if (this.GanttControl.Grid.ScrollbarNodes.Value < this.GanttControl.Grid.ScrollbarNodes.Maximum) {
                    this.GanttControl.Grid.ScrollbarNodes.Value += 1;
                }
            }
            else if (this.GanttControl.Grid.ScrollbarNodes.Value > this.GanttControl.Grid.ScrollbarNodes.Minimum) {
                this.GanttControl.Grid.ScrollbarNodes.Value -= 1;
            }
        }

        /// <summary>
        /// Occurs when a mouse button is pressed over the TimeItem area.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The MouseEventArgs.</param>
        private void OnTimeItemArea_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Starts a possible pan from this point and focuses the time item area so KeyDown, and
            // with it Delete, reaches this view.
            this.NewXY = e.Location;
            this.GanttControl.TimeItemArea.Focus();
        }

        /// <summary>
        /// Occurs when the mouse was released over the TimeItem area.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The MouseEventArgs.</param>
        private void OnTimeItemArea_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Ends panning; OnTimeItemArea_MouseMove only pans while a press point is recorded.
            this.NewXY = System.Drawing.Point.Empty;
        }

        /// <summary>
        /// During a live resize only the topmost drawn row spreads its height to other rows; other
        /// rows spread it when the resize is done.
        /// </summary>
        private void GRow_OnRowResize(PlexityHide.GTP.Grid grid, PlexityHide.GTP.RowResizeArgs e) {
            if (e.GridNode == grid.GridStructure.DrawnNodes[0]) {
                OnResizeFitToContentButtonClicked(grid, e.GridNode);
            }
        }

        /// <summary>
        /// Stores the new height in the row's state first, then spreads it to other rows according
        /// to the modifier keys and selection.
        /// </summary>
        private void GRow_OnRowResizeDone(PlexityHide.GTP.Grid grid, PlexityHide.GTP.RowResizeDoneArgs e) {
            this.OnGridNodeRowResize(e.GridNode);
            this.OnResizeFitToContentButtonClicked(grid, e.GridNode);
        }

        /// <summary>
        /// Spreads the resized row's actual pixel height: with Ctrl held to every row in the tree,
        /// otherwise to every selected row if the resized row is selected, otherwise to none. Each
        /// affected row also has its state updated.
        /// </summary>
        private void OnResizeFitToContentButtonClicked(PlexityHide.GTP.Grid grid, PlexityHide.GTP.GridNode gridNode) {
            if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0) {
                for (int i = 0; i < grid.GridStructure.RootNodes.Count; i++) {
                    this.ResetUserRowHeight(grid.GridStructure.RootNodes[i], gridNode.Rect().Height, true);
                }
            }
            else if (gridNode.RowSelected) {
                for (int i = 0; i < grid.GridStructure.RootNodes.Count; i++) {
                    this.ResetUserRowHeight(grid.GridStructure.RootNodes[i], gridNode.Rect().Height, false);
                }
            }
        }

        /// <summary>
        /// Sets a row height, mapping the two sentinels first. Example: suggested height per item
        /// 18 and 3 collision sub-columns give 18 for -1 and 54 for 0; any other value is used as
        /// pixels. The result is stored in the row's state too.
        /// </summary>
        private void ResetUserRowHeight(PlexityHide.GTP.GridNode gridNode, int height) {
            if (height == ExpandColumnIndex) {
                height = PlexityHide.GTP.GanttRow.FromGridNode(gridNode).IncreaseRow_SuggestedHeightPerItem;
            }
            else if (height == FitToContentColumnIndex) { //"fit to content"
                PlexityHide.GTP.GanttRow gRow = PlexityHide.GTP.GanttRow.FromGridNode(gridNode);
                height = gRow.IncreaseRow_SuggestedHeightPerItem * gRow.SubColumnsFromCollisionDetect;
            }

            gridNode.UserRowHeight = height;
            this.OnGridNodeRowResize(gridNode);
        }

        /// <summary>
        /// Applies the height to this node when it is selected or includeUnselected is true, then
        /// recurses into every sub node either way, so selected rows under an unselected parent are
        /// still reached.
        /// </summary>
        private void ResetUserRowHeight(PlexityHide.GTP.GridNode node, int height, bool includeUnselected) {
            if (node.RowSelected | includeUnselected) {
                this.ResetUserRowHeight(node, height);
            }

            for (int i = 0; i < node.SubNodes.Count; i++) {
                this.ResetUserRowHeight(node.SubNodes[i], height, includeUnselected);
            }
        }

        /// <summary>
        /// RemoveAllRows collapses every root inside a scope from lock_idsToSkip.b(); this check on
        /// the same lock decides whether an expand change is written to the stored state.
        /// </summary>
        private void GRow_OnNodeExpandStatus(PlexityHide.GTP.GridNode gridNode) {
            if (this.lock_idsToSkip.A()) {
                return;
            }

            this.OnGridNodeRowExpandStatus(gridNode);
        }

        /// <summary>
        /// Writes the row's current manual height into its state; 0 means automatic height.
        /// </summary>
        private void OnGridNodeRowResize(PlexityHide.GTP.GridNode gridNode) {
            App.ListViews.GanttRowState
                state = this.FindGridNodeState(gridNode);
            if (state != null) {
                //auto row height will be off if user has resized the grid, make sure things knit properly
                PlexityHide.GTP.GanttRow.FromGridNode(gridNode).IncreaseRowHeightOnCollision = gridNode.UserRowHeight == 0;
                state.SetHeight(gridNode.UserRowHeight);
            }
        }

        /// <summary>
        /// Copies the row's current expanded flag into its stored state, creating the state if
        /// needed.
        /// </summary>
        private void OnGridNodeRowExpandStatus(PlexityHide.GTP.GridNode gridNode) {
            App.ListViews.GanttRowState
                state = this.FindGridNodeState(gridNode);
            if (state != null) {
                state.SetExpanded(gridNode.Expanded);
            }
        }

        /// <summary>
        /// Refreshes GridNode expand state and heights.
        /// </summary>
        /// <param name="gridNode">The GridNode.</param>
        private void RefreshGridNodeExpandState(PlexityHide.GTP.GridNode gridNode) {
            // Applies stored state to a row. A stored non-zero height fixes the row at that height
            // with collision growth off; a stored 0 leaves the row's height alone. Expansion is
            // applied whenever state exists, so it overrides the expanded argument given when the
            // row was added.
            if (this.GanttControl?.Grid == null) {
                return;
            }

            App.ListViews.GanttRowState
                state = this.FindGridNodeState(gridNode);
            if (state != null) {
                if (state.Height() != 0) {
                    PlexityHide.GTP.GanttRow.FromGridNode(gridNode).IncreaseRowHeightOnCollision = false;
                    gridNode.UserRowHeight = state.Height();
                }

                gridNode.Expanded = state.IsExpanded();
            }
        }

        /// <summary>
        /// Gets or creates the stored state of a Gantt row.
        /// </summary>
        /// <param name="gridNode">The GridNode whose state is requested.</param>
        /// <returns>The row state, or null if the row has no usable key.</returns>
        private App.ListViews.GanttRowState FindGridNodeState(PlexityHide.GTP.GridNode gridNode) {
            // Looks up the row's state by its key, creating one from the row's current height and
            // expansion when absent, so a row seen for the first time simply records itself. Rows
            // whose key is empty or whitespace get no state.
            if (this.GanttControl?.Grid == null) {
                return null;
            }

            string
                nodeStateKey = this.CreateUniqueStateKey(gridNode);
            // Example: a root row and all its ancestors with null first cells give the key "", so
            // such rows keep no state.
            if (string.IsNullOrWhiteSpace(nodeStateKey)) {
                return null;
            }

            App.ListViews.GanttRowState
                nodeState = null;
            // Rows with the same key share one state object, so two rows with equal first-cell
            // paths restore the same height and expansion.
            if (!this.idsToSkip.TryGetValue(nodeStateKey, out nodeState)) {
                nodeState = new App.ListViews.GanttRowState();
                nodeState.SetFullName(nodeStateKey);
                nodeState.SetHeight(gridNode.UserRowHeight);
                nodeState.SetExpanded(gridNode.Expanded);
                this.idsToSkip[nodeStateKey] = nodeState;
            }

            return nodeState;
        }

        /// <summary>
        /// Creates a state identifier for a given GridNode from the first cells of the node and its parents.
        /// </summary>
        /// <param name="gridNode">The GridNode.</param>
        private string CreateUniqueStateKey(PlexityHide.GTP.GridNode gridNode) {
            // Joins the first-cell values from the root down, each prefixed by "|": root "Line A"
            // with child "Robot 1" gives "|Line A|Robot 1". A node with a null first cell adds
            // nothing and so gets its parent's key.
            string
                key = string.Empty;
            if (gridNode.ParentNode != null) {
                key = this.CreateUniqueStateKey(gridNode.ParentNode);
            }

            PlexityHide.GTP.Cell
                cell = gridNode.GetCell(0);
            if (cell != null && cell.Content != null && cell.Content.Value != null) {
                key += "|" + cell.Content.Value.ToString();
            }

            return key;
        }

        /// <summary>
        /// Sorts the grid rows using the comparer attached to the sorted column.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="e">The sort arguments.</param>
        private void OnGridUnBindedSort(PlexityHide.GTP.Grid grid, PlexityHide.GTP.UnBindedSortArgs e) {
            // Handles the grid's unbound sort using the comparer DefineColumn stored in the column
            // header's Content.UserReference; a column without one leaves the list unsorted here.
            System.Collections.IComparer
                comparer = e.aColumn.ColumnCell.Content.UserReference as System.Collections.IComparer;
            if (comparer != null) {
                // The whole list is sorted with RowSortComparer, which adds start-time ordering
                // and special cases on top of the column comparer.
                e.aListToSort.Sort(0, e.aListToSort.Count, new RowSortComparer(this, comparer, e.aColumn.Index, e.descending));
            }
        }

        /// <summary>
        /// When lock_ganttRow.A() is true the Gantt is only remembered, so a burst of selection
        /// changes becomes a single ReplaceSelection later from InvokeOperation_dropItems;
        /// otherwise the selection is forwarded at once.
        /// </summary>
        private void OnGanttTimeItemSelectionChanged(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e) {
            if (this.lock_ganttRow.A()) {
                this.ganttRow = gantt;
            }
            else {
                this.InvokeOperation_OnTimeItemSelect(gantt);
            }
        }

        /// <summary>
        /// Sends the user references of all currently selected items, so the controller sees the
        /// full selection rather than the single change that raised the event.
        /// </summary>
        private void InvokeOperation_OnTimeItemSelect(PlexityHide.GTP.Gantt gantt) {
            this.controller.ReplaceSelection(gantt.GetSelectedTimeItems().Select(c2 => c2.UserReference));
        }

        /// <summary>
        /// Forwards a stored selection once and clears it; with nothing stored it does nothing, so
        /// extra calls are harmless.
        /// </summary>
        private void InvokeOperation_dropItems() {
            if (this.ganttRow != null) {
                this.InvokeOperation_OnTimeItemSelect(this.ganttRow);
                this.ganttRow = null;
            }
        }

        /// <summary>
        /// Occurs when a grid node is bound to a list item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnGanttListItemWhenDataBound_GridNode(object sender,
            PlexityHide.GTP.EachListItemWhenDataBoundArgs e) {
            // Runs for each data-bound list item that becomes a grid row; objects that are not
            // GridNode are ignored.
            PlexityHide.GTP.GridNode
                row = e.GTPObject as PlexityHide.GTP.GridNode;
            if (row == null) {
                return;
            }
            // The list item becomes the row's user reference, which search, sorting, selection and
            // the controller's LinkObjects all rely on.
            row.UserReference = e.CurrencyManagerListItem;
            row.SetCellLayoutOnAll(this.cellLayout);
            this.controller.LinkObjects(row.UserReference, row);
        }

        /// <summary>
        /// Occurs when the time area context menu opens; hides the tooltip and sets the current time to the mouse position.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnTimeAreaContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            // Hides the hover tooltip unconditionally so it does not sit over the menu.
            this.HideToolTip(true);

            System.Drawing.Point
                location = this.GanttControl.DateScaler.PointToClient(System.Windows.Forms.Control.MousePosition);
            // Tells the controller the time under the cursor as the menu opens, so menu commands
            // act at the clicked time.
            this.controller.SetCurrentTime(this.GanttControl.DateScaler.PixelToTime(location.X));
        }

        /// <summary>
        /// Occurs when a time item is bound to a list item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnGanttListItemWhenDataBound_TimeItem(object sender,
            PlexityHide.GTP.EachListItemWhenDataBoundArgs e) {
            // Sets up each data-bound time item: user reference, link to the controller, layout
            // from colors and visibility, and a label. The event argument's object is expected to
            // be a TimeItem.
            System.Drawing.Color
                contextShadowSelect, contextShadow;
            PlexityHide.GTP.TimeItem
                item = e.GTPObject as PlexityHide.GTP.TimeItem;
            item.UserReference = e.CurrencyManagerListItem;
            this.controller.LinkObjects(item.UserReference, item);

            contextShadow = this.controller.GetObjectColor(item.UserReference);
            contextShadowSelect = this.controller.GetTextColor(item.UserReference);
            bool
                isVisible = this.controller.IsObjectVisible(item.UserReference);
            // The layer index is passed to GetLayoutFor and decides below whether the item gets a
            // label.
            int
                layerIndex = item.GanttRow.Layers.IndexOf(item.Layer);
            item.TimeItemLayout = this.GetLayoutFor(item, contextShadow, contextShadowSelect,
                GanttView.ItemState.Active, isVisible, layerIndex);

            // Items in layers 5 and 6 keep their layout but get no label text.
            if (layerIndex == 6 || layerIndex == 5)
            {
                return;
            }
            string
                label = this.controller.GetObjectText(item.UserReference);
            // The first text is reused when present, so binding an item again replaces its label
            // rather than adding a second one. Unlike AddTimeItemToLayer, an empty label is
            // written here as well.
            if (item.TimeItemTexts.Count == 0) {
                item.TimeItemTexts.Add(new PlexityHide.GTP.TimeItemText() { TimeItemTextLayout = this.drawnLayout });
            }

            item.TimeItemTexts[0].Text = label;
        }

        /// <summary>
        /// Occurs when a time item link is bound to a list item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnGanttListItemWhenDataBound_TimeItemLink(object sender,
            PlexityHide.GTP.EachListItemWhenDataBoundArgs e) {
            // Sets up each data-bound link: user reference, controller link, the controller's
            // color for it, and a fixed 1 pixel filled-arrow style drawn at z-index 2.
            PlexityHide.GTP.TimeItemLink
                link = e.GTPObject as PlexityHide.GTP.TimeItemLink;
            link.UserReference = e.CurrencyManagerListItem;
            this.controller.LinkObjects(link.UserReference, link);
            link.Color = this.controller.GetObjectColor(link.UserReference);
            link.TimeItemLinkDrawStyle = PlexityHide.GTP.TimeItemLinkDrawStyle.FilledArrow;
            link.Width = 1;
            link.ZIndex = 2;
        }

        /// <summary>
        /// Occurs when the time item area is double clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnTimeItemArea_DoubleClick(object sender, System.EventArgs e) {
            // Acts on the focused time item; empty space or an item without a user reference is
            // ignored.
            PlexityHide.GTP.TimeItem
                item = this.GanttControl.FocusedTimeItem;
            if (item != null && item.UserReference != null) {
                this.HideToolTip(true);
                this.controller.ItemDoubleClicked(item.UserReference);
            }
        }

        /// <summary>
        /// Occurs before the mouse is used in the TimeItem area; enters create mode on an empty spot of a row that allows it.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The events data.</param>
        private void OnGanttTimeItemBeforeMouseModeItemCreate(PlexityHide.GTP.Gantt sender, PlexityHide.GTP.TimeItemEventArgs e) {
            // Enters create mode only when the press is on empty space in a row the controller
            // allows creating in; pressing on an existing item leaves the library's normal
            // handling alone.
            if (e.TimeItem == null) {
                PlexityHide.GTP.GanttRow row = this.GanttControl.GanttRowFromPoint(new System.Drawing.Point(e.x, e.y));
                if (row != null && this.controller.CanBeginCreating(row.GridNode.UserReference)) {
                    this.GanttControl.EnterTimeItemCreateMode(true, null, 0);
                }
            }
        }

        /// <summary>
        /// The library's temporary item is only a measure of the drag: its row, start and stop are
        /// read, the item is removed, and the controller creates the real object. A drag of zero or
        /// negative length just clears the selection; create mode is left in both cases.
        /// </summary>
        private void OnGanttTimeItemAfterCreateByMouse(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e) {
            object rowReference = e.TimeItem.GanttRow.GridNode.UserReference;
            System.DateTime start = e.TimeItem.Start;
            System.DateTime stop = e.TimeItem.Stop;
            e.TimeItem.Layer.Remove(e.TimeItem);
            if (stop > start) {
                this.controller.BeginCreatingCompleted(rowReference, start, stop);
            }
            else {
                gantt.ClearSelected();
            }
            this.GanttControl.EnterTimeItemCreateMode(false, null, 0);
        }

        /// <summary>
        /// Paints the controller's empty message centered in the time area when there is no grid,
        /// no root row, or no time item in any layer of any row; the message needs a bound
        /// controller.
        /// </summary>
        private void OnTimeItemAreaPaintBackground(PlexityHide.GTP.OffscreenDraw offscreenDraw, PlexityHide.GTP.OffscreenDrawArgs e) {
            if (base.DesignMode) {
                return;
            }
            // Items hidden by SetTimeItemVisibility are out of their layers, so a chart with only
            // hidden items counts as empty.
            bool isEmpty = this.GanttControl.Grid == null || this.GanttControl.Grid.RootNodes.Count == 0 || !this.AnyTimeItems(this.GanttControl.Grid.RootNodes);
            if (isEmpty && this.controller != null) {
                System.Drawing.StringFormat format = System.Drawing.StringFormat.GenericTypographic;
                format.Alignment = System.Drawing.StringAlignment.Center;
                format.LineAlignment = System.Drawing.StringAlignment.Center;
                System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(offscreenDraw.CalcRect.Left, offscreenDraw.CalcRect.Top, offscreenDraw.CalcRect.Width, offscreenDraw.CalcRect.Height);
                e.G.DrawString(this.controller.EmptyNotificationText, this.Font, this.emptyTextBrush, bounds, format);
            }
            // Day stripes are turned off while empty so the message sits on a plain background,
            // and back on as soon as items exist.
            this.GanttControl.VerticalDayStripes = !isEmpty;
        }

        /// <summary>
        /// Draws a 3 pixel hatched blue line at the controller's current time, only when GetNow()
        /// is set and lies strictly inside the visible range.
        /// </summary>
        private void OnTimeItemAreaPaintForeground(PlexityHide.GTP.OffscreenDraw offscreenDraw, PlexityHide.GTP.OffscreenDrawArgs e) {
            if (base.DesignMode) {
                return;
            }
            if (this.controller.GetNow() != System.DateTime.MinValue && this.GanttControl.DateScaler.StartTime < this.controller.GetNow() && this.GanttControl.DateScaler.StopTime > this.controller.GetNow()) {
                System.Drawing.Pen pen = new System.Drawing.Pen(new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Percent50, System.Drawing.Color.Blue, this.GanttControl.TimeItemArea.BackColor), 3f);
                int position = this.GanttControl.DateScaler.TimeToPixel(this.controller.GetNow());
                PlexityHide.GTP.OffscreenDraw timeItemArea = this.GanttControl.TimeItemArea;
                // In a flipped view time runs vertically, so the line is horizontal at the time's
                // pixel position.
                if (timeItemArea.FlipView) {
                    e.G.DrawLine(pen, timeItemArea.CalcLeft, position, timeItemArea.CalcWidth, position);
                    return;
                }
                e.G.DrawLine(pen, position, timeItemArea.CalcTop, position, timeItemArea.CalcBottom);
            }
        }

        /// <summary>
        /// Depth-first search that stops at the first layer holding at least one item; row
        /// visibility is not considered.
        /// </summary>
        private bool AnyTimeItems(PlexityHide.GTP.GridNodes nodes) {
            foreach (PlexityHide.GTP.GridNode node in nodes) {
                foreach (object layer in PlexityHide.GTP.GanttRow.FromGridNode(node).Layers) {
                    if (((PlexityHide.GTP.Layer)layer).Count > 0) {
                        return true;
                    }
                }
                if (this.AnyTimeItems(node.SubNodes)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends every item of every layer of every row, depth-first in row order, to timeItems.
        /// </summary>
        private void CollectTimeItems(PlexityHide.GTP.GridNodes nodes, System.Collections.Generic.List<PlexityHide.GTP.TimeItem> timeItems) {
            foreach (PlexityHide.GTP.GridNode node in nodes) {
                foreach (PlexityHide.GTP.Layer layer in PlexityHide.GTP.GanttRow.FromGridNode(node).Layers) {
                    for (int i = 0; i < layer.Count; i++) {
                        timeItems.Add(layer[i]);
                    }
                }
                this.CollectTimeItems(node.SubNodes, timeItems);
            }
        }

        /// <summary>
        /// Draws three dots to the right of a time item to indicate that it can be moved.
        /// </summary>
        protected void DrawMoveHandles(PlexityHide.GTP.TimeItemEventArgs e) {
            // Draws three 5 pixel dots to the right of the item, outside its rectangle. Example: a
            // rect with top 100, height 20 and right 300 gives a dot top of 100 + (20 - 5) / 2 =
            // 107 and dots at x 302, 308 and 314.
            e.G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            System.Drawing.Brush brush = System.Drawing.Brushes.DarkGray;
            int top = e.Rect.Top + (e.Rect.Height - 5) / 2;
            System.Drawing.Rectangle dot = new System.Drawing.Rectangle(e.Rect.Right + 2, top, 5, 5);
            e.G.FillEllipse(brush, dot);
            dot.Offset(6, 0);
            e.G.FillEllipse(brush, dot);
            dot.Offset(6, 0);
            e.G.FillEllipse(brush, dot);
        }

        /// <summary>
        /// Accepts a span only if its left edge lies inside the item rect, its width is positive
        /// and not more than one pixel over the rect width. Example: rect left 100, width 50: left
        /// 140 with width 11 passes; width 52 fails. A span starting left of the rect is skipped
        /// whole, not clipped.
        /// </summary>
        private static bool IsDrawable(int left, int width, PlexityHide.GTP.TimeItemEventArgs e) {
            return left >= e.Rect.Left && left <= e.Rect.Right && width > 0 && !(width > e.Rect.Width + 1);
        }

        /// <summary>
        /// Paints a usage item as a solid bar, overlays each sub-range with a diagonal hatch in the
        /// frame color on WhiteSmoke, then draws the frame. Needs a non-null TimeItemLayout, which
        /// the base GetLayoutFor does not supply.
        /// </summary>
        protected void PaintStandardItem(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e, global::Timeline.UsageItem item) {
            ((App.Interop.ScheduleItemBase)item).GetRecord();
            e.G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            App.Interop.TimeRange[] subRanges;
            using (System.Drawing.Brush fill = new System.Drawing.SolidBrush(e.TimeItem.TimeItemLayout.Color)) {
                e.G.FillRectangle(fill, e.Rect);
            }
            subRanges = item.GetSubRanges();
            if (subRanges != null && subRanges.Length != 0) {
                using (System.Drawing.Brush hatch = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, e.TimeItem.TimeItemLayout.FrameColor, System.Drawing.Color.WhiteSmoke)) {
                    foreach (App.Interop.TimeRange range in subRanges) {
                        int left = gantt.DateScaler.TimeToPixel(range.GetStart());
                        // The end is clipped to the item's right edge, and an open end
                        // (DateTime.MaxValue) runs to that edge; +1 includes the last pixel.
                        // Example: start at pixel 120, end at 160, right edge 150: width 150 - 120
                        // + 1 = 31.
                        int width = (range.GetEnd() != System.DateTime.MaxValue ? System.Math.Min(gantt.DateScaler.TimeToPixel(range.GetEnd()), e.Rect.Right) : e.Rect.Right) - left + 1;
                        if (IsDrawable(left, width, e)) {
                            e.G.FillRectangle(hatch, left, e.Rect.Y, width, e.Rect.Height);
                        }
                    }
                }
            }
            using (System.Drawing.Pen frame = new System.Drawing.Pen(e.TimeItem.TimeItemLayout.FrameColor)) {
                e.G.DrawRectangle(frame, e.Rect);
            }
        }

        /// <summary>
        /// Paints a transporter item faintly (alpha 96) across its whole span and solidly over the
        /// ride period taken from its TransporterRideRecord, then frames it.
        /// </summary>
        protected void PaintRideItem(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e, global::Timeline.TransporterUsageItem item) {
            App.Tables.TransporterRideRecord record = ((App.Interop.ScheduleItemBase)item).GetRecord() as App.Tables.TransporterRideRecord;
            e.G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using (System.Drawing.Brush fill = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(96, e.TimeItem.TimeItemLayout.Color))) {
                e.G.FillRectangle(fill, e.Rect);
            }
            // A start of DateTime.MaxValue means no ride time is set, so only the faint fill is
            // drawn; an open end runs to the item's right edge.
            if (record.StartRideTime != System.DateTime.MaxValue) {
                int left = gantt.DateScaler.TimeToPixel(record.StartRideTime);
                int right = record.EndRideTime != System.DateTime.MaxValue ? System.Math.Min(gantt.DateScaler.TimeToPixel(record.EndRideTime), e.Rect.Right) : e.Rect.Right;
                using (System.Drawing.Brush rideFill = new System.Drawing.SolidBrush(e.TimeItem.TimeItemLayout.Color)) {
                    int width = right - left + 1;
                    if (IsDrawable(left, width, e)) {
                        e.G.FillRectangle(rideFill, left, e.Rect.Y, width, e.Rect.Height);
                    }
                }
            }
            using (System.Drawing.Pen frame = new System.Drawing.Pen(e.TimeItem.TimeItemLayout.FrameColor)) {
                e.G.DrawRectangle(frame, e.Rect);
            }
        }

        /// <summary>
        /// Paints a task item from its state records: suspended spans as a diagonal hatch over
        /// transparent, executing spans solid, any other state not at all, then the frame.
        /// </summary>
        protected void PaintTaskStateItem(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e, global::Timeline.TaskItem item) {
            ((App.Interop.ScheduleItemBase)item).GetRecord();
            e.G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using (System.Drawing.Brush executingFill = new System.Drawing.SolidBrush(e.TimeItem.TimeItemLayout.Color)) {
                using (System.Drawing.Brush suspendedFill = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, e.TimeItem.TimeItemLayout.Color, System.Drawing.Color.Transparent)) {
                    foreach (GalteZa.ITaskStateRecord record in item.GetUserReference()) {
                        int left = gantt.DateScaler.TimeToPixel(record.StartTime);
                        int width = (record.EndTime != System.DateTime.MaxValue ? System.Math.Min(gantt.DateScaler.TimeToPixel(record.EndTime), e.Rect.Right) : e.Rect.Right) - left + 1;
                        // States are matched by comparing record.StateName with the enum value's
                        // ToString() text, so the names must match exactly.
                        if (record.StateName == Dorvetec.Engine.TaskSequences.TaskState.Suspended.ToString()) {
                            if (IsDrawable(left, width, e)) {
                                e.G.FillRectangle(suspendedFill, left, e.Rect.Y, width, e.Rect.Height);
                            }
                        }
                        else if (record.StateName == Dorvetec.Engine.TaskSequences.TaskState.Executing.ToString() && IsDrawable(left, width, e)) {
                            e.G.FillRectangle(executingFill, left, e.Rect.Y, width, e.Rect.Height);
                        }
                    }
                }
            }
            using (System.Drawing.Pen frame = new System.Drawing.Pen(e.TimeItem.TimeItemLayout.FrameColor)) {
                e.G.DrawRectangle(frame, e.Rect);
            }
        }

        protected void PaintMilestoneItem(PlexityHide.GTP.Gantt gantt, PlexityHide.GTP.TimeItemEventArgs e, global::Timeline.TimeRangeReport item) {
            System.Drawing.Rectangle rect = e.Rect;
            int inset = System.Math.Min(8, rect.Width / 2);
            System.Drawing.Point[] points = new System.Drawing.Point[] {
                new System.Drawing.Point(rect.Left, rect.Bottom),
                new System.Drawing.Point(rect.Left, rect.Top),
                new System.Drawing.Point(rect.Right, rect.Top),
                new System.Drawing.Point(rect.Right, rect.Bottom),
                new System.Drawing.Point(rect.Right - inset, rect.Top + 8),
                new System.Drawing.Point(rect.Left + inset, rect.Top + 8)
            };
            e.G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using (System.Drawing.Brush fill = new System.Drawing.SolidBrush(e.TimeItem.TimeItemLayout.Color)) {
                e.G.FillPolygon(fill, points);
            }
            using (System.Drawing.Pen frame = new System.Drawing.Pen(e.TimeItem.TimeItemLayout.FrameColor)) {
                e.G.DrawPolygon(frame, points);
            }
        }

        /// <summary>
        /// The base returns null, and every caller assigns the result straight to TimeItemLayout.
        /// Subclasses that use the Paint helpers must return a layout, since those read its colors.
        /// </summary>
        protected virtual PlexityHide.GTP.TimeItemLayout GetLayoutFor(PlexityHide.GTP.TimeItem timeItem, System.Drawing.Color color, System.Drawing.Color textColor, GanttView.ItemState state, bool isVisible, int layerIndex) {
            return null;
        }

        /// <summary>
        /// The base ignores color and font and returns the shared cellLayout, so SetCellColor shows
        /// no color change unless a subclass overrides this.
        /// </summary>
        protected virtual PlexityHide.GTP.CellLayout GetLayoutFor(PlexityHide.GTP.Cell cell, System.Drawing.Color color, System.Drawing.Font font) {
            return this.cellLayout;
        }

        /// <summary>
        /// Keeps the RGB and sets alpha to 128 for Active or 30 for Inactive: red becomes ARGB
        /// (128, 255, 0, 0) when active.
        /// </summary>
        protected System.Drawing.Color ResolveItemColor(System.Drawing.Color color, GanttView.ItemState state) {
            return System.Drawing.Color.FromArgb(state == GanttView.ItemState.Active ? 128 : 30, color);
        }

        /// <summary>
        /// Animates the scale to the range with the same argument SetVisibleBounds uses when
        /// animating, but does not update visibleStart and visibleEnd; failures are traced and
        /// swallowed.
        /// </summary>
        public void SetTimeRange(System.DateTime start, System.DateTime stop) {
            try {
                this.GanttControl.DateScaler.AnimateScaleTransition(start, stop, 10);
            }
            catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceError("Exception setting gantt time range. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        public void GetTimeRange(out System.DateTime start, out System.DateTime stop) {
            start = this.GanttControl.DateScaler.StartTime;
            stop = this.GanttControl.DateScaler.StopTime;
        }

        /// <summary>
        /// Makes sure a column exists at columnIndex and styles it. Missing columns are appended as
        /// non-movable single-text columns: on an empty grid, index 2 adds three columns, and only
        /// the last gets a title and comparer. A width of 0 or less keeps the current width; column
        /// 0 becomes the tree column.
        /// </summary>
        public void DefineColumn(int columnIndex, string title, int width, System.Collections.IComparer comparer) {
            if (this.GanttControl?.Grid == null) {
                return;
            }

            PlexityHide.GTP.GridColumn column;
            while (this.GanttControl.Grid.Columns.Count <= columnIndex) {
                column = this.GanttControl.Grid.GridStructure.Columns.AddNew(PlexityHide.GTP.CellType.SingleText);
                column.AllowMove = false;
            }
            column = this.GanttControl.Grid.GridStructure.Columns[columnIndex];
            column.Title = title;
            column.SortEnable = true;
            if (width > 0) {
                column.Width = width;
            }
            if (columnIndex == 0) {
                column.Tree = true;
            }
            // The header gets a fresh layout each call: a bold version of the current header font
            // and the current skin header colors.
            System.Drawing.Font headerFont = new System.Drawing.Font(column.ColumnCell.Layout.Font, System.Drawing.FontStyle.Bold);
            column.ColumnCell.Layout = new PlexityHide.GTP.CellLayout() {
                Font = headerFont,
                VertAlign = System.Drawing.StringAlignment.Center,
                HeaderBackgroundGradiantColor = this.headerBackColor,
                FontColor = this.headerFontColor
            };
            // Stored here for OnGridUnBindedSort; a null comparer leaves the column unsortable by
            // that handler.
            column.ColumnCell.Content.UserReference = comparer;
        }

        /// <summary>
        /// Out-of-range indexes are ignored and removal exceptions are traced, so this does not
        /// throw on bad input.
        /// </summary>
        public void RemoveColumn(int columnIndex) {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            try {
                if (columnIndex < 0 || columnIndex >= this.GanttControl.Grid.GridStructure.Columns.Count) {
                    return;
                }
                this.GanttControl.Grid.GridStructure.Columns.Remove(columnIndex);
            }
            catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceError("Exception attempting to remove column. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// True when any column other than columnIndex has a non-zero sort state; pass 0 to ask
        /// about every column except the first.
        /// </summary>
        private bool HasOtherSortedColumns(int columnIndex) {
            if (this.GanttControl?.Grid == null) {
                return false;
            }
            bool sorted = false;
            for (int i = 0; i < this.GanttControl.Grid.Columns.Count; i++) {
                if (i != columnIndex && this.GanttControl.Grid.Columns[i].CurrentSortState != 0) {
                    sorted = true;
                }
            }
            return sorted;
        }

        /// <summary>
        /// Sorts one column only while no other column is sorted. The direction is kept: state 1,
        /// which GetViewState saves as Descending, re-sorts with true; any other state sorts with
        /// false.
        /// </summary>
        public void Sort(int columnIndex) {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            if (columnIndex < 0 || columnIndex >= this.GanttControl.Grid.Columns.Count) {
                return;
            }
            if (this.HasOtherSortedColumns(columnIndex)) {
                return;
            }
            PlexityHide.GTP.GridColumn column = this.GanttControl.Grid.Columns[columnIndex];
            column.Sort(column.CurrentSortState == 1);
        }

        public object DefineLayerOn(object row, int layerIndex) {
            return DefineLayerOn(row, layerIndex, null, null, null, null);
        }

        /// <summary>
        /// Returns the Layer at layerIndex on the row as an opaque handle, or null if row is not a
        /// GridNode. Missing layers are appended first: a row with 1 layer asked for index 3 gains
        /// 3 layers. Collision detection between layers and conflict areas are turned off for the
        /// row.
        /// </summary>
        public object DefineLayerOn(object row, int layerIndex, object dataSource, string startMember, string stopMember, string identityMember) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return null;
            }
            PlexityHide.GTP.GanttRow ganttRowOfNode = PlexityHide.GTP.GanttRow.FromGridNode(node);
            ganttRowOfNode.CollisionDetectBetweenLayers = false;
            ganttRowOfNode.CollisionDetect_UseConflictAreas = false;
            while (ganttRowOfNode.Layers.Count <= layerIndex) {
                ganttRowOfNode.Layers.AddLayer();
            }
            PlexityHide.GTP.Layer layer = ganttRowOfNode.Layers[layerIndex];
            // Removing before adding leaves exactly one subscription even when the same layer is
            // defined more than once.
            layer.EnsuredTimeItemDataConnect().OnBeforeDSToTimeItem -= new PlexityHide.GTP.TimeItemToDSEventHandler(this.OnBeforeDSToTimeItem);
            layer.EnsuredTimeItemDataConnect().OnBeforeDSToTimeItem += new PlexityHide.GTP.TimeItemToDSEventHandler(this.OnBeforeDSToTimeItem);
            // Each member name is set only when given; the data source is always assigned, so
            // passing null detaches the layer's data.
            if (startMember != null) {
                layer.NameInDS_Start = startMember;
            }
            if (stopMember != null) {
                layer.NameInDS_Stop = stopMember;
            }
            if (identityMember != null) {
                layer.NameInDS_Identity = identityMember;
            }
            layer.DataSource = dataSource;
            return layer;
        }

        /// <summary>
        /// For DateTime properties fed a string, an unparseable string becomes null; a parseable
        /// one is left as a string. Parsing follows the current culture.
        /// </summary>
        private void OnBeforeDSToTimeItem(PlexityHide.GTP.TimeItemDataConnect dataConnect, PlexityHide.GTP.TimeItemAndDSArgs e) {
            if (e.PropertyDescriptorInDS?.PropertyType == typeof(System.DateTime) && e.Value is string) {
                System.DateTime parsed = System.DateTime.MinValue;
                if (!System.DateTime.TryParse(e.Value.ToString(), out parsed)) {
                    e.Value = null;
                }
            }
        }

        /// <summary>
        /// Adds one item to a layer handle and returns it as a handle, or null if layerObject is
        /// not a Layer. Layout and label follow the same rules as the data-bound path, except that
        /// a blank label is not written.
        /// </summary>
        public object AddTimeItemToLayer(object layerObject, object userReference, System.DateTime start, System.DateTime stop) {
            PlexityHide.GTP.Layer layer = layerObject as PlexityHide.GTP.Layer;
            if (layer == null) {
                return null;
            }
            PlexityHide.GTP.TimeItem item = new PlexityHide.GTP.TimeItem();
            item.UserReference = userReference;
            item.Start = start;
            item.Stop = stop;
            System.DateTime earliestStart;
            // Tracks the earliest start ever added: starts 09:00, 07:00, 08:00 leave 07:00.
            // Removing items does not raise it; only ClearLayer resets it.
            if (this.layerStartTimes.TryGetValue(layer, out earliestStart)) {
                earliestStart = new System.DateTime(System.Math.Min(earliestStart.Ticks, start.Ticks));
            }
            else {
                earliestStart = start;
            }
            this.layerStartTimes[layer] = earliestStart;
            layer.Add(item);
            System.Drawing.Color color = this.controller.GetObjectColor(item.UserReference);
            System.Drawing.Color textColor = this.controller.GetTextColor(item.UserReference);
            bool isVisible = this.controller.IsObjectVisible(item.UserReference);
            // Read after the Add, once the item belongs to the layer and so to a row.
            int layerIndex = item.GanttRow.Layers.IndexOf(layer);
            item.TimeItemLayout = GetLayoutFor(item, color, textColor, GanttView.ItemState.Active, isVisible, layerIndex);
            // Layers 5 and 6 get no label, as in OnGanttListItemWhenDataBound_TimeItem.
            if (layerIndex != 6 && layerIndex != 5) {
                string label = this.controller.GetObjectText(item.UserReference);
                if (!string.IsNullOrWhiteSpace(label)) {
                    if (item.TimeItemTexts.Count == 0) {
                        item.TimeItemTexts.Add(new PlexityHide.GTP.TimeItemText() { TimeItemTextLayout = this.drawnLayout });
                    }
                    item.TimeItemTexts[0].Text = label;
                }
            }
            return item;
        }

        public void ClearLayer(object layerObject) {
            PlexityHide.GTP.Layer layer = layerObject as PlexityHide.GTP.Layer;
            if (layer != null) {
                layer.Clear();
                // Forgetting the start keeps RowSortComparer from ordering this layer by items it
                // no longer holds.
                this.layerStartTimes.Remove(layer);
            }
        }

        /// <summary>
        /// Fixes the row at 1.1 times the scaled text height when scaling is active: text height 20
        /// gives 22. At a factor of 1, or without a valid text height, the row keeps its default
        /// height.
        /// </summary>
        private void ApplyScaledRowHeight(PlexityHide.GTP.GridNode node) {
            if (App.Editors.FontScaling.IsTextHeightValid() && App.Editors.FontScaling.GetScaleFactor() != 1f) {
                node.UserRowHeight = (int)(App.Editors.FontScaling.GetTextHeight() * 1.1f);
            }
        }

        /// <summary>
        /// Creates a root row and returns it as a handle, or null with no grid. The name goes into
        /// the first cell before stored state is applied, because the state key is built from
        /// first-cell values; a stored expansion therefore overrides expanded.
        /// </summary>
        public object AddRootRow(string name, object userReference, bool expanded) {
            if (this.GanttControl?.Grid == null) {
                return null;
            }
            PlexityHide.GTP.GridNode node = this.GanttControl.Grid.RootNodes.AddNode();
            node.UserReference = userReference;
            node.Expanded = expanded;
            node.SetCellLayoutOnAll(this.cellLayout);
            this.ApplyScaledRowHeight(node);
            if (name != null && node.GetCell(0) != null) {
                node.GetCell(0).Content.Value = name;
            }
            PlexityHide.GTP.GanttRow row = PlexityHide.GTP.Gantt.GanttRowFromGridNode(node);
            row.IncreaseRowHeightOnCollision = true;
            if (name != null) {
                // The row name also names layer 0's TimeItemLayout.
                row.Layers[0].TimeItemLayout = name;
            }
            this.RefreshGridNodeExpandState(node);
            return node;
        }

        /// <summary>
        /// Re-adds an existing row, for example one removed earlier, and applies any state stored
        /// under its key.
        /// </summary>
        public void AddRootRow(object row) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return;
            }
            this.GanttControl.Grid?.RootNodes.Add(node);
            this.RefreshGridNodeExpandState(node);
        }

        /// <summary>
        /// Creates a child row under parentRow; its state key continues the parent's path. Unlike
        /// AddRootRow, the name is written even when null.
        /// </summary>
        public object AddSubRowTo(object parentRow, string name, object userReference, bool expanded) {
            PlexityHide.GTP.GridNode parent = parentRow as PlexityHide.GTP.GridNode;
            if (parent == null) {
                return null;
            }
            PlexityHide.GTP.GridNode node = parent.SubNodes.AddNode();
            node.UserReference = userReference;
            node.Expanded = expanded;
            node.SetCellLayoutOnAll(this.cellLayout);
            this.ApplyScaledRowHeight(node);
            if (node.GetCell(0) != null) {
                node.GetCell(0).Content.Value = name;
            }
            PlexityHide.GTP.GanttRow row = PlexityHide.GTP.Gantt.GanttRowFromGridNode(node);
            row.IncreaseRowHeightOnCollision = true;
            row.Layers[0].TimeItemLayout = name;
            this.RefreshGridNodeExpandState(node);
            return node;
        }

        /// <summary>
        /// Attaches an existing row under a parent and applies stored state; nothing happens unless
        /// both handles are GridNode.
        /// </summary>
        public void AddSubRowTo(object parentRow, object row) {
            PlexityHide.GTP.GridNode parent = parentRow as PlexityHide.GTP.GridNode;
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (parent == null || node == null) {
                return;
            }
            parent.SubNodes.Add(node);
            this.RefreshGridNodeExpandState(node);
        }

        /// <summary>
        /// Sets a cell value and reapplies stored state, since changing column 0 changes the row's
        /// key and may pick up a different stored state.
        /// </summary>
        public void SetCellValue(object row, int columnIndex, object value) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return;
            }
            PlexityHide.GTP.Cell cell = node.GetCell(columnIndex);
            if (cell == null) {
                return;
            }
            // == on object compares references, so an equal boxed number in a different box still
            // counts as changed and is written.
            if (cell.Content.Value == value) {
                return;
            }
            cell.Content.Value = value;
            this.RefreshGridNodeExpandState(node);
        }

        /// <summary>
        /// Replaces the cell layout with GetLayoutFor's result for the color and the cell's current
        /// font, then reapplies stored state.
        /// </summary>
        public void SetCellColor(object row, int columnIndex, System.Drawing.Color color) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return;
            }
            PlexityHide.GTP.Cell cell = node.GetCell(columnIndex);
            if (cell == null) {
                return;
            }
            cell.Layout = GetLayoutFor(cell, color, cell.Layout.Font);
            this.RefreshGridNodeExpandState(node);
        }

        /// <summary>
        /// Removes a child row from its parent or a root row from the grid. The row's stored state
        /// stays in idsToSkip, so adding it back restores height and expansion.
        /// </summary>
        public void RemoveRow(object row) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node != null) {
                if (node.ParentNode != null) {
                    node.ParentNode.SubNodes.Remove(node.ParentNode.SubNodes.IndexOf(node));
                    return;
                }
                if (this.GanttControl.Grid != null) {
                    this.GanttControl.Grid.RootNodes.Remove(this.GanttControl.Grid.RootNodes.IndexOf(node));
                }
            }
        }

        /// <summary>
        /// Hidden rows are skipped by search and do not count as sub nodes for the expand commands.
        /// </summary>
        public void SetRowVisibility(object row, bool visible) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return;
            }
            node.Visible = visible;
        }

        /// <summary>
        /// Records the new expansion explicitly instead of relying only on the expand event.
        /// </summary>
        public void SetRowExpanded(object row, bool expanded) {
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            if (node == null) {
                return;
            }
            node.Expanded = expanded;
            this.OnGridNodeRowExpandStatus(node);
        }

        /// <summary>
        /// Shifts the visible window forward, keeping its length, when every item starts after it
        /// ends: window 1 to 3 January with the earliest item on 10 January becomes 10 to 12
        /// January. Nothing happens when there are no items or some item starts at or before the
        /// window's end.
        /// </summary>
        public void EnsureSomethingIsVisible() {
            System.Collections.Generic.List<PlexityHide.GTP.TimeItem> timeItems = new System.Collections.Generic.List<PlexityHide.GTP.TimeItem>();
            if (this.GanttControl.Grid != null) {
                this.CollectTimeItems(this.GanttControl.Grid.RootNodes, timeItems);
            }
            if (timeItems.Count == 0) {
                return;
            }
            System.DateTime start, stop;
            GetTimeRange(out start, out stop);
            System.DateTime earliest = timeItems[0].Start;
            foreach (PlexityHide.GTP.TimeItem timeItem in timeItems) {
                if (timeItem.Start < earliest) {
                    earliest = timeItem.Start;
                }
            }
            if (earliest > stop) {
                SetTimeRange(earliest, earliest + (stop - start));
            }
        }

        /// <summary>
        /// Pair with EndUpdate around bulk changes; layout is suspended and lock_ganttRow taken
        /// until then.
        /// </summary>
        public void BeginUpdate() {
            this.GanttControl.SuspendLayout();
            this.lock_ganttRow.Take();
        }

        /// <summary>
        /// Releases lock_ganttRow, resumes layout, then grows columns, reapplies the splitter and
        /// sort, and drops the search text so the next search recomputes its hits.
        /// </summary>
        public void EndUpdate() {
            this.lock_ganttRow.B();
            this.GanttControl.ResumeLayout();
            this.FitColumnWidthsToContent();
            this.InvokeOperation_OnExpandGridWidth();
            this.ReapplySort();
            this.ResetSearchText();
        }

        /// <summary>
        /// Widens columns that are narrower than their desired size; wider columns are left as they
        /// are.
        /// </summary>
        private void FitColumnWidthsToContent() {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            this.GanttControl.Grid.UpdateDesiredSizeInColumns();
            foreach (PlexityHide.GTP.GridColumn column in this.GanttControl.Grid.Columns) {
                if (column != null && column.Width < column.DesiredSize) {
                    column.Width = column.DesiredSize;
                }
            }
        }

        /// <summary>
        /// Re-sorts every sorted column in its current direction after rows changed; column 0 is
        /// also sorted when no other column is sorted, so the first column acts as the default
        /// sort.
        /// </summary>
        private void ReapplySort() {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            bool otherColumnsSorted = this.HasOtherSortedColumns(0);
            for (int i = 0; i < this.GanttControl.Grid.Columns.Count; i++) {
                PlexityHide.GTP.GridColumn column = this.GanttControl.Grid.Columns[i];
                if (column.CurrentSortState != 0 || i == 0 && !otherColumnsSorted) {
                    column.Sort(column.CurrentSortState == 1);
                }
            }
        }

        /// <summary>
        /// Clears links, collapses every root row non-recursively, then removes all roots. The
        /// collapses happen inside the lock_idsToSkip.b() scope that GRow_OnNodeExpandStatus
        /// checks; stored row states remain in idsToSkip. Exceptions are traced and swallowed.
        /// </summary>
        public void RemoveAllRows() {
            try {
                this.GanttControl.TimeItemLinks.Clear();
                using (App.ResourceLocations.UpdateLock.UpdateScope scope = this.lock_idsToSkip.b()) {
                    PlexityHide.GTP.Grid grid = this.GanttControl.Grid;
                    System.Collections.Generic.IEnumerable<PlexityHide.GTP.GridNode> rootNodes;
                    if (grid == null) {
                        rootNodes = null;
                    }
                    else {
                        rootNodes = grid.RootNodes.OfType<PlexityHide.GTP.GridNode>();
                    }
                    if (rootNodes == null) {
                        rootNodes = System.Linq.Enumerable.Empty<PlexityHide.GTP.GridNode>();
                    }
                    foreach (PlexityHide.GTP.GridNode node in rootNodes) {
                        node.Expand(false, false);
                    }
                }
                this.GanttControl.Grid?.RootNodes.Clear();
            }
            catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceError("Exception attempting to remove all rows from gantt. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Non-Layer handles are ignored; search skips items of invisible layers.
        /// </summary>
        public void SetLayerVisibility(object layerObject, bool visible) {
            PlexityHide.GTP.Layer layer = layerObject as PlexityHide.GTP.Layer;
            if (layer == null) {
                return;
            }
            layer.Visible = visible;
        }

        /// <summary>
        /// A handle that is not a Layer reports false.
        /// </summary>
        public bool GetLayerVisibility(object layerObject) {
            PlexityHide.GTP.Layer layer = layerObject as PlexityHide.GTP.Layer;
            if (layer == null) {
                return false;
            }
            return layer.Visible;
        }

        /// <summary>
        /// Hiding takes the item out of its layer and remembers the layer, but only when
        /// controller.Gantt.A() returns false; otherwise the item stays and only its layout
        /// switches to Inactive. Showing puts a remembered item back into its layer, then the
        /// layout is recomputed for the new state.
        /// </summary>
        public void SetTimeItemVisibility(object timeItemObject, bool visible) {
            PlexityHide.GTP.TimeItem item = timeItemObject as PlexityHide.GTP.TimeItem;
            if (item == null) {
                return;
            }
            // A second hide of an item already out of its layer finds Layer null and does nothing.
            if (!visible && !this.controller.Gantt.A()) {
                if (item.Layer != null) {
                    this.hiddenItemLayers[item] = item.Layer;
                    item.Layer.Remove(item);
                }
                return;
            }
            PlexityHide.GTP.Layer layer;
            if (item.Layer == null && this.hiddenItemLayers.TryGetValue(item, out layer)) {
                this.hiddenItemLayers.Remove(item);
                layer.Add(item);
            }
            if (item.Layer != null) {
                item.TimeItemLayout = GetLayoutFor(item, this.controller.GetObjectColor(item.UserReference), this.controller.GetTextColor(item.UserReference),
                    visible ? GanttView.ItemState.Active : GanttView.ItemState.Inactive, this.controller.IsObjectVisible(item.UserReference), item.GanttRow.Layers.IndexOf(item.Layer));
            }
        }

        /// <summary>
        /// Selects and scrolls to the item with this user reference; a null reference or one that
        /// matches no item clears the time item selection instead.
        /// </summary>
        public void SelectRowItem(object userReference) {
            if (userReference != null) {
                PlexityHide.GTP.TimeItem item = this.GanttControl.FindTimeItemUserReference(userReference);
                if (item != null) {
                    this.GanttControl.UpdateMultiSelect(item);
                    try {
                        item.MakeSureVisible();
                    }
                    catch (System.Exception ex) {
                        System.Diagnostics.Trace.TraceError("Exception during MakeSureVisible on time item. Message " + ex.Message + ". Stack trace:\n" + ex.StackTrace);
                    }
                    return;
                }
            }
            this.GanttControl.ClearSelected();
        }

        /// <summary>
        /// Replaces the selection with the items found for the references; unknown references are
        /// skipped and nothing is scrolled into view.
        /// </summary>
        public void SelectRowItems(System.Collections.Generic.IEnumerable<object> userReferences) {
            this.GanttControl.ClearSelected();
            foreach (object userReference in userReferences) {
                PlexityHide.GTP.TimeItem item = this.GanttControl.FindTimeItemUserReference(userReference);
                if (item != null) {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// A reference that matches no row leaves the selection as it is, unlike SelectRowItem.
        /// </summary>
        public void SelectRow(object userReference) {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            PlexityHide.GTP.GridNode node = this.GanttControl.Grid.FindGridNodeUserReference(userReference);
            this.SelectGridNode(node, -1);
        }

        /// <summary>
        /// Clears grid and item selections, selects the row, scrolls to it and, for a valid
        /// columnIndex, selects that column's header cell; search hits use this to mark the
        /// matching column.
        /// </summary>
        private void SelectGridNode(PlexityHide.GTP.GridNode node, int columnIndex = -1) {
            if (this.GanttControl?.Grid == null) {
                return;
            }
            if (node != null) {
                this.ClearAllSelections();
                node.RowSelected = true;
                try {
                    node.MakeSureVisible();
                }
                catch (System.Exception ex) {
                    System.Diagnostics.Trace.TraceError("Exception during MakeSureVisible on node. Message " + ex.Message + ". Stack trace:\n" + ex.StackTrace);
                }
                if (columnIndex >= 0 && columnIndex < this.GanttControl.Grid.Columns.Count) {
                    this.GanttControl.Grid.Columns[columnIndex].ColumnCell.Selected = true;
                }
            }
        }

        /// <summary>
        /// Same as SelectGridNode but for a time item; scrolling failures are traced, not thrown.
        /// </summary>
        private void SelectTimeItem(PlexityHide.GTP.TimeItem item) {
            if (item != null) {
                this.ClearAllSelections();
                item.Selected = true;
                try {
                    item.MakeSureVisible();
                }
                catch (System.Exception ex) {
                    System.Diagnostics.Trace.TraceError("Exception during MakeSureVisible on time item. Message " + ex.Message + ". Stack trace:\n" + ex.StackTrace);
                }
            }
        }

        private void ClearAllSelections() {
            this.GanttControl.Grid?.GridStructure.ClearSelections();
            this.GanttControl.ClearSelected();
        }

        /// <summary>
        /// Public calls always animate; RestoreViewState uses the private overload without
        /// animation.
        /// </summary>
        public void SetVisibleBounds(System.DateTime start, System.DateTime end) {
            this.SetVisibleBounds(start, end, true);
        }

        private void SetVisibleBounds(System.DateTime start, System.DateTime end, bool animate) {
            this.visibleStart = start;
            this.visibleEnd = end;
            try {
                this.GanttControl.DateScaler.AnimateScaleTransition(start, end, animate ? 10 : 1);
            }
            catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceError("Exception setting gantt visible bounds. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prefers the live date scaler; the stored bounds, and then MinValue and MaxValue, apply
        /// only when the scaler is missing.
        /// </summary>
        public void GetVisibleBounds(out System.DateTime start, out System.DateTime end) {
            start = this.visibleStart.HasValue ? this.visibleStart.GetValueOrDefault() : System.DateTime.MinValue;
            end = this.visibleEnd.HasValue ? this.visibleEnd.GetValueOrDefault() : System.DateTime.MaxValue;
            if (this.GanttControl?.DateScaler != null) {
                start = this.GanttControl.DateScaler.StartTime;
                end = this.GanttControl.DateScaler.StopTime;
            }
        }

        /// <summary>
        /// Fills viewState with the expanded flag, visible bounds, each column's title, width and
        /// sort direction, and every row's state in traversal order. Without a grid only the first
        /// three are saved. Rows without a state key are left out, and rows without state yet get
        /// one created.
        /// </summary>
        public void GetViewState(App.ListViews.GanttViewState viewState) {
            viewState.SetExpanded(this.moreLessButtonState);
            System.DateTime start, end;
            GetVisibleBounds(out start, out end);
            viewState.SetStartTime(start);
            viewState.SetStopTime(end);
            if (this.GanttControl == null || this.GanttControl.Grid == null) {
                return;
            }
            if (this.GanttControl.Grid.Columns != null) {
                foreach (PlexityHide.GTP.GridColumn column in this.GanttControl.Grid.Columns) {
                    if (column != null) {
                        App.ViewStates.ColumnLayout columnLayout = new App.ViewStates.ColumnLayout();
                        columnLayout.SetColumnName(column.Title);
                        columnLayout.SetWidth(column.Width);
                        // Sort state 1 is saved as Descending, 2 as Ascending, and anything else
                        // as no sort.
                        switch (column.CurrentSortState) {
                            case 1:
                                columnLayout.SetSortDirection(System.ComponentModel.ListSortDirection.Descending);
                                break;
                            case 2:
                                columnLayout.SetSortDirection(System.ComponentModel.ListSortDirection.Ascending);
                                break;
                            default:
                                columnLayout.SetSortDirection(null);
                                break;
                        }
                        viewState.columns.Add(columnLayout);
                    }
                }
            }
            PlexityHide.GTP.GridNode node = this.GanttControl.Grid.GridStructure.TopNode;
            while (node != null) {
                App.ListViews.GanttRowState rowState = this.FindGridNodeState(node);
                if (rowState != null) {
                    viewState.rows.Add(rowState);
                }
                node = this.GanttControl.Grid.GridStructure.NextNode(node);
            }
        }

        /// <summary>
        /// Applies saved state: columns matched by title get width and, if saved, sort; bounds are
        /// applied without animation; saved row states replace stored ones and are pushed onto
        /// every current row. Needs CreateSearchControl to have run, since the expanded branch
        /// refreshes the toggle button.
        /// </summary>
        public void RestoreViewState(App.ListViews.GanttViewState viewState) {
            foreach (App.ViewStates.ColumnLayout columnLayout in viewState.columns) {
                PlexityHide.GTP.GridColumn column = this.InvokeOperation_TryFindColumnIndex(columnLayout.GetColumnName());
                if (column != null) {
                    column.Width = columnLayout.GetWidth();
                    if (columnLayout.GetSortDirection().HasValue) {
                        column.Sort(columnLayout.GetSortDirection().Value == System.ComponentModel.ListSortDirection.Descending);
                    }
                }
            }
            // The click handler toggles, so this expects the view to start collapsed.
            if (viewState.IsExpanded()) {
                this.OnMoreLessButton_clicked(this, System.EventArgs.Empty);
            }
            // Bounds are applied only when both are set and start is before stop.
            if (viewState.StartTime() != System.DateTime.MinValue && viewState.StopTime() != System.DateTime.MinValue && viewState.StartTime() < viewState.StopTime()) {
                this.SetVisibleBounds(viewState.StartTime(), viewState.StopTime(), false);
            }
            foreach (App.ListViews.GanttRowState rowState in viewState.rows) {
                // Saved states replace stored ones by key, so rows added later still pick them up
                // through FindGridNodeState.
                this.idsToSkip[rowState.FullName()] = rowState;
            }
            if (this.GanttControl.Grid != null) {
                PlexityHide.GTP.GridNode node = this.GanttControl.Grid.GridStructure.TopNode;
                while (node != null) {
                    this.RefreshGridNodeExpandState(node);
                    node = this.GanttControl.Grid.GridStructure.NextNode(node);
                }
            }
        }

        /// <summary>
        /// Non-TimeItem handles are ignored.
        /// </summary>
        public void MoveRowItemTo(object timeItemObject, System.DateTime start) {
            PlexityHide.GTP.TimeItem item = timeItemObject as PlexityHide.GTP.TimeItem;
            if (item != null) {
                item.MoveTo(start);
            }
        }

        /// <summary>
        /// Moves an item to the layer at the same index in the target row; if the target has fewer
        /// layers, or either handle is invalid, nothing changes.
        /// </summary>
        public void MoveRowItemToNewRow(object timeItemObject, object row) {
            PlexityHide.GTP.TimeItem item = timeItemObject as PlexityHide.GTP.TimeItem;
            PlexityHide.GTP.GridNode node = row as PlexityHide.GTP.GridNode;
            PlexityHide.GTP.GanttRow targetRow = node != null ? PlexityHide.GTP.Gantt.GanttRowFromGridNode(node) : null;
            if (item != null && targetRow != null && item.Layer != null && item.GanttRow != null && item.GanttRow.Layers != null) {
                PlexityHide.GTP.Layer layer = item.Layer;
                int layerIndex = item.GanttRow.Layers.IndexOf(layer);
                if (layerIndex >= 0 && layerIndex < targetRow.Layers.Count) {
                    layer.Remove(item);
                    targetRow.Layers[layerIndex].Add(item);
                }
            }
        }

        /// <summary>
        /// Shows a tooltip for the item under the mouse, built from the controller's log entries,
        /// and records where it was shown so mouse moves can hide it.
        /// </summary>
        private void OnTimeItemArea_MouseHover(object sender, System.EventArgs e) {
            // Re-arm hover tracking so the next hover is reported too.
            global::LibraryServices.NativeMethods.TrackMouseEventData trackInfo;
            trackInfo = default(global::LibraryServices.NativeMethods.TrackMouseEventData);
            trackInfo.WindowHandle = ((System.Windows.Forms.Control)sender).Handle;
            trackInfo.Flags = 1u;
            trackInfo.HoverTime = uint.MaxValue;
            // TrackMouseEvent expects the structure's own size in this field.
            trackInfo.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(trackInfo);
            global::LibraryServices.NativeMethods.TrackMouseEvent(ref trackInfo);
            PlexityHide.GTP.TimeItem item = this.GanttControl.TimeItemFromPoint(this.GanttControl.TimeItemArea.PointToClient(System.Windows.Forms.Control.MousePosition));
            if (item == null) {
                return;
            }
            // A null tooltip from the controller means nothing is shown for this item.
            global::Annotations.LogEntryBuilder tooltip = this.controller.GetTooltip(item.UserReference);
            if (tooltip == null) {
                return;
            }
            DevExpress.Utils.SuperToolTip superToolTip = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipControllerShowEventArgs showArgs;
            foreach (global::Annotations.LogEntryBuilder.LogItem row in tooltip.Items) {
                this.AddToolTipItem(superToolTip, row.Title, true, row.IsPrimary);
                this.AddToolTipItem(superToolTip, row.Body, false, row.IsPrimary);
            }
            showArgs = this.ToolTipController.CreateShowArgs();
            showArgs.SuperTip = superToolTip;
            showArgs.SelectedObject = System.Windows.Forms.Control.MousePosition;
            showArgs.ToolTipLocation = DevExpress.Utils.ToolTipLocation.RightCenter;
            this.ToolTipController.ShowHint(showArgs, System.Windows.Forms.Control.MousePosition);
            this.tipShowing = true;
            this.tipPoint = System.Windows.Forms.Control.MousePosition;
        }

        /// <summary>
        /// Empty texts are skipped. An emphasized title gets a separator before it unless it would
        /// be the first item; bodies are indented 20 pixels. HTML text is enabled, so markup in the
        /// text is interpreted.
        /// </summary>
        private void AddToolTipItem(DevExpress.Utils.SuperToolTip superToolTip, string text, bool isTitle, bool emphasized) {
            if (string.IsNullOrEmpty(text)) {
                return;
            }
            DevExpress.Utils.ToolTipItem item;
            if (isTitle) {
                if (superToolTip.Items.Count > 0 & emphasized) {
                    superToolTip.Items.Add(new DevExpress.Utils.ToolTipSeparatorItem());
                }
                item = new DevExpress.Utils.ToolTipTitleItem();
            }
            else {
                item = new DevExpress.Utils.ToolTipItem();
                item.LeftIndent = 20;
            }
            item.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            item.Text = text;
            superToolTip.Items.Add(item);
        }

        /// <summary>
        /// Hides the tooltip once the mouse leaves the point it was shown at, then pans: only while
        /// the library reports no move or resize of its own and a press point exists.
        /// </summary>
        private void OnTimeItemArea_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            this.HideToolTip(false);
            if (this.GanttControl.MouseMoveKind == PlexityHide.GTP.MouseMoveKind.none && this.NewXY != System.Drawing.Point.Empty) {
                if (this.GanttControl.TimeItemArea.ClientRectangle.Contains(e.Location)) {
                    // The reference point advances on every step so each pan uses only the latest
                    // delta: dragging 15 pixels right pans by -15, moving the time scale with the
                    // cursor.
                    int deltaX = e.Location.X - this.NewXY.X;
                    if (deltaX != 0) {
                        this.NewXY = e.Location;
                        this.GanttControl.DateScaler.Pan(-deltaX);
                    }
                }
            }
        }

        /// <summary>
        /// Not forced, so the tooltip stays only if the mouse is exactly where it was shown.
        /// </summary>
        private void OnTimeItemArea_MouseLeave(object sender, System.EventArgs e) {
            this.HideToolTip(false);
        }

        /// <summary>
        /// Without force the tooltip is hidden only if the mouse is no longer at tipPoint.
        /// </summary>
        private void HideToolTip(bool force = false) {
            if (this.tipShowing && (System.Windows.Forms.Control.MousePosition != this.tipPoint || force)) {
                this.ToolTipController.HideHint();
                this.tipShowing = false;
            }
        }

        /// <summary>
        /// Delete asks the controller to remove the selected items; items without a user reference
        /// are left out.
        /// </summary>
        private void OnTimeItemArea_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode == System.Windows.Forms.Keys.Delete) {
                this.controller.RemoveObjects(this.GanttControl.GetSelectedTimeItems()
                    .Where(timeItem => timeItem.UserReference != null)
                    .Select(timeItem => timeItem.UserReference));
            }
        }

        /// <summary>
        /// Any parent change, including removal from a container, detaches all data sources.
        /// </summary>
        private void OnParentChanged(object sender, System.EventArgs e) {
            this.DetachDataSources();
        }

        /// <summary>
        /// Drops the link data source and, recursively, every layer's data source in every row.
        /// </summary>
        private void DetachDataSources() {
            this.GanttControl.TimeItemLinks.DataSource = null;
            if (this.GanttControl.Grid != null) {
                foreach (PlexityHide.GTP.GridNode node in this.GanttControl.Grid.RootNodes) {
                    this.DetachDataSources(node);
                }
            }
        }

        private void DetachDataSources(PlexityHide.GTP.GridNode node) {
            foreach (object layer in PlexityHide.GTP.GanttRow.FromGridNode(node).Layers) {
                ((PlexityHide.GTP.Layer)layer).DataSource = null;
            }
            foreach (PlexityHide.GTP.GridNode subNode in node.SubNodes) {
                this.DetachDataSources(subNode);
            }
        }

        /// <summary>
        /// Remembers the clicked row and opens the grid context menu on a right click.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnGridClick(object sender, System.EventArgs e) {
            // Clicks without mouse data are ignored. Either button updates rightClickedRow; only
            // the right button opens the menu, and only when the grid has rows.
            System.Windows.Forms.MouseEventArgs mouseEventArgs = e as System.Windows.Forms.MouseEventArgs;
            if (mouseEventArgs == null) {
                return;
            }

            PlexityHide.GTP.Cell cell = this.GanttControl.Grid.GridStructure.CellFromXY(mouseEventArgs.X, mouseEventArgs.Y);

            if (cell != null) {
                this.rightClickedRow = cell.Node;
            }
            else {
                this.rightClickedRow = null;
            }

            if (mouseEventArgs.Button == System.Windows.Forms.MouseButtons.Right) {
                if (this.GanttControl.Grid.RootNodes.Count > 0) {
                    this.gridClickMenu.Show(this.GanttControl.Grid, mouseEventArgs.Location);
                }
            }
        }

        /// <summary>
        /// Toggles the expansion of the double clicked row.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnGridDoubleClick(object sender, System.EventArgs e) {
            // Toggles expansion of the clicked row, one level only, when it has at least one
            // visible sub node.
            System.Windows.Forms.MouseEventArgs mouseEventArgs = e as System.Windows.Forms.MouseEventArgs;
            if (mouseEventArgs == null) {
                return;
            }

            PlexityHide.GTP.Cell cell = this.GanttControl.Grid.GridStructure.CellFromXY(mouseEventArgs.X, mouseEventArgs.Y);
            if (cell != null && cell.Node != null) {
                if (this.NodeHasSubNodes(cell.Node)) {
                    cell.Node.Expand(!cell.Node.Expanded, false);
                }
            }
        }

        /// <summary>
        /// Occurs when the cell selection changes.
        /// </summary>
        /// <param name="cell">The GridCell.</param>
        /// <param name="e">The CellSelectChangedEventArgs.</param>
        private void InvokeOperatoin_OnGridCellSelectChanged(PlexityHide.GTP.Cell cell, PlexityHide.GTP.CellSelectChangedEventArgs e) {
            // Sends the user references of every selected row, collected depth-first, so the
            // controller gets the full grid selection.
            System.Collections.Generic.List<PlexityHide.GTP.GridNode>
                gridNodes = new System.Collections.Generic.List<PlexityHide.GTP.GridNode>();
            this.CollectSelectedRows(this.GanttControl.Grid.RootNodes, gridNodes);
            this.controller.ReplaceSelection(gridNodes.Select(node => node.UserReference));
        }

        /// <summary>
        /// Populate list by selected rows from the Grid control.
        /// </summary>
        /// <param name="nodes">The starting point of the collection.</param>
        /// <param name="selectedNodesList">The collected nodes to populate.</param>
        private void CollectSelectedRows(PlexityHide.GTP.GridNodes nodes,
            System.Collections.Generic.List<PlexityHide.GTP.GridNode> selectedNodesList) {
            for (int i = 0; i < nodes.Count; i++) {
                PlexityHide.GTP.GridNode node = nodes[i];
                if (node.RowSelected) {
                    selectedNodesList.Add(node);
                }

                this.CollectSelectedRows(node.SubNodes, selectedNodesList);
            }
        }

        /// <summary>
        /// Shows or enables each row command for the clicked row: Expand for a collapsed row with
        /// visible children, Collapse for an expanded one, and the recursive forms only when some
        /// child itself has visible children. Reset height is enabled only for a row with a manual
        /// height.
        /// </summary>
        private void gridClickMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            bool
                haveSubNodes = this.NodeHasSubNodes(this.rightClickedRow);
            bool
                hasAnyExpandedNodes = this.anySubNodesExpanded(this.rightClickedRow);
            bool
                collapsedNodeClicked = this.rightClickedRow != null && !this.rightClickedRow.Expanded;
            this.toolExpand.Visible = this.toolExpand.Enabled = haveSubNodes & collapsedNodeClicked;
            this.toolExpandRecursive.Visible = this.toolExpandRecursive.Enabled = (haveSubNodes & collapsedNodeClicked) & hasAnyExpandedNodes;
            this.toolCollapse.Visible = this.toolCollapse.Enabled = haveSubNodes && !collapsedNodeClicked;
            this.toolCollapseRecursive.Visible = this.toolCollapseRecursive.Enabled = (haveSubNodes && !collapsedNodeClicked) & hasAnyExpandedNodes;
            this.toolMinMaxSeperator.Visible = haveSubNodes;
            this.toolResetHeight.Enabled = this.rightClickedRow != null && this.rightClickedRow.UserRowHeight != 0;
        }

        /// <summary>
        /// True when some sub node of node itself has visible sub nodes; expansion state is not
        /// read.
        /// </summary>
        private bool anySubNodesExpanded(PlexityHide.GTP.GridNode node) {
            if (this.NodeHasSubNodes(node)) {
                for (int i = 0; i < node.SubNodes.Count; i++) {
                    if (this.NodeHasSubNodes(node.SubNodes[i])) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only when node is non-null and at least one of its sub nodes is visible.
        /// </summary>
        private bool NodeHasSubNodes(PlexityHide.GTP.GridNode node) {
            if (node != null && node.HasSubNodes) {
                for (int i = 0; i < node.SubNodes.Count; i++) {
                    if (node.SubNodes[i] != null && node.SubNodes[i].Visible) {
                        return true;
                    }
                }
            }

            return false;
        }

        private void gridClickMenu_Expand(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.rightClickedRow.Expand(true, false);
            }
        }

        private void gridClickMenu_Collapse(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.rightClickedRow.Expand(false, false);
            }
        }

        private void gridClickMenu_ExpandRecursive(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.rightClickedRow.Expand(true, true);
            }
        }

        private void gridClickMenu_CollapseRecursive(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.rightClickedRow.Expand(false, true);
            }
        }

        /// <summary>
        /// Expands every root row and, recursively, all rows below.
        /// </summary>
        private void gridClickMenu_ExpandAll(object sender, System.EventArgs e) {
            for (int i = 0; i < this.GanttControl.Grid.RootNodes.Count; i++) {
                this.GanttControl.Grid.RootNodes[i].Expand(true, true);
            }
        }

        private void gridClickMenu_CollapseAll(object sender, System.EventArgs e) {
            for (int i = 0; i < this.GanttControl.Grid.RootNodes.Count; i++) {
                this.GanttControl.Grid.RootNodes[i].Expand(false, true);
            }
        }

        /// <summary>
        /// Uses the 0 sentinel: suggested per-item height times collision sub-columns.
        /// </summary>
        private void gridClickMenu_ResetRowHeight(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.ResetUserRowHeight(this.rightClickedRow, FitToContentColumnIndex);
            }
        }

        /// <summary>
        /// Applies the 0 sentinel to every row, selected or not.
        /// </summary>
        private void gridClickMenu_ResetAllRowHeights(object sender, System.EventArgs e) {
            for (int i = 0; i < this.GanttControl.Grid.GridStructure.RootNodes.Count; i++) {
                this.ResetUserRowHeight(this.GanttControl.Grid.GridStructure.RootNodes[i], FitToContentColumnIndex, true);
            }
        }

        /// <summary>
        /// Uses the -1 sentinel: one item's suggested height.
        /// </summary>
        private void gridClickMenu_MinimizeRowHeight(object sender, System.EventArgs e) {
            if (this.rightClickedRow != null) {
                this.ResetUserRowHeight(this.rightClickedRow, ExpandColumnIndex);
            }
        }

        /// <summary>
        /// Applies the -1 sentinel to every row, selected or not.
        /// </summary>
        private void gridClickMenu_MinimizeAllRowHeights(object sender, System.EventArgs e) {
            for (int i = 0; i < this.GanttControl.Grid.GridStructure.RootNodes.Count; i++) {
                this.ResetUserRowHeight(this.GanttControl.Grid.GridStructure.RootNodes[i], ExpandColumnIndex, true);
            }
        }

        public void SetSearchControl(DevExpress.Utils.ISearchControl searchControl) {
            this.searchDropControl = searchControl;
        }

        public bool IsAttachedToSearchControl {
            get {
                return this.searchDropControl != null;
            }
        }

        public DevExpress.Utils.SearchControlProviderBase CreateSearchProvider() {
            return new App.Dashboards.SearchProvider();
        }

        /// <summary>
        /// For non-empty text, new text recomputes hits with the cursor at -1 so that FindNext
        /// lands on the first hit (index 0). Empty or null input ends the search and drops the
        /// hits.
        /// </summary>
        public void ApplyFindFilter(DevExpress.Utils.SearchInfoBase searchInfo) {
            if (searchInfo != null && searchInfo.SearchText.Length > 0) {
                if (searchInfo.SearchText != this.searchText) {
                    this.SetSearchText(searchInfo.SearchText);
                    this.searchResultIndex = -1;
                }
                // FindNext reads the search box's EditValue, not searchInfo; when they match, it
                // just advances the cursor.
                this.FindNext();
                return;
            }
            this.searchResults.Clear();
            this.searchText = null;
        }

        /// <summary>
        /// Text different from the active search, by Csv.NameComparer.a, starts a new search at the
        /// first hit; the same text advances and wraps: with 3 hits, index 2 goes to 0.
        /// </summary>
        private void FindNext() {
            string text = this.searchControl.EditValue?.ToString() ?? string.Empty;
            if (!global::Csv.NameComparer.a(text, this.searchText)) {
                this.SetSearchText(text);
            }
            else {
                this.searchResultIndex++;
                if (this.searchResultIndex >= this.searchResults.Count) {
                    this.searchResultIndex = 0;
                }
            }
            this.ShowCurrentSearchResult();
        }

        /// <summary>
        /// New text recomputes at index 0 and then steps back, so the first FindPrev lands on the
        /// last hit. Same text steps back and wraps: with 3 hits, 0 goes to 2.
        /// </summary>
        private void FindPrev() {
            string text = this.searchControl.EditValue?.ToString() ?? string.Empty;
            if (!global::Csv.NameComparer.a(text, this.searchText)) {
                this.SetSearchText(text);
            }
            this.searchResultIndex--;
            if (this.searchResultIndex < 0) {
                this.searchResultIndex = this.searchResults.Count - 1;
            }
            this.ShowCurrentSearchResult();
        }

        /// <summary>
        /// Shows the hit under the cursor when the same licensing check as CreateSearchControl
        /// passes and hits exist: a cell hit selects its row and column, an item hit selects the
        /// item.
        /// </summary>
        private void ShowCurrentSearchResult() {
            if (!this.controller.Host().b().IsViewFeatureLicensed()) {
                return;
            }
            if (this.searchResults.Count > 0) {
                GanttView.SearchHit hit = this.searchResults[this.searchResultIndex] as GanttView.SearchHit;
                if (hit != null) {
                    this.SelectGridNode(hit.Node, hit.ColumnIndex);
                    return;
                }
                PlexityHide.GTP.TimeItem item = this.searchResults[this.searchResultIndex] as PlexityHide.GTP.TimeItem;
                if (item != null) {
                    this.SelectTimeItem(item);
                }
            }
        }

        /// <summary>
        /// Whitespace-only text yields no hits; the cursor is set to 0 either way.
        /// </summary>
        private void SetSearchText(string text) {
            this.searchText = text;
            this.searchResults.Clear();
            if (!string.IsNullOrWhiteSpace(text)) {
                this.CollectSearchResults(this.GanttControl.Grid.RootNodes, text);
            }
            this.searchResultIndex = 0;
        }

        /// <summary>
        /// Collects hits depth-first in row order: each matching cell of a visible row is a
        /// separate hit, so a row matching in two columns gives two hits, followed by items in
        /// visible layers whose first label contains the text. Invisible rows and their whole
        /// subtree are skipped; matching ignores case.
        /// </summary>
        private void CollectSearchResults(PlexityHide.GTP.GridNodes nodes, string text) {
            foreach (PlexityHide.GTP.GridNode node in nodes) {
                if (node.Visible) {
                    for (int i = 0; i < this.GanttControl.Grid.Columns.Count; i++) {
                        if (node.CellValueAsString(i)?.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0) {
                            this.searchResults.Add(new GanttView.SearchHit() { Node = node, ColumnIndex = i });
                        }
                    }
                    foreach (PlexityHide.GTP.Layer layer in PlexityHide.GTP.GanttRow.FromGridNode(node).Layers) {
                        if (layer.Visible) {
                            foreach (PlexityHide.GTP.TimeItem item in layer) {
                                if (this.IsTimeItemShown(item) && item.TimeItemTexts.Count > 0) {
                                    if (item.TimeItemTexts[0].Text?.IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0) {
                                        this.searchResults.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    if (node.HasSubNodes) {
                        this.CollectSearchResults(node.SubNodes, text);
                    }
                }
            }
        }

        /// <summary>
        /// With no active search text, the next FindNext or FindPrev recomputes hits from the
        /// search box.
        /// </summary>
        private void ResetSearchText() {
            this.searchText = null;
        }

        /// <summary>
        /// Items hidden by SetTimeItemVisibility do not count as shown.
        /// </summary>
        private bool IsTimeItemShown(PlexityHide.GTP.TimeItem item) {
            PlexityHide.GTP.Layer layer;
            return !this.hiddenItemLayers.TryGetValue(item, out layer);
        }

        /// <summary>
        /// Disposing components also disposes the DisposeNotifier that BindPresenter added, which
        /// leads to OnComponentDisposing.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: builds both context menus, binds their commands, configures the Gantt
        /// with its defaults and wires most Gantt event handlers; BindPresenter adds the grid, move
        /// and skin handlers later.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GanttView));
            this.ToolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.TimeAreaContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.rerunMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.filterToResourceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterToEntityMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterToTaskSequenceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterToTaskMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterToExpressionColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.placeholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.clearFilterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.overallocatedLabel = new DevExpress.XtraEditors.LabelControl();
            this.GanttControl = new App.Editors.GanttChartView();
            this.CommandBinder = new App.Editors.CommandBinder(this.components);
            this.gridClickMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.toolCollapse = new System.Windows.Forms.ToolStripMenuItem();
            this.toolExpandRecursive = new System.Windows.Forms.ToolStripMenuItem();
            this.toolCollapseRecursive = new System.Windows.Forms.ToolStripMenuItem();
            this.toolMinMaxSeperator = new System.Windows.Forms.ToolStripSeparator();
            this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separatorToolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolResetHeight = new System.Windows.Forms.ToolStripMenuItem();
            this.resetAllRowHeightsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.minimizeRowHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minimizeAllRowHeightsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TimeAreaContextMenu.SuspendLayout();
            this.gridClickMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // ToolTipController
            // 
            this.ToolTipController.Appearance.Options.UseTextOptions = true;
            this.ToolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
            // 
            // TimeAreaContextMenu
            // 
            this.TimeAreaContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.rerunMenuItem,
                this.toolStripSeparator1,
                this.filterToResourceMenuItem,
                this.filterToEntityMenuItem,
                this.filterToTaskSequenceMenuItem,
                this.filterToTaskMenuItem,
                this.filterToExpressionColumnToolStripMenuItem,
                this.toolStripSeparator2,
                this.clearFilterMenuItem});
            this.TimeAreaContextMenu.Name = "contextMenuStrip1";
            this.TimeAreaContextMenu.ShowImageMargin = false;
            resources.ApplyResources(this.TimeAreaContextMenu, "contextMenuStrip1");
            this.TimeAreaContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnTimeAreaContextMenuOpening);
            // 
            // rerunMenuItem
            // 
            this.rerunMenuItem.Name = "rerunMenuItem";
            this.CommandBinder.A(this.rerunMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttRerunToHere);
            resources.ApplyResources(this.rerunMenuItem, "rerunMenuItem");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.CommandBinder.A(this.toolStripSeparator1, Dorvetec.Subdermal.DorvetecCommand.GanttClearFilter);
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // filterToResourceMenuItem
            // 
            this.filterToResourceMenuItem.Name = "filterToResourceMenuItem";
            this.CommandBinder.A(this.filterToResourceMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttFilterToResource);
            resources.ApplyResources(this.filterToResourceMenuItem, "filterToResourceMenuItem");
            // 
            // filterToEntityMenuItem
            // 
            this.filterToEntityMenuItem.Name = "filterToEntityMenuItem";
            this.CommandBinder.A(this.filterToEntityMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttFilterToEntity);
            resources.ApplyResources(this.filterToEntityMenuItem, "filterToEntityMenuItem");
            // 
            // filterToTaskSequenceMenuItem
            // 
            this.filterToTaskSequenceMenuItem.Name = "filterToTaskSequenceMenuItem";
            this.CommandBinder.A(this.filterToTaskSequenceMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttFilterToTaskSequence);
            resources.ApplyResources(this.filterToTaskSequenceMenuItem, "filterToTaskSequenceMenuItem");
            // 
            // filterToTaskMenuItem
            // 
            this.filterToTaskMenuItem.Name = "filterToTaskMenuItem";
            this.CommandBinder.A(this.filterToTaskMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttFilterToTask);
            resources.ApplyResources(this.filterToTaskMenuItem, "filterToTaskMenuItem");
            // 
            // filterToExpressionColumnToolStripMenuItem
            // 
            this.filterToExpressionColumnToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.placeholderToolStripMenuItem});
            this.filterToExpressionColumnToolStripMenuItem.Name = "filterToExpressionColumnToolStripMenuItem";
            this.CommandBinder.A(this.filterToExpressionColumnToolStripMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttFilterToExpressionColumnMenu);
            resources.ApplyResources(this.filterToExpressionColumnToolStripMenuItem, "filterToExpressionColumnToolStripMenuItem");
            // 
            // placeholderToolStripMenuItem
            // 
            this.placeholderToolStripMenuItem.Name = "placeholderToolStripMenuItem";
            resources.ApplyResources(this.placeholderToolStripMenuItem, "placeholderToolStripMenuItem");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.CommandBinder.A(this.toolStripSeparator2, Dorvetec.Subdermal.DorvetecCommand.GanttClearFilter);
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // clearFilterMenuItem
            // 
            this.clearFilterMenuItem.Name = "clearFilterMenuItem";
            this.CommandBinder.A(this.clearFilterMenuItem, Dorvetec.Subdermal.DorvetecCommand.GanttClearFilter);
            resources.ApplyResources(this.clearFilterMenuItem, "clearFilterMenuItem");
            // 
            // overallocatedLabel
            // 
            this.overallocatedLabel.Appearance.BackColor = System.Drawing.Color.Red;
            this.overallocatedLabel.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this.overallocatedLabel, "labelControl1");
            this.overallocatedLabel.Name = "labelControl1";
            // 
            // GanttControl
            // 
            this.GanttControl.AllowAreaSelect = false;
            this.GanttControl.AllowAreaSelectPartlyInside = false;
            this.GanttControl.AutoScrollGridEnable = true;
            this.GanttControl.AutoScrollTimeEnable = true;
            this.GanttControl.CollisionDetectionSyncron = false;
            this.GanttControl.ContextMenuStripTimeItemArea = this.TimeAreaContextMenu;
            this.GanttControl.DateScalerHeight = 46;
            this.GanttControl.DateScalerProperties.ContextMenuStrip = null;
            this.GanttControl.DateScalerProperties.FiscalYearStartMonth = 1;
            this.GanttControl.DateScalerProperties.FishEyeColor = System.Drawing.Color.AliceBlue;
            this.GanttControl.DateScalerProperties.FishEyeenabled = false;
            this.GanttControl.DateScalerProperties.FishEyeMagnification = PlexityHide.GTP.FishEyeMagnification.Normal;
            this.GanttControl.DateScalerProperties.LowerBound = new System.DateTime(1000, 1, 1, 0, 0, 0, 0);
            this.GanttControl.DateScalerProperties.MarkerTextColor = System.Drawing.Color.Black;
            this.GanttControl.DateScalerProperties.ResizeType = PlexityHide.GTP.ResizingType.Normal;
            this.GanttControl.DateScalerProperties.ScaleMarkerColor = System.Drawing.Color.Black;
            this.GanttControl.DateScalerProperties.ShowWeekNumbers = false;
            this.GanttControl.DateScalerProperties.SpanTextColor = System.Drawing.Color.SlateGray;
            this.GanttControl.DateScalerProperties.StartOfWeek = System.DayOfWeek.Sunday;
            this.GanttControl.DateScalerProperties.StartTime = new System.DateTime(2007, 2, 5, 4, 40, 33, 773);
            this.GanttControl.DateScalerProperties.StopTime = new System.DateTime(2007, 2, 25, 7, 13, 44, 862);
            this.GanttControl.DateScalerProperties.UpperBound = new System.DateTime(8000, 1, 1, 0, 0, 0, 0);
            this.GanttControl.DateScalerProperties.UseDayNumbersNotWeeks = true;
            resources.ApplyResources(this.GanttControl, "gantt");
            this.GanttControl.DrawPyjamas = true;
            this.GanttControl.FocusedTimeItem = null;
            this.GanttControl.GridProperties.AutoCreateColumnsFromDataset = true;
            this.GanttControl.GridProperties.BackColor = System.Drawing.SystemColors.Control;
            this.GanttControl.GridProperties.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.GanttControl.GridProperties.BottomColor = System.Drawing.Color.White;
            this.GanttControl.GridProperties.ContextMenuStrip = null;
            this.GanttControl.GridProperties.DrawPyjamas = true;
            this.GanttControl.GridProperties.HasHeader = true;
            this.GanttControl.GridProperties.ImageList = null;
            this.GanttControl.GridProperties.PyjamasColor = System.Drawing.SystemColors.ControlLight;
            this.GanttControl.GridProperties.PyjamasGradientColor = System.Drawing.SystemColors.ControlLightLight;
            this.GanttControl.GridProperties.RootNodes_DataMember = null;
            this.GanttControl.GridProperties.RootNodes_DataSource = null;
            this.GanttControl.GridWidth = 150;
            this.GanttControl.ImageList = null;
            this.GanttControl.Name = "gantt";
            this.GanttControl.PyjamasColor = System.Drawing.SystemColors.ControlLightLight;
            this.GanttControl.PyjamasGradientColor = System.Drawing.SystemColors.ControlLight;
            this.GanttControl.ResizeAreaSize = 3;
            this.GanttControl.ScheduleMode = false;
            this.GanttControl.TimeMoveMarkerDate = true;
            this.GanttControl.TimeMoveMarkerRow = true;
            this.GanttControl.TodayLine = true;
            this.GanttControl.TodayLineColor = System.Drawing.Color.Black;
            this.GanttControl.TurnOffAllCollisionDetect = false;
            this.GanttControl.VerticalDayStripes = false;
            this.GanttControl.VerticalDayStripes_Days = new bool[] { true, false, false, false, false, false, true };
            this.GanttControl.VerticalDayStripesColor = System.Drawing.Color.LightGray;
            this.GanttControl.VerticalDayStripesHighestResolution = PlexityHide.GTP.NonLinearTime.TimeResolution.days;
            this.GanttControl.VerticalDayStripesLowestResolution = PlexityHide.GTP.NonLinearTime.TimeResolution.days;
            this.GanttControl.VerticalLines = true;
            this.GanttControl.VerticalLinesColor = System.Drawing.Color.Black;
            this.GanttControl.OnTimeItem_OnBeforeMouseModeUse += new PlexityHide.GTP.TimeItemEvent(this.OnGanttTimeItemBeforeMouseModeItemCreate);
            this.GanttControl.OnTimeItem_AfterCreateByMouse += new PlexityHide.GTP.TimeItemEvent(this.OnGanttTimeItemAfterCreateByMouse);
            this.GanttControl.OnEachListItemWhenDataBound_GridNode += new PlexityHide.GTP.EachListItemWhenDataBoundHandler(this.OnGanttListItemWhenDataBound_GridNode);
            this.GanttControl.OnEachListItemWhenDataBound_TimeItemLink += new PlexityHide.GTP.EachListItemWhenDataBoundHandler(this.OnGanttListItemWhenDataBound_TimeItemLink);
            this.GanttControl.OnEachListItemWhenDataBound_TimeItem += new PlexityHide.GTP.EachListItemWhenDataBoundHandler(this.OnGanttListItemWhenDataBound_TimeItem);
            this.GanttControl.OnTimeItem_SelectionChanged += new PlexityHide.GTP.TimeItemEvent(this.OnGanttTimeItemSelectionChanged);
            this.GanttControl.OnGridCellSelectChanged += new PlexityHide.GTP.CellSelectChangedHandler(this.InvokeOperatoin_OnGridCellSelectChanged);
            this.GanttControl.OnTimeItemAreaPaintBackground += new PlexityHide.GTP.OffscreenDrawEvent(this.OnTimeItemAreaPaintBackground);
            this.GanttControl.OnTimeItemAreaPaintForeground += new PlexityHide.GTP.OffscreenDrawEvent(this.OnTimeItemAreaPaintForeground);
            this.GanttControl.OnTimeItemAreaDoubleClick += new System.EventHandler(this.OnTimeItemArea_DoubleClick);
            this.GanttControl.OnTimeItemAreaKeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTimeItemArea_KeyDown);
            this.GanttControl.OnTimeItemAreaMouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTimeItemArea_MouseDown);
            this.GanttControl.OnTimeItemAreaMouseHover += new System.EventHandler(this.OnTimeItemArea_MouseHover);
            this.GanttControl.OnTimeItemAreaMouseLeave += new System.EventHandler(this.OnTimeItemArea_MouseLeave);
            this.GanttControl.OnTimeItemAreaMouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTimeItemArea_MouseMove);
            this.GanttControl.OnTimeItemAreaMouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTimeItemArea_MouseUp);
            this.GanttControl.OnTimeItemAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnTimeItemArea_MouseWheel);
            this.GanttControl.OnGridDoubleClick += new System.EventHandler(this.OnGridDoubleClick);
            this.GanttControl.OnGridClick += new System.EventHandler(this.OnGridClick);
            this.GanttControl.OnDateScalerMouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnDateScaler_MouseWheel);
            // 
            // gridClickMenu
            // 
            this.gridClickMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.toolExpand,
                this.toolCollapse,
                this.toolExpandRecursive,
                this.toolCollapseRecursive,
                this.toolMinMaxSeperator,
                this.expandAllToolStripMenuItem,
                this.collapseAllToolStripMenuItem,
                this.separatorToolStripMenuItem2,
                this.toolResetHeight,
                this.resetAllRowHeightsToolStripMenuItem,
                this.toolStripSeparator3,
                this.minimizeRowHeightToolStripMenuItem,
                this.minimizeAllRowHeightsToolStripMenuItem});
            this.gridClickMenu.Name = "contextMenuStrip2";
            resources.ApplyResources(this.gridClickMenu, "contextMenuStrip2");
            this.gridClickMenu.Opening += new System.ComponentModel.CancelEventHandler(this.gridClickMenuOpening);
            // 
            // toolExpand
            // 
            this.toolExpand.Name = "expandToolStripMenuItem";
            resources.ApplyResources(this.toolExpand, "expandToolStripMenuItem");
            this.toolExpand.Click += new System.EventHandler(this.gridClickMenu_Expand);
            // 
            // toolCollapse
            // 
            this.toolCollapse.Name = "collapseToolStripMenuItem";
            resources.ApplyResources(this.toolCollapse, "collapseToolStripMenuItem");
            this.toolCollapse.Click += new System.EventHandler(this.gridClickMenu_Collapse);
            // 
            // toolExpandRecursive
            // 
            this.toolExpandRecursive.Name = "expandFromHereToolStripMenuItem";
            resources.ApplyResources(this.toolExpandRecursive, "expandFromHereToolStripMenuItem");
            this.toolExpandRecursive.Click += new System.EventHandler(this.gridClickMenu_ExpandRecursive);
            // 
            // toolCollapseRecursive
            // 
            this.toolCollapseRecursive.Name = "collapseFromHereToolStripMenuItem";
            resources.ApplyResources(this.toolCollapseRecursive, "collapseFromHereToolStripMenuItem");
            this.toolCollapseRecursive.Click += new System.EventHandler(this.gridClickMenu_CollapseRecursive);
            // 
            // toolMinMaxSeperator
            // 
            this.toolMinMaxSeperator.Name = "separatorToolStripMenuItem1";
            resources.ApplyResources(this.toolMinMaxSeperator, "separatorToolStripMenuItem1");
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            resources.ApplyResources(this.expandAllToolStripMenuItem, "expandAllToolStripMenuItem");
            this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.gridClickMenu_ExpandAll);
            // 
            // collapseAllToolStripMenuItem
            // 
            this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
            resources.ApplyResources(this.collapseAllToolStripMenuItem, "collapseAllToolStripMenuItem");
            this.collapseAllToolStripMenuItem.Click += new System.EventHandler(this.gridClickMenu_CollapseAll);
            // 
            // separatorToolStripMenuItem2
            // 
            this.separatorToolStripMenuItem2.Name = "separatorToolStripMenuItem2";
            resources.ApplyResources(this.separatorToolStripMenuItem2, "separatorToolStripMenuItem2");
            // 
            // toolResetHeight
            // 
            this.toolResetHeight.Name = "resetRowHeightToolStripMenuItem";
            resources.ApplyResources(this.toolResetHeight, "resetRowHeightToolStripMenuItem");
            this.toolResetHeight.Click += new System.EventHandler(this.gridClickMenu_ResetRowHeight);
            // 
            // resetAllRowHeightsToolStripMenuItem
            // 
            this.resetAllRowHeightsToolStripMenuItem.Name = "resetAllRowHeightsToolStripMenuItem";
            resources.ApplyResources(this.resetAllRowHeightsToolStripMenuItem, "resetAllRowHeightsToolStripMenuItem");
            this.resetAllRowHeightsToolStripMenuItem.Click += new System.EventHandler(this.gridClickMenu_ResetAllRowHeights);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // minimizeRowHeightToolStripMenuItem
            // 
            this.minimizeRowHeightToolStripMenuItem.Name = "minimizeRowHeightToolStripMenuItem";
            resources.ApplyResources(this.minimizeRowHeightToolStripMenuItem, "minimizeRowHeightToolStripMenuItem");
            this.minimizeRowHeightToolStripMenuItem.Click += new System.EventHandler(this.gridClickMenu_MinimizeRowHeight);
            // 
            // minimizeAllRowHeightsToolStripMenuItem
            // 
            this.minimizeAllRowHeightsToolStripMenuItem.Name = "minimizeAllRowHeightsToolStripMenuItem";
            resources.ApplyResources(this.minimizeAllRowHeightsToolStripMenuItem, "minimizeAllRowHeightsToolStripMenuItem");
            this.minimizeAllRowHeightsToolStripMenuItem.Click += new System.EventHandler(this.gridClickMenu_MinimizeAllRowHeights);
            // 
            // GanttView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.GanttControl);
            this.Controls.Add(this.overallocatedLabel);
            this.Name = "GanttViewBase";
            this.ParentChanged += new System.EventHandler(this.OnParentChanged);
            this.TimeAreaContextMenu.ResumeLayout(false);
            this.gridClickMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The minimum time between two pauses that let the user interface process messages.
        /// </summary>
        private static readonly System.TimeSpan PumpInterval = System.TimeSpan.FromSeconds(0.5);

        /// <summary>
        /// The number of work items to process between checks whether the user interface should be pumped.
        /// </summary>
        private static readonly int WorkItemsPerPump = 50;

        /// <summary>
        /// The initial pause used to pump the user interface.
        /// </summary>
        private static readonly System.TimeSpan InitialPumpDelay = System.TimeSpan.FromSeconds(1L);

        /// <summary>
        /// The shortest pause used to pump the user interface.
        /// </summary>
        private static readonly System.TimeSpan MinimumPumpDelay = System.TimeSpan.FromSeconds(0.25);

        /// <summary>
        /// Orders grid rows for one column. Rows whose user reference is a DerivedDataSource come
        /// first in either direction and are ordered by their earliest item start, breaking ties by
        /// cells; all other rows are ordered by cell values.
        /// </summary>
        private class RowSortComparer : System.Collections.IComparer {
            private readonly GanttView
                owner;

            private readonly System.Collections.IComparer
                comparer;

            private readonly int
                columnIndex;

            private readonly bool
                descending;

            /// <summary>
            /// Keeps the owner to read its layerStartTimes, plus the column comparer, column index
            /// and direction.
            /// </summary>
            public RowSortComparer(GanttView owner, System.Collections.IComparer comparer, int columnIndex, bool descending) {
                this.owner = owner;
                this.comparer = comparer;
                this.columnIndex = columnIndex;
                this.descending = descending;
            }

            /// <summary>
            /// For descending, x and y are swapped up front, so the comparisons below are written
            /// for ascending order. Trace: x is a DerivedDataSource row A, y is a plain row B;
            /// ascending returns -1, and descending sees B first, takes the dataSource2 branch and
            /// returns -1 again, so A comes first both ways.
            /// </summary>
            public int Compare(object x, object y) {
                PlexityHide.GTP.GridNode
                    gridNodeGraph = (this.descending ? y : x) as PlexityHide.GTP.GridNode, gridNodeGraph2 = (this.descending ? x : y) as PlexityHide.GTP.GridNode;
                App.Interop.DerivedDataSource
                    dataSource = gridNodeGraph?.UserReference as App.Interop.DerivedDataSource, dataSource2 = gridNodeGraph2?.UserReference as App.Interop.DerivedDataSource;
                if (dataSource != null && dataSource2 != null) {
                    return this.CompareByStart(gridNodeGraph, gridNodeGraph2);
                }
                else {
                    if (dataSource != null) {
                        if (!this.descending) {
                            return -1;
                        }
                        else {
                            return 1;
                        }
                    }
                    else {
                        if (dataSource2 != null) {
                            if (!this.descending) {
                                return 1;
                            }
                            else {
                                return -1;
                            }
                        }
                        else {
                            return this.CompareCells(gridNodeGraph, gridNodeGraph2);
                        }
                    }
                }
            }

            /// <summary>
            /// Compares the column's values. If both are null, each row with sub nodes uses its
            /// first sub node's value instead, one level deep. Colors compare by ARGB through the
            /// comparer, with null counted as Color.Empty; two strings use
            /// Csv.NameComparer.CompareNames; anything else goes to the column comparer.
            /// </summary>
            private int CompareCells(PlexityHide.GTP.GridNode node, PlexityHide.GTP.GridNode node2) {
                object
                    value = node.GetCell(this.columnIndex).Content.Value, value2 = node2.GetCell(this.columnIndex).Content.Value;
                if (value == null && value2 == null) {
                    if (node.HasSubNodes) {
                        node = node.SubNodes[0];
                        value = node.GetCell(this.columnIndex).Content.Value;
                    }

                    if (node2.HasSubNodes) {
                        node2 = node2.SubNodes[0];
                        value2 = node2.GetCell(this.columnIndex).Content.Value;
                    }
                }

                if (value is System.Drawing.Color) {
                    return this.comparer.Compare(((System.Drawing.Color)(value ?? (object)System.Drawing.Color.Empty)).ToArgb(), ((System.Drawing.Color)(value2 ?? (object)System.Drawing.Color.Empty)).ToArgb());
                }

                string
                    str;
                string
                    str2 = value as string;
                if (str2 != null) {
                    str = value2 as string;
                    if (str != null) {
                        return global::Csv.NameComparer.CompareNames(str2, str);
                    }
                }

                return this.comparer.Compare(value, value2);
            }

            /// <summary>
            /// Orders by the earliest start over the row's layers and falls back to cell comparison
            /// on equal starts.
            /// </summary>
            private int CompareByStart(PlexityHide.GTP.GridNode node, PlexityHide.GTP.GridNode node2) {
                PlexityHide.GTP.GanttRow
                    ganttRow = PlexityHide.GTP.GanttRow.FromGridNode(node), ganttRow2 = PlexityHide.GTP.GanttRow.FromGridNode(node2);
                System.DateTime
                    dateTime = this.GetEarliestStart(ganttRow), dateTime2 = this.GetEarliestStart(ganttRow2);
                int
                    num = dateTime.CompareTo(dateTime2);
                if (num == 0) {
                    return this.CompareCells(node, node2);
                }
                else {
                    return num;
                }

            }

            /// <summary>
            /// Takes, for each non-empty layer, the tracked earliest start, or the first item's
            /// start if none was tracked, and returns the minimum. Example: layer 0 tracked 08:00
            /// and layer 1 untracked with its first item at 07:30 give 07:30. A row without items
            /// returns DateTime.MinValue, which sorts before every row with items.
            /// </summary>
            private System.DateTime GetEarliestStart(PlexityHide.GTP.GanttRow row) {
                System.Nullable<System.DateTime>
                    nullable = null;
                foreach (PlexityHide.GTP.Layer layer in row.Layers) {
                    if (layer.Count > 0) {
                        System.DateTime
                            dateTime = System.DateTime.MaxValue;
                        if (!this.owner.layerStartTimes.TryGetValue(layer, out dateTime)) {
                            dateTime = layer[0].Start;
                        }

                        if (!nullable.HasValue) {
                            nullable = dateTime;
                        }
                        else {
                            nullable = new System.DateTime(System.Math.Min(nullable.Value.Ticks, dateTime.Ticks));
                        }
                    }
                }

                System.Nullable<System.DateTime>
                    nullable2 = nullable;
                if (!nullable2.HasValue) {
                    return System.DateTime.MinValue;
                }
                else {
                    return nullable2.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// One cell match from search: the row and the column index whose header SelectGridNode
        /// marks.
        /// </summary>
        private class SearchHit {
            public PlexityHide.GTP.GridNode Node;

            public int ColumnIndex;

            public SearchHit() {
            }
        }

        /// <summary>
        /// Chooses alpha in ResolveItemColor and is passed to GetLayoutFor; SetTimeItemVisibility
        /// uses Inactive for items shown as hidden.
        /// </summary>
        protected enum ItemState : int {
            Active = 0,

            Inactive = 1
        }
    }
}

namespace App.Editors
{
    /// <summary>
    /// The Gantt control GanttView hosts: the PlexityHide Gantt, whose grid, date scale, time item
    /// area and events GanttView uses as they are.
    /// </summary>
    internal class GanttChartView : PlexityHide.GTP.Gantt
    {
    }
}
