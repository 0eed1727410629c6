// Stand-in for DevExpress XtraBars.Ribbon: AppMenuFileLabel (one recent-file entry of the application menu):
// a label with the file's name, a second line for its path, a pin that the user toggles and a click that opens it.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars.Ribbon
{
    public class AppMenuFileLabel : LabelControl
    {
        private bool isChecked;
        private bool autoHeight;
        private bool hovered;
        private string description;
        private Image image;
        private Image selectedImage;
        private Image glyph;

        /// <summary>Raised when the entry is clicked anywhere but on its pin.</summary>
        public event EventHandler LabelClick;

        public AppMenuFileLabel()
        {
            AutoSize = false;
            Cursor = Cursors.Hand;
        }

        /// <summary>True when the entry is pinned; a click on the pin glyph toggles it.</summary>
        public bool Checked
        {
            get => isChecked;
            set { isChecked = value; Invalidate(); }
        }

        /// <summary>The second line under the name, such as the full path.</summary>
        public string Description
        {
            get => description;
            set { description = value; UpdateHeight(); Invalidate(); }
        }

        public bool AutoHeight
        {
            get => autoHeight;
            set { autoHeight = value; UpdateHeight(); }
        }

        /// <summary>The image shown beside the text while the pointer is not over the entry.</summary>
        public new Image Image
        {
            get => image;
            set { image = value; UpdateHeight(); Invalidate(); }
        }

        /// <summary>The image shown beside the text while the pointer is over the entry.</summary>
        public Image SelectedImage
        {
            get => selectedImage;
            set { selectedImage = value; Invalidate(); }
        }

        /// <summary>The pin glyph, drawn at the right edge.</summary>
        public Image Glyph
        {
            get => glyph;
            set { glyph = value; Invalidate(); }
        }

        /// <summary>The plain font of the path line, whatever font the name line is given.</summary>
        private Font DescriptionFont => Parent?.Font ?? DefaultFont;

        private Rectangle PinBounds
        {
            get
            {
                var size = glyph?.Size ?? new Size(16, 16);
                return new Rectangle(ClientSize.Width - size.Width - Padding.Right, (ClientSize.Height - size.Height) / 2, size.Width, size.Height);
            }
        }

        private void UpdateHeight()
        {
            if (!autoHeight)
                return;
            var textHeight = TextRenderer.MeasureText(Text ?? string.Empty, Font).Height;
            if (!string.IsNullOrEmpty(description))
                textHeight += TextRenderer.MeasureText(description, DescriptionFont).Height;
            var imageHeight = image?.Height ?? 0;
            Height = Math.Max(textHeight, imageHeight) + Padding.Vertical + 4;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateHeight();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateHeight();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
                return;
            if (PinBounds.Contains(e.Location))
                Checked = !Checked;
            else
                LabelClick?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(hovered ? SystemColors.Highlight : BackColor);
            var foreColor = hovered ? SystemColors.HighlightText : ForeColor;
            var left = Padding.Left;
            var shown = hovered && selectedImage != null ? selectedImage : image;
            if (shown != null)
            {
                g.DrawImage(shown, left, (ClientSize.Height - shown.Height) / 2, shown.Width, shown.Height);
                left += shown.Width + 4;
            }
            var pin = PinBounds;
            var textWidth = Math.Max(0, pin.Left - left - 4);
            var nameHeight = TextRenderer.MeasureText(Text ?? string.Empty, Font).Height;
            var descriptionHeight = string.IsNullOrEmpty(description) ? 0 : TextRenderer.MeasureText(description, DescriptionFont).Height;
            var top = (ClientSize.Height - nameHeight - descriptionHeight) / 2;
            TextRenderer.DrawText(g, Text ?? string.Empty, Font, new Rectangle(left, top, textWidth, nameHeight), foreColor, TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
            if (descriptionHeight > 0)
                TextRenderer.DrawText(g, description, DescriptionFont, new Rectangle(left, top + nameHeight, textWidth, descriptionHeight), foreColor, TextFormatFlags.PathEllipsis | TextFormatFlags.Left);
            if (glyph != null)
            {
                g.DrawImage(glyph, pin);
                if (isChecked)
                    g.DrawRectangle(SystemPens.ControlDark, pin.X - 1, pin.Y - 1, pin.Width + 1, pin.Height + 1);
            }
            else if (isChecked)
            {
                g.FillRectangle(SystemBrushes.ControlDark, pin);
            }
        }
    }
}
