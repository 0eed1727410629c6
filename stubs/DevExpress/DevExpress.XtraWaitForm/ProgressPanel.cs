// Stand-in for DevExpress XtraWaitForm: ProgressPanel (a caption, a description and a running progress bar),
// WaitForm (a form holding one) and ShowFormOnTopMode.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Animation;

namespace DevExpress.XtraWaitForm
{
    public enum ShowFormOnTopMode { Default, ObsoleteAboveParent, AboveParent, AboveAll }

    public class ProgressPanel : Control
    {
        private readonly Label captionLabel = new Label { AutoSize = true };
        private readonly Label descriptionLabel = new Label { AutoSize = true };
        private readonly ProgressBar bar = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Height = 8, Width = 120 };
        private ContentAlignment contentAlignment = ContentAlignment.MiddleLeft;

        public ProgressPanel()
        {
            // The panel lays itself half see-through over the view it waits on.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Controls.Add(bar);
            Controls.Add(captionLabel);
            Controls.Add(descriptionLabel);
            AppearanceCaption.Changed += (sender, e) => ApplyAppearance();
            AppearanceDescription.Changed += (sender, e) => ApplyAppearance();
            Appearance.Changed += (sender, e) => ApplyAppearance();
            Caption = "Please Wait";
            Description = "Loading ...";
            Size = new Size(246, 66);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDescription { get; } = new AppearanceObject();
        public bool AutoHeight { get; set; }
        public bool AutoWidth { get; set; }
        public int ImageHorzOffset { get; set; } = 20;
        public WaitingAnimatorType WaitAnimationType { get; set; }
        public int BarAnimationElementThickness { get; set; }
        public int LineAnimationElementHeight { get; set; }
        public Color LineAnimationElementColor { get; set; }

        public bool ShowCaption
        {
            get => captionLabel.Visible;
            set { captionLabel.Visible = value; ArrangeContent(); }
        }

        public bool ShowDescription
        {
            get => descriptionLabel.Visible;
            set { descriptionLabel.Visible = value; ArrangeContent(); }
        }

        public string Caption
        {
            get => captionLabel.Text;
            set { captionLabel.Text = value ?? string.Empty; ArrangeContent(); }
        }

        public string Description
        {
            get => descriptionLabel.Text;
            set { descriptionLabel.Text = value ?? string.Empty; ArrangeContent(); }
        }

        public ContentAlignment ContentAlignment
        {
            get => contentAlignment;
            set { contentAlignment = value; ArrangeContent(); }
        }

        private void ApplyAppearance()
        {
            if (AppearanceCaption.Options.UseFont)
                captionLabel.Font = AppearanceCaption.Font;
            if (AppearanceDescription.Options.UseFont)
                descriptionLabel.Font = AppearanceDescription.Font;
            if (Appearance.Options.UseBackColor && Appearance.BackColor != Color.Transparent)
                BackColor = Appearance.BackColor;
            ArrangeContent();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ArrangeContent();
        }

        /// <summary>Places the bar and the texts as one block, aligned as ContentAlignment says.</summary>
        private void ArrangeContent()
        {
            var textWidth = Math.Max(captionLabel.Visible ? captionLabel.PreferredWidth : 0, descriptionLabel.Visible ? descriptionLabel.PreferredWidth : 0);
            var textHeight = (captionLabel.Visible ? captionLabel.PreferredHeight : 0) + (descriptionLabel.Visible ? descriptionLabel.PreferredHeight : 0);
            var blockWidth = ImageHorzOffset + textWidth;
            var blockHeight = Math.Max(textHeight, bar.Height) + bar.Height + 4;
            var horizontal = contentAlignment == ContentAlignment.TopCenter || contentAlignment == ContentAlignment.MiddleCenter || contentAlignment == ContentAlignment.BottomCenter ? (Width - blockWidth) / 2 : contentAlignment == ContentAlignment.TopRight || contentAlignment == ContentAlignment.MiddleRight || contentAlignment == ContentAlignment.BottomRight ? Width - blockWidth - 4 : 4;
            var vertical = contentAlignment == ContentAlignment.MiddleLeft || contentAlignment == ContentAlignment.MiddleCenter || contentAlignment == ContentAlignment.MiddleRight ? (Height - blockHeight) / 2 : contentAlignment == ContentAlignment.BottomLeft || contentAlignment == ContentAlignment.BottomCenter || contentAlignment == ContentAlignment.BottomRight ? Height - blockHeight - 4 : 4;
            var x = Math.Max(0, horizontal) + ImageHorzOffset / 2;
            var y = Math.Max(0, vertical);
            captionLabel.Location = new Point(x, y);
            descriptionLabel.Location = new Point(x, y + (captionLabel.Visible ? captionLabel.PreferredHeight : 0));
            bar.Location = new Point(x, y + textHeight + 4);
            bar.Width = Math.Max(60, textWidth);
            if (AutoHeight)
                Height = Math.Max(Height, blockHeight + 8);
        }
    }

    public class WaitForm : XtraEditors.XtraForm
    {
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        public ShowFormOnTopMode ShowOnTopMode { get; set; }

        public virtual void SetCaption(string caption) { }

        public virtual void SetDescription(string description) { }

        public virtual void ProcessCommand(Enum cmd, object arg) { }
    }
}
