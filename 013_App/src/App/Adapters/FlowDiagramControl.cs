/*
 * Hosts a horizontally scrollable process diagram in a WinForms control. GridRenderer draws the
 * connector grid held by ProcessSource. The control converts mouse, key and drag-and-drop input to
 * content coordinates (view X minus ViewOffsetX) and passes it to ProcessSource, which edits the
 * grid. The constructor registers the control as the grid's cursor, so ProcessSource finds cells
 * through this control's RowColFromPosition. Scrolling comes from dragging, from the renderer's
 * arrow buttons, from leaving the view with the left button held, or from hit-test listeners; the
 * last three share one timer. Height follows the renderer's content height and width follows the
 * parent.
 */
namespace App.Adapters
{
    internal class FlowDiagramControl : System.Windows.Forms.Control, Presentation.IRowLayout
    {
        private readonly App.ResourceLogs.ProcessSource presimDiagram;
        private readonly Presentation.GridRenderer renderer;

        /// <summary>
        /// Last size applied by OnSizeChanged. Only its height is compared, so a change of width
        /// alone never reassigns Size.
        /// </summary>
        private System.Drawing.Size LastValidSize;

        /// <summary>
        /// Horizontal shift of the content in pixels, kept at zero or below by ChangeViewOffset.
        /// Content X is view X minus ViewOffsetX, so with an offset of -600 a click at view X 100
        /// lands on content X 700.
        /// </summary>
        private int ViewOffsetX;
        /// <summary>
        /// Pixels moved per timer tick during auto-scroll. A positive step shifts content right,
        /// toward its start; a negative step shifts it left.
        /// </summary>
        private int ScrollAmount = 10;
        /// <summary>
        /// Step added to ViewOffsetX on each timer tick; 0 means no auto-scroll.
        /// </summary>
        private int AutoScrollStep;
        /// <summary>
        /// Value passed to scrollRequested listeners on each tick, taken from a hit-test result; 0
        /// means no request.
        /// </summary>
        private int ScrollRequestStep;
        /// <summary>
        /// Tick interval in milliseconds. With ScrollAmount 10, auto-scroll moves about 200 pixels
        /// per second.
        /// </summary>
        private const int NormalInterval = 50;
        /// <summary>
        /// Created on demand by StartScrollTimer and disposed by StopScrollTimer; null while no
        /// scrolling runs.
        /// </summary>
        private System.Windows.Forms.Timer ScrollTimer;
        private System.EventHandler<ScrollRequestEventArgs> scrollRequested;
        private System.EventHandler<HitTestEventArgs> hitTest;

        /// <summary>
        /// Set when ProcessSource does not take a press. With the left button held, later moves
        /// then pan the view instead of going to ProcessSource.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// Client position of the previous pan step; each move pans by the X difference from it.
        /// </summary>
        private System.Drawing.Point lastMousePos;

        public FlowDiagramControl(App.ResourceLogs.ProcessSource presimDiagram)
        {
            this.presimDiagram = presimDiagram;
            // The renderer reads this control's size, offset and scroll state back through
            // DiagramHost.
            renderer = new Presentation.GridRenderer(new DiagramHost(this));

            // Grid invalidations resize the control to the new content height and repaint it.
            this.presimDiagram.GetGrid().AddInvalidated(OnPropertyChanged);
            // Registering as the grid's cursor lets ProcessSource map content positions to cells
            // through RowColFromPosition.
            this.presimDiagram.GetGrid().Cursor(this);
            // Image requests are answered by OnRenderDiagram with a bitmap of the full content
            // width.
            this.presimDiagram.GetGrid().AddImageRequested(OnRenderDiagram);

            this.presimDiagram.GetGrid().AddInvalidated(OnGridInvalidated);

            // Double buffering with all painting done in WM_PAINT; the view repaints on every
            // mouse move. AllowDrop lets palette steps be dragged in.
            SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            AllowDrop = true;
        }

        static FlowDiagramControl()
        {
            // Runs once for the type. The renderer scales text by the screen's DPI factor, read
            // whenever the provider is called.
            Presentation.GridRenderer.SetTextScaleProvider(() => App.ListViews.DpiHelper.ScreenScalingFactor());
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the same handlers the constructor added. The grid's cursor is cleared only
            // if it still points at this control, so another view registered on the same grid
            // keeps its cursor.
            presimDiagram.GetGrid().RemoveImageRequested(OnRenderDiagram);
            presimDiagram.GetGrid().RemoveInvalidated(OnPropertyChanged);
            presimDiagram.GetGrid().RemoveInvalidated(OnGridInvalidated);
            if (presimDiagram.GetGrid().Cursor() == this)
            { presimDiagram.GetGrid().Cursor(null); }

            base.Dispose(disposing);
        }

        private void OnRenderDiagram(object sender, App.Model2.ConnectorGrid.ImageEventArgs rdArgs)
        {
            // The bitmap is as wide as the whole content, not just the visible part, and as tall
            // as the control, so the image holds the full diagram whatever ViewOffsetX is. It is
            // painted with the Highlighted cell kind and passed to the requester through rdArgs.
            var bmp = new System.Drawing.Bitmap(renderer.ContentWidth, Height);
            using (var gfx = System.Drawing.Graphics.FromImage(bmp))
            {
                renderer.PaintCell(gfx, new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size), Presentation.GridRenderer.CellKind.Highlighted);
            }
            rdArgs.Image(bmp);
        }

        public App.Model2.ConnectorGrid GetContext()
        {
            return presimDiagram.GetGrid();
        }

        /// <summary>
        /// These layout values are read from the renderer on every access, so they follow zoom
        /// changes made through IncreaseFontSize and DecreaseFontSize.
        /// </summary>
        private int ContentPadding
        {
            get
            {
                return renderer.Padding;
            }
        }

        private int TinySpacing
        {
            get
            {
                return renderer.TinySpacing;
            }
        }

        private int FontSize
        {
            get
            {
                return renderer.fontSize;
            }
        }

        private int NodeDiameter
        {
            get
            {
                return renderer.NodeDiameter;
            }
        }

        private int TripleFontSize
        {
            get
            {
                return renderer.TripleFontSize;
            }
        }

        private int NodeTotalWidth
        {
            get
            {
                return renderer.NodeTotalWidth;
            }
        }

        private int RowHeight
        {
            get
            {
                return renderer.RowHeight;
            }
        }

        private float PenWidth
        {
            get
            {
                return renderer.penWidth;
            }
        }

        private int LabelOffsetY
        {
            get
            {
                return renderer.LabelOffsetY;
            }
        }

        private float LabelWidth
        {
            get
            {
                return renderer.LabelWidth;
            }
        }

        private int HandleSize
        {
            get
            {
                return renderer.HandleSize;
            }
        }

        private int HandleHeight
        {
            get
            {
                return renderer.HandleHeight;
            }
        }

        private int HeaderHeight
        {
            get
            {
                return renderer.HeaderHeight;
            }
        }

        private float ThinScaleFactor
        {
            get
            {
                return renderer.ThinScaleFactor;
            }
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            OnSizeChanged();
            base.OnSizeChanged(e);
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            // Sizes the control for the new parent at once. Later parent resizes reach
            // OnSizeChanged through the SizeChanged subscription below.
            OnSizeChanged();

            // Catch parent size changes so that we can apply our fixed width and variable height.
            if (Parent != null)
            { Parent.SizeChanged += OnSizeChanged; }
        }

        private void OnSizeChanged()
        {
            var validSize = Size;
            // Width follows the parent, or 0 when there is none.
            validSize.Width = Parent?.Width ?? 0;
            // Measures the title and lays out the grid first, because the new height is read from
            // renderer.ContentHeight.
            renderer.MeasureTitleHeight();
            renderer.UpdateLayout();
            validSize.Height = renderer.ContentHeight;
            // LastValidSize is stored before Size is set. Assigning Size re-enters this method
            // through OnSizeChanged(EventArgs), finds the same height, and stops after one round.
            if (LastValidSize.Height != validSize.Height)
            {
                LastValidSize = validSize;
                Size = validSize;
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;

                // Subclass hook, called only when the height actually changed.
                UpdateSizeChanged();
            }

            Invalidate();
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            OnSizeChanged();
        }

        /// <summary>
        /// Empty by default; override it to react to height changes.
        /// </summary>
        protected virtual void UpdateSizeChanged()
        {
        }

        private void OnPropertyChanged(App.Model2.ConnectorGrid _)
        {
            //Now update size to reflect new number of entries.
            OnSizeChanged();
            Invalidate();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Paints only the clip rectangle, using the Normal cell kind. OnRenderDiagram makes
            // the same call with Highlighted for images.
            renderer.PaintCell(e.Graphics, e.ClipRectangle, Presentation.GridRenderer.CellKind.Normal);
        }

        /// <summary>
        /// Adjust how much the view is shifted horizontally.
        /// </summary>
        /// <param name="delta">The direction and magnitude of the offset change.</param>
        private void ChangeViewOffset(int delta)
        {
            int oldOffset = ViewOffsetX;
            // Clamps the offset to [Width - ContentWidth, 0], or to 0 when the content is narrower
            // than the view. With Width 400 and ContentWidth 1000, the offset stays between -600 and 0.
            ViewOffsetX = System.Math.Max(System.Math.Min(0, Width - renderer.ContentWidth), System.Math.Min(0, ViewOffsetX + delta));

            // Repaints only when the clamp left a different offset, so nothing repaints when the
            // view is already at an end.
            if (oldOffset != ViewOffsetX)
            { Invalidate(); }
        }

        private bool IsScrolling
        {
            get
            {
                // True only while a nonzero step exists and the timer is alive. StopScrollTimer
                // clears both, which sends mouse input back to ProcessSource.
                return (AutoScrollStep != 0 || ScrollRequestStep != 0) && (ScrollTimer != null);
            }
        }

        private void StartAutoScroll(int amount)
        {
            // A zero amount sets the step to 0 without stopping a running timer, which keeps
            // ticking for ScrollRequestStep.
            AutoScrollStep = amount;
            if (AutoScrollStep != 0)
            { StartScrollTimer(); }
        }

        private void StartScrollRequest(int amount)
        {
            ScrollRequestStep = amount;
            if (ScrollRequestStep != 0)
            { StartScrollTimer(); }
        }

        private void StartScrollTimer()
        {
            // Creates and starts the timer only once. While it runs, a change to AutoScrollStep or
            // ScrollRequestStep takes effect on the next tick.
            if (ScrollTimer == null)
            {
                ScrollTimer = new System.Windows.Forms.Timer();
                ScrollTimer.Interval = NormalInterval;
                ScrollTimer.Tick += ScrollTimer_Tick;
                ScrollTimer.Start();
            }
        }

        private void StopScrollTimer()
        {
            // Ends both kinds of scrolling together: the timer is disposed and both steps are
            // reset, even when no timer existed.
            if (ScrollTimer != null)
            {
                ScrollTimer.Stop();
                ScrollTimer.Dispose();
                ScrollTimer = null;
            }

            AutoScrollStep = 0;
            ScrollRequestStep = 0;
        }

        private void ScrollTimer_Tick(object sender, System.EventArgs e)
        {
            // Each tick applies both steps independently, so auto-scroll and scroll requests can
            // run at the same time.
            if (AutoScrollStep != 0)
            {
                ChangeViewOffset(AutoScrollStep);
            }
            if (ScrollRequestStep != 0)
            {
                RaiseScrollRequest(ScrollRequestStep);
            }
        }

        /// <summary>
        /// Overload for ScrollRequestEventArgs handlers. They receive the hit-test direction on
        /// each tick while a scroll request runs.
        /// </summary>
        public void AddHitTest(System.EventHandler<ScrollRequestEventArgs> handler)
        { scrollRequested += handler; }

        public void RemoveHitTest(System.EventHandler<ScrollRequestEventArgs> handler)
        { scrollRequested -= handler; }

        private void RaiseScrollRequest(int offset)
        {
            if (scrollRequested != null)
            {
                scrollRequested(this, new ScrollRequestEventArgs(offset));
            }
        }

        /// <summary>
        /// Overload for HitTestEventArgs handlers. On each mouse move they are asked whether a
        /// screen point requests scrolling.
        /// </summary>
        public void AddHitTest(System.EventHandler<HitTestEventArgs> handler)
        { hitTest += handler; }

        public void RemoveHitTest(System.EventHandler<HitTestEventArgs> handler)
        { hitTest -= handler; }

        private int RaiseHitTest(System.Drawing.Point mousePosition)
        {
            // All listeners share one args object, so the last one to call SetResult decides. With
            // no listener, or no SetResult call, the result is 0, meaning no request.
            var args = new HitTestEventArgs(mousePosition);
            if (hitTest != null)
            {
                hitTest(this, args);
            }
            return args.GetResult();
        }

        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            // Ctrl plus wheel zooms: a negative Delta zooms out and any other value zooms in. The
            // event still reaches base either way.
            if (ModifierKeys.HasFlag(System.Windows.Forms.Keys.Control))
            {
                if (e.Delta < 0)
                { EditorZoomOut(); }
                else
                { EditorZoomIn(); }
            }

            base.OnMouseWheel(e);
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Any press first ends a running scroll.
            StopScrollTimer();
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A left press on the renderer's left arrow shifts content right by ScrollAmount
                // per tick; the right arrow shifts it left. While that runs, the press is not
                // forwarded to ProcessSource.
                if (renderer.IsLeftArrowHovered)
                { StartAutoScroll(ScrollAmount); }
                else
                    if (renderer.IsRightArrowHovered)
                { StartAutoScroll(-ScrollAmount); }
            }

            if (!IsScrolling)
            {
                isMouseDown = false;
                bool shiftDown = ((ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
                bool ctrlDown = ((ModifierKeys & System.Windows.Forms.Keys.Control) != 0);
                // Any button other than Left, including Middle, is reported as Right.
                var button = e.Button == System.Windows.Forms.MouseButtons.Left ? App.ResourceLogs.ProcessSource.MouseButton.Left : App.ResourceLogs.ProcessSource.MouseButton.Right;
                // Coordinates go to ProcessSource in content space, with ViewOffsetX removed.
                if (!presimDiagram.OnDiagramMouseDown(e.X - ViewOffsetX, e.Y, button, ctrlDown, shiftDown))
                {
                    // We didn't intercept this mouse down for our own purposes. Most likely there's no need to re-render.
                    // Let's press on, by starting up a potential scrolling gesture:
                    isMouseDown = true;
                    lastMousePos = e.Location;
                }
            }

            base.OnMouseDown(e);
            // Takes focus on every press, so OnKeyDown receives Delete, F2 and the zoom keys after
            // a click.
            Focus();
            Select();
        }

        /// <summary>
        /// Mouse moves also handle view scrolling.
        /// </summary>
        private bool UpdateScroll(System.Windows.Forms.MouseEventArgs e, bool inBounds, int scrollDirection)
        {
            // Starts scrolling only when none runs and the left button is held. When it returns
            // true, OnMouseMove neither pans nor forwards the move.
            if (!IsScrolling && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (!inBounds || scrollDirection != 0)
                {
                    if (!inBounds)
                    {
                        // edgeOfView is the client rectangle's center, and only the sign of the X
                        // difference matters. Leaving on the left scrolls content right, leaving
                        // on the right scrolls it left, and leaving exactly at the center X starts
                        // no auto-scroll.
                        var edgeOfView = new System.Drawing.Point(ClientRectangle.Left + ClientRectangle.Width / 2, ClientRectangle.Top + ClientRectangle.Height / 2);
                        var escapeVector = new System.Drawing.Point(e.Location.X - edgeOfView.X, e.Location.Y - edgeOfView.Y);
                        if (escapeVector.X < 0)
                        { StartAutoScroll(ScrollAmount); }
                        else
                            if (escapeVector.X > 0)
                        { StartAutoScroll(-ScrollAmount); }
                    }
                    // A nonzero hit-test direction starts scroll requests even while the pointer
                    // is inside the view.
                    if (scrollDirection != 0)
                    { StartScrollRequest(scrollDirection); }

                    return true;
                }
            }

            return false;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // Is this mouse position in bounds?
            var inBounds = ClientRectangle.Contains(e.Location);
            // Ask listeners whether this position requests scrolling
            var scrollDirection = RaiseHitTest(PointToScreen(e.Location));
            // Are we scrolling?
            if (IsScrolling && inBounds && scrollDirection == 0)
            {
                // The pointer is back inside with no request. Arrow-button scrolling continues
                // while an arrow is hovered; any other scrolling stops.
                if (!renderer.IsLeftArrowHovered && !renderer.IsRightArrowHovered)
                {
                    // Turn off auto-scroll
                    StopScrollTimer();
                }
            }
            else if (!UpdateScroll(e, inBounds, scrollDirection))
            {
                // Also reached while scrolling runs and the pointer is outside, because
                // UpdateScroll then returns false. Pan example: lastMousePos.X 200 and e.X 230
                // give ChangeViewOffset(30), moving the content 30 pixels right.
                if (isMouseDown && e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // Manual scroll the diagram while the mouse is down:
                    ChangeViewOffset(e.X - lastMousePos.X);
                    lastMousePos = e.Location;
                }
                else
                {
                    bool shiftDown = ((ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
                    bool ctrlDown = ((ModifierKeys & System.Windows.Forms.Keys.Control) != 0);
                    // Other moves go to ProcessSource in content coordinates, where a pressed step
                    // is previewed at the cell under the pointer.
                    presimDiagram.OnDiagramMouseMove(e.X - ViewOffsetX, e.Y, ctrlDown, shiftDown);
                }
            }

            base.OnMouseMove(e);
            // Repaints after every move, whichever branch ran.
            Invalidate();
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Release ends any scroll and pan before ProcessSource commits a step move.
            StopScrollTimer();

            isMouseDown = false;

            bool shiftDown = ((ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
            bool ctrlDown = ((ModifierKeys & System.Windows.Forms.Keys.Control) != 0);

            presimDiagram.OnDiagramMouseUp(e.X - ViewOffsetX, e.Y, ctrlDown, shiftDown);

            base.OnMouseUp(e);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            presimDiagram.OnDiagramMouseEnter();
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            presimDiagram.OnDiagramMouseLeave();
            Invalidate();
            base.OnMouseLeave(e);
        }

        private void EditorZoomIn()
        {
            // Zoom changes the renderer's font size, then OnSizeChanged recomputes the layout and
            // height from it.
            renderer.IncreaseFontSize();
            OnSizeChanged();
            Invalidate();
        }

        private void EditorZoomOut()
        {
            renderer.DecreaseFontSize();
            OnSizeChanged();
            Invalidate();
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // Delete, F2 and the zoom keys are handled here; base still runs for every key.
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Delete:
                    presimDiagram.OnDiagramDeleteEvent();
                    break;

                case System.Windows.Forms.Keys.Add:
                case System.Windows.Forms.Keys.Oemplus:
                    EditorZoomIn();
                    break;

                case System.Windows.Forms.Keys.Subtract:
                case System.Windows.Forms.Keys.OemMinus:
                    EditorZoomOut();
                    break;

                case System.Windows.Forms.Keys.F2:
                    presimDiagram.OnDiagramRenameEvent();
                    break;
            }

            base.OnKeyDown(e);
        }

        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs e)
        {
            // Drag coordinates arrive in screen space. They are converted to client space, then to
            // content space.
            var position = PointToClient(new System.Drawing.Point(e.X, e.Y));
            var data = e.Data.GetData((typeof(DevExpress.XtraNavBar.NavBarItemLink)));
            // Only a nav bar item whose Tag is a Step2 starts a drag and gets the Copy effect.
            // Other data, or a null tag, leaves the effect unchanged.
            if (data is DevExpress.XtraNavBar.NavBarItemLink itemLink)
            {
                var baseElementPtr = ((DevExpress.XtraNavBar.NavBarItemLink)itemLink).Item.Tag;
                var step = (App.Tables.Step2)baseElementPtr;
                if (step != null)
                {
                    presimDiagram.OnDiagramDragBegin(position.X - ViewOffsetX, position.Y, step);
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
            }
            Invalidate();
            base.OnDragEnter(e);
        }

        protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
        {
            var position = PointToClient(new System.Drawing.Point(e.X, e.Y));
            // Forwarded even when no drag began; ProcessSource ignores updates while no step is
            // being dragged.
            presimDiagram.OnDiagramDragUpdate(position.X - ViewOffsetX, position.Y);
            Invalidate();
            base.OnDragOver(e);
        }

        protected override void OnDragLeave(System.EventArgs e)
        {
            presimDiagram.OnDiagramDragCancel();
            Invalidate();
            base.OnDragLeave(e);
        }

        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs e)
        {
            var position = PointToClient(new System.Drawing.Point(e.X, e.Y));
            presimDiagram.OnDiagramDrop(position.X - ViewOffsetX, position.Y);
            Invalidate();
            // Selects the control after the drop so keys go to it.
            Select();

            base.OnDragDrop(e);
        }

        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            // Returning false for the arrow keys keeps the form from using them for focus
            // navigation, so they reach this control as key events.
            if (keyData == System.Windows.Forms.Keys.Right ||
                keyData == System.Windows.Forms.Keys.Left ||
                keyData == System.Windows.Forms.Keys.Up ||
                keyData == System.Windows.Forms.Keys.Down)
            {
                return false;
            }
            return base.ProcessDialogKey(keyData);
        }

        public void LocateNode(App.Tables.StepBase process, out System.Drawing.PointF scrollPoint)
        {
            // scrollPoint is the step's cell center in content coordinates, or Empty when there is
            // no step or grid. The view scrolls only when that center lies outside the visible
            // range [-ViewOffsetX, Width - ViewOffsetX], and then it brings the node's near edge
            // to the view edge.
            scrollPoint = System.Drawing.PointF.Empty;
            if (process != null && presimDiagram != null && presimDiagram.GetGrid() != null)
            {
                var coordinate = presimDiagram.GetGrid().FindCoord(process);

                var stepLocation = renderer.CellCenter(coordinate.Row(), coordinate.Column());
                scrollPoint = stepLocation;
                int x = (int)stepLocation.X;
                int startBoundary = -ViewOffsetX;
                int endBoundary = Width + -ViewOffsetX;
                if (x < startBoundary)
                {
                    // Example: offset -300 and Width 400 show content 300..700; with NodeDiameter
                    // 40 and x 250, newViewOffset is -70 and ChangeViewOffset(70) shows 230..630.
                    int newViewOffset = x - NodeDiameter / 2 - startBoundary;
                    ChangeViewOffset(-newViewOffset);
                }
                else if (x > endBoundary)
                {
                    // With the same view and x 750, newViewOffset is 70, giving offset -370 and a
                    // visible range of 370..770.
                    int newViewOffset = x + NodeDiameter / 2 - endBoundary;
                    ChangeViewOffset(-newViewOffset);
                }
            }
        }

        public int GetContentHeight()
        {
            return renderer.ContentHeight;
        }

        private bool WithinRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public Presentation.Link2 RowColFromPosition(int mouseX, int mouseY)
        {
            // Takes content coordinates. Row and column come from integer division, with -1 above
            // the content or left of the padding; for example, ContentTop 30, RowHeight 50 and y
            // 135 give row 2.
            var row = mouseY - renderer.ContentTop;
            var col = mouseX - ContentPadding;

            row = row < 0 ? -1 : row / RowHeight;
            col = col < 0 ? -1 : col / NodeTotalWidth;

            var cellCenter = renderer.CellCenter(row, col);

            // Get mouse's relative position to the cell center
            float posX = mouseX - cellCenter.X;
            float posY = mouseY - cellCenter.Y;

            // The pointer is classified relative to the cell center, separately for the node and
            // for its handle. A band HandleSize wide just left of each, within the handle height
            // plus ThinScaleFactor vertically, counts as an edge.
            bool mouseInNodeLeadingEdge = WithinRange(posX, -(NodeDiameter / 2 + HandleSize), -(NodeDiameter / 2));
            bool mouseInHandleLeadingEdge = WithinRange(posX, -(HandleSize / 2 + HandleSize), -(HandleSize / 2));
            bool mouseWithinEdgeVerticalRange = WithinRange(posY, -(HandleHeight / 2 + ThinScaleFactor), HandleHeight / 2 + ThinScaleFactor);
            bool mouseInNodeX = WithinRange(posX, -NodeDiameter / 2, NodeDiameter / 2);
            bool mouseInNodeY = WithinRange(posY, -TripleFontSize / 2, TripleFontSize / 2);
            bool mouseInHandleX = WithinRange(posX, -HandleSize / 2, HandleSize / 2);
            bool mouseInHandleY = WithinRange(posY, -HandleHeight / 2, HandleHeight / 2);

            // Inside is tested before Edge; outside both ranges the kind is None.
            return new Presentation.Link2(row, col,
                mouseInNodeX && mouseInNodeY ? Presentation.ViewKind.Inside : mouseInNodeLeadingEdge && mouseWithinEdgeVerticalRange ? Presentation.ViewKind.Edge : Presentation.ViewKind.None,
                mouseInHandleX && mouseInHandleY ? Presentation.ViewKind.Inside : mouseInHandleLeadingEdge && mouseWithinEdgeVerticalRange ? Presentation.ViewKind.Edge : Presentation.ViewKind.None);
        }

        /// <summary>
        /// The bounds of the name for this interface process.
        /// </summary>
        public System.Drawing.Rectangle NameBounds
        {
            get
            {
                // Each flag that is set moves the name right by 16 pixels plus TinySpacing. With
                // two flags set and TinySpacing 4, nameOffsetX is 40.
                var nameOffsetX = 0;
                if (GetContext().IsCollapsed())
                {
                    nameOffsetX += 16 + TinySpacing;
                }

                if (GetContext().IsExpanded())
                {
                    nameOffsetX += 16 + TinySpacing;
                }

                if (GetContext().IsPinned())
                {
                    nameOffsetX += 16 + TinySpacing;
                }


                // Returned in screen coordinates, half the scrollable width wide and one header
                // tall. Unlike StepNameBounds, ViewOffsetX is not applied here.
                return new System.Drawing.Rectangle(PointToScreen(new System.Drawing.Point(ContentPadding + nameOffsetX, ContentPadding)),
                    new System.Drawing.Size(renderer.ScrollableWidth / 2, HeaderHeight));
            }
        }

        /// <summary>
        /// Compute the bounds of a step.
        /// </summary>
        /// <param name="modelStepNumber">The row of the step.</param>
        /// <param name="subStepIndex">The column of the step.</param>
        /// <returns>The bounds of the step.</returns>
        public System.Drawing.Rectangle StepNameBounds(int modelStepNumber, int subStepIndex)
        {
            // CellCenter gives content coordinates, and adding ViewOffsetX maps them into the
            // view. The point then moves to the label's top-left: left of the center by half the
            // node diameter plus the pen width, and above it by half of TripleFontSize plus
            // LabelOffsetY.
            var loc = renderer.CellCenter(modelStepNumber, subStepIndex);
            loc.X += ViewOffsetX;
            loc.X -= NodeDiameter / 2 + PenWidth;
            loc.Y -= TripleFontSize / 2 + LabelOffsetY;

            // Clamped at 0, so a label lying partly left of or above the view still starts inside
            // it. The result is in screen coordinates.
            return new System.Drawing.Rectangle(
                PointToScreen(new System.Drawing.Point((int)System.Math.Max(0, loc.X), (int)System.Math.Max(0, loc.Y))),
                new System.Drawing.Size((int)LabelWidth, FontSize));
        }

        public string GetNameAt(int positionX, int positionY)
        {
            // The offset is removed before the screen-to-client conversion. ProcessSource returns
            // null where there is no step.
            var adjustedLocationRelativeToScreen = PointToClient(new System.Drawing.Point(positionX - ViewOffsetX, positionY));
            return presimDiagram.GetStepId(adjustedLocationRelativeToScreen.X, adjustedLocationRelativeToScreen.Y);
        }

        private void OnGridInvalidated()
        {
            Invalidate();
        }

        /// <summary>
        /// Gives the renderer read access to this control's size, scroll offset, scroll state,
        /// pointer position and parent color, and to the shared images, labels and text scale.
        /// </summary>
        private class DiagramHost : Presentation.IViewHost
        {
            private readonly FlowDiagramControl view;

            public DiagramHost(FlowDiagramControl view)
            {
                this.view = view;
            }

            public App.Model2.ConnectorGrid Context
            {
                get
                {
                    return view.GetContext();
                }
            }

            public int Width
            {
                get
                {
                    return view.Width;
                }
            }

            public int Height
            {
                get
                {
                    return view.Height;
                }
            }

            public System.Drawing.Point PointToClientControlMousePosition
            {
                get
                {
                    // The current pointer position, converted from screen to client coordinates at
                    // the moment it is read rather than taken from a mouse event.
                    return view.PointToClient(System.Windows.Forms.Control.MousePosition);
                }
            }
            public System.Drawing.Rectangle ClientRectangle
            {
                get
                {
                    return view.ClientRectangle;
                }
            }
            public int ViewOffsetX
            {
                get
                {
                    return view.ViewOffsetX;
                }
            }

            public bool IsScrolling
            {
                get
                {
                    return view.IsScrolling;
                }
            }
            public System.Drawing.Color? ParentBackgroundColor
            {
                get
                {
                    return view.Parent?.BackColor;
                }
            }

            public System.Drawing.Image InheritedProcessImage
            {
                get
                {
                    return Presentation.UiStrings.InheritedProcessImage;
                }
            }
            public System.Drawing.Image InterfaceProcess
            {
                get
                {
                    return Presentation.UiStrings.InterfaceProcessImage;
                }
            }
            public System.Drawing.Image OverriddenProcess
            {
                get
                {
                    return Presentation.UiStrings.OverriddenProcessImage;
                }
            }
            public System.Drawing.Image lightningbolt
            {
                get
                {
                    return Presentation.UiStrings.LightningBoltImage;
                }
            }
            public System.Drawing.Image BreakpointSmall
            {
                get
                {
                    return Presentation.UiStrings.BreakpointSmallImage;
                }
            }
            public string BeginNodeLabel
            {
                get
                {
                    return Presentation.UiStrings.BeginNodeLabel;
                }
            }

            public string EndNodeLabel
            {
                get
                {
                    return Presentation.UiStrings.EndNodeLabel;
                }
            }

            public string AvailableNodeInteractionHint
            {
                get
                {
                    return Presentation.UiStrings.AvailableNodeInteractionHint;
                }
            }

            public string AvailableNodeLabel
            {
                get
                {
                    return Presentation.UiStrings.AvailableNodeLabel;
                }
            }

            public string AvailableNodeDragHint
            {
                get
                {
                    return Presentation.UiStrings.AvailableNodeDragHint;
                }
            }

            public float ApplicationTextScale
            {
                get
                {
                    return global::App.Editors.FontScaling.GetScaleFactor();
                }
            }

        }

        /// <summary>
        /// Carries the direction a hit-test listener asked for; it is raised again on every timer
        /// tick.
        /// </summary>
        public class ScrollRequestEventArgs : System.EventArgs
        {
            private int offset;

            public ScrollRequestEventArgs(int offset)
            {
                this.offset = offset;
            }

            public int GetOffset()
            {
                return offset;
            }
        }

        /// <summary>
        /// Filled in by hit-test listeners. The point is in screen coordinates; a result of 0 means
        /// no request, and any other value is both the scroll direction and the step.
        /// </summary>
        public class HitTestEventArgs : System.EventArgs
        {
            private int result;
            private System.Drawing.Point point;

            public HitTestEventArgs(System.Drawing.Point point)
            {
                this.point = point;
            }

            public System.Drawing.Point GetPoint()
            {
                return point;
            }

            public int GetResult()
            {
                return result;
            }

            public void SetResult(int value)
            {
                result = value;
            }
        }
    }
}

namespace App.ResourceLogs
{
    /// <summary>
    /// What a process view shows and edits: the process's connector grid, with the view's mouse,
    /// key and drag input (in content coordinates) turned into grid selections, step moves and
    /// new steps. Cells are found through the grid's row layout (the view that draws it).
    /// </summary>
    internal class ProcessSource
    {
        /// <summary>The mouse buttons the view reports; any button other than Left comes as Right.</summary>
        public enum MouseButton
        {
            Left,
            Right
        }

        private readonly App.Model2.ConnectorGrid grid;
        private readonly global::Commands.UndoManager undoManager;
        private readonly global::Commands.ProjectController project;
        private readonly global::App.Caching.StepSetPanel panel;
        /// <summary>
        /// The step under a left press that hit the grid; cleared on every press and release.
        /// </summary>
        private App.Tables.StepBase pressedStep;
        /// <summary>
        /// Set by the first move over a cell after such a press. Only then does release commit a
        /// move, so a plain click only selects.
        /// </summary>
        private bool movingStep;
        /// <summary>
        /// The palette step dragged in by OnDiagramDragBegin; cleared on drop or cancel.
        /// </summary>
        private App.Tables.Step2 draggedStep;

        public ProcessSource(App.Model2.ConnectorGrid grid, global::Commands.UndoManager undoManager, global::Commands.ProjectController project, global::App.Caching.StepSetPanel panel)
        {
            this.grid = grid;
            this.undoManager = undoManager;
            this.project = project;
            this.panel = panel;
        }

        public App.Model2.ConnectorGrid GetGrid()
        {
            return grid;
        }

        /// <summary>The cell at a content position; false when the grid has no layout yet.</summary>
        private bool TryGetCell(int x, int y, out Presentation.Link2 cell)
        {
            cell = default(Presentation.Link2);
            // The cursor is the view registered by FlowDiagramControl's constructor; it is null
            // before that and after the view is disposed.
            if (grid.Cursor() == null)
                return false;
            cell = grid.Cursor().RowColFromPosition(x, y);
            return true;
        }

        /// <summary>
        /// Selects what is under the pointer (shift extends the selection, control toggles it);
        /// a left press on a step may then move it. False when nothing was hit.
        /// </summary>
        public bool OnDiagramMouseDown(int x, int y, MouseButton button, bool ctrlDown, bool shiftDown)
        {
            // State from an earlier gesture is cleared first, even when the grid has no layout.
            pressedStep = null;
            movingStep = false;
            Presentation.Link2 cell;
            if (!TryGetCell(x, y, out cell))
                return false;
            App.Model2.GridCoord position = cell.GetPosition();
            // Route receives the cell together with its node and handle classification, plus the
            // shift and control state.
            bool hit = grid.Route(position.Row(), position.Column(), cell.GetStart(), cell.GetEnd(), shiftDown, ctrlDown);
            // Only a left press arms a step move; a right press still selects.
            if (hit && button == MouseButton.Left)
                pressedStep = grid.GetStepAt(position.Row(), position.Column());
            return hit;
        }

        /// <summary>While a pressed step is dragged, the grid previews it at the cell under the pointer.</summary>
        public void OnDiagramMouseMove(int x, int y, bool ctrlDown, bool shiftDown)
        {
            Presentation.Link2 cell;
            // Moves with no armed step, or before the grid has a layout, are ignored.
            if (pressedStep == null || !TryGetCell(x, y, out cell))
                return;
            movingStep = true;
            grid.MoveStepTo(pressedStep, cell.GetPosition(), App.Model2.ConnectorGrid.RouteMode.Preview);
        }

        /// <summary>Releasing a dragged step moves it to the cell under the pointer.</summary>
        public void OnDiagramMouseUp(int x, int y, bool ctrlDown, bool shiftDown)
        {
            Presentation.Link2 cell;
            if (movingStep && pressedStep != null && TryGetCell(x, y, out cell))
                grid.MoveStepTo(pressedStep, cell.GetPosition(), App.Model2.ConnectorGrid.RouteMode.Commit);
            pressedStep = null;
            movingStep = false;
        }

        public void OnDiagramMouseEnter()
        {
        }

        /// <summary>Leaving the view drops a preview still shown.</summary>
        public void OnDiagramMouseLeave()
        {
            // NotifyChanged fires only when RefreshRoute reports a change, so leaving without a
            // preview raises no grid event.
            if (grid.RefreshRoute(false))
                grid.NotifyChanged();
        }

        /// <summary>The delete key removes the selected steps, as the panel's remove command does.</summary>
        public void OnDiagramDeleteEvent()
        {
            // Does nothing when no panel was supplied.
            panel?.RemoveSelectedSteps();
        }

        /// <summary>
        /// The rename key: steps are renamed through the property grid (their name is a property
        /// there), so the view does nothing of its own here.
        /// </summary>
        public void OnDiagramRenameEvent()
        {
        }

        /// <summary>A step dragged in from the palette is previewed where it would be put.</summary>
        public void OnDiagramDragBegin(int x, int y, App.Tables.Step2 step)
        {
            draggedStep = step;
            // Previews right away at the entry point.
            OnDiagramDragUpdate(x, y);
        }

        public void OnDiagramDragUpdate(int x, int y)
        {
            Presentation.Link2 cell;
            if (draggedStep != null && TryGetCell(x, y, out cell))
                grid.StartRoute(draggedStep, cell.GetPosition(), App.Model2.ConnectorGrid.RouteMode.Preview);
        }

        public void OnDiagramDragCancel()
        {
            draggedStep = null;
            if (grid.RefreshRoute(false))
                grid.NotifyChanged();
        }

        /// <summary>Dropping a palette step puts a new step of it in the process at the cell under the pointer.</summary>
        public void OnDiagramDrop(int x, int y)
        {
            Presentation.Link2 cell;
            if (draggedStep != null && TryGetCell(x, y, out cell))
                grid.StartRoute(draggedStep, cell.GetPosition(), App.Model2.ConnectorGrid.RouteMode.Commit);
            // Cleared after the drop whether or not a cell was found.
            draggedStep = null;
        }

        /// <summary>The name of the step at a content position; null where there is none.</summary>
        public string GetStepId(int x, int y)
        {
            Presentation.Link2 cell;
            if (!TryGetCell(x, y, out cell))
                return null;
            App.Model2.GridCoord position = cell.GetPosition();
            // An empty cell yields null rather than an exception.
            return grid.GetStepAt(position.Row(), position.Column())?.InstanceName;
        }
    }
}

