// Stand-in for DevExpress XtraDiagram: DiagramControl, which draws its items (containers with headers, shapes with
// text, images) and the connectors between them, zoomed to fit or at a set zoom and panned with the mouse, and
// raises the item events that containers use to lay out their items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Diagram.Core;
using DevExpress.Utils;

namespace DevExpress.XtraDiagram
{
    public class DiagramItemBoundsChangedEventArgs : EventArgs
    {
        public DiagramItemBoundsChangedEventArgs(DiagramItem item, DiagramItem oldParent, DiagramItem newParent, int oldIndex, int newIndex, SizeF oldSize, SizeF newSize)
        {
            Item = item;
            OldParent = oldParent;
            NewParent = newParent;
            OldIndex = oldIndex;
            NewIndex = newIndex;
            OldSize = oldSize;
            NewSize = newSize;
        }

        public DiagramItem Item { get; }
        public DiagramItem OldParent { get; }
        public DiagramItem NewParent { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }
        public SizeF OldSize { get; }
        public SizeF NewSize { get; }
    }

    public delegate void DiagramItemBoundsChangedEventHandler(object sender, DiagramItemBoundsChangedEventArgs e);

    public class DiagramItemsResizingEventArgs : EventArgs
    {
        public DiagramItemsResizingEventArgs(IList<ResizingItem> items)
        {
            Items = items;
        }

        public IList<ResizingItem> Items { get; }
    }

    public delegate void DiagramItemsResizingEventHandler(object sender, DiagramItemsResizingEventArgs e);

    public class CustomDrawItemEventArgs : EventArgs
    {
        public CustomDrawItemEventArgs(DiagramItem item, Graphics graphics, SizeF size)
        {
            Item = item;
            Graphics = graphics;
            Size = size;
        }

        public DiagramItem Item { get; }
        public Graphics Graphics { get; }
        public SizeF Size { get; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawItemEventHandler(object sender, CustomDrawItemEventArgs e);

    public class DiagramOptionsBehavior
    {
        public DiagramTool PointerTool { get; } = new DiagramTool("Pointer");
        public DiagramTool PanTool { get; } = new DiagramTool("Pan");
        public DiagramTool ActiveTool { get; set; }
        public DevExpress.Diagram.Core.SelectionMode SelectionMode { get; set; } = DevExpress.Diagram.Core.SelectionMode.Extended;
        public StencilCollection SelectedStencils { get; set; } = new StencilCollection();
    }

    public class DiagramOptionsView
    {
        internal Action Changed;
        private float zoomFactor = 1f;

        public float ZoomFactor
        {
            get => zoomFactor;
            set
            {
                zoomFactor = Math.Max(0.05f, Math.Min(value, 20f));
                Changed?.Invoke();
            }
        }

        public System.Drawing.Printing.PaperKind PaperKind { get; set; }
        public bool ShowGrid { get; set; } = true;
        public bool ShowPageBreaks { get; set; } = true;
        public bool ShowPanAndZoomPanel { get; set; }
        public bool ShowRulers { get; set; } = true;
        public CanvasSizeMode CanvasSizeMode { get; set; }
    }

    public class DiagramOptionsProtection
    {
        public bool IsReadOnly { get; set; }
    }

    public class DiagramControl : Control, ISupportInitialize
    {
        private PointF scroll;
        private Point? panFrom;

        public DiagramControl()
        {
            Items = new DiagramItemCollection(this, null);
            OptionsView.Changed = Invalidate;
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
        }

        public event CustomDrawItemEventHandler CustomDrawItem;
        public event DiagramItemBoundsChangedEventHandler ItemBoundsChanged;
        public event DiagramItemsResizingEventHandler ItemsResizing;

        public DiagramItemCollection Items { get; }
        public DiagramOptionsBehavior OptionsBehavior { get; } = new DiagramOptionsBehavior();
        public DiagramOptionsView OptionsView { get; } = new DiagramOptionsView();
        public DiagramOptionsProtection OptionsProtection { get; } = new DiagramOptionsProtection();
        public Docking.PanAndZoomDockPanel PanAndZoom
        {
            get => panAndZoom;
            set
            {
                panAndZoom = value;
                if (value != null)
                    value.Diagram = this;
            }
        }

        private Docking.PanAndZoomDockPanel panAndZoom;
        public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { get; set; }

        public void BeginInit() { }

        public void EndInit() => Invalidate();

        public void BeginUpdate() => SuspendLayout();

        public void EndUpdate()
        {
            ResumeLayout();
            Invalidate();
        }

        /// <summary>Zooms so that all items fit the control.</summary>
        public void FitToDrawing()
        {
            var bounds = DrawingBounds();
            if (bounds.IsEmpty || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return;
            var zoom = Math.Min((ClientSize.Width - 20) / bounds.Width, (ClientSize.Height - 20) / bounds.Height);
            OptionsView.ZoomFactor = Math.Min(zoom, 1f);
            scroll = new PointF(bounds.Left - 10 / OptionsView.ZoomFactor, bounds.Top - 10 / OptionsView.ZoomFactor);
            Invalidate();
        }

        public void FitToPage() => FitToDrawing();

        public void ClearSelection() { }

        internal void RaiseItemBoundsChanged(DiagramItem item, SizeF oldSize) => RaiseItemBoundsChanged(item, item.ParentItem, item.ParentItem, item.Index, item.Index, oldSize, item.Size);

        internal void RaiseItemBoundsChanged(DiagramItem item, DiagramItem oldParent, DiagramItem newParent, int oldIndex, int newIndex, SizeF oldSize, SizeF newSize)
        {
            ItemBoundsChanged?.Invoke(this, new DiagramItemBoundsChangedEventArgs(item, oldParent, newParent, oldIndex, newIndex, oldSize, newSize));
            Invalidate();
        }

        /// <summary>Asks the handlers about a resize of items (they may change the new sizes), then applies it.</summary>
        public void ResizeItems(IList<ResizingItem> items)
        {
            ItemsResizing?.Invoke(this, new DiagramItemsResizingEventArgs(items));
            foreach (var resizing in items)
                if (resizing.Item is DiagramItem item)
                    item.Size = resizing.NewSize;
        }

        /// <summary>An item's bounds in diagram coordinates.</summary>
        internal RectangleF AbsoluteBounds(DiagramItem item)
        {
            var origin = new PointF(item.X, item.Y);
            for (var parent = item.ParentItem as DiagramContainer; parent != null; parent = parent.ParentItem as DiagramContainer)
            {
                var content = parent.ContentOrigin;
                origin = new PointF(origin.X + parent.X + content.X, origin.Y + parent.Y + content.Y);
            }
            return new RectangleF(origin, item.Size);
        }

        private RectangleF DrawingBounds()
        {
            var all = Items.Where(item => !(item is DiagramConnector)).Select(AbsoluteBounds).ToList();
            if (all.Count == 0)
                return RectangleF.Empty;
            return all.Aggregate(RectangleF.Union);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var zoom = OptionsView.ZoomFactor;
            graphics.ScaleTransform(zoom, zoom);
            graphics.TranslateTransform(-scroll.X, -scroll.Y);
            foreach (var item in Items)
                if (!(item is DiagramConnector))
                    DrawItem(graphics, item);
            foreach (var connector in Items.OfType<DiagramConnector>())
                DrawConnector(graphics, connector);
        }

        private void DrawItem(Graphics graphics, DiagramItem item)
        {
            var bounds = AbsoluteBounds(item);
            var state = graphics.Save();
            graphics.TranslateTransform(bounds.X, bounds.Y);
            var args = new CustomDrawItemEventArgs(item, graphics, item.Size);
            CustomDrawItem?.Invoke(this, args);
            graphics.Restore(state);
            if (!args.Handled)
                DrawItemDefault(graphics, item, bounds);
            if (item is DiagramContainer container && !container.IsCollapsed)
                foreach (var child in container.Items)
                    DrawItem(graphics, child);
        }

        private static void DrawItemDefault(Graphics graphics, DiagramItem item, RectangleF bounds)
        {
            var appearance = item.Appearance;
            var back = appearance.Options.UseBackColor ? appearance.BackColor : item is DiagramContainer ? SystemColors.Window : Color.Transparent;
            if (back.A > 0)
                using (var brush = new SolidBrush(back))
                    graphics.FillRectangle(brush, bounds);
            if (appearance.BorderSize > 0)
                using (var pen = new Pen(appearance.Options.UseBorderColor ? appearance.BorderColor : SystemColors.ControlDark, appearance.BorderSize))
                    graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            var foreColor = appearance.Options.UseForeColor ? appearance.ForeColor : SystemColors.ControlText;
            string text = null;
            var textBounds = bounds;
            if (item is DiagramContainer container && container.ShowHeader)
            {
                text = container.Header;
                textBounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, DiagramContainer.HeaderHeight);
                using (var brush = new SolidBrush(SystemColors.ControlLight))
                    graphics.FillRectangle(brush, textBounds);
            }
            else if (item is DiagramShape shape)
                text = shape.Content;
            else if (item is DiagramImage image && image.Image != null)
                graphics.DrawImage(image.Image, bounds);
            if (!string.IsNullOrEmpty(text))
                using (var brush = new SolidBrush(foreColor))
                using (var format = appearance.TextOptions.GetStringFormat())
                {
                    format.LineAlignment = StringAlignment.Center;
                    graphics.DrawString(text, appearance.GetFont(), brush, textBounds, format);
                }
        }

        private void DrawConnector(Graphics graphics, DiagramConnector connector)
        {
            if (connector.BeginItem == null || connector.EndItem == null)
                return;
            var begin = AbsoluteBounds(connector.BeginItem);
            var end = AbsoluteBounds(connector.EndItem);
            var fromRight = begin.Right <= end.Left;
            var start = new PointF(fromRight ? begin.Right : begin.Left, begin.Top + begin.Height / 2);
            var finish = new PointF(fromRight ? end.Left : end.Right, end.Top + end.Height / 2);
            using (var pen = new Pen(connector.Appearance.Options.UseForeColor ? connector.Appearance.ForeColor : SystemColors.ControlDarkDark, Math.Max(1, connector.Appearance.BorderSize)))
            {
                pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                if (connector.Type == ConnectorType.RightAngle)
                {
                    var middle = (start.X + finish.X) / 2;
                    graphics.DrawLines(pen, new[] { start, new PointF(middle, start.Y), new PointF(middle, finish.Y), finish });
                }
                else
                    graphics.DrawLine(pen, start, finish);
            }
            var font = connector.Appearance.GetFont();
            using (var brush = new SolidBrush(SystemColors.ControlText))
            {
                var offset = (float)connector.BeginLabelArrowOffset;
                if (!string.IsNullOrEmpty(connector.BeginLeftLabel))
                    graphics.DrawString(connector.BeginLeftLabel, font, brush, start.X + (fromRight ? offset : -offset - graphics.MeasureString(connector.BeginLeftLabel, font).Width), start.Y - font.Height);
                if (!string.IsNullOrEmpty(connector.EndLeftLabel))
                    graphics.DrawString(connector.EndLeftLabel, font, brush, finish.X + (fromRight ? -offset - graphics.MeasureString(connector.EndLeftLabel, font).Width : offset), finish.Y - font.Height);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
                panFrom = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (panFrom == null)
                return;
            var zoom = OptionsView.ZoomFactor;
            scroll = new PointF(scroll.X - (e.X - panFrom.Value.X) / zoom, scroll.Y - (e.Y - panFrom.Value.Y) / zoom);
            panFrom = e.Location;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            panFrom = null;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if ((ModifierKeys & Keys.Control) != 0)
                OptionsView.ZoomFactor *= e.Delta > 0 ? 1.1f : 1 / 1.1f;
            else
            {
                scroll = new PointF(scroll.X, scroll.Y - e.Delta / OptionsView.ZoomFactor / 2);
                Invalidate();
            }
        }
    }
}
