/*
 * Shows resource schedules in a Gantt chart, paints several item types itself and hands drag and
 * move decisions to a presenter. BindPresenter must run before the view is used: it stores the
 * presenter, hooks the custom draw event and registers three fixed layouts. GetLayoutFor gives
 * each item a layout, either one of the fixed layouts or a cached one built from its colour,
 * frame, owner-draw flag and kind. OnTimeItemUserDraw picks a painter from the type of each item's
 * user reference, such as fill bars for capacity blocks and line graphs for value items. Move and
 * row-change queries and notifications from the GanttView base are passed to the presenter.
 */
namespace App.Experimentation
{
    using App.Elements2;
    using App.Grid.TimeEditors;
    using App.Interop;
    using App.ListViews;
    using Commands;
    using PlexityHide.GTP;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Timeline;
    using CommandManager = global::Commands.CommandManager;

    internal class ResourceGanttView : GanttView, IResourceGanttView, IGanttControl, IViewStateful
    {
        /// <summary>
        /// Null until BindPresenter runs; the move hooks and GetMoveHandler read it.
        /// </summary>
        private ResourceGanttBase presenter;
        /// <summary>
        /// Backs MoveNotificationsEnabled; GetLayoutFor also reads it when deciding whether kinds 3
        /// and 11 can be dragged.
        /// </summary>
        private bool moveNotificationsEnabled;
        /// <summary>
        /// The three fixed layouts below are built once in BindPresenter and compared by reference
        /// in GetLayoutFor, so items that use them skip the layout cache.
        /// </summary>
        private TimeItemLayout dayExceptionsLayout;
        private TimeItemLayout downtimesLayout;
        private TimeItemLayout timeIndexedTableLayout;
        private IContainer components;

        public ResourceGanttView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The base binding runs first, then the draw handler is attached and the three fixed
        /// layouts are added to the control. Each call adds the handler and the layouts again.
        /// </summary>
        public void BindPresenter(ResourceGanttBase presenter, CommandManager commandManager)
        {
            base.BindPresenter(presenter, commandManager);
            this.presenter = presenter;
            this.GanttControl.OnTimeItem_UserDraw += new TimeItemEvent(this.OnTimeItemUserDraw);
            this.dayExceptionsLayout = new TimeItemLayout();
            this.dayExceptionsLayout.Name = "Day Exceptions";
            this.dayExceptionsLayout.AllowChangeRow = false;
            this.dayExceptionsLayout.AllowMove = true;
            this.dayExceptionsLayout.AllowResizeEast = false;
            this.dayExceptionsLayout.AllowResizeWest = false;
            // Start and stop snap to whole days, so a dragged day exception stays aligned to a
            // day. The item can only move in time: it cannot be resized or moved to another row.
            this.dayExceptionsLayout.SnapStartTime = TimeSpan.FromDays(1.0);
            this.dayExceptionsLayout.SnapStopTime = TimeSpan.FromDays(1.0);
            this.dayExceptionsLayout.Color = Color.BurlyWood;
            this.dayExceptionsLayout.SelectHandles = Color.Black;
            this.dayExceptionsLayout.FrameColor = Color.Black;
            this.GanttControl.TimeItemLayouts.Add(this.dayExceptionsLayout);
            this.downtimesLayout = new TimeItemLayout();
            this.downtimesLayout.Name = "Downtimes & Other Exceptions";
            this.downtimesLayout.AllowChangeRow = false;
            this.downtimesLayout.AllowMove = true;
            this.downtimesLayout.AllowResizeEast = true;
            this.downtimesLayout.AllowResizeWest = true;
            // Downtimes snap to 15-minute steps and can be resized at either end.
            this.downtimesLayout.SnapStartTime = TimeSpan.FromMinutes(15.0);
            this.downtimesLayout.SnapStopTime = TimeSpan.FromMinutes(15.0);
            this.downtimesLayout.Color = Color.BurlyWood;
            this.downtimesLayout.SelectHandles = Color.SaddleBrown;
            this.downtimesLayout.FrameColor = Color.SaddleBrown;
            this.downtimesLayout.BrushKind = BrushKind.Hatch;
            this.downtimesLayout.HatchStyle = HatchStyle.BackwardDiagonal;
            this.GanttControl.TimeItemLayouts.Add(this.downtimesLayout);
            this.timeIndexedTableLayout = new TimeItemLayout();
            this.timeIndexedTableLayout.Name = "Time Indexed Table Property";
            this.timeIndexedTableLayout.AllowChangeRow = false;
            // Items with this layout cannot be moved or resized at all.
            this.timeIndexedTableLayout.AllowMove = false;
            this.timeIndexedTableLayout.AllowResizeEast = false;
            this.timeIndexedTableLayout.AllowResizeWest = false;
            this.timeIndexedTableLayout.Color = Color.WhiteSmoke;
            this.timeIndexedTableLayout.SelectHandles = Color.Black;
            this.timeIndexedTableLayout.FrameColor = Color.Gray;
            this.GanttControl.TimeItemLayouts.Add(this.timeIndexedTableLayout);
            // The search control is created only after the layouts are registered.
            base.CreateSearchControl();
        }

        public ResourceGanttBase GetMoveHandler()
        {
            return this.presenter;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool MoveNotificationsEnabled
        {
            get
            {
                return this.moveNotificationsEnabled;
            }
            set {
                this.moveNotificationsEnabled = value;
            }
        }

        /// <summary>
        /// Gives the base class the designer-settable MoveNotificationsEnabled flag as its value.
        /// </summary>
        protected override bool SendMoveNotifications
        {
            get
            {
                return this.MoveNotificationsEnabled;
            }
        }

        /// <summary>
        /// The "after others" notification goes to DispatchRangeAlternateCommand, while the "before
        /// others" notification below goes to DispatchRangeCommand.
        /// </summary>
        protected override void OnMovedItemAfterOthers(object item, IEnumerable<object> otherItems, TimeItem timeItem, DateTime start, DateTime end)
        {
            this.presenter.DispatchRangeAlternateCommand(item, otherItems, timeItem, start, end);
        }

        protected override void OnMovedItemBeforeOthers(object item, IEnumerable<object> otherItems, TimeItem timeItem, DateTime start, DateTime end)
        {
            this.presenter.DispatchRangeCommand(item, otherItems, timeItem, start, end);
        }

        /// <summary>
        /// Returns whatever the presenter's GetObjectColor returns for the item.
        /// </summary>
        protected override bool QueryCanMoveItemInSameRow(object item)
        {
            return this.presenter.GetObjectColor(item);
        }

        /// <summary>
        /// Returns the presenter's LinkObjects result for the item and the target row.
        /// </summary>
        protected override bool QueryCanMoveItemToNewRow(object item, object newRow)
        {
            return this.presenter.LinkObjects(item, newRow);
        }

        protected override void OnMovedItemToNewRow(object item, object newRow, object oldRow)
        {
            this.presenter.RelateObjects(item, newRow, oldRow);
        }

        protected override TimeItemLayout GetLayoutFor(TimeItem timeItem, Color color, Color frameColor, ItemState state, bool ownerDrawn, int itemKind)
        {
            // The fixed layouts from BindPresenter are returned unchanged, so their edit
            // permissions and snapping stay in force.
            if (((timeItem.TimeItemLayout == this.dayExceptionsLayout) || (timeItem.TimeItemLayout == this.downtimesLayout)) || (timeItem.TimeItemLayout == this.timeIndexedTableLayout))
            {
                return timeItem.TimeItemLayout;
            }
            // The state enters the cache key only through this resolved colour.
            Color itemColor = base.ResolveItemColor(color, state);
            TimeItemLayout layout = null;
            // The key uses the resolved colour, frame colour, owner-draw flag and kind.
            // MoveNotificationsEnabled is not part of the key, so a cached layout keeps the
            // permissions it had when it was built.
            Tuple<Color, Color, bool, int> key = new Tuple<Color, Color, bool, int>(itemColor, frameColor, ownerDrawn, itemKind);
            if (!this.TimeItemLayoutCache.TryGetValue(key, out layout))
            {
                // ExtraAddOnDraw is the opposite of ownerDrawn, and OnTimeItemUserDraw uses it to
                // decide whether to draw move handles.
                layout = new TimeItemLayout {
                    Color = itemColor,
                    FrameColor = frameColor,
                    ExtraAddOnDraw = !ownerDrawn
                };
                // Several kinds come in pairs that get the same settings: 0/9, 1/10, 3/11, 4/12,
                // 7/13 and 8/14. Kinds not matched here, such as 5 or 6, keep the default style.
                if ((itemKind == 0) || (itemKind == 9))
                {
                    layout.TimeItemStyle = TimeItemStyle.Frame;
                    layout.BrushKind = BrushKind.Solid;
                    layout.FrameColor = Color.Transparent;
                }
                else if ((itemKind == 1) || (itemKind == 10))
                {
                    layout.TimeItemStyle = TimeItemStyle.Frame;
                    // 0x19 is 25, so the bar is inset 25 units from both the top and the bottom of
                    // the row.
                    layout.TopInset = 0x19;
                    layout.BottomInset = 0x19;
                    layout.BrushKind = BrushKind.Solid;
                    layout.FrameColor = Color.Transparent;
                }
                else if (itemKind == 2)
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                }
                else if ((itemKind == 3) || (itemKind == 11))
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                    layout.TopInset = 6;
                    layout.SelectHandles = Color.Black;
                }
                else if ((itemKind == 4) || (itemKind == 12))
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                    layout.TopInset = 6;
                    layout.SelectHandles = Color.Black;
                }
                else if ((itemKind == 7) || (itemKind == 13))
                {
                    // A frame with a transparent fill, so only its outline shows.
                    layout.TimeItemStyle = TimeItemStyle.Frame;
                    layout.TopInset = 0x19;
                    layout.BottomInset = 0x19;
                    layout.Color = Color.Transparent;
                    layout.SelectHandles = Color.Black;
                }
                else if ((itemKind == 8) || (itemKind == 14))
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                    layout.TopInset = 0x19;
                    layout.BottomInset = 0x19;
                    layout.SelectHandles = Color.Black;
                }
                else if (itemKind == 15)
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                }
                else if (itemKind == 0x10)
                {
                    layout.TimeItemStyle = TimeItemStyle.Frame;
                    layout.TopInset = 0x19;
                    layout.BottomInset = 0x19;
                    layout.BrushKind = BrushKind.Hatch;
                    layout.HatchStyle = HatchStyle.Percent50;
                    layout.FrameColor = Color.Transparent;
                }
                else if (itemKind == 0x11)
                {
                    layout.TimeItemStyle = TimeItemStyle.Arrow;
                }
                // Inactive items get a light grey frame, which replaces the frame colour set
                // above.
                if (state == ItemState.Inactive)
                {
                    layout.FrameColor = Color.LightGray;
                }
                // Every cached layout starts with all drag, resize and link actions turned off.
                layout.AllowChangeRow = false;
                layout.AllowMove = false;
                layout.AllowResizeEast = false;
                layout.AllowResizeWest = false;
                layout.AllowLinkSelectionStart = false;
                layout.AllowLinkSelectionTarget = false;
                layout.AllowLinkReAssignStart = false;
                layout.AllowLinkReAssignTarget = false;
                // Only kinds 3 and 11 can be dragged, and only while move notifications are on.
                // They can then move in time and change rows.
                if (this.MoveNotificationsEnabled && ((itemKind == 3) || (itemKind == 11)))
                {
                    layout.AllowMove = true;
                    layout.AllowChangeRow = true;
                }
                // Cached for later items with the same key. Before this, TryGetValue found no
                // entry, so Add does not fail on a duplicate key.
                this.TimeItemLayoutCache.Add(key, layout);
            }
            return layout;
        }

        /// <summary>
        /// Each type check runs on its own, so an object that matches more than one type is painted
        /// by each matching painter in turn. Move handles are drawn last, on top of the painted
        /// content.
        /// </summary>
        private void OnTimeItemUserDraw(Gantt gantt, TimeItemEventArgs e)
        {
            UsageItem usageItem = e.TimeItem.UserReference as UsageItem;
            if (usageItem != null)
            {
                this.PaintStandardItem(gantt, e, usageItem);
            }
            CapacityBlock capacityBlock = e.TimeItem.UserReference as CapacityBlock;
            if (capacityBlock != null)
            {
                this.PaintCapacityItem(gantt, e, capacityBlock);
            }
            ValueItem valueItem = e.TimeItem.UserReference as ValueItem;
            if (valueItem != null)
            {
                this.PaintValueItem(gantt, e, valueItem);
            }
            TransporterUsageItem transporterUsage = e.TimeItem.UserReference as TransporterUsageItem;
            if (transporterUsage != null)
            {
                this.PaintRideItem(gantt, e, transporterUsage);
            }
            TaskItem taskItem = e.TimeItem.UserReference as TaskItem;
            if (taskItem != null)
            {
                this.PaintTaskStateItem(gantt, e, taskItem);
            }
            TimeRangeReport report = e.TimeItem.UserReference as TimeRangeReport;
            if (report != null)
            {
                this.PaintMilestoneItem(gantt, e, report);
            }
            if (e.TimeItem.TimeItemLayout.ExtraAddOnDraw)
            {
                base.DrawMoveHandles(e);
            }
        }

        /// <summary>
        /// Draws two bars from the bottom of the item's rectangle. A silver bar shows scheduled
        /// capacity and a translucent bar in the item colour shows utilized capacity, each as a
        /// share of max capacity.
        /// </summary>
        private void PaintCapacityItem(Gantt gantt, TimeItemEventArgs e, CapacityBlock capacityBlock)
        {
            ItemState state = ItemState.Active;
            Rectangle rectangle = e.Rect;
            e.G.SmoothingMode = SmoothingMode.HighQuality;
            double maxCapacity = capacityBlock.GetMaxCapacity();
            // Example: height 40, max 10, scheduled 5 gives fraction 0.5 and a 20-pixel bar
            // starting at Bottom-20. A max of 0 gives fraction 0 and a bar of zero height, so
            // there is no division by zero.
            double fraction = (maxCapacity == 0.0) ? 0.0 : (capacityBlock.GetUserReference().CapacityScheduled / maxCapacity);
            int scheduledHeight = (int)(rectangle.Height * fraction);
            // The width is widened by one pixel, so the fill reaches the right edge.
            e.G.FillRectangle(Brushes.Silver, rectangle.X, rectangle.Bottom - scheduledHeight, rectangle.Width + 1, scheduledHeight);
            Color itemColor = e.TimeItem.TimeItemLayout.Color;
            fraction = (maxCapacity == 0.0) ? 0.0 : (capacityBlock.GetUserReference().CapacityUtilized / maxCapacity);
            int utilizedHeight = (int)(rectangle.Height * fraction);
            // Alpha 0x60 (96 of 255) makes the utilized fill translucent, so the silver bar shows
            // through.
            using (Brush brush = new SolidBrush(Color.FromArgb(0x60, base.ResolveItemColor(itemColor, state))))
            {
                e.G.FillRectangle(brush, rectangle.X, rectangle.Bottom - utilizedHeight, rectangle.Width + 1, utilizedHeight);
            }
            using (Pen pen = new Pen(itemColor))
            {
                e.G.DrawLine(pen, rectangle.X, rectangle.Bottom - utilizedHeight, rectangle.Right, rectangle.Bottom - utilizedHeight);
                // When the record value is present (not NaN), a vertical line at the left edge
                // joins the record's height to the utilized height.
                if (!double.IsNaN(capacityBlock.GetRecord()))
                {
                    double recordFraction = (maxCapacity == 0.0) ? 0.0 : (capacityBlock.GetRecord() / maxCapacity);
                    int recordHeight = (int)(rectangle.Height * recordFraction);
                    e.G.DrawLine(pen, rectangle.X, rectangle.Bottom - recordHeight, rectangle.X, rectangle.Bottom - utilizedHeight);
                }
            }
        }

        /// <summary>
        /// True only when one value is positive and the other negative. For (3,-2) the signs sum to
        /// 0, so it is true. (0,0) is excluded by the second condition, and (0,5) or (0,-5) give a
        /// sign sum other than 0, so touching zero is not a crossing.
        /// </summary>
        private static bool CrossesZero(double first, double second)
        {
            return (((Math.Sign(first) + Math.Sign(second)) == 0) && ((first != 0.0) || (second != 0.0)));
        }

        /// <summary>
        /// Draws the item as a line from its start value to its end value, scaled between the
        /// values held in minimum and maximum. Negative segments are drawn in red. Items whose end
        /// time is DateTime.MaxValue, and ranges that are zero, negative or NaN, draw nothing.
        /// </summary>
        private void PaintValueItem(Gantt gantt, TimeItemEventArgs e, ValueItem valueItem)
        {
            if (valueItem.EndTime != DateTime.MaxValue)
            {
                double minimum = valueItem.GetUserReference().C();
                double maximum = valueItem.GetUserReference().c();
                double range = maximum - minimum;
                if ((range > 0.0) && !double.IsNaN(range))
                {
                    Rectangle rectangle = e.Rect;
                    e.G.SmoothingMode = SmoothingMode.HighQuality;
                    using (Pen pen = new Pen(e.TimeItem.TimeItemLayout.Color))
                    {
                        int zeroY;
                        // A dashed zero line is drawn only when the range spans zero. Example:
                        // minimum -10, maximum 30, height 80 gives zeroFraction 0.25 and zeroY 20.
                        // Otherwise zeroY is 0, the bottom edge.
                        if ((minimum < 0.0) && (maximum > 0.0))
                        {
                            double zeroFraction = (0.0 - minimum) / range;
                            zeroY = (int)(rectangle.Height * zeroFraction);
                            using (Pen zeroPen = new Pen(Color.Silver))
                            {
                                zeroPen.DashStyle = DashStyle.Dash;
                                e.G.DrawLine(zeroPen, rectangle.X, rectangle.Bottom - zeroY, rectangle.Right, rectangle.Bottom - zeroY);
                            }
                        }
                        else
                        {
                            zeroY = 0;
                        }
                        double startValue = valueItem.GetRecord().Value;
                        double fraction = (startValue - minimum) / range;
                        double startY = rectangle.Height * fraction;
                        // The end value extrapolates the record linearly over the item's length.
                        // Example: value 5, rate 2 per hour, 3 hours gives 11.
                        double endValue = valueItem.GetRecord().Value + (valueItem.GetRecord().Rate * (valueItem.EndTime - valueItem.StartTime).TotalHours);
                        fraction = (endValue - minimum) / range;
                        double endY = rectangle.Height * fraction;
                        // Nothing is drawn when both ends are positive infinity.
                        if ((startValue == double.PositiveInfinity) && (endValue == double.PositiveInfinity))
                        {
                            return;
                        }
                        if (CrossesZero(startValue, endValue))
                        {
                            // Finds where the line meets zeroY along the width, so the two halves
                            // can be coloured by sign. Example: minimum -10, maximum 30, height
                            // 80, start 10 (startY 40), end -6 (endY 8), zeroY 20 gives
                            // (20-40)/(8-40) = 0.625, so crossX is 62 on a width of 100.
                            double crossFraction = (zeroY - startY) / (endY - startY);
                            int crossX = (int)(rectangle.Width * crossFraction);
                            e.G.DrawLine((startValue >= 0.0) ? pen : Pens.Red, rectangle.X, rectangle.Bottom - ((int)startY), rectangle.X + crossX, rectangle.Bottom - zeroY);
                            e.G.DrawLine((endValue >= 0.0) ? pen : Pens.Red, rectangle.X + crossX, rectangle.Bottom - zeroY, rectangle.Right, rectangle.Bottom - ((int)endY));
                        }
                        else
                        {
                            e.G.DrawLine((startValue >= 0.0) ? pen : Pens.Red, rectangle.X, rectangle.Bottom - ((int)startY), rectangle.Right, rectangle.Bottom - ((int)endY));
                        }
                        // For a flat segment (rate 0) with an offset value, a vertical step at the
                        // left edge joins the offset's height to the start height. It is split at
                        // the zero line when the two values have opposite signs.
                        if ((valueItem.GetRecord().Rate == 0.0) && !double.IsNaN(valueItem.GetOffset()))
                        {
                            double previousValue = valueItem.GetOffset();
                            fraction = (previousValue - minimum) / range;
                            int previousY = (int)(rectangle.Height * fraction);
                            if (CrossesZero(previousValue, startValue))
                            {
                                e.G.DrawLine((previousValue >= 0.0) ? pen : Pens.Red, rectangle.X, rectangle.Bottom - previousY, rectangle.X, rectangle.Bottom - zeroY);
                                e.G.DrawLine((startValue >= 0.0) ? pen : Pens.Red, rectangle.X, rectangle.Bottom - zeroY, rectangle.X, rectangle.Bottom - ((int)startY));
                            }
                            else
                            {
                                e.G.DrawLine((previousValue >= 0.0) ? pen : Pens.Red, rectangle.X, rectangle.Bottom - previousY, rectangle.X, rectangle.Bottom - ((int)startY));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer component container, then lets the base class dispose the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup for the date scaler, grid and tooltip. The HotkeyPrefix of None makes
        /// '&amp;' in tooltip text show as a plain character. Layout is suspended while the
        /// properties are set and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResourceGanttView));
            this.SuspendLayout();
            this.GanttControl.DateScalerProperties.ContextMenuStrip = null;
            this.GanttControl.DateScalerProperties.FiscalYearStartMonth = 1;
            this.GanttControl.DateScalerProperties.FishEyeColor = Color.AliceBlue;
            this.GanttControl.DateScalerProperties.FishEyeenabled = false;
            this.GanttControl.DateScalerProperties.FishEyeMagnification = FishEyeMagnification.Medium;
            this.GanttControl.DateScalerProperties.LowerBound = new DateTime(0x3e8, 1, 1, 0, 0, 0, 0);
            this.GanttControl.DateScalerProperties.MarkerTextColor = Color.Black;
            this.GanttControl.DateScalerProperties.ResizeType = ResizingType.FitToBounds;
            this.GanttControl.DateScalerProperties.ScaleMarkerColor = Color.Black;
            this.GanttControl.DateScalerProperties.ShowWeekNumbers = false;
            this.GanttControl.DateScalerProperties.SpanTextColor = Color.SlateGray;
            this.GanttControl.DateScalerProperties.StartOfWeek = DayOfWeek.Sunday;
            this.GanttControl.DateScalerProperties.StartTime = new DateTime(0x7d7, 2, 5, 4, 40, 0x21, 0x305);
            this.GanttControl.DateScalerProperties.StopTime = new DateTime(0x7d7, 2, 0x19, 7, 13, 0x2c, 0x35e);
            this.GanttControl.DateScalerProperties.UpperBound = new DateTime(0x1f40, 1, 1, 0, 0, 0, 0);
            this.GanttControl.DateScalerProperties.UseDayNumbersNotWeeks = true;
            this.GanttControl.GridProperties.AutoCreateColumnsFromDataset = true;
            this.GanttControl.GridProperties.BackColor = SystemColors.Control;
            this.GanttControl.GridProperties.BorderStyle = BorderStyle.Fixed3D;
            this.GanttControl.GridProperties.BottomColor = Color.White;
            this.GanttControl.GridProperties.ContextMenuStrip = null;
            this.GanttControl.GridProperties.DrawPyjamas = true;
            this.GanttControl.GridProperties.HasHeader = true;
            this.GanttControl.GridProperties.ImageList = null;
            this.GanttControl.GridProperties.PyjamasColor = SystemColors.ControlLight;
            this.GanttControl.GridProperties.PyjamasGradientColor = SystemColors.ControlLightLight;
            this.GanttControl.GridProperties.RootNodes_DataMember = null;
            this.GanttControl.GridProperties.RootNodes_DataSource = null;
            this.ToolTipController.Appearance.Options.UseTextOptions = true;
            this.ToolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Name = "ResourceGanttView";
            base.Controls.SetChildIndex(this.GanttControl, 0);
            this.ResumeLayout(false);
        }
    }
}
