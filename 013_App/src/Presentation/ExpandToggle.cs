/*
 * Draws a collapsible section header: an expand or collapse glyph at the left, the Text in blue
 * 15-pixel Tahoma after it, and a blue line from the end of the text to the right edge. Clicking
 * the glyph, or double-clicking anywhere else, flips IsExpanded. That raises the expanded or
 * collapsed handlers only on a real change, and repaints. When the control is attached to a
 * parent, it sizes itself to MinimumWidth by MinimumHeight and anchors to the top, left and right.
 */
namespace Presentation
{
    internal partial class ExpandToggle : System.Windows.Forms.Control 
    {
        private const int GlyphMargin = 6;
        private const int GlyphSize = 16;
        /// <summary>
        /// Gap in pixels between the glyph and the text, and between the text and the line after
        /// it.
        /// </summary>
        private const int PaddingMargin = 5;
        private System.Drawing.Size LastValidSize;
        /// <summary>
        /// Height applied by OnSizeChanged, and the only value it compares through LastValidSize.
        /// </summary>
        private int MinimumHeight = 36;
        private int MinimumWidth = 1;
        private System.EventHandler OnCollapsed;
        private System.EventHandler OnExpanded;
        /// <summary>
        /// Starts expanded. The setter uses the current value to decide which event to raise.
        /// </summary>
        private bool _expanded = true;

        /// <summary>
        /// A dialog label, which initiaially expands.
        /// </summary>
        public ExpandToggle()
        {
            InitializeComponent();

            SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// The label's text.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            OnSizeChanged();

            // Catch parent size changes so that we can apply our fixed height and variable width.
            if (Parent != null)
            { Parent.SizeChanged += OnSizeChanged; }
        }

        private void OnSizeChanged()
        {
            var validSize = Size;
            validSize.Width = MinimumWidth;
            validSize.Height = MinimumHeight;
            // LastValidSize starts with height 0, so the first call applies the size.
            // MinimumHeight is not changed in this class, so later calls only repaint.
            if (LastValidSize.Height != validSize.Height)
            {
                Size = validSize;
                Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
                LastValidSize = validSize;
            }

            Invalidate();
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            OnSizeChanged();
        }

        /// <summary>
        /// Whether the label should be drawn expanded.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool IsExpanded
        {
            get
            { return _expanded; }
            set
            {
                // Assigning the current value again changes nothing and raises no event.
                if (IsExpanded && !value)
                {
                    _expanded = false;

                    if (OnCollapsed != null)
                    { OnCollapsed(this, System.EventArgs.Empty); }

                    Invalidate();
                }
                else
                    if (!IsExpanded && value)
                {
                    _expanded = true;

                    if (OnExpanded != null)
                    { OnExpanded(this, System.EventArgs.Empty); }

                    Invalidate();
                }
            }
        }

        public void AddExpanded(System.EventHandler handler)
        { OnExpanded += handler; }

        public void RemoveExpanded(System.EventHandler handler)
        { OnExpanded -= handler; }

        public void AddCollapsed(System.EventHandler handler)
        { OnCollapsed += handler; }

        public void RemoveCollapsed(System.EventHandler handler)
        { OnCollapsed -= handler; }

        private System.Drawing.Rectangle GetGlyphBounds()
        {
            // Hit area for clicks: the client rectangle inset by 6 pixels on each side, then cut
            // to GlyphSize wide. A control 36 pixels high gives a 16×24 area at (6, 6).
            var bounds = new System.Drawing.Rectangle(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height);
            bounds.Inflate(-6, -6);
            return new System.Drawing.Rectangle(bounds.Left, bounds.Top, GlyphSize, bounds.Height);
        }

        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            if (GetGlyphBounds().Contains(e.Location))
            {
                IsExpanded = !IsExpanded;
            }

            base.OnMouseClick(e);
        }

        protected override void OnDoubleClick(System.EventArgs e)
        {
            // Toggles only when the pointer is outside the glyph bounds. The current pointer
            // position is read here because EventArgs carries none.
            if (!GetGlyphBounds().Contains(PointToClient(System.Windows.Forms.Control.MousePosition)))
            {
                IsExpanded = !IsExpanded;
            }

            base.OnDoubleClick(e);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            var enclosingRectangle = new System.Drawing.RectangleF(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height);

            // Use ClearType text rendering
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Turn on antialiasing and shape smoothing
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // Fill background
            var backgroundArea = enclosingRectangle;
            // The background fill extends 2 pixels beyond the client area on each side.
            backgroundArea.Inflate(2, 2);
            e.Graphics.FillRectangle(System.Drawing.Brushes.White, backgroundArea);

            enclosingRectangle.Inflate(-GlyphMargin, -GlyphMargin);

            // Draw known-good glyph
            var glyphBounds = new System.Drawing.Rectangle((int)enclosingRectangle.Left, (int)enclosingRectangle.Top, GlyphSize, GlyphSize);
            // Uses the theme's tree-view Opened or Closed glyph when visual styles are on.
            // Otherwise it draws a box with a minus sign and adds the vertical stroke of a plus
            // sign when collapsed.
            if (System.Windows.Forms.Application.RenderWithVisualStyles)
            {
                var renderer = IsExpanded ? new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.TreeView.Glyph.Opened) : new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.TreeView.Glyph.Closed);
                renderer.DrawBackground(e.Graphics, glyphBounds);
            }
            else
            {
                // The fallback box is the 16-pixel glyph square inset by 4 on each side, so it is
                // 8×8.
                glyphBounds.Inflate(-4, -4);
                e.Graphics.FillRectangle(System.Drawing.Brushes.White, glyphBounds);
                e.Graphics.DrawRectangle(System.Drawing.Pens.Gray, glyphBounds);
                e.Graphics.DrawLine(System.Drawing.Pens.Gray, new System.Drawing.Point(glyphBounds.Left + 2, glyphBounds.Top + glyphBounds.Height / 2), new System.Drawing.Point(glyphBounds.Right - 2, glyphBounds.Top + glyphBounds.Height / 2));
                if (!IsExpanded)
                {
                    e.Graphics.DrawLine(System.Drawing.Pens.Gray, new System.Drawing.Point(glyphBounds.Left + glyphBounds.Width / 2, glyphBounds.Top + 2), new System.Drawing.Point(glyphBounds.Left + glyphBounds.Width / 2, glyphBounds.Bottom - 2));
                }
            }

            // Text starts PaddingMargin past the glyph's right edge. With the glyph at x 6, text
            // starts at 27 under visual styles but at 23 in the fallback, because the fallback
            // shrank glyphBounds.
            enclosingRectangle = new System.Drawing.RectangleF(glyphBounds.Right + PaddingMargin, enclosingRectangle.Top, enclosingRectangle.Width - GlyphSize - PaddingMargin, enclosingRectangle.Height);
            var sf = System.Drawing.StringFormat.GenericTypographic;
            sf.FormatFlags |= System.Drawing.StringFormatFlags.NoWrap;
            sf.Alignment = System.Drawing.StringAlignment.Near;
            // The line sits at the control's vertical center; its start X is set once the text has
            // been measured.
            var beneathalineEnd = new System.Drawing.PointF(0, ClientRectangle.Top + ClientRectangle.Height / 2);
            using (var font = new System.Drawing.Font("Tahoma", 15, System.Drawing.GraphicsUnit.Pixel))
            {
                // Measured with the same font, width limit and no-wrap format used for drawing, so
                // the line starts PaddingMargin after the visible text. Text 80 pixels wide
                // starting at 27 gives a line from 107 to the right edge.
                var hoverTipSize = e.Graphics.MeasureString(Text, font, (int)enclosingRectangle.Width, sf);
                beneathalineEnd.X = enclosingRectangle.Left + hoverTipSize.Width + PaddingMargin;
                e.Graphics.DrawString(Text, font, System.Drawing.Brushes.Blue, enclosingRectangle, sf);
            }
            e.Graphics.DrawLine(System.Drawing.Pens.Blue, beneathalineEnd, new System.Drawing.PointF(enclosingRectangle.Right, beneathalineEnd.Y));
        }
    }
}
