/*
 * Draws a read-only Gantt chart for one owner on top of the inherited GanttView. Attach binds the
 * view to its owning GanttViewBase, hooks the chart's user-draw event and creates the font used
 * for bar labels. The two GetLayoutFor overrides build and cache bar and cell layouts from their
 * inputs, setting style and insets per item type and turning off moving, resizing, row changes and
 * linking. The user-draw handler picks a painting helper by the type of each bar's user reference.
 * Attach must run before bars are painted, because the label text comes from the owning view it
 * stores; Dispose releases the font.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using PlexityHide.GTP;
using System.Windows.Forms;
using App.Drawing;
using App.Grid.TimeEditors;
using App.Interop;
using App.ListViews;
using Commands;
using Timeline;

namespace App.Experimentation;

/// <summary>Gantt chart for a single owner</summary>
internal class OwnerGanttView : GanttView, IGanttRenderer, IGanttControl, IViewStateful
{
    /// <summary>
    /// Set only by Attach; drawGanttBarUserId reads label text through it, so Attach must come
    /// before painting.
    /// </summary>
    private GanttViewBase context;
    /// <summary>
    /// Created in Attach and used only for risk-item labels; Dispose frees it and sets it to null.
    /// </summary>
    private Font dependencyFont;
    private System.ComponentModel.IContainer components;

    /// <summary>Initializes a new instance of the OwnerGanttView class.</summary>
    public OwnerGanttView() => this.InitializeComponent();

    /// <summary>Binds the view to the gantt view that owns it.</summary>
    /// <param name="view">The owning gantt view.</param>
    /// <param name="commandManager">The command manager.</param>
    public void Attach(GanttViewBase view, CommandManager commandManager)
    {
        base.BindPresenter(view, commandManager);
        this.context = view;
        // Each call adds another subscription, so calling Attach twice makes each bar go through
        // the handler twice.
        this.GanttControl.OnTimeItem_UserDraw += new TimeItemEvent(this.GanttControlOnTimeItemUserDraw);
        this.dependencyFont = new Font("Microsoft Sans Serif", 7F);
        this.CreateSearchControl();
    }

    /// <summary>Gets the view data root for this view.</summary>
    public GanttViewBase GetOwner() => this.context;

    /// <summary>Gets the layout for a specific time item based on the refrenence data</summary>
    /// <param name="bar">Time item being drawn</param>
    /// <param name="barColor">Color of the bar to paint</param>
    /// <param name="frameColor">Color of the frame around the bar</param>
    /// <param name="mapIdToColor">Tells which color to use for the named objects</param>
    /// <param name="hasOpenEnd">true if there is arrow at end of bar</param>
    /// <param name="itemType">Type of the item.</param>
    /// <returns>The tim e item layout</returns>
    protected override TimeItemLayout GetLayoutFor(
      TimeItem bar,
      Color barColor,
      Color frameColor,
      GanttView.ItemState mapIdToColor,
      bool hasOpenEnd,
      int itemType)
    {
        // The key uses the resolved color rather than the raw bar color, so the cache is looked up
        // by the color actually painted.
        Color color = this.ResolveItemColor(barColor, mapIdToColor);
        Tuple<Color, Color, bool, int> key = new Tuple<Color, Color, bool, int>(color, frameColor, hasOpenEnd, itemType);
        TimeItemLayout layoutFor;
        // A cached layout is one instance shared by every bar with the same key, so a change made
        // to one bar's layout shows on all of them.
        if (!this.TimeItemLayoutCache.TryGetValue(key, out layoutFor))
        {
            layoutFor = new TimeItemLayout();
            layoutFor.Color = color;
            layoutFor.FrameColor = frameColor;
            // The user-draw handler reads this flag to decide whether to draw move handles, so
            // bars with an open end get none.
            layoutFor.ExtraAddOnDraw = !hasOpenEnd;
            // Item types 3, 5, 6, 7, 8 and 17 get their own style and insets; every other type
            // keeps the default style. For example, type 7 draws only a frame, with a transparent
            // fill and 25-pixel insets at the top and bottom.
            if (itemType == 3)
            {
                layoutFor.TimeItemStyle = TimeItemStyle.Custom;
                layoutFor.TopInset = 6;
                layoutFor.SelectHandles = Color.Black;
            }
            else if (itemType == 5)
            {
                // failed state
                layoutFor.TimeItemStyle = TimeItemStyle.Custom;
                layoutFor.TopInset = 49;
                layoutFor.BottomInset = 49;
            }
            else if (itemType == 6)
            {
                layoutFor.TimeItemStyle = TimeItemStyle.Custom;
            }
            else if (itemType == 7)
            {
                layoutFor.TimeItemStyle = TimeItemStyle.DrawFrame;
                layoutFor.TopInset = 25;
                layoutFor.BottomInset = 25;
                layoutFor.Color = Color.Transparent;
                layoutFor.SelectHandles = Color.Black;
            }
            else if (itemType == 8)
            {
                layoutFor.TimeItemStyle = TimeItemStyle.Custom;
                layoutFor.TopInset = 25;
                layoutFor.BottomInset = 25;
                layoutFor.SelectHandles = Color.Black;
            }
            else if (itemType == 17)
                layoutFor.TimeItemStyle = TimeItemStyle.Custom;
            // Inactive items get a light gray frame in place of the one that was passed in.
            if (mapIdToColor == GanttView.ItemState.Inactive)
                layoutFor.FrameColor = Color.LightGray;
            // Every bar is view only: drags, resizes, row changes and link gestures are all
            // switched off, whatever its type.
            layoutFor.AllowChangeRow = false;
            layoutFor.AllowMove = false;
            layoutFor.AllowResizeEast = false;
            layoutFor.AllowResizeWest = false;
            layoutFor.AllowLinkSelectionStart = false;
            layoutFor.AllowLinkSelectionTarget = false;
            layoutFor.AllowLinkReAssignStart = false;
            layoutFor.AllowLinkReAssignTarget = false;
            this.TimeItemLayoutCache.Add(key, layoutFor);
        }
        return layoutFor;
    }

    /// <summary>Gets the layout for a specific cell based ont eth referencce object</summary>
    /// <param name="ngVisData"></param>
    /// <param name="paintColor"></param>
    /// <param name="dataGridFont"></param>
    /// <returns>The specified <see cref="T:PlexityHide.GTP.CellLayout" /></returns>
    protected override CellLayout GetLayoutFor(Cell ngVisData, Color paintColor, Font dataGridFont)
    {
        CellLayout layoutFor;
        // Cells are cached by paint color alone, so the font passed on the first call for a color
        // stays in use for that color.
        if (!this.CellLayoutCache.TryGetValue(paintColor, out layoutFor))
        {
            layoutFor = new CellLayout();
            layoutFor.BackgroundColor = paintColor;
            layoutFor.BackgroundUse = true;
            layoutFor.Font = dataGridFont;
            this.CellLayoutCache.Add(paintColor, layoutFor);
        }
        return layoutFor;
    }

    /// <summary>
    /// Each type test is a separate if rather than an else-if, so a reference matching several
    /// types is painted by each matching helper. Move handles come last, on top of the item.
    /// </summary>
    private void GanttControlOnTimeItemUserDraw(Gantt chart, TimeItemEventArgs e)
    {
        UsageItem userReference1 = e.TimeItem.UserReference as UsageItem;
        if (userReference1 != null)
            this.PaintStandardItem(chart, e, userReference1);
        RiskItem userReference2 = e.TimeItem.UserReference as RiskItem;
        if (userReference2 != null)
            this.drawGanttBarUserId(chart, e, userReference2);
        TransporterUsageItem userReference3 = e.TimeItem.UserReference as TransporterUsageItem;
        if (userReference3 != null)
            this.PaintRideItem(chart, e, userReference3);
        TaskItem userReference4 = e.TimeItem.UserReference as TaskItem;
        if (userReference4 != null)
            this.PaintTaskStateItem(chart, e, userReference4);
        TimeRangeReport userReference5 = e.TimeItem.UserReference as TimeRangeReport;
        if (userReference5 != null)
            this.PaintMilestoneItem(chart, e, userReference5);
        if (!e.TimeItem.TimeItemLayout.ExtraAddOnDraw)
            return;
        this.DrawMoveHandles(e);
    }

    private void drawGanttBarUserId(
      Gantt chart,
      TimeItemEventArgs e,
      RiskItem ngVisBarData)
    {
        // Fixed at Active, so the polygon fill uses the Active color and the outline is always
        // black.
        GanttView.ItemState mapping = GanttView.ItemState.Active;
        // Center of the bar; for example, a rect with left 100, width 40, top 10 and height 20
        // gives (120, 20).
        Point point = new Point(e.Rect.Left + e.Rect.Width / 2, e.Rect.Top + e.Rect.Height / 2);
        // All and Middle draw a single horizontal line across the whole bar through its center, in
        // the layout color made fully opaque.
        if (ngVisBarData.GetRecord() == ResultRiskLevel.All || ngVisBarData.GetRecord() == ResultRiskLevel.Middle)
        {
            using (Pen pen = new Pen(Color.FromArgb(byte.MaxValue, (int)e.TimeItem.TimeItemLayout.Color.R, (int)e.TimeItem.TimeItemLayout.Color.G, (int)e.TimeItem.TimeItemLayout.Color.B)))
                e.G.DrawLine(pen, new Point(e.Rect.Left, point.Y), new Point(e.Rect.Right, point.Y));
        }
        else
        {
            // None draws a downward-pointing shield, 8 wide and 16 tall, around the center. Lower
            // draws a left-pointing arrow whose tip is at the center; with center (120, 20) it
            // gives (128,14), (140,14), (140,26), (128,26) and (120,20). Upper is the same arrow
            // mirrored to the left.
            Point[] points = new Point[5];
            switch (ngVisBarData.GetRecord())
            {
                case ResultRiskLevel.None:
                    points[0] = new Point(point.X - 4, point.Y - 8);
                    points[1] = new Point(point.X + 4, point.Y - 8);
                    points[2] = new Point(point.X + 4, point.Y + 4);
                    points[3] = new Point(point.X, point.Y + 8);
                    points[4] = new Point(point.X - 4, point.Y + 4);
                    break;
                case ResultRiskLevel.Lower:
                    points[0] = new Point(point.X + 8, point.Y - 6);
                    points[1] = new Point(point.X + 20, point.Y - 6);
                    points[2] = new Point(point.X + 20, point.Y + 6);
                    points[3] = new Point(point.X + 8, point.Y + 6);
                    points[4] = new Point(point.X, point.Y);
                    break;
                case ResultRiskLevel.Upper:
                    points[0] = new Point(point.X - 8, point.Y - 6);
                    points[1] = new Point(point.X - 20, point.Y - 6);
                    points[2] = new Point(point.X - 20, point.Y + 6);
                    points[3] = new Point(point.X - 8, point.Y + 6);
                    points[4] = new Point(point.X, point.Y);
                    break;
            }
            e.G.SmoothingMode = SmoothingMode.HighQuality;
            using (Brush brush = (Brush)new SolidBrush(this.ResolveItemColor(e.TimeItem.TimeItemLayout.Color, mapping)))
                e.G.FillPolygon(brush, points);
            e.G.DrawPolygon(mapping == GanttView.ItemState.Active ? Pens.Black : Pens.LightGray, points);
        }
        // The label comes from the owning view; empty or whitespace text ends drawing after the
        // marker.
        string text = this.context.GetObjectText((object)e.TimeItem.UserReference);
        if (string.IsNullOrWhiteSpace(text))
            return;
        StringFormat format = new StringFormat();
        format.LineAlignment = StringAlignment.Center;
        // None centers the text 2 pixels above the center. Upper right-aligns it 4 pixels left of
        // the center, and Lower left-aligns it 4 pixels right of it. All and Middle keep the
        // default near alignment, starting at the bar's center.
        switch (ngVisBarData.GetRecord())
        {
            case ResultRiskLevel.None:
                format.Alignment = StringAlignment.Center;
                point.Y -= 2;
                break;
            case ResultRiskLevel.Upper:
                format.Alignment = StringAlignment.Far;
                point.X -= 4;
                break;
            case ResultRiskLevel.Lower:
                format.Alignment = StringAlignment.Near;
                point.X += 4;
                break;
        }
        e.G.DrawString(text, this.dependencyFont, Brushes.Black, (float)point.X, (float)point.Y, format);
    }

    /// <summary>Dispose of any unmanaged resources</summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        // Managed objects are released only on an explicit dispose. The font is set to null so a
        // second Dispose call skips it.
        if (disposing)
        {
            if (this.components != null)
                this.components.Dispose();
            if (this.dependencyFont != null)
            {
                this.dependencyFont.Dispose();
                this.dependencyFont = (Font)null;
            }
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Sets up the inherited chart's date scale, grid appearance and tooltip text options. The
    /// constructor runs this, so it happens before Attach binds any data.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(OwnerGanttView));
        this.SuspendLayout();
        this.GanttControl.DateScalerProperties.ContextMenuStrip = (ContextMenuStrip)null;
        this.GanttControl.DateScalerProperties.FiscalYearStartMonth = 1;
        this.GanttControl.DateScalerProperties.FishEyeColor = Color.AliceBlue;
        this.GanttControl.DateScalerProperties.FishEyeenabled = false;
        this.GanttControl.DateScalerProperties.FishEyeMagnification = FishEyeMagnification.Huge;
        this.GanttControl.DateScalerProperties.LowerBound = new DateTime(1000, 1, 1, 0, 0, 0, 0);
        this.GanttControl.DateScalerProperties.MarkerTextColor = Color.Black;
        this.GanttControl.DateScalerProperties.ResizeType = ResizingType.None;
        this.GanttControl.DateScalerProperties.ScaleMarkerColor = Color.Black;
        this.GanttControl.DateScalerProperties.ShowWeekNumbers = false;
        this.GanttControl.DateScalerProperties.SpanTextColor = Color.SlateGray;
        this.GanttControl.DateScalerProperties.StartOfWeek = DayOfWeek.Sunday;
        this.GanttControl.DateScalerProperties.StartTime = new DateTime(2007, 2, 5, 4, 40, 33, 773);
        this.GanttControl.DateScalerProperties.StopTime = new DateTime(2007, 2, 25, 7, 13, 44, 862);
        this.GanttControl.DateScalerProperties.UpperBound = new DateTime(8000, 1, 1, 0, 0, 0, 0);
        this.GanttControl.DateScalerProperties.UseDayNumbersNotWeeks = true;
        this.GanttControl.GridProperties.AutoCreateColumnsFromDataset = true;
        this.GanttControl.GridProperties.BackColor = SystemColors.Control;
        this.GanttControl.GridProperties.BorderStyle = BorderStyle.Fixed3D;
        this.GanttControl.GridProperties.BottomColor = Color.White;
        this.GanttControl.GridProperties.ContextMenuStrip = (ContextMenuStrip)null;
        this.GanttControl.GridProperties.DrawPyjamas = true;
        this.GanttControl.GridProperties.HasHeader = true;
        this.GanttControl.GridProperties.ImageList = (ImageList)null;
        this.GanttControl.GridProperties.PyjamasColor = SystemColors.ControlLight;
        this.GanttControl.GridProperties.PyjamasGradientColor = SystemColors.ControlLightLight;
        this.GanttControl.GridProperties.RootNodes_DataMember = (string)null;
        this.GanttControl.GridProperties.RootNodes_DataSource = (object)null;
        this.ToolTipController.Appearance.Options.UseTextOptions = true;
        this.ToolTipController.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
        resources.ApplyResources((object)this, "$this");
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Name = "OwnerGanttView";
        this.Controls.SetChildIndex((Control)this.GanttControl, 0);
        this.ResumeLayout(false);
    }

    #endregion
}
