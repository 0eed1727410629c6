// Stand-in for DevExpress Utils: AppearanceObject (colours, font, image and text layout of a control's part) and its options.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseImage { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class AppearanceObject
    {
        private Color backColor = Color.Empty;
        private Color foreColor = Color.Empty;
        private Color borderColor = Color.Empty;
        private Font font;
        private Image image;

        public event EventHandler Changed;

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = true; OnChanged(); } }
        public Color BackColor2 { get; set; } = Color.Empty;
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = true; OnChanged(); } }
        public Color BorderColor { get => borderColor; set { borderColor = value; Options.UseBorderColor = true; OnChanged(); } }
        public Font Font { get => font ?? ControlDefaultFont; set { font = value; Options.UseFont = value != null; OnChanged(); } }
        public Image Image { get => image; set { image = value; Options.UseImage = value != null; OnChanged(); } }

        private static Font ControlDefaultFont => System.Windows.Forms.Control.DefaultFont;

        public Font GetFont() => Font;

        public Color GetForeColor() => foreColor.IsEmpty ? SystemColors.ControlText : foreColor;

        public Color GetBackColor() => backColor.IsEmpty ? SystemColors.Control : backColor;

        public void Assign(AppearanceObject source)
        {
            if (source == null)
                return;
            backColor = source.backColor;
            foreColor = source.foreColor;
            borderColor = source.borderColor;
            font = source.font;
            image = source.image;
            Options.UseBackColor = source.Options.UseBackColor;
            Options.UseForeColor = source.Options.UseForeColor;
            Options.UseBorderColor = source.Options.UseBorderColor;
            Options.UseFont = source.Options.UseFont;
            Options.UseImage = source.Options.UseImage;
            Options.UseTextOptions = source.Options.UseTextOptions;
            TextOptions.Assign(source.TextOptions);
            OnChanged();
        }

        public void Reset()
        {
            backColor = foreColor = borderColor = Color.Empty;
            font = null;
            image = null;
            OnChanged();
        }

        public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
        {
            using (var brush = new SolidBrush(GetForeColor()))
            using (var format = TextOptions.GetStringFormat())
                cache.Graphics.DrawString(text ?? string.Empty, GetFont(), brush, bounds, format);
        }

        public void DrawString(GraphicsCache cache, string text, Rectangle bounds, Brush brush)
        {
            using (var format = TextOptions.GetStringFormat())
                cache.Graphics.DrawString(text ?? string.Empty, GetFont(), brush, bounds, format);
        }

        public void DrawBackground(GraphicsCache cache, Rectangle bounds)
        {
            using (var brush = new SolidBrush(backColor.IsEmpty ? SystemColors.Window : backColor))
                cache.Graphics.FillRectangle(brush, bounds);
        }

        public SizeF CalcTextSize(Graphics graphics, string text, int width)
        {
            using (var format = TextOptions.GetStringFormat())
                return graphics.MeasureString(text ?? string.Empty, GetFont(), width, format);
        }

        protected virtual void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class AppearanceObjectEx : AppearanceObject
    {
    }

    /// <summary>The appearances of an element in each of its states.</summary>
    public class StateAppearances
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
        public AppearanceObject Hovered { get; } = new AppearanceObject();
        public AppearanceObject Pressed { get; } = new AppearanceObject();
        public AppearanceObject Disabled { get; } = new AppearanceObject();
    }
}
